/*
 * Reads and writes rows of one mapped table through a single shared OleDb command inherited from
 * the base class. Table, column and type names are passed through MapTable, MapColumn and MapType
 * before each statement is built. Each row carries both a Guid key and an integer key, and lookups
 * accept either one. Set is an upsert keyed on goods, spec and role: it finds a matching row and
 * then calls Add or Modify. Because every method reuses the same Command, each one resets its
 * parameters before it binds its own values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using QuanoRen.Base;
using QuanoRen.ShopModule.Dal;


namespace QuanoRen.ShopModule.OleDb
{
    public class MemberPrice : OleDbBase, IMemberPrice, IDalBase
    {
        #region IMemberPrice Members

        /// <summary>
        /// Looks up the integer key for a Guid key. ExecuteScalar returns null when no row matches,
        /// and that case gives 0.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_28_413", MapType("P1896_28_413")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1896_28_414") + " FROM "
                                  + MapTable("O1896_28") + " WHERE " + MapColumn("P1896_28_413") + "=?";
            object result = Command.ExecuteScalar();
            return result == null ? 0 : (int) result;
        }

        /// <summary>
        /// Reverse lookup of GetInnerIDFromGuid. When no row matches, the result is Guid.Empty.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_28_414", MapType("P1896_28_414")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_28_413") + " FROM "
                                  + MapTable("O1896_28") + " WHERE " + MapColumn("P1896_28_414") + "=?";
            object result = Command.ExecuteScalar();
            return result == null ? Guid.Empty : (Guid) result;
        }

        /// <summary>
        /// Returns a single row as a name-to-value map, or null when nothing matches. The WHERE
        /// column is picked from the runtime type of id: a Guid searches the Guid key column, and
        /// any other value searches the integer key column.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> cols = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P1896_28_413"));
            sql.Append("," + MapColumn("P1896_28_414"));
            sql.Append("," + MapColumn("P1896_28_415"));
            sql.Append("," + MapColumn("P1896_28_416"));
            sql.Append("," + MapColumn("P1896_28_417"));
            sql.Append("," + MapColumn("P1896_28_418"));
            sql.Append(" FROM " + MapTable("O1896_28"));

            if (id is Guid)
            {
                sql.Append(" WHERE " + MapColumn("P1896_28_413") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_28_413", MapType("P1896_28_413")).Value = id;
            }
            else
            {
                sql.Append(" WHERE " + MapColumn("P1896_28_414") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_28_414", MapType("P1896_28_414")).Value = id;
            }

            Command.CommandText = sql.ToString();
			DataReader = Command.ExecuteReader();
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			// The reader is read by position, so the order of the indexer calls below must match
			// the order of the SELECT list built above.
			DataReader.Read();
            int i = 0;
            cols["P1896_28_413"] = DataReader[i++];
            cols["P1896_28_414"] = DataReader[i++];
            cols["P1896_28_415"] = DataReader[i++];
            // A NULL in this column becomes Guid.Empty. Set stores Guid.Empty as DBNull, so a
            // value written as Guid.Empty reads back as Guid.Empty.
            cols["P1896_28_416"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];i++;
            cols["P1896_28_417"] = DataReader[i++];
            cols["P1896_28_418"] = DataReader[i++];

			DataReader.Close();
			return cols;
		}

        /// <summary>
        /// PrepareParameters fills the column list and value list from item and binds one parameter
        /// per entry. Only the columns present in item are inserted.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            StringBuilder cols = new StringBuilder(), vals = new StringBuilder();
            PrepareParameters(cols, vals, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1896_28")
                                  + "(" + cols + ") VALUES(" + vals + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates only the columns named in changes on the row whose integer key is id.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_28_414", MapType("P1896_28_414")).Value = id;
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1896_28") + " SET ");
            Command.Parameters.Clear();
            // OleDb binds ? placeholders by position, not by name. The SET parameters are added
            // first here, and the key is added last to match the trailing WHERE placeholder.
            PrepareParameters(sql, changes);
            Command.Parameters.Add("@P1896_28_414", MapType("P1896_28_414")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P1896_28_414") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts or updates the price for one goods/spec/role combination. A goodsSpecID of
        /// Guid.Empty stands for "no spec" and is matched and stored as NULL.
        /// </summary>
        public void Set(Guid goodsID, Guid goodsSpecID, int roleInnerID, decimal price)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_28_415", MapType("P1896_28_415")).Value = goodsID;
            // When the spec is Guid.Empty, its parameter is left out because the SQL below uses IS
            // NULL for that column instead of a placeholder. This keeps the positional parameters
            // lined up with the ? marks. An equality test against NULL would match no rows.
            if (goodsSpecID != Guid.Empty)
                Command.Parameters.Add("@P1896_28_416", MapType("P1896_28_416")).Value = goodsSpecID;
            Command.Parameters.Add("@P1896_28_417", MapType("P1896_28_417")).Value = roleInnerID;
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_28_414") + " FROM "
                                  + MapTable("O1896_28") + " WHERE " + MapColumn("P1896_28_415") + "=?" 
                                  + " AND " + MapColumn("P1896_28_416")
                                  +(goodsSpecID==Guid.Empty?" IS NULL":
                                 "=?") + " AND " + MapColumn("P1896_28_417") + "=?";
            object oid = Command.ExecuteScalar();

            // No matching row: insert a new row with a fresh Guid key. The integer key column is
            // not supplied here.
            if (oid == null)
            {
                Dictionary<string, object> recordValues = new Dictionary<string, object>();
                recordValues["P1896_28_413"] = Guid.NewGuid();
                recordValues["P1896_28_415"] = goodsID;
                recordValues["P1896_28_416"] = goodsSpecID == Guid.Empty ? (object)DBNull.Value : goodsSpecID;
                recordValues["P1896_28_417"] = roleInnerID;
                recordValues["P1896_28_418"] = price;

                Add(recordValues);
            }
            else
            {
                // A matching row exists, so only the price column is rewritten on that row's
                // integer key.
                Dictionary<string, object> recordValues = new Dictionary<string, object>();
                recordValues["P1896_28_418"] = price;
                Modify((int)oid, recordValues);
            }
        }

        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " +
                                  MapTable("O1896_28") + " WHERE " + MapColumn("P1896_28_414") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_28_414", MapType("P1896_28_414")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by the same goods/spec/role match that Set uses, including the IS NULL handling
        /// when the spec is Guid.Empty.
        /// </summary>
        public void Delete(Guid goodsID, Guid goodsSpecID, int roleInnerID)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_28_415", MapType("P1896_28_415")).Value = goodsID;
            if (goodsSpecID != Guid.Empty)
                Command.Parameters.Add("@P1896_28_416", MapType("P1896_28_416")).Value = goodsSpecID;
            Command.Parameters.Add("@P1896_28_417", MapType("P1896_28_417")).Value = roleInnerID;
            Command.CommandText = "DELETE FROM " + MapTable("O1896_28") + " WHERE " + MapColumn("P1896_28_415") + "=?"
                                  + " AND " + MapColumn("P1896_28_416")
                                  + (goodsSpecID == Guid.Empty ? " IS NULL" :
                                 "=?")
                                  + " AND " + MapColumn("P1896_28_417") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows as a DataTable. condition and sort are passed through
        /// ParseCondition and ParseSort. With no sort given, rows are ordered by the integer key,
        /// newest first.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P1896_28_413", MapCSType("P1896_28_413"));
            dt.Columns.Add("P1896_28_414", MapCSType("P1896_28_414"));
            dt.Columns.Add("P1896_28_415", MapCSType("P1896_28_415"));
            dt.Columns.Add("P1896_28_416", MapCSType("P1896_28_416"));
            dt.Columns.Add("P1896_28_417", MapCSType("P1896_28_417"));
            dt.Columns.Add("P1896_28_418", MapCSType("P1896_28_418"));
            Command.Parameters.Clear();
            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE ");
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition, "");
            }
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else sort = " ORDER BY " + MapColumn("P1896_28_414") + " DESC";
            StringBuilder sb = new StringBuilder("SELECT");
            // Paging is done on the client side. Example: page 3 with pageSize 10 selects TOP 30,
            // then skips the first 20 rows and keeps the next 10. When page or pageSize is not
            // positive, no TOP clause is added.
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + page * pageSize);

            sb.Append(" " + MapColumn("P1896_28_413"));
            sb.Append("," + MapColumn("P1896_28_414"));
            sb.Append("," + MapColumn("P1896_28_415"));
            sb.Append("," + MapColumn("P1896_28_416"));
            sb.Append("," + MapColumn("P1896_28_417"));
            sb.Append("," + MapColumn("P1896_28_418"));
            sb.Append(" FROM " + MapTable("O1896_28"));
            sb.Append(sbCondition + sort);
            Command.CommandText = sb.ToString();
            // minRow is the number of rows to skip. When page is 0 or less, minRow is not
            // positive, so nothing is skipped and the first pageSize rows are returned.
            int i = 0, j = 0, minRow = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the row limit, so every row the
                // query returns is copied.
                if (pageSize != -1)
                {
                    if (i < minRow)
                    {
                        i++;
                        continue;
                    }
                    if (j == pageSize)
                        break;
                }

                DataRow dr = dt.NewRow();
                int k = 0;
                dr["P1896_28_413"] = DataReader[k++];
                dr["P1896_28_414"] = DataReader[k++];
                dr["P1896_28_415"] = DataReader[k++];
                // Same NULL-to-Guid.Empty mapping as in Get, so rows from Get and List hold the
                // same values.
                dr["P1896_28_416"] = DataReader[k] == DBNull.Value ? Guid.Empty : DataReader[k];k++;
                dr["P1896_28_417"] = DataReader[k++];
                dr["P1896_28_418"] = DataReader[k++];
                dt.Rows.Add(dr);
                j++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Counts rows using the same condition handling as List, so the total matches the rows
        /// List pages through. Convert.ToInt32 accepts whichever numeric type the provider returns
        /// for COUNT(*).
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE ");
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition, "");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " +
                                  MapTable("O1896_28") + sbCondition;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        /// <summary>
        /// Explicit interface implementation that forwards reads and writes of the flag to the
        /// CheckRight member reached through this.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return this.CheckRight; }
            set { this.CheckRight = value; }
        }
    }
}
