/*
 * Reads and writes rows of the O1998_14 table through one OleDb command shared on the base class,
 * and keeps the pipe-delimited lists in the O1998_8 and O1998_5 tables in step when an O1998_14
 * row changes or is removed. Each method clears base.Command.Parameters before adding its own, and
 * because OleDb binds parameters by position, each parameter list is built in the order of the "?"
 * marks in the SQL it runs. Get and List return the name column of the current base.Lang and fall
 * back to P1998_14_181 when P1998_14_278 is DBNull. Modify and Delete look up the row's
 * P1998_14_278 value (or the id) to find matching slots in the other two tables, rewrite those
 * rows first, and only then update or delete the O1998_14 row. P1998_14_184 holds a "|lang|" list
 * that Add starts, Modify extends, and List and GetRecordCount filter on.
 */
using System.Data.OleDb;
namespace QuanoRen.MovieModule.OleDb
{
    using QuanoRen.MovieModule.Dal;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Get and List keep their open reader in base.DataReader and close it before returning, so the
    /// shared command is free for the next call.
    /// </summary>
    public class Tag : OleDbBase, ITag, IDalBase
    {
        /// <summary>
        /// Returns the P1998_14_181 value of the row whose P1998_14_180 equals guid, or 0 when no
        /// row matches.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_180", base.MapType("P1998_14_180")).Value = guid;
            // The single "?" takes the one parameter added just above.
            base.Command.CommandText = "SELECT " + base.MapColumn("P1998_14_181") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_180") + "=?";
            object innerIDObject = base.Command.ExecuteScalar();
            if (innerIDObject == null)
            {
                // ExecuteScalar yields null when the query returns no rows, so 0 stands for "no
                // such row".
                return 0;
            }
            // The unboxing cast only succeeds if the provider hands the column back as an Int32;
            // any other numeric type throws InvalidCastException.
            return (int) innerIDObject;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: finds the row by P1998_14_181 and returns its
        /// P1998_14_180, with Guid.Empty standing for no row.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1998_14_180") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=?";
            object guidObject = base.Command.ExecuteScalar();
            // Null here means no row matched id.
            if (guidObject == null)
            {
                return Guid.Empty;
            }
            return (Guid) guidObject;
        }

        /// <summary>
        /// Looks a row up by one of three keys and returns its eight columns keyed by their
        /// unsuffixed names, or null. A string is first tried against P1998_14_278; if no row has
        /// it, the string is re-read as a GUID for P1998_14_180 or as a digit string for
        /// P1998_14_181. A Guid goes straight to P1998_14_180, and any other id goes to
        /// P1998_14_181.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            // TOP 1 keeps each of the two queries below to at most one row.
            StringBuilder builder = new StringBuilder("SELECT TOP 1");
            builder.Append(" " + base.MapColumn("P1998_14_180"));
            builder.Append("," + base.MapColumn("P1998_14_181"));
            // Only the name column of the current base.Lang is selected.
            builder.Append("," + base.MapColumn("P1998_14_182", base.Lang));
            builder.Append("," + base.MapColumn("P1998_14_183"));
            builder.Append("," + base.MapColumn("P1998_14_276"));
            builder.Append("," + base.MapColumn("P1998_14_277"));
            builder.Append("," + base.MapColumn("P1998_14_278"));
            builder.Append("," + base.MapColumn("P1998_14_279"));
            builder.Append(" FROM " + base.MapTable("O1998_14"));
            // Stays false for ids that are not strings, so those skip the P1998_14_278 attempt and
            // go straight to the second query.
            bool found = false;
            if (id is string)
            {
                // The WHERE is joined onto a copy of the text, not appended to builder, so builder
                // is still the bare SELECT when the second query adds its own WHERE.
                base.Command.CommandText = builder + " WHERE " + base.MapColumn("P1998_14_278") + "=?";
                base.Command.Parameters.Clear();
                base.Command.Parameters.Add("@P1998_14_278", base.MapType("P1998_14_278")).Value = id;
                base.DataReader = base.Command.ExecuteReader();
                found = base.DataReader.HasRows;
                if (!found)
                {
                    // The reader has to be closed before the same command can open another one in
                    // the block below.
                    base.DataReader.Close();
                    // Matches 32 hex digits with optional hyphens between the groups and optional
                    // braces, as Guid.ToString() produces; such a string becomes a Guid so the
                    // next block searches P1998_14_180.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        // A string that is neither GUID-shaped nor all digits, such as "abc",
                        // cannot match the other keys, so the method returns null after one query.
                        // A digit string such as "42" falls through unchanged and is sent as the
                        // P1998_14_181 value.
                        return null;
                    }
                }
            }
            // Reached for every non-string id, and for a string that found no row under
            // P1998_14_278.
            if (!found)
            {
                if (id is System.Guid)
                {
                    builder.Append(" WHERE " + base.MapColumn("P1998_14_180") + "=?");
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1998_14_180", base.MapType("P1998_14_180")).Value = id;
                }
                else
                {
                    builder.Append(" WHERE " + base.MapColumn("P1998_14_181") + "=?");
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
                }
                base.Command.CommandText = builder.ToString();
                base.DataReader = base.Command.ExecuteReader();
                // No row under the second key either, so the reader is closed and null is
                // returned.
                if (!base.DataReader.HasRows)
                {
                    base.DataReader.Close();
                    return null;
                }
            }
            // Only the first row is read; it comes from whichever of the two queries found a row.
            base.DataReader.Read();
            int index = 0;
            // index walks the columns in the SELECT's order, so adding or moving a column above
            // means shifting these reads too.
            dictionary["P1998_14_180"] = base.DataReader[index++];
            dictionary["P1998_14_181"] = base.DataReader[index++];
            // Filled from the current language's name column but stored under the plain key,
            // whereas Modify expects a name change under "P1998_14_182" plus the language.
            dictionary["P1998_14_182"] = base.DataReader[index++];
            dictionary["P1998_14_183"] = base.DataReader[index++];
            dictionary["P1998_14_276"] = base.DataReader[index++];
            dictionary["P1998_14_277"] = base.DataReader[index++];
            // When P1998_14_278 is DBNull, the P1998_14_181 value in column 1 is returned in its
            // place, so callers get a non-null value for this key; List does the same.
            dictionary["P1998_14_278"] = (base.DataReader[index] == DBNull.Value) ? base.DataReader[1] : base.DataReader[index];
            index++;
            dictionary["P1998_14_279"] = base.DataReader[index++];
            // Closed here so that the next call on the shared command can open its own reader.
            base.DataReader.Close();
            return dictionary;
        }

        /// <summary>
        /// Inserts a new row from item after setting P1998_14_184 to the current language as a
        /// one-entry list, e.g. "|en|" when base.Lang is "en". item is changed in place and must
        /// not already hold P1998_14_184, since Dictionary.Add throws ArgumentException on a
        /// duplicate key.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            base.Command.Parameters.Clear();
            item.Add("P1998_14_184", "|" + base.Lang + "|");
            StringBuilder fields = new StringBuilder();
            StringBuilder args = new StringBuilder();
            // Whatever PrepareParameters writes into fields and args is used as the column list
            // and the VALUES list of the INSERT below.
            base.PrepareParameters(fields, args, item);
            base.Command.CommandText = "INSERT INTO " + base.MapTable("O1998_14") + "(" + fields + ") VALUES(" + args + ")";
            base.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Applies changes to the O1998_14 row whose P1998_14_181 is id, after first rewriting the
        /// matching rows in O1998_8 (pass 0) and O1998_5 (pass 1). Those rows keep parallel
        /// pipe-delimited lists. In each, the slot whose P1998_8_250 (or P1998_5_267) entry equals
        /// this row's P1998_14_278 value gets the new values, and every other slot is copied
        /// unchanged. Only the keys P1998_14_182+Lang, P1998_14_276, 277, 278 and 279 reach those
        /// tables; the whole changes dictionary goes to O1998_14.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Two passes run the same steps: 0 handles O1998_8 and 1 handles O1998_5, and only the
            // table and column names differ.
            for (int tableIndex = 0; tableIndex < 2; tableIndex++)
            {
                // Clearing at the start of each pass means Parameters.Count below counts only this
                // pass's changes.
                base.Command.Parameters.Clear();
                string set = null;
                string columns = null;
                string newList = null;
                if (tableIndex == 0)
                {
                    // The key and the list column come first so that row[0] and row[1] in the loop
                    // below are the row key and the list to search; each present change then
                    // appends its own column.
                    columns = base.MapColumn("P1998_8_127") + "," + base.MapColumn("P1998_8_250");
                    // The name change is looked up under the key with the language appended, e.g.
                    // "P1998_14_182en", and only the current language's name column is touched.
                    if (changes.ContainsKey("P1998_14_182" + base.Lang))
                    {
                        // Parameters are added in the same order as the "?" marks joined into set,
                        // because OleDb matches them by position and not by name.
                        base.Command.Parameters.Add("@P1998_8_162", base.MapType("P1998_8_162")).Value = changes["P1998_14_182" + base.Lang];
                        columns = columns + "," + base.MapColumn("P1998_8_162", base.Lang);
                        set = base.MapColumn("P1998_8_162", base.Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_276"))
                    {
                        base.Command.Parameters.Add("@P1998_8_248", base.MapType("P1998_8_248")).Value = changes["P1998_14_276"];
                        columns = columns + "," + base.MapColumn("P1998_8_248");
                        // set starts null, so a comma is put only before the second and later
                        // assignments.
                        if (set != null)
                        {
                            set = set + ",";
                        }
                        set = set + base.MapColumn("P1998_8_248") + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_277"))
                    {
                        base.Command.Parameters.Add("@P1998_8_249", base.MapType("P1998_8_249")).Value = changes["P1998_14_277"];
                        columns = columns + "," + base.MapColumn("P1998_8_249");
                        if (set != null)
                        {
                            set = set + ",";
                        }
                        set = set + base.MapColumn("P1998_8_249") + "=?";
                    }
                    // P1998_8_250 is not appended to columns here because it is already the second
                    // column.
                    if (changes.ContainsKey("P1998_14_278"))
                    {
                        base.Command.Parameters.Add("@P1998_8_250", base.MapType("P1998_8_250")).Value = changes["P1998_14_278"];
                        if (set != null)
                        {
                            set = set + ",";
                        }
                        set = set + base.MapColumn("P1998_8_250") + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_279"))
                    {
                        base.Command.Parameters.Add("@P1998_8_251", base.MapType("P1998_8_251")).Value = changes["P1998_14_279"];
                        columns = columns + "," + base.MapColumn("P1998_8_251");
                        if (set != null)
                        {
                            set = set + ",";
                        }
                        set = set + base.MapColumn("P1998_8_251") + "=?";
                    }
                    // When changes holds none of the keys above, no parameter was added and this
                    // table is left alone.
                    if (base.Command.Parameters.Count > 0)
                    {
                        // Reads this row's P1998_14_278 value, the token that O1998_8 rows carry
                        // in their P1998_8_250 list.
                        base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1998_14_278") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=" + id;
                        string tagPageID = Convert.ToString(base.Command.ExecuteScalar());
                        // Convert.ToString turns both a missing row (null) and DBNull into "", and
                        // then the id itself, e.g. "42", is the token searched for, matching the
                        // fallback in Get and List.
                        if (tagPageID == "")
                        {
                            tagPageID = id.ToString();
                        }
                        // The adapter runs base.Command, so it uses whatever CommandText is set
                        // just before Fill.
                        OleDbDataAdapter adapter = new OleDbDataAdapter();
                        adapter.SelectCommand = base.Command;
                        DataTable table = new DataTable();
                        // Wrapping the token in pipes keeps "|12|" from matching inside "|112|";
                        // quotes are doubled because the token is written into the SQL text
                        // instead of being passed as a parameter.
                        base.Command.CommandText = "SELECT " + columns + " FROM " + base.MapTable("O1998_8") + " WHERE " + base.MapColumn("P1998_8_250") + " LIKE '%|" + tagPageID.Replace("'", "''") + "|%'";
                        adapter.Fill(table);
                        // The row key parameter goes after all the SET parameters, to match the
                        // final "?" in the UPDATE's WHERE; its value is set per row.
                        base.Command.Parameters.Add("@P1998_8_127", base.MapType("P1998_8_127"));
                        foreach (DataRow row in table.Rows)
                        {
                            int index = 0;
                            newList = null;
                            string[] entries = null;
                            // Lists hold a pipe before and after each entry, so "|7|12|9|" splits
                            // into "", "7", "12", "9", "" and the loop bounds skip the empty first
                            // and last parts.
                            entries = row[1].ToString().Split(new char[] { '|' });
                            for (int i = 1; i < (entries.Length - 1); i++)
                            {
                                // index records the token's slot: with "|7|12|9|" and token "12",
                                // index becomes 2, and that slot is the one changed in every other
                                // list of this row.
                                if (entries[i] == tagPageID)
                                {
                                    index = i;
                                }
                                if (newList == null)
                                {
                                    newList = "|";
                                }
                                // The matching slot is replaced in the same iteration that found
                                // it; with a new P1998_14_278 value of "30", "|7|12|9|" becomes
                                // "|7|30|9|".
                                if ((index == i) && changes.ContainsKey("P1998_14_278"))
                                {
                                    newList = newList + changes["P1998_14_278"] + "|";
                                }
                                else
                                {
                                    newList = newList + entries[i] + "|";
                                }
                            }
                            if (changes.ContainsKey("P1998_14_278"))
                            {
                                // Set only when the P1998_8_250 parameter was added above, so the
                                // SET clause lists the same columns as the parameters.
                                base.Command.Parameters["@P1998_8_250"].Value = newList;
                            }
                            if (changes.ContainsKey("P1998_14_182" + base.Lang))
                            {
                                newList = null;
                                // Surrounding square brackets are trimmed from MapColumn's result
                                // to get the name the DataTable gave the column when the adapter
                                // filled it.
                                entries = row[base.MapColumn("P1998_8_162", base.Lang).TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                // Rebuilds the name list slot by slot and puts the new name at
                                // index; with index 2, "|A|B|C|" and new name "X" become
                                // "|A|X|C|". If the token was not found, index stays 0 and no slot
                                // changes, because the loop starts at 1.
                                for (int j = 1; j < (entries.Length - 1); j++)
                                {
                                    if (newList == null)
                                    {
                                        newList = "|";
                                    }
                                    if (index == j)
                                    {
                                        newList = newList + changes["P1998_14_182" + base.Lang] + "|";
                                    }
                                    else
                                    {
                                        newList = newList + entries[j] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_8_162"].Value = newList;
                            }
                            if (changes.ContainsKey("P1998_14_276"))
                            {
                                newList = null;
                                entries = row[base.MapColumn("P1998_8_248").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                // Same slot replacement for P1998_8_248, using the position found
                                // in the P1998_8_250 list.
                                for (int k = 1; k < (entries.Length - 1); k++)
                                {
                                    if (newList == null)
                                    {
                                        newList = "|";
                                    }
                                    if (index == k)
                                    {
                                        newList = newList + changes["P1998_14_276"] + "|";
                                    }
                                    else
                                    {
                                        newList = newList + entries[k] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_8_248"].Value = newList;
                            }
                            if (changes.ContainsKey("P1998_14_277"))
                            {
                                newList = null;
                                entries = row[base.MapColumn("P1998_8_249").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                // Same slot replacement for P1998_8_249.
                                for (int m = 1; m < (entries.Length - 1); m++)
                                {
                                    if (newList == null)
                                    {
                                        newList = "|";
                                    }
                                    if (index == m)
                                    {
                                        newList = newList + changes["P1998_14_277"] + "|";
                                    }
                                    else
                                    {
                                        newList = newList + entries[m] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_8_249"].Value = newList;
                            }
                            if (changes.ContainsKey("P1998_14_279"))
                            {
                                newList = null;
                                entries = row[base.MapColumn("P1998_8_251").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                // Same slot replacement for P1998_8_251.
                                for (int n = 1; n < (entries.Length - 1); n++)
                                {
                                    if (newList == null)
                                    {
                                        newList = "|";
                                    }
                                    if (index == n)
                                    {
                                        newList = newList + changes["P1998_14_279"] + "|";
                                    }
                                    else
                                    {
                                        newList = newList + entries[n] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_8_251"].Value = newList;
                            }
                            // The last parameter is the @P1998_8_127 key added before the loop, so
                            // this UPDATE touches only this row.
                            base.Command.Parameters[base.Command.Parameters.Count - 1].Value = row[0];
                            // set names only the columns that changed, in the order their
                            // parameters were added.
                            base.Command.CommandText = "UPDATE " + base.MapTable("O1998_8") + " SET " + set + " WHERE " + base.MapColumn("P1998_8_127") + "=?";
                            base.Command.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // Second pass: the same steps for O1998_5, with key P1998_5_38 and P1998_5_267
                    // as the list that is searched for the token.
                    columns = base.MapColumn("P1998_5_38") + "," + base.MapColumn("P1998_5_267");
                    if (changes.ContainsKey("P1998_14_182" + base.Lang))
                    {
                        base.Command.Parameters.Add("@P1998_5_71", base.MapType("P1998_5_71")).Value = changes["P1998_14_182" + base.Lang];
                        columns = columns + "," + base.MapColumn("P1998_5_71", base.Lang);
                        set = base.MapColumn("P1998_5_71", base.Lang) + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_276"))
                    {
                        base.Command.Parameters.Add("@P1998_5_265", base.MapType("P1998_5_265")).Value = changes["P1998_14_276"];
                        columns = columns + "," + base.MapColumn("P1998_5_265");
                        if (set != null)
                        {
                            set = set + ",";
                        }
                        set = set + base.MapColumn("P1998_5_265") + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_277"))
                    {
                        base.Command.Parameters.Add("@P1998_5_266", base.MapType("P1998_5_266")).Value = changes["P1998_14_277"];
                        columns = columns + "," + base.MapColumn("P1998_5_266");
                        if (set != null)
                        {
                            set = set + ",";
                        }
                        set = set + base.MapColumn("P1998_5_266") + "=?";
                    }
                    // P1998_5_267 is already the second column, so it is not appended to columns.
                    if (changes.ContainsKey("P1998_14_278"))
                    {
                        base.Command.Parameters.Add("@P1998_5_267", base.MapType("P1998_5_267")).Value = changes["P1998_14_278"];
                        if (set != null)
                        {
                            set = set + ",";
                        }
                        set = set + base.MapColumn("P1998_5_267") + "=?";
                    }
                    if (changes.ContainsKey("P1998_14_279"))
                    {
                        base.Command.Parameters.Add("@P1998_5_268", base.MapType("P1998_5_268")).Value = changes["P1998_14_279"];
                        columns = columns + "," + base.MapColumn("P1998_5_268");
                        if (set != null)
                        {
                            set = set + ",";
                        }
                        set = set + base.MapColumn("P1998_5_268") + "=?";
                    }
                    if (base.Command.Parameters.Count > 0)
                    {
                        // Same token lookup as in the first pass.
                        base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1998_14_278") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=" + id;
                        string tagPageID = Convert.ToString(base.Command.ExecuteScalar());
                        if (tagPageID == "")
                        {
                            tagPageID = id.ToString();
                        }
                        OleDbDataAdapter adapter = new OleDbDataAdapter();
                        adapter.SelectCommand = base.Command;
                        DataTable personTable = new DataTable();
                        // Rows of O1998_5 are found by the pipe-wrapped token in P1998_5_267, as
                        // in the first pass.
                        base.Command.CommandText = "SELECT " + columns + " FROM " + base.MapTable("O1998_5") + " WHERE " + base.MapColumn("P1998_5_267") + " LIKE '%|" + tagPageID.Replace("'", "''") + "|%'";
                        adapter.Fill(personTable);
                        // The key goes last to line up with the WHERE "?" of the UPDATE below.
                        base.Command.Parameters.Add("@P1998_5_38", base.MapType("P1998_5_38"));
                        foreach (DataRow personRow in personTable.Rows)
                        {
                            int index = 0;
                            newList = null;
                            string[] entries = null;
                            // personRow[1] is the P1998_5_267 list; index found here is used for
                            // each other list of the row.
                            entries = personRow[1].ToString().Split(new char[] { '|' });
                            for (int i = 1; i < (entries.Length - 1); i++)
                            {
                                if (entries[i] == tagPageID)
                                {
                                    index = i;
                                }
                                if (newList == null)
                                {
                                    newList = "|";
                                }
                                // Replaces the token's slot when a new P1998_14_278 value was
                                // given.
                                if ((index == i) && changes.ContainsKey("P1998_14_278"))
                                {
                                    newList = newList + changes["P1998_14_278"] + "|";
                                }
                                else
                                {
                                    newList = newList + entries[i] + "|";
                                }
                            }
                            if (changes.ContainsKey("P1998_14_278"))
                            {
                                base.Command.Parameters["@P1998_5_267"].Value = newList;
                            }
                            if (changes.ContainsKey("P1998_14_182" + base.Lang))
                            {
                                newList = null;
                                // The brackets are trimmed to match the DataTable's column name,
                                // as in the first pass.
                                entries = personRow[base.MapColumn("P1998_5_71", base.Lang).TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int k = 1; k < (entries.Length - 1); k++)
                                {
                                    if (newList == null)
                                    {
                                        newList = "|";
                                    }
                                    if (index == k)
                                    {
                                        newList = newList + changes["P1998_14_182" + base.Lang] + "|";
                                    }
                                    else
                                    {
                                        newList = newList + entries[k] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_5_71"].Value = newList;
                            }
                            if (changes.ContainsKey("P1998_14_276"))
                            {
                                newList = null;
                                entries = personRow[base.MapColumn("P1998_5_265").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int m = 1; m < (entries.Length - 1); m++)
                                {
                                    if (newList == null)
                                    {
                                        newList = "|";
                                    }
                                    if (index == m)
                                    {
                                        newList = newList + changes["P1998_14_276"] + "|";
                                    }
                                    else
                                    {
                                        newList = newList + entries[m] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_5_265"].Value = newList;
                            }
                            if (changes.ContainsKey("P1998_14_277"))
                            {
                                newList = null;
                                entries = personRow[base.MapColumn("P1998_5_266").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int n = 1; n < (entries.Length - 1); n++)
                                {
                                    if (newList == null)
                                    {
                                        newList = "|";
                                    }
                                    if (index == n)
                                    {
                                        newList = newList + changes["P1998_14_277"] + "|";
                                    }
                                    else
                                    {
                                        newList = newList + entries[n] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_5_266"].Value = newList;
                            }
                            if (changes.ContainsKey("P1998_14_279"))
                            {
                                newList = null;
                                entries = personRow[base.MapColumn("P1998_5_268").TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })].ToString().Split(new char[] { '|' });
                                for (int j = 1; j < (entries.Length - 1); j++)
                                {
                                    if (newList == null)
                                    {
                                        newList = "|";
                                    }
                                    if (index == j)
                                    {
                                        newList = newList + changes["P1998_14_279"] + "|";
                                    }
                                    else
                                    {
                                        newList = newList + entries[j] + "|";
                                    }
                                }
                                base.Command.Parameters["@P1998_5_268"].Value = newList;
                            }
                            // The final parameter is the @P1998_5_38 key, set to this row's key.
                            base.Command.Parameters[base.Command.Parameters.Count - 1].Value = personRow[0];
                            base.Command.CommandText = "UPDATE " + base.MapTable("O1998_5") + " SET " + set + " WHERE " + base.MapColumn("P1998_5_38") + "=?";
                            base.Command.ExecuteNonQuery();
                        }
                    }
                }
            }
            // With both other tables rewritten, the O1998_14 row itself is updated.
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1998_14_184") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=?";
            // P1998_14_184 lists the languages the row has content in; null or DBNull comes back
            // as "".
            string langs = Convert.ToString(base.Command.ExecuteScalar());
            // The pipes around the code keep one language from matching inside another; when it is
            // missing it is appended, e.g. "|en|" with base.Lang "fr" becomes "|en|fr|".
            if (!langs.Contains("|" + base.Lang + "|"))
            {
                // Like Add, this changes the caller's dictionary and throws if changes already
                // holds P1998_14_184.
                changes.Add("P1998_14_184", langs + base.Lang + "|");
            }
            StringBuilder cmdText = new StringBuilder("UPDATE " + base.MapTable("O1998_14") + " SET ");
            base.Command.Parameters.Clear();
            // The SET text goes into cmdText; the key parameter is added only afterwards so that
            // it lines up with the WHERE's "?".
            base.PrepareParameters(cmdText, changes);
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = cmdText + " WHERE " + base.MapColumn("P1998_14_181") + "=?";
            base.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the row whose P1998_14_181 is id after cutting its slot out of each matching row
        /// in O1998_8 and O1998_5. Unlike Modify, which replaces one slot, this drops the slot from
        /// the searched list and from each parallel list, including the name list of each language,
        /// so the lists stay the same length.
        /// </summary>
        public void Delete(int id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = "SELECT TOP 1 " + base.MapColumn("P1998_14_278") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=" + id;
            // Same token lookup as in Modify: the row's P1998_14_278, or the id as text when that
            // is empty.
            string tagPageID = Convert.ToString(base.Command.ExecuteScalar());
            if (tagPageID == "")
            {
                tagPageID = id.ToString();
            }
            OleDbDataAdapter adapter = new OleDbDataAdapter();
            adapter.SelectCommand = base.Command;
            // Collects each language code in Manager.Languages other than the current one; their
            // name columns are selected and rewritten along with the current language's.
            List<string> otherLangs = new List<string>();
            foreach (DataRow languageRow in base.Manager.Languages.Rows)
            {
                if (languageRow["P2131_4_65"].ToString() != base.Lang)
                    otherLangs.Add(languageRow["P2131_4_65"].ToString());
            }
            // Pass 0 rewrites O1998_8, pass 1 rewrites O1998_5.
            for (int tableIndex = 0; tableIndex < 2; tableIndex++)
            {
                if (tableIndex == 0)
                {
                    DataTable table = new DataTable();
                    // The loop relies on this column order: row[0] key, row[1] current name list,
                    // row[2] to row[5] the P1998_8_248, 249, 250 and 251 lists, then from row[6]
                    // one name list per entry of otherLangs.
                    base.Command.CommandText = "SELECT " + base.MapColumn("P1998_8_127") + "," + base.MapColumn("P1998_8_162", base.Lang) + "," + base.MapColumn("P1998_8_248") + "," + base.MapColumn("P1998_8_249") + "," + base.MapColumn("P1998_8_250") + "," + base.MapColumn("P1998_8_251") + OtherNameColumns("P1998_8_162", otherLangs, "") + " FROM " + base.MapTable("O1998_8") + " WHERE " + base.MapColumn("P1998_8_250") + " LIKE '%|" + tagPageID.Replace("'", "''") + "|%'";
                    adapter.Fill(table);
                    // Parameters are added once per pass in SET order: the current name, the four
                    // lists, the other languages' names, and the key last. Only their values
                    // change per row.
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1998_8_162", base.MapType("P1998_8_162"));
                    base.Command.Parameters.Add("@P1998_8_248", base.MapType("P1998_8_248"));
                    base.Command.Parameters.Add("@P1998_8_249", base.MapType("P1998_8_249"));
                    base.Command.Parameters.Add("@P1998_8_250", base.MapType("P1998_8_250"));
                    base.Command.Parameters.Add("@P1998_8_251", base.MapType("P1998_8_251"));
                    foreach (string otherLang in otherLangs)
                        base.Command.Parameters.Add("@P1998_8_162" + otherLang, base.MapType("P1998_8_162"));
                    base.Command.Parameters.Add("@P1998_8_127", base.MapType("P1998_8_127"));
                    foreach (DataRow row in table.Rows)
                    {
                        string newNames = null;
                        string newGenerates = null;
                        string newTemplates = null;
                        string newPageIDs = null;
                        string newExtensions = null;
                        // The current name list may have fewer slots than the P1998_8_250 list;
                        // resizing fills the gap with nulls, which join into the new list as empty
                        // entries instead of throwing IndexOutOfRangeException.
                        string[] names = row[1].ToString().Split(new char[] { '|' });
                        if (names.Length < row[4].ToString().Split(new char[] { '|' }).Length)
                            Array.Resize(ref names, row[4].ToString().Split(new char[] { '|' }).Length);
                        string[] generates = row[2].ToString().Split(new char[] { '|' });
                        string[] templates = row[3].ToString().Split(new char[] { '|' });
                        string[] pageIDs = row[4].ToString().Split(new char[] { '|' });
                        string[] extensions = row[5].ToString().Split(new char[] { '|' });
                        // Every slot except the token's is copied; with pageIDs "|7|12|9|", names
                        // "|A|B|C|" and token "12", the names become "|A|C|".
                        for (int i = 1; i < (pageIDs.Length - 1); i++)
                        {
                            if (pageIDs[i] != tagPageID)
                            {
                                // The lists are started only when a slot is kept, so a row whose
                                // only slot was the token leaves them null.
                                if (newPageIDs == null)
                                {
                                    newNames = "|";
                                    newGenerates = "|";
                                    newTemplates = "|";
                                    newPageIDs = "|";
                                    newExtensions = "|";
                                }
                                newNames = newNames + names[i] + "|";
                                newGenerates = newGenerates + generates[i] + "|";
                                newTemplates = newTemplates + templates[i] + "|";
                                newPageIDs = newPageIDs + pageIDs[i] + "|";
                                newExtensions = newExtensions + extensions[i] + "|";
                            }
                        }
                        // A list with no slots left is stored as DBNull rather than as an empty
                        // string.
                        base.Command.Parameters[0].Value = (newNames != null) ? (object) newNames : DBNull.Value;
                        base.Command.Parameters[1].Value = (newGenerates != null) ? (object) newGenerates : DBNull.Value;
                        base.Command.Parameters[2].Value = (newTemplates != null) ? (object) newTemplates : DBNull.Value;
                        base.Command.Parameters[3].Value = (newPageIDs != null) ? (object) newPageIDs : DBNull.Value;
                        base.Command.Parameters[4].Value = (newExtensions != null) ? (object) newExtensions : DBNull.Value;
                        // The other languages' parameters sit at positions 5 onward and their
                        // columns at row[6] onward, both in otherLangs order.
                        for (int k = 0; k < otherLangs.Count; k++)
                            base.Command.Parameters[5 + k].Value = RemoveTagNames(row[6 + k], pageIDs, tagPageID);
                        base.Command.Parameters["@P1998_8_127"].Value = row[0];
                        // OtherNameColumns with "=?" appends the other languages' assignments in
                        // the same order in which their parameters were added.
                        base.Command.CommandText = "UPDATE " + base.MapTable("O1998_8") + " SET " + base.MapColumn("P1998_8_162", base.Lang) + "=?," + base.MapColumn("P1998_8_248") + "=?," + base.MapColumn("P1998_8_249") + "=?," + base.MapColumn("P1998_8_250") + "=?," + base.MapColumn("P1998_8_251") + "=?" + OtherNameColumns("P1998_8_162", otherLangs, "=?") + " WHERE " + base.MapColumn("P1998_8_127") + "=?";
                        base.Command.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Second pass: the same slot removal for O1998_5, whose key is P1998_5_38 and
                    // whose searched list is P1998_5_267.
                    DataTable personTable = new DataTable();
                    base.Command.CommandText = "SELECT " + base.MapColumn("P1998_5_38") + "," + base.MapColumn("P1998_5_71", base.Lang) + "," + base.MapColumn("P1998_5_265") + "," + base.MapColumn("P1998_5_266") + "," + base.MapColumn("P1998_5_267") + "," + base.MapColumn("P1998_5_268") + OtherNameColumns("P1998_5_71", otherLangs, "") + " FROM " + base.MapTable("O1998_5") + " WHERE " + base.MapColumn("P1998_5_267") + " LIKE '%|" + tagPageID.Replace("'", "''") + "|%'";
                    adapter.Fill(personTable);
                    base.Command.Parameters.Clear();
                    base.Command.Parameters.Add("@P1998_5_71", base.MapType("P1998_5_71"));
                    base.Command.Parameters.Add("@P1998_5_265", base.MapType("P1998_5_265"));
                    base.Command.Parameters.Add("@P1998_5_266", base.MapType("P1998_5_266"));
                    base.Command.Parameters.Add("@P1998_5_267", base.MapType("P1998_5_267"));
                    base.Command.Parameters.Add("@P1998_5_268", base.MapType("P1998_5_268"));
                    foreach (string otherLang in otherLangs)
                        base.Command.Parameters.Add("@P1998_5_71" + otherLang, base.MapType("P1998_5_71"));
                    base.Command.Parameters.Add("@P1998_5_38", base.MapType("P1998_5_38"));
                    foreach (DataRow personRow in personTable.Rows)
                    {
                        string newNames = null;
                        string newGenerates = null;
                        string newTemplates = null;
                        string newPageIDs = null;
                        string newExtensions = null;
                        string[] names = personRow[1].ToString().Split(new char[] { '|' });
                        // Same padding of the current name list as in the first pass.
                        if (names.Length < personRow[4].ToString().Split(new char[] { '|' }).Length)
                            Array.Resize(ref names, personRow[4].ToString().Split(new char[] { '|' }).Length);
                        string[] generates = personRow[2].ToString().Split(new char[] { '|' });
                        string[] templates = personRow[3].ToString().Split(new char[] { '|' });
                        string[] pageIDs = personRow[4].ToString().Split(new char[] { '|' });
                        string[] extensions = personRow[5].ToString().Split(new char[] { '|' });
                        for (int j = 1; j < (pageIDs.Length - 1); j++)
                        {
                            if (pageIDs[j] != tagPageID)
                            {
                                if (newPageIDs == null)
                                {
                                    newNames = "|";
                                    newGenerates = "|";
                                    newTemplates = "|";
                                    newPageIDs = "|";
                                    newExtensions = "|";
                                }
                                newNames = newNames + names[j] + "|";
                                newGenerates = newGenerates + generates[j] + "|";
                                newTemplates = newTemplates + templates[j] + "|";
                                newPageIDs = newPageIDs + pageIDs[j] + "|";
                                newExtensions = newExtensions + extensions[j] + "|";
                            }
                        }
                        base.Command.Parameters[0].Value = (newNames != null) ? (object) newNames : DBNull.Value;
                        base.Command.Parameters[1].Value = (newGenerates != null) ? (object) newGenerates : DBNull.Value;
                        base.Command.Parameters[2].Value = (newTemplates != null) ? (object) newTemplates : DBNull.Value;
                        base.Command.Parameters[3].Value = (newPageIDs != null) ? (object) newPageIDs : DBNull.Value;
                        base.Command.Parameters[4].Value = (newExtensions != null) ? (object) newExtensions : DBNull.Value;
                        for (int k = 0; k < otherLangs.Count; k++)
                            base.Command.Parameters[5 + k].Value = RemoveTagNames(personRow[6 + k], pageIDs, tagPageID);
                        base.Command.Parameters["@P1998_5_38"].Value = personRow[0];
                        base.Command.CommandText = "UPDATE " + base.MapTable("O1998_5") + " SET " + base.MapColumn("P1998_5_71", base.Lang) + "=?," + base.MapColumn("P1998_5_265") + "=?," + base.MapColumn("P1998_5_266") + "=?," + base.MapColumn("P1998_5_267") + "=?," + base.MapColumn("P1998_5_268") + "=?" + OtherNameColumns("P1998_5_71", otherLangs, "=?") + " WHERE " + base.MapColumn("P1998_5_38") + "=?";
                        base.Command.ExecuteNonQuery();
                    }
                }
            }
            // The O1998_14 row is deleted last, after the other tables no longer list its token.
            base.Command.CommandText = "DELETE FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=?";
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.ExecuteNonQuery();
        }

        // the name column of each other language, for the SELECT ("") or the SET ("=?") of Delete
        private string OtherNameColumns(string column, List<string> langs, string suffix)
        {
            // Starts empty, so an empty langs list adds nothing; each language adds a leading
            // comma, e.g. two languages with suffix "=?" give two ",column=?" parts in list order.
            string columns = "";
            foreach (string lang in langs)
                columns = columns + "," + base.MapColumn(column, lang) + suffix;
            return columns;
        }

        // another language's name list without the deleted tag's places, kept in step with the page id list
        private static object RemoveTagNames(object names, string[] pageIDs, string tagPageID)
        {
            // DBNull and empty text both print as "", and the value is returned as it came, so a
            // missing name list stays missing.
            if (names.ToString() == "")
                return names;
            string[] entries = names.ToString().Split(new char[] { '|' });
            string newNames = null;
            // Walks the slots of pageIDs, not of the name list, so the result has one slot per
            // kept page entry and a short name list contributes "" for slots it lacks; names
            // "|X|", pageIDs "|7|12|9|" and token "12" give "|X||".
            for (int i = 1; i < (pageIDs.Length - 1); i++)
            {
                if (pageIDs[i] != tagPageID)
                    newNames = (newNames ?? "|") + ((i < entries.Length) ? entries[i] : "") + "|";
            }
            // DBNull when no slot is left, as for the current language's lists.
            return (newNames != null) ? (object) newNames : DBNull.Value;
        }

        /// <summary>
        /// Returns one page of rows that have content in the current language, or every such row
        /// when pageSize is -1. The SQL asks for TOP page*pageSize rows, and the reader then skips
        /// the earlier pages.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dataTable = new DataTable();
            // Column types come from MapCSType, so each column can hold the value the reader
            // returns for it.
            dataTable.Columns.Add("P1998_14_180", base.MapCSType("P1998_14_180"));
            dataTable.Columns.Add("P1998_14_181", base.MapCSType("P1998_14_181"));
            dataTable.Columns.Add("P1998_14_182", base.MapCSType("P1998_14_182"));
            dataTable.Columns.Add("P1998_14_183", base.MapCSType("P1998_14_183"));
            dataTable.Columns.Add("P1998_14_276", base.MapCSType("P1998_14_276"));
            dataTable.Columns.Add("P1998_14_277", base.MapCSType("P1998_14_277"));
            dataTable.Columns.Add("P1998_14_278", base.MapCSType("P1998_14_278"));
            dataTable.Columns.Add("P1998_14_279", base.MapCSType("P1998_14_279"));
            base.Command.Parameters.Clear();
            StringBuilder builder = new StringBuilder();
            // condition is wrapped in parentheses so an OR inside it cannot get past the language
            // filter. Here P1998_14_184 goes in unmapped and the whole builder is handed to
            // ParseCondition, whereas the branch without a condition maps the column directly.
            if (!string.IsNullOrEmpty(condition))
            {
                builder.Append(" WHERE P1998_14_184 LIKE '%|" + base.Lang + "|%' AND ");
                builder.Append("(" + condition + ")");
                base.ParseCondition(builder, "");
            }
            else
            {
                builder.Append(" WHERE " + base.MapColumn("P1998_14_184") + " LIKE '%|" + base.Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + base.ParseSort(sort, "");
            }
            else
            {
                // With no sort given, the highest P1998_14_181 comes first.
                sort = " ORDER BY " + base.MapColumn("P1998_14_181") + " DESC";
            }
            StringBuilder sqlBuilder = new StringBuilder("SELECT");
            // Page 3 with pageSize 10 gives TOP 30: the first 20 rows are skipped below and the
            // next 10 kept. Unless page and pageSize are both positive, no TOP is added and every
            // row is fetched.
            if ((page > 0) && (pageSize > 0))
            {
                sqlBuilder.Append(" TOP " + (page * pageSize));
            }
            sqlBuilder.Append(" " + base.MapColumn("P1998_14_180"));
            sqlBuilder.Append("," + base.MapColumn("P1998_14_181"));
            sqlBuilder.Append("," + base.MapColumn("P1998_14_182", base.Lang));
            sqlBuilder.Append("," + base.MapColumn("P1998_14_183"));
            sqlBuilder.Append("," + base.MapColumn("P1998_14_276"));
            sqlBuilder.Append("," + base.MapColumn("P1998_14_277"));
            sqlBuilder.Append("," + base.MapColumn("P1998_14_278"));
            sqlBuilder.Append("," + base.MapColumn("P1998_14_279"));
            sqlBuilder.Append(" FROM " + base.MapTable("O1998_14"));
            sqlBuilder.Append(builder + sort);
            base.Command.CommandText = sqlBuilder.ToString();
            int counter = 0;
            int pageCounter = 0;
            // For page 0 this is negative, so nothing is skipped and the first pageSize rows are
            // returned.
            int start_recordIndex = (page - 1) * pageSize;
            base.DataReader = base.Command.ExecuteReader();
            while (base.DataReader.Read())
            {
                // pageSize -1 turns off both the skipping and the stop, so every matching row is
                // returned.
                if (pageSize != -1)
                {
                    if (counter < start_recordIndex)
                    {
                        counter++;
                        continue;
                    }
                    // Stops once pageSize rows are in; with pageSize 0 this happens before the
                    // first row, which gives an empty table.
                    if (pageCounter == pageSize)
                    {
                        break;
                    }
                }
                DataRow row = dataTable.NewRow();
                int index = 0;
                row["P1998_14_180"] = base.DataReader[index++];
                row["P1998_14_181"] = base.DataReader[index++];
                row["P1998_14_182"] = base.DataReader[index++];
                row["P1998_14_183"] = base.DataReader[index++];
                row["P1998_14_276"] = base.DataReader[index++];
                row["P1998_14_277"] = base.DataReader[index++];
                // Same fallback to P1998_14_181 as in Get.
                row["P1998_14_278"] = (base.DataReader[index] == DBNull.Value) ? base.DataReader[1] : base.DataReader[index];
                index++;
                row["P1998_14_279"] = base.DataReader[index++];
                dataTable.Rows.Add(row);
                pageCounter++;
            }
            base.DataReader.Close();
            return dataTable;
        }

        /// <summary>
        /// Counts rows with the same WHERE as List, so the total matches the rows that List pages
        /// through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            base.Command.Parameters.Clear();
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                builder.Append(" WHERE P1998_14_184 LIKE '%|" + base.Lang + "|%' AND ");
                builder.Append("(" + condition + ")");
                base.ParseCondition(builder, "");
            }
            else
            {
                builder.Append(" WHERE " + base.MapColumn("P1998_14_184") + " LIKE '%|" + base.Lang + "|%'");
            }
            base.Command.CommandText = "SELECT COUNT(*) FROM " + base.MapTable("O1998_14") + builder;
            // COUNT(*) returns one row even when nothing matches, so this yields 0 rather than
            // failing.
            return Convert.ToInt32(base.Command.ExecuteScalar());
        }

        /// <summary>
        /// Adds 1 to P1998_14_183 in a single UPDATE, so the read and the write both happen in the
        /// database.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = "UPDATE " + base.MapTable("O1998_14") + " SET " + base.MapColumn("P1998_14_183") + "=" + base.MapColumn("P1998_14_183") + "+1 WHERE " + base.MapColumn("P1998_14_181") + "=?";
            base.Command.ExecuteNonQuery();
        }

        public int GetHitCount(int id)
        {
            base.Command.Parameters.Clear();
            base.Command.Parameters.Add("@P1998_14_181", base.MapType("P1998_14_181")).Value = id;
            base.Command.CommandText = "SELECT " + base.MapColumn("P1998_14_183") + " FROM " + base.MapTable("O1998_14") + " WHERE " + base.MapColumn("P1998_14_181") + "=?";
            // Convert.ToInt32 gives 0 for null, which ExecuteScalar returns when no row has this
            // id.
            return Convert.ToInt32(base.Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit interface member that reads and writes the base class's CheckRight.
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
