/*
 * Reads and writes rows of the table mapped from O1999_22 through the Command and DataReader
 * inherited from OleDbBase, passing logical table, column and type names through MapTable,
 * MapColumn and MapType. Because that one command object is reused, each method clears its
 * parameters before adding new ones, and the methods that open DataReader close it before
 * returning normally. Rows carry a pipe-delimited list in P1999_22_331: Add stamps it with the
 * current Lang, Modify appends Lang when it is absent, and List and GetRecordCount filter on it
 * with LIKE. List and GetRecordCount build the same WHERE clause, rewriting P1999_22_332 and
 * P1999_22_333 terms into columns of the joined O1999_5 table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace QuanoRen.MusicModule.OleDb
{
    /// <summary>
    /// Implements the IPersonComment data operations and the IDalBase right flag on top of the
    /// OleDb helpers in OleDbBase.
    /// </summary>
    public class PersonComment : OleDbBase, QuanoRen.MusicModule.Dal.IPersonComment, IDalBase
    {
        #region IPersonComment Members

        public int GetInnerIDFromGuid(Guid guid)
        {
            // Clearing is needed because the shared command still holds parameters from whichever
            // method ran before.
            Command.Parameters.Clear();
            // OleDb binds "?" placeholders by position, so the parameter name is only a label and
            // order of addition is what matters.
            Command.Parameters.Add("@P1999_22_319", MapType("P1999_22_319")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_22_320") + " FROM " + MapTable("O1999_22") + " WHERE " + MapColumn("P1999_22_319") + "=?";
            Object value = Command.ExecuteScalar();
            // Returns 0 when no row matches, since ExecuteScalar then yields null.
            return value == null ? 0 : (int)value;
        }
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_22_320", MapType("P1999_22_320")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_22_319") + " FROM " + MapTable("O1999_22") + " WHERE " + MapColumn("P1999_22_320") + "=?";
            Object value = Command.ExecuteScalar();
            // Returns Guid.Empty when no row has this P1999_22_320 value.
            return value == null ? Guid.Empty : (Guid)value;
        }
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> n = new Dictionary<string, object>();
            // TOP 1 keeps at most one row even if the key matches several.
            StringBuilder c = new StringBuilder("SELECT TOP 1");
            c.Append(" " + MapColumn("P1999_22_319"));
            c.Append("," + MapColumn("P1999_22_320"));
            c.Append("," + MapColumn("P1999_22_321"));
            c.Append("," + MapColumn("P1999_22_322"));
            c.Append("," + MapColumn("P1999_22_323"));
            c.Append("," + MapColumn("P1999_22_324"));
            c.Append("," + MapColumn("P1999_22_325"));
            c.Append("," + MapColumn("P1999_22_326"));
            c.Append("," + MapColumn("P1999_22_327"));
            c.Append("," + MapColumn("P1999_22_328"));
            c.Append("," + MapColumn("P1999_22_329"));
            c.Append("," + MapColumn("P1999_22_330"));
            c.Append(" FROM " + MapTable("O1999_22"));
            // A Guid id is matched against P1999_22_319; any other id type is matched against
            // P1999_22_320.
            if (id is Guid)
            {
                c.Append(" WHERE " + MapColumn("P1999_22_319") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_22_319", MapType("P1999_22_319")).Value = id;
            }
            else
            {
                c.Append(" WHERE " + MapColumn("P1999_22_320") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_22_320", MapType("P1999_22_320")).Value = id;
            }
            Command.CommandText = c.ToString();
            DataReader = Command.ExecuteReader();
            // Returns null, not an empty dictionary, when nothing matches, closing the reader
            // first.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // Columns are read by position, so this order must stay the same as the SELECT list
            // built above.
            int i = 0;
            n["P1999_22_319"] = DataReader[i++];
            n["P1999_22_320"] = DataReader[i++];
            n["P1999_22_321"] = DataReader[i++];
            // Only P1999_22_322, P1999_22_325 and P1999_22_328 turn DBNull into Guid.Empty; the
            // other columns keep DBNull.Value.
            n["P1999_22_322"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            n["P1999_22_323"] = DataReader[i++];
            n["P1999_22_324"] = DataReader[i++];
            n["P1999_22_325"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            n["P1999_22_326"] = DataReader[i++];
            n["P1999_22_327"] = DataReader[i++];
            n["P1999_22_328"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            n["P1999_22_329"] = DataReader[i++];
            n["P1999_22_330"] = DataReader[i++];
            DataReader.Close();
            return n;
        }
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // Writes the marker into the caller's dictionary, so with Lang "en" the row stores
            // "|en|"; Dictionary.Add throws ArgumentException if the caller already supplied this
            // key.
            item.Add("P1999_22_331", "|" + Lang + "|");
            StringBuilder columns = new StringBuilder();
            StringBuilder parameters = new StringBuilder();
            // PrepareParameters receives both builders and the item, and the INSERT below uses the
            // column and placeholder lists it writes into them.
            PrepareParameters(columns, parameters, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1999_22") + "(" + columns + ") VALUES(" + parameters + ")";
            Command.ExecuteNonQuery();
        }
        public void Modify(Int32 id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_22_320", MapType("P1999_22_320")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_22_331") + " FROM " + MapTable("O1999_22") + " WHERE " + MapColumn("P1999_22_320") + "=?";
            // Convert.ToString turns a null scalar into an empty string, so the Contains check
            // below never sees null.
            string x = Convert.ToString(Command.ExecuteScalar());
            // Example: stored "|en|" with Lang "de" has no "|de|", so the update stores "|en|de|";
            // the existing trailing pipe is why only Lang plus "|" is appended.
            if (!x.Contains("|" + Lang + "|"))
            {
                changes.Add("P1999_22_331", x + Lang + "|");
            }
            StringBuilder query = new StringBuilder("UPDATE " + MapTable("O1999_22") + " SET ");
            // Cleared again so the id parameter used by the SELECT does not sit in front of the
            // SET parameters.
            Command.Parameters.Clear();
            PrepareParameters(query, changes);
            // Added after the SET parameters because the WHERE placeholder is the last "?" in the
            // statement.
            Command.Parameters.Add("@P1999_22_320", MapType("P1999_22_320")).Value = id;
            Command.CommandText = query + " WHERE " + MapColumn("P1999_22_320") + "=?";
            Command.ExecuteNonQuery();
        }
        public void Delete(int id)
        {
            // The GUID is read before the DELETE, because afterwards the row is gone and the
            // lookup would return Guid.Empty.
            Guid guid = GetGuidFromInnerID(id);
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_22_320", MapType("P1999_22_320")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O1999_22") + " WHERE " + MapColumn("P1999_22_320") + "=?";
            Command.ExecuteNonQuery();
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_22_322", MapType("P1999_22_322")).Value = guid;
            // Clears P1999_22_322 in any remaining rows whose value equals the deleted row's
            // P1999_22_319, so they keep no reference to it.
            Command.CommandText = "UPDATE " + MapTable("O1999_22") + " SET " + MapColumn("P1999_22_322") + "=null WHERE " + MapColumn("P1999_22_322") + "=?";
            Command.ExecuteNonQuery();
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Column order matches the SELECT list below; the last two columns come from the
            // joined O1999_5 table.
            DataTable dt = new DataTable();
            dt.Columns.Add("P1999_22_319", MapCSType("P1999_22_319"));
            dt.Columns.Add("P1999_22_320", MapCSType("P1999_22_320"));
            dt.Columns.Add("P1999_22_321", MapCSType("P1999_22_321"));
            dt.Columns.Add("P1999_22_322", MapCSType("P1999_22_322"));
            dt.Columns.Add("P1999_22_323", MapCSType("P1999_22_323"));
            dt.Columns.Add("P1999_22_324", MapCSType("P1999_22_324"));
            dt.Columns.Add("P1999_22_325", MapCSType("P1999_22_325"));
            dt.Columns.Add("P1999_22_326", MapCSType("P1999_22_326"));
            dt.Columns.Add("P1999_22_327", MapCSType("P1999_22_327"));
            dt.Columns.Add("P1999_22_328", MapCSType("P1999_22_328"));
            dt.Columns.Add("P1999_22_329", MapCSType("P1999_22_329"));
            dt.Columns.Add("P1999_22_330", MapCSType("P1999_22_330"));
            dt.Columns.Add("P1999_22_332", MapCSType("P1999_22_332"));
            dt.Columns.Add("P1999_22_333", MapCSType("P1999_22_333"));
            Command.Parameters.Clear();
            // INNER JOIN pairs each sc row's P1999_22_321 with s's P1999_5_29, so sc rows with no
            // partner in O1999_5 are left out of the result.
            string join = " INNER JOIN " + MapTable("O1999_5") + " AS s ON s." + MapColumn("P1999_5_29")
                        + "=sc." + MapColumn("P1999_22_321");
            StringBuilder where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1999_22_331 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                // Only the first match is rewritten, and the greedy value runs to the end:
                // condition "P1999_22_332=5" gives "...AND (P1999_22_332=5)", so v is "5)" and the
                // text becomes " s.<mapped P1999_5_30>=5) ", keeping the closing parenthesis.
                Match m = Regex.Match(where.ToString(), @"(?<!\w)P1999_22_332\s?=\s?(?<v>.*)(\s|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    where.Insert(m.Index, " s." + MapColumn("P1999_5_30") + "=" + m.Groups["v"].Value + " ");
                }
                // The value must sit in matching quotes and be followed by a space, ")" or the
                // end, so "P1999_22_333='abc')" captures abc and leaves the ")" in place.
                m = Regex.Match(where.ToString(), @"(?<!\w)P1999_22_333\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    where.Insert(m.Index, " s." + MapColumn("P1999_5_34",Lang) + "='" + m.Groups["v"].Value + "' ");
                }
                // ParseCondition gets the rewritten clause and the "sc" alias of the main table.
                ParseCondition(where, "sc");
            }
            else
            {
                where.Append(" WHERE sc." + MapColumn("P1999_22_331") + " LIKE '%|" + Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                // ParseSort is given the same "sc" alias as the condition.
                sort = " ORDER BY " + ParseSort(sort, "sc");
            }
            else
            {
                // Without a sort, the newest rows by P1999_22_320 come first.
                sort = " ORDER BY sc." + MapColumn("P1999_22_320") + " DESC";
            }
            StringBuilder cmdText = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
            {
                // The database returns every row up to the end of the requested page; page 3 with
                // pageSize 10 asks for TOP 30.
                cmdText.Append(" TOP " + page * pageSize);
            }
            cmdText.Append(" sc." + MapColumn("P1999_22_319"));
            cmdText.Append(",sc." + MapColumn("P1999_22_320"));
            cmdText.Append(",sc." + MapColumn("P1999_22_321"));
            cmdText.Append(",sc." + MapColumn("P1999_22_322"));
            cmdText.Append(",sc." + MapColumn("P1999_22_323"));
            cmdText.Append(",sc." + MapColumn("P1999_22_324"));
            cmdText.Append(",sc." + MapColumn("P1999_22_325"));
            cmdText.Append(",sc." + MapColumn("P1999_22_326"));
            cmdText.Append(",sc." + MapColumn("P1999_22_327"));
            cmdText.Append(",sc." + MapColumn("P1999_22_328"));
            cmdText.Append(",sc." + MapColumn("P1999_22_329"));
            cmdText.Append(",sc." + MapColumn("P1999_22_330"));
            cmdText.Append(",s." + MapColumn("P1999_5_30"));
            cmdText.Append(",s." + MapColumn("P1999_5_34",Lang));
            cmdText.Append(" FROM " + MapTable("O1999_22") + " AS sc");
            cmdText.Append(join + where + sort);
            Command.CommandText = cmdText.ToString();
            int counter = 0, written = 0;
            // Rows before the page are skipped while reading: page 3, pageSize 10 gives recordNo
            // 20, so rows 21 to 30 are kept.
            int recordNo = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the stop, and TOP is omitted above,
                // so every matching row is returned.
                if (pageSize != -1)
                {
                    if (counter < recordNo)
                    {
                        counter++;
                        continue;
                    }
                    else if (written == pageSize)
                    {
                        // Stops once pageSize rows have been written; with page 0 and pageSize 10,
                        // recordNo is -10, nothing is skipped and the first 10 rows are returned.
                        break;
                    }
                }

                DataRow r = dt.NewRow();
                int i = 0;
                r["P1999_22_319"] = DataReader[i++];
                r["P1999_22_320"] = DataReader[i++];
                r["P1999_22_321"] = DataReader[i++];
                r["P1999_22_322"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                r["P1999_22_323"] = DataReader[i++];
                r["P1999_22_324"] = DataReader[i++];
                r["P1999_22_325"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                r["P1999_22_326"] = DataReader[i++];
                r["P1999_22_327"] = DataReader[i++];
                r["P1999_22_328"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                r["P1999_22_329"] = DataReader[i++];
                r["P1999_22_330"] = DataReader[i++];
                // These two values come from the joined O1999_5 columns selected last.
                r["P1999_22_332"] = DataReader[i++];
                r["P1999_22_333"] = DataReader[i++];
                dt.Rows.Add(r);
                written++;
            }
            DataReader.Close();
            return dt;
        }

        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            string join = " INNER JOIN " + MapTable("O1999_5") + " AS s ON s." + MapColumn("P1999_5_29")
                        + "=sc." + MapColumn("P1999_22_321");
            StringBuilder where = new StringBuilder();
            // Builds the same WHERE clause as List, so the count matches the rows List can page
            // through.
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1999_22_331 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                Match m = Regex.Match(where.ToString(), @"(?<!\w)P1999_22_332\s?=\s?(?<v>.*)(\s|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    where.Insert(m.Index, " s." + MapColumn("P1999_5_30") + "=" + m.Groups["v"].Value + " ");
                }
                m = Regex.Match(where.ToString(), @"(?<!\w)P1999_22_333\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success)
                {
                    where.Remove(m.Index, m.Length);
                    where.Insert(m.Index, " s." + MapColumn("P1999_5_34",Lang) + "='" + m.Groups["v"].Value + "' ");
                }
                ParseCondition(where, "sc");
            }
            else
            {
                where.Append(" WHERE sc." + MapColumn("P1999_22_331") + " LIKE '%|" + Lang + "|%'");
            }
            // No TOP or ORDER BY here, because only the total of matching joined rows is wanted.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_22") + " sc" + join + where;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        /// <summary>
        /// Explicit IDalBase implementation that reads and writes the CheckRight flag kept by
        /// OleDbBase.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
