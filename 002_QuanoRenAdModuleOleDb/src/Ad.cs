/*
 * Reads and writes rows of the O1651_5 table over OLE DB. Each SQL statement is built from the
 * names that the inherited MapTable and MapColumn return, and values are passed as positional '?'
 * parameters on the shared Command. Each data method clears and refills Command.Parameters before
 * it runs, so the methods reuse that one command in turn. Rows carry a P1651_5_41 order value: Add
 * sets it to the next highest, Move shifts it, and List sorts by it by default. Rows also carry a
 * pipe-delimited P1651_5_42 list of Lang codes, which Add and Modify maintain and the list and
 * count queries filter on.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Data;

namespace QuanoRen.AdModule.OleDb
{
	public class Ad : OleDbBase, Dal.IAd, IDalBase
	{
		#region IAd Members

		/// <summary>
		/// Looks up P1651_5_29 for the row whose P1651_5_28 equals guid. It returns 0 when
		/// ExecuteScalar finds no row.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1651_5_28", MapType("P1651_5_28")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1651_5_29") + " FROM " + MapTable("O1651_5") + " WHERE " + MapColumn("P1651_5_28") + "=?";
			object o = Command.ExecuteScalar();
			if(o == null)
				return 0;
			return (int)o;
		}

		/// <summary>
		/// Reverse of GetInnerIDFromGuid: matches on P1651_5_29 and returns P1651_5_28, or
		/// Guid.Empty when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1651_5_29", MapType("P1651_5_29")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1651_5_28") + " FROM " + MapTable("O1651_5") + " WHERE " + MapColumn("P1651_5_29") + "=?";
			object o = Command.ExecuteScalar();
			if(o == null)
				return Guid.Empty;
			return (Guid)o;
		}

		/// <summary>
		/// Returns one row as a dictionary keyed by the unmapped names, or null when nothing
		/// matches. A Guid id is matched against P1651_5_28, and any other id against P1651_5_29.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> dc = new Dictionary<string, object>();
			// The SELECT order here must match the read order below, because values are read by
			// position; P1651_5_39 and P1651_5_40 come last in both.
			StringBuilder sbCmd = new StringBuilder("SELECT TOP 1");
			sbCmd.Append(" " + MapColumn("P1651_5_28"));
			sbCmd.Append("," + MapColumn("P1651_5_29"));
			sbCmd.Append("," + MapColumn("P1651_5_30"));
			sbCmd.Append("," + MapColumn("P1651_5_31"));
			sbCmd.Append("," + MapColumn("P1651_5_32"));
			sbCmd.Append("," + MapColumn("P1651_5_33"));
			sbCmd.Append("," + MapColumn("P1651_5_34"));
			sbCmd.Append("," + MapColumn("P1651_5_35"));
			sbCmd.Append("," + MapColumn("P1651_5_36"));
			sbCmd.Append("," + MapColumn("P1651_5_37"));
			sbCmd.Append("," + MapColumn("P1651_5_38"));
			sbCmd.Append("," + MapColumn("P1651_5_43"));
			sbCmd.Append("," + MapColumn("P1651_5_44"));
			sbCmd.Append("," + MapColumn("P1651_5_45"));
			sbCmd.Append("," + MapColumn("P1651_5_46"));
			sbCmd.Append("," + MapColumn("P1651_5_47"));
			sbCmd.Append("," + MapColumn("P1651_5_48"));
			sbCmd.Append("," + MapColumn("P1651_5_49"));
			sbCmd.Append("," + MapColumn("P1651_5_39"));
			sbCmd.Append("," + MapColumn("P1651_5_40"));
			sbCmd.Append(" FROM " + MapTable("O1651_5"));

			if(id is Guid) {
				Command.CommandText = sbCmd + " WHERE " + MapColumn("P1651_5_28") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1651_5_28", MapType("P1651_5_28")).Value = id;
			} else {
				Command.CommandText = sbCmd + " WHERE " + MapColumn("P1651_5_29") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1651_5_29", MapType("P1651_5_29")).Value = id;
			}
			DataReader = Command.ExecuteReader();
			// Closing the reader before returning null frees the shared DataReader for the next
			// call on this connection.
			if (!DataReader.HasRows) {
				DataReader.Close();
				return null;
			}
			// HasRows has already shown a row exists, so Read is not checked; TOP 1 limits the
			// result to that one row.
			DataReader.Read();
			int f = 0;
			dc["P1651_5_28"] = DataReader[f++];
			dc["P1651_5_29"] = DataReader[f++];
			dc["P1651_5_30"] = DataReader[f++];
			dc["P1651_5_31"] = DataReader[f++];
			dc["P1651_5_32"] = DataReader[f++];
			dc["P1651_5_33"] = DataReader[f++];
			dc["P1651_5_34"] = DataReader[f++];
			dc["P1651_5_35"] = DataReader[f++];
			dc["P1651_5_36"] = DataReader[f++];
			dc["P1651_5_37"] = DataReader[f++];
			dc["P1651_5_38"] = DataReader[f++];
			dc["P1651_5_43"] = DataReader[f++];
			dc["P1651_5_44"] = DataReader[f++];
			dc["P1651_5_45"] = DataReader[f++];
			dc["P1651_5_46"] = DataReader[f++];
			dc["P1651_5_47"] = DataReader[f++];
			dc["P1651_5_48"] = DataReader[f++];
			dc["P1651_5_49"] = DataReader[f++];
			dc["P1651_5_39"] = DataReader[f++];
			dc["P1651_5_40"] = DataReader[f++];

			DataReader.Close();
			return dc;
		}

		/// <summary>
		/// Inserts a row and mutates the caller's dictionary by adding P1651_5_42 and P1651_5_41.
		/// Dictionary.Add throws if item already holds either key.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// Starts the language list as "|Lang|", so later LIKE '%|Lang|%' filters and the
			// Contains test in Modify match whole codes only.
			item.Add("P1651_5_42", "|" + Lang + "|");
			Command.CommandText = "SELECT MAX(" + MapColumn("P1651_5_41") + ") + 1 FROM " + MapTable("O1651_5");
			object o = Command.ExecuteScalar();
			// On an empty table MAX is NULL, so the expression comes back as DBNull and the first
			// row gets order 0. Otherwise a table whose highest order is 7 gives the new row 8.
			if(o == DBNull.Value)
				item.Add("P1651_5_41", 0);
			else
				item.Add("P1651_5_41", o);
			StringBuilder sbPreCmd = new StringBuilder();
			StringBuilder sbPostCmd = new StringBuilder();

			// PrepareParameters fills the column list, the value placeholders and
			// Command.Parameters from item, including the two keys added above.
			PrepareParameters(sbPreCmd, sbPostCmd, item);
			Command.CommandText = "INSERT INTO " + MapTable("O1651_5") + "(" + sbPreCmd + ") VALUES(" + sbPostCmd + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates the row with P1651_5_29 = id. If the current Lang is not yet in the row's
		/// P1651_5_42 list, that list is extended as part of the same update.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1651_5_29", MapType("P1651_5_29")).Value = id;

			Command.CommandText = "SELECT " + MapColumn("P1651_5_42") + " FROM " + MapTable("O1651_5") + " WHERE " + MapColumn("P1651_5_29") + "=?";
			// For example, with s = "|en|" and Lang = "de" the stored list becomes "|en|de|". The
			// existing trailing pipe keeps each code delimited.
			string s = Convert.ToString(Command.ExecuteScalar());
			if (!s.Contains("|" + Lang + "|"))
				changes.Add("P1651_5_42", s + Lang + "|");

			StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O1651_5") + " SET ");
			// The lookup parameter is removed so that the SET placeholders from PrepareParameters
			// come first. OLE DB binds '?' by position, so the id parameter has to be added after
			// them to match the WHERE placeholder at the end.
			Command.Parameters.Clear();
			PrepareParameters(sb, changes);

			Command.Parameters.Add("@P1651_5_29", MapType("P1651_5_29")).Value = id;
			Command.CommandText = sb + " WHERE " + MapColumn("P1651_5_29") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Removes one row by P1651_5_29. The P1651_5_41 values of the other rows are left
		/// unchanged.
		/// </summary>
		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM " + MapTable("O1651_5") + " WHERE " + MapColumn("P1651_5_29") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1651_5_29", MapType("P1651_5_29")).Value = id;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Gives the row 'from' the P1651_5_41 order held by the row 'to' and shifts the rows in
		/// between by one. Both values are read first through one reusable parameter, whose value
		/// is swapped before each query.
		/// </summary>
		public void Move(int from, int to)
		{
			if (from == to)
				return; 

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1651_5_29", MapType("P1651_5_29"));

			int oldOrder, newOrder;

			Command.CommandText = "SELECT " + MapColumn("P1651_5_41") + " FROM " + MapTable("O1651_5") + " WHERE " + MapColumn("P1651_5_29") + "=?";
			Command.Parameters["@P1651_5_29"].Value = to;
			newOrder = Convert.ToInt32(Command.ExecuteScalar());

			Command.CommandText = "SELECT " + MapColumn("P1651_5_41") + " FROM " + MapTable("O1651_5") + " WHERE " + MapColumn("P1651_5_29") + "=?";
			Command.Parameters["@P1651_5_29"].Value = from;
			oldOrder = Convert.ToInt32(Command.ExecuteScalar());

			// Moving up, e.g. from at 5 and to at 2: rows ordered 2, 3 and 4 become 3, 4 and 5,
			// then from is set to 2.
			if (oldOrder > newOrder) {
				Command.CommandText = "UPDATE " + MapTable("O1651_5") + " SET " + MapColumn("P1651_5_41") + "=" + MapColumn("P1651_5_41") + "+1 WHERE " + MapColumn("P1651_5_41") + ">=" + newOrder + " AND " + MapColumn("P1651_5_41") + " < " + oldOrder;
				Command.ExecuteNonQuery();

				Command.CommandText = "UPDATE " + MapTable("O1651_5") + " SET " + MapColumn("P1651_5_41") + "=" + newOrder + " WHERE " + MapColumn("P1651_5_29") + "=?";
				Command.Parameters["@P1651_5_29"].Value = from;
				Command.ExecuteNonQuery();
				return;
			} 
			
			// When both rows share an order value, every row at that order or higher is
			// incremented and no row is reassigned.
			if (oldOrder == newOrder) {
				Command.CommandText = "UPDATE " + MapTable("O1651_5") + " SET " + MapColumn("P1651_5_41") + "=" + MapColumn("P1651_5_41") + "+1 WHERE " + MapColumn("P1651_5_41") + ">=" + newOrder;
				Command.ExecuteNonQuery();
				return;
			} 
			
			// Moving down, e.g. from at 2 and to at 5: rows ordered 3, 4 and 5 become 2, 3 and 4,
			// then from is set to 5.
			Command.CommandText = "UPDATE " + MapTable("O1651_5") + " SET " + MapColumn("P1651_5_41") + "=" + MapColumn("P1651_5_41") + "-1 WHERE " + MapColumn("P1651_5_41") + "<=" + newOrder + " AND " + MapColumn("P1651_5_41") + " > " + oldOrder;
			Command.ExecuteNonQuery();

			Command.CommandText = "UPDATE " + MapTable("O1651_5") + " SET " + MapColumn("P1651_5_41") + "=" + newOrder + " WHERE " + MapColumn("P1651_5_29") + "=?";
			Command.Parameters["@P1651_5_29"].Value = from;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns one page of rows as a DataTable. P1651_5_30, P1651_5_39 and P1651_5_40 are left
		/// out, and the table's columns must match the SELECT order because values are copied by
		/// position. A pageSize of -1 returns every matching row.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("P1651_5_28" , MapCSType("P1651_5_28"));
			dt.Columns.Add("P1651_5_29" , MapCSType("P1651_5_29"));
			dt.Columns.Add("P1651_5_31" , MapCSType("P1651_5_31"));
			dt.Columns.Add("P1651_5_32" , MapCSType("P1651_5_32"));
			dt.Columns.Add("P1651_5_33" , MapCSType("P1651_5_33"));
			dt.Columns.Add("P1651_5_34" , MapCSType("P1651_5_34"));
			dt.Columns.Add("P1651_5_35" , MapCSType("P1651_5_35"));
			dt.Columns.Add("P1651_5_36" , MapCSType("P1651_5_36"));
			dt.Columns.Add("P1651_5_37" , MapCSType("P1651_5_37"));
			dt.Columns.Add("P1651_5_38" , MapCSType("P1651_5_38"));
			dt.Columns.Add("P1651_5_43" , MapCSType("P1651_5_43"));
			dt.Columns.Add("P1651_5_44" , MapCSType("P1651_5_44"));
			dt.Columns.Add("P1651_5_45" , MapCSType("P1651_5_45"));
			dt.Columns.Add("P1651_5_46" , MapCSType("P1651_5_46"));
			dt.Columns.Add("P1651_5_47" , MapCSType("P1651_5_47"));
			dt.Columns.Add("P1651_5_48" , MapCSType("P1651_5_48"));
			dt.Columns.Add("P1651_5_49" , MapCSType("P1651_5_49"));

			Command.Parameters.Clear();
			StringBuilder sbCondtion = new StringBuilder();
			// With a caller condition, the language test is written with the raw column name, and
			// the whole WHERE clause is then handed to ParseCondition. Without a condition, the
			// column is mapped directly.
			if (!string.IsNullOrEmpty(condition)) {
				sbCondtion.Append(" WHERE ");
				if (!string.IsNullOrEmpty(Lang))
                    sbCondtion.Append("P1651_5_42 LIKE '%|" + Lang + "|%' AND ");
				sbCondtion.Append("(" + condition + ")");
				ParseCondition(sbCondtion, "");
			} else if (!string.IsNullOrEmpty(Lang))
				sbCondtion.Append(" WHERE " + MapColumn("P1651_5_42") + " LIKE '%|" + Lang + "|%'");

			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P1651_5_41") + " ASC";

			StringBuilder sbCmd = new StringBuilder("SELECT");
			// TOP fetches only the rows up to the end of the requested page. For page 3 with
			// pageSize 10 it reads 30 rows, skips 20 and keeps 10.
			if (page > 0 && pageSize > 0)
                sbCmd.Append(" TOP " + (page * pageSize));
			sbCmd.Append(" " + MapColumn("P1651_5_28"));
			sbCmd.Append("," + MapColumn("P1651_5_29"));
			sbCmd.Append("," + MapColumn("P1651_5_31"));
			sbCmd.Append("," + MapColumn("P1651_5_32"));
			sbCmd.Append("," + MapColumn("P1651_5_33"));
			sbCmd.Append("," + MapColumn("P1651_5_34"));
			sbCmd.Append("," + MapColumn("P1651_5_35"));
			sbCmd.Append("," + MapColumn("P1651_5_36"));
			sbCmd.Append("," + MapColumn("P1651_5_37"));
			sbCmd.Append("," + MapColumn("P1651_5_38"));
			sbCmd.Append("," + MapColumn("P1651_5_43"));
			sbCmd.Append("," + MapColumn("P1651_5_44"));
			sbCmd.Append("," + MapColumn("P1651_5_45"));
			sbCmd.Append("," + MapColumn("P1651_5_46"));
			sbCmd.Append("," + MapColumn("P1651_5_47"));
			sbCmd.Append("," + MapColumn("P1651_5_48"));
			sbCmd.Append("," + MapColumn("P1651_5_49"));
			sbCmd.Append(" FROM " + MapTable("O1651_5"));
			sbCmd.Append(sbCondtion + sort);
			Command.CommandText = sbCmd.ToString();

			int rowIndex = 0;
			int colIndex = 0;
			// When page is 0 this is negative, so nothing is skipped and the first pageSize rows
			// are kept.
			int firstRecord = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
			while (DataReader.Read()) {
				if (pageSize != -1) {
					if (rowIndex < firstRecord) {
						rowIndex++;
						continue;
					} else if (colIndex == pageSize)
						break;
				}

				DataRow row = dt.NewRow();
				int f = 0;
				row["P1651_5_28"] = DataReader[f++];
				row["P1651_5_29"] = DataReader[f++];
				row["P1651_5_31"] = DataReader[f++];
				row["P1651_5_32"] = DataReader[f++];
				row["P1651_5_33"] = DataReader[f++];
				row["P1651_5_34"] = DataReader[f++];
				row["P1651_5_35"] = DataReader[f++];
				row["P1651_5_36"] = DataReader[f++];
				row["P1651_5_37"] = DataReader[f++];
				row["P1651_5_38"] = DataReader[f++];
				row["P1651_5_43"] = DataReader[f++];
				row["P1651_5_44"] = DataReader[f++];
				row["P1651_5_45"] = DataReader[f++];
				row["P1651_5_46"] = DataReader[f++];
				row["P1651_5_47"] = DataReader[f++];
				row["P1651_5_48"] = DataReader[f++];
				row["P1651_5_49"] = DataReader[f++];
				dt.Rows.Add(row);
				colIndex++;
			}

			DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Uses the same language and condition filter as List, so the count matches the rows that
		/// List pages through.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder sbCondtion = new StringBuilder();
			if (!string.IsNullOrEmpty(condition)) {
				sbCondtion.Append(" WHERE ");
				if (!string.IsNullOrEmpty(Lang))
                    sbCondtion.Append("P1651_5_42 LIKE '%|" + Lang + "|%' AND ");
				sbCondtion.Append("(" + condition + ")");
				ParseCondition(sbCondtion, "");
			} else if (!string.IsNullOrEmpty(Lang))
				sbCondtion.Append(" WHERE " + MapColumn("P1651_5_42") + " LIKE '%|" + Lang + "|%'");

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1651_5") + sbCondtion;

			return Convert.ToInt32(Command.ExecuteScalar());
		}

		/// <summary>
		/// Lists rows joined to O1651_4 through P1651_5_30. It keeps only rows for the current Lang
		/// that also pass the fixed tests on P1651_5_43, P1651_5_38, P1651_5_39 and P1651_5_40.
		/// Paging works as in List, and P1651_5_52 is computed per row.
		/// </summary>
		public DataTable ListCpt(int page, int pageSize, string condition, string sort)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("P1651_5_28" , MapCSType("P1651_5_28"));
			dt.Columns.Add("P1651_5_29" , MapCSType("P1651_5_29"));
			dt.Columns.Add("P1651_5_31" , MapCSType("P1651_5_31"));
			dt.Columns.Add("P1651_5_37" , MapCSType("P1651_5_37"));
			dt.Columns.Add("P1651_5_38" , MapCSType("P1651_5_38"));
			dt.Columns.Add("P1651_5_44" , MapCSType("P1651_5_44"));
			dt.Columns.Add("P1651_5_50" , MapCSType("P1651_5_50"));
			dt.Columns.Add("P1651_5_51" , MapCSType("P1651_5_51"));
			dt.Columns.Add("P1651_5_52" , MapCSType("P1651_5_52"));

			Command.Parameters.Clear();
			// These four parameters are added in the same order as their '?' marks appear in the
			// WHERE clause below, since OLE DB binds them by position. DateTime.Now is taken once
			// as the cutoff for P1651_5_38.
			Command.Parameters.Add("@P1651_5_43", MapType("P1651_5_43")).Value = true;
			Command.Parameters.Add("@P1651_5_38", MapType("P1651_5_38")).Value = DateTime.Now;
			Command.Parameters.Add("@P1651_5_39", MapType("P1651_5_39")).Value = true;
			Command.Parameters.Add("@P1651_5_40", MapType("P1651_5_40")).Value = false;
			string tableRefs = " INNER JOIN " + MapTable("O1651_4") + " AS p ON p." + MapColumn("P1651_4_10") + "=a." + MapColumn("P1651_5_30");

			StringBuilder sbCondtion = new StringBuilder();
			if (!string.IsNullOrEmpty(condition)) {
				sbCondtion.Append(" WHERE P1651_5_42 LIKE '%|" + Lang + "|%' AND P1651_5_43=? AND P1651_5_38 IS NOT NULL AND P1651_5_38<? AND P1651_5_39=? AND P1651_5_40=? AND ");
				sbCondtion.Append("(" + condition + ")");
				ParseCondition(sbCondtion, "a");
			} else
				sbCondtion.Append(" WHERE a." + MapColumn("P1651_5_42") + " LIKE '%|" + Lang + "|%' AND a." + MapColumn("P1651_5_43") + "=? AND a." + MapColumn("P1651_5_38") + " IS NOT NULL AND a." + MapColumn("P1651_5_38") + "<? AND a." + MapColumn("P1651_5_39") + "=? AND a." + MapColumn("P1651_5_40") + "=?");

			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "a");
			else
				sort = " ORDER BY a." + MapColumn("P1651_5_29") + " ASC";

			StringBuilder sbCmd = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
				sbCmd.Append(" TOP " + (page * pageSize));
			sbCmd.Append(" a." + MapColumn("P1651_5_28"));
			sbCmd.Append(",a." + MapColumn("P1651_5_29"));
			sbCmd.Append(",a." + MapColumn("P1651_5_31"));
			sbCmd.Append(",a." + MapColumn("P1651_5_37"));
			sbCmd.Append(",a." + MapColumn("P1651_5_38"));
			sbCmd.Append(",a." + MapColumn("P1651_5_44"));
			// The last two selected columns are not stored in the row; they are read below to
			// compute P1651_5_52.
			sbCmd.Append(",p." + MapColumn("P1651_4_13",Lang));
			sbCmd.Append(",p." + MapColumn("P1651_4_11"));
			sbCmd.Append(",p." + MapColumn("P1651_4_25",Lang));
			sbCmd.Append(",p." + MapColumn("P1651_4_26"));
			sbCmd.Append(" FROM " + MapTable("O1651_5") + " AS a" + tableRefs);
			sbCmd.Append(sbCondtion + sort);
			Command.CommandText = sbCmd.ToString();

			int rowIndex = 0;
			int colIndex = 0;
			int firstRecord = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();
			while (DataReader.Read()) {
				if (pageSize != -1) {
					if (rowIndex < firstRecord) {
						rowIndex++;
						continue;
					} else if (colIndex == pageSize)
						break;
				}

				DataRow row = dt.NewRow();
				int f = 0;
				row["P1651_5_28"] = DataReader[f++];
				row["P1651_5_29"] = DataReader[f++];
				row["P1651_5_31"] = DataReader[f++];
				row["P1651_5_37"] = DataReader[f++];
				row["P1651_5_38"] = DataReader[f++];
				row["P1651_5_44"] = DataReader[f++];
				row["P1651_5_50"] = DataReader[f++];
				row["P1651_5_51"] = DataReader[f++];
				// These casts need the joined price column to be decimal and the days column to be
				// int.
				decimal price = (decimal)DataReader[f++];
				int days = (int)DataReader[f++];
				// TimeSpan.Days counts whole days only, so 10 days and 12 hours gives 10.
				int cntDays = ((DateTime)row["P1651_5_38"] - (DateTime)row["P1651_5_37"]).Days;
				// For example, price 30, days 30 and a 10-day span give 30 * 10 / 30 = 10.
				// Multiplying before dividing keeps the decimal exact, and days equal to 0 throws
				// DivideByZeroException.
				row["P1651_5_52"] = price * cntDays / days;

				dt.Rows.Add(row);
				colIndex++;
			}

			DataReader.Close();
			return dt;
		}

		/// <summary>
		/// Counts with the same join, filter and parameter order as ListCpt. Its own DateTime.Now
		/// is taken at the moment of this call.
		/// </summary>
		public int GetCptRecordCount(string condition) {
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1651_5_43", MapType("P1651_5_43")).Value = true;
			Command.Parameters.Add("@P1651_5_38", MapType("P1651_5_38")).Value = DateTime.Now;
			Command.Parameters.Add("@P1651_5_39", MapType("P1651_5_39")).Value = true;
			Command.Parameters.Add("@P1651_5_40", MapType("P1651_5_40")).Value = false;
			string tableRefs = " INNER JOIN " + MapTable("O1651_4") + " AS p ON p." + MapColumn("P1651_4_10") + "=a." + MapColumn("P1651_5_30");

			StringBuilder sbCondtion = new StringBuilder();
			if (!string.IsNullOrEmpty(condition)) {
				sbCondtion.Append(" WHERE P1651_5_42 LIKE '%|" + Lang + "|%' AND P1651_5_43=? AND P1651_5_38 IS NOT NULL AND P1651_5_38<? AND P1651_5_39=? AND P1651_5_40=? AND ");
				sbCondtion.Append("(" + condition + ")");
				ParseCondition(sbCondtion, "a");
			} else
				sbCondtion.Append(" WHERE a." + MapColumn("P1651_5_42") + " LIKE '%|" + Lang + "|%' AND a." + MapColumn("P1651_5_43") + "=? AND a." + MapColumn("P1651_5_38") + " IS NOT NULL AND a." + MapColumn("P1651_5_38") + "<? AND a." + MapColumn("P1651_5_39") + "=? AND a." + MapColumn("P1651_5_40") + "=?");

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1651_5") + " AS a " + tableRefs + sbCondtion;

			return Convert.ToInt32(Command.ExecuteScalar());
		}
		#endregion

		/// <summary>
		/// Explicit IDalBase implementation that reads and writes the CheckRight member inherited
		/// by this class.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return CheckRight; }
			set { CheckRight = value; }
		}
	}
}
