/*
 * Reads and writes tag rows in the O1989_15 table through the Command and DataReader inherited
 * from OleDbBase, turning logical names into table, column and type names with MapTable, MapColumn
 * and MapType. OLE DB binds '?' placeholders by position, so every method clears
 * Command.Parameters and adds its parameters in the same order as the placeholders in its SQL
 * text. Modify and Delete also keep three related tables, O1989_10, O1989_5 and O1989_6, in step.
 * Their rows hold pipe-delimited lists such as "|a|b|c|": one list holds tag tokens and the others
 * hold values at the same positions. List and GetRecordCount show only rows whose P1989_15_241
 * list contains "|Lang|"; Add sets that list and Modify extends it. Get and List read columns by
 * position, and when P1989_15_377 is null they return the P1989_15_238 value in its place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
namespace QuanoRen.VideoModule.OleDb
{
    /// <summary>
    /// Implements ITag on top of OleDbBase. All methods share one Command and one DataReader, so
    /// every method resets the parameters and CommandText it needs, and any reader it opens is
    /// closed before it returns.
    /// </summary>
    public class Tag : OleDbBase, QuanoRen.VideoModule.Dal.ITag
    {
        #region ITag members
        /// <summary>
        /// Returns the P1989_15_238 value of the row whose P1989_15_237 equals guid. ExecuteScalar
        /// gives null when no row matches, and that case is reported as 0. Otherwise the value is
        /// unboxed straight to int, so the mapped column must come back as a boxed Int32.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {			
            Command.Parameters.Clear();
            // The parameter name is only a label; the provider binds this single parameter to the
            // single '?' in the WHERE clause.
            Command.Parameters.Add("@P1989_15_237", MapType("P1989_15_237")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1989_15_238") + " FROM " + MapTable("O1989_15") + 
                " WHERE " + MapColumn("P1989_15_237") + "=?";
            object r = Command.ExecuteScalar();
            if (r == null)
                return 0;
            return (int)r;
        }
        /// <summary>
        /// This is the reverse lookup of GetInnerIDFromGuid: it reads P1989_15_237 by P1989_15_238
        /// and returns Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_15_238", MapType("P1989_15_238")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1989_15_237") + " FROM " + MapTable("O1989_15") + 
                " WHERE " + MapColumn("P1989_15_238") + "=?";
            object r = Command.ExecuteScalar();
            if (r == null)
                return Guid.Empty;
            return (Guid)r;
        }
        /// <summary>
        /// Returns one tag as a dictionary keyed by logical column names, or null when nothing
        /// matches. A string id is tried in several ways, as described below. A Guid id is matched
        /// against P1989_15_237, and any other id against P1989_15_238.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            int index;
            bool found = false;
            // The column order here fixes the reader indexes used after Read: 0 is P1989_15_237, 1
            // is P1989_15_238, 6 is P1989_15_377 and 7 is P1989_15_378. Adding or reordering a
            // column means changing those reads too. TOP 1 keeps only the first row when the
            // lookup value is not unique.
            StringBuilder cmdStr = new StringBuilder("SELECT TOP 1");
            cmdStr.Append(" " + MapColumn("P1989_15_237"));
            cmdStr.Append("," + MapColumn("P1989_15_238"));
            // This column is chosen through MapColumn with Lang, but the value is stored under the
            // plain key P1989_15_239.
            cmdStr.Append("," + MapColumn("P1989_15_239", Lang));
            cmdStr.Append("," + MapColumn("P1989_15_240"));
            cmdStr.Append("," + MapColumn("P1989_15_375"));
            cmdStr.Append("," + MapColumn("P1989_15_376"));
            cmdStr.Append("," + MapColumn("P1989_15_377"));
            cmdStr.Append("," + MapColumn("P1989_15_378"));
            cmdStr.Append(" FROM " + MapTable("O1989_15"));

            // A string id is first looked up as a P1989_15_377 value. Only if that finds nothing
            // is it read in another way: a GUID-shaped string becomes a Guid for the P1989_15_237
            // lookup, an all-digit string goes on to the P1989_15_238 lookup, and any other string
            // returns null.
            if (id is string)
            {
                // At this point the WHERE clause goes only into CommandText; cmdStr itself stays
                // without a WHERE, so it can be reused below.
                Command.CommandText = cmdStr + " WHERE " + MapColumn("P1989_15_377") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1989_15_377", MapType("P1989_15_377")).Value = id;
                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows)
                    found = true;
                else
                {
                    // The empty reader must be closed here, because the same Command runs another
                    // query below and DataReader is reassigned there.
                    DataReader.Close();
                    // The pattern takes 32 hex digits in 8-4-4-4-12 groups, with optional hyphens
                    // between groups and optional braces around them.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id = new Guid(id.ToString());
                    else
                    {
                        // A string such as "42" passes this test and reaches the P1989_15_238
                        // query still as a string, so the provider must convert it to the mapped
                        // type. Text such as "abc" returns null without running a second query.
                        if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                            return null;
                    }
                }
            }
            // This is reached for every id that is not a string, and for strings that missed the
            // P1989_15_377 lookup. A Guid selects by P1989_15_237; any other value selects by
            // P1989_15_238.
            if (!found)
            {
                if (id is Guid)
                {
                    // cmdStr has no WHERE yet, because the string branch wrote its WHERE only into
                    // CommandText. Appending here therefore gives exactly one clause.
                    cmdStr.Append(" WHERE " + MapColumn("P1989_15_237") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_15_237", MapType("P1989_15_237")).Value = id;
                }
                else
                {
                    cmdStr.Append(" WHERE " + MapColumn("P1989_15_238") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_15_238", MapType("P1989_15_238")).Value = id;
                }
                Command.CommandText = cmdStr.ToString();
                DataReader = Command.ExecuteReader();
                // If neither lookup finds a row, the reader is closed and null is returned rather
                // than an empty dictionary.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Whichever lookup succeeded left an open reader with at least one row, so this Read
            // moves onto that row.
            DataReader.Read();
            index = 0;
            dic["P1989_15_237"] = DataReader[index++];
            dic["P1989_15_238"] = DataReader[index++];
            dic["P1989_15_239"] = DataReader[index++];
            dic["P1989_15_240"] = DataReader[index++];
            dic["P1989_15_375"] = DataReader[index++];
            dic["P1989_15_376"] = DataReader[index++];
            // When P1989_15_377 is null, the P1989_15_238 value at index 1 is returned in its
            // place. Modify and Delete use the same fallback when they treat an empty P1989_15_377
            // as id.ToString(), so the returned key matches the token stored in the related lists.
            dic["P1989_15_377"] = DataReader[index] == DBNull.Value ? DataReader[1] : DataReader[index];
            index++;
            dic["P1989_15_378"] = DataReader[index++];
            DataReader.Close();
            return dic;
        }
        /// <summary>
        /// Inserts one row built from item. The caller's dictionary is changed: P1989_15_241 is
        /// added as the current language wrapped in pipes, e.g. "|en|" for a Lang of en.
        /// Dictionary.Add throws ArgumentException if the caller already supplied that key.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // 多语言支持
            item.Add("P1989_15_241", "|" + Lang + "|");
            StringBuilder col = new StringBuilder();
            StringBuilder val = new StringBuilder();
            // PrepareParameters fills the two builders from item, and their text is spliced into
            // the column list and the VALUES list. The parameters it adds to Command must
            // therefore follow the same order as the placeholders it writes.
            PrepareParameters(col, val, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1989_15") + "(" + col + ") VALUES(" + val + ")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Applies changes to tag id in three related tables, then updates the tag row itself. Pass
        /// q 0 handles O1989_10, q 1 handles O1989_5 and q 2 handles O1989_6, each with the same
        /// steps and that table's own columns. The keys handled in the passes are P1989_15_239 with
        /// Lang appended, P1989_15_375, P1989_15_376, P1989_15_377 and P1989_15_378. Every entry in
        /// changes is also passed to PrepareParameters for the final UPDATE.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The passes do not depend on each other: each one clears the parameters and rebuilds
            // val and cols, so a pass that finds none of its keys adds no parameters and skips its
            // table.
            for (int q = 0; q < 3; q++)
            {
                Command.Parameters.Clear();
                string val = null;
                if (q == 0)
                {
                    // cols starts with the row key and the key-list column, so dr[0] and dr[1] are
                    // those two in every fetched row. The other list columns are added only when
                    // they are being changed, and they are read later by name.
                    string cols = MapColumn("P1989_10_177") + "," + MapColumn("P1989_10_319");
                    // The name change is looked up under P1989_15_239 with Lang appended, so a
                    // name edit touches only the list column chosen through MapColumn with Lang.
                    if (changes.ContainsKey("P1989_15_239" + Lang))
                    {
                        Command.Parameters.Add("@P1989_10_211", MapType("P1989_10_211")).Value = changes["P1989_15_239" + Lang];
                        cols += "," + MapColumn("P1989_10_211", Lang);
                        // val builds the SET clause: the first assignment starts it and later ones
                        // are prefixed with a comma. Parameters are added in the same order as
                        // their assignments in val, because the provider binds '?' by position.
                        val = MapColumn("P1989_10_211", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1989_15_375"))
                    {
                        Command.Parameters.Add("@P1989_10_317", MapType("P1989_10_317")).Value = changes["P1989_15_375"];
                        cols += "," + MapColumn("P1989_10_317");
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_10_317") + "=?";
                    }
                    if (changes.ContainsKey("P1989_15_376"))
                    {
                        Command.Parameters.Add("@P1989_10_318", MapType("P1989_10_318")).Value = changes["P1989_15_376"];
                        cols += "," + MapColumn("P1989_10_318");
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_10_318") + "=?";
                    }
                    // The key-list column is already in cols at position 1, so only its assignment
                    // and its parameter are added here.
                    if (changes.ContainsKey("P1989_15_377"))
                    {
                        Command.Parameters.Add("@P1989_10_319", MapType("P1989_10_319")).Value = changes["P1989_15_377"];
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_10_319") + "=?";
                    }
                    if (changes.ContainsKey("P1989_15_378"))
                    {
                        Command.Parameters.Add("@P1989_10_320", MapType("P1989_10_320")).Value = changes["P1989_15_378"];
                        cols += "," + MapColumn("P1989_10_320");
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_10_320") + "=?";
                    }
                    #region Modify the table related to this ID
                    // Parameters was cleared at the top of the pass, so Count is non-zero only
                    // when at least one of the handled keys was present.
                    if (Command.Parameters.Count > 0)
                    {
                        // Reads this tag's P1989_15_377 value, which is the token stored in the
                        // related lists. If the value is null or the row is missing,
                        // Convert.ToString yields "" and the numeric id text is used instead, the
                        // same fallback that Get and List apply.
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_15_377") + " FROM " + MapTable("O1989_15") +
                            " WHERE " + MapColumn("P1989_15_238") + "=" + id;
                        string guid = Convert.ToString(Command.ExecuteScalar());
                        if (guid == "")
                            guid = id.ToString();
                        // The adapter reuses the shared Command, so Fill runs whatever CommandText
                        // is set at that moment.
                        OleDbDataAdapter da = new OleDbDataAdapter();
                        da.SelectCommand = Command;
                        DataTable tab = new DataTable();
                        // Picks rows whose key list contains the token wrapped in pipes: "%|G|%"
                        // matches "|A|G|B|" but not "|AG|". Single quotes are doubled because the
                        // token is placed directly into the SQL text.
                        Command.CommandText = "SELECT " + cols + " FROM " + MapTable("O1989_10") + 
                            " WHERE " + MapColumn("P1989_10_319") + " LIKE '%|" + guid.Replace("'", "''") + "|%'";
                        da.Fill(tab);
                        // The row-key parameter is added after all SET parameters, so it binds to
                        // the last '?', the one in the WHERE clause of the UPDATE built below.
                        Command.Parameters.Add("@P1989_10_177", MapType("P1989_10_177"));
                        foreach (DataRow dr in tab.Rows)
                        {
                            int index = 0;
                            string newVal = null;
                            string[] ids = null;
                            // Lists are stored as "|a|b|c|", and Split turns that into ["", "a",
                            // "b", "c", ""]. The loops therefore run from 1 to Length - 2 to visit
                            // only the real entries.
                            ids = dr[1].ToString().Split('|');
                            for (int i = 1; i < ids.Length - 1; i++)
                            {
                                // index records where the token sits, so the value at the same
                                // position can be replaced in each parallel list. If the token
                                // occurs more than once, every occurrence in the key list is
                                // replaced, but index ends at the last one. Keys "|A|G|B|" with
                                // token G give index 2, and a new P1989_15_377 of H gives
                                // "|A|H|B|".
                                if (ids[i] == guid)
                                    index = i;
                                if (newVal == null)
                                    newVal = "|";
                                if (index == i && changes.ContainsKey("P1989_15_377"))
                                    newVal += changes["P1989_15_377"] + "|";
                                else
                                    newVal += ids[i] + "|";
                            }
                            // Without a P1989_15_377 change, the rebuilt key list is not used; the
                            // loop still had to run to find index.
                            if (changes.ContainsKey("P1989_15_377"))
                                Command.Parameters["@P1989_10_319"].Value = newVal;
                            if (changes.ContainsKey("P1989_15_239" + Lang))
                            {
                                newVal = null;
                                // Any square brackets around the mapped name are trimmed off,
                                // because the DataRow is indexed by the bare column name.
                                ids = dr[MapColumn("P1989_10_211", Lang)
                                    .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    // Replaces the entry at index with the new name: names
                                    // "|x|y|z|" with index 2 and new name N give "|x|N|z|". If
                                    // index is still 0, the token was not found, and the list is
                                    // rebuilt unchanged.
                                    if (index == i)
                                        newVal += changes["P1989_15_239" + Lang] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                Command.Parameters["@P1989_10_211"].Value = newVal;
                            }
                            if (changes.ContainsKey("P1989_15_375"))
                            {
                                newVal = null;
                                ids = dr[MapColumn("P1989_10_317")
                                    .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    if (index == i)
                                        newVal += changes["P1989_15_375"] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                // As with the name list, the entry at the token's position is
                                // replaced and all other entries are copied through.
                                Command.Parameters["@P1989_10_317"].Value = newVal;
                            }
                            if (changes.ContainsKey("P1989_15_376"))
                            {
                                newVal = null;
                                ids = dr[MapColumn("P1989_10_318")
                                .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    if (index == i)
                                        newVal += changes["P1989_15_376"] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                Command.Parameters["@P1989_10_318"].Value = newVal;
                            }
                            if (changes.ContainsKey("P1989_15_378"))
                            {
                                newVal = null;
                                ids = dr[MapColumn("P1989_10_320")
                                    .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    if (index == i)
                                        newVal += changes["P1989_15_378"] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                Command.Parameters["@P1989_10_320"].Value = newVal;
                            }
                            // The last parameter is the row key added before the loop. It is set
                            // again for each row, together with the SET values above, so one
                            // parameter collection serves every UPDATE.
                            Command.Parameters[Command.Parameters.Count - 1].Value = dr[0];
                            // Updates only the columns named in val, one related row at a time,
                            // selected by that row's key.
                            Command.CommandText = "UPDATE " + MapTable("O1989_10") + " SET " + val +
                                " WHERE " + MapColumn("P1989_10_177") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                    #endregion
                }
                else if (q == 1)
                {
                    // Pass 1 repeats pass 0 on O1989_5, with row key P1989_5_35 and key-list
                    // column P1989_5_336 at positions 0 and 1 of cols.
                    string cols = MapColumn("P1989_5_35") + "," + MapColumn("P1989_5_336");
                    if (changes.ContainsKey("P1989_15_239" + Lang))
                    {
                        Command.Parameters.Add("@P1989_5_68", MapType("P1989_5_68")).Value = changes["P1989_15_239" + Lang];
                        cols += "," + MapColumn("P1989_5_68", Lang);
                        val = MapColumn("P1989_5_68", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1989_15_375"))
                    {
                        Command.Parameters.Add("@P1989_5_334", MapType("P1989_5_334")).Value = changes["P1989_15_375"];
                        cols += "," + MapColumn("P1989_5_334");
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_5_334") + "=?";
                    }
                    if (changes.ContainsKey("P1989_15_376"))
                    {
                        Command.Parameters.Add("@P1989_5_335", MapType("P1989_5_335")).Value = changes["P1989_15_376"];
                        cols += "," + MapColumn("P1989_5_335");
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_5_335") + "=?";
                    }
                    if (changes.ContainsKey("P1989_15_377"))
                    {
                        Command.Parameters.Add("@P1989_5_336", MapType("P1989_5_336")).Value = changes["P1989_15_377"];
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_5_336") + "=?";
                    }
                    if (changes.ContainsKey("P1989_15_378"))
                    {
                        Command.Parameters.Add("@P1989_5_337", MapType("P1989_5_337")).Value = changes["P1989_15_378"];
                        cols += "," + MapColumn("P1989_5_337");
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_5_337") + "=?";
                    }
                    #region Modify the table related to this ID
                    // As in pass 0, this block runs only when at least one handled key added a
                    // parameter in this pass.
                    if (Command.Parameters.Count > 0)
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_15_377") + " FROM " + MapTable("O1989_15") +
                            " WHERE " + MapColumn("P1989_15_238") + "=" + id;
                        // The token is looked up again in each pass. It is the same P1989_15_377
                        // value, or the id text when that value is empty.
                        string guid = Convert.ToString(Command.ExecuteScalar());
                        if (guid == "")
                            guid = id.ToString();
                        OleDbDataAdapter da = new OleDbDataAdapter();
                        da.SelectCommand = Command;
                        DataTable tab = new DataTable();
                        Command.CommandText = "SELECT " + cols + " FROM " + MapTable("O1989_5") +
                            " WHERE " + MapColumn("P1989_5_336") + " LIKE '%|" + guid.Replace("'", "''") + "|%'";
                        da.Fill(tab);
                        // This key parameter comes last so that it binds to the WHERE placeholder
                        // of the UPDATE on O1989_5.
                        Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35"));
                        foreach (DataRow dr in tab.Rows)
                        {
                            int index = 0;
                            string newVal = null;
                            string[] ids = null;
                            // The position of the token in P1989_5_336 decides which entry of each
                            // parallel O1989_5 list is replaced.
                            ids = dr[1].ToString().Split('|');
                            for (int i = 1; i < ids.Length - 1; i++)
                            {
                                if (ids[i] == guid)
                                    index = i;
                                if (newVal == null)
                                    newVal = "|";
                                if (index == i && changes.ContainsKey("P1989_15_377"))
                                    newVal += changes["P1989_15_377"] + "|";
                                else
                                    newVal += ids[i] + "|";
                            }
                            if (changes.ContainsKey("P1989_15_377"))
                                Command.Parameters["@P1989_5_336"].Value = newVal;
                            if (changes.ContainsKey("P1989_15_239" + Lang))
                            {
                                newVal = null;
                                ids = dr[MapColumn("P1989_5_68", Lang)
                                    .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    if (index == i)
                                        newVal += changes["P1989_15_239" + Lang] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                Command.Parameters["@P1989_5_68"].Value = newVal;
                            }
                            if (changes.ContainsKey("P1989_15_375"))
                            {
                                newVal = null;
                                ids = dr[MapColumn("P1989_5_334")
                                    .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    if (index == i)
                                        newVal += changes["P1989_15_375"] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                Command.Parameters["@P1989_5_334"].Value = newVal;
                            }
                            if (changes.ContainsKey("P1989_15_376"))
                            {
                                newVal = null;
                                ids = dr[MapColumn("P1989_5_335")
                                .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    if (index == i)
                                        newVal += changes["P1989_15_376"] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                Command.Parameters["@P1989_5_335"].Value = newVal;
                            }
                            if (changes.ContainsKey("P1989_15_378"))
                            {
                                newVal = null;
                                ids = dr[MapColumn("P1989_5_337")
                                    .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    if (index == i)
                                        newVal += changes["P1989_15_378"] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                Command.Parameters["@P1989_5_337"].Value = newVal;
                            }
                            // The row key from dr[0] fills the final WHERE parameter for this
                            // O1989_5 row.
                            Command.Parameters[Command.Parameters.Count - 1].Value = dr[0];
                            Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " + val +
                                " WHERE " + MapColumn("P1989_5_35") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                    #endregion
                }
                else
                {
                    // Pass 2 repeats the same steps on O1989_6, with row key P1989_6_96 and
                    // key-list column P1989_6_359.
                    string cols = MapColumn("P1989_6_96") + "," + MapColumn("P1989_6_359");
                    if (changes.ContainsKey("P1989_15_239" + Lang))
                    {
                        Command.Parameters.Add("@P1989_6_133", MapType("P1989_6_133")).Value = changes["P1989_15_239" + Lang];
                        cols += "," + MapColumn("P1989_6_133", Lang);
                        val = MapColumn("P1989_6_133", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1989_15_375"))
                    {
                        Command.Parameters.Add("@P1989_6_357", MapType("P1989_6_357")).Value = changes["P1989_15_375"];
                        cols += "," + MapColumn("P1989_6_357");
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_6_357") + "=?";
                    }
                    if (changes.ContainsKey("P1989_15_376"))
                    {
                        Command.Parameters.Add("@P1989_6_358", MapType("P1989_6_358")).Value = changes["P1989_15_376"];
                        cols += "," + MapColumn("P1989_6_358");
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_6_358") + "=?";
                    }
                    if (changes.ContainsKey("P1989_15_377"))
                    {
                        Command.Parameters.Add("@P1989_6_359", MapType("P1989_6_359")).Value = changes["P1989_15_377"];
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_6_359") + "=?";
                    }
                    if (changes.ContainsKey("P1989_15_378"))
                    {
                        Command.Parameters.Add("@P1989_6_360", MapType("P1989_6_360")).Value = changes["P1989_15_378"];
                        cols += "," + MapColumn("P1989_6_360");
                        if (val != null)
                            val += ",";
                        val += MapColumn("P1989_6_360") + "=?";
                    }
                    #region Modify the table related to this ID
                    if (Command.Parameters.Count > 0)
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_15_377") + " FROM " + MapTable("O1989_15") +
                            " WHERE " + MapColumn("P1989_15_238") + "=" + id;
                        // The fallback to the id text keeps the token in line with what Get
                        // returns when P1989_15_377 is null.
                        string guid = Convert.ToString(Command.ExecuteScalar());
                        if (guid == "")
                            guid = id.ToString();
                        OleDbDataAdapter da = new OleDbDataAdapter();
                        da.SelectCommand = Command;
                        DataTable tab = new DataTable();
                        Command.CommandText = "SELECT " + cols + " FROM " + MapTable("O1989_6") +
                            " WHERE " + MapColumn("P1989_6_359") + " LIKE '%|" + guid.Replace("'", "''") + "|%'";
                        da.Fill(tab);
                        // Added after the SET parameters so that it binds to the WHERE placeholder
                        // of the UPDATE on O1989_6.
                        Command.Parameters.Add("@P1989_6_96", MapType("P1989_6_96"));
                        foreach (DataRow dr in tab.Rows)
                        {
                            int index = 0;
                            string newVal = null;
                            string[] ids = null;
                            // Finds the token's position in P1989_6_359, which the parallel
                            // O1989_6 lists use in the loops below.
                            ids = dr[1].ToString().Split('|');
                            for (int i = 1; i < ids.Length - 1; i++)
                            {
                                if (ids[i] == guid)
                                    index = i;
                                if (newVal == null)
                                    newVal = "|";
                                if (index == i && changes.ContainsKey("P1989_15_377"))
                                    newVal += changes["P1989_15_377"] + "|";
                                else
                                    newVal += ids[i] + "|";
                            }
                            if (changes.ContainsKey("P1989_15_377"))
                                Command.Parameters["@P1989_6_359"].Value = newVal;
                            if (changes.ContainsKey("P1989_15_239" + Lang))
                            {
                                newVal = null;
                                ids = dr[MapColumn("P1989_6_133", Lang)
                                    .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    if (index == i)
                                        newVal += changes["P1989_15_239" + Lang] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                Command.Parameters["@P1989_6_133"].Value = newVal;
                            }
                            if (changes.ContainsKey("P1989_15_375"))
                            {
                                newVal = null;
                                ids = dr[MapColumn("P1989_6_357")
                                    .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    if (index == i)
                                        newVal += changes["P1989_15_375"] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                Command.Parameters["@P1989_6_357"].Value = newVal;
                            }
                            if (changes.ContainsKey("P1989_15_376"))
                            {
                                newVal = null;
                                ids = dr[MapColumn("P1989_6_358")
                                .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    if (index == i)
                                        newVal += changes["P1989_15_376"] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                Command.Parameters["@P1989_6_358"].Value = newVal;
                            }
                            if (changes.ContainsKey("P1989_15_378"))
                            {
                                newVal = null;
                                ids = dr[MapColumn("P1989_6_360")
                                    .TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int i = 1; i < ids.Length - 1; i++)
                                {
                                    if (newVal == null)
                                        newVal = "|";
                                    if (index == i)
                                        newVal += changes["P1989_15_378"] + "|";
                                    else
                                        newVal += ids[i] + "|";
                                }
                                Command.Parameters["@P1989_6_360"].Value = newVal;
                            }
                            // The row key from dr[0] fills the final WHERE parameter for this
                            // O1989_6 row.
                            Command.Parameters[Command.Parameters.Count - 1].Value = dr[0];
                            Command.CommandText = "UPDATE " + MapTable("O1989_6") + " SET " + val +
                                " WHERE " + MapColumn("P1989_6_96") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                    #endregion
                }
            }
            // After the three passes the tag row itself is updated. Its P1989_15_241 language list
            // is read first, because it may need the current language appended.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_15_238", MapType("P1989_15_238")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1989_15_241") + " FROM " + MapTable("O1989_15") +
                " WHERE " + MapColumn("P1989_15_238") + "=?";
            // Convert.ToString turns a null or missing value into "", so the Contains test below
            // never sees null.
            string langs = Convert.ToString(Command.ExecuteScalar());
            // If the language is missing, it is appended to the list, e.g. "|en|" with Lang fr
            // becomes "|en|fr|". The entry goes into the caller's changes so that
            // PrepareParameters writes it. changes must not already hold P1989_15_241 in that
            // case, since Dictionary.Add throws on a duplicate key.
            if (!langs.Contains("|" + Lang + "|"))
                changes.Add("P1989_15_241", langs + Lang + "|");
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1989_15") + " SET ");
            // The parameters are cleared so that the SET parameters from PrepareParameters start
            // at the first position. The id parameter is added after them for the WHERE '?'.
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            Command.Parameters.Add("@P1989_15_238", MapType("P1989_15_238")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P1989_15_238") + "=?";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Removes tag id from the pipe-delimited lists in O1989_10, O1989_5 and O1989_6, then
        /// deletes its own row from O1989_15. In each related row, all five parallel lists are
        /// rebuilt without the positions where the key list holds the tag token.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_15_238", MapType("P1989_15_238")).Value = id;
            // Uses the same token as Modify: the row's P1989_15_377 value. A null value reads as
            // "", and the id text is used instead.
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1989_15_377") + " FROM " + MapTable("O1989_15") + 
                " WHERE " + MapColumn("P1989_15_238") + "=" + id;
            string guid = Command.ExecuteScalar().ToString();
            if (guid == "")
                guid = id.ToString();
            // One adapter serves all three passes. Each Fill runs the SELECT text that was set on
            // the shared Command just before it.
            OleDbDataAdapter da = new OleDbDataAdapter();
            da.SelectCommand = Command;
            for (int q = 0; q < 3; q++)
            {
                if (q == 0)
                {
                    DataTable tab = new DataTable();
                    // The column order fixes the dr indexes below: 0 is the row key, 1 the name
                    // list chosen with Lang, 2 and 3 two further lists, 4 the key list, 5 the last
                    // list.
                    Command.CommandText = "SELECT " + MapColumn("P1989_10_177") + "," +
                        MapColumn("P1989_10_211", Lang) + "," +
                        MapColumn("P1989_10_317") + "," +
                        MapColumn("P1989_10_318") + "," +
                        MapColumn("P1989_10_319") + "," +
                        MapColumn("P1989_10_320") + " FROM " + MapTable("O1989_10") +
                        " WHERE " + MapColumn("P1989_10_319") + " LIKE '%|" + guid.Replace("'", "''") + "|%'";
                    da.Fill(tab);
                    // The parameters are cleared only after Fill. The six are then added in the
                    // order of the '?' placeholders in the UPDATE: five SET values first, then the
                    // row key.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_10_211", MapType("P1989_10_211"));
                    Command.Parameters.Add("@P1989_10_317", MapType("P1989_10_317"));
                    Command.Parameters.Add("@P1989_10_318", MapType("P1989_10_318"));
                    Command.Parameters.Add("@P1989_10_319", MapType("P1989_10_319"));
                    Command.Parameters.Add("@P1989_10_320", MapType("P1989_10_320"));
                    Command.Parameters.Add("@P1989_10_177", MapType("P1989_10_177"));
                    foreach (DataRow dr in tab.Rows)
                    {
                        string newVal1 = null;
                        string newVal2 = null;
                        string newVal3 = null;
                        string newVal4 = null;
                        string newVal5 = null;
                        // The name list for the current language may have fewer entries than the
                        // key list, so it is padded to the key list's length to keep ids1[i] in
                        // range. Padded slots are null and add as empty text: names "|a|" against
                        // keys "|A|G|B|" with token G rebuild as "|a||".
                        string[] ids1 = dr[1].ToString().Split('|');
                        if (ids1.Length < dr[4].ToString().Split('|').Length)
                            Array.Resize(ref ids1, dr[4].ToString().Split('|').Length);
                        string[] ids2 = dr[2].ToString().Split('|');
                        string[] ids3 = dr[3].ToString().Split('|');
                        string[] ids4 = dr[4].ToString().Split('|');
                        string[] ids5 = dr[5].ToString().Split('|');
                        // The key list drives the loop. Each position whose entry equals the token
                        // is skipped in all five lists at once, which keeps them aligned. Keys
                        // "|A|G|B|" and values "|1|2|3|" with token G become "|A|B|" and "|1|3|".
                        for (int i = 1; i < ids4.Length - 1; i++)
                        {
                            if (ids4[i] == guid)
                                continue;
                            // newVal4 stays null until the first kept entry. All five builders
                            // start together at that point, so they always hold the same number of
                            // entries.
                            if (newVal4 == null)
                            {
                                newVal1 = "|";
                                newVal2 = "|";
                                newVal3 = "|";
                                newVal4 = "|";
                                newVal5 = "|";
                            }
                            newVal1 += ids1[i] + "|";
                            newVal2 += ids2[i] + "|";
                            newVal3 += ids3[i] + "|";
                            newVal4 += ids4[i] + "|";
                            newVal5 += ids5[i] + "|";
                        }
                        // If every entry was removed, the builders are still null and the columns
                        // are set to DBNull rather than to an empty "|".
                        Command.Parameters[0].Value = newVal1 == null ? DBNull.Value : (object)newVal1;
                        Command.Parameters[1].Value = newVal2 == null ? DBNull.Value : (object)newVal2;
                        Command.Parameters[2].Value = newVal3 == null ? DBNull.Value : (object)newVal3;
                        Command.Parameters[3].Value = newVal4 == null ? DBNull.Value : (object)newVal4;
                        Command.Parameters[4].Value = newVal5 == null ? DBNull.Value : (object)newVal5;
                        // The row key binds to the WHERE placeholder, which is the last '?' in the
                        // UPDATE text.
                        Command.Parameters[5].Value = dr[0];
                        Command.CommandText = "UPDATE " + MapTable("O1989_10") + " SET " +
                            MapColumn("P1989_10_211", Lang) + "=?," +
                            MapColumn("P1989_10_317") + "=?," +
                            MapColumn("P1989_10_318") + "=?," +
                            MapColumn("P1989_10_319") + "=?," +
                            MapColumn("P1989_10_320") + "=? WHERE " +
                            MapColumn("P1989_10_177") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                else if (q == 1)
                {
                    // Pass 1 does the same removal on O1989_5, with row key P1989_5_35 and key
                    // list P1989_5_336 at index 4.
                    DataTable tab = new DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1989_5_35") + "," +
                        MapColumn("P1989_5_68", Lang) + "," +
                        MapColumn("P1989_5_334") + "," +
                        MapColumn("P1989_5_335") + "," +
                        MapColumn("P1989_5_336") + "," +
                        MapColumn("P1989_5_337") + " FROM " + MapTable("O1989_5") +
                        " WHERE " + MapColumn("P1989_5_336") + " LIKE '%|" + guid.Replace("'", "''") + "|%'";
                    da.Fill(tab);
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_5_68", MapType("P1989_5_68"));
                    Command.Parameters.Add("@P1989_5_334", MapType("P1989_5_334"));
                    Command.Parameters.Add("@P1989_5_335", MapType("P1989_5_335"));
                    Command.Parameters.Add("@P1989_5_336", MapType("P1989_5_336"));
                    Command.Parameters.Add("@P1989_5_337", MapType("P1989_5_337"));
                    Command.Parameters.Add("@P1989_5_35", MapType("P1989_5_35"));
                    foreach (DataRow dr in tab.Rows)
                    {
                        string newVal1 = null;
                        string newVal2 = null;
                        string newVal3 = null;
                        string newVal4 = null;
                        string newVal5 = null;
                        // The name list for the current language is padded in the same way as in
                        // pass 0.
                        string[] ids1 = dr[1].ToString().Split('|');
                        if (ids1.Length < dr[4].ToString().Split('|').Length)
                            Array.Resize(ref ids1, dr[4].ToString().Split('|').Length);
                        string[] ids2 = dr[2].ToString().Split('|');
                        string[] ids3 = dr[3].ToString().Split('|');
                        string[] ids4 = dr[4].ToString().Split('|');
                        string[] ids5 = dr[5].ToString().Split('|');
                        for (int i = 1; i < ids4.Length - 1; i++)
                        {
                            if (ids4[i] == guid)
                                continue;
                            if (newVal4 == null)
                            {
                                newVal1 = "|";
                                newVal2 = "|";
                                newVal3 = "|";
                                newVal4 = "|";
                                newVal5 = "|";
                            }
                            newVal1 += ids1[i] + "|";
                            newVal2 += ids2[i] + "|";
                            newVal3 += ids3[i] + "|";
                            newVal4 += ids4[i] + "|";
                            newVal5 += ids5[i] + "|";
                        }
                        Command.Parameters[0].Value = newVal1 == null ? DBNull.Value : (object)newVal1;
                        Command.Parameters[1].Value = newVal2 == null ? DBNull.Value : (object)newVal2;
                        Command.Parameters[2].Value = newVal3 == null ? DBNull.Value : (object)newVal3;
                        Command.Parameters[3].Value = newVal4 == null ? DBNull.Value : (object)newVal4;
                        Command.Parameters[4].Value = newVal5 == null ? DBNull.Value : (object)newVal5;
                        // The row key from dr[0] fills the WHERE parameter for this O1989_5 row.
                        Command.Parameters[5].Value = dr[0];
                        Command.CommandText = "UPDATE " + MapTable("O1989_5") + " SET " +
                            MapColumn("P1989_5_68", Lang) + "=?," +
                            MapColumn("P1989_5_334") + "=?," +
                            MapColumn("P1989_5_335") + "=?," +
                            MapColumn("P1989_5_336") + "=?," +
                            MapColumn("P1989_5_337") + "=? WHERE " +
                            MapColumn("P1989_5_35") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Pass 2 does the same removal on O1989_6, with row key P1989_6_96 and key
                    // list P1989_6_359 at index 4.
                    DataTable tab = new DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1989_6_96") + "," +
                        MapColumn("P1989_6_133", Lang) + "," +
                        MapColumn("P1989_6_357") + "," +
                        MapColumn("P1989_6_358") + "," +
                        MapColumn("P1989_6_359") + "," +
                        MapColumn("P1989_6_360") + " FROM " + MapTable("O1989_6") +
                        " WHERE " + MapColumn("P1989_6_359") + " LIKE '%|" + guid.Replace("'", "''") + "|%'";
                    da.Fill(tab);
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1989_6_133", MapType("P1989_6_133"));
                    Command.Parameters.Add("@P1989_6_357", MapType("P1989_6_357"));
                    Command.Parameters.Add("@P1989_6_358", MapType("P1989_6_358"));
                    Command.Parameters.Add("@P1989_6_359", MapType("P1989_6_359"));
                    Command.Parameters.Add("@P1989_6_360", MapType("P1989_6_360"));
                    Command.Parameters.Add("@P1989_6_96", MapType("P1989_6_96"));
                    foreach (DataRow dr in tab.Rows)
                    {
                        string newVal1 = null;
                        string newVal2 = null;
                        string newVal3 = null;
                        string newVal4 = null;
                        string newVal5 = null;
                        // The name list for the current language is padded so that it covers every
                        // position of the key list.
                        string[] ids1 = dr[1].ToString().Split('|');
                        if (ids1.Length < dr[4].ToString().Split('|').Length)
                            Array.Resize(ref ids1, dr[4].ToString().Split('|').Length);
                        string[] ids2 = dr[2].ToString().Split('|');
                        string[] ids3 = dr[3].ToString().Split('|');
                        string[] ids4 = dr[4].ToString().Split('|');
                        string[] ids5 = dr[5].ToString().Split('|');
                        for (int i = 1; i < ids4.Length - 1; i++)
                        {
                            if (ids4[i] == guid)
                                continue;
                            if (newVal4 == null)
                            {
                                newVal1 = "|";
                                newVal2 = "|";
                                newVal3 = "|";
                                newVal4 = "|";
                                newVal5 = "|";
                            }
                            newVal1 += ids1[i] + "|";
                            newVal2 += ids2[i] + "|";
                            newVal3 += ids3[i] + "|";
                            newVal4 += ids4[i] + "|";
                            newVal5 += ids5[i] + "|";
                        }
                        Command.Parameters[0].Value = newVal1 == null ? DBNull.Value : (object)newVal1;
                        Command.Parameters[1].Value = newVal2 == null ? DBNull.Value : (object)newVal2;
                        Command.Parameters[2].Value = newVal3 == null ? DBNull.Value : (object)newVal3;
                        Command.Parameters[3].Value = newVal4 == null ? DBNull.Value : (object)newVal4;
                        Command.Parameters[4].Value = newVal5 == null ? DBNull.Value : (object)newVal5;
                        // The row key from dr[0] fills the WHERE parameter for this O1989_6 row.
                        Command.Parameters[5].Value = dr[0];
                        Command.CommandText = "UPDATE " + MapTable("O1989_6") + " SET " +
                            MapColumn("P1989_6_133", Lang) + "=?," +
                            MapColumn("P1989_6_357") + "=?," +
                            MapColumn("P1989_6_358") + "=?," +
                            MapColumn("P1989_6_359") + "=?," +
                            MapColumn("P1989_6_360") + "=? WHERE " +
                            MapColumn("P1989_6_96") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
            }
            // The tag row is deleted only after the three related tables have been rewritten. The
            // parameters are reset because the collection still holds the six values from the last
            // pass.
            Command.CommandText = "DELETE FROM " + MapTable("O1989_15") + " WHERE " + MapColumn("P1989_15_238") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_15_238", MapType("P1989_15_238")).Value = id;
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns one page of tags visible in the current language, as a DataTable whose columns
        /// carry the logical names and the types given by MapCSType.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dtbl = new DataTable();
            dtbl.Columns.Add("P1989_15_237", MapCSType("P1989_15_237"));
            dtbl.Columns.Add("P1989_15_238", MapCSType("P1989_15_238"));
            dtbl.Columns.Add("P1989_15_239", MapCSType("P1989_15_239"));
            dtbl.Columns.Add("P1989_15_240", MapCSType("P1989_15_240"));
            dtbl.Columns.Add("P1989_15_375", MapCSType("P1989_15_375"));
            dtbl.Columns.Add("P1989_15_376", MapCSType("P1989_15_376"));
            dtbl.Columns.Add("P1989_15_377", MapCSType("P1989_15_377"));
            dtbl.Columns.Add("P1989_15_378", MapCSType("P1989_15_378"));
            #region Parse condition
            // Rows are always limited to those whose P1989_15_241 list contains "|Lang|". A
            // caller's condition is wrapped in parentheses and joined to that filter with AND, and
            // the whole WHERE text is then passed to ParseCondition with an empty second argument.
            Command.Parameters.Clear();
            StringBuilder cond = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                cond.Append(" WHERE P1989_15_241 LIKE '%|" + Lang + "|%' AND ");
                cond.Append("(" + condition + ")");
                ParseCondition(cond, "");
            }
            else
                cond.Append(" WHERE " + MapColumn("P1989_15_241") + " LIKE '%|" + Lang + "|%'");
            #endregion
            #region Parse sort
            // Without a sort, rows come in descending P1989_15_238 order, with the highest values
            // first.
            if (!String.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1989_15_238") + " DESC";
            #endregion
            StringBuilder strCmd = new StringBuilder("SELECT");
            // The query fetches only the first page * pageSize rows, and the loop below skips the
            // earlier pages. For page 3 and pageSize 10 this gives TOP 30 and s = 20, so rows 21
            // to 30 are returned. With pageSize -1 no TOP is sent.
            if (page > 0 && pageSize > 0)
                strCmd.Append(" TOP " + (page * pageSize));
            strCmd.Append(" " + MapColumn("P1989_15_237"));
            strCmd.Append("," + MapColumn("P1989_15_238"));
            strCmd.Append("," + MapColumn("P1989_15_239", Lang));
            strCmd.Append("," + MapColumn("P1989_15_240"));
            strCmd.Append("," + MapColumn("P1989_15_375"));
            strCmd.Append("," + MapColumn("P1989_15_376"));
            strCmd.Append("," + MapColumn("P1989_15_377"));
            strCmd.Append("," + MapColumn("P1989_15_378"));
            strCmd.Append(" FROM " + MapTable("O1989_15") + cond + sort);
            Command.CommandText = strCmd.ToString();
            // i counts skipped rows, j counts rows added, and s is the number of rows that come
            // before the requested page.
            int i = 0, j = 0, s = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both the skipping and the page limit, so every row is
                // returned. With page 0 and pageSize 10, no TOP is sent and s is -10, so nothing
                // is skipped and the first 10 rows come back.
                if (pageSize != -1)
                {
                    if (i < s)
                    {
                        i++;
                        continue;
                    }
                    // Stopping at pageSize leaves the remaining rows unread; the reader is closed
                    // after the loop either way.
                    if (j == pageSize)
                        break;
                }
                DataRow dr = dtbl.NewRow();
                int index = 0;
                dr["P1989_15_237"] = DataReader[index++];
                dr["P1989_15_238"] = DataReader[index++];
                dr["P1989_15_239"] = DataReader[index++];
                dr["P1989_15_240"] = DataReader[index++];
                dr["P1989_15_375"] = DataReader[index++];
                dr["P1989_15_376"] = DataReader[index++];
                // As in Get, a null P1989_15_377 is replaced by the P1989_15_238 value read at
                // index 1.
                dr["P1989_15_377"] = DataReader[index] == DBNull.Value ? DataReader[1] : DataReader[index];
                index++;
                dr["P1989_15_378"] = DataReader[index++];
                dtbl.Rows.Add(dr);
                j++;
            }
            DataReader.Close();
            return dtbl;
        }
        /// <summary>
        /// Counts rows under the same language filter and condition handling as List, so it gives
        /// the total that List pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            #region Parse condition
            Command.Parameters.Clear();
            StringBuilder cond = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                cond.Append(" WHERE P1989_15_241 LIKE '%|" + Lang + "|%' AND ");
                cond.Append("(" + condition + ")");
                ParseCondition(cond, "");
            }
            else
                cond.Append(" WHERE " + MapColumn("P1989_15_241") + " LIKE '%|" + Lang + "|%'");
            #endregion
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1989_15") + cond;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        /// <summary>
        /// The database does the increment in a single UPDATE, so no value is read into the code
        /// first. An unknown id updates no row and raises no error.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_15_238", MapType("P1989_15_238")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1989_15") + " SET " + MapColumn("P1989_15_240") + "=" +
                MapColumn("P1989_15_240") + "+1 WHERE " + MapColumn("P1989_15_238") + "=?";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Convert.ToInt32 turns the null that ExecuteScalar returns for an unknown id into 0.
        /// </summary>
        public int GetHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1989_15_238", MapType("P1989_15_238")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1989_15_240") + " FROM " + MapTable("O1989_15") +
                " WHERE " + MapColumn("P1989_15_238") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        #endregion
    }
}
