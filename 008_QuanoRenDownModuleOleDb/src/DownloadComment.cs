/*
 * Data-access class for download comments in an OleDb store; it shares one Command and one
 * DataReader, and every query method clears and reuses them. Records can be reached by a Guid
 * column (P1894_16_170) or an int column (P1894_16_171), and each row keeps a pipe-delimited
 * language list in P1894_16_181. Add seeds that list with the current Lang and Modify appends Lang
 * when it is missing; List and GetRecordCount see only rows whose list contains Lang. Get and List
 * read twelve columns and leave out the language list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using QuanoRen.DownModule.Dal;

namespace QuanoRen.DownModule.OleDb
{
    public class DownloadComment : OleDbBase, IDownloadComment, IDalBase
    {
        /// <summary>
        /// Returns 0 when no row matches, because ExecuteScalar yields null for an empty result;
        /// GetGuidFromInnerID does the same with Guid.Empty.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            // OleDb binds parameters to the ? placeholders by position, so the order of the Add
            // calls matters and the name is only a label.
            Command.Parameters.Add("@P1894_16_170", MapType("P1894_16_170")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1894_16_171") + " FROM " + MapTable("O1894_16") + " WHERE " + MapColumn("P1894_16_170") + "=?";
            object value = Command.ExecuteScalar();
            if (value == null) return 0;
            return (int)value;
        }

        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_16_171", MapType("P1894_16_171")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_16_170") + " FROM " + MapTable("O1894_16") + " WHERE " + MapColumn("P1894_16_171") + "=?";
            object value = Command.ExecuteScalar();
            if (value == null) return Guid.Empty;
            return (Guid)value;
        }

        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // TOP 1 keeps the result to a single row.
            StringBuilder query = new StringBuilder("SELECT TOP 1");
            query.Append(" " + MapColumn("P1894_16_170"));
            query.Append("," + MapColumn("P1894_16_171"));
            query.Append("," + MapColumn("P1894_16_172"));
            query.Append("," + MapColumn("P1894_16_173"));
            query.Append("," + MapColumn("P1894_16_174"));
            query.Append("," + MapColumn("P1894_16_175"));
            query.Append("," + MapColumn("P1894_16_176"));
            query.Append("," + MapColumn("P1894_16_177"));
            query.Append("," + MapColumn("P1894_16_178"));
            query.Append("," + MapColumn("P1894_16_179"));
            query.Append("," + MapColumn("P1894_16_180"));
            query.Append("," + MapColumn("P1894_16_182"));
            query.Append(" FROM " + MapTable("O1894_16"));
            // A Guid id is matched against P1894_16_170; any other value is matched against
            // P1894_16_171.
            if (id is Guid)
            {
                query.Append(" WHERE " + MapColumn("P1894_16_170") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_16_170", MapType("P1894_16_170")).Value = id;
            }
            else
            {
                query.Append(" WHERE " + MapColumn("P1894_16_171") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_16_171", MapType("P1894_16_171")).Value = id;
            }
            Command.CommandText = query.ToString();
            DataReader = Command.ExecuteReader();
            // When no row matches, Get returns null rather than an empty dictionary; the reader is
            // closed first so the shared Command can run again.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // Values are read by position, so these keys must stay in the same order as the
            // columns appended to the SELECT above.
            int i = 0;
            item["P1894_16_170"] = DataReader[i++];
            item["P1894_16_171"] = DataReader[i++];
            item["P1894_16_172"] = DataReader[i++];
            item["P1894_16_173"] = DataReader[i++];
            item["P1894_16_174"] = DataReader[i++];
            item["P1894_16_175"] = DataReader[i++];
            item["P1894_16_176"] = DataReader[i++];
            item["P1894_16_177"] = DataReader[i++];
            item["P1894_16_178"] = DataReader[i++];
            item["P1894_16_179"] = DataReader[i++];
            item["P1894_16_180"] = DataReader[i++];
            item["P1894_16_182"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // Seeds the language list as |Lang|, e.g. |en|; Dictionary.Add throws if the caller
            // already supplied this key, and the caller's dictionary keeps the added entry.
            item.Add("P1894_16_181", "|" + Lang + "|");
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1894_16") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_16_171", MapType("P1894_16_171")).Value = id;
            // The language list is read first with its own id parameter, which is cleared again
            // before the update's parameters are prepared.
            Command.CommandText = "SELECT " + MapColumn("P1894_16_181") + " FROM " + MapTable("O1894_16") + " WHERE " + MapColumn("P1894_16_171") + "=?";
            string langs = Convert.ToString(Command.ExecuteScalar());
            // Example: a stored |en| edited with Lang fr becomes |en|fr|, so the row then appears
            // in the lists for both languages; if fr is already present, nothing is added.
            if (!langs.Contains("|" + Lang + "|")) changes.Add("P1894_16_181", langs + Lang + "|");
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1894_16") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // The id parameter is added after the SET parameters because its ? comes last in the
            // text, in the WHERE clause.
            Command.Parameters.Add("@P1894_16_171", MapType("P1894_16_171")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1894_16_171") + "=?";
            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1894_16") + " WHERE " + MapColumn("P1894_16_171") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_16_171", MapType("P1894_16_171")).Value = id;
            Command.ExecuteNonQuery();
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable items = new DataTable();
            items.Columns.Add("P1894_16_170", MapCSType("P1894_16_170"));
            items.Columns.Add("P1894_16_171", MapCSType("P1894_16_171"));
            items.Columns.Add("P1894_16_172", MapCSType("P1894_16_172"));
            items.Columns.Add("P1894_16_173", MapCSType("P1894_16_173"));
            items.Columns.Add("P1894_16_174", MapCSType("P1894_16_174"));
            items.Columns.Add("P1894_16_175", MapCSType("P1894_16_175"));
            items.Columns.Add("P1894_16_176", MapCSType("P1894_16_176"));
            items.Columns.Add("P1894_16_177", MapCSType("P1894_16_177"));
            items.Columns.Add("P1894_16_178", MapCSType("P1894_16_178"));
            items.Columns.Add("P1894_16_179", MapCSType("P1894_16_179"));
            items.Columns.Add("P1894_16_180", MapCSType("P1894_16_180"));
            items.Columns.Add("P1894_16_182", MapCSType("P1894_16_182"));
            Command.Parameters.Clear();
            StringBuilder cnd = new StringBuilder();
            // The language filter always applies; a caller's condition is ANDed with it inside
            // parentheses, which keeps any OR in the condition grouped under the language test.
            if (!string.IsNullOrEmpty(condition))
            {
                cnd.Append(" WHERE P1894_16_181 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd, "");
            }
            else
                cnd.Append(" WHERE " + MapColumn("P1894_16_181") + " LIKE '%|" + Lang + "|%'");
            // With no sort given, rows come in descending order of the int id.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1894_16_171") + " DESC";

            StringBuilder query = new StringBuilder("SELECT");
            // With a positive page and pageSize, only the rows up to the end of the wanted page
            // are fetched, and the loop below drops the earlier ones. Example: page 3 and pageSize
            // 10 give TOP 30 and offset 20, and rows 21 to 30 are kept.
            if (page > 0 && pageSize > 0)
                query.Append(" TOP " + page * pageSize);
            query.Append(" " + MapColumn("P1894_16_170"));
            query.Append("," + MapColumn("P1894_16_171"));
            query.Append("," + MapColumn("P1894_16_172"));
            query.Append("," + MapColumn("P1894_16_173"));
            query.Append("," + MapColumn("P1894_16_174"));
            query.Append("," + MapColumn("P1894_16_175"));
            query.Append("," + MapColumn("P1894_16_176"));
            query.Append("," + MapColumn("P1894_16_177"));
            query.Append("," + MapColumn("P1894_16_178"));
            query.Append("," + MapColumn("P1894_16_179"));
            query.Append("," + MapColumn("P1894_16_180"));
            query.Append("," + MapColumn("P1894_16_182"));
            query.Append(" FROM " + MapTable("O1894_16"));
            query.Append(cnd + sort);
            Command.CommandText = query.ToString();

            int listIndex = 0;
            int readCount = 0;
            int offset = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 turns paging off: no TOP is added and every row is read. With page 0
                // and a positive pageSize the offset is negative, so nothing is skipped and the
                // first pageSize rows are returned.
                if (pageSize != -1)
                {
                    if (listIndex < offset)
                    {
                        listIndex++;
                        continue;
                    }
                    // Stops once a full page has been copied; a pageSize of 0 therefore yields an
                    // empty table.
                    if (readCount == pageSize)
                        break;
                }
                DataRow row = items.NewRow();
                int i = 0;
                row["P1894_16_170"] = DataReader[i++];
                row["P1894_16_171"] = DataReader[i++];
                row["P1894_16_172"] = DataReader[i++];
                row["P1894_16_173"] = DataReader[i++];
                row["P1894_16_174"] = DataReader[i++];
                row["P1894_16_175"] = DataReader[i++];
                row["P1894_16_176"] = DataReader[i++];
                row["P1894_16_177"] = DataReader[i++];
                row["P1894_16_178"] = DataReader[i++];
                row["P1894_16_179"] = DataReader[i++];
                row["P1894_16_180"] = DataReader[i++];
                row["P1894_16_182"] = DataReader[i++];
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
                cnd.Append(" WHERE P1894_16_181 LIKE '%|" + Lang + "|%' AND ");
                cnd.Append("(" + condition + ")");
                ParseCondition(cnd, "");
            }
            else
                cnd.Append(" WHERE " + MapColumn("P1894_16_181") + " LIKE '%|" + Lang + "|%'");
            // Uses the same language filter and condition as List, so the count matches the rows
            // that List pages through.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_16") + cnd;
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
