/*
 * Reads and writes rows of table O1884_6 over OleDb: lookups between its P1884_6_90 Guid and
 * P1884_6_91 integer key, single-row fetch, insert, update, delete, paged listing, counting and a
 * hit counter in P1884_6_93. Rows of O1884_1 point to these rows through pipe-delimited lists in
 * P1884_1_109, with parallel pipe-delimited lists in P1884_1_40, P1884_1_107, P1884_1_108 and
 * P1884_1_110 that line up by position, and Modify and Delete rewrite those lists before touching
 * O1884_6. All methods share the inherited Command and DataReader, clear the parameters before
 * binding, and rely on OleDb binding parameters by order to the ? placeholders. P1884_6_94 holds a
 * "|lang|" list that Add seeds and Modify extends, and List and GetRecordCount return only rows
 * whose list contains the current Lang.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;

namespace QuanoRen.LinkModule.OleDb
{
    public class Tag : OleDbBase, Dal.ITag, IDalBase
    {
        /// <summary>
        /// Looks up the P1884_6_91 value for a P1884_6_90 Guid and returns 0 when no row matches,
        /// because ExecuteScalar returns null for an empty result. The cast needs the column to
        /// come back as a boxed int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Command is shared with every other method, so parameters left over from an earlier
            // call would shift the positional binding.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_6_90", MapType("P1884_6_90")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1884_6_91") + " FROM " + MapTable("O1884_6") + " WHERE " + MapColumn("P1884_6_90") + "=?";
            object id = Command.ExecuteScalar();
            if (id == null)
            {
                return 0;
            }
            return (int)id;
        }

        /// <summary>
        /// Inverse of GetInnerIDFromGuid, returning Guid.Empty when no row has the given P1884_6_91
        /// value.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_6_91", MapType("P1884_6_91")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1884_6_90") + " FROM " + MapTable("O1884_6") + " WHERE " + MapColumn("P1884_6_91") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null)
            {
                return Guid.Empty;
            }
            return (Guid)guid;
        }

        /// <summary>
        /// Accepts a string, a Guid or a P1884_6_91 value and returns one row keyed by the unmapped
        /// column names, or null when nothing matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> row = new Dictionary<string, object>();
            // The column order here fixes the reader indexes used to fill the dictionary, so a
            // column added here must also be added there at the same position.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1884_6_90"));
            sb.Append("," + MapColumn("P1884_6_91"));
            sb.Append("," + MapColumn("P1884_6_92", Lang));
            sb.Append("," + MapColumn("P1884_6_93"));
            sb.Append("," + MapColumn("P1884_6_118"));
            sb.Append("," + MapColumn("P1884_6_119"));
            sb.Append("," + MapColumn("P1884_6_120"));
            sb.Append("," + MapColumn("P1884_6_121"));
            sb.Append(" FROM " + MapTable("O1884_6"));
            bool found = false;
            // A string is first tried as a P1884_6_120 value, and only on a miss is it treated as
            // a Guid or a number.
            if (id is string)
            {
                // This branch builds its text from sb without appending to it, so sb still has no
                // WHERE clause if the fallback below extends it.
                Command.CommandText = sb + " WHERE " + MapColumn("P1884_6_120") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1884_6_120", MapType("P1884_6_120")).Value = id;
                DataReader = Command.ExecuteReader();

                // On a hit the reader stays open and found skips the second query, so the row is
                // read further down from this reader.
                if (DataReader.HasRows)
                {
                    found = true;
                }
                else
                {
                    // The reader must be closed before Command can execute again.
                    DataReader.Close();
                    // A Guid-shaped string, with or without braces and hyphens, becomes a Guid. An
                    // all-digit string such as "42" stays a string and is looked up by P1884_6_91
                    // below. Any other string, such as "abc", returns null.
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

            if (!found)
            {
                // Guid ids match P1884_6_90. Everything else, such as an int or a digit string,
                // matches P1884_6_91.
                if (id is Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P1884_6_90") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1884_6_90", MapType("P1884_6_90")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P1884_6_91") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1884_6_91", MapType("P1884_6_91")).Value = id;
                }

                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();

                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }

            // TOP 1 limits the result to one row, so only a single Read is made.
            DataReader.Read();
            int i = 0;
            row["P1884_6_90"] = DataReader[i++];
            row["P1884_6_91"] = DataReader[i++];
            row["P1884_6_92"] = DataReader[i++];
            row["P1884_6_93"] = DataReader[i++];
            row["P1884_6_118"] = DataReader[i++];
            row["P1884_6_119"] = DataReader[i++];
            // A row with a null P1884_6_120 reports its P1884_6_91 value (reader column 1)
            // instead. Modify and Delete use the same fallback by searching O1884_1 lists for
            // id.ToString() when the name is empty.
            row["P1884_6_120"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            i++;
            row["P1884_6_121"] = DataReader[i++];

            DataReader.Close();

            return row;
        }

        /// <summary>
        /// Inserts a row from item after adding P1884_6_94 set to the current language, such as
        /// "|en|". The caller's dictionary is changed, and Dictionary.Add throws if item already
        /// holds P1884_6_94.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1884_6_94", "|" + Lang + "|");
            StringBuilder sbColName = new StringBuilder();
            StringBuilder sbColParam = new StringBuilder();
            // The column list and placeholder list produced here must follow the same order as the
            // parameters on Command, because OleDb binds by position.
            PrepareParameters(sbColName, sbColParam, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1884_6") + "(" + sbColName + ") VALUES(" + sbColParam + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the O1884_6 row whose P1884_6_91 equals id. When the change affects a field that
        /// O1884_1 mirrors in its parallel lists, it first rewrites that element in every O1884_1
        /// row that references this row.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();

            string strSET = null;
            // The select always starts with P1884_1_2 and P1884_1_109, so in the loop dr[0] is the
            // row key and dr[1] is the list that gives each element's position.
            string strSelect = MapColumn("P1884_1_2") + "," + MapColumn("P1884_1_109");
            // Each changed key maps to an O1884_1 column: P1884_6_92+Lang to P1884_1_40, and
            // P1884_6_118 through P1884_6_121 to P1884_1_107 through P1884_1_110. Parameters are
            // added in the same order as the SET fragments because the UPDATE binds them by
            // position.
            if (changes.ContainsKey("P1884_6_92" + Lang))
            {
                Command.Parameters.Add("@P1884_1_40", MapType("P1884_1_40")).Value = changes["P1884_6_92" + Lang];
                strSelect += "," + MapColumn("P1884_1_40", Lang);
                strSET = MapColumn("P1884_1_40", Lang) + "=?";
            }
            if (changes.ContainsKey("P1884_6_118"))
            {
                Command.Parameters.Add("@P1884_1_107", MapType("P1884_1_107")).Value = changes["P1884_6_118"];
                strSelect += "," + MapColumn("P1884_1_107");
                if (strSET != null)
                {
                    strSET += ",";
                }
                strSET += MapColumn("P1884_1_107") + "=?";
            }
            if (changes.ContainsKey("P1884_6_119"))
            {
                Command.Parameters.Add("@P1884_1_108", MapType("P1884_1_108")).Value = changes["P1884_6_119"];
                strSelect += "," + MapColumn("P1884_1_108");
                if (strSET != null)
                {
                    strSET += ",";
                }
                strSET += MapColumn("P1884_1_108") + "=?";
            }
            // P1884_1_109 is not added to strSelect because it is already the second selected
            // column.
            if (changes.ContainsKey("P1884_6_120"))
            {
                Command.Parameters.Add("@P1884_1_109", MapType("P1884_1_109")).Value = changes["P1884_6_120"];
                if (strSET != null)
                {
                    strSET += ",";
                }
                strSET += MapColumn("P1884_1_109") + "=?";
            }
            if (changes.ContainsKey("P1884_6_121"))
            {
                Command.Parameters.Add("@P1884_1_110", MapType("P1884_1_110")).Value = changes["P1884_6_121"];
                strSelect += "," + MapColumn("P1884_1_110");
                if (strSET != null)
                {
                    strSET += ",";
                }
                strSET += MapColumn("P1884_1_110") + "=?";
            }
            // The O1884_1 rewrite runs only when at least one mirrored field is changing.
            if (Command.Parameters.Count > 0)
            {
                // Reads the name before it changes. Convert.ToString turns a missing row into "",
                // so both a missing and an empty name fall back to the id, matching Get's
                // fallback.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1884_6_120") + " FROM " + MapTable("O1884_6") + " WHERE " + MapColumn("P1884_6_91") + "=" + id;
                string strTagName = Convert.ToString(Command.ExecuteScalar());
                if (strTagName == "")
                {
                    strTagName = id.ToString();
                }

                OleDbDataAdapter da = new OleDbDataAdapter();
                da.SelectCommand = Command;
                DataTable dt = new DataTable();
                // Wrapping the name in pipes matches only a whole list element, so "x" matches
                // "|a|x|b|" but not "|xy|". Quotes are doubled so the name stays inside the SQL
                // literal.
                Command.CommandText = "SELECT " + strSelect + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_109") + " LIKE '%|" + strTagName.Replace("'", "''") + "|%'";
                da.Fill(dt);

                // The key parameter goes last to bind to the trailing WHERE ? of the UPDATE below.
                // Its value is set per row through the last index.
                Command.Parameters.Add("@P1884_1_2", MapType("P1884_1_2"));
                foreach (DataRow dr in dt.Rows)
                {
                    int pos = 0;
                    string str = null;

                    string[] sarrTag = null;
                    string[] sarrTitle = null;
                    string[] sarrLink = null;
                    string[] sarrTagList = null;
                    string[] sarrWeight = null;

                    // Lists carry a leading and a trailing pipe, so "|a|x|b|" splits into "", "a",
                    // "x", "b", "". The loops therefore run from index 1 to Length-2.
                    sarrTagList = dr[1].ToString().Split('|');

                    for (int i = 1; i < sarrTagList.Length - 1; i++)
                    {
                        // pos records where the name sits, taking the last match if it appears
                        // twice. It stays 0 when there is no exact match, and then no element is
                        // replaced in any list.
                        if (sarrTagList[i] == strTagName)
                        {
                            pos = i;
                        }
                        if (str == null)
                        {
                            str = "|";
                        }
                        // The element at pos is replaced with the new name only when P1884_6_120
                        // is changing. Otherwise the list is rebuilt unchanged.
                        if ((pos == i) && changes.ContainsKey("P1884_6_120"))
                        {
                            str += changes["P1884_6_120"] + "|";
                        }
                        else
                        {
                            str += sarrTagList[i] + "|";
                        }
                    }
                    if (changes.ContainsKey("P1884_6_120"))
                    {
                        Command.Parameters["@P1884_1_109"].Value = str;
                    }

                    if (changes.ContainsKey("P1884_6_92" + Lang))
                    {
                        str = null;
                        // The brackets are trimmed from the mapped column name so it matches the
                        // DataTable column name filled by the adapter. If this list is shorter
                        // than pos, nothing in it is replaced.
                        sarrTag = dr[MapColumn("P1884_1_40", Lang).TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < sarrTag.Length - 1; i++)
                        {
                            if (str == null)
                            {
                                str = "|";
                            }
                            if (pos == i)
                            {
                                // The element at pos is the one tied to this tag. For example,
                                // with pos 2, "|A|X|B|" becomes "|A|new|B|".
                                str += changes["P1884_6_92" + Lang] + "|";
                            }
                            else
                            {
                                str += sarrTag[i] + "|";
                            }
                        }
                        Command.Parameters["@P1884_1_40"].Value = str;
                    }

                    if (changes.ContainsKey("P1884_6_118"))
                    {
                        str = null;
                        sarrTitle = dr[MapColumn("P1884_1_107").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < sarrTitle.Length - 1; i++)
                        {
                            if (str == null)
                            {
                                str = "|";
                            }
                            if (pos == i)
                            {
                                str += changes["P1884_6_118"] + "|";
                            }
                            else
                            {
                                str += sarrTitle[i] + "|";
                            }
                        }
                        Command.Parameters["@P1884_1_107"].Value = str;
                    }

                    if (changes.ContainsKey("P1884_6_119"))
                    {
                        str = null;
                        sarrLink = dr[MapColumn("P1884_1_108").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < sarrLink.Length - 1; i++)
                        {
                            if (str == null)
                            {
                                str = "|";
                            }
                            if (pos == i)
                            {
                                str += changes["P1884_6_119"] + "|";
                            }
                            else
                            {
                                str += sarrLink[i] + "|";
                            }
                        }
                        Command.Parameters["@P1884_1_108"].Value = str;
                    }

                    if (changes.ContainsKey("P1884_6_121"))
                    {
                        str = null;
                        sarrWeight = dr[MapColumn("P1884_1_110").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < sarrWeight.Length - 1; i++)
                        {
                            if (str == null)
                            {
                                str = "|";
                            }
                            if (pos == i)
                            {
                                str += changes["P1884_6_121"] + "|";
                            }
                            else
                            {
                                str += sarrWeight[i] + "|";
                            }
                        }
                        Command.Parameters["@P1884_1_110"].Value = str;
                    }

                    // The SET parameters keep their values from the code above, and only the row
                    // key changes, so each referencing O1884_1 row is updated in turn.
                    Command.Parameters[Command.Parameters.Count - 1].Value = dr[0];
                    Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + strSET + " WHERE " + MapColumn("P1884_1_2") + "=?";
                    Command.ExecuteNonQuery();
                }
            }

            // Adds the current language to P1884_6_94 when it is missing. For example, "|en|" with
            // Lang "de" becomes "|en|de|".
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_6_91", MapType("P1884_6_91")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1884_6_94") + " FROM " + MapTable("O1884_6") + " WHERE " + MapColumn("P1884_6_91") + "=?";
            string strLang = Convert.ToString(Command.ExecuteScalar());
            if (!strLang.Contains("|" + Lang + "|"))
            {
                // This mutates the caller's changes, and Add throws if changes already holds
                // P1884_6_94.
                changes.Add("P1884_6_94", strLang + Lang + "|");
            }

            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1884_6") + " SET ");
            Command.Parameters.Clear();
            // The id parameter is added after the SET parameters so that it binds to the trailing
            // WHERE ? placeholder.
            PrepareParameters(sb, changes);
            Command.Parameters.Add("@P1884_6_91", MapType("P1884_6_91")).Value = id;

            Command.CommandText = sb + " WHERE " + MapColumn("P1884_6_91") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes this row's element from every O1884_1 list that references it, then deletes the
        /// O1884_6 row.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_6_91", MapType("P1884_6_91")).Value = id;

            // Finds the name that O1884_1 lists hold for this row, falling back to the id as
            // Modify and Get do.
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1884_6_120") + " FROM " + MapTable("O1884_6") + " WHERE " + MapColumn("P1884_6_91") + "=" + id;
            string strTagName = Command.ExecuteScalar().ToString();
            if (strTagName == "")
            {
                strTagName = id.ToString();
            }

            OleDbDataAdapter da = new OleDbDataAdapter();
            da.SelectCommand = Command;
            DataTable dt = new DataTable();
            // The select order gives dr[0] as the key and dr[1] to dr[5] as the five lists, and
            // the indexing below depends on it.
            Command.CommandText = "SELECT " + MapColumn("P1884_1_2") + "," + MapColumn("P1884_1_40", Lang) + "," +
				MapColumn("P1884_1_107") + "," + MapColumn("P1884_1_108") + "," + MapColumn("P1884_1_109") + "," +
				MapColumn("P1884_1_110") + " FROM " + MapTable("O1884_1") + " WHERE " + MapColumn("P1884_1_109") + " LIKE '%|" + strTagName.Replace("'", "''") + "|%'";
            da.Fill(dt);

            // Parameters are added in the order of the SET placeholders, with the key last for the
            // WHERE placeholder.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_1_40", MapType("P1884_1_40"));
            Command.Parameters.Add("@P1884_1_107", MapType("P1884_1_107"));
            Command.Parameters.Add("@P1884_1_108", MapType("P1884_1_108"));
            Command.Parameters.Add("@P1884_1_109", MapType("P1884_1_109"));
            Command.Parameters.Add("@P1884_1_110", MapType("P1884_1_110"));
            Command.Parameters.Add("@P1884_1_2", MapType("P1884_1_2"));
            foreach (DataRow dr in dt.Rows)
            {
                string strTag = null;
                string strTitle = null;
                string strLink = null;
                string strTagList = null;
                string strWeight = null;

                string[] sarrTag = null;
                string[] sarrTitle = null;
                string[] sarrLink = null;
                string[] sarrTagList = null;
                string[] sarrWeight = null;

                sarrTag = dr[1].ToString().Split('|');
                sarrTitle = dr[2].ToString().Split('|');
                sarrLink = dr[3].ToString().Split('|');
                sarrTagList = dr[4].ToString().Split('|');
                sarrWeight = dr[5].ToString().Split('|');

                // Every position whose tag equals the name is dropped from all five lists
                // together. For example, "|a|x|b|" with titles "|A|X|B|" becomes "|a|b|" and
                // "|A|B|".
                for (int i = 1; i < sarrTagList.Length - 1; i++)
                {
                    if (sarrTagList[i] != strTagName)
                    {
                        if (strTagList == null)
                        {
                            strTag = "|";
                            strTitle = "|";
                            strLink = "|";
                            strTagList = "|";
                            strWeight = "|";
                        }
                        // A parallel list shorter than the tag list contributes empty elements, so
                        // positions stay aligned.
                        strTag += (i < sarrTag.Length ? sarrTag[i] : "") + "|";
                        strTitle += (i < sarrTitle.Length ? sarrTitle[i] : "") + "|";
                        strLink += (i < sarrLink.Length ? sarrLink[i] : "") + "|";
                        strTagList += sarrTagList[i] + "|";
                        strWeight += (i < sarrWeight.Length ? sarrWeight[i] : "") + "|";
                    }
                }
                // When every element was removed, the strings are still null and the columns are
                // written as NULL.
                Command.Parameters[0].Value = strTag == null ? DBNull.Value : (object)strTag;
                Command.Parameters[1].Value = strTitle == null ? DBNull.Value : (object)strTitle;
                Command.Parameters[2].Value = strLink == null ? DBNull.Value : (object)strLink;
                Command.Parameters[3].Value = strTagList == null ? DBNull.Value : (object)strTagList;
                Command.Parameters[4].Value = strWeight == null ? DBNull.Value : (object)strWeight;
                Command.Parameters[5].Value = dr[0];

                Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + MapColumn("P1884_1_40", Lang) + "=?," + MapColumn("P1884_1_107") + "=?," + MapColumn("P1884_1_108") + "=?," + MapColumn("P1884_1_109") +
					"=?," + MapColumn("P1884_1_110") + "=? WHERE " + MapColumn("P1884_1_2") + "=?";
                Command.ExecuteNonQuery();
            }

            // The row itself is deleted only after all references to it have been stripped.
            Command.CommandText = "DELETE FROM " + MapTable("O1884_6") + " WHERE " + MapColumn("P1884_6_91") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_6_91", MapType("P1884_6_91")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows for the current language as a DataTable, with the same columns
        /// and the same name fallback as Get.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dtReturn = new DataTable();
			dtReturn.Columns.Add("P1884_6_90", MapCSType("P1884_6_90"));
			dtReturn.Columns.Add("P1884_6_91", MapCSType("P1884_6_91"));
			dtReturn.Columns.Add("P1884_6_92", MapCSType("P1884_6_92"));
			dtReturn.Columns.Add("P1884_6_93", MapCSType("P1884_6_93"));
			dtReturn.Columns.Add("P1884_6_118", MapCSType("P1884_6_118"));
			dtReturn.Columns.Add("P1884_6_119", MapCSType("P1884_6_119"));
			dtReturn.Columns.Add("P1884_6_120", MapCSType("P1884_6_120"));
			dtReturn.Columns.Add("P1884_6_121", MapCSType("P1884_6_121"));

            Command.Parameters.Clear();

            StringBuilder sbCondition = new StringBuilder();
            // The language filter is always applied, and a caller's condition is ANDed inside
            // parentheses.
            if (!string.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE P1884_6_94 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition, "");
            }
            else
            {
                sbCondition.Append(" WHERE " + MapColumn("P1884_6_94") + " LIKE '%|" + Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // Without a sort, the rows with the highest P1884_6_91 come first.
                sort = " ORDER BY " + MapColumn("P1884_6_91") + " DESC";
            }

            StringBuilder sb = new StringBuilder("SELECT");
            // TOP fetches every row up to the end of the requested page. For example, page 3 with
            // pageSize 10 fetches 30 rows, skips 20 and keeps 10.
            if ((page > 0) && (pageSize > 0))
            {
                sb.Append(" TOP " + (page * pageSize));
            }
            sb.Append(" " + MapColumn("P1884_6_90"));
            sb.Append("," + MapColumn("P1884_6_91"));
            sb.Append("," + MapColumn("P1884_6_92", Lang));
            sb.Append("," + MapColumn("P1884_6_93"));
            sb.Append("," + MapColumn("P1884_6_118"));
            sb.Append("," + MapColumn("P1884_6_119"));
            sb.Append("," + MapColumn("P1884_6_120"));
            sb.Append("," + MapColumn("P1884_6_121"));
            sb.Append(" FROM " + MapTable("O1884_6"));
            sb.Append(sbCondition + sort);

            Command.CommandText = sb.ToString();

            int n = 0;
            int m = 0;
            // l is the number of leading rows to skip.
            int l = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 adds no TOP and no skipping, so all matching rows are returned.
                // A page of 0 with pageSize 10 gives a negative l and returns the first 10 rows.
                if (pageSize != -1)
                {
                    if (n < l)
                    {
                        n++;
                        continue;
                    }
                    else if (m == pageSize)
                    {
                        break;
                    }
                }

                DataRow dr = dtReturn.NewRow();

                int i = 0;
                dr["P1884_6_90"] = DataReader[i++];
                dr["P1884_6_91"] = DataReader[i++];
                dr["P1884_6_92"] = DataReader[i++];
                dr["P1884_6_93"] = DataReader[i++];
                dr["P1884_6_118"] = DataReader[i++];
                dr["P1884_6_119"] = DataReader[i++];
                // Same null-name fallback to P1884_6_91 as in Get.
                dr["P1884_6_120"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
                i++;
                dr["P1884_6_121"] = DataReader[i++];

                dtReturn.Rows.Add(dr);
                m++;
            }
            DataReader.Close();

            return dtReturn;
        }

        /// <summary>
        /// Counts rows with the same language filter and condition handling as List, so the count
        /// matches the rows that List pages over.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE P1884_6_94 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition, "");
            }
            else
            {
                sbCondition.Append(" WHERE " + MapColumn("P1884_6_94") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1884_6") + sbCondition;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        public void IncrementHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_6_91", MapType("P1884_6_91")).Value = id;
            // The increment happens inside the UPDATE, so the current count is not read first. An
            // id with no row changes nothing.
            Command.CommandText = "UPDATE " + MapTable("O1884_6") + " SET " + MapColumn("P1884_6_93") + "=" + MapColumn("P1884_6_93") + "+1 WHERE " + MapColumn("P1884_6_91") + "=?";
            Command.ExecuteNonQuery();
        }

        public int GetHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_6_91", MapType("P1884_6_91")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1884_6_93") + " FROM " + MapTable("O1884_6") + " WHERE " + MapColumn("P1884_6_91") + "=?";
            // Convert.ToInt32 turns the null from a missing row into 0.
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// The explicit interface property forwards to the inherited CheckRight member.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get
            {
                return CheckRight;
            }
            set
            {
                CheckRight = value;
            }
        }
    }
}
