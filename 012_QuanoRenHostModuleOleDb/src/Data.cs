/*
 * Reads and writes rows of table O1900_13 through the shared OLE DB Command and DataReader
 * members, returning single records as dictionaries and lists as DataTable rows keyed by the
 * logical column names. Table names, column names and parameter types always pass through
 * MapTable, MapColumn and MapType, so the SQL text uses the mapped names. A record is found either
 * by its Guid in P1900_13_238 or by its integer ID in P1900_13_239. P1900_13_245 holds a
 * pipe-delimited list of language codes: Add and Modify put the current Lang into it, and List and
 * GetRecordCount only see rows whose list contains Lang. Each query method clears the shared
 * Command's parameters before building its own, so one call must finish before the next starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using QuanoRen.HostModule.Dal;

namespace QuanoRen.HostModule.OleDb
{
    public class Data : OleDbBase, IData
    {
        #region DalBase Members

        /// <summary>
        /// Explicit IDalBase implementation that forwards both get and set to the class's own
        /// CheckRight member, so the two names always share one value.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return CheckRight; }
            set { CheckRight = value; }
        }

        #endregion

        /// <summary>
        /// Returns the integer ID (P1900_13_239) for a Guid (P1900_13_238). ExecuteScalar returns
        /// null when no row matches, which becomes 0. A found value is unboxed straight to int, so
        /// the mapped column must come back as an Int32.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            // The parameter name is only a label: OLE DB binds parameters to the "?" markers by
            // position, so the order of Add calls is what counts.
            Command.Parameters.Add("@P1900_13_238", MapType("P1900_13_238")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1900_13_239") + " FROM " + MapTable("O1900_13") + " WHERE " + MapColumn("P1900_13_238") + "=?";

            var result = Command.ExecuteScalar();
            if (result == null) return 0;

            return (int)result;
        }



        /// <summary>
        /// Reverse of GetInnerIDFromGuid. The ID arrives as an object and is bound with the ID
        /// column's mapped type, and Guid.Empty is returned when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_13_239", MapType("P1900_13_239")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_13_238") + " FROM " + MapTable("O1900_13") + " WHERE " + MapColumn("P1900_13_239") + "=?";

            var result = Command.ExecuteScalar();
            if (result == null) return Guid.Empty;

            return (Guid)result;
        }



        /// <summary>
        /// Loads one record, choosing the key column from the runtime type of id: a boxed Guid
        /// filters on P1900_13_238, and anything else filters on P1900_13_239. For example, Get(42)
        /// searches the integer ID column. Returns null, not an empty dictionary, when nothing
        /// matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();

            var sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P1900_13_238"));
            sql.Append("," + MapColumn("P1900_13_239"));
            sql.Append("," + MapColumn("P1900_13_240"));
            // Columns 241, 242 and 244 are mapped together with Lang, while the dictionary keys
            // set below stay the plain logical names.
            sql.Append("," + MapColumn("P1900_13_241", Lang));
            sql.Append("," + MapColumn("P1900_13_242", Lang));
            sql.Append("," + MapColumn("P1900_13_243"));
            sql.Append("," + MapColumn("P1900_13_244", Lang));
            sql.Append("," + MapColumn("P1900_13_247"));
            sql.Append(" FROM " + MapTable("O1900_13"));
            if (id is Guid)
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P1900_13_238") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_13_238", MapType("P1900_13_238")).Value = id;
            }
            else
            {
                Command.CommandText = sql + " WHERE " + MapColumn("P1900_13_239") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_13_239", MapType("P1900_13_239")).Value = id;
            }
            
            // The reader goes into the shared DataReader field and is closed on both return paths,
            // so it is not left open for the next call on the shared command.
            DataReader = Command.ExecuteReader();
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();
            // Values are read by ordinal, so these assignments must keep the order of the SELECT
            // list above. Adding a column in only one place shifts every later value into the
            // wrong key.
            int i = 0;
            item["P1900_13_238"] = DataReader[i++];
            item["P1900_13_239"] = DataReader[i++];
            item["P1900_13_240"] = DataReader[i++];
            item["P1900_13_241"] = DataReader[i++];
            item["P1900_13_242"] = DataReader[i++];
            item["P1900_13_243"] = DataReader[i++];
            item["P1900_13_244"] = DataReader[i++];
            item["P1900_13_247"] = DataReader[i++];

            DataReader.Close();

            return item;
        }



        /// <summary>
        /// Inserts a new record after adding P1900_13_245 with only the current language, e.g.
        /// "|de|" when Lang is "de". The caller's dictionary is changed in place, and
        /// Dictionary.Add throws if the key already exists. Callers must therefore not supply
        /// P1900_13_245 or pass the same dictionary twice.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            item.Add("P1900_13_245", "|" + Lang + "|");

            var col = new StringBuilder();
            var par = new StringBuilder();
            // Fills the column list and the matching value list that the INSERT below puts in its
            // two parentheses.
            PrepareParameters(col, par, item);

            Command.CommandText = "INSERT INTO " + MapTable("O1900_13") + "(" + col + ") VALUES(" + par + ")";
            Command.ExecuteNonQuery();
        }


        /// <summary>
        /// Updates one record in two queries. First it reads the record's language list, and if
        /// Lang is missing it adds the extended list to the changes. Example: stored "|fr|" with
        /// Lang "de" lacks "|de|", so P1900_13_245 becomes "|fr|de|". As in Add, changes is
        /// modified in place and must not already hold that key.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_13_239", MapType("P1900_13_239")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_13_245") + " FROM " + MapTable("O1900_13") + " WHERE " + MapColumn("P1900_13_239") + "=?";
            // Convert.ToString turns a null or DBNull scalar into an empty string, so Contains can
            // run even when no row matched.
            string temp = Convert.ToString(Command.ExecuteScalar());
            if (!temp.Contains("|" + Lang + "|")) changes.Add("P1900_13_245", temp + Lang + "|");

            var sql = new StringBuilder("UPDATE " + MapTable("O1900_13") + " SET ");
            // The lookup parameter is dropped before PrepareParameters adds the SET parameters,
            // since positional binding would otherwise shift every value by one.
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            // Added after the SET parameters so it lines up with the last "?", the one in the
            // WHERE clause.
            Command.Parameters.Add("@P1900_13_239", MapType("P1900_13_239")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P1900_13_239") + "=?";
            Command.ExecuteNonQuery();
        }



        /// <summary>
        /// Removes the record with this integer ID. CommandText can be set before the parameters
        /// are cleared because nothing runs until ExecuteNonQuery.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1900_13") + " WHERE " + MapColumn("P1900_13_239") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_13_239", MapType("P1900_13_239")).Value = id;
            Command.ExecuteNonQuery();
        }



        /// <summary>
        /// Returns one page of records tagged with the current Lang, sorted by sort or, when sort
        /// is empty, by integer ID descending. Paging is split between SQL and the loop: TOP
        /// page*pageSize fetches every row up to the end of the wanted page, and the loop skips the
        /// earlier ones. Example: page 3, pageSize 10 gives TOP 30 and firstOffset 20, so rows
        /// 21–30 are returned.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable ds = new DataTable();
            ds.Columns.Add("P1900_13_238", MapCSType("P1900_13_238"));
            ds.Columns.Add("P1900_13_239", MapCSType("P1900_13_239"));
            ds.Columns.Add("P1900_13_240", MapCSType("P1900_13_240"));
            ds.Columns.Add("P1900_13_241", MapCSType("P1900_13_241"));
            ds.Columns.Add("P1900_13_242", MapCSType("P1900_13_242"));
            ds.Columns.Add("P1900_13_243", MapCSType("P1900_13_243"));
            ds.Columns.Add("P1900_13_244", MapCSType("P1900_13_244"));
            ds.Columns.Add("P1900_13_247", MapCSType("P1900_13_247"));

            Command.Parameters.Clear();

            var where = new StringBuilder();
            // The caller's condition is wrapped in parentheses so an OR inside it stays bound to
            // the language filter, and the combined clause is then passed to ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1900_13_245 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else where.Append(" WHERE " + MapColumn("P1900_13_245") + " LIKE '%|" + Lang + "|%'");

            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else sort = " ORDER BY " + MapColumn("P1900_13_239") + " DESC";

            var sql = new StringBuilder("SELECT");
            // With page or pageSize not positive, e.g. pageSize -1, no TOP is added and the whole
            // filtered result is read.
            if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));

            sql.Append(" " + MapColumn("P1900_13_238"));
            sql.Append("," + MapColumn("P1900_13_239"));
            sql.Append("," + MapColumn("P1900_13_240"));
            sql.Append("," + MapColumn("P1900_13_241", Lang));
            sql.Append("," + MapColumn("P1900_13_242", Lang));
            sql.Append("," + MapColumn("P1900_13_243"));
            sql.Append("," + MapColumn("P1900_13_244", Lang));
            sql.Append("," + MapColumn("P1900_13_247"));
            sql.Append(" FROM " + MapTable("O1900_13"));
            sql.Append(where + sort);

            Command.CommandText = sql.ToString();
            int i = 0, j = 0;

            // When page is 0 this is negative, so the skip test never fires and the first pageSize
            // rows are taken.
            int firstOffset = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 turns paging off: nothing is skipped and the loop reads to the end.
                // A pageSize of 0 makes j == pageSize true at the first kept row, so the table
                // comes back empty.
                if (pageSize != -1)
                {
                    if (i < firstOffset)
                    {
                        ++i;
                        continue;
                    }
                    if (j == pageSize) break;
                }

                // The ordinal k must follow the SELECT column order, just as in Get.
                DataRow row = ds.NewRow();
                int k = 0;
                row["P1900_13_238"] = DataReader[k++];
                row["P1900_13_239"] = DataReader[k++];
                row["P1900_13_240"] = DataReader[k++];
                row["P1900_13_241"] = DataReader[k++];
                row["P1900_13_242"] = DataReader[k++];
                row["P1900_13_243"] = DataReader[k++];
                row["P1900_13_244"] = DataReader[k++];
                row["P1900_13_247"] = DataReader[k++];

                ds.Rows.Add(row);

                j++;
            }
            DataReader.Close();

            return ds;
        }



        /// <summary>
        /// Counts rows under the same language clause and condition handling as List, so page
        /// totals derived from it match List's rows. Convert.ToInt32 accepts whichever numeric type
        /// the provider returns for COUNT(*).
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            var where = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P1900_13_245 LIKE '%|" + Lang + "|%' AND ");
                where.Append("(" + condition + ")");
                ParseCondition(where, "");
            }
            else where.Append(" WHERE " + MapColumn("P1900_13_245") + " LIKE '%|" + Lang + "|%'");

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1900_13") + where;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
