/*
 * Reads and writes rows of the O2218_19 table through an OleDb command inherited from OleDbBase,
 * with every table and column name passed through MapTable, MapColumn and MapType. Each row has an
 * int id (P2218_19_248) and a Guid key (P2218_19_247), and the two lookup methods convert between
 * them. Each row also records in P2218_19_259 the languages it has been saved under, as a
 * pipe-delimited list. Add and Modify update that list, and List and GetRecordCount only return
 * rows whose list contains the current Lang. Every method clears the shared Command parameters
 * before adding its own, because OleDb binds the "?" placeholders by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;

namespace QuanoRen.PictureModule.OleDb
{
    public class PersonComment : OleDbBase, Dal.IPersonComment, IDalBase
    {
        /// <summary>
        /// Looks up the int id of the row whose P2218_19_247 equals guid, and returns 0 when
        /// ExecuteScalar finds no row.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_19_247", MapType("P2218_19_247")).Value = guid;
            Command.CommandText =
            String.Concat("SELECT ", MapColumn("P2218_19_248"), " FROM ", MapTable("O2218_19"), " WHERE ", MapColumn("P2218_19_247"), "=?");
            object id = Command.ExecuteScalar();
            if (id == null)
                return 0;
            return (int)id;
        }
        /// <summary>
        /// The reverse of GetInnerIDFromGuid: it returns the Guid of the row with the given int id,
        /// or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_19_248", MapType("P2218_19_248")).Value = id;
            Command.CommandText =
                String.Concat("SELECT ", MapColumn("P2218_19_247"), " FROM ", MapTable("O2218_19"), " WHERE ", MapColumn("P2218_19_248"), "=?");
            object guid = Command.ExecuteScalar();
            if (guid == null)
                return Guid.Empty;
            return (Guid)guid;
        }

        /// <summary>
        /// Returns one row as a dictionary keyed by the unmapped column names, or null when nothing
        /// matches. A Guid id is matched against P2218_19_247, and any other value is matched
        /// against the int id P2218_19_248.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P2218_19_247"));
            sb.Append("," + MapColumn("P2218_19_248"));
            sb.Append("," + MapColumn("P2218_19_249"));
            sb.Append("," + MapColumn("P2218_19_250"));
            sb.Append("," + MapColumn("P2218_19_251"));
            sb.Append("," + MapColumn("P2218_19_252"));
            sb.Append("," + MapColumn("P2218_19_253"));
            sb.Append("," + MapColumn("P2218_19_254"));
            sb.Append("," + MapColumn("P2218_19_255"));
            sb.Append("," + MapColumn("P2218_19_256"));
            sb.Append("," + MapColumn("P2218_19_257"));
            sb.Append(" FROM " + MapTable("O2218_19"));
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P2218_19_247") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_19_247", MapType("P2218_19_247")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P2218_19_248") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_19_248", MapType("P2218_19_248")).Value = id;
            }

            Command.CommandText = sb.ToString();
            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            // HasRows has already confirmed a row exists, so this Read places the reader on it.
            DataReader.Read();

            // Columns are read by position, so this order must match the order of the SELECT list
            // built above.
            int i = 0;
            result["P2218_19_247"] = DataReader[i++];
            result["P2218_19_248"] = DataReader[i++];
            result["P2218_19_249"] = DataReader[i++];
            // A NULL in P2218_19_250 (and likewise in 253 and 256 below) comes back as Guid.Empty,
            // so callers never see DBNull for these columns.
            result["P2218_19_250"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            result["P2218_19_251"] = DataReader[i++];
            result["P2218_19_252"] = DataReader[i++];
            result["P2218_19_253"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            result["P2218_19_254"] = DataReader[i++];
            result["P2218_19_255"] = DataReader[i++];
            result["P2218_19_256"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            result["P2218_19_257"] = DataReader[i++];

            DataReader.Close();
            return result;
        }

        /// <summary>
        /// Inserts a row and sets its language list to just the current language, for example
        /// "|en|" when Lang is "en". The caller's dictionary is modified in place, and
        /// Dictionary.Add throws if it already holds P2218_19_259.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P2218_19_259", "|" + Lang + "|");

            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();

            // PrepareParameters fills in the column list and the placeholder list from item, and
            // adds the matching parameters to Command.
            PrepareParameters(columns, values, item);

            Command.CommandText = "INSERT INTO " + MapTable("O2218_19") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row with the given id and adds the current language to its language list
        /// when it is missing. For example, a stored "|fr|" with Lang "en" becomes "|fr|en|".
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_19_248", MapType("P2218_19_248")).Value = id;
            Command.CommandText =
                "SELECT " + MapColumn("P2218_19_259") + " FROM " + MapTable("O2218_19") + " WHERE " + MapColumn("P2218_19_248") + "=?";
            // This first query is needed to read the existing language list, so the new language
            // can be appended to it rather than replacing it.
            string lang = Convert.ToString(Command.ExecuteScalar());
            if (!lang.Contains("|" + Lang + "|"))
            {
                changes.Add("P2218_19_259", lang + Lang + "|");
            }

            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O2218_19") + " SET ");
            // Parameters are cleared again so that the id bound for the lookup query does not come
            // before the SET parameters.
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);

            // The id parameter is added after the SET parameters because its "?" comes last, in
            // the WHERE clause.
            Command.Parameters.Add("@P2218_19_248", MapType("P2218_19_248")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P2218_19_248") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes a row by id and then sets P2218_19_250 to null on every row that held the
        /// deleted row's Guid there.
        /// </summary>
        public void Delete(int id)
        {
            // The Guid must be read before the DELETE runs, because afterwards the lookup would
            // find no row and return Guid.Empty.
            Guid sid = GetGuidFromInnerID(id);

            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_19_248", MapType("P2218_19_248")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O2218_19") + " WHERE " + MapColumn("P2218_19_248") + "=?";
            Command.ExecuteNonQuery();

            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_19_250", MapType("P2218_19_250")).Value = sid;
            Command.CommandText =
                "UPDATE " + MapTable("O2218_19") + " SET " + MapColumn("P2218_19_250") + "=null WHERE " + MapColumn("P2218_19_250") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows for the current language, joined to O2218_13. Two columns from
        /// that table appear in the result as P2218_19_260 and P2218_19_261. With no sort given,
        /// rows are ordered by id, newest first.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable table = new DataTable();
            table.Columns.Add("P2218_19_247", MapCSType("P2218_19_247"));
            table.Columns.Add("P2218_19_248", MapCSType("P2218_19_248"));
            table.Columns.Add("P2218_19_249", MapCSType("P2218_19_249"));
            table.Columns.Add("P2218_19_250", MapCSType("P2218_19_250"));
            table.Columns.Add("P2218_19_251", MapCSType("P2218_19_251"));
            table.Columns.Add("P2218_19_252", MapCSType("P2218_19_252"));
            table.Columns.Add("P2218_19_253", MapCSType("P2218_19_253"));
            table.Columns.Add("P2218_19_254", MapCSType("P2218_19_254"));
            table.Columns.Add("P2218_19_255", MapCSType("P2218_19_255"));
            table.Columns.Add("P2218_19_256", MapCSType("P2218_19_256"));
            table.Columns.Add("P2218_19_257", MapCSType("P2218_19_257"));
            table.Columns.Add("P2218_19_260", MapCSType("P2218_19_260"));
            table.Columns.Add("P2218_19_261", MapCSType("P2218_19_261"));

            Command.Parameters.Clear();
            // Each row is matched to the O2218_13 row whose P2218_13_40 equals the row's
            // P2218_19_249. An INNER JOIN leaves out rows that have no match.
            string join = " INNER JOIN " + MapTable("O2218_13") + " AS s ON s." + MapColumn("P2218_13_40") + "=sc." + MapColumn("P2218_19_249");

            StringBuilder sbCondition = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE P2218_19_259 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");

                // A comparison on P2218_19_260 in the caller's condition is rewritten to use the
                // joined column s.P2218_13_41 (mapped). For example, "P2218_19_260=5" becomes "
                // s.<mapped>=5 ".
                System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(sbCondition.ToString(), @"(?<!\w)P2218_19_260\s?=\s?(?<v>.*)(\s|$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " s." + MapColumn("P2218_13_41") + "=" + m.Groups["v"].Value + " ");
                }
                // A quoted comparison on P2218_19_261 is rewritten against the language-specific
                // joined column P2218_13_45, and the value is re-quoted with single quotes. For
                // example, P2218_19_261="abc" becomes s.<mapped>='abc'.
                m = System.Text.RegularExpressions.Regex.Match(sbCondition.ToString(), @"(?<!\w)P2218_19_261\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " s." + MapColumn("P2218_13_45", Lang) + "='" + m.Groups["v"].Value + "' ");
                }

                ParseCondition(sbCondition, "sc");
            }
            else
            {
                sbCondition.Append(" WHERE sc." + MapColumn("P2218_19_259") + " LIKE '%|" + Lang + "|%'");
            }
            if (!String.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "sc");
            }
            else
            {
                sort = " ORDER BY sc." + MapColumn("P2218_19_248") + " DESC";
            }

            StringBuilder sb = new StringBuilder("SELECT");
            // The query fetches every row up to the end of the requested page, and earlier rows
            // are skipped in the read loop below. For example, page 3 with pageSize 10 gives TOP
            // 30, skips 20 rows and keeps 10. If page or pageSize is not positive, no TOP is
            // applied.
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));
            sb.Append(" sc." + MapColumn("P2218_19_247"));
            sb.Append(",sc." + MapColumn("P2218_19_248"));
            sb.Append(",sc." + MapColumn("P2218_19_249"));
            sb.Append(",sc." + MapColumn("P2218_19_250"));
            sb.Append(",sc." + MapColumn("P2218_19_251"));
            sb.Append(",sc." + MapColumn("P2218_19_252"));
            sb.Append(",sc." + MapColumn("P2218_19_253"));
            sb.Append(",sc." + MapColumn("P2218_19_254"));
            sb.Append(",sc." + MapColumn("P2218_19_255"));
            sb.Append(",sc." + MapColumn("P2218_19_256"));
            sb.Append(",sc." + MapColumn("P2218_19_257"));
            sb.Append(",s." + MapColumn("P2218_13_41"));
            sb.Append(",s." + MapColumn("P2218_13_45", Lang));
            sb.Append(" FROM " + MapTable("O2218_19") + " AS sc");
            sb.Append(join + sbCondition + sort);
            Command.CommandText = sb.ToString();

            int index = 0;
            int count = 0;
            int start = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // When pageSize is -1, every row the query returns is kept.
                if (pageSize != -1)
                {
                    if (index < start)
                    {
                        index++;
                        continue;
                    }
                    if (count == pageSize)
                    {
                        break;
                    }
                }
                DataRow row = table.NewRow();

                int i = 0;
                row["P2218_19_247"] = DataReader[i++];
                row["P2218_19_248"] = DataReader[i++];
                row["P2218_19_249"] = DataReader[i++];
                row["P2218_19_250"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                row["P2218_19_251"] = DataReader[i++];
                row["P2218_19_252"] = DataReader[i++];
                row["P2218_19_253"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                row["P2218_19_254"] = DataReader[i++];
                row["P2218_19_255"] = DataReader[i++];
                row["P2218_19_256"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                row["P2218_19_257"] = DataReader[i++];
                row["P2218_19_260"] = DataReader[i++];
                row["P2218_19_261"] = DataReader[i++];

                table.Rows.Add(row);
                count++;
            }
            DataReader.Close();

            return table;
        }

        /// <summary>
        /// Counts rows using the same join, language filter and condition rewriting as List, so the
        /// count matches the rows List can return for the same condition.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            string join = " INNER JOIN " + MapTable("O2218_13") + " AS s ON s." + MapColumn("P2218_13_40") + "=sc." + MapColumn("P2218_19_249");

            StringBuilder sbCondition = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE P2218_19_259 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");
                System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(sbCondition.ToString(), @"(?<!\w)P2218_19_260\s?=\s?(?<v>.*)(\s|$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " s." + MapColumn("P2218_13_41") + "=" + m.Groups["v"].Value + " ");
                }
                m = System.Text.RegularExpressions.Regex.Match(sbCondition.ToString(), @"(?<!\w)P2218_19_261\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " s." + MapColumn("P2218_13_45", Lang) + "='" + m.Groups["v"].Value + "' ");
                }

                ParseCondition(sbCondition, "sc");
            }
            else
            {
                sbCondition.Append(" WHERE sc." + MapColumn("P2218_19_259") + " LIKE '%|" + Lang + "|%'");
            }

            // The alias sc has to match the prefixes used in the join and in the rewritten
            // condition.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_19") + " sc" + join + sbCondition;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit implementation of IDalBase.CheckRight: both the getter and the setter pass
        /// straight through to the CheckRight member inherited from the base class.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return CheckRight; }
            set { CheckRight = value; }
        }
}}
