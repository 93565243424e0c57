/*
 * Reads and writes rows of the O1999_15 table through the Command and DataReader inherited from
 * OleDbBase. SQL text is built from keys passed through MapTable, MapColumn and MapType. Each row
 * keeps a pipe-delimited list of Lang values in P1999_15_235: Add seeds that list, Modify extends
 * it, and List and GetRecordCount filter on it. Modify and Delete first update three other tables,
 * O1999_10, O1999_5 and O1999_6, whose rows hold parallel pipe-delimited lists keyed by a row's
 * P1999_15_416 value, or by its P1999_15_232 value when P1999_15_416 is empty. Each method clears
 * Command.Parameters before its queries, and OleDb binds parameters by position, so the order of
 * the Add calls must follow the order of the ? markers.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Text;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.OleDb
{
    /// <summary>
    /// All queries share the inherited Command and DataReader, so one instance serves one call at a
    /// time. Each method overwrites the command text and parameters, and Get and List keep the
    /// shared reader open until they close it.
    /// </summary>
    public class Tag : OleDbBase, ITag
    {
        #region ITag Members
        
        /// <summary>
        /// Returns P1999_15_232 for the row whose P1999_15_231 equals guid. ExecuteScalar gives
        /// null when no row matches, which becomes 0; otherwise the scalar is unboxed to int, so
        /// the column has to come back as Int32.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1999_15_231", MapType("P1999_15_231")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_15_232") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_231") + "=?";
            object id = Command.ExecuteScalar();
            if (id == null) return 0;
            return (int)id;
        }

        /// <summary>
        /// The reverse of GetInnerIDFromGuid: returns P1999_15_231 for the row whose P1999_15_232
        /// equals id, or Guid.Empty when no row matches. The scalar is unboxed directly to Guid.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_15_231") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null) return Guid.Empty;
            return (Guid)guid;
        }
        
        /// <summary>
        /// Returns one O1999_15 row as a dictionary keyed by the unmapped column keys, or null when
        /// nothing matches. A string id is first matched against P1999_15_416. On a miss, a
        /// GUID-shaped string is converted and matched on P1999_15_231, an all-digit string is
        /// matched on P1999_15_232, and any other string gives null. Ids that are not strings skip
        /// the first step: a Guid is matched on P1999_15_231 and anything else on P1999_15_232.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            // This column order fixes the reader indexes used below: index 0 is P1999_15_231,
            // index 1 is P1999_15_232, and so on up to index 7 for P1999_15_417. Only P1999_15_233
            // is mapped with Lang.
            StringBuilder cmdTxt = new StringBuilder("SELECT TOP 1");
            cmdTxt.Append(" " + MapColumn("P1999_15_231"));
            cmdTxt.Append("," + MapColumn("P1999_15_232"));
            cmdTxt.Append("," + MapColumn("P1999_15_233", Lang));
            cmdTxt.Append("," + MapColumn("P1999_15_234"));
            cmdTxt.Append("," + MapColumn("P1999_15_414"));
            cmdTxt.Append("," + MapColumn("P1999_15_415"));
            cmdTxt.Append("," + MapColumn("P1999_15_416"));
            cmdTxt.Append("," + MapColumn("P1999_15_417"));
            cmdTxt.Append(" FROM " + MapTable("O1999_15"));

            // found is true only when the P1999_15_416 lookup returned a row. That reader is then
            // still open, so the second query is skipped and the rows are read from it directly.
            bool found = false;
            if (id is string)
            {
                Command.CommandText = cmdTxt + " WHERE " + MapColumn("P1999_15_416") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_15_416", MapType("P1999_15_416")).Value = id;
                base.DataReader = Command.ExecuteReader();
                if (base.DataReader.HasRows) found = true;
                else
                {
                    // The shared command cannot run another query while its reader is open, so the
                    // reader is closed before the fallback lookup.
                    base.DataReader.Close();
                    // The pattern accepts 32 hex digits in 8-4-4-4-12 groups, with optional
                    // hyphens and optional braces, for example
                    // "{00112233-4455-6677-8899-aabbccddeeff}" or the same digits with no hyphens.
                    // Such a string becomes a Guid and is matched on P1999_15_231. An all-digit
                    // string such as "42" stays a string and falls through to the P1999_15_232
                    // match. Any other string returns null.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    { id = new Guid(id.ToString()); }
                    else if (Regex.IsMatch(id.ToString(), @"^\d+$"))
                    { }
                    else return null;
                }
            }
            // Reached for every id that is not a string, and for strings that missed on
            // P1999_15_416 but look like a Guid or a number.
            if (!found)
            {
                if (id is Guid)
                {
                    cmdTxt.Append(" WHERE " + MapColumn("P1999_15_231") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_15_231", MapType("P1999_15_231")).Value = id;
                }
                else
                {
                    // Every id that is not a Guid is bound against P1999_15_232, including an int
                    // and an all-digit string.
                    cmdTxt.Append(" WHERE " + MapColumn("P1999_15_232") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
                }
                Command.CommandText = cmdTxt.ToString();
                DataReader = Command.ExecuteReader();
                // The reader is closed before returning null so the next call can use the command.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // The query uses TOP 1, so a single Read is enough and no loop is needed.
            DataReader.Read();
            int i = 0;
            item["P1999_15_231"] = DataReader[i++];
            item["P1999_15_232"] = DataReader[i++];
            item["P1999_15_233"] = DataReader[i++];
            item["P1999_15_234"] = DataReader[i++];
            item["P1999_15_414"] = DataReader[i++];
            item["P1999_15_415"] = DataReader[i++];
            // A null P1999_15_416 is replaced by column 1, the P1999_15_232 value. For example, a
            // row with P1999_15_232 = 42 and a null P1999_15_416 gives item["P1999_15_416"] = 42.
            // The increment is a separate statement because i is read twice in the conditional.
            item["P1999_15_416"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
            item["P1999_15_417"] = DataReader[i++];
            // Closing here frees the shared reader for the next call on Command.
            DataReader.Close();
            return item;
        }
        
        /// <summary>
        /// Inserts item as a new O1999_15 row, with the current Lang as the only entry of
        /// P1999_15_235; for example, Lang "en" stores "|en|". The key is added to the caller's
        /// dictionary, so the caller sees it afterwards, and Dictionary.Add throws if item already
        /// holds P1999_15_235. PrepareParameters fills names and values from item, and the INSERT
        /// text is built from those two lists.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1999_15_235", "|" + Lang + "|");
            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(names, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1999_15") + "(" + names + ") VALUES(" + values + ")";

            Command.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Applies changes to the O1999_15 row with P1999_15_232 = id, after pushing the same edits
        /// into three other tables. Passes i = 0, 1 and 2 handle O1999_10, O1999_5 and O1999_6 in
        /// the same way. Each row whose list holds the record's pageID gets the entry at that
        /// position replaced, in each affected parallel list. Only the keys P1999_15_233 + Lang,
        /// P1999_15_414, P1999_15_415, P1999_15_416 and P1999_15_417 are cascaded; the whole
        /// changes dictionary goes to the final O1999_15 update.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes) {
            for (int i = 0; i < 3; i++)
            { 
                Command.Parameters.Clear();
                // tableChanges collects the SET clause pieces. When none of the cascaded keys is
                // present it stays null, Parameters.Count stays 0, and this table is skipped.
                string tableChanges = null;
                if (i == 0)
                {
                    // columns starts with the row key, read back as r[0], and the pageID list,
                    // read back as r[1]. Other list columns are added only for keys present in
                    // changes, so they can be read by name below. P1999_10_357 is not added again
                    // when P1999_15_416 changes because it is already r[1].
                    string columns = MapColumn("P1999_10_172") + "," + MapColumn("P1999_10_357");
                    // The name change is looked up under P1999_15_233 followed by Lang, so only
                    // the current Lang variant is cascaded.
                    if (changes.ContainsKey("P1999_15_233" + Lang))
                    {
                        // Each parameter is added in the same order as its "=?" piece enters
                        // tableChanges, because OleDb binds the UPDATE markers by position. The
                        // value set here is replaced for each row with a rebuilt list.
                        Command.Parameters.Add("@P1999_10_208", MapType("P1999_10_208")).Value = changes["P1999_15_233" + Lang];
                        columns += "," + MapColumn("P1999_10_208", Lang);
                        tableChanges = MapColumn("P1999_10_208", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_414"))
                    {
                        Command.Parameters.Add("@P1999_10_355", MapType("P1999_10_355")).Value = changes["P1999_15_414"];
                        columns += "," + MapColumn("P1999_10_355");
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_10_355") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_415"))
                    {
                        Command.Parameters.Add("@P1999_10_356", MapType("P1999_10_356")).Value = changes["P1999_15_415"];
                        columns += "," + MapColumn("P1999_10_356");
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_10_356") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_416"))
                    {
                        Command.Parameters.Add("@P1999_10_357", MapType("P1999_10_357")).Value = changes["P1999_15_416"];
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_10_357") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_417"))
                    {
                        Command.Parameters.Add("@P1999_10_358", MapType("P1999_10_358")).Value = changes["P1999_15_417"];
                        columns += "," + MapColumn("P1999_10_358");
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_10_358") + "=?";
                    }
                    if (Command.Parameters.Count > 0)
                    {
                        // Reads the record's P1999_15_416 value. Convert.ToString turns a missing
                        // row or a null into "", and in that case id itself, for example "42", is
                        // used as pageID.
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_15_416") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=" + id;
                        string pageID = Convert.ToString(Command.ExecuteScalar());
                        if (pageID == "") pageID = id.ToString();
                        OleDbDataAdapter adapter = new OleDbDataAdapter();
                        adapter.SelectCommand = Command;
                        System.Data.DataTable table = new System.Data.DataTable();
                        // The LIKE pattern wraps pageID in pipes, so "|12|" matches a list such as
                        // "|7|12|9|" but not "|112|". Single quotes in pageID are doubled to keep
                        // the literal valid. Fill loads every matching row before any UPDATE runs
                        // on the shared command.
                        Command.CommandText = "SELECT " + columns + " FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_357") + " LIKE '%|" + pageID.Replace("'", "''") + "|%'";
                        adapter.Fill(table);
                        // The key parameter is added after all value parameters, so it is last and
                        // binds to the WHERE ? of the UPDATE. It is set below by that last
                        // position.
                        Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172"));
                        foreach (System.Data.DataRow r in table.Rows)
                        {
                            // index stays 0 when pageID is not found in the list. The rebuild
                            // loops start at 1, so in that case no entry of the other lists is
                            // replaced.
                            int index = 0;
                            string newList = null;
                            string[] names = null;
                            // A list such as "|7|12|9|" splits into "", "7", "12", "9" and "".
                            // Running w from 1 to Length - 2 visits exactly the entries, and the
                            // rebuilt string keeps its leading and trailing pipes. With pageID
                            // "12" and a new P1999_15_416 of "15", index becomes 2 and the list
                            // becomes "|7|15|9|".
                            names = r[1].ToString().Split(new char[] { '|' });
                            for (int w = 1; w < names.Length - 1; w++)
                            {
                                if (names[w] == pageID) index = w;
                                if (newList == null) newList = "|";
                                // The position is found and replaced in the same pass, so every
                                // occurrence of pageID is replaced in this list. index ends at the
                                // last occurrence, and that position is used for the lists below.
                                if (index == w && changes.ContainsKey("P1999_15_416")) newList += changes["P1999_15_416"] + "|"; else newList += names[w] + "|";
                            }
                            if (changes.ContainsKey("P1999_15_416")) Command.Parameters["@P1999_10_357"].Value = newList;
                            if (changes.ContainsKey("P1999_15_233" + Lang))
                            {
                                // The DataRow is indexed by column name, so square brackets are
                                // trimmed from the MapColumn result. Only the entry at index is
                                // replaced and all others are copied: "|Rock|Jazz|Pop|" with index
                                // 2 and the new value "Blues" gives "|Rock|Blues|Pop|".
                                newList = null; names = r[MapColumn("P1999_10_208", Lang).TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_233" + Lang] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_10_208"].Value = newList;
                            }
                            if (changes.ContainsKey("P1999_15_414"))
                            {
                                newList = null; names = r[MapColumn("P1999_10_355").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_414"] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_10_355"].Value = newList;
                            }
                            if (changes.ContainsKey("P1999_15_415"))
                            {
                                newList = null; names = r[MapColumn("P1999_10_356").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_415"] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_10_356"].Value = newList;
                            }
                            if (changes.ContainsKey("P1999_15_417"))
                            {
                                newList = null; names = r[MapColumn("P1999_10_358").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_417"] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_10_358"].Value = newList;
                            }
                            // The SET clause is the same for every row; only the parameter values
                            // change, with the row key going to the last parameter.
                            Command.Parameters[Command.Parameters.Count - 1].Value = r[0];
                            Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + tableChanges + " WHERE " + MapColumn("P1999_10_172") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
                else if (i == 1)
                {
                    // Same steps as pass 0, for O1999_5. P1999_5_30 is the row key and P1999_5_374
                    // the pageID list. P1999_5_63 (with Lang), P1999_5_372, P1999_5_373 and
                    // P1999_5_375 receive the changes to P1999_15_233, P1999_15_414, P1999_15_415
                    // and P1999_15_417.
                    string columns = MapColumn("P1999_5_30") + "," + MapColumn("P1999_5_374");
                    if (changes.ContainsKey("P1999_15_233" + Lang))
                    {
                        Command.Parameters.Add("@P1999_5_63", MapType("P1999_5_63")).Value = changes["P1999_15_233" + Lang];
                        columns += "," + MapColumn("P1999_5_63", Lang);
                        tableChanges = MapColumn("P1999_5_63", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_414"))
                    {
                        Command.Parameters.Add("@P1999_5_372", MapType("P1999_5_372")).Value = changes["P1999_15_414"];
                        columns += "," + MapColumn("P1999_5_372");
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_5_372") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_415"))
                    {
                        Command.Parameters.Add("@P1999_5_373", MapType("P1999_5_373")).Value = changes["P1999_15_415"];
                        columns += "," + MapColumn("P1999_5_373");
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_5_373") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_416"))
                    {
                        Command.Parameters.Add("@P1999_5_374", MapType("P1999_5_374")).Value = changes["P1999_15_416"];
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_5_374") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_417"))
                    {
                        Command.Parameters.Add("@P1999_5_375", MapType("P1999_5_375")).Value = changes["P1999_15_417"];
                        columns += "," + MapColumn("P1999_5_375");
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_5_375") + "=?";
                    }
                    if (Command.Parameters.Count > 0)
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_15_416") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=" + id;
                        string pageID = Convert.ToString(Command.ExecuteScalar());
                        if (pageID == "") pageID = id.ToString();
                        OleDbDataAdapter adapter = new OleDbDataAdapter();
                        adapter.SelectCommand = Command;
                        System.Data.DataTable table = new System.Data.DataTable();
                        Command.CommandText = "SELECT " + columns + " FROM " + MapTable("O1999_5") + " WHERE " + MapColumn("P1999_5_374") + " LIKE '%|" + pageID.Replace("'", "''") + "|%'";
                        adapter.Fill(table);
                        // As in pass 0, the key parameter goes last so it binds to the WHERE ? of
                        // the UPDATE.
                        Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30"));
                        foreach (System.Data.DataRow r in table.Rows)
                        {
                            int index = 0;
                            string newList = null;
                            string[] names = null;
                            names = r[1].ToString().Split(new char[] { '|' });
                            for (int w = 1; w < names.Length - 1; w++)
                            {
                                if (names[w] == pageID) index = w;
                                if (newList == null) newList = "|";
                                if (index == w && changes.ContainsKey("P1999_15_416")) newList += changes["P1999_15_416"] + "|"; else newList += names[w] + "|";
                            }
                            if (changes.ContainsKey("P1999_15_416")) Command.Parameters["@P1999_5_374"].Value = newList;
                            if (changes.ContainsKey("P1999_15_233" + Lang))
                            {
                                newList = null; names = r[MapColumn("P1999_5_63", Lang).TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_233" + Lang] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_5_63"].Value = newList;
                            }
                            if (changes.ContainsKey("P1999_15_414"))
                            {
                                newList = null; names = r[MapColumn("P1999_5_372").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_414"] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_5_372"].Value = newList;
                            }
                            if (changes.ContainsKey("P1999_15_415"))
                            {
                                newList = null; names = r[MapColumn("P1999_5_373").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_415"] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_5_373"].Value = newList;
                            }
                            if (changes.ContainsKey("P1999_15_417"))
                            {
                                newList = null; names = r[MapColumn("P1999_5_375").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_417"] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_5_375"].Value = newList;
                            }
                            Command.Parameters[Command.Parameters.Count - 1].Value = r[0];
                            Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + tableChanges + " WHERE " + MapColumn("P1999_5_30") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // Same steps for O1999_6. P1999_6_75 is the row key and P1999_6_398 the pageID
                    // list. P1999_6_112 (with Lang), P1999_6_396, P1999_6_397 and P1999_6_399 take
                    // the changes to P1999_15_233, P1999_15_414, P1999_15_415 and P1999_15_417.
                    string columns = MapColumn("P1999_6_75") + "," + MapColumn("P1999_6_398");
                    if (changes.ContainsKey("P1999_15_233" + Lang))
                    {
                        Command.Parameters.Add("@P1999_6_112", MapType("P1999_6_112")).Value = changes["P1999_15_233" + Lang];
                        columns += "," + MapColumn("P1999_6_112", Lang);
                        tableChanges = MapColumn("P1999_6_112", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_414"))
                    {
                        Command.Parameters.Add("@P1999_6_396", MapType("P1999_6_396")).Value = changes["P1999_15_414"];
                        columns += "," + MapColumn("P1999_6_396");
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_6_396") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_415"))
                    {
                        Command.Parameters.Add("@P1999_6_397", MapType("P1999_6_397")).Value = changes["P1999_15_415"];
                        columns += "," + MapColumn("P1999_6_397");
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_6_397") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_416"))
                    {
                        Command.Parameters.Add("@P1999_6_398", MapType("P1999_6_398")).Value = changes["P1999_15_416"];
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_6_398") + "=?";
                    }
                    if (changes.ContainsKey("P1999_15_417"))
                    {
                        Command.Parameters.Add("@P1999_6_399", MapType("P1999_6_399")).Value = changes["P1999_15_417"];
                        columns += "," + MapColumn("P1999_6_399");
                        if (tableChanges != null) tableChanges += ",";
                        tableChanges += MapColumn("P1999_6_399") + "=?";
                    }
                    if (Command.Parameters.Count > 0)
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_15_416") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=" + id;
                        string pageID = Convert.ToString(Command.ExecuteScalar());
                        if (pageID == "") pageID = id.ToString();
                        OleDbDataAdapter adapter = new OleDbDataAdapter();
                        adapter.SelectCommand = Command;
                        System.Data.DataTable table = new System.Data.DataTable();
                        Command.CommandText = "SELECT " + columns + " FROM " + MapTable("O1999_6") + " WHERE " + MapColumn("P1999_6_398") + " LIKE '%|" + pageID.Replace("'", "''") + "|%'";
                        adapter.Fill(table);
                        // The key parameter is added last, after Fill, to bind to the WHERE ?
                        // below.
                        Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75"));
                        foreach (System.Data.DataRow r in table.Rows)
                        {
                            int index = 0;
                            string newList = null;
                            string[] names = null;
                            names = r[1].ToString().Split(new char[] { '|' });
                            for (int w = 1; w < names.Length - 1; w++)
                            {
                                if (names[w] == pageID) index = w;
                                if (newList == null) newList = "|";
                                if (index == w && changes.ContainsKey("P1999_15_416")) newList += changes["P1999_15_416"] + "|"; else newList += names[w] + "|";
                            }
                            if (changes.ContainsKey("P1999_15_416")) Command.Parameters["@P1999_6_398"].Value = newList;
                            if (changes.ContainsKey("P1999_15_233" + Lang))
                            {
                                newList = null; names = r[MapColumn("P1999_6_112", Lang).TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_233" + Lang] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_6_112"].Value = newList;
                            }
                            if (changes.ContainsKey("P1999_15_414"))
                            {
                                newList = null; names = r[MapColumn("P1999_6_396").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_414"] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_6_396"].Value = newList;
                            }
                            if (changes.ContainsKey("P1999_15_415"))
                            {
                                newList = null; names = r[MapColumn("P1999_6_397").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_415"] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_6_397"].Value = newList;
                            }
                            if (changes.ContainsKey("P1999_15_417"))
                            {
                                newList = null; names = r[MapColumn("P1999_6_399").TrimStart('[').TrimEnd(']')].ToString().Split(new char[] { '|' });
                                for (int w = 1; w < names.Length - 1; w++)
                                {
                                    if (newList == null) newList = "|";
                                    if (index == w) newList += changes["P1999_15_417"] + "|"; else newList += names[w] + "|";
                                }
                                Command.Parameters["@P1999_6_399"].Value = newList;
                            }
                            Command.Parameters[Command.Parameters.Count - 1].Value = r[0];
                            Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + tableChanges + " WHERE " + MapColumn("P1999_6_75") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
            }
            // After the three tables are updated, reads the record's P1999_15_235 list to check
            // whether Lang is already recorded.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_15_235") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=?";
            string langs = Convert.ToString(Command.ExecuteScalar());
            // If the list lacks "|Lang|", Lang is appended: "|en|" with Lang "de" becomes
            // "|en|de|". The key goes into the caller's changes dictionary, so the caller sees it
            // afterwards, and Add throws if changes already held P1999_15_235 at that point.
            if (!langs.Contains("|" + Lang + "|")) changes.Add("P1999_15_235", langs + Lang + "|");
            {
                // The id parameter is added after PrepareParameters runs. It therefore follows any
                // parameters that call adds and matches the WHERE ? at the end.
                StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1999_15") + " SET ");
                Command.Parameters.Clear();
                PrepareParameters(sql, changes);
                Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
                Command.CommandText = sql + " WHERE " + MapColumn("P1999_15_232") + "=?";
                Command.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Deletes the O1999_15 row with P1999_15_232 = id, after removing its pageID from the same
        /// three tables Modify updates. In each table, every row whose list holds "|pageID|" has
        /// the matching positions dropped from all five parallel lists and is then rewritten. The
        /// O1999_15 DELETE runs last.
        /// </summary>
        public void Delete(int id)
        { 
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_15_416") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=" + id;
            // As in Modify, an empty P1999_15_416 falls back to id as text.
            string pageID = Command.ExecuteScalar().ToString();
            if (pageID == "") pageID = id.ToString();
            // The adapter shares Command, so each Fill runs whatever text is set just before it.
            OleDbDataAdapter adapter = new OleDbDataAdapter(); adapter.SelectCommand = Command;
            for (int i = 0; i < 3; i++)
            {
                if (i == 0)
                {
                    System.Data.DataTable table = new System.Data.DataTable();
                    // Columns come back as r[0] for the key, r[1] for the Lang variant of
                    // P1999_10_208, and r[2] to r[5] for the other lists, with P1999_10_357 as
                    // r[4]. The split calls below depend on this order.
                    Command.CommandText = "SELECT " + MapColumn("P1999_10_172") + "," + MapColumn("P1999_10_208", Lang) + "," + MapColumn("P1999_10_355") + "," + MapColumn("P1999_10_356") + "," + MapColumn("P1999_10_357") + "," + MapColumn("P1999_10_358") + " FROM " + MapTable("O1999_10") + " WHERE " + MapColumn("P1999_10_357") + " LIKE '%|" + pageID.Replace("'", "''") + "|%'";
                    adapter.Fill(table);
                    // Parameters are rebuilt after Fill: the five SET markers in order, then the
                    // key. This matches the positional binding of the UPDATE below.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_10_208", MapType("P1999_10_208"));
                    Command.Parameters.Add("@P1999_10_355", MapType("P1999_10_355"));
                    Command.Parameters.Add("@P1999_10_356", MapType("P1999_10_356"));
                    Command.Parameters.Add("@P1999_10_357", MapType("P1999_10_357"));
                    Command.Parameters.Add("@P1999_10_358", MapType("P1999_10_358"));
                    Command.Parameters.Add("@P1999_10_172", MapType("P1999_10_172"));
                    foreach (System.Data.DataRow r in table.Rows)
                    {
                        string newNames = null, newPageGenerates = null, newPageTemplates = null, newPageIDs = null, newPageExtensions = null;
                        string[] names = r[1].ToString().Split(new char[] { '|' });
                        string[] pageGenerates = r[2].ToString().Split(new char[] { '|' });
                        string[] pageTemplates = r[3].ToString().Split(new char[] { '|' });
                        string[] pageIDs = r[4].ToString().Split(new char[] { '|' });
                        string[] pageExtensions = r[5].ToString().Split(new char[] { '|' });
                        // Walks pageIDs and keeps position j in every list when its id differs
                        // from pageID. For example, pageIDs "|7|12|9|" and names "|A|B|C|" with
                        // pageID "12" give "|7|9|" and "|A|C|". All five outputs start together on
                        // the first kept entry, so they stay null together when nothing is kept.
                        for (int j = 1; j < pageIDs.Length - 1; j++)
                        {
                            if (pageIDs[j] != pageID)
                            {
                                if (newPageIDs == null) { newNames = "|"; newPageGenerates = "|"; newPageTemplates = "|"; newPageIDs = "|"; newPageExtensions = "|"; }
                                // Only the names list is bounds-checked, and a missing entry
                                // becomes empty. The other four lists are indexed directly, so
                                // each must have at least as many entries as pageIDs.
                                newNames += (j < names.Length ? names[j] : "") + "|";
                                newPageGenerates += pageGenerates[j] + "|";
                                newPageTemplates += pageTemplates[j] + "|";
                                newPageIDs += pageIDs[j] + "|";
                                newPageExtensions += pageExtensions[j] + "|";
                            }
                        }
                        // When every entry matched pageID, as with pageIDs "|12|", all five
                        // columns are set to DBNull instead of an empty list.
                        Command.Parameters[0].Value = newNames != null ? newNames : (object)DBNull.Value;
                        Command.Parameters[1].Value = newPageGenerates != null ? newPageGenerates : (object)DBNull.Value;
                        Command.Parameters[2].Value = newPageTemplates != null ? newPageTemplates : (object)DBNull.Value;
                        Command.Parameters[3].Value = newPageIDs != null ? newPageIDs : (object)DBNull.Value;
                        Command.Parameters[4].Value = newPageExtensions != null ? newPageExtensions : (object)DBNull.Value;
                        Command.Parameters[5].Value = r[0];
                        Command.CommandText = "UPDATE " + MapTable("O1999_10") + " SET " + MapColumn("P1999_10_208", Lang) + "=?," + MapColumn("P1999_10_355") + "=?," + MapColumn("P1999_10_356") + "=?," + MapColumn("P1999_10_357") + "=?," + MapColumn("P1999_10_358") + "=? WHERE " + MapColumn("P1999_10_172") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                else if (i == 1)
                {
                    // Same steps for O1999_5, with P1999_5_30 as the key (r[0]) and P1999_5_374 as
                    // the pageID list (r[4]).
                    System.Data.DataTable table = new System.Data.DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1999_5_30") + "," + MapColumn("P1999_5_63", Lang) + "," + MapColumn("P1999_5_372") + "," + MapColumn("P1999_5_373") + "," + MapColumn("P1999_5_374") + "," + MapColumn("P1999_5_375") + " FROM " + MapTable("O1999_5") + " WHERE " + MapColumn("P1999_5_374") + " LIKE '%|" + pageID.Replace("'", "''") + "|%'";
                    adapter.Fill(table);
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_5_63", MapType("P1999_5_63"));
                    Command.Parameters.Add("@P1999_5_372", MapType("P1999_5_372"));
                    Command.Parameters.Add("@P1999_5_373", MapType("P1999_5_373"));
                    Command.Parameters.Add("@P1999_5_374", MapType("P1999_5_374"));
                    Command.Parameters.Add("@P1999_5_375", MapType("P1999_5_375"));
                    Command.Parameters.Add("@P1999_5_30", MapType("P1999_5_30"));
                    foreach (System.Data.DataRow r in table.Rows)
                    {
                        string newNames = null, newPageGenerates = null, newPageTemplates = null, newPageIDs = null, newPageExtensions = null;
                        string[] names = r[1].ToString().Split(new char[] { '|' });
                        string[] pageGenerates = r[2].ToString().Split(new char[] { '|' });
                        string[] pageTemplates = r[3].ToString().Split(new char[] { '|' });
                        string[] pageIDs = r[4].ToString().Split(new char[] { '|' });
                        string[] pageExtensions = r[5].ToString().Split(new char[] { '|' });
                        for (int j = 1; j < pageIDs.Length - 1; j++)
                        {
                            if (pageIDs[j] != pageID)
                            {
                                if (newPageIDs == null) { newNames = "|"; newPageGenerates = "|"; newPageTemplates = "|"; newPageIDs = "|"; newPageExtensions = "|"; }
                                newNames += (j < names.Length ? names[j] : "") + "|";
                                newPageGenerates += pageGenerates[j] + "|";
                                newPageTemplates += pageTemplates[j] + "|";
                                newPageIDs += pageIDs[j] + "|";
                                newPageExtensions += pageExtensions[j] + "|";
                            }
                        }
                        Command.Parameters[0].Value = newNames != null ? newNames : (object)DBNull.Value;
                        Command.Parameters[1].Value = newPageGenerates != null ? newPageGenerates : (object)DBNull.Value;
                        Command.Parameters[2].Value = newPageTemplates != null ? newPageTemplates : (object)DBNull.Value;
                        Command.Parameters[3].Value = newPageIDs != null ? newPageIDs : (object)DBNull.Value;
                        Command.Parameters[4].Value = newPageExtensions != null ? newPageExtensions : (object)DBNull.Value;
                        Command.Parameters[5].Value = r[0];
                        Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + MapColumn("P1999_5_63", Lang) + "=?," + MapColumn("P1999_5_372") + "=?," + MapColumn("P1999_5_373") + "=?," + MapColumn("P1999_5_374") + "=?," + MapColumn("P1999_5_375") + "=? WHERE " + MapColumn("P1999_5_30") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Same steps for O1999_6, with P1999_6_75 as the key (r[0]) and P1999_6_398 as
                    // the pageID list (r[4]).
                    System.Data.DataTable table = new System.Data.DataTable();
                    Command.CommandText = "SELECT " + MapColumn("P1999_6_75") + "," + MapColumn("P1999_6_112", Lang) + "," + MapColumn("P1999_6_396") + "," + MapColumn("P1999_6_397") + "," + MapColumn("P1999_6_398") + "," + MapColumn("P1999_6_399") + " FROM " + MapTable("O1999_6") + " WHERE " + MapColumn("P1999_6_398") + " LIKE '%|" + pageID.Replace("'", "''") + "|%'";
                    adapter.Fill(table);
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_6_112", MapType("P1999_6_112"));
                    Command.Parameters.Add("@P1999_6_396", MapType("P1999_6_396"));
                    Command.Parameters.Add("@P1999_6_397", MapType("P1999_6_397"));
                    Command.Parameters.Add("@P1999_6_398", MapType("P1999_6_398"));
                    Command.Parameters.Add("@P1999_6_399", MapType("P1999_6_399"));
                    Command.Parameters.Add("@P1999_6_75", MapType("P1999_6_75"));
                    foreach (System.Data.DataRow r in table.Rows)
                    {
                        string newNames = null, newPageGenerates = null, newPageTemplates = null, newPageIDs = null, newPageExtensions = null;
                        string[] names = r[1].ToString().Split(new char[] { '|' });
                        string[] pageGenerates = r[2].ToString().Split(new char[] { '|' });
                        string[] pageTemplates = r[3].ToString().Split(new char[] { '|' });
                        string[] pageIDs = r[4].ToString().Split(new char[] { '|' });
                        string[] pageExtensions = r[5].ToString().Split(new char[] { '|' });
                        for (int j = 1; j < pageIDs.Length - 1; j++)
                        {
                            if (pageIDs[j] != pageID)
                            {
                                if (newPageIDs == null) { newNames = "|"; newPageGenerates = "|"; newPageTemplates = "|"; newPageIDs = "|"; newPageExtensions = "|"; }
                                newNames += (j < names.Length ? names[j] : "") + "|";
                                newPageGenerates += pageGenerates[j] + "|";
                                newPageTemplates += pageTemplates[j] + "|";
                                newPageIDs += pageIDs[j] + "|";
                                newPageExtensions += pageExtensions[j] + "|";
                            }
                        }
                        Command.Parameters[0].Value = newNames != null ? newNames : (object)DBNull.Value;
                        Command.Parameters[1].Value = newPageGenerates != null ? newPageGenerates : (object)DBNull.Value;
                        Command.Parameters[2].Value = newPageTemplates != null ? newPageTemplates : (object)DBNull.Value;
                        Command.Parameters[3].Value = newPageIDs != null ? newPageIDs : (object)DBNull.Value;
                        Command.Parameters[4].Value = newPageExtensions != null ? newPageExtensions : (object)DBNull.Value;
                        Command.Parameters[5].Value = r[0];
                        Command.CommandText = "UPDATE " + MapTable("O1999_6") + " SET " + MapColumn("P1999_6_112", Lang) + "=?," + MapColumn("P1999_6_396") + "=?," + MapColumn("P1999_6_397") + "=?," + MapColumn("P1999_6_398") + "=?," + MapColumn("P1999_6_399") + "=? WHERE " + MapColumn("P1999_6_75") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
            }
            // Runs only after all three tables are rewritten. The collection still holds the six
            // parameters from the last pass, so it is cleared before the id parameter is added.
            Command.CommandText = "DELETE FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows whose P1999_15_235 contains "|Lang|", optionally narrowed by
        /// condition and ordered by sort. The result is a DataTable with the eight columns named by
        /// their unmapped keys. Paging fetches TOP page * pageSize rows and skips the first (page -
        /// 1) * pageSize while reading. For example, page 3 with pageSize 10 fetches up to 30 rows,
        /// skips 20 and keeps up to 10.
        /// </summary>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            System.Data.DataTable table = new System.Data.DataTable();
            // Column types come from MapCSType, so the values copied from the reader have to fit
            // those types.
            table.Columns.Add("P1999_15_231", MapCSType("P1999_15_231"));
            table.Columns.Add("P1999_15_232", MapCSType("P1999_15_232"));
            table.Columns.Add("P1999_15_233", MapCSType("P1999_15_233"));
            table.Columns.Add("P1999_15_234", MapCSType("P1999_15_234"));
            table.Columns.Add("P1999_15_414", MapCSType("P1999_15_414"));
            table.Columns.Add("P1999_15_415", MapCSType("P1999_15_415"));
            table.Columns.Add("P1999_15_416", MapCSType("P1999_15_416"));
            table.Columns.Add("P1999_15_417", MapCSType("P1999_15_417"));

            Command.Parameters.Clear();
            StringBuilder where = new StringBuilder();
            // The caller's condition is wrapped in parentheses so an OR inside it stays under the
            // Lang filter. The whole WHERE text is then passed to ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1999_15_235 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else
                where.Append(" WHERE " + MapColumn("P1999_15_235") + " LIKE '%|" + Lang + "|%'");

            // With no sort given, rows are ordered by P1999_15_232, highest first.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1999_15_232") + " DESC";

            StringBuilder cmdTxt = new StringBuilder("SELECT");
            // No TOP is added when page or pageSize is not positive, so every matching row is
            // read.
            if (page > 0 && pageSize > 0)
                cmdTxt.Append(" TOP " + (page * pageSize));
            cmdTxt.Append(" " + MapColumn("P1999_15_231"));
            cmdTxt.Append("," + MapColumn("P1999_15_232"));
            cmdTxt.Append("," + MapColumn("P1999_15_233", Lang));
            cmdTxt.Append("," + MapColumn("P1999_15_234"));
            cmdTxt.Append("," + MapColumn("P1999_15_414"));
            cmdTxt.Append("," + MapColumn("P1999_15_415"));
            cmdTxt.Append("," + MapColumn("P1999_15_416"));
            cmdTxt.Append("," + MapColumn("P1999_15_417"));
            cmdTxt.Append(" FROM " + MapTable("O1999_15"));
            cmdTxt.Append(where + sort);

            Command.CommandText = cmdTxt.ToString();

            int current = 0; int added = 0;
            // page 0 with pageSize 10 gives skip = -10, so nothing is skipped and the first 10
            // rows are returned.
            int skip = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 turns off both skipping and the page limit, so every matching row is
                // returned.
                if (pageSize != -1)
                {
                    if (current < skip) { current++; continue; }
                    // Stops reading as soon as a full page has been added.
                    if (added == pageSize) break;
                }

                System.Data.DataRow row = table.NewRow();
                int k = 0;
                row["P1999_15_231"] = DataReader[k]; k++;
                row["P1999_15_232"] = DataReader[k]; k++;
                row["P1999_15_233"] = DataReader[k]; k++;
                row["P1999_15_234"] = DataReader[k]; k++;
                row["P1999_15_414"] = DataReader[k]; k++;
                row["P1999_15_415"] = DataReader[k]; k++;
                // Same fallback as in Get: a null P1999_15_416 takes the P1999_15_232 value.
                row["P1999_15_416"] = DataReader[k] == DBNull.Value ? DataReader[1] : DataReader[k]; k++;
                row["P1999_15_417"] = DataReader[k]; k++;
                table.Rows.Add(row);
                added++;
            }
            // Closing frees the shared reader for the next call on Command.
            DataReader.Close();
            return table;
        }

        /// <summary>
        /// Counts the rows List would return without paging. It uses the same Lang filter and
        /// condition handling, so the two need to change together.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1999_15_235 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else
                where.Append(" WHERE " + MapColumn("P1999_15_235") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_15") + where;
            // COUNT(*) always returns one row, and Convert.ToInt32 turns the scalar into an int.
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        
        /// <summary>
        /// Adds one to P1999_15_234 inside a single UPDATE, so the read and the write happen in one
        /// statement. An unknown id changes no row.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1999_15") + " SET " + MapColumn("P1999_15_234") + "=" + MapColumn("P1999_15_234") + "+1 WHERE " + MapColumn("P1999_15_232") + "=?";
            Command.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Convert.ToInt32 of the null that ExecuteScalar returns when no row matches gives 0.
        /// </summary>
        public int GetHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_15_232", MapType("P1999_15_232")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_15_234") + " FROM " + MapTable("O1999_15") + " WHERE " + MapColumn("P1999_15_232") + "=?";
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        
        #endregion
    }
}
