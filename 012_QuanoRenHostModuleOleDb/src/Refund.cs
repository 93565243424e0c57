/*
 * Reads and writes rows of the table that MapTable("O1900_18") names through the inherited Command
 * and DataReader. Rows are keyed by the Guid column P1900_18_296 or the int column P1900_18_297.
 * Each method clears the parameters, builds SQL from MapColumn names, binds values to positional ?
 * markers and executes. Column P1900_18_306 keeps a pipe-delimited list of Lang values, seeded by
 * Add and extended by Modify. List and GetRecordCount filter on that list and join rows from
 * O1900_9 and O1900_10 to add three columns. DBNull in P1900_18_300 and P1900_18_305 is turned
 * into Guid.Empty on read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;

using QuanoRen.HostModule.Dal;

namespace QuanoRen.HostModule.OleDb
{
    public class Refund : OleDbBase, IRefund, IDalBase
    {
        /// <summary>
        /// Returns the int key of the row whose Guid column equals guid, or 0 when ExecuteScalar
        /// finds no row and yields null.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_18_296", MapType("P1900_18_296"))
                .Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1900_18_297")
                + " FROM " + MapTable("O1900_18") + " WHERE "
                + MapColumn("P1900_18_296") + "=?";
            var o = Command.ExecuteScalar();
            if (o == null)
                return 0;
            return (int)o;
        }
        /// <summary>
        /// Returns the Guid of the row whose int key equals id, or Guid.Empty when no row matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_18_297", MapType("P1900_18_297"))
                .Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_18_296")
                + " FROM " + MapTable("O1900_18") + " WHERE "
                + MapColumn("P1900_18_297") + "=?";
            var o = Command.ExecuteScalar();
            if (o == null)
                return Guid.Empty;
            return (Guid)o;
        }
        /// <summary>
        /// Fetches one row as a dictionary keyed by unmapped field names, or null when nothing
        /// matches. The select list order sets the ordinals read below.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            var item = new Dictionary<string, object>();
            var sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1900_18_296"));
            sb.Append("," + MapColumn("P1900_18_297"));
            sb.Append("," + MapColumn("P1900_18_298"));
            sb.Append("," + MapColumn("P1900_18_299"));
            sb.Append("," + MapColumn("P1900_18_300"));
            sb.Append("," + MapColumn("P1900_18_301"));
            sb.Append("," + MapColumn("P1900_18_302"));
            sb.Append("," + MapColumn("P1900_18_303"));
            sb.Append("," + MapColumn("P1900_18_304"));
            sb.Append("," + MapColumn("P1900_18_305"));
            sb.Append(" FROM " + MapTable("O1900_18"));
            // A Guid id matches P1900_18_296. Anything else, such as an int, is bound to
            // P1900_18_297.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1900_18_296") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_18_296", MapType("P1900_18_296")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1900_18_297") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1900_18_297", MapType("P1900_18_297")).Value = id;
            }
            Command.CommandText = sb.ToString();
            DataReader = Command.ExecuteReader();
            // Closing the reader on the empty path matters because OleDb permits one open reader
            // per connection.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int i = 0;
            item["P1900_18_296"] = DataReader[i++];
            item["P1900_18_297"] = DataReader[i++];
            item["P1900_18_298"] = DataReader[i++];
            item["P1900_18_299"] = DataReader[i++];
            // The ordinal is read twice in the conditional, so i is advanced on its own line. A
            // DBNull stored here comes back as Guid.Empty.
            item["P1900_18_300"] = DataReader[i] == DBNull.Value ? (object)Guid.Empty : DataReader[i];
            i++;
            item["P1900_18_301"] = DataReader[i++];
            item["P1900_18_302"] = DataReader[i++];
            item["P1900_18_303"] = DataReader[i++];
            item["P1900_18_304"] = DataReader[i++];
            // The same DBNull-to-Guid.Empty substitution applies to P1900_18_305.
            item["P1900_18_305"] = DataReader[i] == DBNull.Value ? (object)Guid.Empty : DataReader[i];
            i++;
            DataReader.Close();
            return item;
        }
        /// <summary>
        /// Inserts a row from item after adding P1900_18_306 as "|" + Lang + "|". The caller's
        /// dictionary is changed, and Add throws if the key is already present.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            item.Add("P1900_18_306", "|" + Lang + "|");
            StringBuilder col = new StringBuilder(), val = new StringBuilder();
            PrepareParameters(col, val, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1900_18") + "("
                + col + ") VALUES(" + val + ")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Updates the row with int key id, first reading its language list so that Lang can be
        /// appended when missing.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_18_297", MapType("P1900_18_297"))
                .Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1900_18_306")
                + " FROM " + MapTable("O1900_18") + " WHERE "
                + MapColumn("P1900_18_297") + "=?";
            string col = Convert.ToString(Command.ExecuteScalar());
            // "|de|" with Lang "fr" becomes "|de|fr|". If Lang is already present, changes is left
            // as given.
            if (!col.Contains("|" + Lang + "|"))
                changes.Add("P1900_18_306", col + Lang + "|");
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1900_18") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // The id goes in last because OleDb binds ? markers by position and the WHERE marker
            // follows the SET markers.
            Command.Parameters.Add("@P1900_18_297", MapType("P1900_18_297")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1900_18_297") + "=?";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Deletes by int key. The affected-row count is not checked.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1900_18") + " WHERE "
                + MapColumn("P1900_18_297") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_18_297", MapType("P1900_18_297"))
                .Value = id;
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns one page of rows read through joins, skipping earlier pages on the client after
        /// a TOP query.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable table = new DataTable();
            table.Columns.Add("P1900_18_296", MapCSType("P1900_18_296"));
            table.Columns.Add("P1900_18_297", MapCSType("P1900_18_297"));
            table.Columns.Add("P1900_18_298", MapCSType("P1900_18_298"));
            table.Columns.Add("P1900_18_299", MapCSType("P1900_18_299"));
            table.Columns.Add("P1900_18_300", MapCSType("P1900_18_300"));
            table.Columns.Add("P1900_18_301", MapCSType("P1900_18_301"));
            table.Columns.Add("P1900_18_302", MapCSType("P1900_18_302"));
            table.Columns.Add("P1900_18_303", MapCSType("P1900_18_303"));
            table.Columns.Add("P1900_18_304", MapCSType("P1900_18_304"));
            table.Columns.Add("P1900_18_305", MapCSType("P1900_18_305"));
            // These last three columns are filled from o.P1900_9_165, od.P1900_10_194 and
            // o.P1900_9_166, in that order, rather than from O1900_18.
            table.Columns.Add("P1900_18_307", MapCSType("P1900_18_307"));
            table.Columns.Add("P1900_18_308", MapCSType("P1900_18_308"));
            table.Columns.Add("P1900_18_309", MapCSType("P1900_18_309"));
            Command.Parameters.Clear();
            // open supplies the two opening parentheses that the ) ending each join closes,
            // nesting the FROM clause as ((i JOIN o) JOIN od).
            string open = "((";
            // The INNER JOIN drops refund rows with no O1900_9 row whose P1900_9_163 equals
            // i.P1900_18_299. The LEFT JOIN keeps rows with no O1900_10 match and leaves
            // P1900_18_308 as DBNull.
            string join = " INNER JOIN " + MapTable("O1900_9") + " AS o ON o."
                + MapColumn("P1900_9_163") + "=i."
                + MapColumn("P1900_18_299") + ")";
            join += " LEFT JOIN " + MapTable("O1900_10") + " AS od ON od.";
            join += MapColumn("P1900_10_188") + "=i.";
            join += MapColumn("P1900_18_300") + ")";
            StringBuilder cond = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                cond.Append(" WHERE P1900_18_306 LIKE '%|" + Lang + "|%' AND ");
                cond.Append("(" + condition + ")");
                // Passing alias "i" lets ParseCondition work against the refund table inside the
                // joined query.
                ParseCondition(cond, "i");
            }
            else
                cond.Append(" WHERE i." + MapColumn("P1900_18_306") + " LIKE '%|" + Lang + "|%'");
            if (!String.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "i");
            else
                sort = " ORDER BY i." + MapColumn("P1900_18_297") + " DESC";
            StringBuilder sb = new StringBuilder("SELECT");
            // Page 2 with pageSize 25 gives TOP 50. A non-positive page or pageSize adds no TOP.
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));
            sb.Append(" i." + MapColumn("P1900_18_296"));
            sb.Append(",i." + MapColumn("P1900_18_297"));
            sb.Append(",i." + MapColumn("P1900_18_298"));
            sb.Append(",i." + MapColumn("P1900_18_299"));
            sb.Append(",i." + MapColumn("P1900_18_300"));
            sb.Append(",i." + MapColumn("P1900_18_301"));
            sb.Append(",i." + MapColumn("P1900_18_302"));
            sb.Append(",i." + MapColumn("P1900_18_303"));
            sb.Append(",i." + MapColumn("P1900_18_304"));
            sb.Append(",i." + MapColumn("P1900_18_305"));
            sb.Append(",o." + MapColumn("P1900_9_165"));
            sb.Append(",od." + MapColumn("P1900_10_194"));
            sb.Append(",o." + MapColumn("P1900_9_166"));
            sb.Append(" FROM " + open + MapTable("O1900_18") + " AS i");
            sb.Append(join + cond + sort);
            Command.CommandText = sb.ToString();
            // start is (page - 1) * pageSize; for page 2 and size 25, rows 1 to 25 are skipped and
            // rows 26 to 50 kept.
            int row = 0, count = 0, start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 copies every returned row with no skip and no limit.
                if (pageSize != -1)
                {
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
                dr["P1900_18_296"] = DataReader[i++];
                dr["P1900_18_297"] = DataReader[i++];
                dr["P1900_18_298"] = DataReader[i++];
                dr["P1900_18_299"] = DataReader[i++];
                // DBNull in the two Guid columns is replaced with Guid.Empty, matching Get.
                dr["P1900_18_300"] = DataReader[i] == DBNull.Value ? (object)Guid.Empty : DataReader[i];
                i++;
                dr["P1900_18_301"] = DataReader[i++];
                dr["P1900_18_302"] = DataReader[i++];
                dr["P1900_18_303"] = DataReader[i++];
                dr["P1900_18_304"] = DataReader[i++];
                dr["P1900_18_305"] = DataReader[i] == DBNull.Value ? (object)Guid.Empty : DataReader[i];
                i++;
                // Ordinals 10 to 12 are the joined columns, appended after the ten refund columns.
                dr["P1900_18_307"] = DataReader[i++];
                dr["P1900_18_308"] = DataReader[i++];
                dr["P1900_18_309"] = DataReader[i++];
                table.Rows.Add(dr);
                count++;
            }
            DataReader.Close();
            return table;
        }
        /// <summary>
        /// Uses the same joins and language filter as List, so rows the INNER JOIN drops are not
        /// counted and the total matches List's pages.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            string open = "((";
            string join = " INNER JOIN " + MapTable("O1900_9") + " AS o ON o."
                + MapColumn("P1900_9_163") + "=i."
                + MapColumn("P1900_18_299") + ")";
            join += " LEFT JOIN " + MapTable("O1900_10") + " AS od ON od.";
            join += MapColumn("P1900_10_188") + "=i.";
            join += MapColumn("P1900_18_300") + ")";
            StringBuilder cond = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                cond.Append(" WHERE P1900_18_306 LIKE '%|" + Lang + "|%' AND ");
                cond.Append("(" + condition + ")");
                ParseCondition(cond, "i");
            }
            else
                cond.Append(" WHERE i." + MapColumn("P1900_18_306") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + open 
                + MapTable("O1900_18") + " AS i" + join + cond;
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
