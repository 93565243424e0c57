/*
 * Gives data access to the O1998_16 table over the OleDb Command and DataReader inherited from
 * OleDbBase: lookups between the P1998_16_194 and P1998_16_195 columns, reading one row,
 * inserting, updating, deleting, and a paged list and count joined to O1998_8. Every method clears
 * Command.Parameters before binding its own values, because the command object is shared by all
 * calls. Add, Modify, List and GetRecordCount work together on a language marker in P1998_16_205:
 * Add writes "|" + Lang + "|", Modify appends Lang when it is missing, and the list and count
 * queries keep only rows whose marker contains "|" + Lang + "|".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Text.RegularExpressions;
namespace QuanoRen.MovieModule.OleDb
{
    /// <summary>
    /// OleDb binds "?" placeholders by position, not by parameter name, so each method adds
    /// parameters in the same order as the "?" marks appear in its CommandText.
    /// </summary>
    public class MovieComment : OleDbBase, QuanoRen.MovieModule.Dal.IMovieComment, IDalBase
    {
        /// <summary>
        /// Returns the P1998_16_195 value of the row whose P1998_16_194 equals guid. ExecuteScalar
        /// gives null when no row matches, and that case returns 0.
        /// </summary>
        public int GetInnerIDFromGuid(System.Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_16_194", MapType("P1998_16_194")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1998_16_195") + " FROM " + MapTable("O1998_16") + " WHERE " + MapColumn("P1998_16_194") + "=?";
            object o = Command.ExecuteScalar();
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
        /// Reverse of GetInnerIDFromGuid: returns P1998_16_194 for the given P1998_16_195, or
        /// Guid.Empty when no row matches. Delete relies on this to learn the Guid before the row
        /// is removed.
        /// </summary>
        public System.Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_16_195", MapType("P1998_16_195")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_16_194") + " FROM " + MapTable("O1998_16") + " WHERE " + MapColumn("P1998_16_195") + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
            {
                return System.Guid.Empty;
            }
            else
            {
                return (System.Guid)o;
            }
        }
        /// <summary>
        /// Reads one row into a dictionary keyed by the unmapped column names, or returns null when
        /// nothing matches.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            System.Text.StringBuilder sqlBuilder = new System.Text.StringBuilder("SELECT TOP 1");
            sqlBuilder.Append(" " + MapColumn("P1998_16_194"));
            sqlBuilder.Append("," + MapColumn("P1998_16_195"));
            sqlBuilder.Append("," + MapColumn("P1998_16_196"));
            sqlBuilder.Append("," + MapColumn("P1998_16_197"));
            sqlBuilder.Append("," + MapColumn("P1998_16_198"));
            sqlBuilder.Append("," + MapColumn("P1998_16_199"));
            sqlBuilder.Append("," + MapColumn("P1998_16_200"));
            sqlBuilder.Append("," + MapColumn("P1998_16_201"));
            sqlBuilder.Append("," + MapColumn("P1998_16_202"));
            sqlBuilder.Append("," + MapColumn("P1998_16_203"));
            sqlBuilder.Append("," + MapColumn("P1998_16_204"));
            sqlBuilder.Append("," + MapColumn("P1998_16_208"));
            sqlBuilder.Append(" FROM " + MapTable("O1998_16"));
            // The runtime type of id chooses the key: a Guid searches P1998_16_194, any other
            // value searches P1998_16_195.
            if (id is Guid)
            {
                sqlBuilder.Append(" WHERE " + MapColumn("P1998_16_194") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_16_194", MapType("P1998_16_194")).Value = id;
            }
            else
            {
                sqlBuilder.Append(" WHERE " + MapColumn("P1998_16_195") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_16_195", MapType("P1998_16_195")).Value = id;
            }
            Command.CommandText = sqlBuilder.ToString();
            DataReader = Command.ExecuteReader();
            // On an empty result the reader is closed before returning, so the shared DataReader
            // is not left open for the next call.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int i = 0;
            // Values are read by ordinal, so these assignments must stay in the same order as the
            // columns appended to the SELECT above.
            item["P1998_16_194"] = DataReader[i++];
            item["P1998_16_195"] = DataReader[i++];
            item["P1998_16_196"] = DataReader[i++];
            // P1998_16_197, P1998_16_200 and P1998_16_203 turn a database null into Guid.Empty;
            // the other columns keep DBNull.Value as read.
            item["P1998_16_197"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1998_16_198"] = DataReader[i++];
            item["P1998_16_199"] = DataReader[i++];
            item["P1998_16_200"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1998_16_201"] = DataReader[i++];
            item["P1998_16_202"] = DataReader[i++];
            item["P1998_16_203"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1998_16_204"] = DataReader[i++];
            item["P1998_16_208"] = DataReader[i++];
            DataReader.Close();
            return item;
        }
        /// <summary>
        /// Inserts item as a new row. The column and value lists are built by PrepareParameters
        /// from the dictionary, after the language marker has been added.
        /// </summary>
        public void Add(System.Collections.Generic.Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // Dictionary.Add throws if the caller's item already holds P1998_16_205, and the key
            // stays in the caller's dictionary after the call.
            item.Add("P1998_16_205", "|" + Lang + "|");
            System.Text.StringBuilder sqlColumn = new System.Text.StringBuilder();
            System.Text.StringBuilder sqlValue = new System.Text.StringBuilder();
            PrepareParameters(sqlColumn, sqlValue, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1998_16") + "(" + sqlColumn + ") VALUES(" + sqlValue + ")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Updates the row whose P1998_16_195 equals id with the columns in changes, first making
        /// sure the row's language marker includes the current Lang.
        /// </summary>
        public void Modify(int id, System.Collections.Generic.Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_16_195", MapType("P1998_16_195")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_16_205") + " FROM " + MapTable("O1998_16") + " WHERE " + MapColumn("P1998_16_195") + "=?";
            string langs = Convert.ToString(Command.ExecuteScalar());
            // Example: with a stored marker of "|en|" and Lang "fr", "|fr|" is not found, so
            // P1998_16_205 becomes "|en|fr|"; with Lang "en" the marker is left out of the update.
            if (!langs.Contains("|" + Lang + "|"))
            {
                changes.Add("P1998_16_205", langs + Lang + "|");
            }
            System.Text.StringBuilder sqlBuilder = new System.Text.StringBuilder("UPDATE " + MapTable("O1998_16") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sqlBuilder, changes);
            // The id parameter is added after PrepareParameters because its "?" is the last one in
            // the text, after all the SET placeholders.
            Command.Parameters.Add("@P1998_16_195", MapType("P1998_16_195")).Value = id;
            Command.CommandText = sqlBuilder + " WHERE " + MapColumn("P1998_16_195") + "=?";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Deletes the row with P1998_16_195 equal to id, then clears P1998_16_197 in every row
        /// that held that row's Guid.
        /// </summary>
        public void Delete(int id)
        {
            // The Guid has to be fetched before the DELETE; once the row is gone the lookup would
            // find nothing.
            System.Guid guid = GetGuidFromInnerID(id);
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_16_195", MapType("P1998_16_195")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O1998_16") + " WHERE " + MapColumn("P1998_16_195") + "=?";
            Command.ExecuteNonQuery();
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_16_197", MapType("P1998_16_197")).Value = guid;
            // Rows that pointed at the deleted row through P1998_16_197 are set to null rather
            // than deleted.
            Command.CommandText = "UPDATE " + MapTable("O1998_16") + " SET " + MapColumn("P1998_16_197") + "=null WHERE " + MapColumn("P1998_16_197") + "=?";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns one page of rows as a DataTable, joined to O1998_8 so that two extra columns,
        /// P1998_16_206 and P1998_16_207, come from the joined row.
        /// </summary>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            var dt = new System.Data.DataTable();
            dt.Columns.Add("P1998_16_194", MapCSType("P1998_16_194"));
            dt.Columns.Add("P1998_16_195", MapCSType("P1998_16_195"));
            dt.Columns.Add("P1998_16_196", MapCSType("P1998_16_196"));
            dt.Columns.Add("P1998_16_197", MapCSType("P1998_16_197"));
            dt.Columns.Add("P1998_16_198", MapCSType("P1998_16_198"));
            dt.Columns.Add("P1998_16_199", MapCSType("P1998_16_199"));
            dt.Columns.Add("P1998_16_200", MapCSType("P1998_16_200"));
            dt.Columns.Add("P1998_16_201", MapCSType("P1998_16_201"));
            dt.Columns.Add("P1998_16_202", MapCSType("P1998_16_202"));
            dt.Columns.Add("P1998_16_203", MapCSType("P1998_16_203"));
            dt.Columns.Add("P1998_16_204", MapCSType("P1998_16_204"));
            dt.Columns.Add("P1998_16_208", MapCSType("P1998_16_208"));
            dt.Columns.Add("P1998_16_206", MapCSType("P1998_16_206"));
            dt.Columns.Add("P1998_16_207", MapCSType("P1998_16_207"));
            Command.Parameters.Clear();
            // This is an INNER JOIN, so rows of O1998_16 with no O1998_8 row whose P1998_8_126
            // equals their P1998_16_196 never appear in the list or the count.
            string joinSql = " INNER JOIN " + MapTable("O1998_8") + " AS m ON m." + MapColumn("P1998_8_126") + "=mc." + MapColumn("P1998_16_196");
            var sqlConditionBuilder = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The caller's condition is wrapped in parentheses and ANDed with the language
                // filter, so an OR inside it cannot widen the filter.
                sqlConditionBuilder.Append(" WHERE P1998_16_205 LIKE '%|" + Lang + "|%' AND ");
                sqlConditionBuilder.Append("(" + condition + ")");
                // Rewrites a test on P1998_16_206 as a test on m's P1998_8_127. The match must not
                // follow a letter, digit or underscore, and the greedy value runs to the last
                // whitespace or the end. Example: " WHERE ... AND (P1998_16_206=5)" gives v =
                // "5)", which becomes " m.<column>=5) ", so the closing parenthesis is kept.
                Match match = Regex.Match(sqlConditionBuilder.ToString(), @"(?<!\w)P1998_16_206\s?=\s?(?<v>.*)(\s|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    sqlConditionBuilder.Remove(match.Index, match.Length);
                    sqlConditionBuilder.Insert(match.Index, " m." + MapColumn("P1998_8_127") + "=" + match.Groups["v"].Value + " ");
                }
                // Rewrites P1998_16_207 compared with a quoted string as m's P1998_8_128 for Lang.
                // \1 requires the same quote character on both sides, and the match must end
                // before whitespace, ")" or the end. Example: P1998_16_207="abc" becomes
                // m.<column>='abc', so double quotes become single quotes.
                match = Regex.Match(sqlConditionBuilder.ToString(), @"(?<!\w)P1998_16_207\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    sqlConditionBuilder.Remove(match.Index, match.Length);
                    sqlConditionBuilder.Insert(match.Index, " m." + MapColumn("P1998_8_128", Lang) + "='" + match.Groups["v"].Value + "' ");
                }
                // ParseCondition runs after both rewrites, so it sees the m. terms already in
                // place.
                ParseCondition(sqlConditionBuilder, "mc");
            }
            else
            {
                // With no condition, only the language filter applies.
                sqlConditionBuilder.Append(" WHERE mc." + MapColumn("P1998_16_205") + " LIKE '%|" + Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "mc");
            }
            else
            {
                // With no sort given, the newest values of P1998_16_195 come first.
                sort = " ORDER BY mc." + MapColumn("P1998_16_195") + " DESC";
            }
            var sqlBuilder = new System.Text.StringBuilder("SELECT");
            // TOP limits the fetch to every row up to the end of the wanted page. Example: page 3,
            // pageSize 10 gives TOP 30. With page or pageSize at zero or below, no TOP is added.
            if (page > 0 && pageSize > 0)
            {
                sqlBuilder.Append(" TOP " + page * pageSize);
            }
            sqlBuilder.Append(" mc." + MapColumn("P1998_16_194"));
            sqlBuilder.Append(",mc." + MapColumn("P1998_16_195"));
            sqlBuilder.Append(",mc." + MapColumn("P1998_16_196"));
            sqlBuilder.Append(",mc." + MapColumn("P1998_16_197"));
            sqlBuilder.Append(",mc." + MapColumn("P1998_16_198"));
            sqlBuilder.Append(",mc." + MapColumn("P1998_16_199"));
            sqlBuilder.Append(",mc." + MapColumn("P1998_16_200"));
            sqlBuilder.Append(",mc." + MapColumn("P1998_16_201"));
            sqlBuilder.Append(",mc." + MapColumn("P1998_16_202"));
            sqlBuilder.Append(",mc." + MapColumn("P1998_16_203"));
            sqlBuilder.Append(",mc." + MapColumn("P1998_16_204"));
            sqlBuilder.Append(",mc." + MapColumn("P1998_16_208"));
            sqlBuilder.Append(",m." + MapColumn("P1998_8_127"));
            sqlBuilder.Append(",m." + MapColumn("P1998_8_128", Lang));
            sqlBuilder.Append(" FROM " + MapTable("O1998_16") + " AS mc");
            sqlBuilder.Append(joinSql + sqlConditionBuilder + sort);
            Command.CommandText = sqlBuilder.ToString();
            int count = 0;
            int temp = 0;
            // Example: page 3, pageSize 10 gives start 20, so the loop skips 20 rows and stops
            // after adding 10.
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            DataRow row; int i;
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off skipping and the page limit, so every fetched row is
                // added. With page 0 and pageSize 10, start is -10, nothing is skipped, and the
                // first 10 rows are returned.
                if (pageSize != -1)
                {
                    if (count < start)
                    {
                        count++;
                        continue;
                    }
                    if (temp == pageSize)
                    {
                        break;
                    }
                }
                row = dt.NewRow();
                i = 0;
                row["P1998_16_194"] = DataReader[i++];
                row["P1998_16_195"] = DataReader[i++];
                row["P1998_16_196"] = DataReader[i++];
                // Same DBNull to Guid.Empty rule as in Get, for the same three columns.
                row["P1998_16_197"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1998_16_198"] = DataReader[i++];
                row["P1998_16_199"] = DataReader[i++];
                row["P1998_16_200"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1998_16_201"] = DataReader[i++];
                row["P1998_16_202"] = DataReader[i++];
                row["P1998_16_203"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1998_16_204"] = DataReader[i++];
                row["P1998_16_208"] = DataReader[i++];
                // The last two ordinals are the joined m columns, appended after the twelve mc
                // columns in the SELECT.
                row["P1998_16_206"] = DataReader[i++];
                row["P1998_16_207"] = DataReader[i++];
                dt.Rows.Add(row);
                temp++;
            }
            DataReader.Close();
            return dt;
        }
        /// <summary>
        /// Counts the rows List would return without paging. It builds the WHERE clause the same
        /// way as List, so the two stay consistent only if both are changed together.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            string joinSql = " INNER JOIN " + MapTable("O1998_8") + " AS m ON m." + MapColumn("P1998_8_126") + "=mc." + MapColumn("P1998_16_196");
            var sqlConditionBuilder = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sqlConditionBuilder.Append(" WHERE P1998_16_205 LIKE '%|" + Lang + "|%' AND ");
                sqlConditionBuilder.Append("(" + condition + ")");
                Match match = Regex.Match(sqlConditionBuilder.ToString(), @"(?<!\w)P1998_16_206\s?=\s?(?<v>.*)(\s|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    sqlConditionBuilder.Remove(match.Index, match.Length);
                    sqlConditionBuilder.Insert(match.Index, " m." + MapColumn("P1998_8_127") + "=" + match.Groups["v"].Value + " ");
                }
                match = Regex.Match(sqlConditionBuilder.ToString(), @"(?<!\w)P1998_16_207\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    sqlConditionBuilder.Remove(match.Index, match.Length);
                    sqlConditionBuilder.Insert(match.Index, " m." + MapColumn("P1998_8_128", Lang) + "='" + match.Groups["v"].Value + "' ");
                }
                ParseCondition(sqlConditionBuilder, "mc");
            }
            else
            {
                sqlConditionBuilder.Append(" WHERE mc." + MapColumn("P1998_16_205") + " LIKE '%|" + Lang + "|%'");
            }
            // No ORDER BY or TOP here, because only the total is needed; the INNER JOIN still
            // drops rows with no match in O1998_8.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_16") + " AS mc"
                + joinSql + sqlConditionBuilder;
            return System.Convert.ToInt32(Command.ExecuteScalar());
        }
#region DalBase 成员
        /// <summary>
        /// Explicit IDalBase implementation that only forwards to the inherited CheckRight. It can
        /// be reached only through an IDalBase reference.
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
        #endregion
    }
}
