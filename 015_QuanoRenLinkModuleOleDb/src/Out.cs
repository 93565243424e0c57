/*
 * Reads and writes rows of the O1884_5 table through a shared OleDb command, and lists them joined
 * to O1884_1 for the current language. Single-row methods look a row up by either its P1884_5_80
 * Guid or its P1884_5_81 key, using positional ? placeholders. List and GetRecordCount build the
 * same WHERE text from a free-form condition, so a count and a page describe one row set. List and
 * HotList page on the client: they ask for the first page*pageSize rows and skip the earlier pages
 * while reading. Every method overwrites the inherited Command's text and parameters, so calls on
 * one instance must run one at a time.
 */
using System.Collections.Generic;
using System.Data;
using QuanoRen.LinkModule.Dal;

namespace QuanoRen.LinkModule.OleDb
{
    /// <summary>
    /// Every table, column and parameter type in the SQL goes through MapTable, MapColumn or
    /// MapType. DataTable column types come from MapCSType.
    /// </summary>
    public class Out : OleDbBase, IOut
    {
        public int GetInnerIDFromGuid(System.Guid guid)
        {
            // Converts a Guid in P1884_5_80 to the matching P1884_5_81 value.
            this.Command.CommandText = "SELECT "
                + this.MapColumn("P1884_5_81")
                + " FROM "
                + this.MapTable("O1884_5")
                + " WHERE "
                + this.MapColumn("P1884_5_80")
                + "=?";
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1884_5_80", this.MapType("P1884_5_80")).Value = guid;
            // ExecuteScalar returns null when no row matches, which becomes 0.
            object id = this.Command.ExecuteScalar();
            return id == null ? 0 : (int)id;
        }

        /// <summary>
        /// The reverse of GetInnerIDFromGuid; an unmatched id yields Guid.Empty.
        /// </summary>
        public System.Guid GetGuidFromInnerID(object id)
        {
            this.Command.CommandText = "SELECT "
                + this.MapColumn("P1884_5_80")
                + " FROM "
                + this.MapTable("O1884_5")
                + " WHERE "
                + this.MapColumn("P1884_5_81")
                + "=?";
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1884_5_81", this.MapType("P1884_5_81")).Value = id;
            object guid = this.Command.ExecuteScalar();
            return guid == null ? System.Guid.Empty : (System.Guid)guid;
        }

        /// <summary>
        /// Returns the five P1884_5 columns of one row as a dictionary keyed by those names, or
        /// null when no row matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder("SELECT TOP 1");
            sql.Append(" " + this.MapColumn("P1884_5_80"));
            sql.Append("," + this.MapColumn("P1884_5_81"));
            sql.Append("," + this.MapColumn("P1884_5_82"));
            sql.Append("," + this.MapColumn("P1884_5_83"));
            sql.Append("," + this.MapColumn("P1884_5_84"));
            sql.Append(" FROM " + this.MapTable("O1884_5"));
            this.Command.Parameters.Clear();
            // The runtime type of id picks the key. A Guid is matched against P1884_5_80, and any
            // other value against P1884_5_81.
            if (id is System.Guid)
            {
                sql.Append(" WHERE " + this.MapColumn("P1884_5_80") + "=?");
                this.Command.Parameters.Add("@P1884_5_80", this.MapType("P1884_5_80")).Value = id;
            }
            else
            {
                sql.Append(" WHERE " + this.MapColumn("P1884_5_81") + "=?");
                this.Command.Parameters.Add("@P1884_5_81", this.MapType("P1884_5_81")).Value = id;
            }
            this.Command.CommandText = sql.ToString();
            this.DataReader = this.Command.ExecuteReader();
            // The reader is closed on both paths before returning, so the shared command can run
            // its next query.
            if (!this.DataReader.Read())
            {
                this.DataReader.Close();
                return null;
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            // Values are read by position, so these assignments must keep the same order as the
            // SELECT list above.
            int ii = 0;
            item["P1884_5_80"] = this.DataReader[ii++];
            item["P1884_5_81"] = this.DataReader[ii++];
            item["P1884_5_82"] = this.DataReader[ii++];
            item["P1884_5_83"] = this.DataReader[ii++];
            item["P1884_5_84"] = this.DataReader[ii++];
            this.DataReader.Close();
            return item;
        }

        public void Add(Dictionary<string, object> item)
        {
            System.Text.StringBuilder columns = new System.Text.StringBuilder();
            System.Text.StringBuilder values = new System.Text.StringBuilder();
            this.Command.Parameters.Clear();
            // PrepareParameters is handed both builders and the item. The INSERT is built from
            // whatever it writes into them.
            this.PrepareParameters(columns, values, item);
            this.Command.CommandText = "INSERT INTO "
                + this.MapTable("O1884_5")
                + "(" + columns + ") VALUES(" + values + ")";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the columns named in changes on the row whose P1884_5_81 equals id.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder("UPDATE " + this.MapTable("O1884_5") + " SET ");
            this.Command.Parameters.Clear();
            this.PrepareParameters(sql, changes);
            // OleDb binds ? placeholders by position. The key's parameter is added after those
            // from PrepareParameters because its ? is the last one in the text.
            this.Command.Parameters.Add("@P1884_5_81", this.MapType("P1884_5_81")).Value = id;
            this.Command.CommandText = sql
                + " WHERE "
                + this.MapColumn("P1884_5_81")
                + "=?";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by P1884_5_81 only. A missing id affects no rows and raises nothing here.
        /// </summary>
        public void Delete(int id)
        {
            this.Command.CommandText = "DELETE FROM "
                + this.MapTable("O1884_5")
                + " WHERE "
                + this.MapColumn("P1884_5_81")
                + "=?";
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1884_5_81", this.MapType("P1884_5_81")).Value = id;
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of O1884_5 rows joined to O1884_1. The result has two extra columns:
        /// P1884_5_85 holds l's P1884_1_4 text for this.Lang, and P1884_5_86 holds l.P1884_1_2.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1884_5_80", this.MapCSType("P1884_5_80"));
            dt.Columns.Add("P1884_5_81", this.MapCSType("P1884_5_81"));
            dt.Columns.Add("P1884_5_82", this.MapCSType("P1884_5_82"));
            dt.Columns.Add("P1884_5_83", this.MapCSType("P1884_5_83"));
            dt.Columns.Add("P1884_5_84", this.MapCSType("P1884_5_84"));
            dt.Columns.Add("P1884_5_85", this.MapCSType("P1884_5_85"));
            dt.Columns.Add("P1884_5_86", this.MapCSType("P1884_5_86"));
            this.Command.Parameters.Clear();

            // The inner join drops any O1884_5 row whose P1884_5_82 has no matching P1884_1_1 in
            // O1884_1.
            string join = " INNER JOIN "
                + this.MapTable("O1884_1")
                + " AS l ON l."
                + this.MapColumn("P1884_1_1")
                + "=i."
                + this.MapColumn("P1884_5_82");

            System.Text.StringBuilder where = new System.Text.StringBuilder();
            // Rows are always limited to O1884_1 entries whose P1884_1_21 contains |Lang|. The
            // caller's condition is wrapped in parentheses and ANDed after that filter.
            if (!string.IsNullOrEmpty(condition))
            {
                System.Text.RegularExpressions.Match m = null;
                where.Append(" WHERE l."
                    + this.MapColumn("P1884_1_21")
                    + " LIKE '%|" + this.Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                // ParseCondition rewrites the builder in place with alias i before the two regex
                // passes below.
                this.ParseCondition(where, "i");

                // P1884_5_85 is not a column of O1884_5, so a LIKE 'x' or = 'x' test on it is
                // turned into the same test on l's language column. Only the first match is
                // replaced. The name must be preceded by the start, a space or an opening bracket.
                // Because .* is greedy, the value runs to the last quote that is followed by a
                // space, a bracket or the end.
                m = System.Text.RegularExpressions.Regex.Match
                (
                    where.ToString(),
                    @"(?<=(^|\s|\())P1884_5_85((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled
                );
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    // Group a is set only for the LIKE form, so the operator the caller used is
                    // kept.
                    if (m.Groups["a"].Success)
                    {
                        where.Insert(m.Index,
                            " (l."
                            + this.MapColumn("P1884_1_4", this.Lang)
                            + " LIKE '" + m.Groups["v"].Value + "') ");
                    }
                    else
                    {
                        where.Insert(m.Index,
                            " (l."
                            + this.MapColumn("P1884_1_4", this.Lang)
                            + "='" + m.Groups["v"].Value + "') ");
                    }
                }

                // Likewise, P1884_5_86 = digits becomes a test on l.P1884_1_2. Only an unquoted
                // whole number matches, for example P1884_5_86=12 becomes (l.P1884_1_2=12).
                m = System.Text.RegularExpressions.Regex.Match
                (
                    where.ToString(),
                    @"(?<=(^|\s|\())P1884_5_86\s?=\s?(?<v>\d+)(?=(\s|\)|$))",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled
                );
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    where.Insert(m.Index,
                        " (l."
                        + this.MapColumn("P1884_1_2")
                        + "=" + m.Groups["v"].Value + ") ");
                }
            }
            else
            {
                where.Append(" WHERE l."
                    + this.MapColumn("P1884_1_21")
                    + " LIKE '%|" + this.Lang + "|%'");
            }

            // order by
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + this.ParseSort(sort, "i");
            else
                sort = " ORDER BY i." + this.MapColumn("P1884_5_83") + " DESC";

            System.Text.StringBuilder sql = new System.Text.StringBuilder("SELECT");
            // A page of 0 or less, or a pageSize of 0 or less, leaves out TOP, and the whole
            // filtered set is read.
            if (page > 0 && pageSize > 0)
                sql.Append(" TOP " + (page * pageSize));
            sql.Append(" i." + this.MapColumn("P1884_5_80"));
            sql.Append(",i." + this.MapColumn("P1884_5_81"));
            sql.Append(",i." + this.MapColumn("P1884_5_82"));
            sql.Append(",i." + this.MapColumn("P1884_5_83"));
            sql.Append(",i." + this.MapColumn("P1884_5_84"));
            sql.Append(",l." + this.MapColumn("P1884_1_4", this.Lang));
            sql.Append(",l." + this.MapColumn("P1884_1_2"));
            sql.Append(" FROM " + this.MapTable("O1884_5") + " AS i");
            // The default order is newest first on i.P1884_5_83 when no sort is given.
            sql.Append(join + where + sort);
            this.Command.CommandText = sql.ToString();

            int ri = 0;
            int rii = 0;
            // Example: page 3 with pageSize 10 sends TOP 30, sets min to 20, skips 20 rows and
            // keeps the next 10.
            int min = (page - 1) * pageSize;
            this.DataReader = this.Command.ExecuteReader();
            while (this.DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the stop, so every row is kept.
                // With page 0 and pageSize 10, min is -10, nothing is skipped, and at most 10 rows
                // are kept.
                if (pageSize != -1)
                {
                    if (ri < min)
                    {
                        ri++;
                        continue;
                    }
                    else if (rii == pageSize)
                        break;
                }

                // Reader positions follow the SELECT list, so the last two fields are l's language
                // column and l.P1884_1_2.
                DataRow dr = dt.NewRow();
                int ii = 0;
                dr["P1884_5_80"] = this.DataReader[ii++];
                dr["P1884_5_81"] = this.DataReader[ii++];
                dr["P1884_5_82"] = this.DataReader[ii++];
                dr["P1884_5_83"] = this.DataReader[ii++];
                dr["P1884_5_84"] = this.DataReader[ii++];
                dr["P1884_5_85"] = this.DataReader[ii++];
                dr["P1884_5_86"] = this.DataReader[ii++];
                dt.Rows.Add(dr);
                rii++;
            }
            this.DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Builds the same join and WHERE text as List, including both rewrites, so its count
        /// matches the rows List can page through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            this.Command.Parameters.Clear();
            string join = " INNER JOIN "
                + this.MapTable("O1884_1")
                + " AS l ON l."
                + this.MapColumn("P1884_1_1")
                + "=i."
                + this.MapColumn("P1884_5_82");

            System.Text.StringBuilder where = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                System.Text.RegularExpressions.Match m = null;
                where.Append(" WHERE l."
                    + this.MapColumn("P1884_1_21")
                    + " LIKE '%|" + this.Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                this.ParseCondition(where, "i");

                m = System.Text.RegularExpressions.Regex.Match
                (
                    where.ToString(),
                    @"(?<=(^|\s|\())P1884_5_85((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled
                );
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        where.Insert(m.Index,
                            " (l."
                            + this.MapColumn("P1884_1_4", this.Lang)
                            + " LIKE '" + m.Groups["v"].Value + "') ");
                    }
                    else
                    {
                        where.Insert(m.Index,
                            " (l."
                            + this.MapColumn("P1884_1_4", this.Lang)
                            + "='" + m.Groups["v"].Value + "') ");
                    }
                }

                m = System.Text.RegularExpressions.Regex.Match
                (
                    where.ToString(),
                    @"(?<=(^|\s|\())P1884_5_86\s?=\s?(?<v>\d+)(?=(\s|\)|$))",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled
                );
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    where.Insert(m.Index,
                        " (l."
                        + this.MapColumn("P1884_1_2")
                        + "=" + m.Groups["v"].Value + ") ");
                }
            }
            else
            {
                where.Append(" WHERE l."
                    + this.MapColumn("P1884_1_21")
                    + " LIKE '%|" + this.Lang + "|%'");
            }

            this.Command.CommandText = "SELECT COUNT(*) FROM "
                + this.MapTable("O1884_5")
                + " AS i"
                + join
                + where;
            // Convert.ToInt32 is used because the provider's type for COUNT(*) depends on the
            // database.
            return System.Convert.ToInt32(this.Command.ExecuteScalar());
        }

        /// <summary>
        /// Groups recent O1884_5 rows by their O1884_1 entry and counts them per entry. Results
        /// come most counted first and are paged like List.
        /// </summary>
        public DataTable HotList(int page, int pageSize, int day)
        {
            DataTable dt = new DataTable();
            // The six DataTable columns receive the six selected values in order. l.P1884_1_1
            // fills P1884_5_82, l.P1884_1_2 fills P1884_5_86, the language column fills
            // P1884_5_85, P1884_1_5 and P1884_1_6 fill P1884_5_88 and P1884_5_89, and the count
            // fills P1884_5_87.
            dt.Columns.Add("P1884_5_82", this.MapCSType("P1884_5_82"));
            dt.Columns.Add("P1884_5_86", this.MapCSType("P1884_5_86"));
            dt.Columns.Add("P1884_5_85", this.MapCSType("P1884_5_85"));
            dt.Columns.Add("P1884_5_88", this.MapCSType("P1884_5_88"));
            dt.Columns.Add("P1884_5_89", this.MapCSType("P1884_5_89"));
            dt.Columns.Add("P1884_5_87", this.MapCSType("P1884_5_87"));

            System.Text.StringBuilder sql = new System.Text.StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
                sql.Append(" TOP " + (page * pageSize));
            sql.Append(" l." + this.MapColumn("P1884_1_1"));
            sql.Append(",l." + this.MapColumn("P1884_1_2"));
            sql.Append(",l." + this.MapColumn("P1884_1_4", this.Lang));
            sql.Append(",l." + this.MapColumn("P1884_1_5"));
            sql.Append(",l." + this.MapColumn("P1884_1_6"));
            sql.Append(","
                + "COUNT("
                + "*)");
            sql.Append(" FROM " + this.MapTable("O1884_5") + " AS i"
                + " INNER JOIN "
                + this.MapTable("O1884_1")
                + " AS l ON l." + this.MapColumn("P1884_1_1")
                + "=i." + this.MapColumn("P1884_5_82"));
            // Besides the language filter, an entry needs P1884_1_12 false and P1884_1_13 true.
            // The date bound uses the Access DateAdd function with today's date and no time. With
            // day 7, a row counts when P1884_5_83 is at or after midnight seven days before today.
            sql.Append(" WHERE l."
                + this.MapColumn("P1884_1_21")
                + " LIKE '%|" + this.Lang + "|%' AND l."
                + this.MapColumn("P1884_1_12") + "=false AND l."
                + this.MapColumn("P1884_1_13") + "=true"
                + " AND i."
                + this.MapColumn("P1884_5_83")
                + ">=DateAdd('d',-" + day + ",'"
                + System.DateTime.Now.ToString("yyyy-MM-dd") + "')");
            // Every non-aggregate column in the SELECT list is repeated here, as GROUP BY
            // requires.
            sql.Append(" GROUP BY l."
                + this.MapColumn("P1884_1_1")
                + ",l." + this.MapColumn("P1884_1_2")
                + ",l." + this.MapColumn("P1884_1_4", this.Lang)
                + ",l." + this.MapColumn("P1884_1_5")
                + ",l." + this.MapColumn("P1884_1_6"));
            // Column 6 is the COUNT(*) value, so the most counted entries come first.
            sql.Append(" ORDER BY 6 DESC");
            this.Command.CommandText = sql.ToString();

            int ri = 0;
            int rii = 0;
            // Page skipping works as in List. For example, page 2 with pageSize 5 sends TOP 10,
            // skips 5 rows and keeps up to 5.
            int min = (page - 1) * pageSize;
            this.DataReader = this.Command.ExecuteReader();
            while (this.DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (ri < min)
                    {
                        ri++;
                        continue;
                    }
                    else if (rii == pageSize)
                        break;
                }

                DataRow dr = dt.NewRow();
                int ii = 0;
                dr["P1884_5_82"] = this.DataReader[ii++];
                dr["P1884_5_86"] = this.DataReader[ii++];
                dr["P1884_5_85"] = this.DataReader[ii++];
                dr["P1884_5_88"] = this.DataReader[ii++];
                dr["P1884_5_89"] = this.DataReader[ii++];
                // The sixth field read is the group count.
                dr["P1884_5_87"] = this.DataReader[ii++];
                dt.Rows.Add(dr);
                rii++;
            }
            // The reader is closed before the DataTable is returned, which frees the shared
            // command for the next call.
            this.DataReader.Close();
            return dt;
        }
    }
}
