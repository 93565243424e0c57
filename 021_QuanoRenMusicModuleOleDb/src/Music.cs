/*
 * Reads and writes one main table and three link tables over OleDb, building SQL text from the
 * MapTable, MapColumn and MapType mappings and running it on the inherited Command and DataReader.
 * Because the same command object is reused from call to call, most methods clear its parameters
 * first, then add them in the order their '?' placeholders appear, since OleDb binds those
 * placeholders by position and not by the '@' names. Music covers single-row lookup, insert,
 * update, delete, two position columns, counters, bulk replacement and paged, filtered listing,
 * narrowed per user through CheckRight and Manager.User. The nested Album, Tag and Person classes
 * repeat one pattern for link rows: lookup, insert, pair delete, paged joined listing and grouped
 * usage counts sorted through BuildFilterSort.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;

using QuanoRen.Base;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.OleDb
{
    /// <summary>
    /// Handles rows of the table mapped from O1999_10; P1999_10_171 is the Guid key and
    /// P1999_10_172 the integer key, and most single-row methods take the integer form.
    /// </summary>
    public class Music : OleDbBase, IMusic, IDalBase
    {
        #region IMusic Members

        /// <summary>
        /// Returns the integer P1999_10_172 for the row whose P1999_10_171 equals guid.
        /// ExecuteScalar returns null when no row matches, and that case comes back as 0, so 0
        /// stands for no match.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            // The '@' name only labels the parameter; the single '?' in the WHERE receives it by
            // position.
            Command.Parameters.Add("@P1999_10_171", MapType("P1999_10_171")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_10_172") + " FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_171") + "=?";
            object id = Command.ExecuteScalar();
            if (id == null) return 0;
            return (int)id;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: returns the row's P1999_10_171, or Guid.Empty when no row
        /// has this P1999_10_172.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_10_171") + " FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_172") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null) return Guid.Empty;
            return (Guid)guid;
        }

        /// <summary>
        /// Returns one row as a dictionary keyed by the unmapped P1999_10_* names, or null when
        /// nothing matches. A Guid id is matched on P1999_10_171 and a non-string id on
        /// P1999_10_172. A string id is first tried against P1999_10_331; on a miss, a GUID-shaped
        /// string is turned into a Guid, an all-digit string is matched on P1999_10_172, and any
        /// other string returns null without a second query.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // TOP 1 limits the result to the first matching row, so duplicate P1999_10_331 values
            // still produce a single item.
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P1999_10_171"));
            sql.Append("," + MapColumn("P1999_10_172"));
            // Columns passed with Lang go through the MapColumn overload that takes it. The order
            // of this SELECT list is relied on by the index-based reads further down, column for
            // column.
            sql.Append("," + MapColumn("P1999_10_174", Lang));
            sql.Append("," + MapColumn("P1999_10_334"));
            sql.Append("," + MapColumn("P1999_10_173"));
            sql.Append("," + MapColumn("P1999_10_202", Lang));
            sql.Append("," + MapColumn("P1999_10_335"));
            sql.Append("," + MapColumn("P1999_10_336"));
            sql.Append("," + MapColumn("P1999_10_337"));
            sql.Append("," + MapColumn("P1999_10_338"));
            sql.Append("," + MapColumn("P1999_10_175"));
            sql.Append("," + MapColumn("P1999_10_204", Lang));
            sql.Append("," + MapColumn("P1999_10_339"));
            sql.Append("," + MapColumn("P1999_10_340"));
            sql.Append("," + MapColumn("P1999_10_341"));
            sql.Append("," + MapColumn("P1999_10_342"));
            sql.Append("," + MapColumn("P1999_10_176"));
            sql.Append("," + MapColumn("P1999_10_206", Lang));
            sql.Append("," + MapColumn("P1999_10_343"));
            sql.Append("," + MapColumn("P1999_10_344"));
            sql.Append("," + MapColumn("P1999_10_345"));
            sql.Append("," + MapColumn("P1999_10_346"));
            sql.Append("," + MapColumn("P1999_10_178"));
            sql.Append("," + MapColumn("P1999_10_179"));
            sql.Append("," + MapColumn("P1999_10_185", Lang));
            sql.Append("," + MapColumn("P1999_10_184"));
            sql.Append("," + MapColumn("P1999_10_177"));
            sql.Append("," + MapColumn("P1999_10_216"));
            sql.Append("," + MapColumn("P1999_10_215"));
            sql.Append("," + MapColumn("P1999_10_192", Lang));
            sql.Append("," + MapColumn("P1999_10_193", Lang));
            sql.Append("," + MapColumn("P1999_10_209"));
            sql.Append("," + MapColumn("P1999_10_182"));
            sql.Append("," + MapColumn("P1999_10_180"));
            sql.Append("," + MapColumn("P1999_10_210"));
            sql.Append("," + MapColumn("P1999_10_183"));
            sql.Append("," + MapColumn("P1999_10_181"));
            sql.Append("," + MapColumn("P1999_10_186"));
            sql.Append("," + MapColumn("P1999_10_187"));
            sql.Append("," + MapColumn("P1999_10_188"));
            sql.Append("," + MapColumn("P1999_10_189"));
            sql.Append("," + MapColumn("P1999_10_190"));
            sql.Append("," + MapColumn("P1999_10_191"));
            sql.Append("," + MapColumn("P1999_10_194"));
            sql.Append("," + MapColumn("P1999_10_195"));
            sql.Append("," + MapColumn("P1999_10_214", Lang));
            sql.Append("," + MapColumn("P1999_10_347"));
            sql.Append("," + MapColumn("P1999_10_348"));
            sql.Append("," + MapColumn("P1999_10_349"));
            sql.Append("," + MapColumn("P1999_10_350"));
            sql.Append("," + MapColumn("P1999_10_212", Lang));
            sql.Append("," + MapColumn("P1999_10_351"));
            sql.Append("," + MapColumn("P1999_10_352"));
            sql.Append("," + MapColumn("P1999_10_353"));
            sql.Append("," + MapColumn("P1999_10_354"));
            sql.Append("," + MapColumn("P1999_10_208", Lang));
            sql.Append("," + MapColumn("P1999_10_355"));
            sql.Append("," + MapColumn("P1999_10_356"));
            sql.Append("," + MapColumn("P1999_10_357"));
            sql.Append("," + MapColumn("P1999_10_358"));
            sql.Append("," + MapColumn("P1999_10_329"));
            sql.Append("," + MapColumn("P1999_10_330"));
            sql.Append("," + MapColumn("P1999_10_331"));
            sql.Append("," + MapColumn("P1999_10_332"));
            sql.Append("," + MapColumn("P1999_10_333"));
            // sql is left without a WHERE so the string path and the fallback path can each add
            // their own filter to the same column list.
            sql.Append(" FROM " + MapTable("O1999_10"));

            bool found = false;
            // A string id gets a first try on P1999_10_331 before it is treated as a Guid or an
            // integer key.
            if (id is string)
            {
                // CommandText is a new string built from sql; the StringBuilder is untouched,
                // which lets the fallback below append a different WHERE if this lookup finds
                // nothing.
                Command.CommandText = sql + " WHERE " + MapColumn("P1999_10_331") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_10_331", MapType("P1999_10_331")).Value = id;
                // When rights are checked and the current user's HasSelfLimitation entry is true,
                // the query is narrowed to rows whose P1999_10_182 equals the user's ID, so such a
                // user gets null for any other row. user["ID"] has to parse as a GUID or new Guid
                // throws FormatException.
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        Command.CommandText += " AND " + MapColumn("P1999_10_182") + "=?";
                        // Added after the P1999_10_331 parameter because its '?' comes second in
                        // the text.
                        Command.Parameters.Add("@P1999_10_182", MapType("P1999_10_182")).Value = new Guid(user["ID"]);
                    }
                }

                // On a hit the reader stays open and found is set, so the second query is skipped
                // and the row is read straight from this reader.
                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows)
                    found = true;
                else
                {
                    // Closed before the fallback runs, because the fallback executes another
                    // reader on the same command.
                    DataReader.Close();
                    // Accepts 32 hex digits, with optional dashes after the 8th, 12th, 16th and
                    // 20th digits and optional braces, e.g.
                    // '{01234567-89ab-cdef-0123-456789abcdef}'. Such a string becomes a Guid so
                    // the fallback searches P1999_10_171. A digits-only string such as '42' stays
                    // a string and is matched on P1999_10_172. Anything else returns null at once.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id = new Guid(id.ToString());
                    else if (!Regex.IsMatch(id.ToString(), "^\\d+$"))
                        return null;
                }
            }

            // Reached for Guid and non-string ids, and for strings that found nothing on
            // P1999_10_331.
            if (!found)
            {
                // The runtime type of id picks the key column: Guid goes to P1999_10_171,
                // everything else, including an all-digit string, to P1999_10_172.
                if (id is Guid)
                {
                    sql.Append(" WHERE " + MapColumn("P1999_10_171") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_10_171", MapType("P1999_10_171")).Value = id;
                }
                else
                {
                    sql.Append(" WHERE " + MapColumn("P1999_10_172") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
                }
                // The user filter is added again because the parameters were cleared and the first
                // query's text is not reused.
                if (CheckRight)
                {
                    Dictionary<string, string> user = Manager.User;
                    if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                    {
                        sql.Append(" AND " + MapColumn("P1999_10_182") + "=?");
                        Command.Parameters.Add("@P1999_10_182", MapType("P1999_10_182")).Value = new Guid(user["ID"]);
                    }
                }
                // Only now is the WHERE written into sql, giving the second and final query.
                Command.CommandText = sql.ToString();
                DataReader = Command.ExecuteReader();
                // No row even after the fallback: the reader is closed and null returned.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Moves onto the single row. The indexes from here on follow the SELECT list order
            // exactly, so adding, removing or moving a column above needs the same change here.
            DataReader.Read();
            // i is the running column index, advanced once per column in SELECT order.
            int i = 0;
            item["P1999_10_171"] = DataReader[i++];
            item["P1999_10_172"] = DataReader[i++];
            item["P1999_10_174"] = DataReader[i++];
            item["P1999_10_334"] = DataReader[i++];
            // A null in this column is stored as Guid.Empty instead of DBNull, so the item never
            // holds DBNull for it; P1999_10_175, 176, 177, 182 and 183 get the same treatment.
            item["P1999_10_173"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
            item["P1999_10_202"] = DataReader[i++];
            item["P1999_10_335"] = DataReader[i++];
            item["P1999_10_336"] = DataReader[i++];
            item["P1999_10_337"] = DataReader[i++];
            item["P1999_10_338"] = DataReader[i++];
            item["P1999_10_175"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
            item["P1999_10_204"] = DataReader[i++];
            item["P1999_10_339"] = DataReader[i++];
            item["P1999_10_340"] = DataReader[i++];
            item["P1999_10_341"] = DataReader[i++];
            item["P1999_10_342"] = DataReader[i++];
            item["P1999_10_176"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
            item["P1999_10_206"] = DataReader[i++];
            item["P1999_10_343"] = DataReader[i++];
            item["P1999_10_344"] = DataReader[i++];
            item["P1999_10_345"] = DataReader[i++];
            item["P1999_10_346"] = DataReader[i++];
            item["P1999_10_178"] = DataReader[i++];
            item["P1999_10_179"] = DataReader[i++];
            item["P1999_10_185"] = DataReader[i++];
            item["P1999_10_184"] = DataReader[i++];
            item["P1999_10_177"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
            item["P1999_10_216"] = DataReader[i++];
            item["P1999_10_215"] = DataReader[i++];
            item["P1999_10_192"] = DataReader[i++];
            item["P1999_10_193"] = DataReader[i++];
            item["P1999_10_209"] = DataReader[i++];
            item["P1999_10_182"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
            item["P1999_10_180"] = DataReader[i++];
            item["P1999_10_210"] = DataReader[i++];
            item["P1999_10_183"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
            item["P1999_10_181"] = DataReader[i++];
            item["P1999_10_186"] = DataReader[i++];
            item["P1999_10_187"] = DataReader[i++];
            item["P1999_10_188"] = DataReader[i++];
            item["P1999_10_189"] = DataReader[i++];
            item["P1999_10_190"] = DataReader[i++];
            item["P1999_10_191"] = DataReader[i++];
            item["P1999_10_194"] = DataReader[i++];
            item["P1999_10_195"] = DataReader[i++];
            item["P1999_10_214"] = DataReader[i++];
            item["P1999_10_347"] = DataReader[i++];
            item["P1999_10_348"] = DataReader[i++];
            item["P1999_10_349"] = DataReader[i++];
            item["P1999_10_350"] = DataReader[i++];
            item["P1999_10_212"] = DataReader[i++];
            item["P1999_10_351"] = DataReader[i++];
            item["P1999_10_352"] = DataReader[i++];
            item["P1999_10_353"] = DataReader[i++];
            item["P1999_10_354"] = DataReader[i++];
            item["P1999_10_208"] = DataReader[i++];
            item["P1999_10_355"] = DataReader[i++];
            item["P1999_10_356"] = DataReader[i++];
            item["P1999_10_357"] = DataReader[i++];
            item["P1999_10_358"] = DataReader[i++];
            item["P1999_10_329"] = DataReader[i++];
            item["P1999_10_330"] = DataReader[i++];
            // A null P1999_10_331 is replaced by column 1, the integer P1999_10_172, so the item
            // always has a value here; e.g. a row with P1999_10_331 null and P1999_10_172 = 42
            // yields 42.
            item["P1999_10_331"] = (DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]); i++;
            item["P1999_10_332"] = DataReader[i++];
            item["P1999_10_333"] = DataReader[i++];
            // Closing the reader frees the shared command for the next call.
            DataReader.Close();

            return item;
        }

        /// <summary>
        /// Inserts one row from item, which is changed in place: P1999_10_196 is set to '|Lang|',
        /// and the flags P1999_10_197 and P1999_10_198, when present, are turned into values of
        /// P1999_10_187 and P1999_10_188 before the INSERT is built.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            // Cleared at the start so the MAX queries below run with no parameters and
            // PrepareParameters starts from an empty collection.
            Command.Parameters.Clear();
            // Dictionary.Add throws ArgumentException if item already has P1999_10_196. The
            // pipe-wrapped form, e.g. '|en|', is what the LIKE '%|Lang|%' filter in List and
            // GetRecordCount matches and what Modify extends.
            item.Add("P1999_10_196", "|" + Lang + "|");
            if (item.ContainsKey("P1999_10_197"))
            {
                // A true flag places the row after the current highest P1999_10_187 in the whole
                // table, e.g. a highest value of 7 gives 8; a false flag stores 0.
                if (Convert.ToBoolean(item["P1999_10_197"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_10_187") + ") + 1 FROM " + MapTable("O1999_10");
                    object result = Command.ExecuteScalar();
                    // MAX over a table with no non-null values returns NULL, and NULL + 1 stays
                    // NULL, which arrives as DBNull; the first flagged row then gets 1.
                    if (result == DBNull.Value)
                        item["P1999_10_187"] = 1;
                    else item["P1999_10_187"] = result;
                }
                else item["P1999_10_187"] = 0;
                // The flag key is removed so only the derived P1999_10_187 reaches
                // PrepareParameters. List and GetRecordCount later read P1999_10_187 > 0 as a set
                // flag and 0 as unset.
                item.Remove("P1999_10_197");
            }
            // Same handling for the P1999_10_198 flag, with the position kept in P1999_10_188.
            if (item.ContainsKey("P1999_10_198"))
            {
                if (Convert.ToBoolean(item["P1999_10_198"]))
                {
                    // Computed like the P1999_10_187 position, e.g. a highest P1999_10_188 of 3
                    // gives 4.
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_10_188") + ") + 1 FROM " + MapTable("O1999_10");
                    object result = Command.ExecuteScalar();
                    if (result == DBNull.Value)
                        item["P1999_10_188"] = 1;
                    else item["P1999_10_188"] = result;
                }
                else item["P1999_10_188"] = 0;
                // Removed for the same reason as P1999_10_197, leaving only P1999_10_188 in item.
                item.Remove("P1999_10_198");
            }

            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();

            // names and values come back filled for the column and value lists of the INSERT
            // below.
            PrepareParameters(names, values, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1999_10") + "(" + names + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row whose P1999_10_172 equals id from changes, which is changed in place
        /// like Add's item: the flag keys become P1999_10_187 and P1999_10_188 values, and Lang is
        /// appended to P1999_10_196 when it is not there yet.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            // Only this lookup needs the id parameter; it is cleared again before the UPDATE is
            // built.
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_10_196") + " FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_172") + "=?";
            // Convert.ToString turns a null result, such as from a missing row, into an empty
            // string, so the Contains check below still runs.
            string languages = Convert.ToString(Command.ExecuteScalar());
            // The stored list is pipe-delimited; e.g. '|en|' with Lang 'fa' becomes '|en|fa|'.
            // When Lang is already listed nothing is added. changes.Add throws if the caller
            // already put P1999_10_196 in changes and Lang is missing.
            if (!languages.Contains("|" + Lang + "|"))
                changes.Add("P1999_10_196", languages + Lang + "|");
            if (changes.ContainsKey("P1999_10_197"))
            {
                // A true flag moves the row after the current highest P1999_10_187, even when it
                // already had a non-zero value; false stores 0.
                if (Convert.ToBoolean(changes["P1999_10_197"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_10_187") + ") + 1 FROM " + MapTable("O1999_10");
                    object result = Command.ExecuteScalar();
                    // DBNull comes back from MAX over a table with no non-null values, and the row
                    // then gets 1.
                    if (result == DBNull.Value)
                        changes["P1999_10_187"] = 1;
                    else changes["P1999_10_187"] = result;
                }
                else changes["P1999_10_187"] = 0;
                // Removed so only the derived P1999_10_187 reaches PrepareParameters.
                changes.Remove("P1999_10_197");
            }
            // Same handling for P1999_10_198, writing P1999_10_188.
            if (changes.ContainsKey("P1999_10_198"))
            {
                if (Convert.ToBoolean(changes["P1999_10_198"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1999_10_188") + ") + 1 FROM " + MapTable("O1999_10");
                    object result = Command.ExecuteScalar();
                    if (result == DBNull.Value)
                        changes["P1999_10_188"] = 1;
                    else changes["P1999_10_188"] = result;
                }
                else changes["P1999_10_188"] = 0;
                // Removed so only the derived P1999_10_188 reaches PrepareParameters.
                changes.Remove("P1999_10_198");
            }

            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1999_10") + " SET ");
            // The id parameter from the language lookup is cleared; left in place it would bind to
            // the first SET placeholder.
            Command.Parameters.Clear();
            // PrepareParameters appends the SET list to sql from changes.
            PrepareParameters(sql, changes);

            // Added last because the WHERE placeholder comes after every SET placeholder.
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P1999_10_172") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the row with this P1999_10_172. A missing id affects no rows and raises nothing
        /// here, and the P1999_10_187 and P1999_10_188 values of the other rows are not renumbered.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_172") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Moves the row with key from to the P1999_10_187 position of the row with key to,
        /// shifting the rows between them by one so the others keep their relative order.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            // Moving a row onto itself changes nothing.
            if (from == to) return;

            Command.Parameters.Clear();
            // One parameter is added with no value and reused; each query sets Value just before
            // it runs.
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172"));
            Command.CommandText = "SELECT " + MapColumn("P1999_10_187") + " FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_172") + "=?";
            Command.Parameters["@P1999_10_172"].Value = to;
            // Convert.ToInt32 gives 0 when ExecuteScalar returns null for a missing row.
            int tn = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P1999_10_187") + " FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_172") + "=?";
            // from is set last and the parameter keeps this value, so the final '=?' UPDATE in
            // each branch targets the from row; swapping the two reads would move the to row
            // instead.
            Command.Parameters["@P1999_10_172"].Value = from;
            int fn = Convert.ToInt32(Command.ExecuteScalar());

            // Moving up. With fn = 5 and tn = 2, rows at 2, 3 and 4 become 3, 4 and 5, then the
            // from row takes 2. The range stops below fn, so the from row is not shifted with the
            // rest.
            if (fn > tn)
            {
                // tn and fn are written into the SQL text as integers; this UPDATE has no
                // placeholder.
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_187") + "=" + MapColumn("P1999_10_187") +
                                    "+1 WHERE " + MapColumn("P1999_10_187") + ">=" + tn + " AND " + MapColumn("P1999_10_187") + " < " + fn;
                Command.ExecuteNonQuery();
                // Puts the from row at the to row's old position, now free after the shift.
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_187") + "=" + tn + " WHERE " +
                                    MapColumn("P1999_10_172") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (fn == tn)
            {
                // Equal positions, e.g. both 3: every row above 3 moves up by one, the from row
                // takes 4 and the to row keeps 3, so the from row ends right after it.
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_187") + "=" + MapColumn("P1999_10_187") +
                                    "+1 WHERE " + MapColumn("P1999_10_187") + ">" + tn;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_187") + "=" + (tn + 1) + " WHERE " +
                                    MapColumn("P1999_10_172") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // Moving down. With fn = 2 and tn = 5, rows at 3, 4 and 5 become 2, 3 and 4, then
                // the from row takes 5.
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_187") + "=" + MapColumn("P1999_10_187") +
                                    "-1 WHERE " + MapColumn("P1999_10_187") + "<=" + tn + " AND " + MapColumn("P1999_10_187") + " > " + fn;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_187") + "=" + tn + " WHERE " +
                                    MapColumn("P1999_10_172") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same algorithm as MoveRecommend, applied to the P1999_10_188 column instead of
        /// P1999_10_187.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (from == to) return;

            Command.Parameters.Clear();
            // One reused parameter again; from is set last so the final UPDATE of each branch
            // targets the from row.
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172"));
            Command.CommandText = "SELECT " + MapColumn("P1999_10_188") + " FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_172") + "=?";
            Command.Parameters["@P1999_10_172"].Value = to;
            // Convert.ToInt32 of a null result from a missing row gives 0.
            int tn = Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P1999_10_188") + " FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_172") + "=?";
            Command.Parameters["@P1999_10_172"].Value = from;
            int fn = Convert.ToInt32(Command.ExecuteScalar());

            // Moving up: rows with tn <= P1999_10_188 < fn each gain one, then the from row takes
            // tn; e.g. 6 to 1 shifts rows 1 to 5 up to 2 to 6.
            if (fn > tn)
            {
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_188") + "=" + MapColumn("P1999_10_188") +
                                    "+1 WHERE " + MapColumn("P1999_10_188") + ">=" + tn + " AND " + MapColumn("P1999_10_188") + " < " + fn;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_188") + "=" + tn + " WHERE " +
                                    MapColumn("P1999_10_172") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (fn == tn)
            {
                // Equal positions: rows above tn gain one, the from row takes tn + 1 and the to
                // row keeps tn.
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_188") + "=" + MapColumn("P1999_10_188") +
                                    "+1 WHERE " + MapColumn("P1999_10_188") + ">" + tn;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_188") + "=" + (tn + 1) + " WHERE " +
                                    MapColumn("P1999_10_172") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // Moving down: rows with fn < P1999_10_188 <= tn each lose one, then the from row
                // takes tn.
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_188") + "=" + MapColumn("P1999_10_188") +
                                    "-1 WHERE " + MapColumn("P1999_10_188") + "<=" + tn + " AND " + MapColumn("P1999_10_188") + " > " + fn;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_188") + "=" + tn + " WHERE " +
                                    MapColumn("P1999_10_172") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns one page of rows in a DataTable whose columns carry the unmapped P1999_10_*
        /// names: a subset of Get's columns in a different order, limited to rows whose
        /// P1999_10_196 lists Lang, narrowed further by condition and, for a self-limited user, by
        /// P1999_10_182.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable result = new DataTable();
            // Column types come from MapCSType. The table's column order is independent of the
            // SELECT, but the index-based copy in the read loop is not.
            result.Columns.Add("P1999_10_171", MapCSType("P1999_10_171"));
            result.Columns.Add("P1999_10_172", MapCSType("P1999_10_172"));
            result.Columns.Add("P1999_10_174", MapCSType("P1999_10_174"));
            result.Columns.Add("P1999_10_334", MapCSType("P1999_10_334"));
            result.Columns.Add("P1999_10_173", MapCSType("P1999_10_173"));
            result.Columns.Add("P1999_10_202", MapCSType("P1999_10_202"));
            result.Columns.Add("P1999_10_335", MapCSType("P1999_10_335"));
            result.Columns.Add("P1999_10_336", MapCSType("P1999_10_336"));
            result.Columns.Add("P1999_10_337", MapCSType("P1999_10_337"));
            result.Columns.Add("P1999_10_338", MapCSType("P1999_10_338"));
            result.Columns.Add("P1999_10_175", MapCSType("P1999_10_175"));
            result.Columns.Add("P1999_10_204", MapCSType("P1999_10_204"));
            result.Columns.Add("P1999_10_339", MapCSType("P1999_10_339"));
            result.Columns.Add("P1999_10_340", MapCSType("P1999_10_340"));
            result.Columns.Add("P1999_10_341", MapCSType("P1999_10_341"));
            result.Columns.Add("P1999_10_342", MapCSType("P1999_10_342"));
            result.Columns.Add("P1999_10_176", MapCSType("P1999_10_176"));
            result.Columns.Add("P1999_10_206", MapCSType("P1999_10_206"));
            result.Columns.Add("P1999_10_343", MapCSType("P1999_10_343"));
            result.Columns.Add("P1999_10_344", MapCSType("P1999_10_344"));
            result.Columns.Add("P1999_10_345", MapCSType("P1999_10_345"));
            result.Columns.Add("P1999_10_346", MapCSType("P1999_10_346"));
            result.Columns.Add("P1999_10_209", MapCSType("P1999_10_209"));
            result.Columns.Add("P1999_10_182", MapCSType("P1999_10_182"));
            result.Columns.Add("P1999_10_180", MapCSType("P1999_10_180"));
            result.Columns.Add("P1999_10_210", MapCSType("P1999_10_210"));
            result.Columns.Add("P1999_10_183", MapCSType("P1999_10_183"));
            result.Columns.Add("P1999_10_181", MapCSType("P1999_10_181"));
            result.Columns.Add("P1999_10_186", MapCSType("P1999_10_186"));
            result.Columns.Add("P1999_10_189", MapCSType("P1999_10_189"));
            result.Columns.Add("P1999_10_190", MapCSType("P1999_10_190"));
            result.Columns.Add("P1999_10_191", MapCSType("P1999_10_191"));
            result.Columns.Add("P1999_10_178", MapCSType("P1999_10_178"));
            result.Columns.Add("P1999_10_179", MapCSType("P1999_10_179"));
            result.Columns.Add("P1999_10_184", MapCSType("P1999_10_184"));
            result.Columns.Add("P1999_10_185", MapCSType("P1999_10_185"));
            result.Columns.Add("P1999_10_177", MapCSType("P1999_10_177"));
            result.Columns.Add("P1999_10_216", MapCSType("P1999_10_216"));
            result.Columns.Add("P1999_10_215", MapCSType("P1999_10_215"));
            result.Columns.Add("P1999_10_214", MapCSType("P1999_10_214"));
            result.Columns.Add("P1999_10_347", MapCSType("P1999_10_347"));
            result.Columns.Add("P1999_10_348", MapCSType("P1999_10_348"));
            result.Columns.Add("P1999_10_349", MapCSType("P1999_10_349"));
            result.Columns.Add("P1999_10_350", MapCSType("P1999_10_350"));
            result.Columns.Add("P1999_10_212", MapCSType("P1999_10_212"));
            result.Columns.Add("P1999_10_351", MapCSType("P1999_10_351"));
            result.Columns.Add("P1999_10_352", MapCSType("P1999_10_352"));
            result.Columns.Add("P1999_10_353", MapCSType("P1999_10_353"));
            result.Columns.Add("P1999_10_354", MapCSType("P1999_10_354"));
            result.Columns.Add("P1999_10_208", MapCSType("P1999_10_208"));
            result.Columns.Add("P1999_10_355", MapCSType("P1999_10_355"));
            result.Columns.Add("P1999_10_356", MapCSType("P1999_10_356"));
            result.Columns.Add("P1999_10_357", MapCSType("P1999_10_357"));
            result.Columns.Add("P1999_10_358", MapCSType("P1999_10_358"));
            result.Columns.Add("P1999_10_329", MapCSType("P1999_10_329"));
            result.Columns.Add("P1999_10_330", MapCSType("P1999_10_330"));
            result.Columns.Add("P1999_10_331", MapCSType("P1999_10_331"));
            result.Columns.Add("P1999_10_332", MapCSType("P1999_10_332"));
            result.Columns.Add("P1999_10_333", MapCSType("P1999_10_333"));
            // Cleared before any lookup below runs, so the GUID lookups execute with no parameters
            // and the user parameter, if any, is the only one in the final query.
            Command.Parameters.Clear();

            // join collects one '(' per extra table and tables the matching INNER JOIN clauses,
            // each closed by ')'; both stay empty when condition has no P1999_10_200 or
            // P1999_10_199 filter.
            string join = string.Empty, tables = string.Empty;
            StringBuilder where = new StringBuilder();

            // The caller's condition is wrapped in parentheses and ANDed after the language
            // filter.
            if (!string.IsNullOrEmpty(condition))
            {

                Match m = null;
                where.Append(" WHERE P1999_10_196 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");

                // برای کارآیی بیشتر فیلترهای دودویی باید به نحوی خاص جستجو شوند
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1999_10_197\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // Only the first occurrence is rewritten: '(P1999_10_197=1)' becomes
                // '(P1999_10_187>0)' and 'P1999_10_197 = false' becomes 'P1999_10_187=0'. The
                // lookarounds require a space, '(' or string edge on both sides, so
                // 'P1999_10_197=10' or a longer name is left alone.
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    // IgnoreCase lets 'True' match the pattern and ToLower lets it pass this
                    // check; '1' counts as true as well.
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        where.Insert(m.Index, "P1999_10_187>0");
                    else where.Insert(m.Index, "P1999_10_187=0");
                }

                // Same rewrite for P1999_10_198, mapped onto P1999_10_188; it searches the text
                // after the first rewrite.
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1999_10_198\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // On a match the flag term is cut out at m.Index and the P1999_10_188 comparison
                // is inserted in its place.
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        where.Insert(m.Index, "P1999_10_188>0");
                    else where.Insert(m.Index, "P1999_10_188=0");
                }

                // Runs after the flag rewrites and before the P1999_10_200 and P1999_10_199
                // searches, which read where as ParseCondition leaves it.
                ParseCondition(where, "m");

                // اگر شرط روی مدل بود که شناسۀ مدل به صورت پدرورودی10 وارد شده باشد
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1999_10_200\s?=\s?((?<InnerID>\d+)|" +
                    @"(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // The value is either digits, used as they are, or a GUID with optional braces,
                // quotes or both, which is looked up to get the matching P1999_2_15 from the
                // O1999_2 table.
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    // id ends up as the digit string or as whatever ExecuteScalar returns, and is
                    // written into the SQL text below.
                    object id = null;
                    if (m.Groups["InnerID"].Success)
                    {
                        id = m.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string guid = m.Groups["Guid"].Value;
                        // A bare GUID gets braces, e.g. 01234567-89ab-cdef-0123-456789abcdef
                        // becomes {01234567-89ab-cdef-0123-456789abcdef}; a value starting with
                        // '{' or a quote is left as it is. It goes into the SQL text as a literal,
                        // not as a parameter.
                        if (!guid.StartsWith("{") && !guid.StartsWith("'")) guid = "{" + guid + "}";
                        Command.CommandText = "SELECT " + MapColumn("P1999_2_15") + " FROM " + MapTable("O1999_2") +
                            " WHERE " + MapColumn("P1999_2_14") + "=" + guid;
                        // The parameter collection is still empty here because the user parameter
                        // is added only further down.
                        id = Command.ExecuteScalar();
                    }
                    join += "(";
                    // Adds the O1999_2 table as alias r, joined on its P1999_2_14 against
                    // m.P1999_10_175. The '(' in join and the ')' here together wrap the joined
                    // pair.
                    tables = string.Concat(tables, " INNER JOIN ", MapTable("O1999_2"), " AS r ON r.", MapColumn("P1999_2_14"),
                        "=m.", MapColumn("P1999_10_175"), ")");
                    where.Insert(m.Index, "(r." + MapColumn("P1999_2_15") + "=" + id + " OR r." + MapColumn("P1999_2_19") + " LIKE '%."
                        + id + "' OR r." + MapColumn("P1999_2_19") + " LIKE '%." + id + ".%')");
                }

                // اگر شرط روی موضوع بود که شناسۀ موضوع به صورت پدرورودی10 وارد شده باشد
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1999_10_199\s?=\s?((?<InnerID>\d+)|" +
                    @"(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    // Same shape as the P1999_10_200 case, for the O1999_9 table under alias mc.
                    object id = null;
                    if (m.Groups["InnerID"].Success)
                    {
                        id = m.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string guid = m.Groups["Guid"].Value;
                        // Bare GUIDs are wrapped in braces exactly as in the P1999_10_200 case.
                        if (!guid.StartsWith("{") && !guid.StartsWith("'")) guid = "{" + guid + "}";
                        Command.CommandText = "SELECT " + MapColumn("P1999_9_134") + " FROM " + MapTable("O1999_9") +
                            " WHERE " + MapColumn("P1999_9_133") + "=" + guid;
                        id = Command.ExecuteScalar();
                    }
                    join += "(";
                    // Joins O1999_9 as mc on P1999_9_133 against m.P1999_10_173. With both filters
                    // join is '((' and the FROM reads '((table AS m INNER JOIN … AS r ON …) INNER
                    // JOIN … AS mc ON …)'.
                    tables = string.Concat(tables, " INNER JOIN ", MapTable("O1999_9"), " AS mc ON mc.", MapColumn("P1999_9_133"),
                        "=m.", MapColumn("P1999_10_173"), ")");
                    where.Insert(m.Index, "(mc." + MapColumn("P1999_9_134") + "=" + id + " OR mc." + MapColumn("P1999_9_143") + " LIKE '%."
                        + id + "' OR mc." + MapColumn("P1999_9_143") + " LIKE '%." + id + ".%')");
                }
            }

            else where.Append(" WHERE m." + MapColumn("P1999_10_196") + " LIKE '%|" + Lang + "|%'");

            // For a self-limited user an AND term on m.P1999_10_182 is appended, with the user's
            // ID as the query's only parameter.
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    if (where.Length > 0) where.Append(" AND ");
                    where.Append("m." + MapColumn("P1999_10_182") + "=?");
                    Command.Parameters.Add("@P1999_10_182", MapType("P1999_10_182")).Value = new Guid(user["ID"]);
                }
            }

            // A caller's sort goes through ParseSort with alias m; without one the newest integer
            // keys come first.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "m");
            else sort = " ORDER BY m." + MapColumn("P1999_10_172") + " DESC";

            StringBuilder sql = new StringBuilder("SELECT");
            // TOP fetches every row up to the end of the requested page, e.g. page 3 with pageSize
            // 10 asks for 30 rows, and the read loop skips the first 20 in code.
            if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
            sql.Append(" m." + MapColumn("P1999_10_171"));
            sql.Append(",m." + MapColumn("P1999_10_172"));
            sql.Append(",m." + MapColumn("P1999_10_174", Lang));
            sql.Append(",m." + MapColumn("P1999_10_334"));
            sql.Append(",m." + MapColumn("P1999_10_173"));
            sql.Append(",m." + MapColumn("P1999_10_202", Lang));
            sql.Append(",m." + MapColumn("P1999_10_335"));
            sql.Append(",m." + MapColumn("P1999_10_336"));
            sql.Append(",m." + MapColumn("P1999_10_337"));
            sql.Append(",m." + MapColumn("P1999_10_338"));
            sql.Append(",m." + MapColumn("P1999_10_175"));
            sql.Append(",m." + MapColumn("P1999_10_204", Lang));
            sql.Append(",m." + MapColumn("P1999_10_339"));
            sql.Append(",m." + MapColumn("P1999_10_340"));
            sql.Append(",m." + MapColumn("P1999_10_341"));
            sql.Append(",m." + MapColumn("P1999_10_342"));
            sql.Append(",m." + MapColumn("P1999_10_176"));
            sql.Append(",m." + MapColumn("P1999_10_206", Lang));
            sql.Append(",m." + MapColumn("P1999_10_343"));
            sql.Append(",m." + MapColumn("P1999_10_344"));
            sql.Append(",m." + MapColumn("P1999_10_345"));
            sql.Append(",m." + MapColumn("P1999_10_346"));
            sql.Append(",m." + MapColumn("P1999_10_209"));
            sql.Append(",m." + MapColumn("P1999_10_182"));
            sql.Append(",m." + MapColumn("P1999_10_180"));
            sql.Append(",m." + MapColumn("P1999_10_210"));
            sql.Append(",m." + MapColumn("P1999_10_183"));
            sql.Append(",m." + MapColumn("P1999_10_181"));
            sql.Append(",m." + MapColumn("P1999_10_186"));
            sql.Append(",m." + MapColumn("P1999_10_189"));
            sql.Append(",m." + MapColumn("P1999_10_190"));
            sql.Append(",m." + MapColumn("P1999_10_191"));
            sql.Append(",m." + MapColumn("P1999_10_178"));
            sql.Append(",m." + MapColumn("P1999_10_179"));
            sql.Append(",m." + MapColumn("P1999_10_184"));
            sql.Append(",m." + MapColumn("P1999_10_185", Lang));
            sql.Append(",m." + MapColumn("P1999_10_177"));
            sql.Append(",m." + MapColumn("P1999_10_216"));
            sql.Append(",m." + MapColumn("P1999_10_215"));
            sql.Append(",m." + MapColumn("P1999_10_214", Lang));
            sql.Append(",m." + MapColumn("P1999_10_347"));
            sql.Append(",m." + MapColumn("P1999_10_348"));
            sql.Append(",m." + MapColumn("P1999_10_349"));
            sql.Append(",m." + MapColumn("P1999_10_350"));
            sql.Append(",m." + MapColumn("P1999_10_212", Lang));
            sql.Append(",m." + MapColumn("P1999_10_351"));
            sql.Append(",m." + MapColumn("P1999_10_352"));
            sql.Append(",m." + MapColumn("P1999_10_353"));
            sql.Append(",m." + MapColumn("P1999_10_354"));
            sql.Append(",m." + MapColumn("P1999_10_208", Lang));
            sql.Append(",m." + MapColumn("P1999_10_355"));
            sql.Append(",m." + MapColumn("P1999_10_356"));
            sql.Append(",m." + MapColumn("P1999_10_357"));
            sql.Append(",m." + MapColumn("P1999_10_358"));
            sql.Append(",m." + MapColumn("P1999_10_329"));
            sql.Append(",m." + MapColumn("P1999_10_330"));
            sql.Append(",m." + MapColumn("P1999_10_331"));
            sql.Append(",m." + MapColumn("P1999_10_332"));
            sql.Append(",m." + MapColumn("P1999_10_333"));
            // join sits before the base table so its '(' characters open ahead of it and are
            // closed by the ')' at the end of each clause in tables.
            sql.Append(" FROM " + join + MapTable("O1999_10") + " AS m");
            sql.Append(tables + where + sort);

            Command.CommandText = sql.ToString();

            // minIndex is the number of leading rows to skip, e.g. (3 - 1) * 10 = 20. i counts
            // skipped rows and j counts rows kept.
            int i = 0, j = 0, minIndex = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            // With page 0 and pageSize 10 there is no TOP and minIndex is -10, so nothing is
            // skipped and the first 10 rows come back. With both at -1 every row is returned.
            while (DataReader.Read())
            {
                // Paging is applied unless either argument is -1; with pageSize 0 and page 1 the j
                // check stops at once and the table is empty.
                if (page != -1 && pageSize != -1)
                {
                    if (i < minIndex)
                    {
                        i++;
                        continue;
                    }
                    // Stops once a full page is kept, leaving the rest of the reader unread.
                    if (j == pageSize) break;
                }
                // Each field is copied by reader index in SELECT order, which differs from Get's
                // order, so the two mappings cannot be shared.
                DataRow r = result.NewRow();
                int k = 0;
                r["P1999_10_171"] = DataReader[k++];
                r["P1999_10_172"] = DataReader[k++];
                r["P1999_10_174"] = DataReader[k++];
                r["P1999_10_334"] = DataReader[k++];
                // Null Guid columns become Guid.Empty, as in Get.
                r["P1999_10_173"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]); k++;
                r["P1999_10_202"] = DataReader[k++];
                r["P1999_10_335"] = DataReader[k++];
                r["P1999_10_336"] = DataReader[k++];
                r["P1999_10_337"] = DataReader[k++];
                r["P1999_10_338"] = DataReader[k++];
                r["P1999_10_175"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]); k++;
                r["P1999_10_204"] = DataReader[k++];
                r["P1999_10_339"] = DataReader[k++];
                r["P1999_10_340"] = DataReader[k++];
                r["P1999_10_341"] = DataReader[k++];
                r["P1999_10_342"] = DataReader[k++];
                r["P1999_10_176"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]); k++;
                r["P1999_10_206"] = DataReader[k++];
                r["P1999_10_343"] = DataReader[k++];
                r["P1999_10_344"] = DataReader[k++];
                r["P1999_10_345"] = DataReader[k++];
                r["P1999_10_346"] = DataReader[k++];
                r["P1999_10_209"] = DataReader[k++];
                r["P1999_10_182"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]); k++;
                r["P1999_10_180"] = DataReader[k++];
                r["P1999_10_210"] = DataReader[k++];
                r["P1999_10_183"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]); k++;
                r["P1999_10_181"] = DataReader[k++];
                r["P1999_10_186"] = DataReader[k++];
                r["P1999_10_189"] = DataReader[k++];
                r["P1999_10_190"] = DataReader[k++];
                r["P1999_10_191"] = DataReader[k++];
                r["P1999_10_178"] = DataReader[k++];
                r["P1999_10_179"] = DataReader[k++];
                r["P1999_10_184"] = DataReader[k++];
                r["P1999_10_185"] = DataReader[k++];
                r["P1999_10_177"] = (DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k]); k++;
                r["P1999_10_216"] = DataReader[k++];
                r["P1999_10_215"] = DataReader[k++];
                r["P1999_10_214"] = DataReader[k++];
                r["P1999_10_347"] = DataReader[k++];
                r["P1999_10_348"] = DataReader[k++];
                r["P1999_10_349"] = DataReader[k++];
                r["P1999_10_350"] = DataReader[k++];
                r["P1999_10_212"] = DataReader[k++];
                r["P1999_10_351"] = DataReader[k++];
                r["P1999_10_352"] = DataReader[k++];
                r["P1999_10_353"] = DataReader[k++];
                r["P1999_10_354"] = DataReader[k++];
                r["P1999_10_208"] = DataReader[k++];
                r["P1999_10_355"] = DataReader[k++];
                r["P1999_10_356"] = DataReader[k++];
                r["P1999_10_357"] = DataReader[k++];
                r["P1999_10_358"] = DataReader[k++];
                r["P1999_10_329"] = DataReader[k++];
                r["P1999_10_330"] = DataReader[k++];
                // Falls back to column 1, the integer P1999_10_172, when P1999_10_331 is null,
                // matching Get.
                r["P1999_10_331"] = (DataReader[k] == DBNull.Value ? DataReader[1] : DataReader[k]); k++;
                r["P1999_10_332"] = DataReader[k++];
                r["P1999_10_333"] = DataReader[k++];
                result.Rows.Add(r);
                j++;
            }
            // Closed even when the loop ended early on a full page.
            DataReader.Close();

            return result;
        }

        /// <summary>
        /// Counts the rows List would return for the same condition with no paging. The WHERE and
        /// join building is a copy of List's, so both must change together for page counts to match
        /// the listed rows.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            // Cleared first so the GUID lookups below run with no parameters and the user
            // parameter is the only one left.
            Command.Parameters.Clear();
            string join = string.Empty, tables = string.Empty;
            StringBuilder where = new StringBuilder();

            if (!string.IsNullOrEmpty(condition))
            {

                Match m = null;
                where.Append(" WHERE P1999_10_196 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");

                // برای کارآیی بیشتر فیلترهای دودویی باید به نحوی خاص جستجو شوند
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1999_10_197\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // The first P1999_10_197 comparison becomes a test on P1999_10_187, as in List.
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        where.Insert(m.Index, "P1999_10_187>0");
                    else where.Insert(m.Index, "P1999_10_187=0");
                }

                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1999_10_198\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // The first P1999_10_198 comparison becomes a test on P1999_10_188, as in List.
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        where.Insert(m.Index, "P1999_10_188>0");
                    else where.Insert(m.Index, "P1999_10_188=0");
                }

                // Same place in the sequence as in List, so both methods match the same
                // P1999_10_200 and P1999_10_199 text.
                ParseCondition(where, "m");

                // اگر شرط روی مدل بود که شناسۀ مدل به صورت پدرورودی10 وارد شده باشد
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1999_10_200\s?=\s?((?<InnerID>\d+)|" +
                    @"(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // Same P1999_10_200 handling as List: digits are used directly, a GUID is looked
                // up on the O1999_2 table.
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    object id = null;
                    if (m.Groups["InnerID"].Success)
                    {
                        id = m.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string guid = m.Groups["Guid"].Value;
                        // A bare GUID is wrapped in braces before it is placed in the lookup text.
                        if (!guid.StartsWith("{") && !guid.StartsWith("'")) guid = "{" + guid + "}";
                        Command.CommandText = "SELECT " + MapColumn("P1999_2_15") + " FROM " + MapTable("O1999_2") +
                            " WHERE " + MapColumn("P1999_2_14") + "=" + guid;
                        id = Command.ExecuteScalar();
                    }
                    join += "(";
                    // Adds the same r join as List, so the count covers the same joined rows.
                    tables = string.Concat(tables, " INNER JOIN ", MapTable("O1999_2"), " AS r ON r.", MapColumn("P1999_2_14"),
                        "=m.", MapColumn("P1999_10_175"), ")");
                    where.Insert(m.Index, "(r." + MapColumn("P1999_2_15") + "=" + id + " OR r." + MapColumn("P1999_2_19") + " LIKE '%."
                        + id + "' OR r." + MapColumn("P1999_2_19") + " LIKE '%." + id + ".%')");
                }

                // اگر شرط روی موضوع بود که شناسۀ موضوع به صورت پدرورودی10 وارد شده باشد
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1999_10_199\s?=\s?((?<InnerID>\d+)|" +
                    @"(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // Same P1999_10_199 handling as List, using the O1999_9 table under alias mc.
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    object id = null;
                    if (m.Groups["InnerID"].Success)
                    {
                        id = m.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string guid = m.Groups["Guid"].Value;
                        if (!guid.StartsWith("{") && !guid.StartsWith("'")) guid = "{" + guid + "}";
                        Command.CommandText = "SELECT " + MapColumn("P1999_9_134") + " FROM " + MapTable("O1999_9") +
                            " WHERE " + MapColumn("P1999_9_133") + "=" + guid;
                        id = Command.ExecuteScalar();
                    }
                    join += "(";
                    // Adds the same mc join as List.
                    tables = string.Concat(tables, " INNER JOIN ", MapTable("O1999_9"), " AS mc ON mc.", MapColumn("P1999_9_133"),
                        "=m.", MapColumn("P1999_10_173"), ")");
                    where.Insert(m.Index, "(mc." + MapColumn("P1999_9_134") + "=" + id + " OR mc." + MapColumn("P1999_9_143") + " LIKE '%."
                        + id + "' OR mc." + MapColumn("P1999_9_143") + " LIKE '%." + id + ".%')");
                }
            }

            else where.Append(" WHERE m." + MapColumn("P1999_10_196") + " LIKE '%|" + Lang + "|%'");

            // Adds the same user term as List so a self-limited user's count matches what they can
            // list.
            if (CheckRight)
            {
                Dictionary<string, string> user = Manager.User;
                if (user != null && Convert.ToBoolean(user["HasSelfLimitation"]))
                {
                    if (where.Length > 0) where.Append(" AND ");
                    where.Append("m." + MapColumn("P1999_10_182") + "=?");
                    Command.Parameters.Add("@P1999_10_182", MapType("P1999_10_182")).Value = new Guid(user["ID"]);
                }
            }

            // No ORDER BY or TOP is needed for a count.
            Command.CommandText = "SELECT COUNT(*) FROM " + join + MapTable("O1999_10") + " AS m" + tables + where;
            // Convert.ToInt32 turns the COUNT(*) result into an int whatever numeric type the
            // provider returns.
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Adds one to P1999_10_186 inside the database in a single UPDATE, with no read into C#
        /// first; a missing id changes nothing.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_186") +
                "=" + MapColumn("P1999_10_186") + "+1 WHERE " + MapColumn("P1999_10_172") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same pattern for P1999_10_189.
        /// </summary>
        public void IncrementUp(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_189") +
                "=" + MapColumn("P1999_10_189") + "+1 WHERE " + MapColumn("P1999_10_172") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same pattern for P1999_10_190.
        /// </summary>
        public void IncrementDown(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_190") +
                "=" + MapColumn("P1999_10_190") + "+1 WHERE " + MapColumn("P1999_10_172") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same pattern for P1999_10_191.
        /// </summary>
        public void IncrementError(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_191") +
                "=" + MapColumn("P1999_10_191") + "+1 WHERE " + MapColumn("P1999_10_172") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads P1999_10_186 for one row; Convert.ToInt32 turns a null result from a missing row
        /// into 0.
        /// </summary>
        public int GetHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_10_186") + " FROM " + MapTable("O1999_10") +
                " WHERE " + MapColumn("P1999_10_172") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads P1999_10_189; a missing row gives 0.
        /// </summary>
        public int GetUp(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_10_189") + " FROM " + MapTable("O1999_10") +
                " WHERE " + MapColumn("P1999_10_172") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads P1999_10_190; a missing row gives 0.
        /// </summary>
        public int GetDown(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_10_190") + " FROM " + MapTable("O1999_10") +
                " WHERE " + MapColumn("P1999_10_172") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Reads P1999_10_191; a missing row gives 0.
        /// </summary>
        public int GetError(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_10_191") + " FROM " + MapTable("O1999_10") +
                " WHERE " + MapColumn("P1999_10_172") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Bulk change across all rows, picked by property. For the three ID cases, from and to are
        /// GUID strings: rows pointing at from are repointed at to and the related copied fields
        /// are reloaded from the to record. For Name, URL and Download, the text from is replaced
        /// by to inside the column. Any other property does nothing.
        /// </summary>
        public void Replace(string property, string from, string to)
        {
            object categoryName, categoryPageGenerate, categoryPageTemplate, categoryPageExtension, categoryPageID;
            object regionName, regionPageTemplate, regionPageGenerate, regionPageExtension, regionPageID;
            object languageName, languagePageGenerate, languagePageTemplate, languagePageID, languagePageExtension;

            switch (property)
            {
                // new Guid(to) throws FormatException before any query if to is not a GUID.
                case "CategoryID":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_9_133", MapType("P1999_9_133")).Value = new Guid(to);
                    Command.CommandText = "SELECT " + MapColumn("P1999_9_136", Lang) + "," + MapColumn("P1999_9_400") + "," + MapColumn("P1999_9_401") + "," +
                        MapColumn("P1999_9_402") + "," + MapColumn("P1999_9_403") + " FROM " + MapTable("O1999_9") + " WHERE " +
                        MapColumn("P1999_9_133") + "=?";
                    // Reads the to record's name and four page fields so every repointed row gets
                    // the same copies.
                    DataReader = Command.ExecuteReader();
                    DataReader.Read();
                    categoryName = DataReader[0];
                    categoryPageGenerate = DataReader[1];
                    categoryPageTemplate = DataReader[2];
                    categoryPageID = DataReader[3];
                    categoryPageExtension = DataReader[4];
                    // The parameter holding to stays in the collection after this and binds to the
                    // first '?' of the UPDATE, which sets P1999_10_173 to to.
                    DataReader.Close();

                    // These five follow the to parameter in the same order as the SET
                    // placeholders: P1999_10_202, 335, 336, 337, 338.
                    Command.Parameters.Add("@P1999_10_202", MapType("P1999_10_202")).Value = categoryName;
                    Command.Parameters.Add("@P1999_10_335", MapType("P1999_10_335")).Value = categoryPageGenerate;
                    Command.Parameters.Add("@P1999_10_336", MapType("P1999_10_336")).Value = categoryPageTemplate;
                    Command.Parameters.Add("@P1999_10_337", MapType("P1999_10_337")).Value = categoryPageID;
                    Command.Parameters.Add("@P1999_10_338", MapType("P1999_10_338")).Value = categoryPageExtension;
                    // Added last for the WHERE placeholder, so every row whose P1999_10_173 equals
                    // from is changed.
                    Command.Parameters.Add("@P1999_10_173", MapType("P1999_10_173")).Value = new Guid(from);
                    // Seven placeholders, seven parameters: to, the five copied values, then from.
                    Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_173") + "=?," + MapColumn("P1999_10_202", Lang) +
                        "=?," + MapColumn("P1999_10_335") + "=?," + MapColumn("P1999_10_336") + "=?," + MapColumn("P1999_10_337") + "=?," +
                        MapColumn("P1999_10_338") + "=? WHERE " + MapColumn("P1999_10_173") + "=?";
                    Command.ExecuteNonQuery();
                    break;

                // Same as the CategoryID case, using the O1999_2 table and P1999_10_175 with its
                // copied columns P1999_10_204 and 339 to 342.
                case "RegionID":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_2_14", MapType("P1999_2_14")).Value = new Guid(to);
                    Command.CommandText = "SELECT " + MapColumn("P1999_2_17", Lang) + "," + MapColumn("P1999_2_426") + "," + MapColumn("P1999_2_427") + "," +
                        MapColumn("P1999_2_428") + "," + MapColumn("P1999_2_429") + " FROM " + MapTable("O1999_2") + " WHERE " +
                        MapColumn("P1999_2_14") + "=?";
                    DataReader = Command.ExecuteReader();
                    DataReader.Read();
                    regionName = DataReader[0];
                    regionPageGenerate = DataReader[1];
                    regionPageTemplate = DataReader[2];
                    regionPageID = DataReader[3];
                    regionPageExtension = DataReader[4];
                    // The to parameter is still first in the collection and binds to the first SET
                    // placeholder, P1999_10_175.
                    DataReader.Close();

                    Command.Parameters.Add("@P1999_10_204", MapType("P1999_10_204")).Value = regionName;
                    Command.Parameters.Add("@P1999_10_339", MapType("P1999_10_339")).Value = regionPageGenerate;
                    Command.Parameters.Add("@P1999_10_340", MapType("P1999_10_340")).Value = regionPageTemplate;
                    Command.Parameters.Add("@P1999_10_341", MapType("P1999_10_341")).Value = regionPageID;
                    Command.Parameters.Add("@P1999_10_342", MapType("P1999_10_342")).Value = regionPageExtension;
                    // from goes last to match the WHERE placeholder.
                    Command.Parameters.Add("@P1999_10_175", MapType("P1999_10_175")).Value = new Guid(from);
                    Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_175") + "=?," + MapColumn("P1999_10_204", Lang) +
                        "=?," + MapColumn("P1999_10_339") + "=?," + MapColumn("P1999_10_340") + "=?," + MapColumn("P1999_10_341") + "=?," +
                        MapColumn("P1999_10_342") + "=? WHERE " + MapColumn("P1999_10_175") + "=?";
                    Command.ExecuteNonQuery();
                    break;

                // Same as the CategoryID case, using the O1999_3 table and P1999_10_176 with its
                // copied columns P1999_10_206 and 343 to 346.
                case "LanguageID":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_3_21", MapType("P1999_3_21")).Value = new Guid(to);
                    Command.CommandText = "SELECT " + MapColumn("P1999_3_23", Lang) + "," + MapColumn("P1999_3_422") + "," + MapColumn("P1999_3_423") + "," +
                        MapColumn("P1999_3_424") + "," + MapColumn("P1999_3_425") + " FROM " + MapTable("O1999_3") + " WHERE " +
                        MapColumn("P1999_3_21") + "=?";
                    DataReader = Command.ExecuteReader();
                    DataReader.Read();
                    languageName = DataReader[0];
                    languagePageGenerate = DataReader[1];
                    languagePageTemplate = DataReader[2];
                    languagePageID = DataReader[3];
                    languagePageExtension = DataReader[4];
                    // The to parameter is still first and sets P1999_10_176.
                    DataReader.Close();

                    Command.Parameters.Add("@P1999_10_206", MapType("P1999_10_206")).Value = languageName;
                    Command.Parameters.Add("@P1999_10_343", MapType("P1999_10_343")).Value = languagePageGenerate;
                    Command.Parameters.Add("@P1999_10_344", MapType("P1999_10_344")).Value = languagePageTemplate;
                    Command.Parameters.Add("@P1999_10_345", MapType("P1999_10_345")).Value = languagePageID;
                    Command.Parameters.Add("@P1999_10_346", MapType("P1999_10_346")).Value = languagePageExtension;
                    // from goes last to match the WHERE placeholder.
                    Command.Parameters.Add("@P1999_10_176", MapType("P1999_10_176")).Value = new Guid(from);
                    Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_176") + "=?," + MapColumn("P1999_10_206", Lang) +
                        "=?," + MapColumn("P1999_10_343") + "=?," + MapColumn("P1999_10_344") + "=?," + MapColumn("P1999_10_345") + "=?," +
                        MapColumn("P1999_10_346") + "=? WHERE " + MapColumn("P1999_10_176") + "=?";
                    Command.ExecuteNonQuery();
                    break;

                // Rewrites the Lang column of P1999_10_174 in every row whose text contains from.
                case "Name":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_10_174", MapType("P1999_10_174")).Value = from;
                    DataTable table = new DataTable();
                    OleDbDataAdapter adapter = new OleDbDataAdapter();
                    adapter.SelectCommand = Command;
                    // The pattern is joined in SQL as '%' + ? + '%', so from is matched anywhere
                    // in the text.
                    Command.CommandText = "SELECT " + MapColumn("P1999_10_174", Lang) + "," + MapColumn("P1999_10_172") + " FROM "
                        + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_174", Lang) + " LIKE '%' + ? + '%'";
                    // The matching rows are loaded into memory before any UPDATE runs on the same
                    // command.
                    adapter.Fill(table);
                    // Parameter 0 is reused for the new text and this one holds the row key,
                    // matching the two '?' of the UPDATE in order.
                    Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172"));
                    foreach (DataRow r in table.Rows)
                    {
                        // String.Replace is ordinal and case-sensitive and replaces every
                        // occurrence, e.g. 'ab-ab' with from 'ab' and to 'cd' becomes 'cd-cd'.
                        Command.Parameters[0].Value = r[0].ToString().Replace(from, to);
                        Command.Parameters[1].Value = r[1];
                        Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_174", Lang) + "=? WHERE "
                            + MapColumn("P1999_10_172") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;

                // Same text replacement for P1999_10_178, a column without the Lang overload.
                case "URL":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_10_178", MapType("P1999_10_178")).Value = from;
                    OleDbDataAdapter urlAdapter = new OleDbDataAdapter();
                    urlAdapter.SelectCommand = Command;
                    DataTable urlTable = new DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1999_10_178") + "," + MapColumn("P1999_10_172") + " FROM "
                        + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_178") + " LIKE '%' + ? + '%'";
                    urlAdapter.Fill(urlTable);
                    Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172"));
                    foreach (DataRow r in urlTable.Rows)
                    {
                        // Each row's new text goes in parameter 0 and its key in parameter 1, in
                        // the UPDATE's placeholder order.
                        Command.Parameters[0].Value = r[0].ToString().Replace(from, to);
                        Command.Parameters[1].Value = r[1];
                        Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_178") + "=? WHERE "
                            + MapColumn("P1999_10_172") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;

                // Same text replacement for P1999_10_179.
                case "Download":
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_10_179", MapType("P1999_10_179")).Value = from;
                    OleDbDataAdapter downloadAdapter = new OleDbDataAdapter();
                    downloadAdapter.SelectCommand = Command;
                    DataTable downloadTable = new DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1999_10_179") + "," + MapColumn("P1999_10_172") + " FROM "
                        + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_179") + " LIKE '%' + ? + '%'";
                    downloadAdapter.Fill(downloadTable);
                    Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172"));
                    foreach (DataRow r in downloadTable.Rows)
                    {
                        // Parameter 0 holds the rewritten text and parameter 1 the row key.
                        Command.Parameters[0].Value = r[0].ToString().Replace(from, to);
                        Command.Parameters[1].Value = r[1];
                        Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_179") + "=? WHERE "
                            + MapColumn("P1999_10_172") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Turns a FilterList sort into an ORDER BY on column ordinals: UsedTimes becomes 7, the
        /// COUNT(*) column in each FilterList select, and HitCount becomes 6, the column just
        /// before it. e.g. 'HitCount DESC, UsedTimes' gives ' ORDER BY 6 DESC, 7'; an empty sort
        /// gives ' ORDER BY 7 DESC'.
        /// </summary>
        internal static string BuildFilterSort(string sort)
        {
            if (string.IsNullOrEmpty(sort)) return " ORDER BY 7 DESC";
            string order = sort.Replace("UsedTimes", "7").Replace("HitCount", "6");
            // After the name swap only comma-separated ordinals, each with an optional ASC or
            // DESC, are allowed; any other text, such as a column name, throws ArgumentException.
            if (!Regex.IsMatch(order, @"^\s*\d+(\s+(ASC|DESC))?(\s*,\s*\d+(\s+(ASC|DESC))?)*\s*$", RegexOptions.IgnoreCase))
                throw new ArgumentException("sort");
            return " ORDER BY " + order;
        }

        #region Album Members

        /// <summary>
        /// Link rows of the O1999_13 table between a Music Guid in P1999_13_166 and an O1999_6
        /// record in P1999_13_165, with P1999_13_163 as Guid key and P1999_13_164 as integer key.
        /// </summary>
        public class Album : OleDbBase, Dal.Music.IAlbum, IDalBase
        {
            #region IAlbum Members

            /// <summary>
            /// Returns P1999_13_164 for the Guid key, or 0 when no row matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_13_163", MapType("P1999_13_163")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1999_13_164") + " FROM " + MapTable("O1999_13") + " WHERE " + MapColumn("P1999_13_163") + "=?";
                object id = Command.ExecuteScalar();
                if (id == null) return 0;
                return (int)id;
            }

            /// <summary>
            /// Returns P1999_13_163 for the integer key, or Guid.Empty when no row matches.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_13_164", MapType("P1999_13_164")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1999_13_163") + " FROM " + MapTable("O1999_13") + " WHERE " + MapColumn("P1999_13_164") + "=?";
                object guid = Command.ExecuteScalar();
                if (guid == null) return Guid.Empty;
                return (Guid)guid;
            }

            /// <summary>
            /// Returns the link row as a dictionary, or null when none matches. A Guid id is
            /// matched on P1999_13_163 and anything else on P1999_13_164; unlike Music.Get there is
            /// no string fallback.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                StringBuilder sql = new StringBuilder("SELECT TOP 1");
                sql.Append(" " + MapColumn("P1999_13_163"));
                sql.Append("," + MapColumn("P1999_13_164"));
                sql.Append("," + MapColumn("P1999_13_166"));
                sql.Append("," + MapColumn("P1999_13_165"));
                sql.Append(" FROM " + MapTable("O1999_13"));

                if (id is Guid)
                {
                    sql.Append(" WHERE " + MapColumn("P1999_13_163") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_13_163", MapType("P1999_13_163")).Value = id;
                }
                else
                {
                    sql.Append(" WHERE " + MapColumn("P1999_13_164") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_13_164", MapType("P1999_13_164")).Value = id;
                }
                // The reader is used only after HasRows confirms a row, and is closed on both
                // paths.
                Command.CommandText = sql.ToString();

                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();
                int i = 0;
                item["P1999_13_163"] = DataReader[i++];
                item["P1999_13_164"] = DataReader[i++];
                item["P1999_13_166"] = DataReader[i++];
                item["P1999_13_165"] = DataReader[i++];
                DataReader.Close();

                return item;
            }

            /// <summary>
            /// Inserts a link row from item exactly as given, with none of the flag or language
            /// handling Music.Add performs.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                StringBuilder names = new StringBuilder();
                StringBuilder values = new StringBuilder();

                PrepareParameters(names, values, item);

                Command.CommandText = "INSERT INTO " + MapTable("O1999_13") + "(" + names + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Link rows are not updated; callers remove and add them instead.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Removes one link row by its integer key.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1999_13") + " WHERE " + MapColumn("P1999_13_164") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_13_164", MapType("P1999_13_164")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Removes every link row joining this Music Guid to this P1999_13_165 record;
            /// parameters follow the order of the two placeholders.
            /// </summary>
            public void Delete(Guid musicID, Guid albumID)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_13_166", MapType("P1999_13_166")).Value = musicID;
                Command.Parameters.Add("@P1999_13_165", MapType("P1999_13_165")).Value = albumID;
                Command.CommandText = "DELETE FROM " + MapTable("O1999_13") + " WHERE " + MapColumn("P1999_13_166") + "=? AND "
                    + MapColumn("P1999_13_165") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Pages link rows joined to their O1999_6 record, using the same TOP-then-skip paging
            /// as Music.List.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable result = new DataTable();
                result.Columns.Add("P1999_13_164", MapCSType("P1999_13_164"));
                result.Columns.Add("P1999_13_165", MapCSType("P1999_13_165"));
                result.Columns.Add("P1999_13_167", MapCSType("P1999_13_167"));
                result.Columns.Add("P1999_13_168", MapCSType("P1999_13_168"));
                result.Columns.Add("P1999_13_453", MapCSType("P1999_13_453"));
                result.Columns.Add("P1999_13_454", MapCSType("P1999_13_454"));
                result.Columns.Add("P1999_13_455", MapCSType("P1999_13_455"));
                Command.Parameters.Clear();

                // An INNER JOIN, so link rows whose P1999_13_165 has no O1999_6 match are left out
                // of the list.
                string tables = " INNER JOIN " + MapTable("O1999_6") + " AS t ON t." + MapColumn("P1999_6_74")
                    + "=mt." + MapColumn("P1999_13_165");
                StringBuilder where = new StringBuilder();

                // The condition is passed to ParseCondition with alias mt, with no language or
                // user filter added.
                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "mt");
                }

                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "mt");
                else sort = " ORDER BY mt." + MapColumn("P1999_13_164") + " DESC";

                StringBuilder sql = new StringBuilder("SELECT");
                // e.g. page 2 with pageSize 25 fetches 50 rows and skips the first 25 in the loop.
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" mt." + MapColumn("P1999_13_164"));
                sql.Append(",mt." + MapColumn("P1999_13_165"));
                sql.Append(",t." + MapColumn("P1999_6_76", Lang));
                sql.Append(",t." + MapColumn("P1999_6_370"));
                sql.Append(",t." + MapColumn("P1999_6_371"));
                sql.Append(",t." + MapColumn("P1999_6_372"));
                sql.Append(",t." + MapColumn("P1999_6_373"));
                // t.P1999_6_75 is selected eighth but only read as a fallback for P1999_13_454
                // below.
                sql.Append(",t." + MapColumn("P1999_6_75"));
                sql.Append(" FROM " + MapTable("O1999_13") + " AS mt");
                sql.Append(tables + where + sort);

                Command.CommandText = sql.ToString();

                // Same skip-then-take counters as Music.List.
                int i = 0, j = 0, minIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (page != -1 && pageSize != -1)
                    {
                        if (i < minIndex)
                        {
                            i++;
                            continue;
                        }
                        if (j == pageSize) break;
                    }
                    DataRow r = result.NewRow();
                    int k = 0;
                    r["P1999_13_164"] = DataReader[k++];
                    r["P1999_13_165"] = DataReader[k++];
                    r["P1999_13_167"] = DataReader[k++];
                    r["P1999_13_168"] = DataReader[k++];
                    r["P1999_13_453"] = DataReader[k++];
                    // A null at index 5 falls back to index 7, t.P1999_6_75.
                    r["P1999_13_454"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_13_455"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            /// <summary>
            /// Counts the rows List returns for the same condition, with the same INNER JOIN so
            /// unmatched link rows are not counted.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                string join = " INNER JOIN " + MapTable("O1999_6") + " AS t ON t." + MapColumn("P1999_6_74")
                    + "=mt." + MapColumn("P1999_13_165");
                StringBuilder where = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "mt");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_13") + " AS mt" + join + where;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Lists each linked O1999_6 record once with its number of link rows, paged the same
            /// way as List. BuildFilterSort validates sort and fixes the ORDER BY to column
            /// ordinals.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                DataTable result = new DataTable();
                result.Columns.Add("P1999_13_167", MapCSType("P1999_13_167"));
                result.Columns.Add("P1999_13_168", MapCSType("P1999_13_168"));
                result.Columns.Add("P1999_13_453", MapCSType("P1999_13_453"));
                result.Columns.Add("P1999_13_454", MapCSType("P1999_13_454"));
                result.Columns.Add("P1999_13_455", MapCSType("P1999_13_455"));
                result.Columns.Add("P1999_13_169", MapCSType("P1999_13_169"));
                result.Columns.Add("P1999_13_170", MapCSType("P1999_13_170"));

                // Throws ArgumentException for any sort that is not ordinals or the two known
                // names.
                sort = BuildFilterSort(sort);

                StringBuilder sql = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" t." + MapColumn("P1999_6_76", Lang));
                sql.Append(",t." + MapColumn("P1999_6_370"));
                sql.Append(",t." + MapColumn("P1999_6_371"));
                sql.Append(",t." + MapColumn("P1999_6_372"));
                sql.Append(",t." + MapColumn("P1999_6_373"));
                sql.Append(",t." + MapColumn("P1999_6_87"));
                // The seventh column is COUNT(*), the number of link rows per group, which ordinal
                // 7 in BuildFilterSort sorts on.
                sql.Append(",COUNT(*)");
                sql.Append(",t." + MapColumn("P1999_6_75"));
                // Groups by the link's P1999_13_165 and every selected t column, so each linked
                // record yields one row.
                sql.Append(" FROM " + MapTable("O1999_13") + " AS vtr INNER JOIN " + MapTable("O1999_6") + " AS t ON t."
                    + MapColumn("P1999_6_74") + "=vtr." + MapColumn("P1999_13_165") + " GROUP BY vtr." + MapColumn("P1999_13_165")
                    + ",t." + MapColumn("P1999_6_76", Lang) + ",t." + MapColumn("P1999_6_370") + ",t." + MapColumn("P1999_6_371")
                    + ",t." + MapColumn("P1999_6_372") + ",t." + MapColumn("P1999_6_373") + ",t." + MapColumn("P1999_6_87")
                    + ",t." + MapColumn("P1999_6_75") + sort);

                Command.CommandText = sql.ToString();

                // Paging counters as in List: minIndex leading groups are skipped and at most
                // pageSize groups kept.
                int i = 0, j = 0, minIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (page != -1 && pageSize != -1)
                    {
                        if (i < minIndex)
                        {
                            i++;
                            continue;
                        }
                        if (j == pageSize) break;
                    }
                    DataRow r = result.NewRow();
                    int k = 0;
                    r["P1999_13_167"] = DataReader[k++];
                    r["P1999_13_168"] = DataReader[k++];
                    r["P1999_13_453"] = DataReader[k++];
                    // Null at index 3 falls back to index 7, t.P1999_6_75, as in List.
                    r["P1999_13_454"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_13_455"] = DataReader[k++];
                    r["P1999_13_169"] = DataReader[k++];
                    // P1999_13_170 receives the COUNT(*) value.
                    r["P1999_13_170"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            /// <summary>
            /// Counts distinct P1999_13_165 values in the link table, the key FilterList groups on,
            /// for paging FilterList.
            /// </summary>
            public int GetFilterRecordCount()
            {
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1999_13_165") +
                    " FROM " + MapTable("O1999_13") + ")";
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            #endregion

            #region IDalBase Members

            /// <summary>
            /// Implemented explicitly and passed through to the inherited CheckRight, so setting it
            /// through IDalBase sets the base flag.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }

            #endregion
        }

        #endregion

        #region Tag Members

        /// <summary>
        /// Link rows of the O1999_11 table between a Music Guid in P1999_11_149 and an O1999_15
        /// record in P1999_11_150, with P1999_11_147 as Guid key and P1999_11_148 as integer key.
        /// </summary>
        public class Tag : OleDbBase, Dal.Music.ITag, IDalBase
        {
            #region ITag Members

            /// <summary>
            /// Returns P1999_11_148 for the Guid key, or 0 when no row matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_11_147", MapType("P1999_11_147")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1999_11_148") + " FROM " + MapTable("O1999_11") + " WHERE " + MapColumn("P1999_11_147") + "=?";
                object id = Command.ExecuteScalar();
                if (id == null) return 0;
                return (int)id;
            }

            /// <summary>
            /// Returns P1999_11_147 for the integer key, or Guid.Empty when no row matches.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_11_148", MapType("P1999_11_148")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1999_11_147") + " FROM " + MapTable("O1999_11") + " WHERE " + MapColumn("P1999_11_148") + "=?";
                object guid = Command.ExecuteScalar();
                if (guid == null) return Guid.Empty;
                return (Guid)guid;
            }

            /// <summary>
            /// Returns the link row as a dictionary, or null; a Guid id is matched on P1999_11_147
            /// and anything else on P1999_11_148.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                StringBuilder sql = new StringBuilder("SELECT TOP 1");
                sql.Append(" " + MapColumn("P1999_11_147"));
                sql.Append("," + MapColumn("P1999_11_148"));
                sql.Append("," + MapColumn("P1999_11_149"));
                sql.Append("," + MapColumn("P1999_11_150"));
                sql.Append(" FROM " + MapTable("O1999_11"));

                if (id is Guid)
                {
                    sql.Append(" WHERE " + MapColumn("P1999_11_147") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_11_147", MapType("P1999_11_147")).Value = id;
                }
                else
                {
                    sql.Append(" WHERE " + MapColumn("P1999_11_148") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_11_148", MapType("P1999_11_148")).Value = id;
                }
                Command.CommandText = sql.ToString();

                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();
                int i = 0;
                item["P1999_11_147"] = DataReader[i++];
                item["P1999_11_148"] = DataReader[i++];
                item["P1999_11_149"] = DataReader[i++];
                item["P1999_11_150"] = DataReader[i++];
                DataReader.Close();

                return item;
            }

            /// <summary>
            /// Inserts a link row from item as given.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                StringBuilder names = new StringBuilder();
                StringBuilder values = new StringBuilder();

                PrepareParameters(names, values, item);

                Command.CommandText = "INSERT INTO " + MapTable("O1999_11") + "(" + names + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Link rows are not updated; callers remove and add them instead.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Removes one link row by its integer key.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1999_11") + " WHERE " + MapColumn("P1999_11_148") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_11_148", MapType("P1999_11_148")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Removes every link row joining this Music Guid to this P1999_11_150 record.
            /// </summary>
            public void Delete(Guid musicID, Guid tagID)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_11_149", MapType("P1999_11_149")).Value = musicID;
                Command.Parameters.Add("@P1999_11_150", MapType("P1999_11_150")).Value = tagID;
                Command.CommandText = "DELETE FROM " + MapTable("O1999_11") + " WHERE " + MapColumn("P1999_11_149") + "=? AND "
                    + MapColumn("P1999_11_150") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Pages link rows joined to their O1999_15 record, with the same TOP-then-skip paging
            /// as Music.List.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable result = new DataTable();
                result.Columns.Add("P1999_11_148", MapCSType("P1999_11_148"));
                result.Columns.Add("P1999_11_150", MapCSType("P1999_11_150"));
                result.Columns.Add("P1999_11_151", MapCSType("P1999_11_151"));
                result.Columns.Add("P1999_11_152", MapCSType("P1999_11_152"));
                result.Columns.Add("P1999_11_447", MapCSType("P1999_11_447"));
                result.Columns.Add("P1999_11_448", MapCSType("P1999_11_448"));
                result.Columns.Add("P1999_11_449", MapCSType("P1999_11_449"));
                Command.Parameters.Clear();

                // An INNER JOIN, so link rows with no O1999_15 match are left out.
                string tables = " INNER JOIN " + MapTable("O1999_15") + " AS t ON t." + MapColumn("P1999_15_231")
                    + "=mt." + MapColumn("P1999_11_150");
                StringBuilder where = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "mt");
                }

                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "mt");
                else sort = " ORDER BY mt." + MapColumn("P1999_11_148") + " DESC";

                StringBuilder sql = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" mt." + MapColumn("P1999_11_148"));
                sql.Append(",mt." + MapColumn("P1999_11_150"));
                sql.Append(",t." + MapColumn("P1999_15_233", Lang));
                sql.Append(",t." + MapColumn("P1999_15_414"));
                sql.Append(",t." + MapColumn("P1999_15_415"));
                sql.Append(",t." + MapColumn("P1999_15_416"));
                sql.Append(",t." + MapColumn("P1999_15_417"));
                // t.P1999_15_232 is selected eighth and read only as the fallback for
                // P1999_11_448.
                sql.Append(",t." + MapColumn("P1999_15_232"));
                sql.Append(" FROM " + MapTable("O1999_11") + " AS mt");
                sql.Append(tables + where + sort);

                Command.CommandText = sql.ToString();

                int i = 0, j = 0, minIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (page != -1 && pageSize != -1)
                    {
                        if (i < minIndex)
                        {
                            i++;
                            continue;
                        }
                        if (j == pageSize) break;
                    }
                    DataRow r = result.NewRow();
                    int k = 0;
                    r["P1999_11_148"] = DataReader[k++];
                    r["P1999_11_150"] = DataReader[k++];
                    r["P1999_11_151"] = DataReader[k++];
                    r["P1999_11_152"] = DataReader[k++];
                    r["P1999_11_447"] = DataReader[k++];
                    // A null at index 5 falls back to index 7, t.P1999_15_232.
                    r["P1999_11_448"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_11_449"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            /// <summary>
            /// Counts the rows List returns, using the same join and condition handling.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                string join = " INNER JOIN " + MapTable("O1999_15") + " AS t ON t." + MapColumn("P1999_15_231")
                    + "=mt." + MapColumn("P1999_11_150");
                StringBuilder where = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "mt");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_11") + " AS mt" + join + where;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Lists each linked O1999_15 record once with its number of link rows; ordinal 7 is
            /// COUNT(*) and ordinal 6 is t.P1999_15_234.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                DataTable result = new DataTable();
                result.Columns.Add("P1999_11_151", MapCSType("P1999_11_151"));
                result.Columns.Add("P1999_11_152", MapCSType("P1999_11_152"));
                result.Columns.Add("P1999_11_447", MapCSType("P1999_11_447"));
                result.Columns.Add("P1999_11_448", MapCSType("P1999_11_448"));
                result.Columns.Add("P1999_11_449", MapCSType("P1999_11_449"));
                result.Columns.Add("P1999_11_153", MapCSType("P1999_11_153"));
                result.Columns.Add("P1999_11_154", MapCSType("P1999_11_154"));

                sort = BuildFilterSort(sort);

                StringBuilder sql = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" t." + MapColumn("P1999_15_233", Lang));
                sql.Append(",t." + MapColumn("P1999_15_414"));
                sql.Append(",t." + MapColumn("P1999_15_415"));
                sql.Append(",t." + MapColumn("P1999_15_416"));
                sql.Append(",t." + MapColumn("P1999_15_417"));
                sql.Append(",t." + MapColumn("P1999_15_234"));
                sql.Append(",COUNT(*)");
                sql.Append(",t." + MapColumn("P1999_15_232"));
                // Groups by the link's P1999_11_150 plus every selected t column, giving one row
                // per linked record.
                sql.Append(" FROM " + MapTable("O1999_11") + " AS vtr INNER JOIN " + MapTable("O1999_15") + " AS t ON t."
                    + MapColumn("P1999_15_231") + "=vtr." + MapColumn("P1999_11_150") + " GROUP BY vtr." + MapColumn("P1999_11_150")
                    + ",t." + MapColumn("P1999_15_233", Lang) + ",t." + MapColumn("P1999_15_414") + ",t." + MapColumn("P1999_15_415")
                    + ",t." + MapColumn("P1999_15_416") + ",t." + MapColumn("P1999_15_417") + ",t." + MapColumn("P1999_15_234")
                    + ",t." + MapColumn("P1999_15_232") + sort);

                Command.CommandText = sql.ToString();

                int i = 0, j = 0, minIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (page != -1 && pageSize != -1)
                    {
                        if (i < minIndex)
                        {
                            i++;
                            continue;
                        }
                        if (j == pageSize) break;
                    }
                    DataRow r = result.NewRow();
                    int k = 0;
                    r["P1999_11_151"] = DataReader[k++];
                    r["P1999_11_152"] = DataReader[k++];
                    r["P1999_11_447"] = DataReader[k++];
                    // Null at index 3 falls back to index 7, t.P1999_15_232.
                    r["P1999_11_448"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_11_449"] = DataReader[k++];
                    r["P1999_11_153"] = DataReader[k++];
                    // P1999_11_154 receives the COUNT(*) value.
                    r["P1999_11_154"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            /// <summary>
            /// Counts distinct P1999_11_150 values, the FilterList grouping key.
            /// </summary>
            public int GetFilterRecordCount()
            {
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1999_11_150") +
                    " FROM " + MapTable("O1999_11") + ")";
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            #endregion

            #region IDalBase Members

            /// <summary>
            /// Passes the interface property through to the inherited CheckRight.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }

            #endregion
        }

        #endregion

        #region Person Members

        /// <summary>
        /// Link rows of the O1999_12 table between a Music Guid in P1999_12_158 and an O1999_5
        /// record in P1999_12_157, with P1999_12_155 as Guid key and P1999_12_156 as integer key.
        /// </summary>
        public class Person : OleDbBase, Dal.Music.IPerson, IDalBase
        {
            #region IPerson Members

            /// <summary>
            /// Returns P1999_12_156 for the Guid key, or 0 when no row matches.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_12_155", MapType("P1999_12_155")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1999_12_156") + " FROM " + MapTable("O1999_12") + " WHERE " + MapColumn("P1999_12_155") + "=?";
                object id = Command.ExecuteScalar();
                if (id == null) return 0;
                return (int)id;
            }

            /// <summary>
            /// Returns P1999_12_155 for the integer key, or Guid.Empty when no row matches.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_12_156", MapType("P1999_12_156")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1999_12_155") + " FROM " + MapTable("O1999_12") + " WHERE " + MapColumn("P1999_12_156") + "=?";
                object guid = Command.ExecuteScalar();
                if (guid == null) return Guid.Empty;
                return (Guid)guid;
            }

            /// <summary>
            /// Returns the link row as a dictionary, or null; a Guid id is matched on P1999_12_155
            /// and anything else on P1999_12_156.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                StringBuilder sql = new StringBuilder("SELECT TOP 1");
                sql.Append(" " + MapColumn("P1999_12_155"));
                sql.Append("," + MapColumn("P1999_12_156"));
                sql.Append("," + MapColumn("P1999_12_158"));
                sql.Append("," + MapColumn("P1999_12_157"));
                sql.Append(" FROM " + MapTable("O1999_12"));

                if (id is Guid)
                {
                    sql.Append(" WHERE " + MapColumn("P1999_12_155") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_12_155", MapType("P1999_12_155")).Value = id;
                }
                else
                {
                    sql.Append(" WHERE " + MapColumn("P1999_12_156") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_12_156", MapType("P1999_12_156")).Value = id;
                }
                Command.CommandText = sql.ToString();

                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();
                int i = 0;
                item["P1999_12_155"] = DataReader[i++];
                item["P1999_12_156"] = DataReader[i++];
                item["P1999_12_158"] = DataReader[i++];
                item["P1999_12_157"] = DataReader[i++];
                DataReader.Close();

                return item;
            }

            /// <summary>
            /// Inserts a link row from item as given.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                StringBuilder names = new StringBuilder();
                StringBuilder values = new StringBuilder();

                PrepareParameters(names, values, item);

                Command.CommandText = "INSERT INTO " + MapTable("O1999_12") + "(" + names + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Link rows are not updated; callers remove and add them instead.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Removes one link row by its integer key.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1999_12") + " WHERE " + MapColumn("P1999_12_156") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_12_156", MapType("P1999_12_156")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Removes every link row joining this Music Guid to this P1999_12_157 record.
            /// </summary>
            public void Delete(Guid musicID, Guid personID)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_12_158", MapType("P1999_12_158")).Value = musicID;
                Command.Parameters.Add("@P1999_12_157", MapType("P1999_12_157")).Value = personID;
                Command.CommandText = "DELETE FROM " + MapTable("O1999_12") + " WHERE " + MapColumn("P1999_12_158") + "=? AND "
                    + MapColumn("P1999_12_157") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Pages link rows joined to their O1999_5 record, with the same TOP-then-skip paging
            /// as Music.List.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable result = new DataTable();
                result.Columns.Add("P1999_12_156", MapCSType("P1999_12_156"));
                result.Columns.Add("P1999_12_157", MapCSType("P1999_12_157"));
                result.Columns.Add("P1999_12_159", MapCSType("P1999_12_159"));
                result.Columns.Add("P1999_12_160", MapCSType("P1999_12_160"));
                result.Columns.Add("P1999_12_450", MapCSType("P1999_12_450"));
                result.Columns.Add("P1999_12_451", MapCSType("P1999_12_451"));
                result.Columns.Add("P1999_12_452", MapCSType("P1999_12_452"));
                Command.Parameters.Clear();

                // An INNER JOIN, so link rows with no O1999_5 match are left out.
                string tables = " INNER JOIN " + MapTable("O1999_5") + " AS t ON t." + MapColumn("P1999_5_29")
                    + "=mt." + MapColumn("P1999_12_157");
                StringBuilder where = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "mt");
                }

                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "mt");
                else sort = " ORDER BY mt." + MapColumn("P1999_12_156") + " DESC";

                StringBuilder sql = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" mt." + MapColumn("P1999_12_156"));
                sql.Append(",mt." + MapColumn("P1999_12_157"));
                sql.Append(",t." + MapColumn("P1999_5_34", Lang));
                sql.Append(",t." + MapColumn("P1999_5_355"));
                sql.Append(",t." + MapColumn("P1999_5_356"));
                sql.Append(",t." + MapColumn("P1999_5_357"));
                sql.Append(",t." + MapColumn("P1999_5_358"));
                // t.P1999_5_30 is selected eighth and read only as the fallback for P1999_12_451.
                sql.Append(",t." + MapColumn("P1999_5_30"));
                sql.Append(" FROM " + MapTable("O1999_12") + " AS mt");
                sql.Append(tables + where + sort);

                Command.CommandText = sql.ToString();

                int i = 0, j = 0, minIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (page != -1 && pageSize != -1)
                    {
                        if (i < minIndex)
                        {
                            i++;
                            continue;
                        }
                        if (j == pageSize) break;
                    }
                    DataRow r = result.NewRow();
                    int k = 0;
                    r["P1999_12_156"] = DataReader[k++];
                    r["P1999_12_157"] = DataReader[k++];
                    r["P1999_12_159"] = DataReader[k++];
                    r["P1999_12_160"] = DataReader[k++];
                    r["P1999_12_450"] = DataReader[k++];
                    // A null at index 5 falls back to index 7, t.P1999_5_30.
                    r["P1999_12_451"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_12_452"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            /// <summary>
            /// Counts the rows List returns, using the same join and condition handling.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                string join = " INNER JOIN " + MapTable("O1999_5") + " AS t ON t." + MapColumn("P1999_5_29")
                    + "=mt." + MapColumn("P1999_12_157");
                StringBuilder where = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "mt");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_12") + " AS mt" + join + where;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Lists each linked O1999_5 record once with its number of link rows; ordinal 7 is
            /// COUNT(*) and ordinal 6 is t.P1999_5_42.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                DataTable result = new DataTable();
                result.Columns.Add("P1999_12_159", MapCSType("P1999_12_159"));
                result.Columns.Add("P1999_12_160", MapCSType("P1999_12_160"));
                result.Columns.Add("P1999_12_450", MapCSType("P1999_12_450"));
                result.Columns.Add("P1999_12_451", MapCSType("P1999_12_451"));
                result.Columns.Add("P1999_12_452", MapCSType("P1999_12_452"));
                result.Columns.Add("P1999_12_161", MapCSType("P1999_12_161"));
                result.Columns.Add("P1999_12_162", MapCSType("P1999_12_162"));

                sort = BuildFilterSort(sort);

                StringBuilder sql = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" t." + MapColumn("P1999_5_34", Lang));
                sql.Append(",t." + MapColumn("P1999_5_355"));
                sql.Append(",t." + MapColumn("P1999_5_356"));
                sql.Append(",t." + MapColumn("P1999_5_357"));
                sql.Append(",t." + MapColumn("P1999_5_358"));
                sql.Append(",t." + MapColumn("P1999_5_42"));
                sql.Append(",COUNT(*)");
                sql.Append(",t." + MapColumn("P1999_5_30"));
                // Groups by the link's P1999_12_157 plus every selected t column, giving one row
                // per linked record.
                sql.Append(" FROM " + MapTable("O1999_12") + " AS vtr INNER JOIN " + MapTable("O1999_5") + " AS t ON t."
                    + MapColumn("P1999_5_29") + "=vtr." + MapColumn("P1999_12_157") + " GROUP BY vtr." + MapColumn("P1999_12_157")
                    + ",t." + MapColumn("P1999_5_34", Lang) + ",t." + MapColumn("P1999_5_355") + ",t." + MapColumn("P1999_5_356")
                    + ",t." + MapColumn("P1999_5_357") + ",t." + MapColumn("P1999_5_358") + ",t." + MapColumn("P1999_5_42")
                    + ",t." + MapColumn("P1999_5_30") + sort);

                Command.CommandText = sql.ToString();

                int i = 0, j = 0, minIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (page != -1 && pageSize != -1)
                    {
                        if (i < minIndex)
                        {
                            i++;
                            continue;
                        }
                        if (j == pageSize) break;
                    }
                    DataRow r = result.NewRow();
                    int k = 0;
                    r["P1999_12_159"] = DataReader[k++];
                    r["P1999_12_160"] = DataReader[k++];
                    r["P1999_12_450"] = DataReader[k++];
                    // Null at index 3 falls back to index 7, t.P1999_5_30.
                    r["P1999_12_451"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_12_452"] = DataReader[k++];
                    r["P1999_12_161"] = DataReader[k++];
                    // P1999_12_162 receives the COUNT(*) value.
                    r["P1999_12_162"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            /// <summary>
            /// Counts distinct P1999_12_157 values, the FilterList grouping key.
            /// </summary>
            public int GetFilterRecordCount()
            {
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1999_12_157") +
                    " FROM " + MapTable("O1999_12") + ")";
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            #endregion

            #region IDalBase Members

            /// <summary>
            /// Passes the interface property through to the inherited CheckRight.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }

            #endregion
        }

        #endregion

        #region IDalBase Members

        /// <summary>
        /// Passes the interface property through to the inherited CheckRight, the flag Music's Get,
        /// List and GetRecordCount read before adding the per-user P1999_10_182 filter.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }

        #endregion
    }
}
