/*
 * Reads and writes download records and the tables linked to them through OleDb, building SQL text
 * from the names that MapTable, MapColumn and MapType return and running it on the Command and
 * DataReader members of each instance. The outer Download class covers table O1894_1: it
 * translates between GUID and integer keys, reads, inserts and updates rows, reorders two position
 * columns, lists pages with a small filter rewrite, and raises counters and bulk-replaces text.
 * The nested Tag, Platform and Url classes do the same for their own tables, and Tag and Platform
 * add grouped usage lists. Most methods clear the shared parameter list first, because OleDb binds
 * each '?' to the parameter in the same position and parameters left over from an earlier call
 * would take those places. When CheckRight is on and the current user has HasSelfLimitation set,
 * several reads and writes of Download and Url are limited to rows whose owner column equals that
 * user's ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using QuanoRen.Base;
using QuanoRen.DownModule.Dal;
using QuanoRen.DownModule.Dal.Download;

namespace QuanoRen.DownModule.OleDb
{
    /// <summary>
    /// Table O1894_1 is keyed twice: P1894_1_17 is compared with Guid values and P1894_1_18 is read
    /// back as an int. Modify, Delete, the moves and the counters take the int key, and Get and
    /// List accept either one. All members share one Command, so calls on one instance must not
    /// overlap.
    /// </summary>
    public class Download : OleDbBase, IDownload, IDalBase
    {
        #region 实现方法

        /// <summary>
        /// Returns the int key P1894_1_18 of the row whose P1894_1_17 equals guid, or 0 when no row
        /// matches. Callers can therefore treat 0 as not found. The cast to int only works if the
        /// provider returns a boxed Int32 for that column.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Command is shared by every method. Parameters.Add appends to the list, so without
            // this clear a parameter left by the previous call would sit in front of the new one
            // and be bound to the single '?'.
            Command.Parameters.Clear();

            // OleDb binds text-command parameters by position, not by name, so the "@P1894_1_17"
            // label is only a tag. What counts is that this is the first and only parameter,
            // matching the one '?' in the WHERE.
            Command.Parameters.Add("@P1894_1_17", MapType("P1894_1_17")).Value = guid;

            Command.CommandText = "SELECT " + MapColumn("P1894_1_18") + " FROM " + MapTable("O1894_1") +
                " WHERE " + MapColumn("P1894_1_17") + "=?";

            object returnValue = Command.ExecuteScalar();
            // ExecuteScalar gives null when the SELECT returns no row, and that case becomes 0
            // here.
            if (returnValue == null) return 0;
            else return (int)returnValue;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid. id is an object, so an int or a string of digits can be
        /// passed and the provider converts it through the MapType type. Guid.Empty stands for no
        /// matching row, and the (Guid) cast needs the provider to return a Guid for P1894_1_17.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1894_1_17") + " FROM " + MapTable("O1894_1") +
                " WHERE " + MapColumn("P1894_1_18") + "=?";

            object returnValue = Command.ExecuteScalar();
            if (returnValue == null) return Guid.Empty;
            else return (Guid)returnValue;
        }

        /// <summary>
        /// Returns one O1894_1 row as a dictionary keyed by the plain column names, or null when
        /// nothing matches. A Guid id matches P1894_1_17, and an int matches P1894_1_18. A string
        /// is first tried against P1894_1_161; if that finds nothing, it is treated as a GUID or a
        /// digit string. Any other string gives null.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();

            // TOP 1 keeps a single row even when the P1894_1_161 lookup matches several. The reads
            // after OUT take values by position, so a column added, removed or moved in this list
            // needs the same change in the dic assignments below. The same order is used in List.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1894_1_17"));
            sb.Append("," + MapColumn("P1894_1_18"));
            // Some columns are mapped with Lang as a second argument and others without it. Either
            // way the dictionary key filled later is the plain name, such as "P1894_1_20".
            sb.Append("," + MapColumn("P1894_1_20", Lang));
            sb.Append("," + MapColumn("P1894_1_164"));
            sb.Append("," + MapColumn("P1894_1_19"));
            sb.Append("," + MapColumn("P1894_1_43", Lang));
            sb.Append("," + MapColumn("P1894_1_165"));
            sb.Append("," + MapColumn("P1894_1_166"));
            sb.Append("," + MapColumn("P1894_1_167"));
            sb.Append("," + MapColumn("P1894_1_168"));
            sb.Append("," + MapColumn("P1894_1_181"));
            sb.Append("," + MapColumn("P1894_1_182", Lang));
            sb.Append("," + MapColumn("P1894_1_183"));
            sb.Append("," + MapColumn("P1894_1_184"));
            sb.Append("," + MapColumn("P1894_1_185"));
            sb.Append("," + MapColumn("P1894_1_186"));
            sb.Append("," + MapColumn("P1894_1_21"));
            sb.Append("," + MapColumn("P1894_1_22"));
            sb.Append("," + MapColumn("P1894_1_23"));
            sb.Append("," + MapColumn("P1894_1_45", Lang));
            sb.Append("," + MapColumn("P1894_1_169"));
            sb.Append("," + MapColumn("P1894_1_170"));
            sb.Append("," + MapColumn("P1894_1_171"));
            sb.Append("," + MapColumn("P1894_1_172"));
            sb.Append("," + MapColumn("P1894_1_24"));
            sb.Append("," + MapColumn("P1894_1_60", Lang));
            sb.Append("," + MapColumn("P1894_1_173"));
            sb.Append("," + MapColumn("P1894_1_174"));
            sb.Append("," + MapColumn("P1894_1_175"));
            sb.Append("," + MapColumn("P1894_1_176"));
            sb.Append("," + MapColumn("P1894_1_25"));
            sb.Append("," + MapColumn("P1894_1_62", Lang));
            sb.Append("," + MapColumn("P1894_1_177"));
            sb.Append("," + MapColumn("P1894_1_178"));
            sb.Append("," + MapColumn("P1894_1_179"));
            sb.Append("," + MapColumn("P1894_1_180"));
            sb.Append("," + MapColumn("P1894_1_26", Lang));
            sb.Append("," + MapColumn("P1894_1_27"));
            sb.Append("," + MapColumn("P1894_1_28"));
            sb.Append("," + MapColumn("P1894_1_29"));
            sb.Append("," + MapColumn("P1894_1_30"));
            sb.Append("," + MapColumn("P1894_1_31"));
            sb.Append("," + MapColumn("P1894_1_32", Lang));
            sb.Append("," + MapColumn("P1894_1_33", Lang));
            sb.Append("," + MapColumn("P1894_1_34"));
            sb.Append("," + MapColumn("P1894_1_35"));
            sb.Append("," + MapColumn("P1894_1_40", Lang));
            sb.Append("," + MapColumn("P1894_1_41", Lang));
            sb.Append("," + MapColumn("P1894_1_65"));
            sb.Append("," + MapColumn("P1894_1_36"));
            sb.Append("," + MapColumn("P1894_1_37"));
            sb.Append("," + MapColumn("P1894_1_66"));
            sb.Append("," + MapColumn("P1894_1_38"));
            sb.Append("," + MapColumn("P1894_1_39"));
            sb.Append("," + MapColumn("P1894_1_46"));
            sb.Append("," + MapColumn("P1894_1_47"));
            sb.Append("," + MapColumn("P1894_1_48"));
            sb.Append("," + MapColumn("P1894_1_49"));
            sb.Append("," + MapColumn("P1894_1_50"));
            sb.Append("," + MapColumn("P1894_1_51"));
            sb.Append("," + MapColumn("P1894_1_52"));
            sb.Append("," + MapColumn("P1894_1_53"));
            sb.Append("," + MapColumn("P1894_1_54"));
            sb.Append("," + MapColumn("P1894_1_68", Lang));
            sb.Append("," + MapColumn("P1894_1_191"));
            sb.Append("," + MapColumn("P1894_1_192"));
            sb.Append("," + MapColumn("P1894_1_193"));
            sb.Append("," + MapColumn("P1894_1_194"));
            sb.Append("," + MapColumn("P1894_1_64", Lang));
            sb.Append("," + MapColumn("P1894_1_187"));
            sb.Append("," + MapColumn("P1894_1_188"));
            sb.Append("," + MapColumn("P1894_1_189"));
            sb.Append("," + MapColumn("P1894_1_190"));
            sb.Append("," + MapColumn("P1894_1_159"));
            sb.Append("," + MapColumn("P1894_1_160"));
            sb.Append("," + MapColumn("P1894_1_161"));
            sb.Append("," + MapColumn("P1894_1_162"));
            sb.Append("," + MapColumn("P1894_1_163"));
            sb.Append(" FROM " + MapTable("O1894_1"));

            // First pass for string ids. The command text is built from sb plus a WHERE, but sb
            // itself is left unchanged. If this pass finds nothing, the WHERE added further down
            // therefore starts again from the bare SELECT ... FROM.
            if (id is string)
            {
                Command.CommandText = sb + " WHERE " + MapColumn("P1894_1_161") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_1_161", MapType("P1894_1_161")).Value = id;
                // The ownership clause has to be added here as well, because a hit on this query
                // jumps straight to OUT and skips the filter further down. Its parameter is added
                // after the P1894_1_161 one, matching the order of the two placeholders.
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        Command.CommandText += " AND " + MapColumn("P1894_1_36") + "=?";
                        Command.Parameters.Add("@P1894_1_36", MapType("P1894_1_36")).Value = new Guid(user["ID"]);
                    }
                }

                // HasRows only says whether a row exists. The reader stays open and positioned
                // before the first row, so the jump to OUT reads from it without a second query.
                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows) goto OUT;
                // The reader is closed before the command is reused, because the connection cannot
                // run another command while a reader on it is still open.
                DataReader.Close();

                // The pattern accepts 32 hex digits grouped 8-4-4-4-12, with the hyphens optional
                // and an optional brace at each end. Such a string becomes a Guid and takes the
                // P1894_1_17 branch. A string of digits only, such as "42", stays a string and is
                // bound to P1894_1_18 in the else branch. Anything else returns null without
                // another query.
                if (System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    id = new Guid(id.ToString());
                else if (!System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\d+$"))
                    return null;
            }            

            // From here id is a Guid, some other key value or a digit string. Only a Guid selects
            // the P1894_1_17 match; everything else is bound to the MapType type of P1894_1_18.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1894_1_17") + "=?");
                // The parameters are cleared again because the string pass may have left its
                // P1894_1_161 and P1894_1_36 parameters on the command.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_1_17", MapType("P1894_1_17")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1894_1_18") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;
            }

            //权限条件
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                // When the filter applies, the user's "ID" entry is parsed with new Guid, which
                // throws FormatException for a string that is not in a GUID format. A user
                // dictionary without "HasSelfLimitation" throws KeyNotFoundException from the
                // indexer.
                if (user != null && user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    // The owner parameter is added after the key parameter, matching the order of
                    // the two '?' in the text: the key first, then P1894_1_36.
                    sb.Append(" AND " + MapColumn("P1894_1_36") + "=?");
                    Command.Parameters.Add("@P1894_1_36", MapType("P1894_1_36")).Value = new Guid(user["ID"]);
                }
            }

            Command.CommandText = sb.ToString();

            // Unlike the string pass, a miss here ends the method: the reader is closed and null
            // is returned.
            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

        // Both paths arrive here with an open reader that has at least one row: the P1894_1_161
        // pass through goto and the key lookup by falling through. Read moves to that first row.
        OUT:

            DataReader.Read();

            // i walks the select list in order, and each assignment takes the next position. The
            // order of these lines must match the SELECT exactly, or values land under the wrong
            // keys without any error.
            int i = 0;
            dic["P1894_1_17"] = DataReader[i++];
            dic["P1894_1_18"] = DataReader[i++];
            dic["P1894_1_20"] = DataReader[i++];
            dic["P1894_1_164"] = DataReader[i++];
            // Here and for the other columns handled the same way, a database NULL becomes
            // Guid.Empty, so callers can compare against a Guid without checking for DBNull. The
            // other columns pass DBNull.Value through unchanged. i is advanced in a separate
            // statement because the conditional reads DataReader[i] twice.
            dic["P1894_1_19"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            dic["P1894_1_43"] = DataReader[i++];
            dic["P1894_1_165"] = DataReader[i++];
            dic["P1894_1_166"] = DataReader[i++];
            dic["P1894_1_167"] = DataReader[i++];
            dic["P1894_1_168"] = DataReader[i++];
            dic["P1894_1_181"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            dic["P1894_1_182"] = DataReader[i++];
            dic["P1894_1_183"] = DataReader[i++];
            dic["P1894_1_184"] = DataReader[i++];
            dic["P1894_1_185"] = DataReader[i++];
            dic["P1894_1_186"] = DataReader[i++];
            dic["P1894_1_21"] = DataReader[i++];
            dic["P1894_1_22"] = DataReader[i++];
            dic["P1894_1_23"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            dic["P1894_1_45"] = DataReader[i++];
            dic["P1894_1_169"] = DataReader[i++];
            dic["P1894_1_170"] = DataReader[i++];
            dic["P1894_1_171"] = DataReader[i++];
            dic["P1894_1_172"] = DataReader[i++];
            dic["P1894_1_24"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            dic["P1894_1_60"] = DataReader[i++];
            dic["P1894_1_173"] = DataReader[i++];
            dic["P1894_1_174"] = DataReader[i++];
            dic["P1894_1_175"] = DataReader[i++];
            dic["P1894_1_176"] = DataReader[i++];
            dic["P1894_1_25"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            dic["P1894_1_62"] = DataReader[i++];
            dic["P1894_1_177"] = DataReader[i++];
            dic["P1894_1_178"] = DataReader[i++];
            dic["P1894_1_179"] = DataReader[i++];
            dic["P1894_1_180"] = DataReader[i++];
            dic["P1894_1_26"] = DataReader[i++];
            dic["P1894_1_27"] = DataReader[i++];
            dic["P1894_1_28"] = DataReader[i++];
            dic["P1894_1_29"] = DataReader[i++];
            dic["P1894_1_30"] = DataReader[i++];
            dic["P1894_1_31"] = DataReader[i++];
            dic["P1894_1_32"] = DataReader[i++];
            dic["P1894_1_33"] = DataReader[i++];
            dic["P1894_1_34"] = DataReader[i++];
            dic["P1894_1_35"] = DataReader[i++];
            dic["P1894_1_40"] = DataReader[i++];
            dic["P1894_1_41"] = DataReader[i++];
            dic["P1894_1_65"] = DataReader[i++];
            dic["P1894_1_36"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            dic["P1894_1_37"] = DataReader[i++];
            dic["P1894_1_66"] = DataReader[i++];
            dic["P1894_1_38"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            dic["P1894_1_39"] = DataReader[i++];
            dic["P1894_1_46"] = DataReader[i++];
            dic["P1894_1_47"] = DataReader[i++];
            dic["P1894_1_48"] = DataReader[i++];
            dic["P1894_1_49"] = DataReader[i++];
            dic["P1894_1_50"] = DataReader[i++];
            dic["P1894_1_51"] = DataReader[i++];
            dic["P1894_1_52"] = DataReader[i++];
            dic["P1894_1_53"] = DataReader[i++];
            dic["P1894_1_54"] = DataReader[i++];
            dic["P1894_1_68"] = DataReader[i++];
            dic["P1894_1_191"] = DataReader[i++];
            dic["P1894_1_192"] = DataReader[i++];
            dic["P1894_1_193"] = DataReader[i++];
            dic["P1894_1_194"] = DataReader[i++];
            dic["P1894_1_64"] = DataReader[i++];
            dic["P1894_1_187"] = DataReader[i++];
            dic["P1894_1_188"] = DataReader[i++];
            dic["P1894_1_189"] = DataReader[i++];
            dic["P1894_1_190"] = DataReader[i++];
            dic["P1894_1_159"] = DataReader[i++];
            dic["P1894_1_160"] = DataReader[i++];
            // When P1894_1_161 is NULL, the value at position 1, the P1894_1_18 int key, is stored
            // in its place. A row without its own P1894_1_161 therefore reports its int key in
            // that slot.
            dic["P1894_1_161"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
            dic["P1894_1_162"] = DataReader[i++];
            dic["P1894_1_163"] = DataReader[i++];

            // The reader is closed so the shared command is free for the next call.
            DataReader.Close();
            return dic;
        }

        /// <summary>
        /// Inserts one O1894_1 row from item, whose keys are the plain column names passed to
        /// PrepareParameters. item is changed in place: P1894_1_55 is added, and the flag keys
        /// P1894_1_56 and P1894_1_57, when present, are replaced by the position columns P1894_1_48
        /// and P1894_1_49.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            // Dictionary.Add throws ArgumentException if item already has P1894_1_55, so callers
            // must leave that key out. The value wraps the language in pipes: a Lang of "en" gives
            // "|en|". Modify extends this form, and List and GetRecordCount match it with LIKE
            // '%|en|%'.
            item.Add("P1894_1_55", "|" + Lang + "|");

            // A true flag gives the new row the next free position: MAX(P1894_1_48)+1, or 1 when
            // MAX returns NULL because no row has a position value. For example, existing
            // positions 0, 3 and 5 give 6. A false flag stores 0, which List's rewrite of
            // P1894_1_56=false selects as unflagged.
            if (item.ContainsKey("P1894_1_56"))
            {
                if(Convert.ToBoolean(item["P1894_1_56"]))
                {
                    // This MAX query runs with the empty parameter list cleared above. It is a
                    // separate statement from the INSERT that follows.
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1894_1_48") + ") + 1 FROM " + MapTable("O1894_1");
                    object returnValue = Command.ExecuteScalar();
                    if (returnValue == DBNull.Value)
                        item["P1894_1_48"] = 1;
                    else
                        item["P1894_1_48"] = returnValue;
                }
                else
                    item["P1894_1_48"] = 0;

                // The flag key is removed so it is not passed on to PrepareParameters as a column.
                item.Remove("P1894_1_56");
            }
            // Same handling for the second pair, P1894_1_57 and P1894_1_49, which works
            // independently of the first pair.
            if (item.ContainsKey("P1894_1_57"))
            {
                if (Convert.ToBoolean(item["P1894_1_57"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1894_1_49") + ") + 1 FROM " + MapTable("O1894_1");
                    object returnValue = Command.ExecuteScalar();
                    if (returnValue == DBNull.Value)
                        item["P1894_1_49"] = 1;
                    else
                        item["P1894_1_49"] = returnValue;
                }
                else
                    item["P1894_1_49"] = 0;

                item.Remove("P1894_1_57");
            }

            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();

            // PrepareParameters receives both builders and item. The INSERT text is assembled only
            // after it returns, from whatever it wrote into the two builders.
            PrepareParameters(columns, values, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1894_1") +
                "(" + columns + ") VALUES(" + values + ")";

            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Updates the O1894_1 row with int key id using the entries in changes, which is changed
        /// in place just as Add changes item. Before writing, it makes sure the row's P1894_1_55
        /// language list contains the current Lang.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1894_1_55") + " FROM " + MapTable("O1894_1") +
                " WHERE " + MapColumn("P1894_1_18") + "=?";

            // Convert.ToString turns both a missing row (null) and a NULL column (DBNull) into an
            // empty string, so Contains below never receives null.
            string lang = Convert.ToString(Command.ExecuteScalar());

            // The language is appended only when it is missing, so repeated edits in the same
            // language do not grow the list. For example, a stored "|en|" with Lang "fr" becomes
            // "|en|fr|", the stored trailing pipe acting as the separator. changes.Add throws if
            // the caller passed P1894_1_55 and the language is missing.
            if (!lang.Contains("|" + Lang + "|"))
                changes.Add("P1894_1_55", lang + Lang + "|");

            // Same flag handling as Add. A true P1894_1_56 sets the position to MAX+1 taken over
            // all rows, this row included, so a row that already had a position is moved to the
            // end. A false flag sets it to 0.
            if (changes.ContainsKey("P1894_1_56"))
            {
                if (Convert.ToBoolean(changes["P1894_1_56"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1894_1_48") + ") + 1 FROM " + MapTable("O1894_1");
                    object returnValue = Command.ExecuteScalar();
                    if (returnValue == DBNull.Value)
                        changes["P1894_1_48"] = 1;
                    else
                        changes["P1894_1_48"] = returnValue;
                }
                else
                    changes["P1894_1_48"] = 0;

                changes.Remove("P1894_1_56");
            }
            if (changes.ContainsKey("P1894_1_57"))
            {
                if (Convert.ToBoolean(changes["P1894_1_57"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1894_1_49") + ") + 1 FROM " + MapTable("O1894_1");
                    object returnValue = Command.ExecuteScalar();
                    if (returnValue == DBNull.Value)
                        changes["P1894_1_49"] = 1;
                    else
                        changes["P1894_1_49"] = returnValue;
                }
                else
                    changes["P1894_1_49"] = 0;

                changes.Remove("P1894_1_57");
            }

            // PrepareParameters writes the SET list into sb. The WHERE and ownership clauses are
            // appended after it.
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1894_1") + " SET ");

            // This clear drops the P1894_1_18 parameter used for the language read. The SET
            // parameters therefore come first and the key is added again after them, matching the
            // placeholder order: SET values, then the key in the WHERE, then the owner.
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            sb.Append(" WHERE " + MapColumn("P1894_1_18") + "=?");

            //权限条件
            if (CheckRight)
            {
                // With the ownership filter on, a row owned by someone else is not matched and
                // ExecuteNonQuery changes nothing. The method does not report how many rows were
                // affected.
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    sb.Append(" AND " + MapColumn("P1894_1_36") + "=?");
                    Command.Parameters.Add("@P1894_1_36", MapType("P1894_1_36")).Value = new Guid(user["ID"]);
                }
            }

            Command.CommandText = sb.ToString();
            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Deletes the O1894_1 row with int key id, limited by the same ownership filter as Modify.
        /// Only this table is touched: rows in O1894_4, O1894_14 or O1894_11 that refer to it are
        /// left as they are by this method.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            StringBuilder sb = new StringBuilder("DELETE FROM " + MapTable("O1894_1") +
                " WHERE " + MapColumn("P1894_1_18") + "=?");

            //权限条件
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    sb.Append(" AND " + MapColumn("P1894_1_36") + "=?");
                    Command.Parameters.Add("@P1894_1_36", MapType("P1894_1_36")).Value = new Guid(user["ID"]);
                }
            }

            Command.CommandText = sb.ToString();

            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Moves the row with int key from to the P1894_1_48 position currently held by the row
        /// with int key to, shifting the rows in between by one slot. from and to are int keys, not
        /// positions. Both positions are read first, and one of three UPDATE pairs is chosen by
        /// comparing them.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            // The same key on both sides changes nothing.
            if (from == to) return;

            Command.Parameters.Clear();

            // One parameter is created without a value and reused. Its Value is set to to, then to
            // from, and it is left holding from, which the final UPDATE of each branch relies on
            // to target the moved row. The two SELECTs must stay in this order.
            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18"));

            Command.CommandText = "SELECT " + MapColumn("P1894_1_48") + " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_18") + "=?";
            Command.Parameters["@P1894_1_18"].Value = to;
            // Convert.ToInt32 gives 0 for a missing row, because ExecuteScalar returns null there.
            int toPositon = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1894_1_48") + " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_18") + "=?";
            Command.Parameters["@P1894_1_18"].Value = from;
            int fromPosition = Convert.ToInt32(Command.ExecuteScalar());

            // Moving towards smaller positions: rows at positions toPositon through fromPosition-1
            // move one step back (+1), and the moved row takes toPositon. For example, with from
            // at 5 and to at 2, positions 2, 3 and 4 become 3, 4 and 5 and the moved row gets 2.
            if (fromPosition > toPositon)
            {
                // Both positions are ints read from the database and written into the SQL as
                // literals. The row key in the second statement is the only value bound through
                // the parameter.
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_48") + "=" + MapColumn("P1894_1_48") + "+1 WHERE " + MapColumn("P1894_1_48") + ">=" + toPositon + " AND " + MapColumn("P1894_1_48") + " < " + fromPosition;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_48") + "=" + toPositon + " WHERE " + MapColumn("P1894_1_18") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (fromPosition == toPositon)
            {
                // Equal positions: every row after toPositon moves back one step, and the moved
                // row takes toPositon+1, placing it directly behind the target row. For example,
                // with both at 4, rows at 5 and 6 become 6 and 7, and the moved row becomes 5.
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_48") + "=" + MapColumn("P1894_1_48") + "+1 WHERE " + MapColumn("P1894_1_48") + ">" + toPositon;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_48") + "=" + (toPositon + 1) + " WHERE " + MapColumn("P1894_1_18") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // Moving towards larger positions: rows after fromPosition up to and including
                // toPositon move one step forward (-1), and the moved row takes toPositon. For
                // example, with from at 2 and to at 5, positions 3, 4 and 5 become 2, 3 and 4 and
                // the moved row gets 5.
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_48") + "=" + MapColumn("P1894_1_48") + "-1 WHERE " + MapColumn("P1894_1_48") + "<=" + toPositon + " AND " + MapColumn("P1894_1_48") + " > " + fromPosition;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_48") + "=" + toPositon + " WHERE " + MapColumn("P1894_1_18") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same steps as MoveRecommend, applied to the P1894_1_49 column, so the two orderings are
        /// kept apart. The worked examples there hold here with P1894_1_49 in place of P1894_1_48.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (from == to) return;

            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18"));

            Command.CommandText = "SELECT " + MapColumn("P1894_1_49") + " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_18") + "=?";
            Command.Parameters["@P1894_1_18"].Value = to;
            int toPositon = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P1894_1_49") + " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_18") + "=?";
            Command.Parameters["@P1894_1_18"].Value = from;
            // As in MoveRecommend, from is read last so the shared parameter still points at the
            // moved row when the final UPDATE runs.
            int fromPosition = Convert.ToInt32(Command.ExecuteScalar());

            if (fromPosition > toPositon)
            {
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_49") + "=" + MapColumn("P1894_1_49") + "+1 WHERE " + MapColumn("P1894_1_49") + ">=" + toPositon + " AND " + MapColumn("P1894_1_49") + " < " + fromPosition;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_49") + "=" + toPositon + " WHERE " + MapColumn("P1894_1_18") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (fromPosition == toPositon)
            {
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_49") + "=" + MapColumn("P1894_1_49") + "+1 WHERE " + MapColumn("P1894_1_49") + ">" + toPositon;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_49") + "=" + (toPositon + 1) + " WHERE " + MapColumn("P1894_1_18") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_49") + "=" + MapColumn("P1894_1_49") + "-1 WHERE " + MapColumn("P1894_1_49") + "<=" + toPositon + " AND " + MapColumn("P1894_1_49") + " > " + fromPosition;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_49") + "=" + toPositon + " WHERE " + MapColumn("P1894_1_18") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns one page of O1894_1 rows as a DataTable whose columns carry the plain names and
        /// the types from MapCSType. condition is a filter over those names. Three pseudo-columns,
        /// P1894_1_56, P1894_1_57 and P1894_1_58, are rewritten here around a call to
        /// ParseCondition, and sort goes through ParseSort.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The columns are defined up front and filled by name in the read loop, so their order
            // here does not matter. Each name still needs a matching row assignment below, and the
            // select list must supply the value at the matching position.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P1894_1_17", MapCSType("P1894_1_17"));
            dataTable.Columns.Add("P1894_1_18", MapCSType("P1894_1_18"));
            dataTable.Columns.Add("P1894_1_20", MapCSType("P1894_1_20"));
            dataTable.Columns.Add("P1894_1_164", MapCSType("P1894_1_164"));
            dataTable.Columns.Add("P1894_1_19", MapCSType("P1894_1_19"));
            dataTable.Columns.Add("P1894_1_43", MapCSType("P1894_1_43"));
            dataTable.Columns.Add("P1894_1_165", MapCSType("P1894_1_165"));
            dataTable.Columns.Add("P1894_1_166", MapCSType("P1894_1_166"));
            dataTable.Columns.Add("P1894_1_167", MapCSType("P1894_1_167"));
            dataTable.Columns.Add("P1894_1_168", MapCSType("P1894_1_168"));
            dataTable.Columns.Add("P1894_1_181", MapCSType("P1894_1_181"));
            dataTable.Columns.Add("P1894_1_182", MapCSType("P1894_1_182"));
            dataTable.Columns.Add("P1894_1_183", MapCSType("P1894_1_183"));
            dataTable.Columns.Add("P1894_1_184", MapCSType("P1894_1_184"));
            dataTable.Columns.Add("P1894_1_185", MapCSType("P1894_1_185"));
            dataTable.Columns.Add("P1894_1_186", MapCSType("P1894_1_186"));
            dataTable.Columns.Add("P1894_1_21", MapCSType("P1894_1_21"));
            dataTable.Columns.Add("P1894_1_22", MapCSType("P1894_1_22"));
            dataTable.Columns.Add("P1894_1_23", MapCSType("P1894_1_23"));
            dataTable.Columns.Add("P1894_1_45", MapCSType("P1894_1_45"));
            dataTable.Columns.Add("P1894_1_169", MapCSType("P1894_1_169"));
            dataTable.Columns.Add("P1894_1_170", MapCSType("P1894_1_170"));
            dataTable.Columns.Add("P1894_1_171", MapCSType("P1894_1_171"));
            dataTable.Columns.Add("P1894_1_172", MapCSType("P1894_1_172"));
            dataTable.Columns.Add("P1894_1_24", MapCSType("P1894_1_24"));
            dataTable.Columns.Add("P1894_1_60", MapCSType("P1894_1_60"));
            dataTable.Columns.Add("P1894_1_173", MapCSType("P1894_1_173"));
            dataTable.Columns.Add("P1894_1_174", MapCSType("P1894_1_174"));
            dataTable.Columns.Add("P1894_1_175", MapCSType("P1894_1_175"));
            dataTable.Columns.Add("P1894_1_176", MapCSType("P1894_1_176"));
            dataTable.Columns.Add("P1894_1_25", MapCSType("P1894_1_25"));
            dataTable.Columns.Add("P1894_1_62", MapCSType("P1894_1_62"));
            dataTable.Columns.Add("P1894_1_177", MapCSType("P1894_1_177"));
            dataTable.Columns.Add("P1894_1_178", MapCSType("P1894_1_178"));
            dataTable.Columns.Add("P1894_1_179", MapCSType("P1894_1_179"));
            dataTable.Columns.Add("P1894_1_180", MapCSType("P1894_1_180"));
            dataTable.Columns.Add("P1894_1_26", MapCSType("P1894_1_26"));
            dataTable.Columns.Add("P1894_1_27", MapCSType("P1894_1_27"));
            dataTable.Columns.Add("P1894_1_28", MapCSType("P1894_1_28"));
            dataTable.Columns.Add("P1894_1_29", MapCSType("P1894_1_29"));
            dataTable.Columns.Add("P1894_1_30", MapCSType("P1894_1_30"));
            dataTable.Columns.Add("P1894_1_31", MapCSType("P1894_1_31"));
            dataTable.Columns.Add("P1894_1_32", MapCSType("P1894_1_32"));
            dataTable.Columns.Add("P1894_1_33", MapCSType("P1894_1_33"));
            dataTable.Columns.Add("P1894_1_34", MapCSType("P1894_1_34"));
            dataTable.Columns.Add("P1894_1_35", MapCSType("P1894_1_35"));
            dataTable.Columns.Add("P1894_1_40", MapCSType("P1894_1_40"));
            dataTable.Columns.Add("P1894_1_41", MapCSType("P1894_1_41"));
            dataTable.Columns.Add("P1894_1_65", MapCSType("P1894_1_65"));
            dataTable.Columns.Add("P1894_1_36", MapCSType("P1894_1_36"));
            dataTable.Columns.Add("P1894_1_37", MapCSType("P1894_1_37"));
            dataTable.Columns.Add("P1894_1_66", MapCSType("P1894_1_66"));
            dataTable.Columns.Add("P1894_1_38", MapCSType("P1894_1_38"));
            dataTable.Columns.Add("P1894_1_39", MapCSType("P1894_1_39"));
            dataTable.Columns.Add("P1894_1_46", MapCSType("P1894_1_46"));
            dataTable.Columns.Add("P1894_1_47", MapCSType("P1894_1_47"));
            dataTable.Columns.Add("P1894_1_48", MapCSType("P1894_1_48"));
            dataTable.Columns.Add("P1894_1_49", MapCSType("P1894_1_49"));
            dataTable.Columns.Add("P1894_1_50", MapCSType("P1894_1_50"));
            dataTable.Columns.Add("P1894_1_51", MapCSType("P1894_1_51"));
            dataTable.Columns.Add("P1894_1_52", MapCSType("P1894_1_52"));
            dataTable.Columns.Add("P1894_1_68", MapCSType("P1894_1_68"));
            dataTable.Columns.Add("P1894_1_191", MapCSType("P1894_1_191"));
            dataTable.Columns.Add("P1894_1_192", MapCSType("P1894_1_192"));
            dataTable.Columns.Add("P1894_1_193", MapCSType("P1894_1_193"));
            dataTable.Columns.Add("P1894_1_194", MapCSType("P1894_1_194"));
            dataTable.Columns.Add("P1894_1_64", MapCSType("P1894_1_64"));
            dataTable.Columns.Add("P1894_1_187", MapCSType("P1894_1_187"));
            dataTable.Columns.Add("P1894_1_188", MapCSType("P1894_1_188"));
            dataTable.Columns.Add("P1894_1_189", MapCSType("P1894_1_189"));
            dataTable.Columns.Add("P1894_1_190", MapCSType("P1894_1_190"));
            dataTable.Columns.Add("P1894_1_159", MapCSType("P1894_1_159"));
            dataTable.Columns.Add("P1894_1_160", MapCSType("P1894_1_160"));
            dataTable.Columns.Add("P1894_1_161", MapCSType("P1894_1_161"));
            dataTable.Columns.Add("P1894_1_162", MapCSType("P1894_1_162"));
            dataTable.Columns.Add("P1894_1_163", MapCSType("P1894_1_163"));

            Command.Parameters.Clear();

            // Both strings stay empty unless the condition filters on P1894_1_58. In that case
            // they open and close a parenthesised join to O1894_2 aliased mc.
            string joinOtherTables = string.Empty;
            string whereOtherTables = string.Empty;

            StringBuilder whereBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;

                // Only rows whose P1894_1_55 list contains |Lang| are returned. The caller's
                // condition is wrapped in parentheses so that an OR inside it cannot bypass the
                // language filter. For example, Lang "en" and condition "A OR B" give WHERE
                // P1894_1_55 LIKE '%|en|%' AND (A OR B).
                whereBuilder.Append(" WHERE P1894_1_55 LIKE '%|" + Lang + "|%' AND ");
                whereBuilder.Append("(" + condition + ")");

                // The lookarounds match the pseudo-column only as a whole word: preceded by the
                // start, whitespace or '(' and followed by whitespace, ')' or the end, with at
                // most one space on each side of '='. Only the first occurrence is rewritten. For
                // example, "P1894_1_56 = true" becomes "P1894_1_48>0" and "P1894_1_56=0" becomes
                // "P1894_1_48=0".
                m = Regex.Match(whereBuilder.ToString(), @"(?<=(^|\s|\())P1894_1_56\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    // The match is cut out and the replacement is inserted at the same index, so
                    // the text on both sides stays where it was.
                    whereBuilder.Remove(m.Index, m.Length);

                    // With IgnoreCase the captured value can be TRUE or True, hence ToLower before
                    // the comparison. "0" and any spelling of false go to the =0 branch.
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        whereBuilder.Insert(m.Index, "P1894_1_48>0");
                    else
                        whereBuilder.Insert(m.Index, "P1894_1_48=0");
                }

                // The second pseudo-column is searched in the text already rewritten above and
                // maps P1894_1_57 onto P1894_1_49 in the same way.
                m = Regex.Match(whereBuilder.ToString(), @"(?<=(^|\s|\())P1894_1_57\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    whereBuilder.Remove(m.Index, m.Length);

                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        whereBuilder.Insert(m.Index, "P1894_1_49>0");
                    else
                        whereBuilder.Insert(m.Index, "P1894_1_49=0");
                }

                // ParseCondition runs after the two flag rewrites, so it sees the real position
                // columns, and before the P1894_1_58 search. That search therefore runs on
                // whatever text ParseCondition leaves in the builder.
                ParseCondition(whereBuilder, "m");

                // P1894_1_58 is compared either with a digit string, used directly as a P1894_2_88
                // value, or with a GUID that may carry braces, single quotes or both. The GUID
                // form is turned into its P1894_2_88 value by an extra query against O1894_2.
                m = Regex.Match(whereBuilder.ToString(), @"(?<=(^|\s|\())P1894_1_58\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    whereBuilder.Remove(m.Index, m.Length);

                    object id = null;
                    if (m.Groups["InnerID"].Success)
                    {
                        id = m.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string guid = m.Groups["Guid"].Value;
                        // A bare GUID is wrapped in braces. A value that already starts with a
                        // brace or quote is used as captured, and the text goes into the lookup
                        // SQL as a literal.
                        if (!guid.StartsWith("{") && !guid.StartsWith("'"))
                            guid = "{" + guid + "}";

                        Command.CommandText = "SELECT " + MapColumn("P1894_2_88") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_87") + "=" + guid;

                        // This lookup replaces CommandText but adds no parameter. The parameter
                        // list is still empty here, so the ownership parameter added further down
                        // is bound as the first one.
                        id = Command.ExecuteScalar();
                    }

                    // The opening parenthesis goes in front of the main table name, and
                    // whereOtherTables closes it after the join. The FROM clause then reads
                    // (O1894_1 AS m INNER JOIN O1894_2 AS mc ON mc.P1894_2_87=m.P1894_1_19), using
                    // the mapped names.
                    joinOtherTables += "(";

                    whereOtherTables = " INNER JOIN " + MapTable("O1894_2") + " AS mc ON mc." + MapColumn("P1894_2_87") + "=m." + MapColumn("P1894_1_19") + ")";

                    // The pseudo-condition is replaced by a match on mc.P1894_2_88 itself or on a
                    // P1894_2_97 value that ends in .id or contains .id. followed by more text.
                    // With id 7, P1894_2_97 values "1.7" and "1.7.12" match but "1.17" does not,
                    // because the dot must come directly before the 7.
                    whereBuilder.Insert(m.Index,
                        "(mc." + MapColumn("P1894_2_88") + "=" + id +
                        " OR mc." + MapColumn("P1894_2_97") + " LIKE '%." + id + "'" +
                        " OR mc." + MapColumn("P1894_2_97") + " LIKE '%." + id + ".%')");
                }
            }
            else
            {
                // Without a condition only the language filter applies, written here with the m
                // alias and the mapped column name.
                whereBuilder.Append(" WHERE m." + MapColumn("P1894_1_55") +" LIKE '%|" + Lang + "|%'");
            }

            //权限条件
            if (CheckRight)
            {
                // Both branches above have put a WHERE into whereBuilder, so the length check
                // always leads to AND in this method. The owner parameter is the only one added to
                // the command here.
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    if (whereBuilder.Length > 0) whereBuilder.Append(" AND ");

                    whereBuilder.Append("m." + MapColumn("P1894_1_36") + "=?");
                    Command.Parameters.Add("@P1894_1_36", MapType("P1894_1_36")).Value = new Guid(user["ID"]);
                }
            }

            // ParseSort gets the alias m. Without a sort, the highest int key comes first.
            if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort, "m");
            else sort = " ORDER BY m." + MapColumn("P1894_1_18") + " DESC";

            StringBuilder sb = new StringBuilder("SELECT");

            // TOP fetches every row up to the end of the requested page, page*pageSize, and the
            // loop below skips the earlier rows on the client. For example, page 3 with pageSize
            // 10 gives TOP 30, skips 20 rows and keeps rows 21 to 30. With page or pageSize at 0
            // or below, no TOP is emitted.
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));

            sb.Append(" m." + MapColumn("P1894_1_17"));
            sb.Append(",m." + MapColumn("P1894_1_18"));
            sb.Append(",m." + MapColumn("P1894_1_20", Lang));
            sb.Append(",m." + MapColumn("P1894_1_164"));
            sb.Append(",m." + MapColumn("P1894_1_19"));
            sb.Append(",m." + MapColumn("P1894_1_43", Lang));
            sb.Append(",m." + MapColumn("P1894_1_165"));
            sb.Append(",m." + MapColumn("P1894_1_166"));
            sb.Append(",m." + MapColumn("P1894_1_167"));
            sb.Append(",m." + MapColumn("P1894_1_168"));
            sb.Append(",m." + MapColumn("P1894_1_181"));
            sb.Append(",m." + MapColumn("P1894_1_182", Lang));
            sb.Append(",m." + MapColumn("P1894_1_183"));
            sb.Append(",m." + MapColumn("P1894_1_184"));
            sb.Append(",m." + MapColumn("P1894_1_185"));
            sb.Append(",m." + MapColumn("P1894_1_186"));
            sb.Append(",m." + MapColumn("P1894_1_21"));
            sb.Append(",m." + MapColumn("P1894_1_22"));
            sb.Append(",m." + MapColumn("P1894_1_23"));
            sb.Append(",m." + MapColumn("P1894_1_45", Lang));
            sb.Append(",m." + MapColumn("P1894_1_169"));
            sb.Append(",m." + MapColumn("P1894_1_170"));
            sb.Append(",m." + MapColumn("P1894_1_171"));
            sb.Append(",m." + MapColumn("P1894_1_172"));
            sb.Append(",m." + MapColumn("P1894_1_24"));
            sb.Append(",m." + MapColumn("P1894_1_60", Lang));
            sb.Append(",m." + MapColumn("P1894_1_173"));
            sb.Append(",m." + MapColumn("P1894_1_174"));
            sb.Append(",m." + MapColumn("P1894_1_175"));
            sb.Append(",m." + MapColumn("P1894_1_176"));
            sb.Append(",m." + MapColumn("P1894_1_25"));
            sb.Append(",m." + MapColumn("P1894_1_62", Lang));
            sb.Append(",m." + MapColumn("P1894_1_177"));
            sb.Append(",m." + MapColumn("P1894_1_178"));
            sb.Append(",m." + MapColumn("P1894_1_179"));
            sb.Append(",m." + MapColumn("P1894_1_180"));
            sb.Append(",m." + MapColumn("P1894_1_26", Lang));
            sb.Append(",m." + MapColumn("P1894_1_27"));
            sb.Append(",m." + MapColumn("P1894_1_28"));
            sb.Append(",m." + MapColumn("P1894_1_29"));
            sb.Append(",m." + MapColumn("P1894_1_30"));
            sb.Append(",m." + MapColumn("P1894_1_31"));
            sb.Append(",m." + MapColumn("P1894_1_32", Lang));
            sb.Append(",m." + MapColumn("P1894_1_33", Lang));
            sb.Append(",m." + MapColumn("P1894_1_34"));
            sb.Append(",m." + MapColumn("P1894_1_35"));
            sb.Append(",m." + MapColumn("P1894_1_40", Lang));
            sb.Append(",m." + MapColumn("P1894_1_41", Lang));
            sb.Append(",m." + MapColumn("P1894_1_65"));
            sb.Append(",m." + MapColumn("P1894_1_36"));
            sb.Append(",m." + MapColumn("P1894_1_37"));
            sb.Append(",m." + MapColumn("P1894_1_66"));
            sb.Append(",m." + MapColumn("P1894_1_38"));
            sb.Append(",m." + MapColumn("P1894_1_39"));
            sb.Append(",m." + MapColumn("P1894_1_46"));
            sb.Append(",m." + MapColumn("P1894_1_47"));
            sb.Append(",m." + MapColumn("P1894_1_48"));
            sb.Append(",m." + MapColumn("P1894_1_49"));
            sb.Append(",m." + MapColumn("P1894_1_50"));
            sb.Append(",m." + MapColumn("P1894_1_51"));
            sb.Append(",m." + MapColumn("P1894_1_52"));
            sb.Append(",m." + MapColumn("P1894_1_68", Lang));
            sb.Append(",m." + MapColumn("P1894_1_191"));
            sb.Append(",m." + MapColumn("P1894_1_192"));
            sb.Append(",m." + MapColumn("P1894_1_193"));
            sb.Append(",m." + MapColumn("P1894_1_194"));
            sb.Append(",m." + MapColumn("P1894_1_64", Lang));
            sb.Append(",m." + MapColumn("P1894_1_187"));
            sb.Append(",m." + MapColumn("P1894_1_188"));
            sb.Append(",m." + MapColumn("P1894_1_189"));
            sb.Append(",m." + MapColumn("P1894_1_190"));
            sb.Append(",m." + MapColumn("P1894_1_159"));
            sb.Append(",m." + MapColumn("P1894_1_160"));
            sb.Append(",m." + MapColumn("P1894_1_161"));
            sb.Append(",m." + MapColumn("P1894_1_162"));
            sb.Append(",m." + MapColumn("P1894_1_163"));
            // joinOtherTables goes in front of the table name and whereOtherTables after its
            // alias. When both are empty strings this is a plain FROM O1894_1 AS m.
            sb.Append(" FROM " + joinOtherTables + MapTable("O1894_1") + " AS m");
            sb.Append(whereOtherTables + whereBuilder + sort);

            Command.CommandText = sb.ToString();

            // j counts the rows skipped, k the rows kept, and p is the number of rows to skip
            // before the page starts.
            int j = 0, k = 0;
            int p = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();

            while (DataReader.Read())
            {
                // A pageSize of -1 turns paging off: there is no TOP and every row is read. Other
                // values page. pageSize 0 returns an empty table, because k == 0 ends the loop at
                // once. page 0 with a positive size gives a negative p and returns the first
                // pageSize rows.
                if (pageSize != -1)
                {
                    if (j < p) { j++; continue; }
                    if (k == pageSize) break;
                }

                DataRow row = dataTable.NewRow();
                int i = 0;
                row["P1894_1_17"] = DataReader[i++];
                row["P1894_1_18"] = DataReader[i++];
                row["P1894_1_20"] = DataReader[i++];
                row["P1894_1_164"] = DataReader[i++];
                // Same DBNull-to-Guid.Empty handling as in Get, so Get's dictionary and these rows
                // agree on these columns.
                row["P1894_1_19"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1894_1_43"] = DataReader[i++];
                row["P1894_1_165"] = DataReader[i++];
                row["P1894_1_166"] = DataReader[i++];
                row["P1894_1_167"] = DataReader[i++];
                row["P1894_1_168"] = DataReader[i++];
                row["P1894_1_181"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1894_1_182"] = DataReader[i++];
                row["P1894_1_183"] = DataReader[i++];
                row["P1894_1_184"] = DataReader[i++];
                row["P1894_1_185"] = DataReader[i++];
                row["P1894_1_186"] = DataReader[i++];
                row["P1894_1_21"] = DataReader[i++];
                row["P1894_1_22"] = DataReader[i++];
                row["P1894_1_23"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1894_1_45"] = DataReader[i++];
                row["P1894_1_169"] = DataReader[i++];
                row["P1894_1_170"] = DataReader[i++];
                row["P1894_1_171"] = DataReader[i++];
                row["P1894_1_172"] = DataReader[i++];
                row["P1894_1_24"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1894_1_60"] = DataReader[i++];
                row["P1894_1_173"] = DataReader[i++];
                row["P1894_1_174"] = DataReader[i++];
                row["P1894_1_175"] = DataReader[i++];
                row["P1894_1_176"] = DataReader[i++];
                row["P1894_1_25"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1894_1_62"] = DataReader[i++];
                row["P1894_1_177"] = DataReader[i++];
                row["P1894_1_178"] = DataReader[i++];
                row["P1894_1_179"] = DataReader[i++];
                row["P1894_1_180"] = DataReader[i++];
                row["P1894_1_26"] = DataReader[i++];
                row["P1894_1_27"] = DataReader[i++];
                row["P1894_1_28"] = DataReader[i++];
                row["P1894_1_29"] = DataReader[i++];
                row["P1894_1_30"] = DataReader[i++];
                row["P1894_1_31"] = DataReader[i++];
                row["P1894_1_32"] = DataReader[i++];
                row["P1894_1_33"] = DataReader[i++];
                row["P1894_1_34"] = DataReader[i++];
                row["P1894_1_35"] = DataReader[i++];
                row["P1894_1_40"] = DataReader[i++];
                row["P1894_1_41"] = DataReader[i++];
                row["P1894_1_65"] = DataReader[i++];
                row["P1894_1_36"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1894_1_37"] = DataReader[i++];
                row["P1894_1_66"] = DataReader[i++];
                row["P1894_1_38"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1894_1_39"] = DataReader[i++];
                row["P1894_1_46"] = DataReader[i++];
                row["P1894_1_47"] = DataReader[i++];
                row["P1894_1_48"] = DataReader[i++];
                row["P1894_1_49"] = DataReader[i++];
                row["P1894_1_50"] = DataReader[i++];
                row["P1894_1_51"] = DataReader[i++];
                row["P1894_1_52"] = DataReader[i++];
                row["P1894_1_68"] = DataReader[i++];
                row["P1894_1_191"] = DataReader[i++];
                row["P1894_1_192"] = DataReader[i++];
                row["P1894_1_193"] = DataReader[i++];
                row["P1894_1_194"] = DataReader[i++];
                row["P1894_1_64"] = DataReader[i++];
                row["P1894_1_187"] = DataReader[i++];
                row["P1894_1_188"] = DataReader[i++];
                row["P1894_1_189"] = DataReader[i++];
                row["P1894_1_190"] = DataReader[i++];
                row["P1894_1_159"] = DataReader[i++];
                row["P1894_1_160"] = DataReader[i++];
                // Same fallback as in Get: a NULL P1894_1_161 takes the int key at position 1.
                row["P1894_1_161"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
                row["P1894_1_162"] = DataReader[i++];
                row["P1894_1_163"] = DataReader[i++];

                dataTable.Rows.Add(row);

                k++;
            }

            // Closing the reader frees the shared command. The table holds at most pageSize rows
            // when paging is on.
            DataReader.Close();
            return dataTable;
        }

        /// <summary>
        /// 获取记录数
        /// </summary>
        /// <param name="condition">附加条件</param>
        public int GetRecordCount(string condition)
        {
            // Counts the rows that List pages through for the same condition. The WHERE text, the
            // pseudo-column rewrites, the O1894_2 join and the ownership filter are built exactly
            // as in List, so a change to one method must be copied to the other, or the page count
            // and the pages will not agree.
            Command.Parameters.Clear();

            string joinOtherTables = string.Empty;
            string whereOtherTables = string.Empty;

            StringBuilder whereBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;

                whereBuilder.Append(" WHERE P1894_1_55 LIKE '%|" + Lang + "|%' AND ");
                whereBuilder.Append("(" + condition + ")");

                m = Regex.Match(whereBuilder.ToString(), @"(?<=(^|\s|\())P1894_1_56\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    whereBuilder.Remove(m.Index, m.Length);

                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        whereBuilder.Insert(m.Index, "P1894_1_48>0");
                    else
                        whereBuilder.Insert(m.Index, "P1894_1_48=0");
                }

                m = Regex.Match(whereBuilder.ToString(), @"(?<=(^|\s|\())P1894_1_57\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    whereBuilder.Remove(m.Index, m.Length);

                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        whereBuilder.Insert(m.Index, "P1894_1_49>0");
                    else
                        whereBuilder.Insert(m.Index, "P1894_1_49=0");
                }

                ParseCondition(whereBuilder, "m");

                m = Regex.Match(whereBuilder.ToString(), @"(?<=(^|\s|\())P1894_1_58\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    whereBuilder.Remove(m.Index, m.Length);

                    object id = null;
                    if (m.Groups["InnerID"].Success)
                    {
                        id = m.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string guid = m.Groups["Guid"].Value;
                        if (!guid.StartsWith("{") && !guid.StartsWith("'"))
                            guid = "{" + guid + "}";

                        Command.CommandText = "SELECT " + MapColumn("P1894_2_88") + " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_87") + "=" + guid;

                        id = Command.ExecuteScalar();
                    }

                    joinOtherTables += "(";

                    whereOtherTables = " INNER JOIN " + MapTable("O1894_2") + " AS mc ON mc." + MapColumn("P1894_2_87") + "=m." + MapColumn("P1894_1_19") + ")";

                    whereBuilder.Insert(m.Index,
                        "(mc." + MapColumn("P1894_2_88") + "=" + id +
                        " OR mc." + MapColumn("P1894_2_97") + " LIKE '%." + id + "'" +
                        " OR mc." + MapColumn("P1894_2_97") + " LIKE '%." + id + ".%')");
                }
            }
            else
            {
                whereBuilder.Append(" WHERE m." + MapColumn("P1894_1_55") +" LIKE '%|" + Lang + "|%'");
            }

            //权限条件
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    if (whereBuilder.Length > 0) whereBuilder.Append(" AND ");

                    whereBuilder.Append("m." + MapColumn("P1894_1_36") + "=?");
                    Command.Parameters.Add("@P1894_1_36", MapType("P1894_1_36")).Value = new Guid(user["ID"]);
                }
            }

            // COUNT(*) ignores sort and paging. The join strings wrap the table the same way as in
            // List.
            Command.CommandText = "SELECT COUNT(*) FROM " + joinOtherTables + MapTable("O1894_1") + " AS m" + whereOtherTables + whereBuilder;

            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Adds one to P1894_1_47 for the row with int key id in a single UPDATE, so the increment
        /// is done by the database rather than by reading and writing back here. No ownership
        /// filter applies to the counters, and an unknown id changes no row.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            Command.CommandText =
                "UPDATE " + MapTable("O1894_1") + " SET " +
                MapColumn("P1894_1_47") + "=" + MapColumn("P1894_1_47") + "+1 WHERE " +
                MapColumn("P1894_1_18") + "=?";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same single-statement increment, on P1894_1_50.
        /// </summary>
        public void IncrementUp(int id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            Command.CommandText =
                "UPDATE " + MapTable("O1894_1") + " SET " +
                MapColumn("P1894_1_50") + "=" + MapColumn("P1894_1_50") + "+1 WHERE " +
                MapColumn("P1894_1_18") + "=?";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same single-statement increment, on P1894_1_51.
        /// </summary>
        public void IncrementDown(int id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            Command.CommandText =
                "UPDATE " + MapTable("O1894_1") + " SET " +
                MapColumn("P1894_1_51") + "=" + MapColumn("P1894_1_51") + "+1 WHERE " +
                MapColumn("P1894_1_18") + "=?";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds one to P1894_1_52, the same column that Url.IncrementError raises on the O1894_1
        /// row a failing url belongs to.
        /// </summary>
        public void IncrementError(int id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            Command.CommandText =
                "UPDATE " + MapTable("O1894_1") + " SET " +
                MapColumn("P1894_1_52") + "=" + MapColumn("P1894_1_52") + "+1 WHERE " +
                MapColumn("P1894_1_18") + "=?";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads P1894_1_46, which Url.IncrementDownCount raises each time one of the row's urls is
        /// counted; Download has no increment of its own for it. A missing row gives 0, because
        /// Convert.ToInt32(null) is 0.
        /// </summary>
        public int GetDownCount(int id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1894_1_46") + " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_18") + "=?";

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads the P1894_1_47 counter that IncrementHitCount raises, with 0 for a missing row.
        /// </summary>
        public int GetHitCount(int id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1894_1_47") + " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_18") + "=?";

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads the P1894_1_50 counter that IncrementUp raises.
        /// </summary>
        public int GetUp(int id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1894_1_50") + " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_18") + "=?";

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads the P1894_1_51 counter that IncrementDown raises.
        /// </summary>
        public int GetDown(int id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1894_1_51") + " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_18") + "=?";

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads P1894_1_52, raised both by IncrementError here and by Url.IncrementError.
        /// </summary>
        public int GetError(int id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P1894_1_52") + " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_18") + "=?";

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Bulk rewrite chosen by property. "CategoryID" moves rows from one O1894_2 entry to
        /// another and copies five values from the target entry. "Name", "Description", "Picture",
        /// "Thumbnail" and "URL" replace a substring in one text column of every matching row. Any
        /// other property value matches no case and does nothing.
        /// </summary>
        public void Replace(string property, string from, string to)
        {
            switch (property)
            {
                case "CategoryID":
                    {
                        #region 联动更新

                        Command.Parameters.Clear();
                        // new Guid(to) throws FormatException for a string that is not a GUID,
                        // before any query runs. This parameter is never removed: after the SELECT
                        // it stays first in the list and supplies the first '?' of the UPDATE, the
                        // new P1894_1_19 value.
                        Command.Parameters.Add("@P1894_2_87", MapType("P1894_2_87")).Value = new Guid(to);

                        Command.CommandText = "SELECT " + MapColumn("P1894_2_90", Lang) + "," + MapColumn("P1894_2_195") + "," + MapColumn("P1894_2_196") + "," + MapColumn("P1894_2_197") + "," + MapColumn("P1894_2_198") +
                            " FROM " + MapTable("O1894_2") + " WHERE " + MapColumn("P1894_2_87") + "=?";

                        // The five values are read by position in SELECT order and kept in locals,
                        // because the reader must be closed before the UPDATE runs on the same
                        // command.
                        DataReader = Command.ExecuteReader();
                        DataReader.Read();

                        object name = DataReader[0];
                        object keywords = DataReader[1];
                        object description = DataReader[2];
                        object picture = DataReader[3];
                        object thumbnail = DataReader[4];

                        DataReader.Close();

                        // These five are added after the kept target GUID, and the from GUID last,
                        // matching the six SET placeholders followed by the WHERE placeholder.
                        Command.Parameters.Add("@P1894_1_43", MapType("P1894_1_43")).Value = name;
                        Command.Parameters.Add("@P1894_1_165", MapType("P1894_1_165")).Value = keywords;
                        Command.Parameters.Add("@P1894_1_166", MapType("P1894_1_166")).Value = description;
                        Command.Parameters.Add("@P1894_1_167", MapType("P1894_1_167")).Value = picture;
                        Command.Parameters.Add("@P1894_1_168", MapType("P1894_1_168")).Value = thumbnail;

                        Command.Parameters.Add("@P1894_1_19", MapType("P1894_1_19")).Value = new Guid(from);

                        // With from A and to B, every O1894_1 row whose P1894_1_19 is A gets B
                        // there, and P1894_1_43 (in its Lang form) and P1894_1_165 to P1894_1_168
                        // are overwritten with B's values from O1894_2.
                        Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " +
                            MapColumn("P1894_1_19") + "=?," +
                            MapColumn("P1894_1_43", Lang) + "=?," +
                            MapColumn("P1894_1_165") + "=?," +
                            MapColumn("P1894_1_166") + "=?," +
                            MapColumn("P1894_1_167") + "=?," +
                            MapColumn("P1894_1_168") + "=? WHERE " +
                            MapColumn("P1894_1_19") + "=?";

                        Command.ExecuteNonQuery();

                        #endregion

                        break;
                    }
                    case "Name":
                        {
                            #region Name
                            // from is bound to the LIKE placeholder, which the query surrounds
                            // with '%', so every row containing the text is selected.
                            Command.Parameters.Clear();
                            Command.Parameters.Add("@P1894_1_20", MapType("P1894_1_20")).Value = from;

                            // The adapter uses Command as its select command, so Fill runs the
                            // query and loads all matching rows into memory before any UPDATE is
                            // issued on the same command.
                            OleDbDataAdapter adapter = new OleDbDataAdapter();
                            adapter.SelectCommand = Command;

                            DataTable dataTable = new DataTable();

                            Command.CommandText = "SELECT " + MapColumn("P1894_1_20", Lang) + "," + MapColumn("P1894_1_18") +
                                " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_20", Lang) + " LIKE '%' + ? + '%'";
                            adapter.Fill(dataTable);

                            // The key parameter is added after Fill. Parameter 0, the search text
                            // until now, becomes the new value, and parameter 1 holds the key,
                            // matching the UPDATE's SET ? then WHERE ? order.
                            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18"));
                            foreach (DataRow row in dataTable.Rows)
                            {
                                // string.Replace swaps every occurrence. For example, from "old"
                                // and to "new" turn "old-old.zip" into "new-new.zip".
                                Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
                                Command.Parameters[1].Value = row[1];
                                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_20", Lang) + "=? WHERE " + MapColumn("P1894_1_18") + "=?";
                                Command.ExecuteNonQuery();
                            }
                            #endregion
                            break;
                        }
                    case "Description":
                        {
                            #region Description
                            Command.Parameters.Clear();
                            // This case binds the search text as VarWChar directly instead of
                            // using MapType; otherwise it follows the Name steps on P1894_1_33 in
                            // its Lang form.
                            Command.Parameters.Add("@P1894_1_33", OleDbType.VarWChar).Value = from;

                            OleDbDataAdapter adapter = new OleDbDataAdapter();
                            adapter.SelectCommand = Command;

                            DataTable dataTable = new DataTable();

                            Command.CommandText = "SELECT " + MapColumn("P1894_1_33", Lang) + "," + MapColumn("P1894_1_18") +
                                " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_33", Lang) + " LIKE '%' + ? + '%'";
                            adapter.Fill(dataTable);

                            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18"));
                            foreach (DataRow row in dataTable.Rows)
                            {
                                Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
                                Command.Parameters[1].Value = row[1];
                                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_33", Lang) + "=? WHERE " + MapColumn("P1894_1_18") + "=?";
                                Command.ExecuteNonQuery();
                            }
                            #endregion
                            break;
                        }
                    case "Picture":
                        {
                            #region Picture
                            Command.Parameters.Clear();
                            // Same steps as Name on P1894_1_34, which is mapped without Lang.
                            Command.Parameters.Add("@P1894_1_34", MapType("P1894_1_34")).Value = from;

                            OleDbDataAdapter adapter = new OleDbDataAdapter();
                            adapter.SelectCommand = Command;

                            DataTable dataTable = new DataTable();

                            Command.CommandText = "SELECT " + MapColumn("P1894_1_34") + "," + MapColumn("P1894_1_18") +
                                " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_34") + " LIKE '%' + ? + '%'";
                            adapter.Fill(dataTable);

                            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18"));
                            foreach (DataRow row in dataTable.Rows)
                            {
                                Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
                                Command.Parameters[1].Value = row[1];
                                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_34") + "=? WHERE " + MapColumn("P1894_1_18") + "=?";
                                Command.ExecuteNonQuery();
                            }
                            #endregion
                            break;
                        }
                    case "Thumbnail":
                        {
                            #region Thumbnail
                            Command.Parameters.Clear();
                            // Same steps as Name on P1894_1_35, mapped without Lang.
                            Command.Parameters.Add("@P1894_1_35", MapType("P1894_1_35")).Value = from;

                            OleDbDataAdapter adapter = new OleDbDataAdapter();
                            adapter.SelectCommand = Command;

                            DataTable dataTable = new DataTable();

                            Command.CommandText = "SELECT " + MapColumn("P1894_1_35") + "," + MapColumn("P1894_1_18") +
                                " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_35") + " LIKE '%' + ? + '%'";
                            adapter.Fill(dataTable);

                            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18"));
                            foreach (DataRow row in dataTable.Rows)
                            {
                                Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
                                Command.Parameters[1].Value = row[1];
                                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_35") + "=? WHERE " + MapColumn("P1894_1_18") + "=?";
                                Command.ExecuteNonQuery();
                            }
                            #endregion
                            break;
                        }
                    case "URL":
                        {
                            #region URL
                            Command.Parameters.Clear();
                            // Works on O1894_4 rather than O1894_1: rows are matched on P1894_4_82
                            // and updated by their P1894_4_78 key.
                            Command.Parameters.Add("@P1894_4_82", MapType("P1894_4_82")).Value = from;

                            OleDbDataAdapter adapter = new OleDbDataAdapter();
                            adapter.SelectCommand = Command;

                            DataTable dataTable = new DataTable();

                            Command.CommandText = "SELECT " + MapColumn("P1894_4_82") + "," + MapColumn("P1894_4_78") +
                                " FROM " + MapTable("O1894_4") + " WHERE " + MapColumn("P1894_4_82") + " LIKE '%' + ? + '%'";
                            adapter.Fill(dataTable);

                            Command.Parameters.Add("@P1894_4_78", MapType("P1894_4_78"));
                            foreach (DataRow row in dataTable.Rows)
                            {
                                Command.Parameters[0].Value = row[0].ToString().Replace(from, to);
                                Command.Parameters[1].Value = row[1];
                                Command.CommandText = "UPDATE " + MapTable("O1894_4") + " SET " + MapColumn("P1894_4_82") + "=? WHERE " + MapColumn("P1894_4_78") + "=?";
                                Command.ExecuteNonQuery();
                            }
                        }
                        #endregion
                        break;
                }
        }
        #endregion

        /// <summary>
        /// Explicit IDalBase implementation that forwards to the base CheckRight. The unqualified
        /// CheckRight checks in this class read that same base value.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }

        #region Inner Class
        /// <summary>
        /// Works on O1894_14, whose rows pair a P1894_14_71 GUID with a P1894_14_72 GUID and are
        /// keyed by P1894_14_69 (compared with Guid values) and P1894_14_70 (read as int). List
        /// joins O1894_15 on P1894_14_72, and FilterList groups by it. No ownership filter is
        /// applied here.
        /// </summary>
        public class Tag : OleDbBase, Dal.Download.ITag, IDalBase
        {
            #region 实现方法

            /// <summary>
            /// Same lookup as Download's, on O1894_14: 0 when no row matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_14_69", MapType("P1894_14_69")).Value = guid;

                Command.CommandText = "SELECT " + MapColumn("P1894_14_70") + " FROM " + MapTable("O1894_14") +
                    " WHERE " + MapColumn("P1894_14_69") + "=?";

                object returnValue = Command.ExecuteScalar();
                if (returnValue == null) return 0;
                else return (int)returnValue;
            }

            /// <summary>
            /// Guid.Empty when no row has the given P1894_14_70 key.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_14_70", MapType("P1894_14_70")).Value = id;

                Command.CommandText = "SELECT " + MapColumn("P1894_14_69") + " FROM " + MapTable("O1894_14") +
                    " WHERE " + MapColumn("P1894_14_70") + "=?";

                object returnValue = Command.ExecuteScalar();
                if (returnValue == null) return Guid.Empty;
                else return (Guid)returnValue;
            }

            /// <summary>
            /// Unlike Download.Get, only an actual Guid selects P1894_14_69. A string, even one
            /// shaped like a GUID, is bound to the int key P1894_14_70.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();

                StringBuilder sb = new StringBuilder("SELECT TOP 1");
                sb.Append(" " + MapColumn("P1894_14_69"));
                sb.Append("," + MapColumn("P1894_14_70"));
                sb.Append("," + MapColumn("P1894_14_71"));
                sb.Append("," + MapColumn("P1894_14_72"));
                sb.Append(" FROM " + MapTable("O1894_14"));

                if (id is Guid)
                {
                    Command.CommandText = sb + " WHERE " + MapColumn("P1894_14_69") + "=?";
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_14_69", MapType("P1894_14_69")).Value = id;
                }
                else
                {
                    Command.CommandText = sb + " WHERE " + MapColumn("P1894_14_70") + "=?";
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_14_70", MapType("P1894_14_70")).Value = id;
                }

                DataReader = Command.ExecuteReader();
                // Returns null when nothing matches. DBNull values are passed through as they are.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();

                int i = 0;
                dic["P1894_14_69"] = DataReader[i++];
                dic["P1894_14_70"] = DataReader[i++];
                dic["P1894_14_71"] = DataReader[i++];
                dic["P1894_14_72"] = DataReader[i++];

                DataReader.Close();
                return dic;
            }

            /// <summary>
            /// Inserts item as given. Unlike Download.Add, no language or position keys are added
            /// before PrepareParameters.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();

                StringBuilder columns = new StringBuilder();
                StringBuilder values = new StringBuilder();

                PrepareParameters(columns, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1894_14") +
                    "(" + columns + ") VALUES(" + values + ")";

                Command.ExecuteNonQuery();

            }

            /// <summary>
            /// Always throws NotSupportedException.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Deletes by int key. CommandText is set before the parameters are cleared, which
            /// makes no difference because the command only runs after the new parameter has been
            /// added.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1894_14") + " WHERE " + MapColumn("P1894_14_70") + "=?";

                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_14_70", MapType("P1894_14_70")).Value = id;

                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Deletes every row that has both GUIDs, so repeated copies of the same pair are all
            /// removed. The parameter order matches P1894_14_71 then P1894_14_72 in the WHERE.
            /// </summary>
            public void Delete(Guid downloadID, Guid tagID)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_14_71", MapType("P1894_14_71")).Value = downloadID;
                Command.Parameters.Add("@P1894_14_72", MapType("P1894_14_72")).Value = tagID;

                Command.CommandText = "DELETE FROM " + MapTable("O1894_14") +
                    " WHERE " + MapColumn("P1894_14_71") + "=? AND " + MapColumn("P1894_14_72") + "=?";

                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Pages through O1894_14 rows joined to O1894_15. The select list has eight positions:
            /// 0 mt.P1894_14_70, 1 mt.P1894_14_72, 2 to 6 t.P1894_15_167 (in its Lang form), 202,
            /// 203, 204 and 205, and 7 t.P1894_15_166. Paging follows Download.List.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("P1894_14_70", MapCSType("P1894_14_70"));
                // Two result columns take their types from O1894_15 columns: P1894_14_72 is typed
                // like P1894_15_165, the column it is joined to, and P1894_14_73 like
                // P1894_15_167, whose value it receives.
                dataTable.Columns.Add("P1894_14_72", MapCSType("P1894_15_165"));
                dataTable.Columns.Add("P1894_14_73", MapCSType("P1894_15_167"));
                dataTable.Columns.Add("P1894_14_74", MapCSType("P1894_14_74"));
                dataTable.Columns.Add("P1894_14_229", MapCSType("P1894_14_229"));
                dataTable.Columns.Add("P1894_14_230", MapCSType("P1894_14_230"));
                dataTable.Columns.Add("P1894_14_231", MapCSType("P1894_14_231"));

                Command.Parameters.Clear();

                // The inner join is always present, so only rows whose P1894_14_72 has a matching
                // O1894_15 row are listed.
                string whereOtherTables = " INNER JOIN " + MapTable("O1894_15") + " AS t ON t." + MapColumn("P1894_15_165") + "=mt." + MapColumn("P1894_14_72");

                StringBuilder whereBuilder = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    // The condition is used as given, with no language or ownership clause, and
                    // then passed to ParseCondition with alias mt.
                    whereBuilder.Append(" WHERE " + condition);
                    ParseCondition(whereBuilder, "mt");
                }

                if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort, "mt");
                else sort = " ORDER BY mt." + MapColumn("P1894_14_70") + " DESC";

                StringBuilder sb = new StringBuilder("SELECT");

                if (page > 0 && pageSize > 0)
                    sb.Append(" TOP " + (page * pageSize));

                // Eight columns are selected but the table has seven. The eighth, t.P1894_15_166
                // at position 7, is only read as a fallback below.
                sb.Append(" mt." + MapColumn("P1894_14_70"));
                sb.Append(",mt." + MapColumn("P1894_14_72"));
                sb.Append(",t." + MapColumn("P1894_15_167", Lang));
                sb.Append(",t." + MapColumn("P1894_15_202"));
                sb.Append(",t." + MapColumn("P1894_15_203"));
                sb.Append(",t." + MapColumn("P1894_15_204"));
                sb.Append(",t." + MapColumn("P1894_15_205"));
                sb.Append(",t." + MapColumn("P1894_15_166"));
                sb.Append(" FROM " + MapTable("O1894_14") + " AS mt");
                sb.Append(whereOtherTables + whereBuilder + sort);

                Command.CommandText = sb.ToString();

                int j = 0, k = 0;
                int p = (page - 1) * pageSize;

                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (j < p) { j++; continue; }
                        if (k == pageSize) break;
                    }

                    DataRow row = dataTable.NewRow();
                    int i = 0;
                    row["P1894_14_70"] = DataReader[i++];
                    row["P1894_14_72"] = DataReader[i++];
                    row["P1894_14_73"] = DataReader[i++];
                    row["P1894_14_74"] = DataReader[i++];
                    row["P1894_14_229"] = DataReader[i++];
                    // When t.P1894_15_204 at position 5 is NULL, the value of t.P1894_15_166 at
                    // position 7 goes into P1894_14_230 instead.
                    row["P1894_14_230"] = DataReader[i] == DBNull.Value ? DataReader[7] : DataReader[i]; i++;
                    row["P1894_14_231"] = DataReader[i++];
                    dataTable.Rows.Add(row);

                    k++;
                }

                DataReader.Close();
                return dataTable;
            }

            /// <summary>
            /// 获取记录数
            /// </summary>
            /// <param name="condition">附加条件</param>
            public int GetRecordCount(string condition)
            {
                // Uses the same inner join and condition handling as List, so rows without an
                // O1894_15 match are left out of the count just as they are left out of the list.
                Command.Parameters.Clear();

                string whereOtherTables = " INNER JOIN " + MapTable("O1894_15") + " AS t ON t." + MapColumn("P1894_15_165") + "=mt." + MapColumn("P1894_14_72");

                StringBuilder whereBuilder = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    whereBuilder.Append(" WHERE " + condition);
                    ParseCondition(whereBuilder, "mt");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_14") + " AS mt" + whereOtherTables + whereBuilder;

                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Returns one row per P1894_14_72 value with its O1894_15 columns and COUNT(*), the
            /// number of O1894_14 rows that carry that value. Paging works as in List.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("P1894_14_73", MapCSType("P1894_14_73"));
                dataTable.Columns.Add("P1894_14_74", MapCSType("P1894_14_74"));
                dataTable.Columns.Add("P1894_14_229", MapCSType("P1894_14_229"));
                dataTable.Columns.Add("P1894_14_230", MapCSType("P1894_14_230"));
                dataTable.Columns.Add("P1894_14_231", MapCSType("P1894_14_231"));
                dataTable.Columns.Add("P1894_14_75", MapCSType("P1894_14_75"));
                dataTable.Columns.Add("P1894_14_76", MapCSType("P1894_14_76"));

                // sort may use the words UsedTimes and HitCount, which are replaced by the 1-based
                // ORDER BY positions 7, COUNT(*), and 6, t.P1894_15_168. For example, "UsedTimes
                // DESC, HitCount DESC" becomes ORDER BY 7 DESC, 6 DESC. Without a sort, the
                // highest counts come first.
                if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + sort.Replace("UsedTimes", "7").Replace("HitCount", "6");
                else sort = " ORDER BY 7 DESC";

                StringBuilder sb = new StringBuilder("SELECT");

                if (page > 0 && pageSize > 0)
                    sb.Append(" TOP " + (page * pageSize));

                sb.Append(" t." + MapColumn("P1894_15_167", Lang));
                sb.Append(",t." + MapColumn("P1894_15_202"));
                sb.Append(",t." + MapColumn("P1894_15_203"));
                sb.Append(",t." + MapColumn("P1894_15_204"));
                sb.Append(",t." + MapColumn("P1894_15_205"));
                sb.Append(",t." + MapColumn("P1894_15_168"));
                sb.Append(",COUNT(*)");
                sb.Append(",t." + MapColumn("P1894_15_166"));
                // Every selected column that is not an aggregate also appears in GROUP BY, as the
                // SQL grouping rule requires. vtr.P1894_14_72 is included as well, so there is one
                // output row per value of it.
                sb.Append(" FROM " + MapTable("O1894_14") + " AS vtr" +
                    " INNER JOIN " + MapTable("O1894_15") + " AS t ON t." + MapColumn("P1894_15_165") + "=vtr." + MapColumn("P1894_14_72") +
                    " GROUP BY vtr." + MapColumn("P1894_14_72") +
                    ",t." + MapColumn("P1894_15_167", Lang) +
                    ",t." + MapColumn("P1894_15_202") +
                    ",t." + MapColumn("P1894_15_203") +
                    ",t." + MapColumn("P1894_15_204") +
                    ",t." + MapColumn("P1894_15_205") +
                    ",t." + MapColumn("P1894_15_168") +
                    ",t." + MapColumn("P1894_15_166") +
                    sort);

                Command.CommandText = sb.ToString();

                int j = 0, k = 0;
                int p = (page - 1) * pageSize;

                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (j < p) { j++; continue; }
                        if (k == pageSize) break;
                    }

                    DataRow row = dataTable.NewRow();
                    int i = 0;
                    row["P1894_14_73"] = DataReader[i++];
                    row["P1894_14_74"] = DataReader[i++];
                    row["P1894_14_229"] = DataReader[i++];
                    // Reader positions are 0-based, unlike ORDER BY: position 3 is t.P1894_15_204,
                    // and when it is NULL the value at position 7, t.P1894_15_166, is used.
                    // P1894_14_75 receives t.P1894_15_168 and P1894_14_76 receives the count.
                    row["P1894_14_230"] = DataReader[i] == DBNull.Value ? DataReader[7] : DataReader[i]; i++;
                    row["P1894_14_231"] = DataReader[i++];
                    row["P1894_14_75"] = DataReader[i++];
                    row["P1894_14_76"] = DataReader[i++];                    
                    dataTable.Rows.Add(row);

                    k++;
                }

                DataReader.Close();
                return dataTable;
            }

            /// <summary>
            /// Counts the distinct P1894_14_72 values in O1894_14, which matches the number of
            /// groups FilterList can page through when every value has an O1894_15 row.
            /// </summary>
            public int GetFilterRecordCount()
            {
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1894_14_72") + " FROM " + MapTable("O1894_14") + ")";

                return Convert.ToInt32(Command.ExecuteScalar());
            }
            #endregion

            /// <summary>
            /// Forwards to the base flag. No query in Tag reads it.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }
        }

        /// <summary>
        /// Same structure as Tag for O1894_11, keyed by P1894_11_9 (compared with Guid values) and
        /// P1894_11_10 (read as int). Listings join O1894_7 on P1894_11_12, and nothing in this
        /// class applies an ownership filter.
        /// </summary>
        public class Platform : OleDbBase, Dal.Download.IPlatform, IDalBase
        {
            #region 实现方法

            /// <summary>
            /// Returns the P1894_11_10 int key for a P1894_11_9 GUID, or 0 when no row matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_11_9", MapType("P1894_11_9")).Value = guid;

                Command.CommandText = "SELECT " + MapColumn("P1894_11_10") + " FROM " + MapTable("O1894_11") +
                    " WHERE " + MapColumn("P1894_11_9") + "=?";

                object returnValue = Command.ExecuteScalar();
                if (returnValue == null) return 0;
                else return (int)returnValue;
            }

            /// <summary>
            /// Guid.Empty when no row has the given P1894_11_10 key.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_11_10", MapType("P1894_11_10")).Value = id;

                Command.CommandText = "SELECT " + MapColumn("P1894_11_9") + " FROM " + MapTable("O1894_11") +
                    " WHERE " + MapColumn("P1894_11_10") + "=?";

                object returnValue = Command.ExecuteScalar();
                if (returnValue == null) return Guid.Empty;
                else return (Guid)returnValue;
            }

            /// <summary>
            /// A Guid selects P1894_11_9. Any other id, strings included, is bound to P1894_11_10.
            /// Returns null on no match.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();

                StringBuilder sb = new StringBuilder("SELECT TOP 1");
                sb.Append(" " + MapColumn("P1894_11_9"));
                sb.Append("," + MapColumn("P1894_11_10"));
                sb.Append("," + MapColumn("P1894_11_11"));
                sb.Append("," + MapColumn("P1894_11_12"));
                sb.Append(" FROM " + MapTable("O1894_11"));

                if (id is Guid)
                {
                    Command.CommandText = sb + " WHERE " + MapColumn("P1894_11_9") + "=?";
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_11_9", MapType("P1894_11_9")).Value = id;
                }
                else
                {
                    Command.CommandText = sb + " WHERE " + MapColumn("P1894_11_10") + "=?";
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_11_10", MapType("P1894_11_10")).Value = id;
                }

                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();

                int i = 0;
                dic["P1894_11_9"] = DataReader[i++];
                dic["P1894_11_10"] = DataReader[i++];
                dic["P1894_11_11"] = DataReader[i++];
                dic["P1894_11_12"] = DataReader[i++];

                DataReader.Close();
                return dic;
            }

            /// <summary>
            /// Inserts item as given through PrepareParameters; no extra keys are added.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();

                StringBuilder columns = new StringBuilder();
                StringBuilder values = new StringBuilder();

                PrepareParameters(columns, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1894_11") +
                    "(" + columns + ") VALUES(" + values + ")";

                Command.ExecuteNonQuery();

            }

            /// <summary>
            /// Always throws NotSupportedException.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1894_11") + " WHERE " + MapColumn("P1894_11_10") + "=?";

                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_11_10", MapType("P1894_11_10")).Value = id;

                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Removes every row that has both GUIDs, P1894_11_11 and P1894_11_12, bound in that
            /// order.
            /// </summary>
            public void Delete(Guid downloadID, Guid platformID)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_11_11", MapType("P1894_11_11")).Value = downloadID;
                Command.Parameters.Add("@P1894_11_12", MapType("P1894_11_12")).Value = platformID;

                Command.CommandText = "DELETE FROM " + MapTable("O1894_11") +
                    " WHERE " + MapColumn("P1894_11_11") + "=? AND " + MapColumn("P1894_11_12") + "=?";

                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Pages through O1894_11 joined to O1894_7. Select positions: 0 mt.P1894_11_10, 1
            /// mt.P1894_11_12, 2 t.P1894_7_147 (in its Lang form), 3 to 6 t.P1894_7_218 to 221, and
            /// 7 t.P1894_7_146, which is read only as a fallback.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("P1894_11_10", MapCSType("P1894_11_10"));
                // As in Tag.List, two columns take their types from the joined table: P1894_11_12
                // from P1894_7_145, its join partner, and P1894_11_13 from P1894_7_147.
                dataTable.Columns.Add("P1894_11_12", MapCSType("P1894_7_145"));
                dataTable.Columns.Add("P1894_11_13", MapCSType("P1894_7_147"));
                dataTable.Columns.Add("P1894_11_14", MapCSType("P1894_11_14"));
                dataTable.Columns.Add("P1894_11_226", MapCSType("P1894_11_226"));
                dataTable.Columns.Add("P1894_11_227", MapCSType("P1894_11_227"));
                dataTable.Columns.Add("P1894_11_228", MapCSType("P1894_11_228"));

                Command.Parameters.Clear();

                string whereOtherTables = " INNER JOIN " + MapTable("O1894_7") + " AS t ON t." + MapColumn("P1894_7_145") + "=mt." + MapColumn("P1894_11_12");

                StringBuilder whereBuilder = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    whereBuilder.Append(" WHERE " + condition);
                    ParseCondition(whereBuilder, "mt");
                }

                if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort, "mt");
                else sort = " ORDER BY mt." + MapColumn("P1894_11_10") + " DESC";

                StringBuilder sb = new StringBuilder("SELECT");

                if (page > 0 && pageSize > 0)
                    sb.Append(" TOP " + (page * pageSize));

                sb.Append(" mt." + MapColumn("P1894_11_10"));
                sb.Append(",mt." + MapColumn("P1894_11_12"));
                sb.Append(",t." + MapColumn("P1894_7_147", Lang));
                sb.Append(",t." + MapColumn("P1894_7_218"));
                sb.Append(",t." + MapColumn("P1894_7_219"));
                sb.Append(",t." + MapColumn("P1894_7_220"));
                sb.Append(",t." + MapColumn("P1894_7_221"));
                sb.Append(",t." + MapColumn("P1894_7_146"));
                sb.Append(" FROM " + MapTable("O1894_11") + " AS mt");
                sb.Append(whereOtherTables + whereBuilder + sort);

                Command.CommandText = sb.ToString();

                int j = 0, k = 0;
                int p = (page - 1) * pageSize;

                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (j < p) { j++; continue; }
                        if (k == pageSize) break;
                    }

                    DataRow row = dataTable.NewRow();
                    int i = 0;
                    row["P1894_11_10"] = DataReader[i++];
                    row["P1894_11_12"] = DataReader[i++];
                    row["P1894_11_13"] = DataReader[i++];
                    row["P1894_11_14"] = DataReader[i++];
                    row["P1894_11_226"] = DataReader[i++];
                    // A NULL t.P1894_7_220 at position 5 is replaced by t.P1894_7_146 at position
                    // 7, as in Tag.List.
                    row["P1894_11_227"] = DataReader[i] == DBNull.Value ? DataReader[7] : DataReader[i]; i++;
                    row["P1894_11_228"] = DataReader[i++];
                    dataTable.Rows.Add(row);

                    k++;
                }

                DataReader.Close();
                return dataTable;
            }

            /// <summary>
            /// 获取记录数
            /// </summary>
            /// <param name="condition">附加条件</param>
            public int GetRecordCount(string condition)
            {
                // Same join and condition handling as List, so the count covers only rows that
                // have an O1894_7 match.
                Command.Parameters.Clear();

                string whereOtherTables = " INNER JOIN " + MapTable("O1894_7") + " AS t ON t." + MapColumn("P1894_7_145") + "=mt." + MapColumn("P1894_11_12");

                StringBuilder whereBuilder = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    whereBuilder.Append(" WHERE " + condition);
                    ParseCondition(whereBuilder, "mt");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_11") + " AS mt" + whereOtherTables + whereBuilder;

                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Groups O1894_11 by P1894_11_12. The seven 1-based positions are t.P1894_7_147, 218,
            /// 219, 220, 221, COUNT(*) at 6 and t.P1894_7_146 at 7. UsedTimes maps to 6, the count,
            /// and no HitCount word is replaced here. Without a sort, the highest counts come
            /// first.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("P1894_11_13", MapCSType("P1894_11_13"));
                dataTable.Columns.Add("P1894_11_14", MapCSType("P1894_11_14"));
                dataTable.Columns.Add("P1894_11_226", MapCSType("P1894_11_226"));
                dataTable.Columns.Add("P1894_11_227", MapCSType("P1894_11_227"));
                dataTable.Columns.Add("P1894_11_228", MapCSType("P1894_11_228"));
                dataTable.Columns.Add("P1894_11_15", MapCSType("P1894_11_15"));
                dataTable.Columns.Add("P1894_11_16", MapCSType("P1894_11_16"));

                if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + sort.Replace("UsedTimes", "6");
                else sort = " ORDER BY 6 DESC";

                StringBuilder sb = new StringBuilder("SELECT");

                if (page > 0 && pageSize > 0)
                    sb.Append(" TOP " + (page * pageSize));

                sb.Append(" t." + MapColumn("P1894_7_147", Lang));
                sb.Append(",t." + MapColumn("P1894_7_218"));
                sb.Append(",t." + MapColumn("P1894_7_219"));
                sb.Append(",t." + MapColumn("P1894_7_220"));
                sb.Append(",t." + MapColumn("P1894_7_221"));
                sb.Append(",COUNT(*)");
                sb.Append(",t." + MapColumn("P1894_7_146"));
                sb.Append(" FROM " + MapTable("O1894_11") + " AS vtr" +
                    " INNER JOIN " + MapTable("O1894_7") + " AS t ON t." + MapColumn("P1894_7_145") + "=vtr." + MapColumn("P1894_11_12") +
                    " GROUP BY vtr." + MapColumn("P1894_11_12") +
                    ",t." + MapColumn("P1894_7_147", Lang) +
                    ",t." + MapColumn("P1894_7_218") +
                    ",t." + MapColumn("P1894_7_219") +
                    ",t." + MapColumn("P1894_7_220") +
                    ",t." + MapColumn("P1894_7_221") +
                    ",t." + MapColumn("P1894_7_146") + sort);

                Command.CommandText = sb.ToString();

                int j = 0, k = 0;
                int p = (page - 1) * pageSize;

                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (j < p) { j++; continue; }
                        if (k == pageSize) break;
                    }

                    DataRow row = dataTable.NewRow();
                    int i = 0;
                    row["P1894_11_13"] = DataReader[i++];
                    row["P1894_11_14"] = DataReader[i++];
                    row["P1894_11_226"] = DataReader[i++];
                    // With 0-based positions, 3 is t.P1894_7_220, falling back to position 6,
                    // t.P1894_7_146. P1894_11_15 gets COUNT(*) from position 5, and P1894_11_16
                    // gets t.P1894_7_146 from position 6.
                    row["P1894_11_227"] = DataReader[i] == DBNull.Value ? DataReader[6] : DataReader[i]; i++;
                    row["P1894_11_228"] = DataReader[i++];
                    row["P1894_11_15"] = DataReader[i++];
                    row["P1894_11_16"] = DataReader[i++];
                    dataTable.Rows.Add(row);

                    k++;
                }

                DataReader.Close();
                return dataTable;
            }

            /// <summary>
            /// Counts the distinct P1894_11_12 values, the number of groups FilterList produces
            /// when each value has an O1894_7 row.
            /// </summary>
            public int GetFilterRecordCount()
            {
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1894_11_12") + " FROM " + MapTable("O1894_11") + ")";

                return Convert.ToInt32(Command.ExecuteScalar());
            }
            #endregion

            /// <summary>
            /// Forwards to the base flag. No query in Platform reads it.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }
        }

        /// <summary>
        /// Works on O1894_4, keyed by P1894_4_77 (compared with Guid values) and P1894_4_78 (read
        /// as int). P1894_4_79 is compared with P1894_1_17 in the counter subqueries, tying each
        /// row to an O1894_1 row. Ownership is checked against P1894_4_232 in Get, List and
        /// GetRecordCount.
        /// </summary>
        public class Url : OleDbBase, IUrl, IDalBase
        {
            #region 实现方法

            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_4_77", MapType("P1894_4_77")).Value = guid;

                Command.CommandText = "SELECT " + MapColumn("P1894_4_78") + " FROM " + MapTable("O1894_4") +
                    " WHERE " + MapColumn("P1894_4_77") + "=?";

                object returnValue = Command.ExecuteScalar();
                if (returnValue == null) return 0;
                else return (int)returnValue;
            }

            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_4_78", MapType("P1894_4_78")).Value = id;

                Command.CommandText = "SELECT " + MapColumn("P1894_4_77") + " FROM " + MapTable("O1894_4") +
                    " WHERE " + MapColumn("P1894_4_78") + "=?";

                object returnValue = Command.ExecuteScalar();
                if (returnValue == null) return Guid.Empty;
                else return (Guid)returnValue;
            }

            /// <summary>
            /// A Guid or an int key selects the row as in Tag.Get. The ownership clause is appended
            /// to CommandText after the key placeholder, so the key parameter is bound first and
            /// the user parameter second.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();

                StringBuilder sb = new StringBuilder("SELECT TOP 1");
                sb.Append(" " + MapColumn("P1894_4_77"));
                sb.Append("," + MapColumn("P1894_4_78"));
                sb.Append("," + MapColumn("P1894_4_79"));
                sb.Append("," + MapColumn("P1894_4_80"));
                sb.Append("," + MapColumn("P1894_4_81", Lang));
                sb.Append("," + MapColumn("P1894_4_82"));
                sb.Append("," + MapColumn("P1894_4_83"));
                sb.Append("," + MapColumn("P1894_4_86"));
                sb.Append("," + MapColumn("P1894_4_233"));
                sb.Append("," + MapColumn("P1894_4_232"));
                sb.Append(" FROM " + MapTable("O1894_4"));

                if (id is Guid)
                {
                    Command.CommandText = sb + " WHERE " + MapColumn("P1894_4_77") + "=?";
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_4_77", MapType("P1894_4_77")).Value = id;
                }
                else
                {
                    Command.CommandText = sb + " WHERE " + MapColumn("P1894_4_78") + "=?";
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_4_78", MapType("P1894_4_78")).Value = id;
                }

                //权限条件
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        Command.CommandText += " AND " + MapColumn("P1894_4_232") + "=?";
                        Command.Parameters.Add("@P1894_4_232", MapType("P1894_4_232")).Value = new Guid(user["ID"]);
                    }
                }

                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();

                int i = 0;
                dic["P1894_4_77"] = DataReader[i++];
                dic["P1894_4_78"] = DataReader[i++];
                dic["P1894_4_79"] = DataReader[i++];
                // A NULL P1894_4_80 becomes Guid.Empty. The other columns keep DBNull.
                dic["P1894_4_80"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                dic["P1894_4_81"] = DataReader[i++];
                dic["P1894_4_82"] = DataReader[i++];
                dic["P1894_4_83"] = DataReader[i++];
                dic["P1894_4_86"] = DataReader[i++];
                dic["P1894_4_233"] = DataReader[i++];
                dic["P1894_4_232"] = DataReader[i++];

                DataReader.Close();
                return dic;
            }

            /// <summary>
            /// Adds |Lang| to the new row's P1894_4_85 list, just as Download.Add does for
            /// P1894_1_55. item.Add throws if the key is already present.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();

                item.Add("P1894_4_85", "|" + Lang + "|");

                StringBuilder columns = new StringBuilder();
                StringBuilder values = new StringBuilder();

                PrepareParameters(columns, values, item);

                Command.CommandText = "INSERT INTO " + MapTable("O1894_4") +
                    "(" + columns + ") VALUES(" + values + ")";

                Command.ExecuteNonQuery();

            }

            /// <summary>
            /// Same language-list merge as Download.Modify, on P1894_4_85. There are no flag or
            /// position keys here, and the update has no ownership filter. The key is added again
            /// after PrepareParameters so it binds to the final '?'.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_4_78", MapType("P1894_4_78")).Value = id;

                Command.CommandText = "SELECT " + MapColumn("P1894_4_85") + " FROM " + MapTable("O1894_4") +
                    " WHERE " + MapColumn("P1894_4_78") + "=?";

                string lang = Convert.ToString(Command.ExecuteScalar());

                if (!lang.Contains("|" + Lang + "|"))
                    changes.Add("P1894_4_85", lang + Lang + "|");

                StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1894_4") + " SET ");

                Command.Parameters.Clear();
                PrepareParameters(sb, changes);

                Command.Parameters.Add("@P1894_4_78", MapType("P1894_4_78")).Value = id;

                sb.Append(" WHERE " + MapColumn("P1894_4_78") + "=?");

                Command.CommandText = sb.ToString();
                Command.ExecuteNonQuery();

            }

            /// <summary>
            /// Deletes the O1894_4 row by int key. The O1894_1 counters that IncrementDownCount and
            /// IncrementError raised are not reduced.
            /// </summary>
            public void Delete(int id)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_4_78", MapType("P1894_4_78")).Value = id;

                Command.CommandText = "DELETE FROM " + MapTable("O1894_4") +
                    " WHERE " + MapColumn("P1894_4_78") + "=?";

                Command.ExecuteNonQuery();

            }

            /// <summary>
            /// The P1894_4_81 column depends on Lang. An empty Lang lists one column per row of
            /// Manager.Languages, named P1894_4_81 followed by that row's P2131_4_65 value. A null
            /// Lang leaves the column out. Any other Lang gives a single P1894_4_81 column.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("P1894_4_77", MapCSType("P1894_4_77"));
                dataTable.Columns.Add("P1894_4_78", MapCSType("P1894_4_78"));
                dataTable.Columns.Add("P1894_4_79", MapCSType("P1894_4_79"));
                dataTable.Columns.Add("P1894_4_80", MapCSType("P1894_4_80"));
                dataTable.Columns.Add("P1894_4_82", MapCSType("P1894_4_82"));
                dataTable.Columns.Add("P1894_4_83", MapCSType("P1894_4_83"));
                dataTable.Columns.Add("P1894_4_86", MapCSType("P1894_4_86"));

                // The table columns, the select list and the row reads each walk
                // Manager.Languages.Rows from the start. They line up as long as that table is the
                // same across the three loops, and the language columns are read last because they
                // are selected last.
                if (Lang == string.Empty)
                {                    
                    foreach(DataRow row in Manager.Languages.Rows)
                        dataTable.Columns.Add("P1894_4_81" + row["P2131_4_65"], MapCSType("P1894_4_81"));
                }
                else if (Lang != null) dataTable.Columns.Add("P1894_4_81", MapCSType("P1894_4_81"));

                Command.Parameters.Clear();

                StringBuilder whereBuilder = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    whereBuilder.Append(" WHERE ");

                    // With an empty or null Lang no language clause is added, so rows in every
                    // language are listed.
                    if (!string.IsNullOrEmpty(Lang))
                        whereBuilder.Append("P1894_4_85 LIKE '%|" + Lang + "|%' AND ");

                    whereBuilder.Append("(" + condition + ")");
                    // ParseCondition gets an empty alias because this query has no join and no
                    // table alias.
                    ParseCondition(whereBuilder, "");
                }
                else if (!string.IsNullOrEmpty(Lang))
                    whereBuilder.Append(" WHERE " + MapColumn("P1894_4_85") + " LIKE '%|" + Lang + "|%'");

                //权限条件
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        if (whereBuilder.Length > 0) whereBuilder.Append(" AND ");
                        whereBuilder.Append(MapColumn("P1894_4_232") + "=?");
                        Command.Parameters.Add("@P1894_4_232", MapType("P1894_4_232")).Value = new Guid(user["ID"]);
                    }
                }

                // The default order is ascending int key, unlike the descending defaults of the
                // other List methods.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "");
                else
                    sort = " ORDER BY " + MapColumn("P1894_4_78") + " ASC";
                                
                StringBuilder sb = new StringBuilder("SELECT");

                if (page > 0 && pageSize > 0)
                    sb.Append(" TOP " + (page * pageSize));

                sb.Append(" " + MapColumn("P1894_4_77"));
                sb.Append("," + MapColumn("P1894_4_78"));
                sb.Append("," + MapColumn("P1894_4_79"));
                sb.Append("," + MapColumn("P1894_4_80"));
                sb.Append("," + MapColumn("P1894_4_82"));
                sb.Append("," + MapColumn("P1894_4_83"));
                sb.Append("," + MapColumn("P1894_4_86"));

                if (Lang == string.Empty)
                {
                    foreach (DataRow row in Manager.Languages.Rows)
                        sb.Append("," + MapColumn("P1894_4_81", row["P2131_4_65"].ToString()));
                }
                else if (Lang != null) sb.Append("," + MapColumn("P1894_4_81", Lang));

                sb.Append(" FROM " + MapTable("O1894_4"));                                
                sb.Append(whereBuilder + sort);

                Command.CommandText = sb.ToString();

                int j = 0, k = 0;
                int p = (page - 1) * pageSize;

                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (j < p) { j++; continue; }
                        if (k == pageSize) break;
                    }

                    DataRow row = dataTable.NewRow();
                    int i = 0;
                    row["P1894_4_77"] = DataReader[i++];
                    row["P1894_4_78"] = DataReader[i++];
                    row["P1894_4_79"] = DataReader[i++];
                    // A NULL P1894_4_80 becomes Guid.Empty, as in Get.
                    row["P1894_4_80"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                    row["P1894_4_82"] = DataReader[i++];
                    row["P1894_4_83"] = DataReader[i++];
                    row["P1894_4_86"] = DataReader[i++];

                    // Reads one value per language, in the same Languages order used to build the
                    // select list.
                    if (Lang == string.Empty)
                    {
                        foreach (DataRow r in Manager.Languages.Rows)
                            row["P1894_4_81" + r["P2131_4_65"]] = DataReader[i++];
                    }
                    else if (Lang != null) row["P1894_4_81"] = DataReader[i++];

                    dataTable.Rows.Add(row);

                    k++;
                }

                DataReader.Close();
                return dataTable;
            }

            /// <summary>
            /// 获取记录数
            /// </summary>
            /// <param name="condition">附加条件</param>
            public int GetRecordCount(string condition)
            {
                // Builds the same WHERE as List, including the language and ownership clauses, so
                // the count matches the rows List pages through.
                Command.Parameters.Clear();

                StringBuilder whereBuilder = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    whereBuilder.Append(" WHERE ");

                    if (!string.IsNullOrEmpty(Lang))
                        whereBuilder.Append("P1894_4_85 LIKE '%|" + Lang + "|%' AND ");

                    whereBuilder.Append("(" + condition + ")");
                    ParseCondition(whereBuilder, "");
                }
                else if (!string.IsNullOrEmpty(Lang))
                    whereBuilder.Append(" WHERE " + MapColumn("P1894_4_85") + " LIKE '%|" + Lang + "|%'");

                //权限条件
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        if (whereBuilder.Length > 0) whereBuilder.Append(" AND ");
                        whereBuilder.Append(MapColumn("P1894_4_232") + "=?");
                        Command.Parameters.Add("@P1894_4_232", MapType("P1894_4_232")).Value = new Guid(user["ID"]);
                    }
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_4") + whereBuilder;

                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Adds one to this url's P1894_4_86, then to P1894_1_46 on the O1894_1 row whose
            /// P1894_1_17 equals this url's P1894_4_79, so the parent row's total follows all its
            /// urls. The key parameter is not cleared between the two statements and also supplies
            /// the subquery's placeholder.
            /// </summary>
            public void IncrementDownCount(int id)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_4_78", MapType("P1894_4_78")).Value = id;

                Command.CommandText =
                    "UPDATE " + MapTable("O1894_4") + " SET " +
                    MapColumn("P1894_4_86") + "=" + MapColumn("P1894_4_86") + "+1 WHERE " +
                    MapColumn("P1894_4_78") + "=?";

                Command.ExecuteNonQuery();

                Command.CommandText =
                    "UPDATE " + MapTable("O1894_1") + " SET " +
                    MapColumn("P1894_1_46") + "=" + MapColumn("P1894_1_46") + "+1 WHERE " +
                    MapColumn("P1894_1_17") + " IN (SELECT " +
                    MapColumn("P1894_4_79") + " FROM " + MapTable("O1894_4") +
                    " WHERE " + MapColumn("P1894_4_78") + "=?)";

                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Same two-step increment for errors: P1894_4_83 on this url, then P1894_1_52 on its
            /// O1894_1 row, using the same reused parameter.
            /// </summary>
            public void IncrementError(int id)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_4_78", MapType("P1894_4_78")).Value = id;

                Command.CommandText =
                    "UPDATE " + MapTable("O1894_4") + " SET " +
                    MapColumn("P1894_4_83") + "=" + MapColumn("P1894_4_83") + "+1 WHERE " +
                    MapColumn("P1894_4_78") + "=?";

                Command.ExecuteNonQuery();

                Command.CommandText =
                    "UPDATE " + MapTable("O1894_1") + " SET " +
                    MapColumn("P1894_1_52") + "=" + MapColumn("P1894_1_52") + "+1 WHERE " +
                    MapColumn("P1894_1_17") + " IN (SELECT " +
                    MapColumn("P1894_4_79") + " FROM " + MapTable("O1894_4") +
                    " WHERE " + MapColumn("P1894_4_78") + "=?)";

                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Reads this url's own P1894_4_86 counter, as opposed to the O1894_1 total that
            /// Download.GetDownCount returns. 0 for a missing row.
            /// </summary>
            public int GetDownCount(int id)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_4_78", MapType("P1894_4_78")).Value = id;

                Command.CommandText = "SELECT " + MapColumn("P1894_4_86") + " FROM " + MapTable("O1894_4") + " WHERE " + MapColumn("P1894_4_78") + "=?";

                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Reads this url's P1894_4_83 error counter, 0 for a missing row.
            /// </summary>
            public int GetError(int id)
            {
                Command.Parameters.Clear();

                Command.Parameters.Add("@P1894_4_78", MapType("P1894_4_78")).Value = id;

                Command.CommandText = "SELECT " + MapColumn("P1894_4_83") + " FROM " + MapTable("O1894_4") + " WHERE " + MapColumn("P1894_4_78") + "=?";

                return Convert.ToInt32(Command.ExecuteScalar());
            }
            #endregion

            /// <summary>
            /// Forwards to the base flag, which Get, List and GetRecordCount check before adding
            /// the P1894_4_232 filter.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }
        }
        #endregion
    }
}
