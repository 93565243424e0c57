/*
 * Stores and reads rows of the table that MapTable resolves for "O1896_9", addressed either by the
 * Guid column P1896_9_239 or by the int column P1896_9_240, through the Command and DataReader
 * shared from OleDbBase. Every query clears the parameters first and binds them in the order of
 * its ? markers. P1896_9_242 holds a pipe-delimited list of Lang values: Add sets it, Modify
 * extends it, and List and GetRecordCount filter on it. Before updating the row itself, Modify
 * also writes a changed P1896_9_241 value for Lang into table O1896_2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.OleDb
{
    public class Unit : OleDbBase, IUnit, IDalBase
    {
        /// <summary>
        /// Returns P1896_9_240 for the row whose P1896_9_239 equals guid, or 0 when ExecuteScalar
        /// finds no such row.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_9_239", MapType("P1896_9_239")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1896_9_240") + " FROM " + MapTable("O1896_9")
              + " WHERE " + MapColumn("P1896_9_239") + "=?";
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
        /// Returns P1896_9_239 as a Guid for the row whose P1896_9_240 equals id, or Guid.Empty
        /// when there is none.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_9_240", MapType("P1896_9_240")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_9_239") + " FROM " + MapTable("O1896_9")
              + " WHERE " + MapColumn("P1896_9_240") + "=?";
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
        /// Loads one row keyed by plain column names and returns null when nothing matches. A Guid
        /// id is matched against P1896_9_239, and any other id against P1896_9_240. The
        /// Lang-specific P1896_9_241 column is stored under the plain key.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1896_9_239"));
            sb.Append("," + MapColumn("P1896_9_240"));
            sb.Append("," + MapColumn("P1896_9_241", Lang));
            sb.Append(" FROM " + MapTable("O1896_9"));
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1896_9_239") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_9_239", MapType("P1896_9_239")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1896_9_240") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_9_240", MapType("P1896_9_240")).Value = id;
            }
            Command.CommandText = sb.ToString();
            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // Values are read by position, so the order here must match the SELECT list.
            int i = 0;
            item["P1896_9_239"] = DataReader[i++];
            item["P1896_9_240"] = DataReader[i++];
            item["P1896_9_241"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Adds P1896_9_242 = "|" + Lang + "|" to the caller's item before inserting it;
        /// Dictionary.Add throws if that key is already present.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1896_9_242", "|" + Lang + "|");
            StringBuilder sc = new StringBuilder();
            StringBuilder sv = new StringBuilder();
            PrepareParameters(sc, sv, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1896_9") + "(" + sc + ") VALUES(" + sv + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row whose P1896_9_240 equals id. It also keeps the row's Lang list in step
        /// and writes a changed Lang value into O1896_2.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {

            // The key checked here is the column name joined with Lang; with Lang "de" it is
            // "P1896_9_241de", not the plain key that Get returns.
            if (changes.ContainsKey("P1896_9_241" + Lang))
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_9_240", MapType("P1896_9_240")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1896_9_239") + ","
                  + MapColumn("P1896_9_241", Lang) + " FROM " + MapTable("O1896_9")
                  + " WHERE " + MapColumn("P1896_9_240") + "=?";
                DataReader = Command.ExecuteReader();
                // The result of Read is not checked, so this step expects a row with this id to
                // exist.
                DataReader.Read();
                object guid = DataReader[0];
                object title = DataReader[1];
                DataReader.Close();
                // object.Equals compares the boxed values, so O1896_2 is written only when the new
                // value differs from the stored one; unchanged text skips the extra UPDATE.
                if (!object.Equals(title, changes["P1896_9_241" + Lang]))
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_9_241", MapType("P1896_9_241")).Value = changes["P1896_9_241" + Lang];
                    // Parameters follow the marker order of the UPDATE: first the new value for
                    // SET, then this row's Guid, matched against P1896_2_40 in WHERE.
                    Command.Parameters.Add("@P1896_9_239", MapType("P1896_9_239")).Value = guid;
                    Command.CommandText = "UPDATE " + MapTable("O1896_2")
                      + " SET " + MapColumn("P1896_2_75", Lang) + "=? WHERE " + MapColumn("P1896_2_40") + "=?";
                    Command.ExecuteNonQuery();
                }
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_9_240", MapType("P1896_9_240")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_9_242") + " FROM " + MapTable("O1896_9") + " WHERE " + MapColumn("P1896_9_240") + "=?";
            string s = Convert.ToString(Command.ExecuteScalar());
            // Same tagging as Add: with Lang "de", "|en|" becomes "|en|de|". changes.Add throws if
            // the caller already passed P1896_9_242.
            if (!s.Contains("|" + Lang + "|"))
            {
                changes.Add("P1896_9_242", s + Lang + "|");
            }
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1896_9") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // The WHERE id is added after PrepareParameters because OleDb binds ? markers by
            // position.
            Command.Parameters.Add("@P1896_9_240", MapType("P1896_9_240")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1896_9_240") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by P1896_9_240; an id with no row affects nothing and raises no error.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1896_9") + " WHERE " + MapColumn("P1896_9_240") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_9_240", MapType("P1896_9_240")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of Lang-tagged rows by fetching TOP page*pageSize rows and dropping the
        /// first (page - 1)*pageSize. For example, page 2 with pageSize 20 reads 40 rows and keeps
        /// rows 21 to 40. pageSize -1 returns all rows, and pageSize 0 returns an empty table.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1896_9_239", MapCSType("P1896_9_239"));
            dt.Columns.Add("P1896_9_240", MapCSType("P1896_9_240"));
            dt.Columns.Add("P1896_9_241", MapCSType("P1896_9_241"));
            Command.Parameters.Clear();
            StringBuilder strCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The condition is parenthesised after the Lang filter, and the full clause goes
                // through ParseCondition.
                strCondition.Append(" WHERE P1896_9_242 LIKE '%|" + Lang + "|%' AND ");
                strCondition.Append("(" + condition + ")");
                ParseCondition(strCondition, "");
            }
            else
            {
                strCondition.Append(" WHERE " + MapColumn("P1896_9_242") + " LIKE '%|" + Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // The default order puts the highest P1896_9_240 first.
                sort = " ORDER BY " + MapColumn("P1896_9_240") + " DESC";
            }
            StringBuilder sb = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
            {
                sb.Append(" TOP " + (page * pageSize));
            }
            sb.Append(" " + MapColumn("P1896_9_239"));
            sb.Append("," + MapColumn("P1896_9_240"));
            sb.Append("," + MapColumn("P1896_9_241", Lang));
            sb.Append(" FROM " + MapTable("O1896_9"));
            sb.Append(strCondition + sort);
            Command.CommandText = sb.ToString();
            int i = 0, j = 0;
            int b = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    // Rows before the requested page are read and dropped, since TOP alone cannot
                    // skip them.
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
                DataRow row = dt.NewRow();
                // The fixed indexes 0 to 2 follow the three-column SELECT above.
                row["P1896_9_239"] = DataReader[0];
                row["P1896_9_240"] = DataReader[1];
                row["P1896_9_241"] = DataReader[2];
                dt.Rows.Add(row);
                j++;
            }
            DataReader.Close();
            return dt;

        }

        /// <summary>
        /// Uses the same filter as List, so the count matches the rows List can page through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder strCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                strCondition.Append(" WHERE P1896_9_242 LIKE '%|" + Lang + "|%' AND ");
                strCondition.Append("(" + condition + ")");
                ParseCondition(strCondition, "");
            }
            else
            {
                strCondition.Append(" WHERE " + MapColumn("P1896_9_242") + " LIKE '%|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_9") + strCondition;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Forwards CheckRight to OleDbBase for callers that hold this object as an IDalBase.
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
