/*
 * Reads and writes click records in table O1651_6 through the Command and DataReader inherited
 * from OleDbBase, and joins them to O1651_5 (alias a) and O1651_4 (alias p) for listings. Every
 * method clears the shared Command's parameters and replaces its text before it executes, so calls
 * run one after another on the same command, and readers are closed before a normal return.
 * Lookups convert between the Guid key P1651_6_53 and the integer key P1651_6_54. Add stamps each
 * record with a language tag that both list methods and both count methods filter on. Those
 * methods also take a caller condition written in column ids, rewrite ids that live in the joined
 * tables, and page on the client after a TOP limit.
 */
namespace QuanoRen.AdModule.OleDb
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Text;
    using System.Text.RegularExpressions;
    using QuanoRen.AdModule.Dal;

    /// <summary>
    /// Each query's SQL text is built by passing ids such as P1651_6_54 or O1651_6 through
    /// MapColumn and MapTable, and parameter types come from MapType. Callers never write real
    /// column names; they use these ids in dictionaries, DataTable columns and condition strings.
    /// </summary>
    public class Click : OleDbBase, IClick, IDalBase
    {
        #region IClick Members

        /// <summary>
        /// Translates the Guid key into the integer key of the same row, or returns 0 when no row
        /// has that Guid.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // The command is shared by every method here, so parameters left over from the
            // previous call are removed before this call binds its own.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1651_6_53", MapType("P1651_6_53")).Value = guid;
            // OLE DB binds parameters by position to each '?' in the text, not by the "@..." name.
            // This query has one placeholder and one parameter.
            Command.CommandText = "SELECT " + MapColumn("P1651_6_54") + " FROM " + MapTable("O1651_6") + " WHERE " + MapColumn("P1651_6_53") + "=?";
            var result = Command.ExecuteScalar();
            // ExecuteScalar gives null when no row matches, and that case is reported as 0.
            if (result == null)
            {
                return 0;
            }

            // The cast needs the scalar to come back boxed as an int.
            return (int)result;
        }

        /// <summary>
        /// The reverse of GetInnerIDFromGuid: it looks up the Guid of the row whose integer key
        /// equals id, and returns Guid.Empty when nothing matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1651_6_54", MapType("P1651_6_54")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1651_6_53") + " FROM " + MapTable("O1651_6") + " WHERE " + MapColumn("P1651_6_54") + "=?";
            var result = Command.ExecuteScalar();
            if (result == null)
            {
                return System.Guid.Empty;
            }

            // The cast needs the scalar to come back boxed as a Guid.
            return (Guid)result;
        }

        /// <summary>
        /// Return a record
        /// </summary>
        /// <param name="id">Record id</param>
        /// <returns>Returns a dictionary including fields as it's keys</returns>
        /// <remarks>
        /// Write the fields using underscore and column ids, such as P2201_1_1
        /// </remarks>
        public Dictionary<string, object> Get(object id)
        {
            // Keys of the returned dictionary are the column ids, not the mapped column names, so
            // callers can pass them back to Add or compare them with List's columns.
            var item = new Dictionary<string, object>();
            // TOP 1 limits the read to a single row even if the key column were to match more than
            // one.
            var query = new StringBuilder("SELECT TOP 1");
            query.Append(" " + MapColumn("P1651_6_53"));
            query.Append("," + MapColumn("P1651_6_54"));
            query.Append("," + MapColumn("P1651_6_55"));
            query.Append("," + MapColumn("P1651_6_56"));
            query.Append("," + MapColumn("P1651_6_57"));
            query.Append("," + MapColumn("P1651_6_58"));
            query.Append("," + MapColumn("P1651_6_59"));
            query.Append("," + MapColumn("P1651_6_60"));
            query.Append(" FROM " + MapTable("O1651_6"));
            // The runtime type of id picks the key. A Guid is matched against P1651_6_53; anything
            // else, for example the int 42, is matched against P1651_6_54.
            if (id is Guid)
            {
                Command.CommandText = query + " WHERE " + MapColumn("P1651_6_53") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1651_6_53", MapType("P1651_6_53")).Value = id;
            }
            else
            {
                Command.CommandText = query + " WHERE " + MapColumn("P1651_6_54") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1651_6_54", MapType("P1651_6_54")).Value = id;
            }

            // The reader is assigned to the inherited DataReader, so it is shared state and must
            // be closed before the next command runs.
            DataReader = Command.ExecuteReader();
            // With no matching row the reader is closed and null is returned, so callers must
            // check for null rather than for an empty dictionary.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();
            // Values are read by ordinal in the order the SELECT list was built (53 through 60).
            // Adding, removing or reordering a column on one side without the other puts values
            // under the wrong keys.
            var index = 0;
            item["P1651_6_53"] = DataReader[index++];
            item["P1651_6_54"] = DataReader[index++];
            item["P1651_6_55"] = DataReader[index++];
            item["P1651_6_56"] = DataReader[index++];
            item["P1651_6_57"] = DataReader[index++];
            item["P1651_6_58"] = DataReader[index++];
            item["P1651_6_59"] = DataReader[index++];
            item["P1651_6_60"] = DataReader[index++];
            // Closing here frees the shared DataReader before the next command runs on it.
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Add a record
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            // Parameters are cleared before PrepareParameters runs, so whatever it binds for this
            // insert is the only parameter set on the command.
            Command.Parameters.Clear();
            // Writes the current language as "|Lang|" into P1651_6_61. The list and count methods
            // select only rows whose tag contains that delimited form, so a record added under one
            // Lang is not listed under another. Dictionary.Add throws if the caller's item already
            // holds this key, and the caller's dictionary is changed by this call.
            item.Add("P1651_6_61", "|" + Lang + "|");
            var columnNames = new StringBuilder();
            var columnValues = new StringBuilder();
            // PrepareParameters receives both builders and the item. The texts it leaves in them
            // become the column list and the VALUES list of the INSERT, so their entries have to
            // line up one to one.
            PrepareParameters(columnNames, columnValues, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1651_6") + "(" + columnNames + ") VALUES(" + columnValues + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Modify a record (not supported: a click is kept as recorded)
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Every call throws, so clicks can only be added and deleted through this class.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Remove a record
        /// </summary>
        public void Delete(int id)
        {
            // Deletes by the integer key P1651_6_54 only. Unlike Get, there is no Guid path.
            Command.CommandText = "DELETE FROM " + MapTable("O1651_6") + " WHERE " + MapColumn("P1651_6_54") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1651_6_54", MapType("P1651_6_54")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// List the records
        /// </summary>
        /// <returns>A list including the records</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The table's columns use ids, including P1651_6_66, _67, _63 and _62, which are
            // filled from the joined p and a tables. These are the same ids a caller may use in
            // condition, which the rewrites below turn into a.* and p.* columns.
            var table = new DataTable();
            table.Columns.Add("P1651_6_53", MapCSType("P1651_6_53"));
            table.Columns.Add("P1651_6_54", MapCSType("P1651_6_54"));
            table.Columns.Add("P1651_6_66", MapCSType("P1651_6_66"));
            table.Columns.Add("P1651_6_67", MapCSType("P1651_6_67"));
            table.Columns.Add("P1651_6_63", MapCSType("P1651_6_63"));
            table.Columns.Add("P1651_6_62", MapCSType("P1651_6_62"));
            table.Columns.Add("P1651_6_56", MapCSType("P1651_6_56"));
            table.Columns.Add("P1651_6_57", MapCSType("P1651_6_57"));
            table.Columns.Add("P1651_6_58", MapCSType("P1651_6_58"));
            table.Columns.Add("P1651_6_59", MapCSType("P1651_6_59"));
            table.Columns.Add("P1651_6_60", MapCSType("P1651_6_60"));
            Command.Parameters.Clear();
            // The FROM clause nests the joins in parentheses: brackets opens two before the first
            // table, and each join in from closes one. The result is ((O1651_6 c JOIN O1651_5 a ON
            // a.28 = c.55) JOIN O1651_4 p ON p.10 = a.30).
            var brackets = "((";
            var from = " INNER JOIN " + MapTable("O1651_5") + " AS a ON a." + MapColumn("P1651_5_28") + "=c." + MapColumn("P1651_6_55")
                + ") INNER JOIN " + MapTable("O1651_4") + " AS p ON p." + MapColumn("P1651_4_10") + "=a." + MapColumn("P1651_5_30")
                + ")";
            // The language filter is present with or without a condition. The caller's condition
            // is wrapped in parentheses so an OR inside it cannot escape the AND.
            var where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                where.Append(" WHERE c." + MapColumn("P1651_6_61") + " LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                // ParseCondition is handed the builder and the alias "c" before the regex rewrites
                // below. Those rewrites therefore see the text as ParseCondition leaves it.
                ParseCondition(where, "c");

                // The lookbehind accepts the id only at the start, after whitespace or after '(',
                // so an id already prefixed like "c.P1651_6_63" is not rewritten. Group a marks "
                // LIKE " and group b marks "=". The greedy v runs to the last quote that is
                // followed by whitespace, ')' or the end.
                m = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1651_6_63((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                // Only the first occurrence is rewritten, because Regex.Match returns one match.
                // For example, (P1651_6_63 LIKE '%x%') becomes ( (a.<mapped P1651_5_31> LIKE
                // '%x%') ).
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        where.Insert(m.Index, " (a." + MapColumn("P1651_5_31") + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        where.Insert(m.Index, " (a." + MapColumn("P1651_5_31") + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                // The same rewrite as above, for P1651_6_64, which is mapped onto a.P1651_5_44. It
                // keeps LIKE or '=' as written.
                m = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1651_6_64((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        where.Insert(m.Index, " (a." + MapColumn("P1651_5_44") + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        where.Insert(m.Index, " (a." + MapColumn("P1651_5_44") + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                // P1651_6_66 is mapped onto p.P1651_4_13 for the current Lang, which is the same
                // column that List selects into P1651_6_66.
                m = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1651_6_66((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        where.Insert(m.Index, " (p." + MapColumn("P1651_4_13", Lang) + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        where.Insert(m.Index, " (p." + MapColumn("P1651_4_13", Lang) + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                // This form takes an unquoted value. Because v is greedy and the lookahead accepts
                // the end of the text, v keeps everything after '=' to the end. For
                // (P1651_6_62=5), v is "5)", and the text becomes ( (a.<mapped P1651_5_29>=5)) .
                m = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1651_6_62\s?=\s?(?<v>.*)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    where.Insert(m.Index, " (a." + MapColumn("P1651_5_29") + "=" + (m.Groups["v"].Value) + ") ");
                }
            }
            else
            {
                where.Append(" WHERE c." + MapColumn("P1651_6_61") + " LIKE '%|" + Lang + "|%'");
            }

            // A non-empty sort is passed to ParseSort with alias "c". Otherwise the newest key
            // comes first.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "c");
            }
            else
            {
                sort = " ORDER BY c." + MapColumn("P1651_6_54") + " DESC";
            }

            var query = new StringBuilder("SELECT");
            // TOP fetches only the rows up to the end of the requested page. For page 3 and
            // pageSize 20 that is TOP 60, and the loop below discards the first 40. When page or
            // pageSize is 0 or less, no TOP is added.
            if (page > 0 && pageSize > 0)
            {
                query.Append(" TOP " + (page * pageSize));
            }

            query.Append(" c." + MapColumn("P1651_6_53"));
            query.Append(",c." + MapColumn("P1651_6_54"));
            query.Append(",p." + MapColumn("P1651_4_13", Lang));
            query.Append(",p." + MapColumn("P1651_4_11"));
            query.Append(",a." + MapColumn("P1651_5_31"));
            query.Append(",a." + MapColumn("P1651_5_29"));
            query.Append(",c." + MapColumn("P1651_6_56"));
            query.Append(",c." + MapColumn("P1651_6_57"));
            query.Append(",c." + MapColumn("P1651_6_58"));
            query.Append(",c." + MapColumn("P1651_6_59"));
            query.Append(",c." + MapColumn("P1651_6_60"));
            // The alias c is written after the table without AS, while a and p use AS. The join
            // and WHERE text refer to c, a and p.
            query.Append(" FROM " + brackets + MapTable("O1651_6") + " c");
            query.Append(from + where + sort);
            Command.CommandText = query.ToString();

            var fetchedCounter = 0;
            var readCounter = 0;
            // The number of rows to discard, for example (3 - 1) * 20 = 40. For page 0 it is
            // negative, so nothing is skipped.
            int skip = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the row limit, and since -1 also
                // fails the TOP check, every matching row is returned.
                if (pageSize != -1)
                {
                    if (fetchedCounter < skip)
                    {
                        fetchedCounter++;
                        continue;
                    }

                    // The loop stops once pageSize rows are added. This also limits the read when
                    // no TOP was sent; for example, page 0 with pageSize 10 returns the first 10
                    // rows.
                    if (readCounter == pageSize)
                    {
                        break;
                    }
                }

                // Ordinals follow the SELECT list: c.53, c.54, p.4_13, p.4_11, a.5_31, a.5_29 and
                // then c.56 to c.60. They must stay in step with it.
                var row = table.NewRow();
                var index = 0;
                row["P1651_6_53"] = DataReader[index++];
                row["P1651_6_54"] = DataReader[index++];
                row["P1651_6_66"] = DataReader[index++];
                row["P1651_6_67"] = DataReader[index++];
                row["P1651_6_63"] = DataReader[index++];
                row["P1651_6_62"] = DataReader[index++];
                row["P1651_6_56"] = DataReader[index++];
                row["P1651_6_57"] = DataReader[index++];
                row["P1651_6_58"] = DataReader[index++];
                row["P1651_6_59"] = DataReader[index++];
                row["P1651_6_60"] = DataReader[index++];
                table.Rows.Add(row);
                readCounter++;
            }

            // The reader is closed after an early break as well, since the break only leaves the
            // loop.
            DataReader.Close();
            return table;
        }

        /// <summary>
        /// Get the number of records
        /// </summary>
        /// <param name="condition">Where condition</param>
        /// <returns>The number of selected records</returns>
        public int GetRecordCount(string condition)
        {
            // Builds the same FROM, language filter and condition rewrites as List, so the count
            // agrees with the rows List would return unpaged. A change to either WHERE logic has
            // to be made in both.
            Command.Parameters.Clear();
            var brackets = "((";
            var from = " INNER JOIN " + MapTable("O1651_5") + " AS a ON a." + MapColumn("P1651_5_28") + "=c." + MapColumn("P1651_6_55")
                + ") INNER JOIN " + MapTable("O1651_4") + " AS p ON p." + MapColumn("P1651_4_10") + "=a." + MapColumn("P1651_5_30")
                + ")";
            var query = new StringBuilder();
            // Here the builder named query holds only the WHERE clause. The SELECT COUNT(*) and
            // FROM parts are added in front of it at the end.
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                query.Append(" WHERE c." + MapColumn("P1651_6_61") + " LIKE '%|" + Lang + "|%' AND ");
                query.Append("(" + condition + ")");
                ParseCondition(query, "c");

                m = System.Text.RegularExpressions.Regex.Match(query.ToString(), @"(?<=(^|\s|\())P1651_6_63((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    query.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        query.Insert(m.Index, " (a." + MapColumn("P1651_5_31") + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        query.Insert(m.Index, " (a." + MapColumn("P1651_5_31") + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                m = System.Text.RegularExpressions.Regex.Match(query.ToString(), @"(?<=(^|\s|\())P1651_6_64((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    query.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        query.Insert(m.Index, " (a." + MapColumn("P1651_5_44") + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        query.Insert(m.Index, " (a." + MapColumn("P1651_5_44") + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                m = System.Text.RegularExpressions.Regex.Match(query.ToString(), @"(?<=(^|\s|\())P1651_6_66((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    query.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        query.Insert(m.Index, " (p." + MapColumn("P1651_4_13", Lang) + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        query.Insert(m.Index, " (p." + MapColumn("P1651_4_13", Lang) + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                m = System.Text.RegularExpressions.Regex.Match(query.ToString(), @"(?<=(^|\s|\())P1651_6_62\s?=\s?(?<v>.*)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    query.Remove(m.Index, m.Length);
                    query.Insert(m.Index, " (a." + MapColumn("P1651_5_29") + "=" + (m.Groups["v"].Value) + ") ");
                }
            }
            else
            {
                query.Append(" WHERE c." + MapColumn("P1651_6_61") + " LIKE '%|" + Lang + "|%'");
            }

            // Counts joined rows, so a click whose a or p row is missing is not counted, just as
            // List does not return it.
            Command.CommandText = "SELECT COUNT(*) FROM " + brackets + MapTable("O1651_6") + " c" + from + query;
            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// List the records
        /// </summary>
        /// <param name="page">Current page number</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="condition">Where condition</param>
        /// <param name="sort">Sorting methods</param>
        /// <returns>A list including the records</returns>
        public DataTable ListCpc(int page, int pageSize, string condition, string sort)
        {
            // Each row is one group of clicks with its count in P1651_6_68. The other columns come
            // from a and p, under the same ids List uses, plus P1651_6_64 and P1651_6_65.
            var table = new DataTable();
            table.Columns.Add("P1651_6_66", MapCSType("P1651_6_66"));
            table.Columns.Add("P1651_6_67", MapCSType("P1651_6_67"));
            table.Columns.Add("P1651_6_63", MapCSType("P1651_6_63"));
            table.Columns.Add("P1651_6_62", MapCSType("P1651_6_62"));
            table.Columns.Add("P1651_6_64", MapCSType("P1651_6_64"));
            table.Columns.Add("P1651_6_65", MapCSType("P1651_6_65"));
            table.Columns.Add("P1651_6_68", MapCSType("P1651_6_68"));
            Command.Parameters.Clear();
            // This is the value for the "a.P1651_5_43=?" placeholder in the WHERE clause. It
            // restricts results to a rows where that column is true, and it binds by position as
            // the first parameter.
            Command.Parameters.Add("@P1651_5_43", MapType("P1651_5_43")).Value = true;
            var brackets = "((";
            var from = " INNER JOIN " + MapTable("O1651_5") + " AS a ON a." + MapColumn("P1651_5_28") + "=c." + MapColumn("P1651_6_55")
                + ") INNER JOIN " + MapTable("O1651_4") + " AS p ON p." + MapColumn("P1651_4_10") + "=a." + MapColumn("P1651_5_30")
                + ")";
            // Groups by c.P1651_6_55, the join column to a, together with every non-aggregate
            // column in the SELECT list, so each group yields one row and one COUNT(*).
            var groupBy = " GROUP BY c." + MapColumn("P1651_6_55") + ",a." + MapColumn("P1651_5_29")
                + ",a." + MapColumn("P1651_5_31") + ",a." + MapColumn("P1651_5_44") + ",p." + MapColumn("P1651_4_13", Lang)
                + ",p." + MapColumn("P1651_4_11") + ",p." + MapColumn("P1651_4_27", Lang);
            var where = new StringBuilder();
            // Besides the language tag, both branches add the a.P1651_5_43 placeholder. The
            // parameter bound above is used whether or not a condition is given.
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                where.Append(" WHERE c." + MapColumn("P1651_6_61") + " LIKE '%|" + Lang + "|%' AND a." + MapColumn("P1651_5_43") + "=? AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "c");

                m = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1651_6_63((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        where.Insert(m.Index, " (a." + MapColumn("P1651_5_31") + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        where.Insert(m.Index, " (a." + MapColumn("P1651_5_31") + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                m = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1651_6_64((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        where.Insert(m.Index, " (a." + MapColumn("P1651_5_44") + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        where.Insert(m.Index, " (a." + MapColumn("P1651_5_44") + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                // P1651_6_69 accepts only an unquoted value shaped like a Guid: 32 hex digits,
                // with optional dashes and optional braces. The value is written against
                // a.P1651_5_45 without quotes.
                m = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1651_6_69\s?=\s?((?<v>\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?))(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    var guid = m.Groups["v"].Value;
                    // Adds braces when the value has none. For example,
                    // 0123abcd-0000-0000-0000-000000000000 becomes
                    // {0123abcd-0000-0000-0000-000000000000}.
                    if (!guid.StartsWith("{"))
                    {
                        guid = "{" + guid + "}";
                    }

                    where.Insert(m.Index, " (a." + MapColumn("P1651_5_45") + "=" + guid + ") ");
                }

                // The P1651_6_66 rewrite runs after the P1651_6_69 one. Each Regex.Match re-reads
                // the builder, so the indexes stay valid after the earlier edits.
                m = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1651_6_66((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        where.Insert(m.Index, " (p." + MapColumn("P1651_4_13", Lang) + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        where.Insert(m.Index, " (p." + MapColumn("P1651_4_13", Lang) + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                m = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<=(^|\s|\())P1651_6_62\s?=\s?(?<v>.*)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    where.Insert(m.Index, " (a." + MapColumn("P1651_5_29") + "=" + (m.Groups["v"].Value) + ") ");
                }
            }
            else
            {
                where.Append(" WHERE c." + MapColumn("P1651_6_61") + " LIKE '%|" + Lang + "|%' AND a." + MapColumn("P1651_5_43") + "=?");
            }

            // The sort argument is replaced here, so rows are always ordered by a.P1651_5_29
            // descending, whatever the caller passes.
            sort = " ORDER BY a." + MapColumn("P1651_5_29") + " DESC";
            var query = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
            {
                query.Append(" TOP " + (page * pageSize));
            }

            query.Append(" p." + MapColumn("P1651_4_13", Lang));
            query.Append(",p." + MapColumn("P1651_4_11"));
            query.Append(",a." + MapColumn("P1651_5_31"));
            query.Append(",a." + MapColumn("P1651_5_29"));
            query.Append(",a." + MapColumn("P1651_5_44"));
            query.Append(",p." + MapColumn("P1651_4_27", Lang));
            // COUNT(*) is the number of click rows in each group and is read last, into
            // P1651_6_68.
            query.Append(",COUNT(*)");
            query.Append(" FROM " + brackets + MapTable("O1651_6") + " AS c");
            // The clauses are joined in SQL order: FROM with joins, then WHERE, GROUP BY and ORDER
            // BY.
            query.Append(from + where + groupBy + sort);
            Command.CommandText = query.ToString();

            var fetchedCounter = 0;
            var readCounter = 0;
            // Paging works as in List. TOP page*pageSize limits the groups returned, and the first
            // (page-1)*pageSize groups are skipped on the client.
            int skip = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (fetchedCounter < skip)
                    {
                        fetchedCounter++;
                        continue;
                    }

                    if (readCounter == pageSize)
                    {
                        break;
                    }
                }

                // Ordinals follow the SELECT list: p.4_13, p.4_11, a.5_31, a.5_29, a.5_44, p.4_27
                // and then COUNT(*).
                var row = table.NewRow();
                var index = 0;
                row["P1651_6_66"] = DataReader[index++];
                row["P1651_6_67"] = DataReader[index++];
                row["P1651_6_63"] = DataReader[index++];
                row["P1651_6_62"] = DataReader[index++];
                row["P1651_6_64"] = DataReader[index++];
                row["P1651_6_65"] = DataReader[index++];
                row["P1651_6_68"] = DataReader[index++];
                table.Rows.Add(row);
                readCounter++;
            }

            DataReader.Close();
            return table;
        }

        /// <summary>
        /// Get the number of records
        /// </summary>
        /// <param name="condition">Where condition</param>
        /// <returns>The number of selected records</returns>
        public int GetCpcRecordCount(string condition)
        {
            // Uses the same true parameter, filter, condition rewrites and grouping as ListCpc, so
            // the result is the number of groups ListCpc can page through.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1651_5_43", MapType("P1651_5_43")).Value = true;
            var brackets = "((";
            var from = " INNER JOIN " + MapTable("O1651_5") + " AS a ON a." + MapColumn("P1651_5_28") + "=c." + MapColumn("P1651_6_55")
                + ") INNER JOIN " + MapTable("O1651_4") + " AS p ON p." + MapColumn("P1651_4_10") + "=a." + MapColumn("P1651_5_30")
                + ")";
            // The grouping must match ListCpc's. A different key list would give a count that does
            // not match the number of rows ListCpc returns.
            var groupBy = " GROUP BY c." + MapColumn("P1651_6_55") + ",a." + MapColumn("P1651_5_29")
                + ",a." + MapColumn("P1651_5_31") + ",a." + MapColumn("P1651_5_44") + ",p." + MapColumn("P1651_4_13", Lang)
                + ",p." + MapColumn("P1651_4_11") + ",p." + MapColumn("P1651_4_27", Lang);
            var query = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                Match m = null;
                query.Append(" WHERE c." + MapColumn("P1651_6_61") + " LIKE '%|" + Lang + "|%' AND a." + MapColumn("P1651_5_43") + "=? AND ");
                query.Append("(" + condition + ")");
                ParseCondition(query, "c");

                m = System.Text.RegularExpressions.Regex.Match(query.ToString(), @"(?<=(^|\s|\())P1651_6_63((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    query.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        query.Insert(m.Index, " (a." + MapColumn("P1651_5_31") + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        query.Insert(m.Index, " (a." + MapColumn("P1651_5_31") + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                m = System.Text.RegularExpressions.Regex.Match(query.ToString(), @"(?<=(^|\s|\())P1651_6_64((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    query.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        query.Insert(m.Index, " (a." + MapColumn("P1651_5_44") + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        query.Insert(m.Index, " (a." + MapColumn("P1651_5_44") + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                m = System.Text.RegularExpressions.Regex.Match(query.ToString(), @"(?<=(^|\s|\())P1651_6_69\s?=\s?((?<v>\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?))(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    query.Remove(m.Index, m.Length);
                    var guid = m.Groups["v"].Value;
                    if (!guid.StartsWith("{"))
                    {
                        guid = "{" + guid + "}";
                    }

                    query.Insert(m.Index, " (a." + MapColumn("P1651_5_45") + "=" + guid + ") ");
                }

                m = System.Text.RegularExpressions.Regex.Match(query.ToString(), @"(?<=(^|\s|\())P1651_6_66((?<a>\sLIKE\s)|(?<b>\s?=\s?))'(?<v>.*)'(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    query.Remove(m.Index, m.Length);
                    if (m.Groups["a"].Success)
                    {
                        query.Insert(m.Index, " (p." + MapColumn("P1651_4_13", Lang) + " LIKE '" + (m.Groups["v"].Value) + "') ");
                    }
                    else
                    {
                        query.Insert(m.Index, " (p." + MapColumn("P1651_4_13", Lang) + "='" + (m.Groups["v"].Value) + "') ");
                    }
                }

                m = System.Text.RegularExpressions.Regex.Match(query.ToString(), @"(?<=(^|\s|\())P1651_6_62\s?=\s?(?<v>.*)(?=(\s|\)|$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    query.Remove(m.Index, m.Length);
                    query.Insert(m.Index, " (a." + MapColumn("P1651_5_29") + "=" + (m.Groups["v"].Value) + ") ");
                }
            }
            else
            {
                query.Append(" WHERE c." + MapColumn("P1651_6_61") + " LIKE '%|" + Lang + "|%' AND a." + MapColumn("P1651_5_43") + "=?");
            }

            // The grouped inner query is wrapped in an outer COUNT(*). This counts groups rather
            // than clicks; for example, 3 groups of 5 clicks give 3.
            Command.CommandText = "SELECT COUNT(*) FROM (SELECT c." + MapColumn("P1651_6_55") + " FROM " + brackets + MapTable("O1651_6") + " c" + from + query + groupBy + ")";
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        /// <summary>
        /// The explicit IDalBase implementation forwards reads and writes to the CheckRight
        /// inherited from OleDbBase, so both routes use one value.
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
