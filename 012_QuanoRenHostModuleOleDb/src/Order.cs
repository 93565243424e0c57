/*
 * Reads and writes rows of the O1900_9 table through the Command and DataReader inherited from
 * OleDbBase. Each row can be reached by a Guid column (P1900_9_163) or an int column
 * (P1900_9_164). Every method clears the shared parameter collection, adds its own values and
 * builds SQL from MapColumn and MapTable names with positional ? placeholders, so parameters must
 * be added in placeholder order and calls on one instance must not overlap. Column P1900_9_184
 * holds a list of language markers such as |zh|en|. Add writes the current Lang, Modify appends it
 * when missing, and List and GetRecordCount only see rows whose list contains it.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using QuanoRen.HostModule.Dal;

namespace QuanoRen.HostModule.OleDb
{
    /// <summary>
    /// 订单（续费与升级）
    /// </summary>
    public partial class Order : OleDbBase, IOrder, IDalBase
    {
        /// <summary>
        /// Looks up the int key for a Guid key. ExecuteScalar yields null when no row matches, and
        /// that is returned as 0.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_9_163", this.MapType("P1900_9_163")).Value = guid;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1900_9_164") + " FROM " + this.MapTable("O1900_9") + " WHERE " + this.MapColumn("P1900_9_163") + "=?";
            object result = this.Command.ExecuteScalar();
            if (result == null)
                return 0;
            return (int)result;
        }

        /// <summary>
        /// Reverse of GetInnerIDFromGuid: takes the int key as an object and returns the Guid
        /// column, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_9_164", this.MapType("P1900_9_164")).Value = id;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1900_9_163") + " FROM " + this.MapTable("O1900_9") + " WHERE " + this.MapColumn("P1900_9_164") + "=?";
            object result = this.Command.ExecuteScalar();
            if (result == null)
                return Guid.Empty;
            return (Guid)result;
        }

        /// <summary>
        /// Returns one row as a dictionary keyed by the logical column names, or null when nothing
        /// matches. A Guid id is matched against P1900_9_163 and any other value against
        /// P1900_9_164, so Get(42) filters on the int key.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The column list skips P1900_9_184, so the language list never reaches callers. The
            // order here must match the index order used when reading the row below.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + this.MapColumn("P1900_9_163"));
            sb.Append("," + this.MapColumn("P1900_9_164"));
            sb.Append("," + this.MapColumn("P1900_9_165"));
            sb.Append("," + this.MapColumn("P1900_9_166"));
            sb.Append("," + this.MapColumn("P1900_9_167"));
            sb.Append("," + this.MapColumn("P1900_9_168"));
            sb.Append("," + this.MapColumn("P1900_9_169"));
            sb.Append("," + this.MapColumn("P1900_9_170"));
            sb.Append("," + this.MapColumn("P1900_9_171"));
            sb.Append("," + this.MapColumn("P1900_9_172"));
            sb.Append("," + this.MapColumn("P1900_9_173"));
            sb.Append("," + this.MapColumn("P1900_9_174"));
            sb.Append("," + this.MapColumn("P1900_9_175"));
            sb.Append("," + this.MapColumn("P1900_9_176"));
            sb.Append("," + this.MapColumn("P1900_9_177"));
            sb.Append("," + this.MapColumn("P1900_9_178"));
            sb.Append("," + this.MapColumn("P1900_9_179"));
            sb.Append("," + this.MapColumn("P1900_9_180"));
            sb.Append("," + this.MapColumn("P1900_9_181"));
            sb.Append("," + this.MapColumn("P1900_9_182"));
            sb.Append("," + this.MapColumn("P1900_9_183"));
            sb.Append("," + this.MapColumn("P1900_9_185"));
            sb.Append("," + this.MapColumn("P1900_9_186"));
            sb.Append("," + this.MapColumn("P1900_9_187"));
            sb.Append(" FROM " + this.MapTable("O1900_9"));
            if (id is Guid)
            {
                this.Command.CommandText = sb + " WHERE " + this.MapColumn("P1900_9_163") + "=?";
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_9_163", this.MapType("P1900_9_163")).Value = id;
            }
            else
            {
                this.Command.CommandText = sb + " WHERE " + this.MapColumn("P1900_9_164") + "=?";
                this.Command.Parameters.Clear();
                this.Command.Parameters.Add("@P1900_9_164", this.MapType("P1900_9_164")).Value = id;
            }
            this.DataReader = this.Command.ExecuteReader();
            // With no row, the reader is closed before returning null, so the shared DataReader is
            // not left open for the next command.
            if (!this.DataReader.HasRows)
            {
                this.DataReader.Close();
                return null;
            }
            this.DataReader.Read();
            // i walks the reader positions in SELECT order. Adding a column to one list but not
            // the other would shift every value after it.
            int i = 0;
            item["P1900_9_163"] = this.DataReader[i++];
            item["P1900_9_164"] = this.DataReader[i++];
            item["P1900_9_165"] = this.DataReader[i++];
            item["P1900_9_166"] = this.DataReader[i++];
            item["P1900_9_167"] = this.DataReader[i++];
            item["P1900_9_168"] = this.DataReader[i++];
            item["P1900_9_169"] = this.DataReader[i++];
            item["P1900_9_170"] = this.DataReader[i++];
            item["P1900_9_171"] = this.DataReader[i++];
            item["P1900_9_172"] = this.DataReader[i++];
            item["P1900_9_173"] = this.DataReader[i++];
            item["P1900_9_174"] = this.DataReader[i++];
            item["P1900_9_175"] = this.DataReader[i++];
            item["P1900_9_176"] = this.DataReader[i++];
            item["P1900_9_177"] = this.DataReader[i++];
            item["P1900_9_178"] = this.DataReader[i++];
            item["P1900_9_179"] = this.DataReader[i++];
            item["P1900_9_180"] = this.DataReader[i++];
            item["P1900_9_181"] = this.DataReader[i++];
            item["P1900_9_182"] = this.DataReader[i++];
            item["P1900_9_183"] = this.DataReader[i++];
            item["P1900_9_185"] = this.DataReader[i++];
            item["P1900_9_186"] = this.DataReader[i++];
            item["P1900_9_187"] = this.DataReader[i++];
            this.DataReader.Close();
            return item;
        }

        /// <summary>
        /// Inserts item as a new row after adding the language list for the current Lang, e.g. |en|
        /// when Lang is en. The caller's dictionary is changed, and Dictionary.Add throws if it
        /// already holds P1900_9_184.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            this.Command.Parameters.Clear();
            item.Add("P1900_9_184", "|" + this.Lang + "|");
            StringBuilder fields = new StringBuilder();
            StringBuilder parameters = new StringBuilder();
            // The column names and placeholders come from what PrepareParameters writes into the
            // two builders from item.
            this.PrepareParameters(fields, parameters, item);
            this.Command.CommandText = "INSERT INTO " + this.MapTable("O1900_9") + "(" + fields + ") VALUES(" + parameters + ")";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Applies changes to the row with int key id, first making sure that row's language list
        /// includes the current Lang.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_9_164", this.MapType("P1900_9_164")).Value = id;
            this.Command.CommandText = "SELECT " + this.MapColumn("P1900_9_184") + " FROM " + this.MapTable("O1900_9") + " WHERE " + this.MapColumn("P1900_9_164") + "=?";
            // Convert.ToString turns a DBNull or missing value into a string instead of throwing,
            // so the Contains test below can run.
            string langs = Convert.ToString(this.Command.ExecuteScalar());
            // Example: a stored list |zh| with Lang en becomes |zh|en|; when en is already listed,
            // nothing is added. changes gains the key, so the caller's dictionary is altered, and
            // a caller-supplied P1900_9_184 makes Add throw.
            if (!langs.Contains("|" + this.Lang + "|"))
            {
                changes.Add("P1900_9_184", langs + this.Lang + "|");
            }
            StringBuilder query = new StringBuilder("UPDATE " + this.MapTable("O1900_9") + " SET ");
            // Clearing again drops the id bound for the SELECT. Left in place, it would sit ahead
            // of the SET values and bind to the first placeholder.
            this.Command.Parameters.Clear();
            this.PrepareParameters(query, changes);
            // The id goes last because its ? is the last placeholder, after every SET placeholder
            // that PrepareParameters wrote.
            this.Command.Parameters.Add("@P1900_9_164", this.MapType("P1900_9_164")).Value = id;
            this.Command.CommandText = query + " WHERE " + this.MapColumn("P1900_9_164") + "=?";
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by the int key only. The language list is not consulted, so the row goes for
        /// every language.
        /// </summary>
        public void Delete(int id)
        {
            this.Command.CommandText = "DELETE FROM " + this.MapTable("O1900_9") + " WHERE " + this.MapColumn("P1900_9_164") + "=?";
            this.Command.Parameters.Clear();
            this.Command.Parameters.Add("@P1900_9_164", this.MapType("P1900_9_164")).Value = id;
            this.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows for the current Lang as a DataTable whose columns follow the
        /// Get column list; pageSize -1 returns every matching row.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable table = new DataTable();
            table.Columns.Add("P1900_9_163", this.MapCSType("P1900_9_163"));
            table.Columns.Add("P1900_9_164", this.MapCSType("P1900_9_164"));
            table.Columns.Add("P1900_9_165", this.MapCSType("P1900_9_165"));
            table.Columns.Add("P1900_9_166", this.MapCSType("P1900_9_166"));
            table.Columns.Add("P1900_9_167", this.MapCSType("P1900_9_167"));
            table.Columns.Add("P1900_9_168", this.MapCSType("P1900_9_168"));
            table.Columns.Add("P1900_9_169", this.MapCSType("P1900_9_169"));
            table.Columns.Add("P1900_9_170", this.MapCSType("P1900_9_170"));
            table.Columns.Add("P1900_9_171", this.MapCSType("P1900_9_171"));
            table.Columns.Add("P1900_9_172", this.MapCSType("P1900_9_172"));
            table.Columns.Add("P1900_9_173", this.MapCSType("P1900_9_173"));
            table.Columns.Add("P1900_9_174", this.MapCSType("P1900_9_174"));
            table.Columns.Add("P1900_9_175", this.MapCSType("P1900_9_175"));
            table.Columns.Add("P1900_9_176", this.MapCSType("P1900_9_176"));
            table.Columns.Add("P1900_9_177", this.MapCSType("P1900_9_177"));
            table.Columns.Add("P1900_9_178", this.MapCSType("P1900_9_178"));
            table.Columns.Add("P1900_9_179", this.MapCSType("P1900_9_179"));
            table.Columns.Add("P1900_9_180", this.MapCSType("P1900_9_180"));
            table.Columns.Add("P1900_9_181", this.MapCSType("P1900_9_181"));
            table.Columns.Add("P1900_9_182", this.MapCSType("P1900_9_182"));
            table.Columns.Add("P1900_9_183", this.MapCSType("P1900_9_183"));
            table.Columns.Add("P1900_9_185", this.MapCSType("P1900_9_185"));
            table.Columns.Add("P1900_9_186", this.MapCSType("P1900_9_186"));
            table.Columns.Add("P1900_9_187", this.MapCSType("P1900_9_187"));
            this.Command.Parameters.Clear();
            StringBuilder append = new StringBuilder();
            // A caller condition is wrapped in parentheses and joined to the language filter with
            // AND, and ParseCondition then works on the whole builder, language clause included.
            // In this branch the column is written as P1900_9_184 rather than through MapColumn.
            if (!string.IsNullOrEmpty(condition))
            {
                append.Append(" WHERE P1900_9_184 LIKE '%|" + this.Lang + "|%' AND ");
                append.Append("(" + condition + ")");
                this.ParseCondition(append, "");
            }
            else
            {
                append.Append(" WHERE " + this.MapColumn("P1900_9_184") + " LIKE '%|" + this.Lang + "|%'");
            }
            // Without a sort, the highest int keys come first.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + this.ParseSort(sort, "");
            else
                sort = " ORDER BY " + this.MapColumn("P1900_9_164") + " DESC";
            StringBuilder query = new StringBuilder("SELECT");
            // TOP only limits the query to the rows up to the end of the wanted page; earlier
            // pages are skipped in the loop below. Page 3 with pageSize 10 asks for TOP 30.
            if (page > 0 && pageSize > 0)
                query.Append(" TOP " + (page * pageSize));
            query.Append(" " + this.MapColumn("P1900_9_163"));
            query.Append("," + this.MapColumn("P1900_9_164"));
            query.Append("," + this.MapColumn("P1900_9_165"));
            query.Append("," + this.MapColumn("P1900_9_166"));
            query.Append("," + this.MapColumn("P1900_9_167"));
            query.Append("," + this.MapColumn("P1900_9_168"));
            query.Append("," + this.MapColumn("P1900_9_169"));
            query.Append("," + this.MapColumn("P1900_9_170"));
            query.Append("," + this.MapColumn("P1900_9_171"));
            query.Append("," + this.MapColumn("P1900_9_172"));
            query.Append("," + this.MapColumn("P1900_9_173"));
            query.Append("," + this.MapColumn("P1900_9_174"));
            query.Append("," + this.MapColumn("P1900_9_175"));
            query.Append("," + this.MapColumn("P1900_9_176"));
            query.Append("," + this.MapColumn("P1900_9_177"));
            query.Append("," + this.MapColumn("P1900_9_178"));
            query.Append("," + this.MapColumn("P1900_9_179"));
            query.Append("," + this.MapColumn("P1900_9_180"));
            query.Append("," + this.MapColumn("P1900_9_181"));
            query.Append("," + this.MapColumn("P1900_9_182"));
            query.Append("," + this.MapColumn("P1900_9_183"));
            query.Append("," + this.MapColumn("P1900_9_185"));
            query.Append("," + this.MapColumn("P1900_9_186"));
            query.Append("," + this.MapColumn("P1900_9_187"));
            query.Append(" FROM " + this.MapTable("O1900_9"));
            query.Append(append + sort);
            this.Command.CommandText = query.ToString();
            int i = 0;
            int counter = 0;
            // Continuing the example, startRow is 20: the first 20 rows read are skipped, the next
            // 10 are copied, and counter reaching 10 stops the loop. With page 0, no TOP is added
            // and startRow is negative, so the first pageSize rows are returned.
            int startRow = (page - 1) * pageSize;
            this.DataReader = this.Command.ExecuteReader();
            while (this.DataReader.Read())
            {
                // pageSize -1 turns off both the skip and the stop, so every row the query returns
                // is copied.
                if (pageSize != -1)
                {
                    if (i < startRow) { i++; continue; }
                    if (counter == pageSize) break;
                }
                DataRow row = table.NewRow();
                int j = 0;
                row["P1900_9_163"] = this.DataReader[j++];
                row["P1900_9_164"] = this.DataReader[j++];
                row["P1900_9_165"] = this.DataReader[j++];
                row["P1900_9_166"] = this.DataReader[j++];
                row["P1900_9_167"] = this.DataReader[j++];
                row["P1900_9_168"] = this.DataReader[j++];
                row["P1900_9_169"] = this.DataReader[j++];
                row["P1900_9_170"] = this.DataReader[j++];
                row["P1900_9_171"] = this.DataReader[j++];
                row["P1900_9_172"] = this.DataReader[j++];
                row["P1900_9_173"] = this.DataReader[j++];
                row["P1900_9_174"] = this.DataReader[j++];
                row["P1900_9_175"] = this.DataReader[j++];
                row["P1900_9_176"] = this.DataReader[j++];
                row["P1900_9_177"] = this.DataReader[j++];
                row["P1900_9_178"] = this.DataReader[j++];
                row["P1900_9_179"] = this.DataReader[j++];
                row["P1900_9_180"] = this.DataReader[j++];
                row["P1900_9_181"] = this.DataReader[j++];
                row["P1900_9_182"] = this.DataReader[j++];
                row["P1900_9_183"] = this.DataReader[j++];
                row["P1900_9_185"] = this.DataReader[j++];
                row["P1900_9_186"] = this.DataReader[j++];
                row["P1900_9_187"] = this.DataReader[j++];
                table.Rows.Add(row);
                counter++;
            }
            this.DataReader.Close();
            return table;
        }

        /// <summary>
        /// Counts with the same WHERE text that List builds, so the total matches the rows List
        /// pages through for the current Lang.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            this.Command.Parameters.Clear();
            StringBuilder append = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                append.Append(" WHERE P1900_9_184 LIKE '%|" + this.Lang + "|%' AND ");
                append.Append("(" + condition + ")");
                this.ParseCondition(append, "");
            }
            else
            {
                append.Append(" WHERE " + this.MapColumn("P1900_9_184") + " LIKE '%|" + this.Lang + "|%'");
            }
            this.Command.CommandText = "SELECT COUNT(*) FROM " + this.MapTable("O1900_9") + append;
            return Convert.ToInt32(this.Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit IDalBase implementation that forwards to the CheckRight of OleDbBase, so
        /// callers holding the interface read and set the base value.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
