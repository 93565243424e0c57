/*
 * Provides OleDb data access for one payment table (logical name O1900_17), through the Command
 * and DataReader shared from OleDbBase. Every logical table, column and type name is passed
 * through MapTable, MapColumn or MapType before it reaches SQL. A row can be found by its Guid
 * column (282) or its integer column (283), and two lookups convert between them. A pipe-delimited
 * language list in column 292 tags rows with the current Lang: Add stamps it, Modify appends to
 * it, and List and GetRecordCount filter on it. Because the command is shared, each query method
 * clears its parameters first, and Get and List close the reader before returning.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;



namespace QuanoRen.HostModule.OleDb
{
    /// <summary>
    /// پرداخت‌های ارسالی
    /// </summary>
	public class Payment : OleDbBase, QuanoRen.HostModule.Dal.IPayment, QuanoRen.IDalBase
	{

		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1900_17_282", MapType("P1900_17_282")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1900_17_283") + " FROM " + MapTable("O1900_17") + " WHERE " + MapColumn("P1900_17_282") + "=?";

			object res = Command.ExecuteScalar();

			// ExecuteScalar returns null when no row matches, so 0 means no record has this Guid.
			if (res == null)
			{
				return 0;
			}

			return (int)res;
		}

		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1900_17_283", MapType("P1900_17_283")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1900_17_282") + " FROM " + MapTable("O1900_17") + " WHERE " + MapColumn("P1900_17_283") + "=?";

			object res = Command.ExecuteScalar();

			// Guid.Empty is the not-found result, in the same way that 0 is for the reverse
			// lookup.
			if (res == null)
			{
				return Guid.Empty;
			}

			return (Guid)res;
		}

		/// <summary>
		/// Returns the columns keyed by logical name, or null when nothing matches. A Guid id is
		/// matched against column 282, and any other id against column 283.
		/// </summary>
		public Dictionary<string,object> Get(object id)
		{
			Dictionary<string,object> record = new Dictionary<string, object>();

			// TOP 1 keeps only the first match.
			StringBuilder sql = new StringBuilder("SELECT TOP 1");

			sql.Append(" " + MapColumn("P1900_17_282"));
			sql.Append("," + MapColumn("P1900_17_283"));
			sql.Append("," + MapColumn("P1900_17_284"));
			sql.Append("," + MapColumn("P1900_17_285"));
			sql.Append("," + MapColumn("P1900_17_286"));
			sql.Append("," + MapColumn("P1900_17_287"));
			sql.Append("," + MapColumn("P1900_17_288"));
			sql.Append("," + MapColumn("P1900_17_289"));
			sql.Append("," + MapColumn("P1900_17_290"));
			sql.Append("," + MapColumn("P1900_17_291"));
			sql.Append(" FROM " + MapTable("O1900_17"));


			if (id is Guid) {

				sql.Append(" WHERE " + MapColumn("P1900_17_282") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1900_17_282", MapType("P1900_17_282")).Value = id;

			} else {

				sql.Append(" WHERE " + MapColumn("P1900_17_283") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1900_17_283", MapType("P1900_17_283")).Value = id;

			}

			Command.CommandText = sql.ToString();

			DataReader = Command.ExecuteReader();

			// The reader is closed before the early return so the shared command can run again.
			if (!DataReader.HasRows) {
                DataReader.Close();
                return null;
			}

			DataReader.Read();

			// Values are read by position, so their order must match the column order appended
			// above.
			int i = 0;
			record["P1900_17_282"] = DataReader[i++];
			record["P1900_17_283"] = DataReader[i++];
			record["P1900_17_284"] = DataReader[i++];
			record["P1900_17_285"] = DataReader[i++];
			// A null in column 286 or 291 becomes Guid.Empty, while nulls in the other columns
			// stay DBNull.Value.
			record["P1900_17_286"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]);i++;
			record["P1900_17_287"] = DataReader[i++];
			record["P1900_17_288"] = DataReader[i++];
			record["P1900_17_289"] = DataReader[i++];
			record["P1900_17_290"] = DataReader[i++];
			record["P1900_17_291"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]);i++;

			DataReader.Close();
			
			return record;

		}

		public void Add(Dictionary<string,object> item)
		{

			Command.Parameters.Clear();

			// This changes the caller's dictionary. Dictionary.Add throws if the key is already
			// there, so reusing an item that was added before fails. With Lang "en" the stored
			// value is "|en|".
			item.Add("P1900_17_292", "|" + Lang + "|");

			StringBuilder columns = new StringBuilder();
			StringBuilder values = new StringBuilder();

			// Fills columns and values, which become the column list and the VALUES list of the
			// INSERT.
			PrepareParameters(columns, values, item);

			Command.CommandText = "INSERT INTO " + MapTable("O1900_17") + "(" + columns + ") VALUES(" + values + ")";

			Command.ExecuteNonQuery();

		}

		public void Modify(int id,Dictionary<string,object> changes)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P1900_17_283", MapType("P1900_17_283")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1900_17_292") + " FROM " + MapTable("O1900_17") + " WHERE " + MapColumn("P1900_17_283") + "=?";

			// Reads the row's current language list so the current language can be added without
			// losing the others.
			string langs = Convert.ToString(Command.ExecuteScalar());

			if (!langs.Contains("|" + Lang + "|")) {

				// For example, langs "|en|" with Lang "fa" becomes "|en|fa|". changes.Add throws
				// if the caller already set this key.
				changes.Add("P1900_17_292", langs + Lang + "|");

			}

			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1900_17") + " SET ");

			// The SELECT's parameter has to be removed so it is not bound to the UPDATE.
			Command.Parameters.Clear();
			PrepareParameters(sql, changes);

			// OleDb binds parameters by position, so the id is added after the SET parameters to
			// match the final "?" in the WHERE clause.
			Command.Parameters.Add("@P1900_17_283", MapType("P1900_17_283")).Value = id;

			Command.CommandText = sql + " WHERE " + MapColumn("P1900_17_283") + "=?";

			Command.ExecuteNonQuery();

		}

        public void Delete(int id)
        {
            Command.CommandText = "DELETE FROM " + MapTable("O1900_17") + " WHERE " + MapColumn("P1900_17_283") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1900_17_283", MapType("P1900_17_283")).Value = id;

            Command.ExecuteNonQuery();
        }

		/// <summary>
		/// Returns one page of rows with three extra columns (293–295) taken from the joined
		/// tables. The column order in the SELECT must match the positional reads below.
		/// </summary>
		public DataTable List(int page,int pageSize,string condition,string sort)
		{
			DataTable table = new DataTable();

			table.Columns.Add("P1900_17_282", MapCSType("P1900_17_282"));
			table.Columns.Add("P1900_17_283", MapCSType("P1900_17_283"));
			table.Columns.Add("P1900_17_284", MapCSType("P1900_17_284"));
			table.Columns.Add("P1900_17_285", MapCSType("P1900_17_285"));
			table.Columns.Add("P1900_17_286", MapCSType("P1900_17_286"));
			table.Columns.Add("P1900_17_287", MapCSType("P1900_17_287"));
			table.Columns.Add("P1900_17_288", MapCSType("P1900_17_288"));
			table.Columns.Add("P1900_17_289", MapCSType("P1900_17_289"));
			table.Columns.Add("P1900_17_290", MapCSType("P1900_17_290"));
			table.Columns.Add("P1900_17_291", MapCSType("P1900_17_291"));
			table.Columns.Add("P1900_17_293", MapCSType("P1900_17_293"));
			table.Columns.Add("P1900_17_294", MapCSType("P1900_17_294"));
			table.Columns.Add("P1900_17_295", MapCSType("P1900_17_295"));

			Command.Parameters.Clear();

			// The closing parentheses pair with "FROM ((" below to form nested joins. The INNER
			// JOIN drops rows that have no match in O1900_9. The LEFT JOIN keeps rows with no
			// match on column 286, and for those rows the od column is DBNull.
			string table_statement = " INNER JOIN " + MapTable("O1900_9") + " AS o ON o." + MapColumn("P1900_9_163") + "=i." + MapColumn("P1900_17_285") + ")" + " LEFT JOIN " + MapTable("O1900_10") + " AS od ON od." + MapColumn("P1900_10_188") + "=i." + MapColumn("P1900_17_286") + ")";
			StringBuilder where = new StringBuilder();

			if (!String.IsNullOrEmpty(condition)) {
				where.Append(" WHERE P1900_17_292 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				// The caller's condition is rewritten by ParseCondition with the alias "i".
				ParseCondition(where,"i");
			} else {
				where.Append(" WHERE i."+MapColumn("P1900_17_292")+" LIKE '%|"+Lang+"|%'");
			}

			if (!String.IsNullOrEmpty(sort)) {
				sort = " ORDER BY " + ParseSort(sort,"i");
			} else {
				sort = " ORDER BY i." + MapColumn("P1900_17_283")+" DESC";
			}

			StringBuilder sql = new StringBuilder("SELECT");

			// TOP limits the fetch to the rows up to the end of the requested page. For page 3 and
			// pageSize 20 this fetches 60 rows, skips the first 40 below and keeps 20.
			if (page > 0 && pageSize > 0) {
				sql.Append(" TOP " + (page * pageSize));
			}

			sql.Append(" i." + MapColumn("P1900_17_282"));
			sql.Append(",i." + MapColumn("P1900_17_283"));
			sql.Append(",i." + MapColumn("P1900_17_284"));
			sql.Append(",i." + MapColumn("P1900_17_285"));
			sql.Append(",i." + MapColumn("P1900_17_286"));
			sql.Append(",i." + MapColumn("P1900_17_287"));
			sql.Append(",i." + MapColumn("P1900_17_288"));
			sql.Append(",i." + MapColumn("P1900_17_289"));
			sql.Append(",i." + MapColumn("P1900_17_290"));
			sql.Append(",i." + MapColumn("P1900_17_291"));
			sql.Append(",o." + MapColumn("P1900_9_165"));
			sql.Append(",od." + MapColumn("P1900_10_194"));
			sql.Append(",o." + MapColumn("P1900_9_166"));
			sql.Append(" FROM ((" + MapTable("O1900_17") + " AS i");


			sql.Append(table_statement + where + sort);

			Command.CommandText = sql.ToString();

			int skipped = 0;
			int read = 0;

			int first = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();

			while (DataReader.Read()) {

				// A pageSize of -1 turns off skipping and the page limit, so every fetched row is
				// copied. With pageSize 0, first is 0 and read already equals pageSize, so the
				// table stays empty.
				if (pageSize != -1) {

					if (skipped < first) {

						skipped++;

						continue;

					} else if (read == pageSize) {
					
						break;
					
					}

				}

				
				DataRow row = table.NewRow();

				int i = 0;

				row["P1900_17_282"] = DataReader[i++];
				row["P1900_17_283"] = DataReader[i++];
				row["P1900_17_284"] = DataReader[i++];
				row["P1900_17_285"] = DataReader[i++];
				row["P1900_17_286"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]);i++;
				row["P1900_17_287"] = DataReader[i++];
				row["P1900_17_288"] = DataReader[i++];
				row["P1900_17_289"] = DataReader[i++];
				row["P1900_17_290"] = DataReader[i++];
				row["P1900_17_291"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]);i++;
				row["P1900_17_293"] = DataReader[i++];
				row["P1900_17_294"] = DataReader[i++];
				row["P1900_17_295"] = DataReader[i++];

				table.Rows.Add(row);

				read++;

			}

			DataReader.Close();

			return table;

		}

		/// <summary>
		/// Uses the same joins and language filter as List, so the count matches the total number
		/// of rows List can page through.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();

			string table_statement = " INNER JOIN " + MapTable("O1900_9") + " AS o ON o." + MapColumn("P1900_9_163") + "=i." + MapColumn("P1900_17_285") + ")" + " LEFT JOIN " + MapTable("O1900_10") + " AS od ON od." + MapColumn("P1900_10_188") + "=i." + MapColumn("P1900_17_286") + ")";
			StringBuilder where = new StringBuilder();

			if (!String.IsNullOrEmpty(condition)) {
				where.Append(" WHERE P1900_17_292 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				ParseCondition(where,"i");
			} else {
				where.Append(" WHERE i." + MapColumn("P1900_17_292") + " LIKE '%|" + Lang + "|%'");
			}

			Command.CommandText = "SELECT COUNT(*) FROM ((" + MapTable("O1900_17") + " AS i" + table_statement + where;

			return Convert.ToInt32(Command.ExecuteScalar());

		}

		/// <summary>
		/// An explicit interface implementation, reachable only through an IDalBase reference, that
		/// forwards to the base CheckRight.
		/// </summary>
		bool QuanoRen.IDalBase.CheckRight
		{
			get
			{
				return base.CheckRight;
			}
			set
			{
				base.CheckRight = value;
			}
		}
	}
}
