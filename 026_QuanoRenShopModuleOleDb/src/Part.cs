/*
 * Reads and writes rows of the table that MapTable resolves for "O1896_18", using the Command and
 * DataReader inherited from OleDbBase. A row is addressed either by the Guid column P1896_18_400
 * or by the int column P1896_18_401. Each method clears Command.Parameters, builds SQL with
 * positional ? markers from mapped names, and runs it, so parameters must be added in the same
 * order as their markers. Add and Modify keep P1896_18_408 as a pipe-delimited list of Lang
 * values, and List and GetRecordCount only see rows whose list holds the current Lang.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using QuanoRen.ShopModule.Dal;


namespace QuanoRen.ShopModule.OleDb
{
    public class Part : OleDbBase, IPart, IDalBase
    {
        /// <summary>
        /// Returns the P1896_18_401 value of the row whose P1896_18_400 equals guid. When no row
        /// matches, ExecuteScalar yields null and the result is 0. The cast expects the column to
        /// come back as a boxed int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_18_400", MapType("P1896_18_400")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1896_18_401") + " FROM " + MapTable("O1896_18")
              + " WHERE " + MapColumn("P1896_18_400") + "=?";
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
        /// Reverse lookup: returns P1896_18_400 as a Guid for the row whose P1896_18_401 equals id,
        /// or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_18_401", MapType("P1896_18_401")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_18_400") + " FROM " + MapTable("O1896_18")
              + " WHERE " + MapColumn("P1896_18_401") + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
            {
                return Guid.Empty;
            }
            else
            {
                return (Guid)o;
            }
        }

        /// <summary>
        /// Loads one row into a dictionary keyed by the unmapped column names, and returns null
        /// when nothing matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1896_18_400"));
            sb.Append("," + MapColumn("P1896_18_401"));
            sb.Append("," + MapColumn("P1896_18_402"));
            sb.Append("," + MapColumn("P1896_18_409"));
            sb.Append("," + MapColumn("P1896_18_403"));
            sb.Append("," + MapColumn("P1896_18_410"));
            // Lang is passed to MapColumn for this column only, but the value read back is stored
            // under the plain key P1896_18_411.
            sb.Append("," + MapColumn("P1896_18_411", Lang));
            sb.Append("," + MapColumn("P1896_18_412"));
            sb.Append("," + MapColumn("P1896_18_404"));
            sb.Append("," + MapColumn("P1896_18_405"));
            sb.Append("," + MapColumn("P1896_18_406"));
            sb.Append("," + MapColumn("P1896_18_407"));
            sb.Append(" FROM " + MapTable("O1896_18"));
            // Chooses the filter column by the type of id: Get(someGuid) filters on P1896_18_400,
            // while Get(5) filters on P1896_18_401.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1896_18_400") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_18_400", MapType("P1896_18_400")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1896_18_401") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_18_401", MapType("P1896_18_401")).Value = id;
            }
            Command.CommandText = sb.ToString();
            DataReader = Command.ExecuteReader();
            // The reader is closed before the early return so the shared Command can run again on
            // the next call.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // i walks the reader by position, so these lines must follow the SELECT list order
            // above; adding a column in one place and not the other shifts every later value.
            int i = 0;
            item["P1896_18_400"] = DataReader[i++];
            item["P1896_18_401"] = DataReader[i++];
            item["P1896_18_402"] = DataReader[i++];
            item["P1896_18_409"] = DataReader[i++];
            // A database null in P1896_18_403 becomes Guid.Empty, while every other column keeps
            // DBNull.Value.
            item["P1896_18_403"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1896_18_410"] = DataReader[i++];
            item["P1896_18_411"] = DataReader[i++];
            item["P1896_18_412"] = DataReader[i++];
            item["P1896_18_404"] = DataReader[i++];
            item["P1896_18_405"] = DataReader[i++];
            item["P1896_18_406"] = DataReader[i++];
            item["P1896_18_407"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts a row built from item after adding P1896_18_408 set to "|" + Lang + "|", e.g.
        /// "|en|". This changes the caller's dictionary, and Dictionary.Add throws if item already
        /// holds that key.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1896_18_408", "|" + Lang + "|");
            StringBuilder sc = new StringBuilder();
            StringBuilder sv = new StringBuilder();
            // PrepareParameters fills both the column list and the value list from item; the
            // parameters were cleared first so only the ones added here are bound.
            PrepareParameters(sc, sv, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1896_18") + "(" + sc + ") VALUES(" + sv + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row whose P1896_18_401 equals id with the entries in changes. When Lang is
        /// missing from the row's P1896_18_408 list, it is appended: with Lang "de", "|en|" becomes
        /// "|en|de|".
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_18_401", MapType("P1896_18_401")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_18_408") + " FROM " + MapTable("O1896_18") + " WHERE " + MapColumn("P1896_18_401") + "=?";
            string s = Convert.ToString(Command.ExecuteScalar());
            // Matching Lang with pipes on both sides keeps a code from matching inside a longer
            // one, e.g. "en" does not match "|eng|".
            if (!s.Contains("|" + Lang + "|"))
            {
                // As in Add, this writes into the caller's dictionary and throws if changes
                // already contains P1896_18_408.
                changes.Add("P1896_18_408", s + Lang + "|");
            }

            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1896_18") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // OleDb binds ? markers by position, so the id for the WHERE marker must be added
            // after the SET parameters that PrepareParameters added.
            Command.Parameters.Add("@P1896_18_401", MapType("P1896_18_401")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1896_18_401") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the row whose P1896_18_401 equals id; when no row matches, nothing is removed
        /// and no error is raised.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1896_18") + " WHERE " + MapColumn("P1896_18_401") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_18_401", MapType("P1896_18_401")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns page number page (counting from 1) of the rows tagged with the current Lang. The
        /// DataTable has fixed columns typed by MapCSType. Paging reads the top page*pageSize rows
        /// and skips the leading ones in the loop below.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1896_18_400", MapCSType("P1896_18_400"));
            dt.Columns.Add("P1896_18_401", MapCSType("P1896_18_401"));
            dt.Columns.Add("P1896_18_402", MapCSType("P1896_18_402"));
            dt.Columns.Add("P1896_18_409", MapCSType("P1896_18_409"));
            dt.Columns.Add("P1896_18_403", MapCSType("P1896_18_403"));
            dt.Columns.Add("P1896_18_410", MapCSType("P1896_18_410"));
            dt.Columns.Add("P1896_18_411", MapCSType("P1896_18_411"));
            dt.Columns.Add("P1896_18_412", MapCSType("P1896_18_412"));
            dt.Columns.Add("P1896_18_404", MapCSType("P1896_18_404"));
            dt.Columns.Add("P1896_18_405", MapCSType("P1896_18_405"));
            dt.Columns.Add("P1896_18_406", MapCSType("P1896_18_406"));
            dt.Columns.Add("P1896_18_407", MapCSType("P1896_18_407"));
            Command.Parameters.Clear();
            StringBuilder strCondition = new StringBuilder();
            // The caller's condition is wrapped in parentheses after the Lang filter, so an OR
            // inside it cannot widen that filter. The whole WHERE text is then passed to
            // ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                strCondition.Append(" WHERE P1896_18_408 LIKE '%|" + Lang + "|%' AND ");
                strCondition.Append("(" + condition + ")");
                ParseCondition(strCondition, "");
            }
            else
            {
                strCondition.Append(" WHERE " + MapColumn("P1896_18_408") + " LIKE '%|" + Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // With no sort given, the highest P1896_18_401 comes first.
                sort = " ORDER BY " + MapColumn("P1896_18_401") + " DESC";
            }
            StringBuilder sb = new StringBuilder("SELECT");
            // For example, page 3 with pageSize 10 asks for TOP 30. A page of 0, or a pageSize of
            // 0 or -1, sends no TOP, so all matching rows are read.
            if (page > 0 && pageSize > 0)
            {
                sb.Append(" TOP " + (page * pageSize));
            }
            sb.Append(" " + MapColumn("P1896_18_400"));
            sb.Append("," + MapColumn("P1896_18_401"));
            sb.Append("," + MapColumn("P1896_18_402"));
            sb.Append("," + MapColumn("P1896_18_409"));
            sb.Append("," + MapColumn("P1896_18_403"));
            sb.Append("," + MapColumn("P1896_18_410"));
            sb.Append("," + MapColumn("P1896_18_411", Lang));
            sb.Append("," + MapColumn("P1896_18_412"));
            sb.Append("," + MapColumn("P1896_18_404"));
            sb.Append("," + MapColumn("P1896_18_405"));
            sb.Append("," + MapColumn("P1896_18_406"));
            sb.Append("," + MapColumn("P1896_18_407"));
            sb.Append(" FROM " + MapTable("O1896_18"));
            sb.Append(strCondition + sort);
            Command.CommandText = sb.ToString();
            int i = 0, j = 0;
            // b is the number of rows to skip: page 3 with pageSize 10 gives b = 20, so rows 21 to
            // 30 are kept.
            int b = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 turns off both skipping and stopping, so every row is returned. With
                // pageSize 0, j already equals pageSize, so the table comes back empty. With page
                // 0 and a positive pageSize, b is negative, nothing is skipped, and the first
                // pageSize rows are kept.
                if (pageSize != -1)
                {
                    if (i < b)
                    {
                        i++;
                        continue;
                    }
                    else if (j == pageSize)
                    {
                        break;
                    }
                }
                // Unlike Get, a DBNull in P1896_18_403 is copied into the row as it is.
                DataRow row = dt.NewRow();
                int k = 0;
                row["P1896_18_400"] = DataReader[k++];
                row["P1896_18_401"] = DataReader[k++];
                row["P1896_18_402"] = DataReader[k++];
                row["P1896_18_409"] = DataReader[k++];
                row["P1896_18_403"] = DataReader[k++];
                row["P1896_18_410"] = DataReader[k++];
                row["P1896_18_411"] = DataReader[k++];
                row["P1896_18_412"] = DataReader[k++];
                row["P1896_18_404"] = DataReader[k++];
                row["P1896_18_405"] = DataReader[k++];
                row["P1896_18_406"] = DataReader[k++];
                row["P1896_18_407"] = DataReader[k++];
                dt.Rows.Add(row);
                j++;
            }
            DataReader.Close();
            return dt;

        }

        /// <summary>
        /// Applies the same Lang filter and condition handling as List, so a count used for paging
        /// agrees with the rows List can return.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder strCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                strCondition.Append(" WHERE P1896_18_408 LIKE '%|" + Lang + "|%' AND ");
                strCondition.Append("(" + condition + ")");
                ParseCondition(strCondition, "");
            }
            else
            {
                strCondition.Append(" WHERE " + MapColumn("P1896_18_408") + " LIKE '%|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_18") + strCondition;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit IDalBase implementation that forwards to the CheckRight of OleDbBase.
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
