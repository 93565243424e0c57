/*
 * Reads and writes rows of the table that MapTable("O1900_15") names, using the Command and
 * DataReader inherited from OleDbBase. Rows are keyed either by the Guid column P1900_15_253 or by
 * the int column P1900_15_254. Each method clears Command.Parameters, builds SQL text from
 * MapColumn names, binds values to ? markers and executes, so calls share that command state and
 * the reader must be closed before the next query. Column P1900_15_268 holds a pipe-delimited list
 * of Lang values: Add seeds it, Modify extends it, and List and GetRecordCount return only rows
 * whose list contains the current Lang.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;

using QuanoRen.HostModule.Dal;

namespace QuanoRen.HostModule.OleDb
{
    public class Invoice : OleDbBase, IInvoice, IDalBase
    {
        /// <summary>
        /// Turns a Guid into the int key by reading P1900_15_254 from the row whose P1900_15_253
        /// equals guid. It returns 0 when no row matches, because ExecuteScalar then yields null.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            // OleDb binds ? markers by position and not by parameter name, so this single
            // parameter fills the single marker in the WHERE clause.
            Command.Parameters.Add("@P1900_15_253", MapType("P1900_15_253"))
                .Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1900_15_254")
                + " FROM " + MapTable("O1900_15") + " WHERE "
                + MapColumn("P1900_15_253") + "=?";
            var o = Command.ExecuteScalar();
            if (o == null)
                return 0;
            return (int)o;
        }
        /// <summary>
        /// Reverse lookup: reads the Guid column of the row whose int key equals id. It returns
        /// Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_15_254", MapType("P1900_15_254"))
                .Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_15_253")
                + " FROM " + MapTable("O1900_15") + " WHERE "
                + MapColumn("P1900_15_254") + "=?";
            var o = Command.ExecuteScalar();
            if (o == null)
                return Guid.Empty;
            return (Guid)o;
        }
        /// <summary>
        /// Returns one row as a dictionary keyed by the unmapped field names, or null when nothing
        /// matches. A Guid id is matched against P1900_15_253, and any other value is bound to
        /// P1900_15_254, so an int 42 looks the row up by the int key.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            var item = new Dictionary<string, object>();
            // The order of this select list fixes the ordinals read below. P1900_15_269 sits
            // between 254 and 255 in both places, so a column added here must go in the same
            // position in the reads.
            var sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1900_15_253"));
            sb.Append("," + MapColumn("P1900_15_254"));
            sb.Append("," + MapColumn("P1900_15_269"));
            sb.Append("," + MapColumn("P1900_15_255"));
            sb.Append("," + MapColumn("P1900_15_256"));
            sb.Append("," + MapColumn("P1900_15_257"));
            sb.Append("," + MapColumn("P1900_15_258"));
            sb.Append("," + MapColumn("P1900_15_259"));
            sb.Append("," + MapColumn("P1900_15_260"));
            sb.Append("," + MapColumn("P1900_15_261"));
            sb.Append("," + MapColumn("P1900_15_262"));
            sb.Append("," + MapColumn("P1900_15_263"));
            sb.Append("," + MapColumn("P1900_15_264"));
            sb.Append("," + MapColumn("P1900_15_265"));
            sb.Append("," + MapColumn("P1900_15_266"));
            sb.Append("," + MapColumn("P1900_15_267"));
            sb.Append(" FROM " + MapTable("O1900_15"));
            if (id is Guid)
            {
                Command.CommandText = sb + " WHERE " + MapColumn("P1900_15_253") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_15_253", MapType("P1900_15_253"))
                    .Value = id;
            }
            else
            {
                Command.CommandText = sb + " WHERE " + MapColumn("P1900_15_254") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_15_254", MapType("P1900_15_254"))
                    .Value = id;
            }
            DataReader = Command.ExecuteReader();
            // HasRows is checked before Read so that an unmatched id closes the reader and returns
            // null. OleDb allows only one open reader per connection, so leaving it open would
            // block the next command.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int i = 0;
            // Values are copied by ordinal in select order, and DBNull values are stored as
            // DBNull.Value.
            item["P1900_15_253"] = DataReader[i++];
            item["P1900_15_254"] = DataReader[i++];
            item["P1900_15_269"] = DataReader[i++];
            item["P1900_15_255"] = DataReader[i++];
            item["P1900_15_256"] = DataReader[i++];
            item["P1900_15_257"] = DataReader[i++];
            item["P1900_15_258"] = DataReader[i++];
            item["P1900_15_259"] = DataReader[i++];
            item["P1900_15_260"] = DataReader[i++];
            item["P1900_15_261"] = DataReader[i++];
            item["P1900_15_262"] = DataReader[i++];
            item["P1900_15_263"] = DataReader[i++];
            item["P1900_15_264"] = DataReader[i++];
            item["P1900_15_265"] = DataReader[i++];
            item["P1900_15_266"] = DataReader[i++];
            item["P1900_15_267"] = DataReader[i++];
            DataReader.Close();
            return item;
        }
        /// <summary>
        /// Inserts a row built from item, first adding P1900_15_268 as "|" + Lang + "|"; with Lang
        /// "de" that is "|de|". The caller's dictionary is changed, and Dictionary.Add throws if it
        /// already holds P1900_15_268.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1900_15_268", "|" + Lang + "|");
            StringBuilder col = new StringBuilder(), val = new StringBuilder();
            // PrepareParameters fills the column list and the value list from item. They are
            // spliced into INSERT INTO table(col) VALUES(val).
            PrepareParameters(col, val, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1900_15") + "("
                + col + ") VALUES(" + val + ")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Updates the row whose int key is id with the given changes, and first makes sure that
        /// row's P1900_15_268 list contains Lang.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_15_254", MapType("P1900_15_254"))
                .Value = id;
            // This first query reads the current language list. Convert.ToString turns a null
            // result from ExecuteScalar into an empty string, so Contains below never sees null.
            Command.CommandText = "SELECT " + MapColumn("P1900_15_268")
                + " FROM " + MapTable("O1900_15") + " WHERE "
                + MapColumn("P1900_15_254") + "=?";
            string col = Convert.ToString(Command.ExecuteScalar());
            // Appends only when the code is missing: "|de|" with Lang "fr" becomes "|de|fr|",
            // while Lang "de" leaves it unchanged. This mutates changes, and Add throws if changes
            // already holds P1900_15_268.
            if (!col.Contains("|" + Lang + "|"))
                changes.Add("P1900_15_268", col + Lang + "|");
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1900_15") + " SET ");
            // Clearing again keeps the lookup's id parameter from sitting ahead of the SET
            // parameters, since binding is positional.
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // The id is added after PrepareParameters because the WHERE marker comes after every
            // SET marker in the statement text.
            Command.Parameters.Add("@P1900_15_254", MapType("P1900_15_254")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1900_15_254") + "=?";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Deletes by int key. CommandText is set before the parameters, but only their state at
        /// ExecuteNonQuery matters. The affected-row count is discarded, so an id with no row
        /// passes silently.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1900_15") + " WHERE "
                + MapColumn("P1900_15_254") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_15_254", MapType("P1900_15_254"))
                .Value = id;
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns one page of rows in a DataTable. It fetches the TOP rows up to the end of the
        /// wanted page, then skips the earlier pages on the client while reading.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Table columns carry the unmapped names, typed by MapCSType, in the same order as the
            // select list built below.
            DataTable table = new DataTable();
            table.Columns.Add("P1900_15_253", MapCSType("P1900_15_253"));
            table.Columns.Add("P1900_15_254", MapCSType("P1900_15_254"));
            table.Columns.Add("P1900_15_269", MapCSType("P1900_15_269"));
            table.Columns.Add("P1900_15_255", MapCSType("P1900_15_255"));
            table.Columns.Add("P1900_15_256", MapCSType("P1900_15_256"));
            table.Columns.Add("P1900_15_257", MapCSType("P1900_15_257"));
            table.Columns.Add("P1900_15_258", MapCSType("P1900_15_258"));
            table.Columns.Add("P1900_15_259", MapCSType("P1900_15_259"));
            table.Columns.Add("P1900_15_260", MapCSType("P1900_15_260"));
            table.Columns.Add("P1900_15_261", MapCSType("P1900_15_261"));
            table.Columns.Add("P1900_15_262", MapCSType("P1900_15_262"));
            table.Columns.Add("P1900_15_263", MapCSType("P1900_15_263"));
            table.Columns.Add("P1900_15_264", MapCSType("P1900_15_264"));
            table.Columns.Add("P1900_15_265", MapCSType("P1900_15_265"));
            table.Columns.Add("P1900_15_266", MapCSType("P1900_15_266"));
            table.Columns.Add("P1900_15_267", MapCSType("P1900_15_267"));
            Command.Parameters.Clear();
            StringBuilder cond = new StringBuilder();
            // A caller condition is wrapped in parentheses and ANDed after the language filter, so
            // an OR inside it cannot bypass that filter. ParseCondition then receives the whole
            // clause and an empty alias.
            if (!String.IsNullOrEmpty(condition))
            {
                cond.Append(" WHERE P1900_15_268 LIKE '%|" + Lang + "|%' AND ");
                cond.Append("(" + condition + ")");
                ParseCondition(cond, "");
            }
            else
                cond.Append(" WHERE " + MapColumn("P1900_15_268") + " LIKE '%|" + Lang + "|%'");
            // Without a sort, rows come newest-first by descending int key.
            if (!String.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1900_15_254") + " DESC";
            StringBuilder sb = new StringBuilder("SELECT");
            // Page 3 with pageSize 10 adds TOP 30. If page or pageSize is not positive, no TOP is
            // added and every matching row is read.
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));
            sb.Append(" " + MapColumn("P1900_15_253"));
            sb.Append("," + MapColumn("P1900_15_254"));
            sb.Append("," + MapColumn("P1900_15_269"));
            sb.Append("," + MapColumn("P1900_15_255"));
            sb.Append("," + MapColumn("P1900_15_256"));
            sb.Append("," + MapColumn("P1900_15_257"));
            sb.Append("," + MapColumn("P1900_15_258"));
            sb.Append("," + MapColumn("P1900_15_259"));
            sb.Append("," + MapColumn("P1900_15_260"));
            sb.Append("," + MapColumn("P1900_15_261"));
            sb.Append("," + MapColumn("P1900_15_262"));
            sb.Append("," + MapColumn("P1900_15_263"));
            sb.Append("," + MapColumn("P1900_15_264"));
            sb.Append("," + MapColumn("P1900_15_265"));
            sb.Append("," + MapColumn("P1900_15_266"));
            sb.Append("," + MapColumn("P1900_15_267"));
            sb.Append(" FROM " + MapTable("O1900_15"));
            sb.Append(cond + sort);
            Command.CommandText = sb.ToString();
            // start counts the rows to skip: for page 3 and size 10 it is 20, so rows 21 to 30 are
            // kept.
            int row = 0, count = 0, start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both the skip and the limit, so every row the query
                // returns is copied.
                if (pageSize != -1)
                {
                    // Skipped rows are still read through the reader. With pageSize 0 and page 1,
                    // start is 0 and count already equals pageSize, so the table comes back empty.
                    if (row < start)
                    {
                        row++;
                        continue;
                    }
                    else if (count == pageSize)
                        break;
                }
                DataRow dr = table.NewRow();
                int i = 0;
                dr["P1900_15_253"] = DataReader[i++];
                dr["P1900_15_254"] = DataReader[i++];
                dr["P1900_15_269"] = DataReader[i++];
                dr["P1900_15_255"] = DataReader[i++];
                dr["P1900_15_256"] = DataReader[i++];
                dr["P1900_15_257"] = DataReader[i++];
                dr["P1900_15_258"] = DataReader[i++];
                dr["P1900_15_259"] = DataReader[i++];
                dr["P1900_15_260"] = DataReader[i++];
                dr["P1900_15_261"] = DataReader[i++];
                dr["P1900_15_262"] = DataReader[i++];
                dr["P1900_15_263"] = DataReader[i++];
                dr["P1900_15_264"] = DataReader[i++];
                dr["P1900_15_265"] = DataReader[i++];
                dr["P1900_15_266"] = DataReader[i++];
                dr["P1900_15_267"] = DataReader[i++];
                table.Rows.Add(dr);
                count++;
            }
            DataReader.Close();
            return table;
        }
        /// <summary>
        /// Counts rows with the same language filter and condition that List uses, so the total
        /// matches the rows List pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder cond = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                cond.Append(" WHERE P1900_15_268 LIKE '%|" + Lang + "|%' AND ");
                cond.Append("(" + condition + ")");
                ParseCondition(cond, "");
            }
            else
                cond.Append(" WHERE " + MapColumn("P1900_15_268") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1900_15") + cond;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        /// <summary>
        /// Explicit interface implementation that forwards IDalBase.CheckRight to the inherited
        /// property.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
