/*
 * Reads and writes rows of the table mapped from "O1900_14" over OLE DB, keyed either by the Guid
 * column P1900_14_248 or by the integer inner ID P1900_14_249. As in the other data classes, each
 * method clears the shared inherited Command's parameters, builds SQL with positional "?"
 * placeholders and executes it. Rows carry a pipe-delimited language list in P1900_14_252 that Add
 * stamps, Modify extends and the listing methods filter on. Set works on the value column
 * P1900_14_251 for a given P1900_14_250: zero deletes the matching rows, any other amount updates
 * an existing row or inserts a new one through Add or Modify.
 */
using System;
using System.Web;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using QuanoRen.HostModule.Dal;

namespace QuanoRen.HostModule.OleDb
{
    public class Percentage : OleDbBase, IPercentage, IDalBase
    {
        #region Methods

        /// <summary>
        /// Returns the inner ID for a Guid, or 0 when ExecuteScalar finds no row.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_14_248", this.MapType("P1900_14_248")).Value = guid;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1900_14_249") + " FROM " + this.MapTable("O1900_14") + " WHERE " + this.MapColumn("P1900_14_248") + "=?";
            object result = this.Command.ExecuteScalar();
            if (result == null)
                return 0;
            return (int)result;
        }

        /// <summary>
        /// Returns the Guid for an inner ID, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_14_249", this.MapType("P1900_14_249")).Value = id;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1900_14_248") + " FROM " + this.MapTable("O1900_14") + " WHERE " + this.MapColumn("P1900_14_249") + "=?";
            object result = this.Command.ExecuteScalar();
            if (result == null)
                return Guid.Empty;
            return (Guid)result;
        }

        /// <summary>
        /// Returns the four columns of one row, keyed by logical name, or null when nothing
        /// matches. A Guid id filters on P1900_14_248, and any other value on P1900_14_249.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + this.MapColumn("P1900_14_248"));
            sb.Append("," + this.MapColumn("P1900_14_249"));
            sb.Append("," + this.MapColumn("P1900_14_250"));
            sb.Append("," + this.MapColumn("P1900_14_251"));
            sb.Append(" FROM " + this.MapTable("O1900_14"));
            if (id is Guid)
            {
                sb.Append(" WHERE " + this.MapColumn("P1900_14_248") + "=?");
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_14_248", this.MapType("P1900_14_248")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + this.MapColumn("P1900_14_249") + "=?");
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_14_249", this.MapType("P1900_14_249")).Value = id;
            }
            this.Command.CommandText = sb.ToString();
            this.DataReader = this.Command.ExecuteReader();
            // HasRows is checked before Read so an empty result closes the reader and returns
            // null.
            if (!this.DataReader.HasRows)
            {
                this.DataReader.Close();
                return null;
            }
            this.DataReader.Read();
            // Values are read by position, so they must stay in the order of the select list
            // above.
            int i = 0;
            item["P1900_14_248"] = this.DataReader[i++];
            item["P1900_14_249"] = this.DataReader[i++];
            item["P1900_14_250"] = this.DataReader[i++];
            item["P1900_14_251"] = this.DataReader[i++];
            this.DataReader.Close();
            return item;
        }

        /// <summary>
        /// Adds the language list "|Lang|" to the caller's dictionary before the insert;
        /// Dictionary.Add throws if the key is already present.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            this.Command.Parameters.Clear();
            item.Add("P1900_14_252", "|" + this.Lang + "|");
            StringBuilder fields = new StringBuilder();
            StringBuilder parameters = new StringBuilder();
            this.PrepareParameters(fields, parameters, item);
            this.Command.CommandText = "INSERT INTO " + this.MapTable("O1900_14") + "(" + fields + ") VALUES(" + parameters + ")";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads the current language list, appends Lang when it is absent (for example "|en|" with
        /// Lang "de" becomes "|en|de|"), then updates the given columns.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_14_249", this.MapType("P1900_14_249")).Value = id;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1900_14_252") + " FROM " + this.MapTable("O1900_14") + " WHERE " + this.MapColumn("P1900_14_249") + "=?";
            string langs = Convert.ToString(this.Command.ExecuteScalar());
            if (!langs.Contains("|" + this.Lang + "|"))
            {
                changes.Add("P1900_14_252", langs + this.Lang + "|");
            }
            StringBuilder query = new StringBuilder("UPDATE " + this.MapTable("O1900_14") + " SET ");
            // The lookup's id parameter is cleared so the SET values bind first and the id added
            // after them fills the WHERE placeholder.
            this.Command.Parameters.Clear();
            this.PrepareParameters(query, changes);
            this.Command.Parameters.Add("@P1900_14_249", this.MapType("P1900_14_249")).Value = id;
            this.Command.CommandText = query + " WHERE " + this.MapColumn("P1900_14_249") + "=?";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// The parameter bound here serves both the DELETE and the lookup below. Add and Modify
        /// clear the parameters themselves, so it does not leak into their commands.
        /// </summary>
        public void Set(int roleInnerID, int amount)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_14_250", this.MapType("P1900_14_250")).Value = roleInnerID;
            // With amount 0, every row whose P1900_14_250 equals roleInnerID is deleted; Set(7, 0)
            // removes them all.
            if (amount == 0)
            {
                this.Command.CommandText = "DELETE FROM " + this.MapTable("O1900_14") + " WHERE " + this.MapColumn("P1900_14_250") + "=?";
                this.Command.ExecuteNonQuery();
            }
            else
            {
                // Only the first matching row is looked up and changed; other rows with the same
                // P1900_14_250 are left alone.
                this.Command.CommandText = "SELECT TOP 1 " + this.MapColumn("P1900_14_249") + " FROM " + this.MapTable("O1900_14") + " WHERE " + this.MapColumn("P1900_14_250") + "=?";
                object result = this.Command.ExecuteScalar();
                // With no row found, Set(7, 15) inserts a fresh Guid, 7 and 15, and Add also
                // stamps the language list.
                if (result == null)
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    row["P1900_14_248"] = Guid.NewGuid();
                    row["P1900_14_250"] = roleInnerID;
                    row["P1900_14_251"] = amount;
                    this.Add(row);
                }
                else
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    row["P1900_14_251"] = amount;
                    // The scalar result is the inner ID, cast to int; Modify also adds the current
                    // Lang to that row's language list.
                    this.Modify((int)result, row);
                }
            }
        }

        /// <summary>
        /// Deletes a single row by inner ID.
        /// </summary>
        public void Delete(int id)
        {
            this.Command.CommandText = "DELETE FROM " + this.MapTable("O1900_14") + " WHERE " + this.MapColumn("P1900_14_249") + "=?";
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_14_249", this.MapType("P1900_14_249")).Value = id;
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows filtered by language and by the optional condition; the paging
        /// rules match the other List methods. pageSize -1 returns every row, and page 2 with
        /// pageSize 10 fetches TOP 20 and keeps rows 11 to 20.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable table = new DataTable();
            table.Columns.Add("P1900_14_248", this.MapCSType("P1900_14_248"));
            table.Columns.Add("P1900_14_249", this.MapCSType("P1900_14_249"));
            table.Columns.Add("P1900_14_250", this.MapCSType("P1900_14_250"));
            table.Columns.Add("P1900_14_251", this.MapCSType("P1900_14_251"));
            this.Command.Parameters.Clear();
            StringBuilder append = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                append.Append(" WHERE P1900_14_252 LIKE '%|" + this.Lang + "|%' AND ");
                append.Append("(" + condition + ")");
                // An empty alias is passed because this query has no joins.
                this.ParseCondition(append, "");
            }
            else
            {
                append.Append(" WHERE " + this.MapColumn("P1900_14_252") + " LIKE '%|" + this.Lang + "|%'");
            }
            // Without a sort, rows come back by descending inner ID.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + this.ParseSort(sort, "");
            else
                sort = " ORDER BY " + this.MapColumn("P1900_14_249") + " DESC";
            StringBuilder query = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
                query.Append(" TOP " + (page * pageSize));
            query.Append(" " + this.MapColumn("P1900_14_248"));
            query.Append("," + this.MapColumn("P1900_14_249"));
            query.Append("," + this.MapColumn("P1900_14_250"));
            query.Append("," + this.MapColumn("P1900_14_251"));
            query.Append(" FROM " + this.MapTable("O1900_14"));
            query.Append(append + sort);
            this.Command.CommandText = query.ToString();
            int i = 0;
            int counter = 0;
            int startRow = (page - 1) * pageSize;
            this.DataReader = this.Command.ExecuteReader();
            // The first startRow rows are skipped and reading stops once pageSize rows are
            // collected; pageSize -1 bypasses both checks.
            while (this.DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (i < startRow) { i++; continue; }
                    if (counter == pageSize) break;
                }
                DataRow row = table.NewRow();
                int j = 0;
                row["P1900_14_248"] = this.DataReader[j++];
                row["P1900_14_249"] = this.DataReader[j++];
                row["P1900_14_250"] = this.DataReader[j++];
                row["P1900_14_251"] = this.DataReader[j++];
                table.Rows.Add(row);
                counter++;
            }
            this.DataReader.Close();
            return table;
        }

        /// <summary>
        /// Uses the same WHERE clause as List, so the count matches what List pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            this.Command.Parameters.Clear();
            StringBuilder append = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                append.Append(" WHERE P1900_14_252 LIKE '%|" + this.Lang + "|%' AND ");
                append.Append("(" + condition + ")");
                this.ParseCondition(append, "");
            }
            else
            {
                append.Append(" WHERE " + this.MapColumn("P1900_14_252") + " LIKE '%|" + this.Lang + "|%'");
            }

            this.Command.CommandText = "SELECT COUNT(*) FROM "
                + this.MapTable("O1900_14") + append;
            return Convert.ToInt32(this.Command.ExecuteScalar());
        }

        #endregion

        /// <summary>
        /// The explicit interface implementation forwards CheckRight to the base class member.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
