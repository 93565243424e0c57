/*
 * Reads and writes rows of the table mapped from O2401_2 through the inherited Command and
 * DataReader, like the GuestBook class. P2401_2_20 is read through MapColumn with Lang, and each
 * write adds "|" + Lang + "|" to the P2401_2_21 tag, which List and GetRecordCount filter on.
 * Modify also copies a changed P2401_2_20 value into column P2401_1_32 of the O2401_1 rows whose
 * P2401_1_15 holds this row's P2401_2_18, before updating the row itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;

using QuanoRen.GuestBookModule.Dal;
using QuanoRen.Base;

namespace QuanoRen.GuestBookModule.OleDb
{
    public class Sex : OleDbBase, ISex, IDalBase
    {

		/// <summary>
		/// Returns the P2401_2_19 value for the row with P2401_2_18 = guid, or 0 when no row
		/// matches.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
			Command.Parameters.Add("@P2401_2_18", MapType("P2401_2_18")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2401_2_19") + " FROM " + MapTable("O2401_2") + " WHERE " + MapColumn("P2401_2_18") + "=?";
            object o = Command.ExecuteScalar();
            if (o == null)
                return 0;
            return (int)o;
        }
		
		/// <summary>
		/// Returns the P2401_2_18 value for the row with P2401_2_19 = id, or Guid.Empty when no row
		/// matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
        {
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2401_2_19", MapType("P2401_2_19")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2401_2_18") + " FROM " + MapTable("O2401_2") + " WHERE " + MapColumn("P2401_2_19") + "=@P2401_2_19";
            object o = Command.ExecuteScalar();
            if (o == null)
                return Guid.Empty;
            return (Guid)o;
        }

        /// <summary>
        /// Loads one row as a dictionary or returns null when none matches; a Guid argument matches
        /// P2401_2_18, anything else matches P2401_2_19.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> record = new Dictionary<string, object>();
            StringBuilder sqlBuilder = new StringBuilder("SELECT TOP 1");
            sqlBuilder.Append(" " + MapColumn("P2401_2_18"));
sqlBuilder.Append("," + MapColumn("P2401_2_19"));
// Lang is passed to MapColumn here, but the value is stored under the plain key P2401_2_20.
sqlBuilder.Append("," + MapColumn("P2401_2_20", Lang));
            sqlBuilder.Append(" FROM " + MapTable("O2401_2"));

            if (id is Guid)
            {
				Command.CommandText = sqlBuilder + " WHERE " + MapColumn("P2401_2_18") + "=@P2401_2_18";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2401_2_18", MapType("P2401_2_18")).Value = id;
            }
            else
            {
				Command.CommandText = sqlBuilder + " WHERE " + MapColumn("P2401_2_19") + "=@P2401_2_19";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2401_2_19", MapType("P2401_2_19")).Value = id;
            }
            DataReader = Command.ExecuteReader();
			if (!DataReader.HasRows)
			{
            	DataReader.Close();
				return null;
			}
            DataReader.Read();
            int i = 0;
            record["P2401_2_18"] = DataReader[i++];
record["P2401_2_19"] = DataReader[i++];
record["P2401_2_20"] = DataReader[i++];
            DataReader.Close();
            return record;
        }

        /// <summary>
        /// Inserts a row from item after adding the P2401_2_21 tag to it; Add throws if item
        /// already holds that key.
        /// </summary>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
			item.Add("P2401_2_21",("|" + Lang + "|"));
            StringBuilder fields = new StringBuilder();
            StringBuilder values = new StringBuilder();
            PrepareParameters(fields, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2401_2") + "(" + fields + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Applies changes to the row with P2401_2_19 = id, and first copies a changed P2401_2_20
        /// value into matching O2401_1 rows.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
			String setGb1 = null;
			// The key looked up carries Lang as a suffix: for a Lang of ab it is P2401_2_20ab.
			if(changes.ContainsKey("P2401_2_20" + Lang))
			{
				Command.Parameters.Add("@P2401_1_32", MapType("P2401_1_32")).Value = changes["P2401_2_20" + Lang];
				setGb1 = MapColumn("P2401_1_32") + "=@P2401_1_32";
			}
			if(setGb1 != null)
			{
				// Fetches this row's P2401_2_18 value, which becomes the parameter that picks the
				// O2401_1 rows to update through P2401_1_15.
				Command.CommandText = "SELECT TOP 1 " + MapColumn("P2401_2_18") + " FROM " + MapTable("O2401_2") + " WHERE " + MapColumn("P2401_2_19") + "=" +id;
				Command.Parameters.Add("@P2401_1_15", MapType("P2401_1_15")).Value = Command.ExecuteScalar();
				Command.CommandText = "UPDATE " + MapTable("O2401_1") + " SET "+setGb1+" WHERE "+ MapColumn("P2401_1_15")+ "=@P2401_1_15";
				Command.ExecuteNonQuery();
			}
            // Clears the parameters from the copy step so that only the id is bound for the tag
            // lookup.
            Command.Parameters.Clear();
			Command.Parameters.Add("@P2401_2_19", MapType("P2401_2_19")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2401_2_21") + " FROM " + MapTable("O2401_2") + " WHERE " + MapColumn("P2401_2_19") + "=@P2401_2_19";
			String lang = Convert.ToString(Command.ExecuteScalar());
			// Same tag rule as GuestBook.Modify: "|ab|" with Lang "cd" becomes "|ab|cd|".
			if(!lang.Contains('|'+Lang+'|'))
				changes.Add("P2401_2_21",(lang+Lang+'|'));
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O2401_2") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
			// Added after the SET parameters from PrepareParameters so its position matches the
			// WHERE placeholder.
			Command.Parameters.Add("@P2401_2_19", MapType("P2401_2_19")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P2401_2_19") + "=@P2401_2_19";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the row whose P2401_2_19 equals id.
        /// </summary>
        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O2401_2") + " WHERE " + MapColumn("P2401_2_19") + "=@P2401_2_19";
            Command.Parameters.Clear();
			Command.Parameters.Add("@P2401_2_19", MapType("P2401_2_19")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows tagged with the current Lang; paging works as in
        /// GuestBook.List: TOP page*pageSize, skip (page-1)*pageSize rows, and pageSize -1 returns
        /// every row.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
			DataTable table = new DataTable();
			table.Columns.Add("P2401_2_18", MapCSType("P2401_2_18"));
table.Columns.Add("P2401_2_19", MapCSType("P2401_2_19"));
table.Columns.Add("P2401_2_20", MapCSType("P2401_2_20"));
            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
            {
				sb.Append(" WHERE P2401_2_21 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb);
            }
            else
			{
				sb.Append(" WHERE "+MapColumn("P2401_2_21")+" LIKE '%|"+Lang+"|%'");
			}
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort);
            else
                sort = " ORDER BY " + MapColumn("P2401_2_19") + " DESC";
			StringBuilder sql = new StringBuilder("SELECT");
            if (page > 0 && pageSize > 0)
                sql.Append(" TOP " + (page * pageSize));
            sql.Append(" " + MapColumn("P2401_2_18"));
sql.Append("," + MapColumn("P2401_2_19"));
sql.Append("," + MapColumn("P2401_2_20", Lang));
            sql.Append(" FROM " + MapTable("O2401_2"));
            sql.Append(sb + sort);
			Command.CommandText = sql.ToString();
            int i = 0;
            int j = 0;
            int begin = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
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
                
                // Fixed indexes 0 to 2 follow the column order of the SELECT built above.
                row["P2401_2_18"] = DataReader[0];
row["P2401_2_19"] = DataReader[1];
row["P2401_2_20"] = DataReader[2];
                table.Rows.Add(row);
                j++;
            }
            DataReader.Close();
            return table;
        }

        /// <summary>
        /// Counts rows with the same Lang tag filter and condition handling as List.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
            {
				sb.Append(" WHERE P2401_2_21 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb);
            }
			else
			{
				sb.Append(" WHERE "+MapColumn("P2401_2_21")+" LIKE '%|"+Lang+"|%'");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2401_2") + sb;
            return Convert.ToInt32(Command.ExecuteScalar());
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
