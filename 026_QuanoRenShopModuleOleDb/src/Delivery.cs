/*
 * Provides OleDb data access for two tables: the one mapped from O1896_14 through Delivery, and
 * the one mapped from O1896_34 through the nested Detail class. Each offers lookup between a Guid
 * key and an integer inner ID, single-record reads, inserts, updates, deletes, paged listing and
 * counting. Every method builds SQL text from logical names passed through MapTable and MapColumn,
 * binds values with positional ? parameters on the shared Command, and reads results through the
 * shared DataReader, so calls on one instance must not overlap. A pipe-delimited language column
 * on each table records which Lang values a row belongs to: Add seeds it, Modify appends to it,
 * and List and GetRecordCount filter by it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using QuanoRen.ShopModule.Dal;
using QuanoRen;
namespace QuanoRen.ShopModule.OleDb
{
    /// <summary>
    /// Delivery rows are keyed two ways: column P1896_14_263 holds a Guid and P1896_14_264 an
    /// integer inner ID. Get and List also join the O1896_13 table, so two of its columns travel
    /// with each row.
    /// </summary>
    public class Delivery : OleDbBase, IDelivery, IDalBase
    {
        /// <summary>
        /// Returns the inner ID of the row whose Guid matches, or 0 when ExecuteScalar finds no
        /// row.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Parameters are cleared first because Command is shared across methods and OleDb
            // binds ? placeholders by position, so leftover parameters would shift the values.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_14_263", MapType("P1896_14_263")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1896_14_264") + " FROM " + MapTable("O1896_14") + " WHERE " + MapColumn("P1896_14_263") + "=?";
            object id = Command.ExecuteScalar();
            if (id == null) return 0;
            return (int)id;
        }
        /// <summary>
        /// Reverse of GetInnerIDFromGuid; yields Guid.Empty when no row has the given inner ID.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_14_264", MapType("P1896_14_264")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_14_263") + " FROM " + MapTable("O1896_14") + " WHERE " + MapColumn("P1896_14_264") + "=?";
            object guid = Command.ExecuteScalar();
            if (guid == null) return Guid.Empty;
            return (Guid)guid;
        }
        /// <summary>
        /// Reads one row by either key: a Guid argument filters on P1896_14_263, and any other
        /// value filters on P1896_14_264. Returns null when no row matches, otherwise a dictionary
        /// keyed by logical column name.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The select list order must match the read order below, since values are taken by
            // position; P1896_14_266 comes before P1896_14_265, and P1896_14_283 sits between 275
            // and 276, in both lists.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" d." + MapColumn("P1896_14_263"));
            sb.Append(",d." + MapColumn("P1896_14_264"));
            sb.Append(",d." + MapColumn("P1896_14_266"));
            sb.Append(",d." + MapColumn("P1896_14_265"));
            sb.Append(",d." + MapColumn("P1896_14_267"));
            sb.Append(",d." + MapColumn("P1896_14_268"));
            sb.Append(",d." + MapColumn("P1896_14_269"));
            sb.Append(",d." + MapColumn("P1896_14_270"));
            sb.Append(",d." + MapColumn("P1896_14_271"));
            sb.Append(",d." + MapColumn("P1896_14_272"));
            sb.Append(",d." + MapColumn("P1896_14_273"));
            sb.Append(",d." + MapColumn("P1896_14_274"));
            sb.Append(",d." + MapColumn("P1896_14_275"));
            sb.Append(",d." + MapColumn("P1896_14_283"));
            sb.Append(",d." + MapColumn("P1896_14_276"));
            sb.Append(",d." + MapColumn("P1896_14_277"));
            sb.Append(",d." + MapColumn("P1896_14_278"));
            sb.Append(",d." + MapColumn("P1896_14_279"));
            sb.Append(",d." + MapColumn("P1896_14_280"));
            sb.Append(",d." + MapColumn("P1896_14_281"));
            sb.Append(",d." + MapColumn("P1896_14_282"));
            sb.Append(",o." + MapColumn("P1896_13_157"));
            sb.Append(",o." + MapColumn("P1896_13_158"));
            // Because of the inner join, a row whose P1896_14_265 has no matching P1896_13_155 in
            // O1896_13 is not returned, and Get yields null for it.
            sb.Append(" FROM " + MapTable("O1896_14") + " AS d INNER JOIN " + MapTable("O1896_13") + " AS o ON o." + MapColumn("P1896_13_155") + "=d." + MapColumn("P1896_14_265"));
            if (id is System.Guid)
            {
                sb.Append(" WHERE d." + MapColumn("P1896_14_263") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_14_263", MapType("P1896_14_263")).Value = id;
            }
            else
            {
                sb.Append(" WHERE d." + MapColumn("P1896_14_264") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_14_264", MapType("P1896_14_264")).Value = id;
            }
            Command.CommandText = sb.ToString();
            DataReader = Command.ExecuteReader();
            // HasRows is checked before Read so that the empty case closes the reader and returns
            // null instead of reading from an empty result.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int j = 0;
            dic["P1896_14_263"] = DataReader[j++];
            dic["P1896_14_264"] = DataReader[j++];
            dic["P1896_14_266"] = DataReader[j++];
            dic["P1896_14_265"] = DataReader[j++];
            dic["P1896_14_267"] = DataReader[j++];
            dic["P1896_14_268"] = DataReader[j++];
            dic["P1896_14_269"] = DataReader[j++];
            dic["P1896_14_270"] = DataReader[j++];
            dic["P1896_14_271"] = DataReader[j++];
            dic["P1896_14_272"] = DataReader[j++];
            dic["P1896_14_273"] = DataReader[j++];
            dic["P1896_14_274"] = DataReader[j++];
            dic["P1896_14_275"] = DataReader[j++];
            dic["P1896_14_283"] = DataReader[j++];
            dic["P1896_14_276"] = DataReader[j++];
            dic["P1896_14_277"] = DataReader[j++];
            dic["P1896_14_278"] = DataReader[j++];
            dic["P1896_14_279"] = DataReader[j++];
            dic["P1896_14_280"] = DataReader[j++];
            dic["P1896_14_281"] = DataReader[j++];
            dic["P1896_14_282"] = DataReader[j++];
            // The two joined O1896_13 columns are stored under keys P1896_14_285 and P1896_14_286,
            // the same names List uses for its last two DataTable columns.
            dic["P1896_14_285"] = DataReader[j++];
            dic["P1896_14_286"] = DataReader[j++];
            // Both exit paths close the shared DataReader before returning.
            DataReader.Close();
            return dic;
        }
        /// <summary>
        /// Inserts one row from the caller's dictionary after adding the language marker for the
        /// current Lang; for example, Lang "en" stores "|en|". Because Dictionary.Add is used, an
        /// item that already contains P1896_14_284 raises ArgumentException. The caller's
        /// dictionary keeps the added key afterwards.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1896_14_284", "|" + Lang + "|");
            StringBuilder q = new StringBuilder();
            StringBuilder v = new StringBuilder();
            // PrepareParameters builds the column list into q and the value list into v from the
            // entries of item; the INSERT text is then assembled from both.
            PrepareParameters(q, v, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1896_14") + "(" + q + ") VALUES(" + v + ")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Updates the row with the given inner ID in two round trips: it first reads the current
        /// language list, then runs the UPDATE.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_14_264", MapType("P1896_14_264")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_14_284") + " FROM " + MapTable("O1896_14") + " WHERE " + MapColumn("P1896_14_264") + "=?";
            // Convert.ToString turns a missing row or a null column into an empty string, so
            // Contains below never sees null.
            string langs = Convert.ToString(Command.ExecuteScalar());
            // If the current Lang is not yet listed, it is appended: a stored "|de|" with Lang
            // "en" becomes "|de|en|". Because Dictionary.Add is used, a changes dictionary that
            // already holds P1896_14_284 throws here.
            if (!langs.Contains("|" + Lang + "|"))
                changes.Add("P1896_14_284", langs + Lang + "|");
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1896_14") + " SET ");
            // Cleared again so that the lookup's id parameter does not stay ahead of the SET
            // values.
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // The id parameter is added after PrepareParameters because its ? comes last, in the
            // WHERE clause, and OleDb matches parameters by position.
            Command.Parameters.Add("@P1896_14_264", MapType("P1896_14_264")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1896_14_264") + "=?";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Removes the row with the given inner ID; setting the text before the parameters is
        /// harmless because nothing runs until ExecuteNonQuery.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1896_14") + " WHERE " + MapColumn("P1896_14_264") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_14_264", MapType("P1896_14_264")).Value = id;
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns one page of rows as a DataTable whose columns take their .NET types from
        /// MapCSType. page is 1-based: the query asks for TOP page*pageSize rows, and the loop
        /// skips the first (page-1)*pageSize while reading. A pageSize of -1 turns paging off and
        /// returns every matching row.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable table = new DataTable();
            table.Columns.Add("P1896_14_263", MapCSType("P1896_14_263"));
            table.Columns.Add("P1896_14_264", MapCSType("P1896_14_264"));
            table.Columns.Add("P1896_14_266", MapCSType("P1896_14_266"));
            table.Columns.Add("P1896_14_265", MapCSType("P1896_14_265"));
            table.Columns.Add("P1896_14_267", MapCSType("P1896_14_267"));
            table.Columns.Add("P1896_14_268", MapCSType("P1896_14_268"));
            table.Columns.Add("P1896_14_269", MapCSType("P1896_14_269"));
            table.Columns.Add("P1896_14_270", MapCSType("P1896_14_270"));
            table.Columns.Add("P1896_14_271", MapCSType("P1896_14_271"));
            table.Columns.Add("P1896_14_272", MapCSType("P1896_14_272"));
            table.Columns.Add("P1896_14_273", MapCSType("P1896_14_273"));
            table.Columns.Add("P1896_14_274", MapCSType("P1896_14_274"));
            table.Columns.Add("P1896_14_275", MapCSType("P1896_14_275"));
            table.Columns.Add("P1896_14_283", MapCSType("P1896_14_283"));
            table.Columns.Add("P1896_14_276", MapCSType("P1896_14_276"));
            table.Columns.Add("P1896_14_277", MapCSType("P1896_14_277"));
            table.Columns.Add("P1896_14_278", MapCSType("P1896_14_278"));
            table.Columns.Add("P1896_14_279", MapCSType("P1896_14_279"));
            table.Columns.Add("P1896_14_280", MapCSType("P1896_14_280"));
            table.Columns.Add("P1896_14_281", MapCSType("P1896_14_281"));
            table.Columns.Add("P1896_14_282", MapCSType("P1896_14_282"));
            table.Columns.Add("P1896_14_285", MapCSType("P1896_14_285"));
            table.Columns.Add("P1896_14_286", MapCSType("P1896_14_286"));

            Command.Parameters.Clear();
            // The join text is kept separate so it can be placed between the FROM table and the
            // WHERE clause built below.
            string j = " INNER JOIN " + MapTable("O1896_13") + " AS o ON o." + MapColumn("P1896_13_155") + "=d." + MapColumn("P1896_14_265");
            StringBuilder cond = new StringBuilder();
            // Every listing is restricted to rows whose language column contains the current Lang
            // between pipes. A caller condition is ANDed inside parentheses, and the whole clause
            // is passed to ParseCondition with alias d.
            if (!string.IsNullOrEmpty(condition))
            {
                cond.Append(" WHERE P1896_14_284 LIKE '%|" + Lang + "|%' AND ");
                cond.Append("(" + condition + ")");
                ParseCondition(cond, "d");
            }
            else
                cond.Append(" WHERE d." + MapColumn("P1896_14_284") + " LIKE '%|" + Lang + "|%'");
            // Without a caller sort, rows come in descending order of inner ID.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "d");
            else
                sort = " ORDER BY d." + MapColumn("P1896_14_264") + " DESC";

            StringBuilder sb = new StringBuilder("SELECT");
            // TOP is added only when both page and pageSize are positive; with page 3 and pageSize
            // 10 the query asks for 30 rows.
            if (page > 0 && pageSize > 0) sb.Append(" TOP " + (page * pageSize));
            sb.Append(" d." + MapColumn("P1896_14_263"));
            sb.Append(",d." + MapColumn("P1896_14_264"));
            sb.Append(",d." + MapColumn("P1896_14_266"));
            sb.Append(",d." + MapColumn("P1896_14_265"));
            sb.Append(",d." + MapColumn("P1896_14_267"));
            sb.Append(",d." + MapColumn("P1896_14_268"));
            sb.Append(",d." + MapColumn("P1896_14_269"));
            sb.Append(",d." + MapColumn("P1896_14_270"));
            sb.Append(",d." + MapColumn("P1896_14_271"));
            sb.Append(",d." + MapColumn("P1896_14_272"));
            sb.Append(",d." + MapColumn("P1896_14_273"));
            sb.Append(",d." + MapColumn("P1896_14_274"));
            sb.Append(",d." + MapColumn("P1896_14_275"));
            sb.Append(",d." + MapColumn("P1896_14_283"));
            sb.Append(",d." + MapColumn("P1896_14_276"));
            sb.Append(",d." + MapColumn("P1896_14_277"));
            sb.Append(",d." + MapColumn("P1896_14_278"));
            sb.Append(",d." + MapColumn("P1896_14_279"));
            sb.Append(",d." + MapColumn("P1896_14_280"));
            sb.Append(",d." + MapColumn("P1896_14_281"));
            sb.Append(",d." + MapColumn("P1896_14_282"));
            sb.Append(",o." + MapColumn("P1896_13_157"));
            sb.Append(",o." + MapColumn("P1896_13_158"));
            sb.Append(" FROM " + MapTable("O1896_14") + " AS d" + j + cond + sort);

            Command.CommandText = sb.ToString();
            // m is the number of rows to skip. With page 3 and pageSize 10, m is 20, so rows 1-20
            // are counted and skipped and rows 21-30 fill the table, with i ending the loop at
            // pageSize.
            int c = 0, i = 0, m = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // With pageSize -1, neither the skip nor the stop applies, so every row from the
                // reader is added. With page 0 and pageSize 10, no TOP is sent and m is -10, so
                // nothing is skipped and the loop stops after the first 10 rows.
                if (pageSize != -1)
                {
                    if (c < m)
                    {
                        c++;
                        continue;
                    }
                    else if (i == pageSize) break;
                }
                DataRow row = table.NewRow();
                int k = 0;
                // Reader values are copied by position, so this order must stay in step with the
                // select list above.
                row["P1896_14_263"] = DataReader[k++];
                row["P1896_14_264"] = DataReader[k++];
                row["P1896_14_266"] = DataReader[k++];
                row["P1896_14_265"] = DataReader[k++];
                row["P1896_14_267"] = DataReader[k++];
                row["P1896_14_268"] = DataReader[k++];
                row["P1896_14_269"] = DataReader[k++];
                row["P1896_14_270"] = DataReader[k++];
                row["P1896_14_271"] = DataReader[k++];
                row["P1896_14_272"] = DataReader[k++];
                row["P1896_14_273"] = DataReader[k++];
                row["P1896_14_274"] = DataReader[k++];
                row["P1896_14_275"] = DataReader[k++];
                row["P1896_14_283"] = DataReader[k++];
                row["P1896_14_276"] = DataReader[k++];
                row["P1896_14_277"] = DataReader[k++];
                row["P1896_14_278"] = DataReader[k++];
                row["P1896_14_279"] = DataReader[k++];
                row["P1896_14_280"] = DataReader[k++];
                row["P1896_14_281"] = DataReader[k++];
                row["P1896_14_282"] = DataReader[k++];
                row["P1896_14_285"] = DataReader[k++];
                row["P1896_14_286"] = DataReader[k++];
                table.Rows.Add(row);
                i++;
            }
            DataReader.Close();
            return table;
        }
        /// <summary>
        /// Counts rows listed for the current Lang, using the same language filter and optional
        /// caller condition as List. Here there is no join and no alias, so ParseCondition receives
        /// an empty alias.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sb.Append(" WHERE P1896_14_284 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else
                sb.Append(" WHERE " + MapColumn("P1896_14_284") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_14") + sb;
            // Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        /// <summary>
        /// Explicit IDalBase implementation that forwards reads and writes to CheckRight, so
        /// callers holding the interface see the same flag.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return CheckRight; }
            set { CheckRight = value; }
        }
        /// <summary>
        /// Follows the same pattern as Delivery for table O1896_34, keyed by the Guid column
        /// P1896_34_287 and the integer column P1896_34_288, with P1896_34_293 as its language
        /// list. It reads a single table with no join.
        /// </summary>
        public class Detail : OleDbBase, QuanoRen.ShopModule.Dal.Delivery.IDetail, IDalBase
        {
            /// <summary>
            /// Returns 0 when no row has the given Guid.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_34_287", MapType("P1896_34_287")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1896_34_288") + " FROM " + MapTable("O1896_34") + " WHERE " + MapColumn("P1896_34_287") + "=?";
                object id = Command.ExecuteScalar();
                if (id == null) return 0;
                return (int)id;
            }
            /// <summary>
            /// Returns Guid.Empty when no row has the given inner ID.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_34_288", MapType("P1896_34_288")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1896_34_287") + " FROM " + MapTable("O1896_34") + " WHERE " + MapColumn("P1896_34_288") + "=?";
                object guid = Command.ExecuteScalar();
                if (guid == null) return Guid.Empty;
                return (Guid)guid;
            }
            /// <summary>
            /// A Guid argument selects by P1896_34_287, and any other value selects by
            /// P1896_34_288; null comes back when nothing matches.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                StringBuilder sb = new StringBuilder("SELECT TOP 1");
                sb.Append(" " + MapColumn("P1896_34_287"));
                sb.Append("," + MapColumn("P1896_34_288"));
                sb.Append("," + MapColumn("P1896_34_289"));
                sb.Append("," + MapColumn("P1896_34_290"));
                sb.Append("," + MapColumn("P1896_34_291"));
                sb.Append("," + MapColumn("P1896_34_292"));
                sb.Append(" FROM " + MapTable("O1896_34"));
                if (id is System.Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P1896_34_287") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_34_287", MapType("P1896_34_287")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P1896_34_288") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_34_288", MapType("P1896_34_288")).Value = id;
                }
                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();
                // The empty result closes the reader and returns null before any Read.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                int j = 0;
                // Values are read by position in the same order as the select list above.
                dic["P1896_34_287"] = DataReader[j++];
                dic["P1896_34_288"] = DataReader[j++];
                dic["P1896_34_289"] = DataReader[j++];
                dic["P1896_34_290"] = DataReader[j++];
                dic["P1896_34_291"] = DataReader[j++];
                dic["P1896_34_292"] = DataReader[j++];
                DataReader.Close();
                return dic;
            }
            /// <summary>
            /// Unlike Delivery.Add, this method writes the language marker through the indexer, so
            /// an existing P1896_34_293 entry in item is overwritten instead of raising an
            /// exception.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                item["P1896_34_293"] = "|" + Lang + "|";
                StringBuilder q = new StringBuilder();
                StringBuilder v = new StringBuilder();
                PrepareParameters(q, v, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1896_34") + "(" + q + ") VALUES(" + v + ")";
                Command.ExecuteNonQuery();
            }
            public void Modify(int id, Dictionary<string, object> changes)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_34_288", MapType("P1896_34_288")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1896_34_293") + " FROM " + MapTable("O1896_34") + " WHERE " + MapColumn("P1896_34_288") + "=?";
                // Follows the same two-step flow as Delivery.Modify: a missing row or null column
                // gives an empty string, and a stored "|fr|" with Lang "en" becomes "|fr|en|".
                // changes.Add throws if the caller already supplied P1896_34_293.
                string langs = Convert.ToString(Command.ExecuteScalar());
                if (!langs.Contains("|" + Lang + "|"))
                    changes.Add("P1896_34_293", langs + Lang + "|");
                StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1896_34") + " SET ");
                Command.Parameters.Clear();
                PrepareParameters(sb, changes);
                // Added last to match the WHERE placeholder that follows the SET parameters.
                Command.Parameters.Add("@P1896_34_288", MapType("P1896_34_288")).Value = id;
                Command.CommandText = sb + " WHERE " + MapColumn("P1896_34_288") + "=?";
                Command.ExecuteNonQuery();
            }
            /// <summary>
            /// Removes the row with the given inner ID, bound positionally to the single ? in the
            /// WHERE clause.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1896_34") + " WHERE " + MapColumn("P1896_34_288") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_34_288", MapType("P1896_34_288")).Value = id;
                Command.ExecuteNonQuery();
            }
            /// <summary>
            /// Uses the same paging scheme as Delivery.List: TOP page*pageSize, a skip of
            /// (page-1)*pageSize while reading, and pageSize -1 for all rows.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable table = new DataTable();
                table.Columns.Add("P1896_34_287", MapCSType("P1896_34_287"));
                table.Columns.Add("P1896_34_288", MapCSType("P1896_34_288"));
                table.Columns.Add("P1896_34_289", MapCSType("P1896_34_289"));
                table.Columns.Add("P1896_34_290", MapCSType("P1896_34_290"));
                table.Columns.Add("P1896_34_291", MapCSType("P1896_34_291"));
                table.Columns.Add("P1896_34_292", MapCSType("P1896_34_292"));

                Command.Parameters.Clear();
                StringBuilder cond = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    // The language filter always applies; a caller condition is ANDed inside
                    // parentheses and handed to ParseCondition with an empty alias.
                    cond.Append(" WHERE P1896_34_293 LIKE '%|" + Lang + "|%' AND ");
                    cond.Append("(" + condition + ")");
                    ParseCondition(cond, "");
                }
                else
                    cond.Append(" WHERE " + MapColumn("P1896_34_293") + " LIKE '%|" + Lang + "|%'");
                // With no caller sort no ORDER BY is added, so the row order, and with it which
                // rows the skip count passes over, is left to the database.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "");
                else
                    sort = "";

                StringBuilder sb = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0) sb.Append(" TOP " + (page * pageSize));
                sb.Append(" " + MapColumn("P1896_34_287"));
                sb.Append("," + MapColumn("P1896_34_288"));
                sb.Append("," + MapColumn("P1896_34_289"));
                sb.Append("," + MapColumn("P1896_34_290"));
                sb.Append("," + MapColumn("P1896_34_291"));
                sb.Append("," + MapColumn("P1896_34_292"));
                sb.Append(" FROM " + MapTable("O1896_34"));
                sb.Append(cond + sort);

                Command.CommandText = sb.ToString();
                // For page 2 and pageSize 5, TOP is 10 and m is 5: rows 1-5 are skipped and rows
                // 6-10 are returned.
                int c = 0, i = 0, m = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (c < m)
                        {
                            c++;
                            continue;
                        }
                        else if (i == pageSize) break;
                    }
                    DataRow row = table.NewRow();
                    int k = 0;
                    // Reader values are copied by position, matching the select list order.
                    row["P1896_34_287"] = DataReader[k++];
                    row["P1896_34_288"] = DataReader[k++];
                    row["P1896_34_289"] = DataReader[k++];
                    row["P1896_34_290"] = DataReader[k++];
                    row["P1896_34_291"] = DataReader[k++];
                    row["P1896_34_292"] = DataReader[k++];
                    table.Rows.Add(row);
                    i++;
                }
                DataReader.Close();
                return table;
            }
            /// <summary>
            /// Counts O1896_34 rows listed for the current Lang, with the optional caller condition
            /// ANDed in as in List.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    sb.Append(" WHERE P1896_34_293 LIKE '%|" + Lang + "|%' AND ");
                    sb.Append("(" + condition + ")");
                    ParseCondition(sb, "");
                }
                else
                    sb.Append(" WHERE " + MapColumn("P1896_34_293") + " LIKE '%|" + Lang + "|%'");
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_34") + sb;
                return Convert.ToInt32(Command.ExecuteScalar());
            }
            /// <summary>
            /// Forwards to CheckRight, as in Delivery.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return CheckRight; }
                set { CheckRight = value; }
            }
        }
    }
}
