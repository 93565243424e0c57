/*
 * Data-access class for download languages in an OleDb store, sharing one Command and DataReader
 * across calls. Get accepts a Guid, an int, or a string, which it first tries against P1894_10_216
 * and then reads as a Guid or a digit string. In both Get and List an empty P1894_10_216 falls
 * back to the inner id. Modify first copies changed name and page values onto matching rows of
 * O1894_1, then updates the language row and its pipe-delimited language list in P1894_10_163,
 * which List and GetRecordCount filter on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using QuanoRen.DownModule.Dal;

namespace QuanoRen.DownModule.OleDb
{
    public class Language : OleDbBase, ILanguage, IDalBase
    {
        /// <summary>
        /// Returns 0 when no row matches, since ExecuteScalar gives null for an empty result.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_10_160", MapType("P1894_10_160")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1894_10_161") + " FROM " + MapTable("O1894_10") + " WHERE " + MapColumn("P1894_10_160") + "=?";
            object value = Command.ExecuteScalar();
            if (value == null) return 0;
            return (int)value;
        }

        /// <summary>
        /// Returns Guid.Empty when no row matches; it also resets the shared parameters, which is
        /// why Modify calls it before it builds its own.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_10_161", MapType("P1894_10_161")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_10_160") + " FROM " + MapTable("O1894_10") + " WHERE " + MapColumn("P1894_10_161") + "=?";
            object value = Command.ExecuteScalar();
            if (value == null) return Guid.Empty;
            return (Guid)value;
        }

        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder query = new StringBuilder("SELECT TOP 1");
            query.Append(" " + MapColumn("P1894_10_160"));
            query.Append("," + MapColumn("P1894_10_161"));
            // Only the name column goes through MapColumn with Lang; Modify looks for the matching
            // change under the column name with Lang appended.
            query.Append("," + MapColumn("P1894_10_162", Lang));
            query.Append("," + MapColumn("P1894_10_214"));
            query.Append("," + MapColumn("P1894_10_215"));
            query.Append("," + MapColumn("P1894_10_216"));
            query.Append("," + MapColumn("P1894_10_217"));
            query.Append(" FROM " + MapTable("O1894_10"));
            bool found = false;
            // A string id is first looked up as a P1894_10_216 value, so a matching text key wins
            // over reading the string as a Guid or a number.
            if (id is string)
            {
                Command.CommandText = query + " WHERE " + MapColumn("P1894_10_216") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_10_216", MapType("P1894_10_216")).Value = id;
                DataReader = Command.ExecuteReader();
                // On a hit the reader is left open and read after the if blocks, and the second
                // query is skipped.
                if (DataReader.HasRows)
                    found = true;
                else
                {
                    // The reader must be closed before the shared Command runs the fallback query.
                    DataReader.Close();
                    // Accepts 32 hex digits in the 8-4-4-4-12 layout, with optional hyphens and
                    // optional surrounding braces; such a string becomes a Guid, so the next
                    // lookup uses the Guid column.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id = new Guid(id.ToString());
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                        return null;
                }
            }
            // The string lookup built its text by concatenation and left query unchanged, so the
            // WHERE here is appended to the bare SELECT.
            if (!found)
            {
                if (id is Guid)
                {
                    query.Append(" WHERE " + MapColumn("P1894_10_160") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_10_160", MapType("P1894_10_160")).Value = id;
                }
                else
                {
                    query.Append(" WHERE " + MapColumn("P1894_10_161") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_10_161", MapType("P1894_10_161")).Value = id;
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
            item["P1894_10_160"] = DataReader[i++];
            item["P1894_10_161"] = DataReader[i++];
            item["P1894_10_162"] = DataReader[i++];
            item["P1894_10_214"] = DataReader[i++];
            item["P1894_10_215"] = DataReader[i++];
            // An empty P1894_10_216 is replaced by column 1, the inner id; e.g. a row with id 7
            // and no value yields 7, which Get also accepts back as the digit string "7".
            item["P1894_10_216"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
            item["P1894_10_217"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // Seeds the language list as |Lang|; Dictionary.Add throws if the caller already
            // supplied this key.
            item.Add("P1894_10_163", "|" + Lang + "|");
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1894_10") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            // the downloads hold a copy of the name and page settings
            Guid guid = GetGuidFromInnerID(id);
            // The GUID is fetched first because GetGuidFromInnerID uses the same Command; this
            // Clear removes its parameter before the copy update is built.
            Command.Parameters.Clear();
            string set = null;
            // Each changed key maps to one O1894_1 column (P1894_10_162 plus Lang to P1894_1_62
            // for Lang, 214 to 177, 215 to 178, 216 to 179, 217 to 180); SET fragments and
            // parameters are appended in the same order so the positional ? marks line up.
            if (changes.ContainsKey("P1894_10_162" + Lang))
            {
                Command.Parameters.Add("@P1894_1_62", MapType("P1894_1_62")).Value = changes["P1894_10_162" + Lang];
                set = MapColumn("P1894_1_62", Lang) + "=?";
            }
            if (changes.ContainsKey("P1894_10_214"))
            {
                Command.Parameters.Add("@P1894_1_177", MapType("P1894_1_177")).Value = changes["P1894_10_214"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_177") + "=?";
            }
            if (changes.ContainsKey("P1894_10_215"))
            {
                Command.Parameters.Add("@P1894_1_178", MapType("P1894_1_178")).Value = changes["P1894_10_215"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_178") + "=?";
            }
            if (changes.ContainsKey("P1894_10_216"))
            {
                Command.Parameters.Add("@P1894_1_179", MapType("P1894_1_179")).Value = changes["P1894_10_216"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_179") + "=?";
            }
            if (changes.ContainsKey("P1894_10_217"))
            {
                Command.Parameters.Add("@P1894_1_180", MapType("P1894_1_180")).Value = changes["P1894_10_217"];
                if (set != null) set += ",";
                set += MapColumn("P1894_1_180") + "=?";
            }
            // Runs only when at least one copied key changed; rows match where P1894_1_25 equals
            // this language's GUID, and that parameter is added last to match the final ?.
            if (set != null)
            {
                Command.Parameters.Add("@P1894_1_25", MapType("P1894_1_25")).Value = guid;
                Command.CommandText = "UPDATE " + MapTable("O1894_1") + " SET " + set + " WHERE " + MapColumn("P1894_1_25") + "=?";
                Command.ExecuteNonQuery();
            }

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_10_161", MapType("P1894_10_161")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_10_163") + " FROM " + MapTable("O1894_10") + " WHERE " + MapColumn("P1894_10_161") + "=?";
            string langs = Convert.ToString(Command.ExecuteScalar());
            // Example: a stored |en| edited with Lang fr becomes |en|fr|. This key is added after
            // the copy step, so it is never copied into O1894_1.
            if (!langs.Contains("|" + Lang + "|")) changes.Add("P1894_10_163", langs + Lang + "|");
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1894_10") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // The id parameter follows the SET parameters because its ? comes last in the text.
            Command.Parameters.Add("@P1894_10_161", MapType("P1894_10_161")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1894_10_161") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes only the language row; the values Modify copied into O1894_1 are not touched
        /// here.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1894_10") + " WHERE " + MapColumn("P1894_10_161") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_10_161", MapType("P1894_10_161")).Value = id;
            Command.ExecuteNonQuery();
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable items = new DataTable();
            items.Columns.Add("P1894_10_160", MapCSType("P1894_10_160"));
            items.Columns.Add("P1894_10_161", MapCSType("P1894_10_161"));
            items.Columns.Add("P1894_10_162", MapCSType("P1894_10_162"));
            items.Columns.Add("P1894_10_214", MapCSType("P1894_10_214"));
            items.Columns.Add("P1894_10_215", MapCSType("P1894_10_215"));
            items.Columns.Add("P1894_10_216", MapCSType("P1894_10_216"));
            items.Columns.Add("P1894_10_217", MapCSType("P1894_10_217"));
            Command.Parameters.Clear();
            StringBuilder cnd = new StringBuilder();
            // The language filter always applies; a caller's condition is ANDed with it inside
            // parentheses.
            if (!string.IsNullOrEmpty(condition))
            {
                cnd.Append(" WHERE P1894_10_163 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd, "");
            }
            else
                cnd.Append(" WHERE " + MapColumn("P1894_10_163") + " LIKE '%|" + Lang + "|%'");
            // With no sort given, rows come in descending inner id order.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1894_10_161") + " DESC";

            StringBuilder query = new StringBuilder("SELECT");
            // Fetches TOP page*pageSize rows and the loop skips (page-1)*pageSize of them; e.g.
            // page 2 and pageSize 25 fetch 50 rows and keep rows 26 to 50, while pageSize -1 reads
            // every row.
            if (page > 0 && pageSize > 0)
                query.Append(" TOP " + page * pageSize);
            query.Append(" " + MapColumn("P1894_10_160"));
            query.Append("," + MapColumn("P1894_10_161"));
            // Selects the Lang-specific name column as Get does, while the DataTable column keeps
            // the plain key P1894_10_162.
            query.Append("," + MapColumn("P1894_10_162", Lang));
            query.Append("," + MapColumn("P1894_10_214"));
            query.Append("," + MapColumn("P1894_10_215"));
            query.Append("," + MapColumn("P1894_10_216"));
            query.Append("," + MapColumn("P1894_10_217"));
            query.Append(" FROM " + MapTable("O1894_10"));
            query.Append(cnd + sort);
            Command.CommandText = query.ToString();

            int listIndex = 0;
            int readCount = 0;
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
                row["P1894_10_160"] = DataReader[i++];
                row["P1894_10_161"] = DataReader[i++];
                row["P1894_10_162"] = DataReader[i++];
                row["P1894_10_214"] = DataReader[i++];
                row["P1894_10_215"] = DataReader[i++];
                // Same fallback as in Get: an empty P1894_10_216 takes the inner id from column 1.
                row["P1894_10_216"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
                row["P1894_10_217"] = DataReader[i++];
                items.Rows.Add(row);
                readCount++;
            }
            DataReader.Close();
            return items;
        }

        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder cnd = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                cnd.Append(" WHERE P1894_10_163 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd, "");
            }
            else
                cnd.Append(" WHERE " + MapColumn("P1894_10_163") + " LIKE '%|" + Lang + "|%'");
            // Counts with the same filter as List, so it matches the total that List pages
            // through.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_10") + cnd;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit IDalBase implementation that forwards to the inherited CheckRight.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
