/*
 * Reads and writes rows of the O1894_15 table through OLE DB, and keeps the pipe-delimited lists
 * in O1894_1 rows in step when a tag is renamed or deleted. Every method reuses the inherited
 * Command and DataReader, so each one clears Command.Parameters before binding its own values.
 * Those values bind by position because the SQL uses ? placeholders. Get and List read columns by
 * position in SELECT order and fall back to P1894_15_166 when P1894_15_204 is null; Modify and
 * Delete use the same id fallback when they look for the name in O1894_1. Add and Modify record
 * the current Lang in P1894_15_169, and List and GetRecordCount only see rows whose P1894_15_169
 * contains that Lang.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Data;
using QuanoRen.DownModule.Dal;

namespace QuanoRen.DownModule.OleDb
{
    public class Tag : OleDbBase, ITag
    {
        /// <summary>
        /// Looks up the P1894_15_166 value of the row whose P1894_15_165 equals guid. It returns 0
        /// when no row matches, because ExecuteScalar gives null for an empty result.
        /// </summary>
        public int GetInnerIDFromGuid(System.Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_15_165", MapType("P1894_15_165")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1894_15_166") + " FROM " + MapTable("O1894_15") + " WHERE " + MapColumn("P1894_15_165") + "=?";
            object objResult = Command.ExecuteScalar();
            if (objResult == null) return 0;
            return (int)objResult;
        }

        /// <summary>
        /// Works the other way from GetInnerIDFromGuid: it returns the P1894_15_165 Guid for a
        /// P1894_15_166 value, or Guid.Empty when no row matches.
        /// </summary>
        public System.Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_15_166", MapType("P1894_15_166")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_15_165") + " FROM " + MapTable("O1894_15") + " WHERE " + MapColumn("P1894_15_166") + "=?";
            object objResult = Command.ExecuteScalar();
            if (objResult == null) return System.Guid.Empty;
            return (System.Guid)objResult;
        }

        /// <summary>
        /// Returns one row as a dictionary keyed by the unmapped column names, or null when nothing
        /// matches. A string id is first tried as a P1894_15_204 value; a Guid is matched on
        /// P1894_15_165 and any other id on P1894_15_166.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> Get(System.Object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1894_15_165"));
            sb.Append("," + MapColumn("P1894_15_166"));
            // This column is mapped with Lang, so the read returns the variant for the current
            // Lang.
            sb.Append("," + MapColumn("P1894_15_167", Lang));
            sb.Append("," + MapColumn("P1894_15_168"));
            sb.Append("," + MapColumn("P1894_15_202"));
            sb.Append("," + MapColumn("P1894_15_203"));
            sb.Append("," + MapColumn("P1894_15_204"));
            sb.Append("," + MapColumn("P1894_15_205"));
            sb.Append(" FROM " + MapTable("O1894_15"));

            bool found = false;
            // Example: "42" misses on P1894_15_204, matches the digits pattern and is then matched
            // against P1894_15_166. "news" that misses matches neither pattern, so null is
            // returned. A 32-hex-digit string, with or without braces and hyphens, becomes a Guid.
            if (id is string)
            {
                Command.CommandText = sb + " WHERE " + MapColumn("P1894_15_204") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_15_204", MapType("P1894_15_204")).Value = id;
                DataReader = Command.ExecuteReader();
                // When this first query finds a row, found stays true and the open reader is read
                // below without a second query.
                if (DataReader.HasRows)
                    found = true;
                else
                {
                    // The reader is closed here because the same Command is executed again below.
                    DataReader.Close();
                    // 第二次尝试作为GUID或ID处理
                    if (System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id = new System.Guid(id.ToString());
                    else if (!System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\d+$"))
                        return null;
                }
            }

            // Reached for non-string ids and for strings that missed on P1894_15_204. A digit
            // string stays a string and is bound to the P1894_15_166 parameter.
            if (!found)
            {
                if (id is System.Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P1894_15_165") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_15_165", MapType("P1894_15_165")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P1894_15_166") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_15_166", MapType("P1894_15_166")).Value = id;
                }

                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // TOP 1 allows at most one row, so a single Read is enough. The index i walks the
            // columns in the order they were appended to the SELECT.
            DataReader.Read();
            int i = 0;
            item["P1894_15_165"] = DataReader[i++];
            item["P1894_15_166"] = DataReader[i++];
            item["P1894_15_167"] = DataReader[i++];
            item["P1894_15_168"] = DataReader[i++];
            item["P1894_15_202"] = DataReader[i++];
            item["P1894_15_203"] = DataReader[i++];
            // When P1894_15_204 is null, the P1894_15_166 value at position 1 is returned in its
            // place. Modify and Delete use the same id fallback when they search O1894_1 for the
            // name.
            item["P1894_15_204"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
            item["P1894_15_205"] = DataReader[i++];
            DataReader.Close();

            return item;
        }

        /// <summary>
        /// Inserts a new row. item is changed by adding P1894_15_169 set to "|Lang|", so it must
        /// not already hold that key or Dictionary.Add throws. PrepareParameters fills the column
        /// list, the placeholder list and Command.Parameters from item.
        /// </summary>
        public void Add(System.Collections.Generic.Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1894_15_169", "|" + Lang + "|");
            System.Text.StringBuilder strCnames = new System.Text.StringBuilder();
            System.Text.StringBuilder strParams = new System.Text.StringBuilder();
            PrepareParameters(strCnames, strParams, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1894_15") + "(" + strCnames + ") VALUES(" + strParams + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Works in two stages. If any of five fields changed, it first rewrites the matching slot
        /// in every O1894_1 row whose P1894_1_193 list contains the tag's current name. It then
        /// updates the O1894_15 row itself from changes.
        /// </summary>
        public void Modify(int id, System.Collections.Generic.Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            string strAssignment = null;
            // P1894_1_18 and P1894_1_193 are always selected, so dr[0] is the row key used in the
            // UPDATE and dr[1] is the list searched for the tag's slot.
            string strCols = MapColumn("P1894_1_18") + "," + MapColumn("P1894_1_193");
            // Each key that is present adds a parameter, a column to read and an assignment, all
            // in the same order, because ? placeholders bind by position. The pairs are
            // P1894_15_167+Lang to P1894_1_68 mapped with Lang, P1894_15_202 to P1894_1_191,
            // P1894_15_203 to P1894_1_192, P1894_15_204 to P1894_1_193 and P1894_15_205 to
            // P1894_1_194.
            if (changes.ContainsKey("P1894_15_167" + Lang))
            {
                Command.Parameters.Add("@P1894_1_68", MapType("P1894_1_68")).Value = changes["P1894_15_167" + Lang];
                strCols += "," + MapColumn("P1894_1_68", Lang);
                strAssignment = MapColumn("P1894_1_68", Lang) + "=?";
            }
            if (changes.ContainsKey("P1894_15_202"))
            {
                Command.Parameters.Add("@P1894_1_191", MapType("P1894_1_191")).Value = changes["P1894_15_202"];
                strCols += "," + MapColumn("P1894_1_191");
                if (strAssignment != null) strAssignment += ",";
                strAssignment += MapColumn("P1894_1_191") + "=?";
            }
            if (changes.ContainsKey("P1894_15_203"))
            {
                Command.Parameters.Add("@P1894_1_192", MapType("P1894_1_192")).Value = changes["P1894_15_203"];
                strCols += "," + MapColumn("P1894_1_192");
                if (strAssignment != null) strAssignment += ",";
                strAssignment += MapColumn("P1894_1_192") + "=?";
            }
            // P1894_1_193 is already in strCols, so only the parameter and the assignment are
            // added here.
            if (changes.ContainsKey("P1894_15_204"))
            {
                Command.Parameters.Add("@P1894_1_193", MapType("P1894_1_193")).Value = changes["P1894_15_204"];
                if (strAssignment != null) strAssignment += ",";
                strAssignment += MapColumn("P1894_1_193") + "=?";
            }
            if (changes.ContainsKey("P1894_15_205"))
            {
                Command.Parameters.Add("@P1894_1_194", MapType("P1894_1_194")).Value = changes["P1894_15_205"];
                strCols += "," + MapColumn("P1894_1_194");
                if (strAssignment != null) strAssignment += ",";
                strAssignment += MapColumn("P1894_1_194") + "=?";
            }

            // This block is skipped when none of the five keys is present; only the O1894_15 row
            // is then updated.
            if (Command.Parameters.Count > 0)
            {
                // Reads the current P1894_15_204 before anything changes, so the old name can be
                // found in O1894_1. Convert.ToString turns a null or DBNull result into "", which
                // then falls back to the id as text.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_15_204") + " FROM " + MapTable("O1894_15") + " WHERE " + MapColumn("P1894_15_166") + "=" + id;
                string tagName = Convert.ToString(Command.ExecuteScalar());
                if (tagName == "") tagName = id.ToString();
                OleDbDataAdapter adapter = new OleDbDataAdapter();
                adapter.SelectCommand = Command;
                DataTable dt = new DataTable();
                // The pattern puts pipes around the name, so "|blue|" matches a whole list entry
                // and not part of "blueberry". Single quotes are doubled for the SQL literal.
                Command.CommandText = "SELECT " + strCols + " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_193") + " LIKE '%|" + tagName.Replace("'", "''") + "|%'";
                adapter.Fill(dt);
                // This parameter is added last, so it matches the WHERE placeholder at the end of
                // the UPDATE. Its value is set for each row below.
                Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18"));

                foreach (DataRow dr in dt.Rows)
                {
                    int index = 0;
                    string tags_sch = null;
                    string tags_eng = null;
                    string tags_rus = null;
                    string tags_ara = null;
                    string tags_urd = null;
                    string[] sa = null;

                    // Builds the new P1894_1_193 list and records the slot of tagName. Splitting
                    // "|red|blue|" gives "", "red", "blue", "", so the loop covers entries 1 to
                    // Length-2. With tagName "blue", index becomes 2, and a new P1894_15_204 of
                    // "navy" yields "|red|navy|".
                    sa = dr[1].ToString().Split('|'); for (int i = 1; i < sa.Length - 1; i++) { if (sa[i] == tagName) { index = i; } if (tags_sch == null) tags_sch = "|"; if (index == i && changes.ContainsKey("P1894_15_204")) tags_sch += changes["P1894_15_204"] + "|"; else tags_sch += sa[i] + "|"; };
                    if (changes.ContainsKey("P1894_15_204")) Command.Parameters["@P1894_1_193"].Value = tags_sch;

                    // The other columns are parallel lists, and the entry at the same index is
                    // replaced. Example: "|R|B|" with the new value "N" and index 2 gives "|R|N|".
                    // If tagName was not found, index stays 0 and no entry is replaced, because
                    // the loops start at 1.
                    if (changes.ContainsKey("P1894_15_167" + Lang))
                    {
                        // Strips a leading [ and a trailing ] from the mapped name so it matches
                        // the DataTable column name produced by the SELECT.
                        tags_eng = null; sa = dr[MapColumn("P1894_1_68", Lang).TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < sa.Length - 1; i++) { if (tags_eng == null) tags_eng = "|"; if (index == i) tags_eng += changes["P1894_15_167" + Lang] + "|"; else tags_eng += sa[i] + "|"; };
                        Command.Parameters["@P1894_1_68"].Value = tags_eng;
                    }
                    if (changes.ContainsKey("P1894_15_202"))
                    {
                        tags_rus = null; sa = dr[MapColumn("P1894_1_191").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < sa.Length - 1; i++) { if (tags_rus == null) tags_rus = "|"; if (index == i) tags_rus += changes["P1894_15_202"] + "|"; else tags_rus += sa[i] + "|"; };
                        Command.Parameters["@P1894_1_191"].Value = tags_rus;
                    }
                    if (changes.ContainsKey("P1894_15_203"))
                    {
                        tags_ara = null; sa = dr[MapColumn("P1894_1_192").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < sa.Length - 1; i++) { if (tags_ara == null) tags_ara = "|"; if (index == i) tags_ara += changes["P1894_15_203"] + "|"; else tags_ara += sa[i] + "|"; };
                        Command.Parameters["@P1894_1_192"].Value = tags_ara;
                    }
                    if (changes.ContainsKey("P1894_15_205"))
                    {
                        tags_urd = null; sa = dr[MapColumn("P1894_1_194").TrimStart('[').TrimEnd(']')].ToString().Split('|');
                        for (int i = 1; i < sa.Length - 1; i++) { if (tags_urd == null) tags_urd = "|"; if (index == i) tags_urd += changes["P1894_15_205"] + "|"; else tags_urd += sa[i] + "|"; };
                        Command.Parameters["@P1894_1_194"].Value = tags_urd;
                    }


                    // Binds the row key from dr[0] to the last parameter, which is the WHERE
                    // placeholder.
                    Command.Parameters[Command.Parameters.Count - 1].Value = dr[0];
                    Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + strAssignment + " WHERE " + MapColumn("P1894_1_18") + "=?";
                    Command.ExecuteNonQuery();
                }
            }


            // Second stage, which updates the O1894_15 row. When Lang is missing from P1894_15_169
            // it is appended; for example "|en|" becomes "|en|fr|" for Lang "fr". changes is
            // changed by this and must not already hold P1894_15_169.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_15_166", MapType("P1894_15_166")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_15_169") + " FROM " + MapTable("O1894_15") + " WHERE " + MapColumn("P1894_15_166") + "=?";
            string strLangs = Convert.ToString(Command.ExecuteScalar());
            if (!strLangs.Contains("|" + Lang + "|")) changes.Add("P1894_15_169", strLangs + Lang + "|");
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1894_15") + " SET ");
            Command.Parameters.Clear();
            // PrepareParameters writes the SET list and adds its parameters first, so the id
            // parameter added after it lines up with the trailing WHERE placeholder.
            PrepareParameters(sb, changes);
            Command.Parameters.Add("@P1894_15_166", MapType("P1894_15_166")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1894_15_166") + "=?";
            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Removes tag id from every O1894_1 row whose P1894_1_193 list contains its name, dropping
        /// the same slot from the four parallel columns. It then deletes the O1894_15 row.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_15_166", MapType("P1894_15_166")).Value = id;
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_15_204") + " FROM " + MapTable("O1894_15") + " WHERE " + MapColumn("P1894_15_166") + "=" + id;
            string tagName = Command.ExecuteScalar().ToString();
            if (tagName == "") tagName = id.ToString();
            OleDbDataAdapter adapter = new OleDbDataAdapter();
            adapter.SelectCommand = Command;
            DataTable dt = new DataTable();
            // Columns are selected in the same order as the SET list below. dr[0] is the key, and
            // dr[1] to dr[5] are P1894_1_68 mapped with Lang, P1894_1_191, P1894_1_192,
            // P1894_1_193 and P1894_1_194.
            Command.CommandText = "SELECT " + MapColumn("P1894_1_18") + "," + MapColumn("P1894_1_68", Lang) + "," + MapColumn("P1894_1_191") + "," + MapColumn("P1894_1_192") + "," + MapColumn("P1894_1_193") + "," + MapColumn("P1894_1_194") + " FROM " + MapTable("O1894_1") + " WHERE " + MapColumn("P1894_1_193") + " LIKE '%|" + tagName.Replace("'", "''") + "|%'";
            adapter.Fill(dt);
            Command.Parameters.Clear();
            // Parameters are added once, in SET order with the key last; only their values change
            // for each row.
            Command.Parameters.Add("@P1894_1_68", MapType("P1894_1_68"));
            Command.Parameters.Add("@P1894_1_191", MapType("P1894_1_191"));
            Command.Parameters.Add("@P1894_1_192", MapType("P1894_1_192"));
            Command.Parameters.Add("@P1894_1_193", MapType("P1894_1_193"));
            Command.Parameters.Add("@P1894_1_194", MapType("P1894_1_194"));
            Command.Parameters.Add("@P1894_1_18", MapType("P1894_1_18"));
            foreach (DataRow dr in dt.Rows)
            {
                String tags_eng = null;
                String tags_sch = null;
                String tags_rus = null;
                String tags_ara = null;
                String tags_urd = null;
                string[] sa_eng = dr[1].ToString().Split('|');
                string[] sa_sch = dr[2].ToString().Split('|');
                string[] sa_rus = dr[3].ToString().Split('|');
                string[] sa_ara = dr[4].ToString().Split('|');
                string[] sa_urd = dr[5].ToString().Split('|');
                // The loop is driven by the P1894_1_193 list in sa_ara, which comes from dr[4].
                // Each slot equal to tagName is skipped in all five columns, and a shorter
                // parallel list contributes an empty entry. Example: "|red|blue|" with tagName
                // "red" and a parallel "|R|B|" gives "|blue|" and "|B|".
                for (int i = 1; i < sa_ara.Length - 1; i++)
                {
                    if (sa_ara[i] == tagName) continue;
                    if (tags_ara == null) { tags_eng = "|"; tags_sch = "|"; tags_rus = "|"; tags_ara = "|"; tags_urd = "|"; }
                    tags_eng += (i < sa_eng.Length ? sa_eng[i] : "") + "|";
                    tags_sch += (i < sa_sch.Length ? sa_sch[i] : "") + "|";
                    tags_rus += (i < sa_rus.Length ? sa_rus[i] : "") + "|";
                    tags_ara += sa_ara[i] + "|";
                    tags_urd += (i < sa_urd.Length ? sa_urd[i] : "") + "|";
                }
                // When every slot was removed, the builders stay null and the columns are set to
                // DBNull rather than to an empty string.
                Command.Parameters[0].Value = tags_eng == null ? (object)DBNull.Value : tags_eng;
                Command.Parameters[1].Value = tags_sch == null ? (object)DBNull.Value : tags_sch;
                Command.Parameters[2].Value = tags_rus == null ? (object)DBNull.Value : tags_rus;
                Command.Parameters[3].Value = tags_ara == null ? (object)DBNull.Value : tags_ara;
                Command.Parameters[4].Value = tags_urd == null ? (object)DBNull.Value : tags_urd;
                Command.Parameters[5].Value = dr[0];
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + MapColumn("P1894_1_68", Lang) + "=?," + MapColumn("P1894_1_191") + "=?," + MapColumn("P1894_1_192") + "=?," + MapColumn("P1894_1_193") + "=?," + MapColumn("P1894_1_194") + "=? WHERE " + MapColumn("P1894_1_18") + "=?";
                Command.ExecuteNonQuery();
            }

            Command.CommandText = "DELETE FROM " + MapTable("O1894_15") + " WHERE " + MapColumn("P1894_15_166") + "=?";
            // The six per-row parameters are still bound, so they are cleared before the single id
            // parameter for the DELETE is added.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_15_166", MapType("P1894_15_166")).Value = id;
            Command.ExecuteNonQuery();

        }

        /// <summary>
        /// Returns one page of rows as a DataTable with unmapped column names. The query asks for
        /// TOP page*pageSize rows, and the first (page-1)*pageSize are skipped while reading. For
        /// example, page 3 with pageSize 10 requests 30, skips 20 and keeps 10. With pageSize -1 no
        /// TOP is used and all rows are returned.
        /// </summary>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1894_15_165", MapCSType("P1894_15_165"));
            dt.Columns.Add("P1894_15_166", MapCSType("P1894_15_166"));
            dt.Columns.Add("P1894_15_167", MapCSType("P1894_15_167"));
            dt.Columns.Add("P1894_15_168", MapCSType("P1894_15_168"));
            dt.Columns.Add("P1894_15_202", MapCSType("P1894_15_202"));
            dt.Columns.Add("P1894_15_203", MapCSType("P1894_15_203"));
            dt.Columns.Add("P1894_15_204", MapCSType("P1894_15_204"));
            dt.Columns.Add("P1894_15_205", MapCSType("P1894_15_205"));

            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();
            // Only rows whose P1894_15_169 contains |Lang| are listed. The caller's condition is
            // wrapped in parentheses so an OR inside it stays under that filter, and
            // ParseCondition then runs over the whole WHERE text.
            if (!string.IsNullOrEmpty(condition))
            {
                sb.Append(" WHERE P1894_15_169 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else
                sb.Append(" WHERE " + MapColumn("P1894_15_169") + " LIKE '%|" + Lang + "|%'");
            // Without a sort, rows come in P1894_15_166 descending order.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1894_15_166") + " DESC";

            StringBuilder strCommand = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0) strCommand.Append(" TOP " + (page * pageSize));
            strCommand.Append(" " + MapColumn("P1894_15_165"));
            strCommand.Append("," + MapColumn("P1894_15_166"));
            strCommand.Append("," + MapColumn("P1894_15_167", Lang));
            strCommand.Append("," + MapColumn("P1894_15_168"));
            strCommand.Append("," + MapColumn("P1894_15_202"));
            strCommand.Append("," + MapColumn("P1894_15_203"));
            strCommand.Append("," + MapColumn("P1894_15_204"));
            strCommand.Append("," + MapColumn("P1894_15_205"));
            strCommand.Append(" FROM " + MapTable("O1894_15"));
            strCommand.Append(sb + sort);

            Command.CommandText = strCommand.ToString();
            int i = 0;
            int rcdCount = 0;
            // pageSize -1 turns off both the skip and the stop below.
            int shouldStart = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (i < shouldStart)
                    {
                        i++;
                        continue;
                    }
                    if (rcdCount == pageSize)
                        break;
                }
                DataRow dr = dt.NewRow();
                int j = 0;
                dr["P1894_15_165"] = DataReader[j++];
                dr["P1894_15_166"] = DataReader[j++];
                dr["P1894_15_167"] = DataReader[j++];
                dr["P1894_15_168"] = DataReader[j++];
                dr["P1894_15_202"] = DataReader[j++];
                dr["P1894_15_203"] = DataReader[j++];
                // Uses the same fallback as Get: a null P1894_15_204 takes the P1894_15_166 value.
                dr["P1894_15_204"] = DataReader[j] == DBNull.Value ? DataReader[1] : DataReader[j]; j++;
                dr["P1894_15_205"] = DataReader[j++];
                dt.Rows.Add(dr);
                rcdCount++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Builds the same WHERE clause as List, so for the same condition the count matches the
        /// rows List pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sb.Append(" WHERE P1894_15_169 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else
                sb.Append(" WHERE " + MapColumn("P1894_15_169") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_15") + sb;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        public void IncrementHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_15_166", MapType("P1894_15_166")).Value = id;
            // The increment is done in a single UPDATE, so the old count is never read first.
            Command.CommandText = "UPDATE " + MapTable("O1894_15") + " SET " + MapColumn("P1894_15_168") + "=" + MapColumn("P1894_15_168") + "+1 WHERE " + MapColumn("P1894_15_166") + "=?";
            Command.ExecuteNonQuery();
        }

        public int GetHitCount(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_15_166", MapType("P1894_15_166")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_15_168") + " FROM " + MapTable("O1894_15") + " WHERE " + MapColumn("P1894_15_166") + "=?";
            // Convert.ToInt32 returns 0 when no row matches and ExecuteScalar gives null.
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        /// <summary>
        /// Implements IDalBase.CheckRight explicitly by forwarding to the base class property.
        /// </summary>
        bool IDalBase.CheckRight { get { return base.CheckRight; } set { base.CheckRight = value; } }
    }
}
