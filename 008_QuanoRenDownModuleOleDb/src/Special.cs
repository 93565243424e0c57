/*
 * Reads and writes rows of the O1894_17 table through the inherited Command and DataReader, using
 * MapTable, MapColumn and MapType for SQL names and parameter types. A row is found by the Guid in
 * P1894_17_150, the int id in P1894_17_151 or the string in P1894_17_156. Three of the fifteen
 * columns, P1894_17_152, P1894_17_159 and P1894_17_160, are mapped with Lang. P1894_17_164 holds a
 * "|a|b|" Lang list: Add creates it, Modify extends it, and List and GetRecordCount filter on it.
 * Modify also copies five changed values into O1894_1 rows keyed by the row's Guid.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using QuanoRen.DownModule.Dal;

namespace QuanoRen.DownModule.OleDb
{
    public class Special : OleDbBase, ISpecial, IDalBase
    {
        /// <summary>
        /// Maps a Guid in P1894_17_150 to its P1894_17_151 int. A null ExecuteScalar result,
        /// meaning no matching row, is returned as 0.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_17_150", MapType("P1894_17_150")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1894_17_151") + " FROM " + MapTable("O1894_17") + " WHERE " + MapColumn("P1894_17_150") + "=?";
            object value = Command.ExecuteScalar();
            if (value == null) return 0;
            return (int)value;
        }

        /// <summary>
        /// Maps an int id back to its Guid, giving Guid.Empty when no row matches. Modify calls it
        /// before it resets the parameters, because this method clears them too.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_17_151", MapType("P1894_17_151")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_17_150") + " FROM " + MapTable("O1894_17") + " WHERE " + MapColumn("P1894_17_151") + "=?";
            object value = Command.ExecuteScalar();
            if (value == null) return Guid.Empty;
            return (Guid)value;
        }

        /// <summary>
        /// Returns one row as a dictionary, or null. A string id is tried against P1894_17_156
        /// first. On a miss, a Guid-shaped string is parsed and matched against P1894_17_150, and
        /// an all-digit string is matched against P1894_17_151. Any other string returns null. A
        /// Guid id goes straight to P1894_17_150, and any other non-string id goes to P1894_17_151.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder query = new StringBuilder("SELECT TOP 1");
            query.Append(" " + MapColumn("P1894_17_150"));
            query.Append("," + MapColumn("P1894_17_151"));
            query.Append("," + MapColumn("P1894_17_152", Lang));
            query.Append("," + MapColumn("P1894_17_154"));
            query.Append("," + MapColumn("P1894_17_155"));
            query.Append("," + MapColumn("P1894_17_156"));
            query.Append("," + MapColumn("P1894_17_157"));
            query.Append("," + MapColumn("P1894_17_226"));
            // P1894_17_153 is selected after P1894_17_226 and before the Lang columns. The read
            // order below follows this exact sequence, not the numeric order of the names.
            query.Append("," + MapColumn("P1894_17_153"));
            query.Append("," + MapColumn("P1894_17_159", Lang));
            query.Append("," + MapColumn("P1894_17_160", Lang));
            query.Append("," + MapColumn("P1894_17_158"));
            query.Append("," + MapColumn("P1894_17_161"));
            query.Append("," + MapColumn("P1894_17_162"));
            query.Append("," + MapColumn("P1894_17_163"));
            query.Append(" FROM " + MapTable("O1894_17"));
            bool found = false;
            if (id is string)
            {
                Command.CommandText = query + " WHERE " + MapColumn("P1894_17_156") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_17_156", MapType("P1894_17_156")).Value = id;
                // When HasRows is true the reader is kept open so the Read after the if blocks can
                // take this row.
                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows)
                    found = true;
                else
                {
                    DataReader.Close();
                    // Hex digits grouped 8-4-4-4-12, each hyphen optional, wrapped in optional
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
                    query.Append(" WHERE " + MapColumn("P1894_17_150") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_17_150", MapType("P1894_17_150")).Value = id;
                }
                else
                {
                    query.Append(" WHERE " + MapColumn("P1894_17_151") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_17_151", MapType("P1894_17_151")).Value = id;
                }
                Command.CommandText = query.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Every path that reaches this line has seen HasRows true, and the query is TOP 1, so
            // one Read is enough.
            DataReader.Read();
            int i = 0;
            item["P1894_17_150"] = DataReader[i++];
            item["P1894_17_151"] = DataReader[i++];
            item["P1894_17_152"] = DataReader[i++];
            item["P1894_17_154"] = DataReader[i++];
            item["P1894_17_155"] = DataReader[i++];
            // A null in P1894_17_156 falls back to the int id at index 1. The i++ after the
            // expression keeps the following columns aligned.
            item["P1894_17_156"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
            item["P1894_17_157"] = DataReader[i++];
            item["P1894_17_226"] = DataReader[i++];
            item["P1894_17_153"] = DataReader[i++];
            item["P1894_17_159"] = DataReader[i++];
            item["P1894_17_160"] = DataReader[i++];
            item["P1894_17_158"] = DataReader[i++];
            item["P1894_17_161"] = DataReader[i++];
            item["P1894_17_162"] = DataReader[i++];
            item["P1894_17_163"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts a row after adding P1894_17_164 as "|" + Lang + "|", so the row appears in List
        /// for the current Lang. This mutates the caller's dictionary, and Dictionary.Add throws if
        /// P1894_17_164 is already there.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1894_17_164", "|" + Lang + "|");
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1894_17") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Has three steps. First it updates O1894_1 rows whose P1894_1_181 equals this row's Guid
        /// with any of the keys P1894_17_152+Lang and P1894_17_154 to P1894_17_157 found in
        /// changes. Then it reads the row's Lang list. Last it writes changes to the O1894_17 row.
        /// With none of those five keys present, the O1894_1 update is skipped.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // the downloads hold a copy of the name and page settings
            Guid guid = GetGuidFromInnerID(id);
            Command.Parameters.Clear();
            string set = null;
            // The Lang-specific name arrives under its logical key with Lang appended, and is
            // written to the Lang variant of P1894_1_182.
            if (changes.ContainsKey("P1894_17_152" + Lang))
            {
                Command.Parameters.Add("@P1894_1_45", MapType("P1894_1_182")).Value = changes["P1894_17_152" + Lang];
                set = MapColumn("P1894_1_182", Lang) + "=?";
            }
            if (changes.ContainsKey("P1894_17_154"))
            {
                Command.Parameters.Add("@P1894_1_183", MapType("P1894_1_183")).Value = changes["P1894_17_154"];
                // A comma is added only after an earlier assignment, so set reads "x=?,y=?" with
                // no stray leading comma.
                if (set != null) set += ",";
                set += MapColumn("P1894_1_183") + "=?";
            }
            if (changes.ContainsKey("P1894_17_155"))
            {
                Command.Parameters.Add("@P1894_1_184", MapType("P1894_1_184")).Value = changes["P1894_17_155"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_184") + "=?";
            }
            if (changes.ContainsKey("P1894_17_156"))
            {
                Command.Parameters.Add("@P1894_1_185", MapType("P1894_1_185")).Value = changes["P1894_17_156"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_185") + "=?";
            }
            if (changes.ContainsKey("P1894_17_157"))
            {
                Command.Parameters.Add("@P1894_1_186", MapType("P1894_1_186")).Value = changes["P1894_17_157"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_186") + "=?";
            }
            if (set != null)
            {
                // The Guid is added after the SET values because it binds to the final "?" in the
                // WHERE clause.
                Command.Parameters.Add("@P1894_1_23", MapType("P1894_1_181")).Value = guid;
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + set + " WHERE " + MapColumn("P1894_1_181") + "=?";
                Command.ExecuteNonQuery();
            }

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_17_151", MapType("P1894_17_151")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_17_164") + " FROM " + MapTable("O1894_17") + " WHERE " + MapColumn("P1894_17_151") + "=?";
            // When the current Lang is absent it is appended to the stored list, e.g. "|en|" with
            // Lang "fr" becomes "|en|fr|". The new key is added to the caller's changes, which
            // throws if the key is already present.
            string langs = Convert.ToString(Command.ExecuteScalar());
            if (!langs.Contains("|" + Lang + "|")) changes.Add("P1894_17_164", langs + Lang + "|");
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1894_17") + " SET ");
            Command.Parameters.Clear();
            // The id parameter is added after PrepareParameters so that it matches the trailing
            // WHERE placeholder.
            PrepareParameters(sb, changes);
            Command.Parameters.Add("@P1894_17_151", MapType("P1894_17_151")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1894_17_151") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the O1894_17 row whose P1894_17_151 equals id.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1894_17") + " WHERE " + MapColumn("P1894_17_151") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_17_151", MapType("P1894_17_151")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Lists rows whose P1894_17_164 holds the current Lang, paged and sorted, into a DataTable
        /// whose column types come from MapCSType. Sort defaults to P1894_17_151 descending. A
        /// pageSize of -1 skips both TOP and the paging checks, so all matching rows come back.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable items = new DataTable();
            items.Columns.Add("P1894_17_150", MapCSType("P1894_17_150"));
            items.Columns.Add("P1894_17_151", MapCSType("P1894_17_151"));
            items.Columns.Add("P1894_17_152", MapCSType("P1894_17_152"));
            items.Columns.Add("P1894_17_154", MapCSType("P1894_17_154"));
            items.Columns.Add("P1894_17_155", MapCSType("P1894_17_155"));
            items.Columns.Add("P1894_17_156", MapCSType("P1894_17_156"));
            items.Columns.Add("P1894_17_157", MapCSType("P1894_17_157"));
            items.Columns.Add("P1894_17_226", MapCSType("P1894_17_226"));
            items.Columns.Add("P1894_17_153", MapCSType("P1894_17_153"));
            items.Columns.Add("P1894_17_159", MapCSType("P1894_17_159"));
            items.Columns.Add("P1894_17_160", MapCSType("P1894_17_160"));
            items.Columns.Add("P1894_17_158", MapCSType("P1894_17_158"));
            items.Columns.Add("P1894_17_161", MapCSType("P1894_17_161"));
            items.Columns.Add("P1894_17_162", MapCSType("P1894_17_162"));
            items.Columns.Add("P1894_17_163", MapCSType("P1894_17_163"));
            Command.Parameters.Clear();
            StringBuilder cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The bars on both sides make the LIKE match one whole list entry: Lang "en"
                // matches "|fr|en|" but not "|eng|".
                cnd.Append(" WHERE P1894_17_164 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd, "");
            }
            else
                cnd.Append(" WHERE " + MapColumn("P1894_17_164") + " LIKE '%|" + Lang + "|%'");
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1894_17_151") + " DESC";

            StringBuilder query = new StringBuilder("SELECT");
            // TOP limits the fetch to the end of the requested page. For example, page 2 with
            // pageSize 25 fetches 50 rows, and the loop skips the first 25 and keeps the rest.
            if (page > 0 && pageSize > 0)
                query.Append(" TOP " + page * pageSize);
            query.Append(" " + MapColumn("P1894_17_150"));
            query.Append("," + MapColumn("P1894_17_151"));
            query.Append("," + MapColumn("P1894_17_152", Lang));
            query.Append("," + MapColumn("P1894_17_154"));
            query.Append("," + MapColumn("P1894_17_155"));
            query.Append("," + MapColumn("P1894_17_156"));
            query.Append("," + MapColumn("P1894_17_157"));
            query.Append("," + MapColumn("P1894_17_226"));
            query.Append("," + MapColumn("P1894_17_153"));
            query.Append("," + MapColumn("P1894_17_159", Lang));
            query.Append("," + MapColumn("P1894_17_160", Lang));
            query.Append("," + MapColumn("P1894_17_158"));
            query.Append("," + MapColumn("P1894_17_161"));
            query.Append("," + MapColumn("P1894_17_162"));
            query.Append("," + MapColumn("P1894_17_163"));
            query.Append(" FROM " + MapTable("O1894_17"));
            query.Append(cnd + sort);
            Command.CommandText = query.ToString();

            int listIndex = 0;
            int readCount = 0;
            int offset = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // Rows before offset, (page-1)*pageSize, are read and discarded. Reading stops
                // once pageSize rows are kept.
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
                row["P1894_17_150"] = DataReader[i++];
                row["P1894_17_151"] = DataReader[i++];
                row["P1894_17_152"] = DataReader[i++];
                row["P1894_17_154"] = DataReader[i++];
                row["P1894_17_155"] = DataReader[i++];
                row["P1894_17_156"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
                row["P1894_17_157"] = DataReader[i++];
                row["P1894_17_226"] = DataReader[i++];
                row["P1894_17_153"] = DataReader[i++];
                row["P1894_17_159"] = DataReader[i++];
                row["P1894_17_160"] = DataReader[i++];
                row["P1894_17_158"] = DataReader[i++];
                row["P1894_17_161"] = DataReader[i++];
                row["P1894_17_162"] = DataReader[i++];
                row["P1894_17_163"] = DataReader[i++];
                items.Rows.Add(row);
                readCount++;
            }
            DataReader.Close();
            return items;
        }

        /// <summary>
        /// Builds the same Lang filter and condition clause as List, so the count matches the rows
        /// List pages over.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                cnd.Append(" WHERE P1894_17_164 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd, "");
            }
            else
                cnd.Append(" WHERE " + MapColumn("P1894_17_164") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_17") + cnd;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Forwards the explicit IDalBase property to the inherited CheckRight.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
