/*
 * Reads and writes rows of the table mapped from O1999_21 over OLE DB, using the Command and
 * DataReader members of its base class. Each method clears Command.Parameters before binding its
 * own values, because that one Command is reused from call to call. OLE DB binds ? placeholders by
 * position, not by name, so parameters must be added in the order their ? marks appear in the SQL.
 * Each row keeps a pipe-delimited list of Lang values in P1999_21_316: Add seeds it, Modify
 * extends it, and List and GetRecordCount filter on it. List and GetRecordCount build the same
 * WHERE clause and join, so the count matches the rows List pages through.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.OleDb
{
    public class AlbumComment : OleDbBase, IAlbumComment, IDalBase
    {
        /// <summary>
        /// Looks up the P1999_21_305 value of the row whose P1999_21_304 equals guid.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_21_304", MapType("P1999_21_304")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_21_305") + " FROM " + MapTable("O1999_21") + " WHERE " + MapColumn("P1999_21_304") + "=?";
            object val = Command.ExecuteScalar();
            // ExecuteScalar returns null when no row matches, so an unknown guid yields 0 rather
            // than an exception.
            if (val == null)
                return 0;
            return (int)val;
        }


        /// <summary>
        /// Reverse of GetInnerIDFromGuid: finds P1999_21_304 by P1999_21_305, and returns
        /// Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_21_305", MapType("P1999_21_305")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_21_304") + " FROM " + MapTable("O1999_21") + " WHERE " + MapColumn("P1999_21_305") + "=?";
            object val = Command.ExecuteScalar();
            if (val == null)
                return Guid.Empty;
            return (Guid)val;
        }

        /// <summary>
        /// Returns the twelve base-table columns of one row as a dictionary keyed by column key, or
        /// null when no row matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1999_21_304"));
            sb.Append("," + MapColumn("P1999_21_305"));
            sb.Append("," + MapColumn("P1999_21_306"));
            sb.Append("," + MapColumn("P1999_21_307"));
            sb.Append("," + MapColumn("P1999_21_308"));
            sb.Append("," + MapColumn("P1999_21_309"));
            sb.Append("," + MapColumn("P1999_21_310"));
            sb.Append("," + MapColumn("P1999_21_311"));
            sb.Append("," + MapColumn("P1999_21_312"));
            sb.Append("," + MapColumn("P1999_21_313"));
            sb.Append("," + MapColumn("P1999_21_314"));
            sb.Append("," + MapColumn("P1999_21_315"));

            sb.Append(" FROM " + MapTable("O1999_21"));

            // A Guid argument selects by P1999_21_304; any other value is bound against
            // P1999_21_305.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1999_21_304") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_21_304", MapType("P1999_21_304")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1999_21_305") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_21_305", MapType("P1999_21_305")).Value = id;
            }

            Command.CommandText = sb.ToString();

            DataReader = Command.ExecuteReader();

            // The reader is closed on this early return too, because the shared DataReader must be
            // closed before Command can run another query.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();

            // Values are read by position, so these assignments must follow the exact order of the
            // SELECT list above.
            int i = 0;
            item["P1999_21_304"] = DataReader[i++];
            item["P1999_21_305"] = DataReader[i++];
            item["P1999_21_306"] = DataReader[i++];
            // Database nulls in P1999_21_307, P1999_21_310 and P1999_21_313 come back as
            // Guid.Empty instead of DBNull.
            item["P1999_21_307"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1999_21_308"] = DataReader[i++];
            item["P1999_21_309"] = DataReader[i++];
            item["P1999_21_310"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1999_21_311"] = DataReader[i++];
            item["P1999_21_312"] = DataReader[i++];
            item["P1999_21_313"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1999_21_314"] = DataReader[i++];
            item["P1999_21_315"] = DataReader[i++];

            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts item as a new row, tagging it with the current Lang. The caller's dictionary
        /// gains an extra P1999_21_316 entry.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            // Seeds the language list with the current Lang; for Lang "en" the stored value is
            // "|en|". Dictionary.Add throws if item already contains this key.
            item.Add("P1999_21_316", "|" + Lang + "|");
            
            StringBuilder sbColumns = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            // PrepareParameters fills both builders, and their contents become the column list and
            // value list of the INSERT.
            PrepareParameters(sbColumns, sbValues, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1999_21") + "(" + sbColumns +
                ") VALUES(" + sbValues + ")";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row with P1999_21_305 equal to id and records the current Lang in that row's
        /// language list.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1999_21_305", MapType("P1999_21_305")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_21_316") + " FROM " + MapTable("O1999_21") + " WHERE " + MapColumn("P1999_21_305") + "=?";
            // Convert.ToString turns a null scalar into an empty string, so a missing row does not
            // throw here.
            string ba = Convert.ToString(Command.ExecuteScalar());
            // Appends Lang only when it is absent. For stored "|en|" and Lang "fr", the new value
            // is "|en|fr|". changes.Add throws if the caller already supplied P1999_21_316.
            if (!ba.Contains("|" + Lang + "|"))
                changes.Add("P1999_21_316", ba + Lang + "|");

            StringBuilder sb = new StringBuilder("UPDATE " +
                MapTable("O1999_21") + " SET ");

            // Clears the id bound for the lookup so that the SET parameters from PrepareParameters
            // come first.
            Command.Parameters.Clear();

            PrepareParameters(sb, changes);

            // The id is bound last because its ? is the final placeholder, after every placeholder
            // in the SET list.
            Command.Parameters.Add("@P1999_21_305", MapType("P1999_21_305")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1999_21_305") + "=?";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the row, then nulls P1999_21_307 in every row that held the deleted row's
        /// P1999_21_304 value.
        /// </summary>
        public void Delete(int id)
        {
            // The guid has to be read before the DELETE, because afterwards the lookup would find
            // no row.
            Guid gi = GetGuidFromInnerID(id);

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_21_305", MapType("P1999_21_305")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O1999_21") + " WHERE " + MapColumn("P1999_21_305") + "=?";
            Command.ExecuteNonQuery();

            // Clears the delete's parameter and binds the guid for the single ? in the UPDATE
            // below.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_21_307", MapType("P1999_21_307")).Value = gi;
            Command.CommandText = "UPDATE " + MapTable("O1999_21") + " SET " + MapColumn("P1999_21_307") + "=null WHERE " + MapColumn("P1999_21_307") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows, with two extra columns from the joined O1999_6 table,
        /// restricted to rows tagged with the current Lang.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {

            DataTable dTable = new DataTable();
            dTable.Columns.Add("P1999_21_304", MapCSType("P1999_21_304"));
            dTable.Columns.Add("P1999_21_305", MapCSType("P1999_21_305"));
            dTable.Columns.Add("P1999_21_306", MapCSType("P1999_21_306"));
            dTable.Columns.Add("P1999_21_307", MapCSType("P1999_21_307"));
            dTable.Columns.Add("P1999_21_308", MapCSType("P1999_21_308"));
            dTable.Columns.Add("P1999_21_309", MapCSType("P1999_21_309"));
            dTable.Columns.Add("P1999_21_310", MapCSType("P1999_21_310"));
            dTable.Columns.Add("P1999_21_311", MapCSType("P1999_21_311"));
            dTable.Columns.Add("P1999_21_312", MapCSType("P1999_21_312"));
            dTable.Columns.Add("P1999_21_313", MapCSType("P1999_21_313"));
            dTable.Columns.Add("P1999_21_314", MapCSType("P1999_21_314"));
            dTable.Columns.Add("P1999_21_315", MapCSType("P1999_21_315"));
            // P1999_21_317 and P1999_21_318 are filled from the joined table's P1999_6_75 and
            // P1999_6_76 columns, not from O1999_21.
            dTable.Columns.Add("P1999_21_317", MapCSType("P1999_21_317"));
            dTable.Columns.Add("P1999_21_318", MapCSType("P1999_21_318"));

            Command.Parameters.Clear();

            // An INNER JOIN drops any base row whose P1999_21_306 has no matching P1999_6_74 in
            // O1999_6.
            string albuTjoin = " INNER JOIN " + MapTable("O1999_6") + " AS m ON m." + MapColumn("P1999_6_74") + "=mc." + MapColumn("P1999_21_306");

            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The language filter is ANDed with the caller's condition, which is wrapped in
                // parentheses so its own OR terms stay inside the language filter.
                sbCondition.Append(" WHERE P1999_21_316 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");

                Match m;
                // Rewrites the first P1999_21_317=value term onto the joined column. With
                // condition "P1999_21_317=5", the greedy v captures "5)", so the closing
                // parenthesis carries into the replacement.
                m = Regex.Match(sbCondition.ToString(), @"(?<!\w)P1999_21_317\s?=\s?(?<v>.*)(\s|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " m." + MapColumn("P1999_6_75") + "=" + m.Groups["v"].Value + " ");
                }
                // Rewrites the first quoted P1999_21_318 comparison onto the language-specific
                // joined column. Either quote style is accepted, and the value is always written
                // back in single quotes.
                m = Regex.Match(sbCondition.ToString(), @"(?<!\w)P1999_21_318\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " m." + MapColumn("P1999_6_76", Lang) + "='" + m.Groups["v"].Value + "' ");
                }

                // The condition is handed on with the base-table alias mc once both joined-column
                // terms have been rewritten.
                ParseCondition(sbCondition, "mc");
            }
            else
            {
                sbCondition.Append(" WHERE mc." + MapColumn("P1999_21_316") + " LIKE '%|" + Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "mc");
            }
            else
            {
                // With no sort given, the newest rows come first by descending P1999_21_305.
                sort = " ORDER BY mc." + MapColumn("P1999_21_305") + " DESC";
            }

            StringBuilder sb = new StringBuilder("SELECT");

            // Paging is done on the client side: the query fetches every row up to the end of the
            // requested page, and earlier rows are skipped while reading. For page 3 and pageSize
            // 10, this gives TOP 30 and skips 20.
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));

            sb.Append(" mc." + MapColumn("P1999_21_304"));
            sb.Append(",mc." + MapColumn("P1999_21_305"));
            sb.Append(",mc." + MapColumn("P1999_21_306"));
            sb.Append(",mc." + MapColumn("P1999_21_307"));
            sb.Append(",mc." + MapColumn("P1999_21_308"));
            sb.Append(",mc." + MapColumn("P1999_21_309"));
            sb.Append(",mc." + MapColumn("P1999_21_310"));
            sb.Append(",mc." + MapColumn("P1999_21_311"));
            sb.Append(",mc." + MapColumn("P1999_21_312"));
            sb.Append(",mc." + MapColumn("P1999_21_313"));
            sb.Append(",mc." + MapColumn("P1999_21_314"));
            sb.Append(",mc." + MapColumn("P1999_21_315"));

            sb.Append(",m." + MapColumn("P1999_6_75"));
            sb.Append(",m." + MapColumn("P1999_6_76", Lang));

            sb.Append(" FROM " + MapTable("O1999_21")+ " AS mc");
            sb.Append(albuTjoin + sbCondition + sort);

            Command.CommandText = sb.ToString();

            int current = 0, added = 0;
            // For page 0 with a positive pageSize, skip is negative, so no row is skipped and the
            // first pageSize rows are returned.
            int skip = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the row limit, and TOP was already
                // left out, so every row is returned. A pageSize of 0 breaks on the first row and
                // returns an empty table.
                if (pageSize != -1)
                {
                    if (current < skip)
                    {
                        current++;
                        continue;
                    }
                    else if (added == pageSize)
                    { break; }
                }
                DataRow row = dTable.NewRow();
                int i = 0;
                row["P1999_21_304"] = DataReader[i++];
                row["P1999_21_305"] = DataReader[i++];
                row["P1999_21_306"] = DataReader[i++];
                row["P1999_21_307"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1999_21_308"] = DataReader[i++];
                row["P1999_21_309"] = DataReader[i++];
                row["P1999_21_310"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1999_21_311"] = DataReader[i++];
                row["P1999_21_312"] = DataReader[i++];
                row["P1999_21_313"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1999_21_314"] = DataReader[i++];
                row["P1999_21_315"] = DataReader[i++];
                // Positions 12 and 13 are the two joined-table columns, appended after the twelve
                // base columns in the SELECT list.
                row["P1999_21_317"] = DataReader[i++];
                row["P1999_21_318"] = DataReader[i++];
                dTable.Rows.Add(row);
                added++;
            }
            DataReader.Close();

            return dTable;
        }

        /// <summary>
        /// Counts rows using the same join and WHERE clause as List, with no paging and no sort.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            string albuTjoin = " INNER JOIN " + MapTable("O1999_6") + " AS m ON m." + MapColumn("P1999_6_74") + "=mc." + MapColumn("P1999_21_306");

            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE P1999_21_316 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");

                Match m;
                m = Regex.Match(sbCondition.ToString(), @"(?<!\w)P1999_21_317\s?=\s?(?<v>.*)(\s|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " m." + MapColumn("P1999_6_75") + "=" + m.Groups["v"].Value + " ");
                }
                m = Regex.Match(sbCondition.ToString(), @"(?<!\w)P1999_21_318\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " m." + MapColumn("P1999_6_76", Lang) + "='" + m.Groups["v"].Value + "' ");
                }

                ParseCondition(sbCondition, "mc");
            }
            else
            {
                sbCondition.Append(" WHERE mc." + MapColumn("P1999_21_316") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_21") +
                " AS mc" + albuTjoin + sbCondition;

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Implements the interface property explicitly and passes both get and set straight
        /// through to the base class's CheckRight.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
