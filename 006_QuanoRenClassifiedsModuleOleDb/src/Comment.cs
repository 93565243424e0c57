/*
 * Reads and writes rows of table O2616_4 through the Command and DataReader members this class
 * inherits, passing rows around as string-keyed dictionaries or as a DataTable. Each query method
 * clears the shared Command's parameters and replaces its text before running it, and each method
 * that opens a reader closes it before returning normally. Add and Modify tag a row's P2616_4_108
 * value with the current Lang between pipe characters. List and GetRecordCount only see rows whose
 * P2616_4_108 holds that tag, and they join O2616_1 so that two extra columns can be read and
 * filtered.
 */
namespace QuanoRen.ClassifiedsModule.OleDb
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Text;
    using System.Text.RegularExpressions;
    using QuanoRen.ClassifiedsModule.Dal;

    /// <summary>
    /// Implements IComment over O2616_4. A row is keyed either by a Guid in P2616_4_90 or by an
    /// integer in P2616_4_91, and table and column names go through MapTable and MapColumn before
    /// they reach any SQL.
    /// </summary>
    public class Comment : OleDbBase, IComment, IDalBase
    {
        #region IComment Members

        /// <summary>
        /// Looks up P2616_4_91 for the row whose P2616_4_90 equals guid and returns it as an int.
        /// ExecuteScalar yields null when no row matches, which becomes 0.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            // OLE DB fills ? placeholders by position, so this single parameter fills the single ?
            // in the WHERE clause; its name is not what links the two.
            Command.Parameters.Add("@P2616_4_90", MapType("P2616_4_90")).Value = guid;
            Command.CommandText = string.Concat("SELECT ", MapColumn("P2616_4_91"), " FROM ", MapTable("O2616_4"), " WHERE ", MapColumn("P2616_4_90"), "=?");
            object id = Command.ExecuteScalar();
            if (id == null)
            {
                return 0;
            }

            return (int)id;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: reads P2616_4_90 for the row whose P2616_4_91 equals id,
        /// and returns Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2616_4_91", MapType("P2616_4_91")).Value = id;
            Command.CommandText = string.Concat("SELECT ", MapColumn("P2616_4_90"), " FROM ", MapTable("O2616_4"), " WHERE ", MapColumn("P2616_4_91"), "=?");
            object guid = Command.ExecuteScalar();
            if (guid == null)
            {
                return Guid.Empty;
            }

            return (Guid)guid;
        }

        /// <summary>
        /// Loads one row into a dictionary keyed by the logical column names, or returns null when
        /// nothing matches. A Guid id is matched against P2616_4_90 and any other value against
        /// P2616_4_91.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder();
            // TOP 1 keeps at most one row. The order of this select list, with P2616_4_98 placed
            // after P2616_4_102, is the order the ordinal reads below depend on.
            sql.Append("SELECT TOP 1");
            sql.Append(" " + MapColumn("P2616_4_90"));
            sql.Append("," + MapColumn("P2616_4_91"));
            sql.Append("," + MapColumn("P2616_4_92"));
            sql.Append("," + MapColumn("P2616_4_93"));
            sql.Append("," + MapColumn("P2616_4_94"));
            sql.Append("," + MapColumn("P2616_4_95"));
            sql.Append("," + MapColumn("P2616_4_96"));
            sql.Append("," + MapColumn("P2616_4_97"));
            sql.Append("," + MapColumn("P2616_4_99"));
            sql.Append("," + MapColumn("P2616_4_100"));
            sql.Append("," + MapColumn("P2616_4_101"));
            sql.Append("," + MapColumn("P2616_4_102"));
            sql.Append("," + MapColumn("P2616_4_98"));
            sql.Append("," + MapColumn("P2616_4_103"));
            sql.Append("," + MapColumn("P2616_4_104"));
            sql.Append("," + MapColumn("P2616_4_105"));
            sql.Append("," + MapColumn("P2616_4_106"));
            sql.Append("," + MapColumn("P2616_4_107"));

            sql.Append(" FROM " + MapTable("O2616_4"));
            // The runtime type of id picks the key column, so an int and a Guid for the same row
            // reach it through different WHERE clauses.
            if (id is Guid)
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P2616_4_90") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2616_4_90", MapType("P2616_4_90")).Value = id;
            }
            else
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P2616_4_91") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2616_4_91", MapType("P2616_4_91")).Value = id;
            }

            DataReader = Command.ExecuteReader();
            // The reader is closed before the early return, so the shared DataReader is not left
            // open.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();
            // i walks the reader by ordinal, so each assignment must keep the same position as its
            // column in the SELECT list above. Adding a column in one place but not the other
            // shifts every later key onto the wrong value.
            int i = 0;
            item["P2616_4_90"] = DataReader[i++];
            item["P2616_4_91"] = DataReader[i++];
            // P2616_4_92, P2616_4_100 and P2616_4_103 turn a database null into Guid.Empty, while
            // every other column keeps DBNull.Value as read.
            item["P2616_4_92"] = ((DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i]); i++;
            item["P2616_4_93"] = DataReader[i++];
            item["P2616_4_94"] = DataReader[i++];
            item["P2616_4_95"] = DataReader[i++];
            item["P2616_4_96"] = DataReader[i++];
            item["P2616_4_97"] = DataReader[i++];
            item["P2616_4_99"] = DataReader[i++];
            item["P2616_4_100"] = ((DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i]); i++;
            item["P2616_4_101"] = DataReader[i++];
            item["P2616_4_102"] = DataReader[i++];
            item["P2616_4_98"] = DataReader[i++];
            item["P2616_4_103"] = ((DataReader[i] == DBNull.Value) ? Guid.Empty : DataReader[i]); i++;
            item["P2616_4_104"] = DataReader[i++];
            item["P2616_4_105"] = DataReader[i++];
            item["P2616_4_106"] = DataReader[i++];
            item["P2616_4_107"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts a row built from item after adding P2616_4_108 set to the current language
        /// between pipes, for example |en| when Lang is en. The key goes into the caller's own
        /// dictionary, and Dictionary.Add throws if item already holds it.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P2616_4_108", "|" + Lang + "|");
            StringBuilder columnsName = new StringBuilder();
            StringBuilder columnsValue = new StringBuilder();
            // PrepareParameters receives both builders and the item. The INSERT below places
            // whatever it writes into them as the column list and as the VALUES list.
            PrepareParameters(columnsName, columnsValue, item);
            Command.CommandText = string.Concat("INSERT INTO ", MapTable("O2616_4"), "(", columnsName, ") VALUES(", columnsValue, ")");
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row whose P2616_4_91 equals id, first making sure P2616_4_108 lists the
        /// current language. Example: with a stored |en| and Lang fr the tag is missing, so |en|fr|
        /// is added to changes; with Lang en it is found and P2616_4_108 is left out of the update.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2616_4_91", MapType("P2616_4_91")).Value = id;
            Command.CommandText = string.Concat("SELECT ", MapColumn("P2616_4_108"), " FROM ", MapTable("O2616_4"), " WHERE ", MapColumn("P2616_4_91"), "=?");
            // Convert.ToString turns a null or DBNull scalar into an empty string, so Contains
            // below always has a string to test.
            string langs = Convert.ToString(Command.ExecuteScalar());
            if (!langs.Contains("|" + Lang + "|"))
            {
                changes.Add("P2616_4_108", langs + Lang + "|");
            }

            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O2616_4") + " SET ");
            // Clearing again drops the id parameter left over from the language lookup.
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            // The id parameter goes after whatever PrepareParameters adds, because the WHERE ?
            // comes last in the statement and the ? marks are filled in order.
            Command.Parameters.Add("@P2616_4_91", MapType("P2616_4_91")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P2616_4_91") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by P2616_4_91 only, so a caller holding a Guid must first turn it into that id,
        /// for example with GetInnerIDFromGuid.
        /// </summary>
        public void Delete(int id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2616_4_91", MapType("P2616_4_91")).Value = id;
            Command.CommandText = string.Concat("DELETE FROM ", MapTable("O2616_4"), " WHERE ", MapColumn("P2616_4_91"), "=?");
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of O2616_4 rows joined with O2616_1, filtered to the current language,
        /// as a DataTable of twenty columns. These are the eighteen that Get reads, plus
        /// P2616_4_123 and P2616_4_113, which are filled from the joined table.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P2616_4_90", MapCSType("P2616_4_90"));
            dt.Columns.Add("P2616_4_91", MapCSType("P2616_4_91"));
            dt.Columns.Add("P2616_4_92", MapCSType("P2616_4_92"));
            dt.Columns.Add("P2616_4_93", MapCSType("P2616_4_93"));
            dt.Columns.Add("P2616_4_94", MapCSType("P2616_4_94"));
            dt.Columns.Add("P2616_4_95", MapCSType("P2616_4_95"));
            dt.Columns.Add("P2616_4_96", MapCSType("P2616_4_96"));
            dt.Columns.Add("P2616_4_97", MapCSType("P2616_4_97"));
            dt.Columns.Add("P2616_4_99", MapCSType("P2616_4_99"));
            dt.Columns.Add("P2616_4_100", MapCSType("P2616_4_100"));
            dt.Columns.Add("P2616_4_101", MapCSType("P2616_4_101"));
            dt.Columns.Add("P2616_4_102", MapCSType("P2616_4_102"));
            dt.Columns.Add("P2616_4_98", MapCSType("P2616_4_98"));
            dt.Columns.Add("P2616_4_103", MapCSType("P2616_4_103"));
            dt.Columns.Add("P2616_4_104", MapCSType("P2616_4_104"));
            dt.Columns.Add("P2616_4_105", MapCSType("P2616_4_105"));
            dt.Columns.Add("P2616_4_106", MapCSType("P2616_4_106"));
            dt.Columns.Add("P2616_4_107", MapCSType("P2616_4_107"));
            dt.Columns.Add("P2616_4_123", MapCSType("P2616_4_123"));
            dt.Columns.Add("P2616_4_113", MapCSType("P2616_4_113"));
            Command.Parameters.Clear();
            // The inner join matches m.P2616_1_2 to mc.P2616_4_92, so rows without a matching
            // O2616_1 row drop out of both the list and the count.
            string from = " INNER JOIN " + MapTable("O2616_1") + " AS m ON m." + MapColumn("P2616_1_2") + "=mc." + MapColumn("P2616_4_92");
            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The caller's condition is wrapped in parentheses after the language filter, so
                // an OR inside it stays grouped under that filter.
                sbCondition.Append(" WHERE P2616_4_108 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");
                // P2616_4_123 is filled from m.P2616_1_3 rather than from mc. This rewrite
                // therefore turns a P2616_4_123=value term into a test on that joined column.
                Match match = Regex.Match(sbCondition.ToString(), @"(?<!\w)P2616_4_123\s?=\s?(?<v>.*)(\s|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    sbCondition.Remove(match.Index, match.Length);
                    sbCondition.Insert(match.Index, " m." + MapColumn("P2616_1_3") + "=" + match.Groups["v"].Value + " ");
                }

                // Same rewrite for P2616_4_113, which needs a quoted value and maps to the Lang
                // form of P2616_1_19. Example: P2616_4_113='abc' becomes m.<column>='abc' inside
                // the parentheses, and the lookahead leaves the closing parenthesis in place.
                match = Regex.Match(sbCondition.ToString(), @"(?<!\w)P2616_4_113\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    sbCondition.Remove(match.Index, match.Length);
                    sbCondition.Insert(match.Index, " m." + MapColumn("P2616_1_19", Lang) + "='" + match.Groups["v"].Value + "' ");
                }

                // ParseCondition runs only after both terms have been replaced, and it gets the mc
                // alias for the remaining O2616_4 columns.
                ParseCondition(sbCondition, "mc");
            }
            else
            {
                // Without a caller condition, only the language filter applies.
                sbCondition.Append(" WHERE mc." + MapColumn("P2616_4_108") + " LIKE '%|" + Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "mc");
            }
            else
            {
                // Without a sort, rows come back in descending P2616_4_91 order.
                sort = " ORDER BY mc." + MapColumn("P2616_4_91") + " DESC";
            }

            StringBuilder sql = new StringBuilder("SELECT");
            // TOP page*pageSize fetches rows up to the end of the requested page, and the loop
            // below skips the earlier pages. For page 3 and pageSize 10 the query returns at most
            // 30 rows; 20 are skipped and 10 are kept. If page or pageSize is not positive, TOP is
            // omitted.
            if (page > 0 && pageSize > 0)
            {
                sql.Append(" TOP " + (page * pageSize));
            }

            sql.Append(" mc." + MapColumn("P2616_4_90"));
            sql.Append(",mc." + MapColumn("P2616_4_91"));
            sql.Append(",mc." + MapColumn("P2616_4_92"));
            sql.Append(",mc." + MapColumn("P2616_4_93"));
            sql.Append(",mc." + MapColumn("P2616_4_94"));
            sql.Append(",mc." + MapColumn("P2616_4_95"));
            sql.Append(",mc." + MapColumn("P2616_4_96"));
            sql.Append(",mc." + MapColumn("P2616_4_97"));
            sql.Append(",mc." + MapColumn("P2616_4_99"));
            sql.Append(",mc." + MapColumn("P2616_4_100"));
            sql.Append(",mc." + MapColumn("P2616_4_101"));
            sql.Append(",mc." + MapColumn("P2616_4_102"));
            sql.Append(",mc." + MapColumn("P2616_4_98"));
            sql.Append(",mc." + MapColumn("P2616_4_103"));
            sql.Append(",mc." + MapColumn("P2616_4_104"));
            sql.Append(",mc." + MapColumn("P2616_4_105"));
            sql.Append(",mc." + MapColumn("P2616_4_106"));
            sql.Append(",mc." + MapColumn("P2616_4_107"));
            sql.Append(",m." + MapColumn("P2616_1_3"));
            sql.Append(",m." + MapColumn("P2616_1_19", Lang));
            sql.Append(" FROM " + MapTable("O2616_4") + " AS mc");
            Command.CommandText = sql + from + sbCondition + sort;
            int i = 0;
            int rIndex = 0;
            // startIndex is the number of rows to pass over before the page begins.
            int startIndex = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both the skipping and the page limit, so every row
                // the query returns is copied.
                if (pageSize != -1)
                {
                    if (i < startIndex)
                    {
                        i++;
                        continue;
                    }

                    if (rIndex == pageSize)
                    {
                        break;
                    }
                }

                DataRow dr = dt.NewRow();
                // As in Get, j follows the SELECT list by ordinal, and the two joined columns are
                // read last.
                int j = 0;
                dr["P2616_4_90"] = DataReader[j++];
                dr["P2616_4_91"] = DataReader[j++];
                dr["P2616_4_92"] = ((DataReader[j] == DBNull.Value) ? Guid.Empty : DataReader[j]); j++;
                dr["P2616_4_93"] = DataReader[j++];
                dr["P2616_4_94"] = DataReader[j++];
                dr["P2616_4_95"] = DataReader[j++];
                dr["P2616_4_96"] = DataReader[j++];
                dr["P2616_4_97"] = DataReader[j++];
                dr["P2616_4_99"] = DataReader[j++];
                dr["P2616_4_100"] = ((DataReader[j] == DBNull.Value) ? Guid.Empty : DataReader[j]); j++;
                dr["P2616_4_101"] = DataReader[j++];
                dr["P2616_4_102"] = DataReader[j++];
                dr["P2616_4_98"] = DataReader[j++];
                dr["P2616_4_103"] = ((DataReader[j] == DBNull.Value) ? Guid.Empty : DataReader[j]); j++;
                dr["P2616_4_104"] = DataReader[j++];
                dr["P2616_4_105"] = DataReader[j++];
                dr["P2616_4_106"] = DataReader[j++];
                dr["P2616_4_107"] = DataReader[j++];
                dr["P2616_4_123"] = DataReader[j++];
                dr["P2616_4_113"] = DataReader[j++];
                dt.Rows.Add(dr);
                rIndex++;
            }

            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Counts rows using the same join and the same condition rewriting as List, so the total
        /// matches the rows List pages through for that condition.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            string from = " INNER JOIN " + MapTable("O2616_1") + " AS m ON m." + MapColumn("P2616_1_2") + "=mc." + MapColumn("P2616_4_92");
            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE P2616_4_108 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");
                Match match = Regex.Match(sbCondition.ToString(), @"(?<!\w)P2616_4_123\s?=\s?(?<v>.*)(\s|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    sbCondition.Remove(match.Index, match.Length);
                    sbCondition.Insert(match.Index, " m." + MapColumn("P2616_1_3") + "=" + match.Groups["v"].Value + " ");
                }

                match = Regex.Match(sbCondition.ToString(), @"(?<!\w)P2616_4_113\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    sbCondition.Remove(match.Index, match.Length);
                    sbCondition.Insert(match.Index, " m." + MapColumn("P2616_1_19", Lang) + "='" + match.Groups["v"].Value + "' ");
                }

                ParseCondition(sbCondition, "mc");
            }
            else
            {
                sbCondition.Append(" WHERE mc." + MapColumn("P2616_4_108") + " LIKE '%|" + Lang + "|%'");
            }

            // A count needs no ORDER BY or TOP, and Convert.ToInt32 accepts whichever numeric type
            // the provider returns for COUNT(*).
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2616_4") + " AS mc" + from + sbCondition;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        #region IDalBase Members

        /// <summary>
        /// Explicit IDalBase implementation that reads and writes the inherited CheckRight member.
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

        #endregion
    }
}
