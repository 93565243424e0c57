/*
 * Reads, lists, adds, changes and deletes rows of the O2218_8 table through one OleDb command and
 * data reader inherited from OleDbBase, with names resolved by MapTable, MapColumn and MapType. A
 * row can be found by a Guid (P2218_8_212), an integer inner id (P2218_8_213) or a tag string
 * (P2218_8_328), and a row with no tag uses its inner id as its tag. Modify and Delete also
 * rewrite rows of O2218_4, O2218_13 and O2218_1 whose pipe-delimited list columns name that tag,
 * and they keep the parallel lists in those rows aligned by position. Each method clears and
 * refills the shared parameter list before it sets its command text, because OleDb binds '?'
 * placeholders by position. Listing and counting only see rows whose P2218_8_216 list holds the
 * current Lang.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.OleDb;
using QuanoRen;
using QuanoRen.PictureModule.Dal;

namespace QuanoRen.PictureModule.OleDb
{
    /// <summary>
    /// All members share the inherited Command, DataReader and Lang, so each call has to finish,
    /// and close any reader it opened, before the next call starts; none of the methods here owns a
    /// separate command.
    /// </summary>
    public class Tag : OleDbBase, ITag, IDalBase
    {
        #region getter functions
        /// <summary>
        /// Maps a Guid to the integer inner id stored in the same O2218_8 row. When no row matches,
        /// ExecuteScalar returns null and the method returns 0. The unboxing cast needs the
        /// provider to return a boxed Int32.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Cleared first because every method of the class shares this command and its
            // parameter list, and a parameter left over from an earlier call would shift the
            // positional binding.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_8_212", MapType("P2218_8_212")).Value = guid;
            // OleDb binds '?' by position, so the one parameter added above fills the one
            // placeholder; the @ name serves only as a label.
            Command.CommandText = "SELECT " + MapColumn("P2218_8_213") + " FROM " + MapTable("O2218_8") + " WHERE " + MapColumn("P2218_8_212") + "=?";
            Object o = Command.ExecuteScalar();
            if (o == null)
            {
                return 0;
            }
            else
            {
                return (int)o;
            }
        }
        /// <summary>
        /// The reverse of GetInnerIDFromGuid: it looks up the Guid column by inner id and returns
        /// Guid.Empty when ExecuteScalar finds no row. id is typed as object, so anything the
        /// provider can convert to the P2218_8_213 type can be passed.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_8_213", MapType("P2218_8_213")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_8_212") + " FROM " + MapTable("O2218_8") + " WHERE " + MapColumn("P2218_8_213") + "=?";
            Object o = Command.ExecuteScalar();
            if (o == null)
            {
                return Guid.Empty;
            }
            else
            {
                return (Guid)o;
            }
        }
        /// <summary>
        /// Resolves id in a fixed order. A string is first matched against the tag column. If no
        /// tag matches, a Guid-shaped string becomes a Guid, a digits-only string is compared with
        /// the inner id, and any other string gives null. A non-string Guid goes to P2218_8_212,
        /// and any other value goes to P2218_8_213. It returns the row as a dictionary keyed by the
        /// eight column names, or null when nothing matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            // TOP 1 is in the shared prefix, so both the tag query and the id query below return
            // at most one row.
            StringBuilder sql = new StringBuilder("SELECT TOP 1");

            sql.Append(" " + MapColumn("P2218_8_212"));
            sql.Append("," + MapColumn("P2218_8_213"));
            // Only this column is resolved with Lang, so the value read back is the current
            // language's version, even though the dictionary stores it under the plain key
            // P2218_8_214.
            sql.Append("," + MapColumn("P2218_8_214", Lang));
            sql.Append("," + MapColumn("P2218_8_215"));
            sql.Append("," + MapColumn("P2218_8_326"));
            sql.Append("," + MapColumn("P2218_8_327"));
            sql.Append("," + MapColumn("P2218_8_328"));
            sql.Append("," + MapColumn("P2218_8_329"));
            sql.Append(" FROM " + MapTable("O2218_8"));

            // index walks the reader columns in SELECT order, and found records whether the tag
            // query already produced the row.
            int index;
            bool found = false;

            //if the parameter passed to this method is a string we assume it is a tag and act accordingly
            if (id is string)
            {
                // The WHERE is appended to a copy and not to sql, so sql stays free of a WHERE
                // clause for the fallback query below when no tag matches.
                Command.CommandText = sql + " WHERE " + MapColumn("P2218_8_328") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_8_328", MapType("P2218_8_328")).Value = id;
                // When rows exist, the reader stays open here and is read after the branches.
                DataReader = Command.ExecuteReader();

                if (DataReader.HasRows)
                {
                    found = true;
                }
                else
                {
                    // The empty reader must be closed before the shared command runs another
                    // query.
                    DataReader.Close();
                    // Accepts 32 hex digits grouped 8-4-4-4-12, with or without hyphens and with
                    // or without outer braces. A match is turned into a Guid, so the id query
                    // below uses P2218_8_212.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        return null;
                    }
                }

            }

            // Reached by every non-string id and by strings that matched no tag; found is false in
            // both cases.
            if (!found)
            {
                // Only a Guid value is compared with P2218_8_212. Integers and digit strings are
                // compared with the inner id column.
                if (id is Guid)
                {
                    sql.Append(" WHERE " + MapColumn("P2218_8_212") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_8_212", MapType("P2218_8_212")).Value = id;
                }
                else
                {
                    sql.Append(" WHERE " + MapColumn("P2218_8_213") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_8_213", MapType("P2218_8_213")).Value = id;
                }

                Command.CommandText = sql.ToString();
                DataReader = Command.ExecuteReader();

                // No row for the id: the reader is closed so that it does not block the shared
                // command's next query, and null is returned.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }

            // Both paths arrive here with an open reader that is known to have rows, so this Read
            // succeeds. Values are copied by position in the order of the SELECT list.
            DataReader.Read();
            index = 0;

            item["P2218_8_212"] = DataReader[index++];
            item["P2218_8_213"] = DataReader[index++];
            item["P2218_8_214"] = DataReader[index++];
            item["P2218_8_215"] = DataReader[index++];
            item["P2218_8_326"] = DataReader[index++];
            item["P2218_8_327"] = DataReader[index++];
            // A NULL tag is replaced by column 1, the inner id. A row with inner id 42 and no tag
            // therefore reports "42" as its tag, which is the same fallback Modify and Delete use
            // when they search the related tables.
            item["P2218_8_328"] = DataReader[index] == DBNull.Value ? DataReader[1] : DataReader[index];
            // index is advanced on its own line because the conditional above reads
            // DataReader[index] twice.
            index++;
            item["P2218_8_329"] = DataReader[index++];
            DataReader.Close();
            return item;
        }
        #endregion

        #region modification methods
        /// <summary>
        /// Inserts one O2218_8 row from item, after adding P2218_8_216 as a one-entry
        /// pipe-delimited list that holds only Lang. item is changed for the caller, and
        /// Dictionary.Add throws ArgumentException if item already has that key.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P2218_8_216", "|" + Lang + "|");

            StringBuilder columns = new StringBuilder();
            StringBuilder parameters = new StringBuilder();

            // PrepareParameters receives the two builders and item, and produces the column and
            // value lists placed into the INSERT below.
            PrepareParameters(columns, parameters, item);

            Command.CommandText = "INSERT INTO " + MapTable("O2218_8") + "(" + columns + ") VALUES(" + parameters + ")";

            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Applies changes to the O2218_8 row with inner id id and carries them into the related
        /// tables that list that row's tag. The keys used there are "P2218_8_214" + Lang,
        /// P2218_8_326, P2218_8_327, P2218_8_328 and P2218_8_329. In each related row, only the
        /// slot at the tag's position in each matching list is replaced. The O2218_8 row itself is
        /// updated last, from the whole dictionary.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Each pass handles one table: mode 0 is O2218_4, mode 1 is O2218_13, and mode 2 (the
            // else branch) is O2218_1. The three branches take the same steps with different
            // column names.
            for (int mode = 0; mode < 3; mode++)
            {
                Command.Parameters.Clear();
                // parametersString collects the SET assignments; a comma is inserted only once it
                // already holds an entry.
                string parametersString = null;
                if (mode == 0)
                {
                    // The key column and the tag-list column are always selected and become row[0]
                    // and row[1] below. The other columns are added only for keys that are present
                    // in changes.
                    string columnsToSelect = MapColumn("P2218_4_148") + "," + MapColumn("P2218_4_279");
                    if (changes.ContainsKey("P2218_8_214" + Lang))
                    {
                        // The value set here is replaced in the row loop by the rebuilt list.
                        // Parameters are added in the same order as their placeholders in
                        // parametersString, which OleDb's positional binding requires.
                        Command.Parameters.Add("@P2218_4_175", MapType("P2218_4_175")).Value = changes["P2218_8_214" + Lang];
                        columnsToSelect += "," + MapColumn("P2218_4_175", Lang);
                        parametersString = MapColumn("P2218_4_175", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P2218_8_326"))
                    {
                        Command.Parameters.Add("@P2218_4_277", MapType("P2218_4_277")).Value = changes["P2218_8_326"];
                        columnsToSelect += "," + MapColumn("P2218_4_277");
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_4_277") + "=?";
                    }
                    if (changes.ContainsKey("P2218_8_327"))
                    {
                        Command.Parameters.Add("@P2218_4_278", MapType("P2218_4_278")).Value = changes["P2218_8_327"];
                        columnsToSelect += "," + MapColumn("P2218_4_278");
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_4_278") + "=?";
                    }
                    // The tag-list column is already in columnsToSelect, so only its SET
                    // placeholder and parameter are added.
                    if (changes.ContainsKey("P2218_8_328"))
                    {
                        Command.Parameters.Add("@P2218_4_279", MapType("P2218_4_279")).Value = changes["P2218_8_328"];
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_4_279") + "=?";
                    }
                    if (changes.ContainsKey("P2218_8_329"))
                    {
                        Command.Parameters.Add("@P2218_4_280", MapType("P2218_4_280")).Value = changes["P2218_8_329"];
                        columnsToSelect += "," + MapColumn("P2218_4_280");
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_4_280") + "=?";
                    }
                    // No relevant key in changes means there is nothing to rewrite in this table,
                    // so the pass does nothing.
                    if (Command.Parameters.Count > 0)
                    {
                        // The tag is read before the O2218_8 row is updated at the end, so related
                        // rows are matched by the old tag. A missing row or a NULL tag becomes an
                        // empty string through Convert.ToString and falls back to the id, as in
                        // Get.
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_8_328") + " FROM " + MapTable("O2218_8") + " WHERE " + MapColumn("P2218_8_213") + "=" + id;
                        string tag = Convert.ToString(Command.ExecuteScalar());
                        if (tag == "")
                        {
                            tag = id.ToString();
                        }
                        // The adapter takes the shared command as its select command, so Fill runs
                        // whatever text the command holds when it is called.
                        OleDbDataAdapter adapter = new OleDbDataAdapter();
                        adapter.SelectCommand = Command;
                        DataTable table = new DataTable();
                        // Rows are matched by the delimited form. Tag 7 matches "|3|7|9|" but not
                        // "|17|". Single quotes are doubled because the tag is written directly
                        // into the SQL text.
                        Command.CommandText =
                            "SELECT " + columnsToSelect +
                            " FROM " + MapTable("O2218_4") +
                            " WHERE " + MapColumn("P2218_4_279") + " LIKE '%|" + tag.Replace("'", "''") + "|%'";
                        adapter.Fill(table);
                        // The key parameter is added after all change parameters so that it is
                        // last and binds to the WHERE placeholder. Each row sets its value through
                        // Count - 1.
                        Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148"));

                        foreach (DataRow row in table.Rows)
                        {
                            // These are reset for every row because each row's lists have their
                            // own length and tag position.
                            int tagLocation = 0;
                            string modifyString = null;
                            string[] elements = null;
                            // Splitting "|a|b|c|" on '|' gives "", a, b, c, "". The loop runs k
                            // from 1 to Length - 2 to skip the empty ends, so list positions start
                            // at 1.
                            elements = row[1].ToString().Split('|');
                            for (int k = 1; k < elements.Length - 1; k++)
                            {
                                // tagLocation is 2 for tag b in "|a|b|c|". It stays 0 when no
                                // element equals the tag exactly, and because k starts at 1, no
                                // slot in any list is then replaced. If the tag occurs more than
                                // once, the later position is the one used for the parallel lists.
                                if (elements[k] == tag)
                                {
                                    tagLocation = k;
                                }
                                if (modifyString == null)
                                {
                                    modifyString = "|";
                                }
                                // When a new tag is given, the matched slot is replaced, so b to x
                                // turns "|a|b|c|" into "|a|x|c|". Without a new tag, the list is
                                // rebuilt unchanged.
                                if (tagLocation == k && changes.ContainsKey("P2218_8_328"))
                                {
                                    modifyString += changes["P2218_8_328"] + "|";
                                }
                                else
                                {
                                    modifyString += elements[k] + "|";
                                }
                            }
                            if (changes.ContainsKey("P2218_8_328"))
                            {
                                // The rebuilt tag list replaces the raw new tag put on this
                                // parameter before the loop.
                                Command.Parameters["@P2218_4_279"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_214" + Lang))
                            {
                                modifyString = null;
                                // The parallel list is looked up by its DataTable column name, so
                                // any square brackets on MapColumn's result are trimmed off. This
                                // Lang column is rebuilt with only the slot at tagLocation
                                // replaced.
                                elements = row[MapColumn("P2218_4_175", Lang).TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    // Slot k is chosen by the position found in the tag list, not
                                    // by a match inside this list, so the lists stay aligned slot
                                    // by slot.
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_214" + Lang] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_4_175"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_326"))
                            {
                                modifyString = null;
                                // Same rebuild for P2218_4_277. With tagLocation 2 and value z,
                                // the list "|1|2|3|" becomes "|1|z|3|".
                                elements = row[MapColumn("P2218_4_277").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_326"] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_4_277"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_327"))
                            {
                                modifyString = null;
                                // Same slot-for-slot rebuild for P2218_4_278.
                                elements = row[MapColumn("P2218_4_278").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_327"] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_4_278"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_329"))
                            {
                                modifyString = null;
                                // Same slot-for-slot rebuild for P2218_4_280.
                                elements = row[MapColumn("P2218_4_280").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_329"] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_4_280"].Value = modifyString;
                            }
                            // The last parameter is the key added after Fill, so it receives this
                            // row's key from row[0] and fills the WHERE placeholder.
                            Command.Parameters[Command.Parameters.Count - 1].Value = row[0];
                            // parametersString names only the columns whose keys are present in
                            // changes, in the order their parameters were added, followed by the
                            // key placeholder.
                            Command.CommandText = "UPDATE " + MapTable("O2218_4") + " SET " + parametersString + " WHERE " + MapColumn("P2218_4_148") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
                else if (mode == 1)
                {
                    // Mode 1 repeats mode 0 for O2218_13. P2218_13_41 is the key, P2218_13_310 is
                    // the tag list, and P2218_13_74 (per Lang), 308, 309 and 311 are the parallel
                    // lists.
                    string columnsToSelect = MapColumn("P2218_13_41") + "," + MapColumn("P2218_13_310");
                    if (changes.ContainsKey("P2218_8_214" + Lang))
                    {
                        // As in mode 0, this value is replaced per row, and the order of addition
                        // must match the order of the SET placeholders.
                        Command.Parameters.Add("@P2218_13_74", MapType("P2218_13_74")).Value = changes["P2218_8_214" + Lang];
                        columnsToSelect += "," + MapColumn("P2218_13_74", Lang);
                        parametersString = MapColumn("P2218_13_74", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P2218_8_326"))
                    {
                        Command.Parameters.Add("@P2218_13_308", MapType("P2218_13_308")).Value = changes["P2218_8_326"];
                        columnsToSelect += "," + MapColumn("P2218_13_308");
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_13_308") + "=?";
                    }
                    if (changes.ContainsKey("P2218_8_327"))
                    {
                        Command.Parameters.Add("@P2218_13_309", MapType("P2218_13_309")).Value = changes["P2218_8_327"];
                        columnsToSelect += "," + MapColumn("P2218_13_309");
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_13_309") + "=?";
                    }
                    // The tag list, P2218_13_310, is already selected as row[1], so only its
                    // assignment is added.
                    if (changes.ContainsKey("P2218_8_328"))
                    {
                        Command.Parameters.Add("@P2218_13_310", MapType("P2218_13_310")).Value = changes["P2218_8_328"];
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_13_310") + "=?";
                    }
                    if (changes.ContainsKey("P2218_8_329"))
                    {
                        Command.Parameters.Add("@P2218_13_311", MapType("P2218_13_311")).Value = changes["P2218_8_329"];
                        columnsToSelect += "," + MapColumn("P2218_13_311");
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_13_311") + "=?";
                    }
                    // Skipped when changes holds none of the five keys.
                    if (Command.Parameters.Count > 0)
                    {
                        // Reads the tag before the final O2218_8 update, with the inner id as
                        // fallback for an empty tag.
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_8_328") + " FROM " + MapTable("O2218_8") + " WHERE " + MapColumn("P2218_8_213") + "=" + id;
                        string tag = Convert.ToString(Command.ExecuteScalar());
                        if (tag == "")
                        {
                            tag = id.ToString();
                        }
                        OleDbDataAdapter adapter = new OleDbDataAdapter();
                        adapter.SelectCommand = Command;
                        DataTable table = new DataTable();
                        // Matches O2218_13 rows whose tag list holds the tag between pipes, with
                        // quotes doubled for the literal.
                        Command.CommandText =
                            "SELECT " + columnsToSelect +
                            " FROM " + MapTable("O2218_13") +
                            " WHERE " + MapColumn("P2218_13_310") + " LIKE '%|" + tag.Replace("'", "''") + "|%'";
                        adapter.Fill(table);
                        // Added after Fill as the last parameter, for the WHERE placeholder of
                        // each UPDATE.
                        Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41"));
                        foreach (DataRow row in table.Rows)
                        {
                            int tagLocation = 0;
                            string modifyString = null;
                            string[] elements = null;
                            // row[1] is the tag list P2218_13_310, and its position decides which
                            // slot of every parallel list changes.
                            elements = row[1].ToString().Split('|');
                            for (int k = 1; k < elements.Length - 1; k++)
                            {
                                if (elements[k] == tag)
                                {
                                    tagLocation = k;
                                }
                                if (modifyString == null)
                                {
                                    modifyString = "|";
                                }
                                // The tag slot is replaced only when a new tag was supplied;
                                // otherwise the list is copied through.
                                if (tagLocation == k && changes.ContainsKey("P2218_8_328"))
                                {
                                    modifyString += changes["P2218_8_328"] + "|";
                                }
                                else
                                {
                                    modifyString += elements[k] + "|";
                                }
                            }
                            if (changes.ContainsKey("P2218_8_328"))
                            {
                                Command.Parameters["@P2218_13_310"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_214" + Lang))
                            {
                                modifyString = null;
                                // Bracket-trimmed column name, because DataTable columns are named
                                // without them. The slot at tagLocation gets the new per-language
                                // value.
                                elements = row[MapColumn("P2218_13_74", Lang).TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_214" + Lang] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_13_74"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_326"))
                            {
                                modifyString = null;
                                // Same rebuild for P2218_13_308, keyed to the tag's position.
                                elements = row[MapColumn("P2218_13_308").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_326"] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_13_308"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_327"))
                            {
                                modifyString = null;
                                // Same rebuild for P2218_13_309.
                                elements = row[MapColumn("P2218_13_309").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_327"] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_13_309"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_329"))
                            {
                                modifyString = null;
                                // Same rebuild for P2218_13_311.
                                elements = row[MapColumn("P2218_13_311").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_329"] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_13_311"].Value = modifyString;
                            }
                            // row[0] is the P2218_13_41 key, which goes to the last parameter.
                            Command.Parameters[Command.Parameters.Count - 1].Value = row[0];
                            // One UPDATE per matching O2218_13 row, setting only the columns whose
                            // keys are in changes.
                            Command.CommandText = "UPDATE " + MapTable("O2218_13") + " SET " + parametersString + " WHERE " + MapColumn("P2218_13_41") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // Mode 2 repeats the same steps for O2218_1. P2218_1_86 is the key,
                    // P2218_1_293 is the tag list, and P2218_1_112 (per Lang), 291, 292 and 294
                    // are the parallel lists.
                    string columnsToSelect = MapColumn("P2218_1_86") + "," + MapColumn("P2218_1_293");
                    if (changes.ContainsKey("P2218_8_214" + Lang))
                    {
                        // The parameter order here sets the binding order for the SET list built
                        // alongside it.
                        Command.Parameters.Add("@P2218_1_112", MapType("P2218_1_112")).Value = changes["P2218_8_214" + Lang];
                        columnsToSelect += "," + MapColumn("P2218_1_112", Lang);
                        parametersString = MapColumn("P2218_1_112", Lang) + "=?";
                    }
                    if (changes.ContainsKey("P2218_8_326"))
                    {
                        Command.Parameters.Add("@P2218_1_291", MapType("P2218_1_291")).Value = changes["P2218_8_326"];
                        columnsToSelect += "," + MapColumn("P2218_1_291");
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_1_291") + "=?";
                    }
                    if (changes.ContainsKey("P2218_8_327"))
                    {
                        Command.Parameters.Add("@P2218_1_292", MapType("P2218_1_292")).Value = changes["P2218_8_327"];
                        columnsToSelect += "," + MapColumn("P2218_1_292");
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_1_292") + "=?";
                    }
                    // P2218_1_293 is already the second selected column, so it is not added to
                    // columnsToSelect.
                    if (changes.ContainsKey("P2218_8_328"))
                    {
                        Command.Parameters.Add("@P2218_1_293", MapType("P2218_1_293")).Value = changes["P2218_8_328"];
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_1_293") + "=?";
                    }
                    if (changes.ContainsKey("P2218_8_329"))
                    {
                        Command.Parameters.Add("@P2218_1_294", MapType("P2218_1_294")).Value = changes["P2218_8_329"];
                        columnsToSelect += "," + MapColumn("P2218_1_294");
                        if (parametersString != null) { parametersString += ","; }
                        parametersString += MapColumn("P2218_1_294") + "=?";
                    }
                    // Nothing to change in O2218_1 when no relevant key is present.
                    if (Command.Parameters.Count > 0)
                    {
                        // The old tag is looked up again for this table, with the id used when it
                        // is empty.
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_8_328") + " FROM " + MapTable("O2218_8") + " WHERE " + MapColumn("P2218_8_213") + "=" + id;
                        string tag = Convert.ToString(Command.ExecuteScalar());
                        if (tag == "")
                        {
                            tag = id.ToString();
                        }
                        // Fill runs the select text assigned to the shared command just below.
                        OleDbDataAdapter adapter = new OleDbDataAdapter();
                        adapter.SelectCommand = Command;
                        DataTable table = new DataTable();
                        // Same delimited LIKE match, here against the P2218_1_293 list.
                        Command.CommandText =
                            "SELECT " + columnsToSelect +
                            " FROM " + MapTable("O2218_1") +
                            " WHERE " + MapColumn("P2218_1_293") + " LIKE '%|" + tag.Replace("'", "''") + "|%'";
                        adapter.Fill(table);
                        // The key parameter goes last to match the trailing WHERE placeholder.
                        Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86"));
                        foreach (DataRow row in table.Rows)
                        {
                            int tagLocation = 0;
                            string modifyString = null;
                            string[] elements = null;
                            // Scans P2218_1_293 for the tag position that every parallel list
                            // uses.
                            elements = row[1].ToString().Split('|');
                            for (int k = 1; k < elements.Length - 1; k++)
                            {
                                if (elements[k] == tag)
                                {
                                    tagLocation = k;
                                }
                                if (modifyString == null)
                                {
                                    modifyString = "|";
                                }
                                // With a new tag in changes, its value takes the matched slot.
                                if (tagLocation == k && changes.ContainsKey("P2218_8_328"))
                                {
                                    modifyString += changes["P2218_8_328"] + "|";
                                }
                                else
                                {
                                    modifyString += elements[k] + "|";
                                }
                            }
                            if (changes.ContainsKey("P2218_8_328"))
                            {
                                Command.Parameters["@P2218_1_293"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_214" + Lang))
                            {
                                modifyString = null;
                                // Rebuilds the per-language P2218_1_112 list with the new value at
                                // tagLocation.
                                elements = row[MapColumn("P2218_1_112", Lang).TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_214" + Lang] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_1_112"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_326"))
                            {
                                modifyString = null;
                                // Same positional rebuild for P2218_1_291.
                                elements = row[MapColumn("P2218_1_291").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_326"] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_1_291"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_327"))
                            {
                                modifyString = null;
                                // Same positional rebuild for P2218_1_292.
                                elements = row[MapColumn("P2218_1_292").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_327"] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_1_292"].Value = modifyString;
                            }
                            if (changes.ContainsKey("P2218_8_329"))
                            {
                                modifyString = null;
                                // Same positional rebuild for P2218_1_294.
                                elements = row[MapColumn("P2218_1_294").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                                for (int k = 1; k < elements.Length - 1; k++)
                                {
                                    if (modifyString == null)
                                    {
                                        modifyString = "|";
                                    }
                                    if (tagLocation == k)
                                    {
                                        modifyString += changes["P2218_8_329"] + "|";
                                    }
                                    else
                                    {
                                        modifyString += elements[k] + "|";
                                    }
                                }
                                Command.Parameters["@P2218_1_294"].Value = modifyString;
                            }
                            // row[0] is this O2218_1 row's key.
                            Command.Parameters[Command.Parameters.Count - 1].Value = row[0];
                            Command.CommandText = "UPDATE " + MapTable("O2218_1") + " SET " + parametersString + " WHERE " + MapColumn("P2218_1_86") + "=?";
                            Command.ExecuteNonQuery();
                        }
                    }
                }
            }
            // After the three tables are done, the row's language list is read so that the current
            // Lang can be recorded on the row.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_8_213", MapType("P2218_8_213")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_8_216") + " FROM " + MapTable("O2218_8") + " WHERE " + MapColumn("P2218_8_213") + "=?";
            {
                // Convert.ToString turns a missing row or a NULL value into an empty string.
                string lang = Convert.ToString(Command.ExecuteScalar());
                // A list "|a|" without "|b|" becomes "|a|b|" when Lang is b. The new value is
                // placed in changes so the single UPDATE below writes it with the other columns.
                // The caller's dictionary keeps the added key, and Dictionary.Add throws if
                // changes already held P2218_8_216.
                if (!lang.Contains("|" + Lang + "|"))
                {
                    changes.Add("P2218_8_216", lang + Lang + "|");
                }
                {
                    StringBuilder setStatement = new StringBuilder("UPDATE " + MapTable("O2218_8") + " SET ");
                    Command.Parameters.Clear();
                    // PrepareParameters receives the UPDATE prefix and changes to add the SET
                    // list. id is added afterwards so that its parameter comes last and binds to
                    // the WHERE placeholder.
                    PrepareParameters(setStatement, changes);
                    Command.Parameters.Add("@P2218_8_213", MapType("P2218_8_213")).Value = id;
                    Command.CommandText = setStatement + " WHERE " + MapColumn("P2218_8_213") + "=?";
                    Command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Deletes the row with inner id id after removing its tag from the three related tables.
        /// In each related row that lists the tag, the tag's slot is dropped from the tag list and
        /// from the four parallel lists, so the remaining slots stay aligned. The tag is read once
        /// before anything changes, with the inner id as fallback.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_8_213", MapType("P2218_8_213")).Value = id;
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_8_328") + " FROM " + MapTable("O2218_8") + " WHERE " + MapColumn("P2218_8_213") + "=" + id;
            // A NULL tag converts to an empty string here and is then replaced by the id, as in
            // Get and Modify.
            string tag = Command.ExecuteScalar().ToString();
            if (tag == "")
            {
                tag = id.ToString();
            }
            // One adapter serves all three passes, because it always runs the shared command's
            // current text.
            OleDbDataAdapter adapter = new OleDbDataAdapter();
            adapter.SelectCommand = Command;
            for (int mode = 0; mode < 3; mode++)
            {
                // Mode 0 is O2218_4, mode 1 is O2218_13, and the else branch is O2218_1.
                if (mode == 0)
                {
                    DataTable table = new DataTable();
                    // Selects the key and all five lists of each O2218_4 row whose tag list holds
                    // the tag between pipes.
                    Command.CommandText =
                        "SELECT " + MapColumn("P2218_4_148") + "," + MapColumn("P2218_4_175", Lang) + "," + MapColumn("P2218_4_277") + "," + MapColumn("P2218_4_278") + "," + MapColumn("P2218_4_279") + "," + MapColumn("P2218_4_280") +
                        " FROM " + MapTable("O2218_4") +
                        " WHERE " + MapColumn("P2218_4_279") + " LIKE '%|" + tag.Replace("'", "''") + "|%'";
                    adapter.Fill(table);
                    // Parameters are cleared only after Fill. They are then re-added in SET order
                    // with the key last, to match the UPDATE built for each row.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_4_175", MapType("P2218_4_175"));
                    Command.Parameters.Add("@P2218_4_277", MapType("P2218_4_277"));
                    Command.Parameters.Add("@P2218_4_278", MapType("P2218_4_278"));
                    Command.Parameters.Add("@P2218_4_279", MapType("P2218_4_279"));
                    Command.Parameters.Add("@P2218_4_280", MapType("P2218_4_280"));
                    Command.Parameters.Add("@P2218_4_148", MapType("P2218_4_148"));
                    foreach (DataRow row in table.Rows)
                    {
                        string s175 = null;
                        string s277 = null;
                        string s278 = null;
                        string s279 = null;
                        string s280 = null;
                        // Columns 1 to 5 hold the five lists in SELECT order. elements279, the tag
                        // list, drives the loop.
                        string[] elements175 = row[1].ToString().Split('|');
                        string[] elements277 = row[2].ToString().Split('|');
                        string[] elements278 = row[3].ToString().Split('|');
                        string[] elements279 = row[4].ToString().Split('|');
                        string[] elements280 = row[5].ToString().Split('|');
                        for (int k = 1; k < elements279.Length - 1; k++)
                        {
                            // Every slot that does not hold the deleted tag is kept in all five
                            // lists. Deleting b from "|a|b|c|" with a parallel "|1|2|3|" gives
                            // "|a|c|" and "|1|3|".
                            if (elements279[k] != tag)
                            {
                                // The five builders start together on the first kept slot, so all
                                // five stay null when every slot held the deleted tag.
                                if (s279 == null)
                                {
                                    s175 = "|";
                                    s277 = "|";
                                    s278 = "|";
                                    s279 = "|";
                                    s280 = "|";
                                }
                                // The Lang list may be shorter than the tag list, so a missing
                                // slot is written as empty instead of being indexed past the end.
                                s175 += (k < elements175.Length ? elements175[k] : "") + "|";
                                s277 += elements277[k] + "|";
                                s278 += elements278[k] + "|";
                                s279 += elements279[k] + "|";
                                s280 += elements280[k] + "|";
                            }
                        }
                        // A list left with no slots, such as "|b|" after b is deleted, is stored
                        // as NULL and not as an empty string.
                        Command.Parameters[0].Value = s175 != null ? s175 : (object)DBNull.Value;
                        Command.Parameters[1].Value = s277 != null ? s277 : (object)DBNull.Value;
                        Command.Parameters[2].Value = s278 != null ? s278 : (object)DBNull.Value;
                        Command.Parameters[3].Value = s279 != null ? s279 : (object)DBNull.Value;
                        Command.Parameters[4].Value = s280 != null ? s280 : (object)DBNull.Value;
                        // The key binds to the last placeholder, after the five SET values.
                        Command.Parameters[5].Value = row[0];
                        Command.CommandText =
                            "UPDATE " + MapTable("O2218_4") + " SET " +
                            MapColumn("P2218_4_175", Lang) + "=?," +
                            MapColumn("P2218_4_277") + "=?," +
                            MapColumn("P2218_4_278") + "=?," +
                            MapColumn("P2218_4_279") + "=?," +
                            MapColumn("P2218_4_280") + "=? WHERE " +
                            MapColumn("P2218_4_148") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                else if (mode == 1)
                {
                    DataTable table = new DataTable();
                    // Mode 1 selects the key and the five lists of each O2218_13 row that names
                    // the tag.
                    Command.CommandText =
                        "SELECT " + MapColumn("P2218_13_41") + "," + MapColumn("P2218_13_74", Lang) + "," + MapColumn("P2218_13_308") + "," + MapColumn("P2218_13_309") + "," + MapColumn("P2218_13_310") + "," + MapColumn("P2218_13_311") +
                        " FROM " + MapTable("O2218_13") +
                        " WHERE " + MapColumn("P2218_13_310") + " LIKE '%|" + tag.Replace("'", "''") + "|%'";
                    adapter.Fill(table);
                    // Re-added in the column order of the UPDATE below, with P2218_13_41 last.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_13_74", MapType("P2218_13_74"));
                    Command.Parameters.Add("@P2218_13_308", MapType("P2218_13_308"));
                    Command.Parameters.Add("@P2218_13_309", MapType("P2218_13_309"));
                    Command.Parameters.Add("@P2218_13_310", MapType("P2218_13_310"));
                    Command.Parameters.Add("@P2218_13_311", MapType("P2218_13_311"));
                    Command.Parameters.Add("@P2218_13_41", MapType("P2218_13_41"));
                    foreach (DataRow row in table.Rows)
                    {
                        string s74 = null;
                        string s308 = null;
                        string s309 = null;
                        string s310 = null;
                        string s311 = null;
                        string[] elements74 = row[1].ToString().Split('|');
                        string[] elements308 = row[2].ToString().Split('|');
                        string[] elements309 = row[3].ToString().Split('|');
                        string[] elements310 = row[4].ToString().Split('|');
                        string[] elements311 = row[5].ToString().Split('|');
                        // P2218_13_310 holds the tags, so its length bounds the loop.
                        for (int k = 1; k < elements310.Length - 1; k++)
                        {
                            if (elements310[k] != tag)
                            {
                                if (s310 == null)
                                {
                                    s74 = "|";
                                    s308 = "|";
                                    s309 = "|";
                                    s310 = "|";
                                    s311 = "|";
                                }
                                // The per-language list may be shorter, so missing slots become
                                // empty.
                                s74 += (k < elements74.Length ? elements74[k] : "") + "|";
                                s308 += elements308[k] + "|";
                                s309 += elements309[k] + "|";
                                s310 += elements310[k] + "|";
                                s311 += elements311[k] + "|";
                            }
                        }
                        // Lists left empty become NULL.
                        Command.Parameters[0].Value = s74 != null ? s74 : (object)DBNull.Value;
                        Command.Parameters[1].Value = s308 != null ? s308 : (object)DBNull.Value;
                        Command.Parameters[2].Value = s309 != null ? s309 : (object)DBNull.Value;
                        Command.Parameters[3].Value = s310 != null ? s310 : (object)DBNull.Value;
                        Command.Parameters[4].Value = s311 != null ? s311 : (object)DBNull.Value;
                        Command.Parameters[5].Value = row[0];
                        Command.CommandText =
                            "UPDATE " + MapTable("O2218_13") + " SET " +
                            MapColumn("P2218_13_74", Lang) + "=?," +
                            MapColumn("P2218_13_308") + "=?," +
                            MapColumn("P2218_13_309") + "=?," +
                            MapColumn("P2218_13_310") + "=?," +
                            MapColumn("P2218_13_311") + "=? WHERE " +
                            MapColumn("P2218_13_41") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
                else
                {
                    DataTable table = new DataTable();
                    // Mode 2 does the same for O2218_1 rows whose P2218_1_293 list holds the tag.
                    Command.CommandText =
                        "SELECT " + MapColumn("P2218_1_86") + "," + MapColumn("P2218_1_112", Lang) + "," + MapColumn("P2218_1_291") + "," + MapColumn("P2218_1_292") + "," + MapColumn("P2218_1_293") + "," + MapColumn("P2218_1_294") +
                        " FROM " + MapTable("O2218_1") +
                        " WHERE " + MapColumn("P2218_1_293") + " LIKE '%|" + tag.Replace("'", "''") + "|%'";
                    adapter.Fill(table);
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_1_112", MapType("P2218_1_112"));
                    Command.Parameters.Add("@P2218_1_291", MapType("P2218_1_291"));
                    Command.Parameters.Add("@P2218_1_292", MapType("P2218_1_292"));
                    Command.Parameters.Add("@P2218_1_293", MapType("P2218_1_293"));
                    Command.Parameters.Add("@P2218_1_294", MapType("P2218_1_294"));
                    // The key parameter is last, matching the WHERE placeholder.
                    Command.Parameters.Add("@P2218_1_86", MapType("P2218_1_86"));
                    foreach (DataRow row in table.Rows)
                    {
                        string s112 = null;
                        string s291 = null;
                        string s292 = null;
                        string s293 = null;
                        string s294 = null;
                        string[] elements112 = row[1].ToString().Split('|');
                        string[] elements291 = row[2].ToString().Split('|');
                        string[] elements292 = row[3].ToString().Split('|');
                        string[] elements293 = row[4].ToString().Split('|');
                        string[] elements294 = row[5].ToString().Split('|');
                        // Slots are dropped by their position in P2218_1_293.
                        for (int k = 1; k < elements293.Length - 1; k++)
                        {
                            if (elements293[k] != tag)
                            {
                                if (s293 == null)
                                {
                                    s112 = "|";
                                    s291 = "|";
                                    s292 = "|";
                                    s293 = "|";
                                    s294 = "|";
                                }
                                // Guards against a shorter per-language list.
                                s112 += (k < elements112.Length ? elements112[k] : "") + "|";
                                s291 += elements291[k] + "|";
                                s292 += elements292[k] + "|";
                                s293 += elements293[k] + "|";
                                s294 += elements294[k] + "|";
                            }
                        }
                        // If every slot held the deleted tag, all five lists become NULL.
                        Command.Parameters[0].Value = s112 != null ? s112 : (object)DBNull.Value;
                        Command.Parameters[1].Value = s291 != null ? s291 : (object)DBNull.Value;
                        Command.Parameters[2].Value = s292 != null ? s292 : (object)DBNull.Value;
                        Command.Parameters[3].Value = s293 != null ? s293 : (object)DBNull.Value;
                        Command.Parameters[4].Value = s294 != null ? s294 : (object)DBNull.Value;
                        Command.Parameters[5].Value = row[0];
                        Command.CommandText =
                            "UPDATE " + MapTable("O2218_1") + " SET " +
                            MapColumn("P2218_1_112", Lang) + "=?," +
                            MapColumn("P2218_1_291") + "=?," +
                            MapColumn("P2218_1_292") + "=?," +
                            MapColumn("P2218_1_293") + "=?," +
                            MapColumn("P2218_1_294") + "=? WHERE " +
                            MapColumn("P2218_1_86") + "=?";
                        Command.ExecuteNonQuery();
                    }
                }
            }
            // The O2218_8 row is removed last, after every related list has been rewritten. The
            // text is set before the parameters, which is harmless because both are in place
            // before ExecuteNonQuery.
            Command.CommandText = "DELETE FROM " + MapTable("O2218_8") + " WHERE " + MapColumn("P2218_8_213") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_8_213", MapType("P2218_8_213")).Value = id;
            Command.ExecuteNonQuery();
        }
        #endregion

        #region listing methods
        /// <summary>
        /// Returns one page of rows visible in the current Lang, as a DataTable with the same eight
        /// keys Get uses. The query asks for the first page * pageSize rows and the reader skips
        /// the first (page - 1) * pageSize of them. Page 3 with pageSize 10 asks for TOP 30, skips
        /// 20 and keeps 10. A pageSize of -1 gives no TOP and no skipping, so every matching row
        /// comes back.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable table = new DataTable();
            // Columns are typed with MapCSType so that values copied from the reader fit the
            // table's column types.
            table.Columns.Add("P2218_8_212", MapCSType("P2218_8_212"));
            table.Columns.Add("P2218_8_213", MapCSType("P2218_8_213"));
            table.Columns.Add("P2218_8_214", MapCSType("P2218_8_214"));
            table.Columns.Add("P2218_8_215", MapCSType("P2218_8_215"));
            table.Columns.Add("P2218_8_326", MapCSType("P2218_8_326"));
            table.Columns.Add("P2218_8_327", MapCSType("P2218_8_327"));
            table.Columns.Add("P2218_8_328", MapCSType("P2218_8_328"));
            table.Columns.Add("P2218_8_329", MapCSType("P2218_8_329"));

            Command.Parameters.Clear();
            StringBuilder conditionString = new StringBuilder();

            // A caller condition is joined to the language filter with AND. The parentheses keep
            // an OR inside condition from escaping that filter. The builder is then passed to
            // ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                conditionString.Append(" WHERE P2218_8_216 LIKE '%|" + Lang + "|%' AND ");
                conditionString.Append("(" + condition + ")");
                ParseCondition(conditionString, "");
            }
            else
            {
                // With no condition, only rows whose P2218_8_216 list contains |Lang| are
                // returned.
                conditionString.Append(" WHERE " + MapColumn("P2218_8_216") + " LIKE '%|" + Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort))
            {
                // A caller sort goes through ParseSort. Otherwise rows come newest inner id first.
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + MapColumn("P2218_8_213") + " DESC";
            }

            StringBuilder sql = new StringBuilder("SELECT");
            // TOP is added only when both values are positive. Page 0, or a pageSize of -1, leaves
            // the query unlimited.
            if (page > 0 && pageSize > 0)
            {
                sql.Append(" TOP " + page * pageSize);
            }

            sql.Append(" " + MapColumn("P2218_8_212"));
            sql.Append("," + MapColumn("P2218_8_213"));
            sql.Append("," + MapColumn("P2218_8_214", Lang));
            sql.Append("," + MapColumn("P2218_8_215"));
            sql.Append("," + MapColumn("P2218_8_326"));
            sql.Append("," + MapColumn("P2218_8_327"));
            sql.Append("," + MapColumn("P2218_8_328"));
            sql.Append("," + MapColumn("P2218_8_329"));
            sql.Append(" FROM " + MapTable("O2218_8"));
            sql.Append(conditionString + sort);

            int matchCount = 0;
            int rowCount = 0;
            // For page 0 and pageSize 10 this is -10, so nothing is skipped and the first 10 rows
            // are kept by the stop check below.
            int skipCount = (page - 1) * pageSize;
            Command.CommandText = sql.ToString();
            DataReader = Command.ExecuteReader();

            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the stop check, so every row read
                // is kept.
                if (pageSize != -1)
                {
                    if (matchCount < skipCount)
                    {
                        matchCount++;
                        continue;
                    }
                    else if (rowCount == pageSize)
                    {
                        // Once pageSize rows have been taken, the rest of the result is left
                        // unread and the reader is closed below.
                        break;
                    }
                }
                DataRow row = table.NewRow();
                int index = 0;

                row["P2218_8_212"] = DataReader[index++];
                row["P2218_8_213"] = DataReader[index++];
                row["P2218_8_214"] = DataReader[index++];
                row["P2218_8_215"] = DataReader[index++];
                row["P2218_8_326"] = DataReader[index++];
                row["P2218_8_327"] = DataReader[index++];
                // Same fallback as in Get: a row with no tag shows its inner id in the tag column.
                row["P2218_8_328"] = DataReader[index] == DBNull.Value ? DataReader[1] : DataReader[index];
                index++;
                row["P2218_8_329"] = DataReader[index++];

                table.Rows.Add(row);
                rowCount++;
            }

            DataReader.Close();
            return table;
        }
        /// <summary>
        /// Counts rows with the same language and condition filter that List builds, so the total
        /// matches what List pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder conditionString = new StringBuilder();

            if (!string.IsNullOrEmpty(condition))
            {
                conditionString.Append(" WHERE P2218_8_216 LIKE '%|" + Lang + "|%' AND ");
                conditionString.Append("(" + condition + ")");
                ParseCondition(conditionString, "");
            }
            else
            {
                conditionString.Append(" WHERE " + MapColumn("P2218_8_216") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_8") + conditionString;
            // COUNT(*) always returns one row, so the scalar is converted directly to int.
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        #endregion

        #region special getter/setter methods
        /// <summary>
        /// Adds one to P2218_8_215 inside the UPDATE itself, so the old value is never read into
        /// code. An unknown id updates no rows.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_8_213", MapType("P2218_8_213")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O2218_8") + " SET " + MapColumn("P2218_8_215") + "=" + MapColumn("P2218_8_215") + "+1 WHERE " + MapColumn("P2218_8_213") + "=?";
            Command.ExecuteNonQuery();
        }
        public int GetHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_8_213", MapType("P2218_8_213")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_8_215") + " FROM " + MapTable("O2218_8") + " WHERE " + MapColumn("P2218_8_213") + "=?";
            // Convert.ToInt32 turns the null that an unknown id produces into 0.
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        #endregion

        /// <summary>
        /// Explicit IDalBase implementation that forwards both get and set to OleDbBase's
        /// CheckRight, so access through the interface reads and writes the same base state.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get
            {
                return base.CheckRight;
            }
            set
            {
                base.CheckRight = value;
            }
        }
    }
}
