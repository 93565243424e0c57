/*
 * Reads and writes rows of the O1894_9 table using the inherited Command and DataReader, with
 * names and types resolved by MapTable, MapColumn, MapType and MapCSType. A row carries a Guid in
 * P1894_9_155, an int id in P1894_9_156 and a string in P1894_9_212, and Get accepts any of these
 * as an id. P1894_9_158 keeps a "|a|b|" list of Lang values: Add starts it, Modify appends to it,
 * and List and GetRecordCount filter on it. Modify mirrors five changed values into O1894_1 rows
 * matched on P1894_1_24 by the row's Guid.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using QuanoRen.DownModule.Dal;

namespace QuanoRen.DownModule.OleDb
{
    public class Type : OleDbBase, IType, IDalBase
    {
        /// <summary>
        /// Returns the P1894_9_156 int for a Guid, or 0 when ExecuteScalar finds no row and gives
        /// null.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_9_155", MapType("P1894_9_155")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1894_9_156") + " FROM " + MapTable("O1894_9") + " WHERE " + MapColumn("P1894_9_155") + "=?";
            object value = Command.ExecuteScalar();
            if (value == null) return 0;
            return (int)value;
        }

        /// <summary>
        /// Returns the Guid for an int id, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_9_156", MapType("P1894_9_156")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_9_155") + " FROM " + MapTable("O1894_9") + " WHERE " + MapColumn("P1894_9_156") + "=?";
            object value = Command.ExecuteScalar();
            if (value == null) return Guid.Empty;
            return (Guid)value;
        }

        /// <summary>
        /// Returns a dictionary for one row, or null. A string is matched against P1894_9_212
        /// first. On a miss, a Guid-shaped string becomes a Guid lookup in P1894_9_155, all digits
        /// become a lookup in P1894_9_156, and anything else gives null. For example, "7" with no
        /// P1894_9_212 match looks up P1894_9_156=7.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder query = new StringBuilder("SELECT TOP 1");
            query.Append(" " + MapColumn("P1894_9_155"));
            query.Append("," + MapColumn("P1894_9_156"));
            query.Append("," + MapColumn("P1894_9_157", Lang));
            query.Append("," + MapColumn("P1894_9_210"));
            query.Append("," + MapColumn("P1894_9_211"));
            query.Append("," + MapColumn("P1894_9_212"));
            query.Append("," + MapColumn("P1894_9_213"));
            query.Append(" FROM " + MapTable("O1894_9"));
            bool found = false;
            if (id is string)
            {
                Command.CommandText = query + " WHERE " + MapColumn("P1894_9_212") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_9_212", MapType("P1894_9_212")).Value = id;
                DataReader = Command.ExecuteReader();
                // The open reader holding the hit is read after the if blocks, so it is closed
                // only on a miss.
                if (DataReader.HasRows)
                    found = true;
                else
                {
                    DataReader.Close();
                    // Accepts 32 hex digits in 8-4-4-4-12 groups, with optional hyphens and
                    // braces.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id = new Guid(id.ToString());
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                        return null;
                }
            }
            if (!found)
            {
                if (id is Guid)
                {
                    query.Append(" WHERE " + MapColumn("P1894_9_155") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_9_155", MapType("P1894_9_155")).Value = id;
                }
                else
                {
                    query.Append(" WHERE " + MapColumn("P1894_9_156") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_9_156", MapType("P1894_9_156")).Value = id;
                }
                Command.CommandText = query.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            DataReader.Read();
            int i = 0;
            item["P1894_9_155"] = DataReader[i++];
            item["P1894_9_156"] = DataReader[i++];
            item["P1894_9_157"] = DataReader[i++];
            item["P1894_9_210"] = DataReader[i++];
            item["P1894_9_211"] = DataReader[i++];
            // When P1894_9_212 is null the int id at index 1 is used instead. The separate i++
            // keeps the last column at its position.
            item["P1894_9_212"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
            item["P1894_9_213"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Sets P1894_9_158 to "|" + Lang + "|" in the caller's dictionary before inserting, so the
        /// new row is listed for the current Lang. Dictionary.Add throws if that key is already
        /// present.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1894_9_158", "|" + Lang + "|");
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1894_9") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// First copies any of P1894_9_157+Lang and P1894_9_210 to P1894_9_213 found in changes
        /// into O1894_1 rows keyed by this row's Guid. Next it adds the current Lang to the stored
        /// list if needed, then updates the O1894_9 row. Keys other than these five are written
        /// only to O1894_9.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // the downloads hold a copy of the name and page settings
            Guid guid = GetGuidFromInnerID(id);
            Command.Parameters.Clear();
            string set = null;
            // The Lang-specific value comes in under the logical key plus Lang and goes to the
            // Lang variant of P1894_1_60.
            if (changes.ContainsKey("P1894_9_157" + Lang))
            {
                Command.Parameters.Add("@P1894_1_60", MapType("P1894_1_60")).Value = changes["P1894_9_157" + Lang];
                set = MapColumn("P1894_1_60", Lang) + "=?";
            }
            if (changes.ContainsKey("P1894_9_210"))
            {
                Command.Parameters.Add("@P1894_1_173", MapType("P1894_1_173")).Value = changes["P1894_9_210"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_173") + "=?";
            }
            if (changes.ContainsKey("P1894_9_211"))
            {
                Command.Parameters.Add("@P1894_1_174", MapType("P1894_1_174")).Value = changes["P1894_9_211"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_174") + "=?";
            }
            if (changes.ContainsKey("P1894_9_212"))
            {
                Command.Parameters.Add("@P1894_1_175", MapType("P1894_1_175")).Value = changes["P1894_9_212"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_175") + "=?";
            }
            if (changes.ContainsKey("P1894_9_213"))
            {
                Command.Parameters.Add("@P1894_1_176", MapType("P1894_1_176")).Value = changes["P1894_9_213"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_176") + "=?";
            }
            if (set != null)
            {
                // The Guid is added last to line up with the WHERE "?" that follows the SET
                // placeholders.
                Command.Parameters.Add("@P1894_1_24", MapType("P1894_1_24")).Value = guid;
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + set + " WHERE " + MapColumn("P1894_1_24") + "=?";
                Command.ExecuteNonQuery();
            }

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_9_156", MapType("P1894_9_156")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_9_158") + " FROM " + MapTable("O1894_9") + " WHERE " + MapColumn("P1894_9_156") + "=?";
            // Appends Lang when it is missing, e.g. "|en|" becomes "|en|de|" for Lang "de". The
            // new key is added to changes, so it is written in the same UPDATE.
            string langs = Convert.ToString(Command.ExecuteScalar());
            if (!langs.Contains("|" + Lang + "|")) changes.Add("P1894_9_158", langs + Lang + "|");
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1894_9") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            Command.Parameters.Add("@P1894_9_156", MapType("P1894_9_156")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1894_9_156") + "=?";
            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1894_9") + " WHERE " + MapColumn("P1894_9_156") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_9_156", MapType("P1894_9_156")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns a page of rows listed for the current Lang. Sort defaults to P1894_9_156
        /// descending. A pageSize of -1 returns every match, with no TOP and no skipping.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable items = new DataTable();
            items.Columns.Add("P1894_9_155", MapCSType("P1894_9_155"));
            items.Columns.Add("P1894_9_156", MapCSType("P1894_9_156"));
            items.Columns.Add("P1894_9_157", MapCSType("P1894_9_157"));
            items.Columns.Add("P1894_9_210", MapCSType("P1894_9_210"));
            items.Columns.Add("P1894_9_211", MapCSType("P1894_9_211"));
            items.Columns.Add("P1894_9_212", MapCSType("P1894_9_212"));
            items.Columns.Add("P1894_9_213", MapCSType("P1894_9_213"));
            Command.Parameters.Clear();
            StringBuilder cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The caller's condition is parenthesised so an OR inside it cannot bypass the
                // Lang filter, and the whole clause then goes through ParseCondition.
                cnd.Append(" WHERE P1894_9_158 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd, "");
            }
            else
                cnd.Append(" WHERE " + MapColumn("P1894_9_158") + " LIKE '%|" + Lang + "|%'");
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1894_9_156") + " DESC";

            StringBuilder query = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
                query.Append(" TOP " + page * pageSize);
            query.Append(" " + MapColumn("P1894_9_155"));
            query.Append("," + MapColumn("P1894_9_156"));
            query.Append("," + MapColumn("P1894_9_157", Lang));
            query.Append("," + MapColumn("P1894_9_210"));
            query.Append("," + MapColumn("P1894_9_211"));
            query.Append("," + MapColumn("P1894_9_212"));
            query.Append("," + MapColumn("P1894_9_213"));
            query.Append(" FROM " + MapTable("O1894_9"));
            query.Append(cnd + sort);
            Command.CommandText = query.ToString();

            int listIndex = 0;
            int readCount = 0;
            // The first (page-1)*pageSize rows are skipped. For example, page 4 with pageSize 5
            // fetches TOP 20, skips 15 and keeps 5.
            int offset = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (listIndex < offset)
                    {
                        listIndex++;
                        continue;
                    }
                    if (readCount == pageSize)
                        break;
                }
                DataRow row = items.NewRow();
                int i = 0;
                row["P1894_9_155"] = DataReader[i++];
                row["P1894_9_156"] = DataReader[i++];
                row["P1894_9_157"] = DataReader[i++];
                row["P1894_9_210"] = DataReader[i++];
                row["P1894_9_211"] = DataReader[i++];
                row["P1894_9_212"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
                row["P1894_9_213"] = DataReader[i++];
                items.Rows.Add(row);
                readCount++;
            }
            DataReader.Close();
            return items;
        }

        /// <summary>
        /// Counts with the same filter construction as List, so the total agrees with List's pages.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                cnd.Append(" WHERE P1894_9_158 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd, "");
            }
            else
                cnd.Append(" WHERE " + MapColumn("P1894_9_158") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_9") + cnd;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Passes the explicit IDalBase property through to the inherited CheckRight.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
