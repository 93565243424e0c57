/*
 * Stores, reads, lists and counts brand records through OLE DB, using the Command and DataReader
 * inherited from OleDbBase. Each method clears the shared Command's parameters before adding its
 * own, because the "?" placeholders are positional and must bind in the order the parameters are
 * added. Logical names such as P1896_11_249 are turned into real table and column names by
 * MapTable and MapColumn; passing Lang picks a language-specific column. Add and Modify record the
 * languages a brand has in a pipe-delimited string, and List and GetRecordCount filter on that
 * string so only brands with data for Lang come back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.OleDb
{
    /// <summary>
    /// Provides database access to store and retrieve shop brands from MS Access database
    /// </summary>
    public class Brand : OleDbBase, QuanoRen.ShopModule.Dal.IBrand, IDalBase
    {
        #region IBrand Members

        /// <summary>
        /// Returns integer id for a brand by its guid in the database
        /// </summary>
        /// <param name="guid"></param>
        /// <returns>integer id of the brand</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Leftover parameters from an earlier call on the shared Command would bind to this
            // query's single "?" in the wrong position, so they are cleared first.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_11_248", MapType("P1896_11_248")).Value = guid;
            //P1896_11_249 -> Brand ID
            //P1896_11_248 -> Brand GUID
            Command.CommandText = "SELECT " + MapColumn("P1896_11_249") + " FROM " + MapTable("O1896_11") + " WHERE " +
                                   MapColumn("P1896_11_248") + "=?";

            // If no row matches, ExecuteScalar returns null, so an unknown guid gives 0; otherwise
            // the first column of the first row is unboxed as int.
            object result = Command.ExecuteScalar();
            if (result == null) return 0;

            return (int) result;
        }

        /// <summary>
        /// Returns the brand guid by the id provided
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_11_249", MapType("P1896_11_249")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_11_248") + " FROM " + MapTable("O1896_11") +
                                   " WHERE " + MapColumn("P1896_11_249") + "=?";

            object result = Command.ExecuteScalar();
            // A missing row yields Guid.Empty rather than an exception.
            if (result == null) return Guid.Empty;

            return (Guid) result;
        }

        /// <summary>
        /// Returns brand
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            // TOP 1 keeps the result to at most one row, which is all the reader below consumes.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1896_11_248"));
            sb.Append("," + MapColumn("P1896_11_249"));
            // Passing Lang makes MapColumn return the column for the current language; the columns
            // read at 250 and 253 vary by language, the others do not.
            sb.Append("," + MapColumn("P1896_11_250", Lang));
            sb.Append("," + MapColumn("P1896_11_251"));
            sb.Append("," + MapColumn("P1896_11_252"));
            sb.Append("," + MapColumn("P1896_11_253", Lang));
            sb.Append("," + MapColumn("P1896_11_431"));
            sb.Append("," + MapColumn("P1896_11_432"));
            sb.Append("," + MapColumn("P1896_11_433"));
            sb.Append("," + MapColumn("P1896_11_434"));
            sb.Append(" FROM " + MapTable("O1896_11"));
            //P1896_11_249 -> Brand ID
            //P1896_11_248 -> Brand GUID
            if ((id is Guid))
            {
                // The runtime type of id picks the key: a Guid is matched against the guid column,
                // and any other value against the integer id column.
                sb.Append(" WHERE " + MapColumn("P1896_11_248") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_11_248", MapType("P1896_11_248")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1896_11_249") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_11_249", MapType("P1896_11_249")).Value = id;
            }
            Command.CommandText = sb.ToString();
            DataReader = Command.ExecuteReader();

            // When no row matches, the reader is closed before returning null, so the shared
            // DataReader is not left open for the next call.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();
            // p walks the reader's columns in the same order as the SELECT list above, so adding
            // or moving a column means changing both lists together.
            int p = 0;
            item["P1896_11_248"] = DataReader[p++];
            item["P1896_11_249"] = DataReader[p++];
            item["P1896_11_250"] = DataReader[p++];
            item["P1896_11_251"] = DataReader[p++];
            item["P1896_11_252"] = DataReader[p++];
            item["P1896_11_253"] = DataReader[p++];
            item["P1896_11_431"] = DataReader[p++];
            item["P1896_11_432"] = DataReader[p++];
            // A null value in this column is replaced by the id used for the lookup: Get(5) with a
            // null column stores 5, and a lookup by Guid stores that Guid.
            item["P1896_11_433"] = (DataReader[p] == DBNull.Value ? id : DataReader[p]);
            p++;
            item["P1896_11_434"] = DataReader[p++];
            DataReader.Close();

            return item;
        }

        /// <summary>
        /// Adds a new brand to database
        /// </summary>
        /// <param name="item"></param>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            // Marks the new brand as having the current language, e.g. Lang "de" stores "|de|".
            // Dictionary.Add changes the caller's dictionary and throws if the item already holds
            // this key.
            item.Add("P1896_11_254", "|" + Lang + "|");

            StringBuilder fields = new StringBuilder();
            StringBuilder values = new StringBuilder();

            // PrepareParameters receives both builders and the item; the INSERT uses whatever it
            // leaves in them as the column list and the value list.
            PrepareParameters(fields, values, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1896_11") + "(" + fields + ")" + " VALUES(" + values +
                                   ")";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Modifies the brand
        /// </summary>
        /// <param name="id"></param>
        /// <param name="changes"></param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();

            // metaChanges gathers "column=?" pieces for a matching row in table O1896_2; a comma
            // is added only when a piece is already present, so a single change gives "col=?".
            string metaChanges = null;

            // The name change is looked up under the logical name with Lang appended, e.g.
            // "P1896_11_250de".
            if (changes.ContainsKey("P1896_11_250" + Lang))
            {
                Command.Parameters.Add("@P1896_2_72", MapType("P1896_2_72")).Value = changes["P1896_11_250" + Lang];
                metaChanges = MapColumn("P1896_2_72", Lang) + "=?";
            }

            if (changes.ContainsKey("P1896_11_431"))
            {
                Command.Parameters.Add("@P1896_2_440", MapType("P1896_2_440")).Value = changes["P1896_11_431"];
                if (metaChanges != null) metaChanges += ",";
                metaChanges += MapColumn("P1896_2_440") + "=?";
            }

            if (changes.ContainsKey("P1896_11_432"))
            {
                Command.Parameters.Add("@P1896_2_421", MapType("P1896_2_421")).Value = changes["P1896_11_432"];
                if (metaChanges != null) metaChanges += ",";
                metaChanges += MapColumn("P1896_2_421") + "=?";
            }

            if (changes.ContainsKey("P1896_11_433"))
            {
                Command.Parameters.Add("@P1896_2_420", MapType("P1896_2_420")).Value = changes["P1896_11_433"];
                if (metaChanges != null) metaChanges += ",";
                metaChanges += MapColumn("P1896_2_420") + "=?";
            }

            if (changes.ContainsKey("P1896_11_434"))
            {
                Command.Parameters.Add("@P1896_2_422", MapType("P1896_2_422")).Value = changes["P1896_11_434"];
                if (metaChanges != null) metaChanges += ",";
                metaChanges += MapColumn("P1896_2_422") + "=?";
            }

            // Runs only when at least one mirrored field changed. The SELECT writes id straight
            // into its text because the parameters added so far belong to the UPDATE; the guid it
            // returns is added last so it binds to the WHERE "?" after all SET placeholders.
            if (metaChanges != null)
            {
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_11_248") + " FROM " + MapTable("O1896_11") +
                                       " WHERE " +
                                       MapColumn("P1896_11_249") + "=" + id;
                Command.Parameters.Add("@P1896_2_29", MapType("P1896_2_29")).Value = Command.ExecuteScalar();

                Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + metaChanges + " WHERE " +
                                       MapColumn("P1896_2_29") + "=?";
                Command.ExecuteNonQuery();
            }

            // Clears the UPDATE parameters before reading this brand's language list with a fresh
            // id parameter.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_11_249", MapType("P1896_11_249")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_11_254") + " FROM " + MapTable("O1896_11") + " WHERE " +
                                   MapColumn("P1896_11_249") + "=?";

            // Convert.ToString gives an empty string for null or DBNull. A stored "|en|" with Lang
            // "de" becomes "|en|de|".
            string langs = Convert.ToString(Command.ExecuteScalar());
            if (!langs.Contains("|" + Lang + "|"))
            {
                // Adds the new language list to the caller's dictionary; Add throws if changes
                // already holds this key.
                changes.Add("P1896_11_254", langs + Lang + "|");
            }

            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1896_11") + " SET ");

            Command.Parameters.Clear();

            // The SET clause comes from changes; the id parameter is added only afterwards so it
            // binds to the final "?" in the WHERE clause.
            PrepareParameters(sb, changes);

            Command.Parameters.Add("@P1896_11_249", MapType("P1896_11_249")).Value = id; //where condition

            Command.CommandText = sb + " WHERE " + MapColumn("P1896_11_249") + "=?";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Delets the brand by the id provided
        /// </summary>
        /// <param name="id"></param>
        public void Delete(int id)
        {
            // Only the O1896_11 row with this id is deleted; nothing in this method touches table
            // O1896_2.
            Command.CommandText = "DELETE FROM " + MapTable("O1896_11") + " WHERE " + MapColumn("P1896_11_249") +
                                   "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_11_249", MapType("P1896_11_249")).Value = id; //where condition
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns a list of brands based on given condition and sort description with pagination
        /// </summary>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <param name="condition"></param>
        /// <param name="sort"></param>
        /// <returns>DataTable object with pagination applied</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Result columns are keyed by the logical names and typed by MapCSType, independent of
            // the mapped database column names.
            DataTable dt = new DataTable();

            dt.Columns.Add("P1896_11_248", MapCSType("P1896_11_248"));
            dt.Columns.Add("P1896_11_249", MapCSType("P1896_11_249"));
            dt.Columns.Add("P1896_11_250", MapCSType("P1896_11_250"));
            dt.Columns.Add("P1896_11_251", MapCSType("P1896_11_251"));
            dt.Columns.Add("P1896_11_252", MapCSType("P1896_11_252"));
            dt.Columns.Add("P1896_11_253", MapCSType("P1896_11_253"));
            dt.Columns.Add("P1896_11_431", MapCSType("P1896_11_431"));
            dt.Columns.Add("P1896_11_432", MapCSType("P1896_11_432"));
            dt.Columns.Add("P1896_11_433", MapCSType("P1896_11_433"));
            dt.Columns.Add("P1896_11_434", MapCSType("P1896_11_434"));

            Command.Parameters.Clear();

            #region Condition

            StringBuilder condBuilder = new StringBuilder();

            if (!string.IsNullOrEmpty(condition))
            {
                // With a caller condition, the language filter is ANDed with the condition in
                // parentheses, and the builder is then passed to ParseCondition with an empty
                // prefix.
                condBuilder.Append(" WHERE P1896_11_254 LIKE '%|" + Lang + "|%' AND ");
                condBuilder.Append("(" + condition + ")");
                ParseCondition(condBuilder, "");
            }
            else
            {
                condBuilder.Append(" WHERE " + MapColumn("P1896_11_254") + " LIKE '%|" + Lang + "|%'");
            }

            #endregion

            #region Sort

            // Without a sort, rows come newest id first.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + MapColumn("P1896_11_249") + " DESC";
            }

            #endregion

            StringBuilder sb = new StringBuilder("SELECT");

            // TOP page*pageSize fetches every row up to the end of the requested page, e.g. page 3
            // of size 10 gives TOP 30; earlier pages are skipped in the loop below.
            if (page > 0 && pageSize > 0)
            {
                sb.Append(" TOP " + (page*pageSize));
            }

            sb.Append(" " + MapColumn("P1896_11_248"));
            sb.Append("," + MapColumn("P1896_11_249"));
            sb.Append("," + MapColumn("P1896_11_250", Lang));
            sb.Append("," + MapColumn("P1896_11_251"));
            sb.Append("," + MapColumn("P1896_11_252"));
            sb.Append("," + MapColumn("P1896_11_253", Lang));
            sb.Append("," + MapColumn("P1896_11_431"));
            sb.Append("," + MapColumn("P1896_11_432"));
            sb.Append("," + MapColumn("P1896_11_433"));
            sb.Append("," + MapColumn("P1896_11_434"));
            sb.Append(" FROM " + MapTable("O1896_11"));
            Command.CommandText = sb.ToString() + condBuilder + sort;

            int ii = 0;
            int rc = 0;
            // For page 3 of size 10, first is 20, so rows 0 to 19 are skipped and reading stops
            // once 10 rows are added. With pageSize -1, TOP is left out and no row is skipped or
            // limited, so all matching rows return.
            int first = (page - 1)*pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (ii < first)
                    {
                        ii++;
                        continue;
                    }
                    else
                    {
                        if (rc == pageSize) break;
                    }
                }

                DataRow dri = dt.NewRow();

                int p = 0;
                dri["P1896_11_248"] = DataReader[p++];
                dri["P1896_11_249"] = DataReader[p++];
                dri["P1896_11_250"] = DataReader[p++];
                dri["P1896_11_251"] = DataReader[p++];
                dri["P1896_11_252"] = DataReader[p++];
                dri["P1896_11_253"] = DataReader[p++];
                dri["P1896_11_431"] = DataReader[p++];
                dri["P1896_11_432"] = DataReader[p++];
                // A null value here falls back to the brand id in column 1, as Get does with its
                // lookup id.
                dri["P1896_11_433"] = (DataReader[p] == DBNull.Value ? DataReader[1] : DataReader[p]);
                p++;
                dri["P1896_11_434"] = DataReader[p++];

                dt.Rows.Add(dri);
                rc++;
            }
            DataReader.Close();

            return dt;
        }

        /// <summary>
        /// Returns recod count of brands for a specified condition
        /// </summary>
        /// <param name="condition"></param>
        /// <returns>integer count of brands</returns>
        public int GetRecordCount(string condition)
        {
            // The count applies the same language filter as List, so a page count derived from it
            // matches what List returns.
            Command.Parameters.Clear();

            #region Condition

            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(condition))
            {
                sb.Append(" WHERE P1896_11_254 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1896_11_254") + " LIKE '%|" + Lang + "|%'");
            }

            #endregion

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_11") + sb;

            // Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        #region IDalBase Members
        
        /// <summary>
        /// Explicit interface implementation that reads and writes the CheckRight property
        /// inherited from the base class.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return CheckRight; }
            set { CheckRight = value; }
        }

        #endregion
    }
}
