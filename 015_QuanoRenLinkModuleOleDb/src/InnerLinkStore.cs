/*
 * Stores and queries the rows of the table named by MapTable("O1884_4"). Each row is found either
 * by its Guid column P1884_4_70 or by its P1884_4_71 column, and listings join each row to the
 * table named by MapTable("O1884_1"). Every method reuses the inherited Command and DataReader: it
 * clears the parameters, replaces CommandText and then executes, so calls on one instance must not
 * overlap. List and GetRecordCount build the same join and WHERE clause, so a count matches the
 * rows List can page through. List and HotList page on the client side: the SQL asks for TOP
 * page*pageSize rows, and the reader loop skips the earlier pages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using QuanoRen.LinkModule.Dal;

namespace QuanoRen.LinkModule.OleDb
{
    /// <summary>
    /// Logical names such as P1884_4_70 go through MapColumn, MapTable, MapType and MapCSType; raw
    /// names never appear in the SQL.
    /// </summary>
    public class In : OleDbBase, IIn, IDalBase
    {
        #region IIn 成员

        /// <summary>
        /// Returns the P1884_4_71 value of the row whose Guid matches, or 0 when ExecuteScalar
        /// returns null because no row matched.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // OleDb placeholders are positional "?", so the parameter name added below is only a
            // label and the order of Add calls is what binds values.
            Command.CommandText = "SELECT " + MapColumn("P1884_4_71") + " FROM " + MapTable("O1884_4") + " WHERE " + MapColumn("P1884_4_70") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_4_70", MapType("P1884_4_70")).Value = guid;

            object id = Command.ExecuteScalar();
            return id == null ? 0 : (int)id;
        }

        /// <summary>
        /// Inverse of GetInnerIDFromGuid; Guid.Empty stands for "no matching row".
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.CommandText = "SELECT " + MapColumn("P1884_4_70") + " FROM " + MapTable("O1884_4") + " WHERE " + MapColumn("P1884_4_71") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_4_71", MapType("P1884_4_71")).Value = id;

            object guid = Command.ExecuteScalar();
            return guid == null ? Guid.Empty : (Guid)guid;
        }

        /// <summary>
        /// A Guid argument selects by P1884_4_70 and any other value selects by P1884_4_71. Returns
        /// null when nothing matches, otherwise five entries keyed by the logical column names.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            // TOP 1 keeps the reader to at most one row even if the key is not unique.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1884_4_70"));
            sb.Append("," + MapColumn("P1884_4_71"));
            sb.Append("," + MapColumn("P1884_4_72"));
            sb.Append("," + MapColumn("P1884_4_73"));
            sb.Append("," + MapColumn("P1884_4_74"));
            sb.Append(" FROM " + MapTable("O1884_4"));
            Command.Parameters.Clear();
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1884_4_70") + "=?");
                Command.Parameters.Add("@P1884_4_70", MapType("P1884_4_70")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1884_4_71") + "=?");
                Command.Parameters.Add("@P1884_4_71", MapType("P1884_4_71")).Value = id;
            }
            Command.CommandText = sb.ToString();

            // The reader is stored in the shared field and closed on both the empty and the found
            // path before returning.
            DataReader = Command.ExecuteReader();
            if (!DataReader.Read())
            {
                DataReader.Close();
                return null;
            }
            // Values are read by position, so the order of these reads must follow the order of
            // the Append calls above.
            int i = 0;
            data["P1884_4_70"] = DataReader[i++];
            data["P1884_4_71"] = DataReader[i++];
            data["P1884_4_72"] = DataReader[i++];
            data["P1884_4_73"] = DataReader[i++];
            data["P1884_4_74"] = DataReader[i++];
            DataReader.Close();

            return data;
        }

        /// <summary>
        /// The column list and the values list both come from PrepareParameters applied to the item
        /// dictionary.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            StringBuilder columns = new StringBuilder(), values = new StringBuilder();
            // Cleared first so that no parameters left over from an earlier call on the shared
            // Command are sent with the insert.
            Command.Parameters.Clear();
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1884_4") + "(" + columns + ") VALUES(" + values + ")";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// The SET part comes from PrepareParameters over changes. The key parameter is added after
        /// it because its "?" comes last in the final text.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1884_4") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            Command.Parameters.Add("@P1884_4_71", MapType("P1884_4_71")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1884_4_71") + "=?";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by P1884_4_71; a key that matches no row deletes nothing.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1884_4") + " WHERE " + MapColumn("P1884_4_71") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_4_71", MapType("P1884_4_71")).Value = id;

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns seven columns: five from the stored row, plus the Lang-specific P1884_1_4 and
        /// P1884_1_2 from the joined row, under the names P1884_4_75 and P1884_4_76.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P1884_4_70", MapCSType("P1884_4_70"));
            dataTable.Columns.Add("P1884_4_71", MapCSType("P1884_4_71"));
            dataTable.Columns.Add("P1884_4_72", MapCSType("P1884_4_72"));
            dataTable.Columns.Add("P1884_4_73", MapCSType("P1884_4_73"));
            dataTable.Columns.Add("P1884_4_74", MapCSType("P1884_4_74"));
            dataTable.Columns.Add("P1884_4_75", MapCSType("P1884_4_75"));
            dataTable.Columns.Add("P1884_4_76", MapCSType("P1884_4_76"));

            Command.Parameters.Clear();

            // Each stored row joins to the O1884_1 row whose P1884_1_1 equals its P1884_4_72.
            string join = " INNER JOIN " + MapTable("O1884_1") + " AS l ON l."+MapColumn("P1884_1_1")+"=i."+MapColumn("P1884_4_72");

            StringBuilder where = new StringBuilder();
            // The language filter keeps joined rows whose P1884_1_21 contains "|Lang|"; for
            // example "|en|fr|" matches Lang "fr". A caller's condition is ANDed after it, in
            // parentheses, and then passed to ParseCondition with alias "i".
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                where.Append(" WHERE l." + MapColumn("P1884_1_21") + " LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "i");
                // P1884_4_75 is not a column of "i", so the first such term is rewritten to the
                // joined name column. For example, "P1884_4_75 LIKE '%a%'" becomes " (l.<name>
                // LIKE '%a%') ", while "=" keeps an equality. The greedy value group runs to the
                // last quote that is followed by a space, ")" or the end.
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_4_75((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        where.Insert(m.Index, " (l." + MapColumn("P1884_1_4", Lang) + " LIKE '" + m.Groups["v"].Value + "') ");
                    }
                    else
                    {
                        where.Insert(m.Index, " (l." + MapColumn("P1884_1_4", Lang) + "='" + m.Groups["v"].Value + "') ");
                    }
                }
                // Likewise, the first "P1884_4_76=<digits>" term, such as "P1884_4_76 = 3",
                // becomes " (l.<P1884_1_2>=3) "; only whole numbers match.
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_4_76\s?=\s?(?<v>\d+)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    where.Insert(m.Index, " (l." + MapColumn("P1884_1_2") + "=" + m.Groups["v"].Value + ") ");
                }
            }
            else
            {
                where.Append(" WHERE l." + MapColumn("P1884_1_21") + " LIKE '%|" + Lang + "|%'");
            }

            // The sort text goes through ParseSort with alias "i"; without one, rows come newest
            // first by P1884_4_73.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "i");
            }
            else
            {
                sort = " ORDER BY i." + MapColumn("P1884_4_73") + " DESC";
            }

            StringBuilder sb = new StringBuilder("SELECT");
            // For page 3 and pageSize 20 this asks for TOP 60, and the loop below keeps rows
            // 41–60. If page or pageSize is not positive, no TOP is added.
            if (page > 0 && pageSize > 0)
            {
                sb.Append(" TOP " + (page * pageSize));
            }
            // The select order must match the seven positional reads in the loop.
            sb.Append(" i." + MapColumn("P1884_4_70"));
            sb.Append(",i." + MapColumn("P1884_4_71"));
            sb.Append(",i." + MapColumn("P1884_4_72"));
            sb.Append(",i." + MapColumn("P1884_4_73"));
            sb.Append(",i." + MapColumn("P1884_4_74"));
            sb.Append(",l." + MapColumn("P1884_1_4", Lang));
            sb.Append(",l." + MapColumn("P1884_1_2"));

            sb.Append(" FROM " + MapTable("O1884_4") + " AS i");
            sb.Append(join + where + sort);

            Command.CommandText = sb.ToString();

            int index = 0;
            int counter = 0;
            // Number of rows to skip: (3 - 1) * 20 = 40 in the example above.
            int start = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the stop, so every row the query
                // returns is copied.
                if (pageSize != -1)
                {
                    if (index < start)
                    {
                        index++;
                        continue;
                    }
                    else if (counter == pageSize)
                    {
                        break;
                    }
                }
                DataRow dr = dataTable.NewRow();
                int i=0;
                dr["P1884_4_70"] = DataReader[i++];
                dr["P1884_4_71"] = DataReader[i++];
                dr["P1884_4_72"] = DataReader[i++];
                dr["P1884_4_73"] = DataReader[i++];
                dr["P1884_4_74"] = DataReader[i++];
                dr["P1884_4_75"] = DataReader[i++];
                dr["P1884_4_76"] = DataReader[i++];

                dataTable.Rows.Add(dr);
                counter++;
            }
            DataReader.Close();

            return dataTable;
        }


        /// <summary>
        /// Counts rows under the same join and the same rewritten filter as List, without sort or
        /// TOP, so it gives the total for List's paging.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            string joins = " INNER JOIN " + MapTable("O1884_1") + " AS l ON l." + MapColumn("P1884_1_1") + "=i." + MapColumn("P1884_4_72");

            StringBuilder where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {

                Match m = null;
                where.Append(" WHERE l." + MapColumn("P1884_1_21") + " LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "i");
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_4_75((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        where.Insert(m.Index, " (l." + MapColumn("P1884_1_4", Lang) + " LIKE '" + m.Groups["v"].Value + "') ");
                    }
                    else
                    {
                        where.Insert(m.Index, " (l." + MapColumn("P1884_1_4", Lang) + "='" + m.Groups["v"].Value + "') ");
                    }
                }
                m = Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1884_4_76\s?=\s?(?<v>\d+)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    where.Insert(m.Index, " (l." + MapColumn("P1884_1_2") + "=" + m.Groups["v"].Value + ") ");
                }
            }
            else
            {
                where.Append(" WHERE l." + MapColumn("P1884_1_21") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1884_4") + " AS i" + joins + where;
            // Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Ranks O1884_1 rows by how many joined O1884_4 rows have a P1884_4_73 within the last
        /// `day` days. The result uses P1884_4_7x names: P1884_1_1→72, P1884_1_2→76, the name→75,
        /// P1884_1_5→78, P1884_1_6→79, and the count→77.
        /// </summary>
        public DataTable HotList(int page, int pageSize, int day)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P1884_4_72", MapCSType("P1884_4_72"));
            dataTable.Columns.Add("P1884_4_76", MapCSType("P1884_4_76"));
            dataTable.Columns.Add("P1884_4_75", MapCSType("P1884_4_75"));
            dataTable.Columns.Add("P1884_4_78", MapCSType("P1884_4_78"));
            dataTable.Columns.Add("P1884_4_79", MapCSType("P1884_4_79"));
            dataTable.Columns.Add("P1884_4_77", MapCSType("P1884_4_77"));

            StringBuilder sb = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
            {
                sb.Append(" TOP " + (page * pageSize));
            }
            sb.Append(" l." + MapColumn("P1884_1_1"));
            sb.Append(",l." + MapColumn("P1884_1_2"));
            sb.Append(",l." + MapColumn("P1884_1_4", Lang));
            sb.Append(",l." + MapColumn("P1884_1_5"));
            sb.Append(",l." + MapColumn("P1884_1_6"));
            sb.Append(",COUNT(*)");

            sb.Append(" FROM " + MapTable("O1884_4") + " AS i");
            sb.Append(" INNER JOIN " + MapTable("O1884_1") + " AS l ON l." + MapColumn("P1884_1_1") + "=i." + MapColumn("P1884_4_72"));
            // Besides the language match, only rows where P1884_1_12 is false and P1884_1_13 is
            // true are counted.
            sb.Append(" WHERE l." + MapColumn("P1884_1_21") + " LIKE '%|" + Lang + "|%' AND l." + MapColumn("P1884_1_12") + "=false AND l." + MapColumn("P1884_1_13") + "=true");
            // The cutoff is today's local date (date only) moved back `day` days through DateAdd;
            // day = 7 keeps rows stamped on or after seven days before today.
            sb.Append(" AND i." + MapColumn("P1884_4_73") + ">=DateAdd('d',-" + day + ",'" + DateTime.Now.ToString("yyyy-MM-dd") + "')");
            sb.Append(" GROUP BY l." + MapColumn("P1884_1_1") + ",l." + MapColumn("P1884_1_2") + ",l." + MapColumn("P1884_1_4", Lang) + ",l." + MapColumn("P1884_1_5") + ",l." + MapColumn("P1884_1_6"));
            // Ordinal 6 is COUNT(*), so the most frequent come first.
            sb.Append(" ORDER BY 6 DESC");

            Command.CommandText = sb.ToString();

            int index = 0;
            int counter = 0;
            // Same skip-and-stop paging as List, including the -1 case that returns everything.
            int start = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (index < start)
                    {
                        index++;
                        continue;
                    }
                    else if (counter == pageSize)
                    {
                        break;
                    }
                }
                DataRow dr = dataTable.NewRow();
                int i=0;
                dr["P1884_4_72"] = DataReader[i++];
                dr["P1884_4_76"] = DataReader[i++];
                dr["P1884_4_75"] = DataReader[i++];
                dr["P1884_4_78"] = DataReader[i++];
                dr["P1884_4_79"] = DataReader[i++];
                dr["P1884_4_77"] = DataReader[i++];

                dataTable.Rows.Add(dr);
                counter++;
            }
            DataReader.Close();

            return dataTable;
        }
        #endregion

        /// <summary>
        /// An explicit IDalBase member that reads and writes the inherited CheckRight, so both
        /// views share one value.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
