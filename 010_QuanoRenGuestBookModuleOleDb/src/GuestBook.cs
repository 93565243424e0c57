/*
 * Reads and writes rows of the table mapped from O2401_1 through the inherited Command and
 * DataReader, which every method reuses. Each method clears or replaces Command's parameters and
 * text before executing, so no state carries over between calls except the reader, which each
 * reading method closes itself. Records are exchanged as dictionaries keyed by the unmapped names
 * P2401_1_*, while SQL uses the names from MapColumn and MapTable. Every write stamps or extends
 * the P2401_1_17 tag with "|" + Lang + "|", and List and GetRecordCount only see rows whose tag
 * contains it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Web;

using QuanoRen.GuestBookModule.Dal;
using QuanoRen.Base;

namespace QuanoRen.GuestBookModule.OleDb
{
    public class GuestBook : OleDbBase, IGuestBook, IDalBase
    {

		/// <summary>
		/// Looks up the P2401_1_2 value of the row whose P2401_1_1 equals guid, returning 0 when
		/// ExecuteScalar finds no row.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
			Command.Parameters.Add("@P2401_1_1", MapType("P2401_1_1")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2401_1_2") + " FROM " + MapTable("O2401_1") + " WHERE " + MapColumn("P2401_1_1") + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
                return 0;
            return (int)o;
        }
		
		/// <summary>
		/// Reverse of GetInnerIDFromGuid: returns the P2401_1_1 value for the row with the given
		/// P2401_1_2, or Guid.Empty when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
        {
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2401_1_2", MapType("P2401_1_2")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2401_1_1") + " FROM " + MapTable("O2401_1") + " WHERE " + MapColumn("P2401_1_2") + "=@P2401_1_2";
            object o = Command.ExecuteScalar();
            if (o == null)
                return Guid.Empty;
            return (Guid)o;
        }

        /// <summary>
        /// Loads one row as a dictionary, or returns null when no row matches; id chooses the key
        /// column by its runtime type.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> record = new Dictionary<string, object>();
            // The column order in this SELECT must match the reader indexes read below one for
            // one; for example P2401_1_36 sits between _6 and _8, and _8 comes before _7.
            StringBuilder sqlBuilder = new StringBuilder("SELECT TOP 1");
            sqlBuilder.Append(" " + MapColumn("P2401_1_1"));
sqlBuilder.Append("," + MapColumn("P2401_1_2"));
sqlBuilder.Append("," + MapColumn("P2401_1_3"));
sqlBuilder.Append("," + MapColumn("P2401_1_4"));
sqlBuilder.Append("," + MapColumn("P2401_1_5"));
sqlBuilder.Append("," + MapColumn("P2401_1_6"));
sqlBuilder.Append("," + MapColumn("P2401_1_36"));
sqlBuilder.Append("," + MapColumn("P2401_1_8"));
sqlBuilder.Append("," + MapColumn("P2401_1_7"));
sqlBuilder.Append("," + MapColumn("P2401_1_9"));
sqlBuilder.Append("," + MapColumn("P2401_1_10"));
sqlBuilder.Append("," + MapColumn("P2401_1_11"));
sqlBuilder.Append("," + MapColumn("P2401_1_12"));
sqlBuilder.Append("," + MapColumn("P2401_1_13"));
sqlBuilder.Append("," + MapColumn("P2401_1_14"));
sqlBuilder.Append("," + MapColumn("P2401_1_37"));
sqlBuilder.Append("," + MapColumn("P2401_1_15"));
sqlBuilder.Append("," + MapColumn("P2401_1_32"));
sqlBuilder.Append("," + MapColumn("P2401_1_33"));
sqlBuilder.Append("," + MapColumn("P2401_1_34"));
sqlBuilder.Append("," + MapColumn("P2401_1_35"));
sqlBuilder.Append("," + MapColumn("P2401_1_16"));
            sqlBuilder.Append(" FROM " + MapTable("O2401_1"));

            // A Guid argument matches on P2401_1_1; anything else, such as a boxed int, matches on
            // P2401_1_2.
            if (id is Guid)
            {
				Command.CommandText = sqlBuilder + " WHERE " + MapColumn("P2401_1_1") + "=@P2401_1_1";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2401_1_1", MapType("P2401_1_1")).Value = id;
            }
            else
            {
				Command.CommandText = sqlBuilder + " WHERE " + MapColumn("P2401_1_2") + "=@P2401_1_2";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2401_1_2", MapType("P2401_1_2")).Value = id;
            }
            DataReader = Command.ExecuteReader();
			// The reader is closed before the early return so the shared Command can run again.
			if (!DataReader.HasRows)
			{
            	DataReader.Close();
				return null;
			}
            DataReader.Read();
            int i = 0;
            record["P2401_1_1"] = DataReader[i++];
record["P2401_1_2"] = DataReader[i++];
record["P2401_1_3"] = DataReader[i++];
record["P2401_1_4"] = DataReader[i++];
record["P2401_1_5"] = DataReader[i++];
record["P2401_1_6"] = DataReader[i++];
record["P2401_1_36"] = DataReader[i++];
record["P2401_1_8"] = DataReader[i++];
record["P2401_1_7"] = DataReader[i++];
record["P2401_1_9"] = DataReader[i++];
record["P2401_1_10"] = DataReader[i++];
record["P2401_1_11"] = DataReader[i++];
record["P2401_1_12"] = DataReader[i++];
record["P2401_1_13"] = DataReader[i++];
record["P2401_1_14"] = DataReader[i++];
record["P2401_1_37"] = DataReader[i++];
// A database NULL in P2401_1_15, _33 or _35 becomes Guid.Empty, so callers get a Guid instead of
// DBNull in those three slots.
record["P2401_1_15"] = DataReader[i]==DBNull.Value?System.Guid.Empty:DataReader[i];i++;
record["P2401_1_32"] = DataReader[i++];
record["P2401_1_33"] = DataReader[i]==DBNull.Value?System.Guid.Empty:DataReader[i];i++;
record["P2401_1_34"] = DataReader[i++];
record["P2401_1_35"] = DataReader[i]==DBNull.Value?System.Guid.Empty:DataReader[i];i++;
record["P2401_1_16"] = DataReader[i++];
            DataReader.Close();
            return record;
        }

        /// <summary>
        /// Inserts a row built from item; the dictionary passed in is changed, because the
        /// P2401_1_17 tag is added to it.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
			// Dictionary.Add throws if the caller already put P2401_1_17 in item.
			item.Add("P2401_1_17",("|" + Lang + "|"));
            StringBuilder fields = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(fields, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2401_1") + "(" + fields + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row with P2401_1_2 = id from changes, first making sure its P2401_1_17 tag
        /// includes the current Lang.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
			Command.Parameters.Add("@P2401_1_2", MapType("P2401_1_2")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2401_1_17") + " FROM " + MapTable("O2401_1") + " WHERE " + MapColumn("P2401_1_2") + "=@P2401_1_2";
			// For a stored tag "|ab|" and Lang "cd", the check fails and the new tag is "|ab|cd|";
			// if it already contains "|cd|", the tag is left out of changes.
			String lang = Convert.ToString(Command.ExecuteScalar());
			if(!lang.Contains('|'+Lang+'|'))
				changes.Add("P2401_1_17",(lang+Lang+'|'));
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O2401_1") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
			// OleDb binds parameters by position, so the id is added after the SET parameters to
			// line up with the WHERE placeholder that follows them.
			Command.Parameters.Add("@P2401_1_2", MapType("P2401_1_2")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P2401_1_2") + "=@P2401_1_2";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the row whose P2401_1_2 equals id.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O2401_1") + " WHERE " + MapColumn("P2401_1_2") + "=@P2401_1_2";
            Command.Parameters.Clear();
			Command.Parameters.Add("@P2401_1_2", MapType("P2401_1_2")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows tagged with the current Lang, in a DataTable whose columns use
        /// the unmapped names and follow the same order as Get.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
			DataTable table = new DataTable();
			table.Columns.Add("P2401_1_1", MapCSType("P2401_1_1"));
table.Columns.Add("P2401_1_2", MapCSType("P2401_1_2"));
table.Columns.Add("P2401_1_3", MapCSType("P2401_1_3"));
table.Columns.Add("P2401_1_4", MapCSType("P2401_1_4"));
table.Columns.Add("P2401_1_5", MapCSType("P2401_1_5"));
table.Columns.Add("P2401_1_6", MapCSType("P2401_1_6"));
table.Columns.Add("P2401_1_36", MapCSType("P2401_1_36"));
table.Columns.Add("P2401_1_8", MapCSType("P2401_1_8"));
table.Columns.Add("P2401_1_7", MapCSType("P2401_1_7"));
table.Columns.Add("P2401_1_9", MapCSType("P2401_1_9"));
table.Columns.Add("P2401_1_10", MapCSType("P2401_1_10"));
table.Columns.Add("P2401_1_11", MapCSType("P2401_1_11"));
table.Columns.Add("P2401_1_12", MapCSType("P2401_1_12"));
table.Columns.Add("P2401_1_13", MapCSType("P2401_1_13"));
table.Columns.Add("P2401_1_14", MapCSType("P2401_1_14"));
table.Columns.Add("P2401_1_37", MapCSType("P2401_1_37"));
table.Columns.Add("P2401_1_15", MapCSType("P2401_1_15"));
table.Columns.Add("P2401_1_32", MapCSType("P2401_1_32"));
table.Columns.Add("P2401_1_33", MapCSType("P2401_1_33"));
table.Columns.Add("P2401_1_34", MapCSType("P2401_1_34"));
table.Columns.Add("P2401_1_35", MapCSType("P2401_1_35"));
table.Columns.Add("P2401_1_16", MapCSType("P2401_1_16"));
            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();
			// The Lang tag filter is always applied; a caller condition is ANDed inside
			// parentheses and the combined clause is passed to ParseCondition.
			if (!string.IsNullOrEmpty(condition))
            {
				sb.Append(" WHERE P2401_1_17 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb);
            }
            else
			{
				sb.Append(" WHERE "+MapColumn("P2401_1_17")+" LIKE '%|"+Lang+"|%'");
			}
            // With no sort given, rows come newest first by P2401_1_2 descending.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort);
            else
                sort = " ORDER BY " + MapColumn("P2401_1_2") + " DESC";
			StringBuilder sql = new StringBuilder("SELECT");
            // TOP limits the fetch to the rows up to the end of the requested page: page 3 with
            // pageSize 10 asks for 30 rows.
            if (page > 0 && pageSize > 0)
                sql.Append(" TOP " + (page * pageSize));
            sql.Append(" " + MapColumn("P2401_1_1"));
sql.Append("," + MapColumn("P2401_1_2"));
sql.Append("," + MapColumn("P2401_1_3"));
sql.Append("," + MapColumn("P2401_1_4"));
sql.Append("," + MapColumn("P2401_1_5"));
sql.Append("," + MapColumn("P2401_1_6"));
sql.Append("," + MapColumn("P2401_1_36"));
sql.Append("," + MapColumn("P2401_1_8"));
sql.Append("," + MapColumn("P2401_1_7"));
sql.Append("," + MapColumn("P2401_1_9"));
sql.Append("," + MapColumn("P2401_1_10"));
sql.Append("," + MapColumn("P2401_1_11"));
sql.Append("," + MapColumn("P2401_1_12"));
sql.Append("," + MapColumn("P2401_1_13"));
sql.Append("," + MapColumn("P2401_1_14"));
sql.Append("," + MapColumn("P2401_1_37"));
sql.Append("," + MapColumn("P2401_1_15"));
sql.Append("," + MapColumn("P2401_1_32"));
sql.Append("," + MapColumn("P2401_1_33"));
sql.Append("," + MapColumn("P2401_1_34"));
sql.Append("," + MapColumn("P2401_1_35"));
sql.Append("," + MapColumn("P2401_1_16"));
            sql.Append(" FROM " + MapTable("O2401_1"));
            sql.Append(sb + sort);
			Command.CommandText = sql.ToString();
            int i = 0;
            int j = 0;
            // For page 3 and pageSize 10, begin is 20, so the loop skips 20 rows and then copies
            // 10.
            int begin = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off skipping and the page limit, and no TOP is added, so
                // every matching row is returned; a pageSize of 0 returns an empty table.
                if (pageSize != -1)
                {
                    if (i < begin)
                    {
                        i++;
                        continue;
                    }
                    if (j == pageSize)
                        break;
                }
                DataRow row = table.NewRow();
                int k = 0;
                row["P2401_1_1"] = DataReader[k++];
row["P2401_1_2"] = DataReader[k++];
row["P2401_1_3"] = DataReader[k++];
row["P2401_1_4"] = DataReader[k++];
row["P2401_1_5"] = DataReader[k++];
row["P2401_1_6"] = DataReader[k++];
row["P2401_1_36"] = DataReader[k++];
row["P2401_1_8"] = DataReader[k++];
row["P2401_1_7"] = DataReader[k++];
row["P2401_1_9"] = DataReader[k++];
row["P2401_1_10"] = DataReader[k++];
row["P2401_1_11"] = DataReader[k++];
row["P2401_1_12"] = DataReader[k++];
row["P2401_1_13"] = DataReader[k++];
row["P2401_1_14"] = DataReader[k++];
row["P2401_1_37"] = DataReader[k++];
row["P2401_1_15"] = DataReader[k]==DBNull.Value?System.Guid.Empty:DataReader[k];k++;
row["P2401_1_32"] = DataReader[k++];
row["P2401_1_33"] = DataReader[k]==DBNull.Value?System.Guid.Empty:DataReader[k];k++;
row["P2401_1_34"] = DataReader[k++];
row["P2401_1_35"] = DataReader[k]==DBNull.Value?System.Guid.Empty:DataReader[k];k++;
row["P2401_1_16"] = DataReader[k++];
                table.Rows.Add(row);
                j++;
            }
            DataReader.Close();
            return table;
        }

        /// <summary>
        /// Counts rows with the same Lang tag filter and condition handling as List, so the total
        /// agrees with what List pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
            {
				sb.Append(" WHERE P2401_1_17 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb);
            }
			else
			{
				sb.Append(" WHERE "+MapColumn("P2401_1_17")+" LIKE '%|"+Lang+"|%'");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2401_1") + sb;
            return Convert.ToInt32(Command.ExecuteScalar());
        }


        /// <summary>
        /// Rewrites P2401_1_9 in every row with its HTML-encoded text, one UPDATE per row; running
        /// it twice encodes twice, turning "&amp;" into "&amp;amp;" and then "&amp;amp;amp;".
        /// </summary>
        public void HtmlEncode()
        {
            OleDbDataAdapter apply = new OleDbDataAdapter();
            apply.SelectCommand  = Command;
			DataTable dt= new DataTable();
			
			
			Command.CommandText = "SELECT " + MapColumn("P2401_1_2") + "," + MapColumn("P2401_1_9") + " FROM " + MapTable("O2401_1");
			apply.Fill(dt);
			Command.Parameters.Clear();
			// Added in the order their placeholders appear in the UPDATE, SET value first and key
			// second, because OleDb binds by position.
			Command.Parameters.Add("@P2401_1_9",MapType("P2401_1_9"));
			Command.Parameters.Add("@P2401_1_2",MapType("P2401_1_2"));
			Command.CommandText = "UPDATE " + MapTable("O2401_1") + " SET " + MapColumn("P2401_1_9") + "=@P2401_1_9 WHERE "+MapColumn("P2401_1_2")+"=@P2401_1_2";
			foreach (DataRow row in dt.Rows)
			{
				Command.Parameters["@P2401_1_9"].Value = System.Web.HttpUtility.HtmlEncode(row[1].ToString());
				Command.Parameters["@P2401_1_2"].Value = row[0];
				Command.ExecuteNonQuery();
			}
        }

        /// <summary>
        /// Passes the interface property straight through to the base class CheckRight.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
