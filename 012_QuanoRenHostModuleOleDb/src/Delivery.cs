/*
 * Reads and writes rows of the table mapped from "O1900_19" over OLE DB, keyed either by the Guid
 * column P1900_19_310 or by the integer inner ID P1900_19_311. Every method works on the inherited
 * shared Command and DataReader: it clears the parameters, builds CommandText with positional "?"
 * placeholders and executes it, so parameters must be added in placeholder order. Rows carry a
 * pipe-delimited language list in P1900_19_320. Add stamps the current Lang, Modify appends it
 * when missing, and List and GetRecordCount filter on it. List joins O1900_9 and O1900_10 for
 * three extra columns and cuts the requested page out on the client side.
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
    public class Delivery : OleDbBase, IDelivery, IDalBase
    {
        #region Methods

        /// <summary>
        /// Returns the inner ID for a Guid, or 0 when no row matches.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // The Command is shared by every method, so leftover parameters from an earlier call
            // would otherwise be bound to this query's placeholder.
            this.Command.Parameters.Clear();
            // OLE DB binds by position, so the parameter name is only a label and this value fills
            // the single "?".
            this.Command.Parameters.Add("@P1900_19_310", this.MapType("P1900_19_310")).Value = guid;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1900_19_311") + " FROM " + this.MapTable("O1900_19") + " WHERE " + this.MapColumn("P1900_19_310") + "=?";
            object result = this.Command.ExecuteScalar();
            // ExecuteScalar yields null when the query returns no row, so 0 stands for "not
            // found"; a found value is cast straight to int.
            if (result == null)
                return 0;
            return (int)result;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: returns the Guid for an inner ID, or Guid.Empty when no
        /// row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_19_311", this.MapType("P1900_19_311")).Value = id;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1900_19_310") + " FROM " + this.MapTable("O1900_19") + " WHERE " + this.MapColumn("P1900_19_311") + "=?";
            object result = this.Command.ExecuteScalar();
            if (result == null)
                return Guid.Empty;
            return (Guid)result;
        }

        /// <summary>
        /// Returns one row as a dictionary keyed by the unmapped logical column names, so callers
        /// stay independent of MapColumn; returns null when nothing matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + this.MapColumn("P1900_19_310"));
            sb.Append("," + this.MapColumn("P1900_19_311"));
            sb.Append("," + this.MapColumn("P1900_19_312"));
            sb.Append("," + this.MapColumn("P1900_19_313"));
            sb.Append("," + this.MapColumn("P1900_19_314"));
            sb.Append("," + this.MapColumn("P1900_19_315"));
            sb.Append("," + this.MapColumn("P1900_19_316"));
            sb.Append("," + this.MapColumn("P1900_19_317"));
            sb.Append("," + this.MapColumn("P1900_19_318"));
            sb.Append("," + this.MapColumn("P1900_19_319"));
            sb.Append(" FROM " + this.MapTable("O1900_19"));
            // The runtime type of id picks the key column: a Guid filters on P1900_19_310, and
            // anything else, for example the int 42, filters on P1900_19_311.
            if (id is Guid)
            {
                this.Command.CommandText = sb + " WHERE " + this.MapColumn("P1900_19_310") + "=?";
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_19_310", this.MapType("P1900_19_310")).Value = id;
            }
            else
            {
                this.Command.CommandText = sb + " WHERE " + this.MapColumn("P1900_19_311") + "=?";
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_19_311", this.MapType("P1900_19_311")).Value = id;
            }
            // The reader is stored on the shared field; both return paths below close it before
            // leaving.
            this.DataReader = this.Command.ExecuteReader();
            // HasRows is tested before Read so an empty result returns null instead of reading a
            // missing row.
            if (!this.DataReader.HasRows)
            {
                this.DataReader.Close();
                return null;
            }
            this.DataReader.Read();
            // i walks the select list by position, so these reads must stay in the same order as
            // the columns appended above; reordering one side shifts every value.
            int i = 0;
            item["P1900_19_310"] = this.DataReader[i++];
            item["P1900_19_311"] = this.DataReader[i++];
            item["P1900_19_312"] = this.DataReader[i++];
            item["P1900_19_313"] = this.DataReader[i++];
            // A database null in P1900_19_314 becomes Guid.Empty, so callers see a Guid rather
            // than DBNull; P1900_19_319 below gets the same treatment.
            item["P1900_19_314"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
            i++;
            item["P1900_19_315"] = this.DataReader[i++];
            item["P1900_19_316"] = this.DataReader[i++];
            item["P1900_19_317"] = this.DataReader[i++];
            item["P1900_19_318"] = this.DataReader[i++];
            item["P1900_19_319"] = (this.DataReader[i] == DBNull.Value ? Guid.Empty : this.DataReader[i]);
            i++;
            this.DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts a row built from item after adding the language list "|Lang|", so with Lang "en"
        /// it stores "|en|". PrepareParameters fills the field list, the placeholder list and the
        /// Command parameters together. The caller's dictionary is changed, and Dictionary.Add
        /// throws if it already holds P1900_19_320.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            this.Command.Parameters.Clear();
            item.Add("P1900_19_320", "|" + this.Lang + "|");
            StringBuilder fields = new StringBuilder();
            StringBuilder parameters = new StringBuilder();
            this.PrepareParameters(fields, parameters, item);
            this.Command.CommandText = "INSERT INTO " + this.MapTable("O1900_19") + "(" + fields + ") VALUES(" + parameters + ")";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// First reads the row's current language list, then updates the columns in changes on the
        /// row with inner ID id. If Lang is missing from the list it is appended, so "|en|" with
        /// Lang "de" becomes "|en|de|".
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_19_311", this.MapType("P1900_19_311")).Value = id;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1900_19_320") + " FROM " + this.MapTable("O1900_19") + " WHERE " + this.MapColumn("P1900_19_311") + "=?";
            string langs = Convert.ToString(this.Command.ExecuteScalar());
            if (!langs.Contains("|" + this.Lang + "|"))
            {
                changes.Add("P1900_19_320", langs + this.Lang + "|");
            }
            StringBuilder query = new StringBuilder("UPDATE " + this.MapTable("O1900_19") + " SET ");
            // Clearing drops the id parameter left over from the lookup, so the SET values take
            // the first positions.
            this.Command.Parameters.Clear();
            this.PrepareParameters(query, changes);
            // The id is added after all SET parameters so that, by position, it binds to the
            // trailing WHERE placeholder.
            this.Command.Parameters.Add("@P1900_19_311", this.MapType("P1900_19_311")).Value = id;
            this.Command.CommandText = query + " WHERE " + this.MapColumn("P1900_19_311") + "=?";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by inner ID only; the Guid key is not accepted here.
        /// </summary>
        public void Delete(int id)
        {
            this.Command.CommandText = "DELETE FROM " + this.MapTable("O1900_19") + " WHERE " + this.MapColumn("P1900_19_311") + "=?";
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_19_311", this.MapType("P1900_19_311")).Value = id;
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows as a 13-column DataTable: ten columns come from the main table,
        /// aliased i, and three come from the joined tables, aliased o and od. The language filter
        /// is always applied and any caller condition is ANDed to it.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable table = new DataTable();
            table.Columns.Add("P1900_19_310", this.MapCSType("P1900_19_310"));
            table.Columns.Add("P1900_19_311", this.MapCSType("P1900_19_311"));
            table.Columns.Add("P1900_19_312", this.MapCSType("P1900_19_312"));
            table.Columns.Add("P1900_19_313", this.MapCSType("P1900_19_313"));
            table.Columns.Add("P1900_19_314", this.MapCSType("P1900_19_314"));
            table.Columns.Add("P1900_19_315", this.MapCSType("P1900_19_315"));
            table.Columns.Add("P1900_19_316", this.MapCSType("P1900_19_316"));
            table.Columns.Add("P1900_19_317", this.MapCSType("P1900_19_317"));
            table.Columns.Add("P1900_19_318", this.MapCSType("P1900_19_318"));
            table.Columns.Add("P1900_19_319", this.MapCSType("P1900_19_319"));
            table.Columns.Add("P1900_19_321", this.MapCSType("P1900_19_321"));
            table.Columns.Add("P1900_19_322", this.MapCSType("P1900_19_322"));
            table.Columns.Add("P1900_19_323", this.MapCSType("P1900_19_323"));
            this.Command.Parameters.Clear();
            // The two opening parentheses pair with the ")" ending each join, giving FROM ((table
            // AS i INNER JOIN ...) LEFT JOIN ...).
            string tables = "((";
            // The LEFT JOIN keeps rows without a match in O1900_10, so the od column can come back
            // null; the INNER JOIN drops rows without a match in O1900_9.
            string joins = " INNER JOIN " + this.MapTable("O1900_9") + " AS o ON o."
                + this.MapColumn("P1900_9_163") + "=i." + this.MapColumn("P1900_19_313") + ")"
                + " LEFT JOIN " + this.MapTable("O1900_10") + " AS od ON od." + this.MapColumn("P1900_10_188")
                + "=i." + this.MapColumn("P1900_19_314") + ")";
            StringBuilder append = new StringBuilder();
            // The caller's condition is wrapped in parentheses so its own OR clauses cannot escape
            // the language filter; ParseCondition then rewrites the built clause using the alias
            // "i".
            if (!string.IsNullOrEmpty(condition))
            {
                append.Append(" WHERE P1900_19_320 LIKE '%|" + this.Lang + "|%' AND ");
                append.Append("(" + condition + ")");
                this.ParseCondition(append, "i");
            }
            else
            {
                append.Append(" WHERE i." + this.MapColumn("P1900_19_320") + " LIKE '%|" + this.Lang + "|%'");
            }
            // Without a sort, rows come back by descending inner ID.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + this.ParseSort(sort, "i");
            else
                sort = " ORDER BY i." + this.MapColumn("P1900_19_311") + " DESC";
            StringBuilder query = new StringBuilder("SELECT");
            // Only rows up to the end of the requested page are fetched; page 3 with pageSize 20
            // gives TOP 60. No TOP is added when either value is zero or negative.
            if (page > 0 && pageSize > 0)
                query.Append(" TOP " + (page * pageSize));
            query.Append(" i." + this.MapColumn("P1900_19_310"));
            query.Append(",i." + this.MapColumn("P1900_19_311"));
            query.Append(",i." + this.MapColumn("P1900_19_312"));
            query.Append(",i." + this.MapColumn("P1900_19_313"));
            query.Append(",i." + this.MapColumn("P1900_19_314"));
            query.Append(",i." + this.MapColumn("P1900_19_315"));
            query.Append(",i." + this.MapColumn("P1900_19_316"));
            query.Append(",i." + this.MapColumn("P1900_19_317"));
            query.Append(",i." + this.MapColumn("P1900_19_318"));
            query.Append(",i." + this.MapColumn("P1900_19_319"));
            query.Append(",o." + this.MapColumn("P1900_9_165"));
            query.Append(",od." + this.MapColumn("P1900_10_194"));
            query.Append(",o." + this.MapColumn("P1900_9_166"));
            query.Append(" FROM " + tables + this.MapTable("O1900_19") + " AS i");
            query.Append(joins + append + sort);
            this.Command.CommandText = query.ToString();
            int i = 0;
            int counter = 0;
            // Number of leading rows to skip; page 3 with pageSize 20 skips 40 rows and keeps rows
            // 41 to 60.
            int startRow = (page - 1) * pageSize;
            this.DataReader = this.Command.ExecuteReader();
            while (this.DataReader.Read())
            {
                // pageSize -1 turns off both skipping and the limit, and since no TOP was added
                // either, every matching row is returned.
                if (pageSize != -1)
                {
                    if (i < startRow) { i++; continue; }
                    if (counter == pageSize) break;
                }
                DataRow row = table.NewRow();
                int j = 0;
                row["P1900_19_310"] = this.DataReader[j++];
                row["P1900_19_311"] = this.DataReader[j++];
                row["P1900_19_312"] = this.DataReader[j++];
                row["P1900_19_313"] = this.DataReader[j++];
                // Null Guids become Guid.Empty exactly as in Get; the joined columns below are
                // copied as they are, so the od column stays DBNull when the LEFT JOIN found no
                // match.
                row["P1900_19_314"] = (this.DataReader[j] == DBNull.Value ? Guid.Empty : this.DataReader[j]);
                j++;
                row["P1900_19_315"] = this.DataReader[j++];
                row["P1900_19_316"] = this.DataReader[j++];
                row["P1900_19_317"] = this.DataReader[j++];
                row["P1900_19_318"] = this.DataReader[j++];
                row["P1900_19_319"] = (this.DataReader[j] == DBNull.Value ? Guid.Empty : this.DataReader[j]);
                j++;
                row["P1900_19_321"] = this.DataReader[j++];
                row["P1900_19_322"] = this.DataReader[j++];
                row["P1900_19_323"] = this.DataReader[j++];
                table.Rows.Add(row);
                counter++;
            }
            this.DataReader.Close();
            return table;
        }

        /// <summary>
        /// Builds the same FROM, joins and WHERE as List, so the count matches the total that List
        /// pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            this.Command.Parameters.Clear();
            string tables = "((";
            string joins = " INNER JOIN " + this.MapTable("O1900_9") + " AS o ON o."
                + this.MapColumn("P1900_9_163") + "=i." + this.MapColumn("P1900_19_313") + ")"
                + " LEFT JOIN " + this.MapTable("O1900_10") + " AS od ON od." + this.MapColumn("P1900_10_188")
                + "=i." + this.MapColumn("P1900_19_314") + ")";
            StringBuilder append = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                append.Append(" WHERE P1900_19_320 LIKE '%|" + this.Lang + "|%' AND ");
                append.Append("(" + condition + ")");
                this.ParseCondition(append, "i");
            }
            else
            {
                append.Append(" WHERE i." + this.MapColumn("P1900_19_320") + " LIKE '%|" + this.Lang + "|%'");
            }
            // COUNT(*) needs no ORDER BY or TOP, so only the filter is reused.
            this.Command.CommandText = "SELECT COUNT(*) FROM "
                + tables + this.MapTable("O1900_19") + " AS i" + joins + append;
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
