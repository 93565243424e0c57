/*
 * Reads and writes records of table O2086_6 through OLE DB, using the inherited shared Command and
 * DataReader, and maps column names with MapColumn, MapTable and MapType. Each method clears
 * Command.Parameters before binding its own, because the command object is reused across calls.
 * Records are found either by the Guid column P2086_6_61 or by the integer column P2086_6_62.
 * Column P2086_6_64 holds a pipe-delimited list of languages. Add and Modify keep the current Lang
 * in that list, and List and GetRecordCount return only rows whose list contains it.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using QuanoRen.Base;
using QuanoRen.MemberModule.Dal;

namespace QuanoRen.MemberModule.OleDb
{
	public class Sex : OleDbBase, ISex, IDalBase
	{
		#region ISex Members

		/// <summary>
		/// Returns the P2086_6_62 value of the row whose P2086_6_61 equals guid, or 0 when no row
		/// matches, because ExecuteScalar then yields null.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P2086_6_61", MapType("P2086_6_61")).Value = guid;

			Command.CommandText = "SELECT " + MapColumn("P2086_6_62") + " FROM " + MapTable("O2086_6") + " WHERE " + MapColumn("P2086_6_61") + "=?";

			object oResult = Command.ExecuteScalar();

			if (oResult == null)
				return 0;

			return (int)oResult;
		}

		/// <summary>
		/// This is the reverse lookup of GetInnerIDFromGuid. It returns Guid.Empty when no row
		/// matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P2086_6_62", MapType("P2086_6_62")).Value = id;

			Command.CommandText = "SELECT " + MapColumn("P2086_6_61") + " FROM " + MapTable("O2086_6") + " WHERE " + MapColumn("P2086_6_62") + "=?";

			object oResult = Command.ExecuteScalar();

			if (oResult == null)
				return Guid.Empty;

			return (Guid)oResult;
		}

		/// <summary>
		/// A Guid argument is matched against P2086_6_61 and any other value against P2086_6_62.
		/// The method returns null when nothing is found.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> item = new Dictionary<string, object>();

			StringBuilder query = new StringBuilder("SELECT TOP 1");

			query.Append(" " + MapColumn("P2086_6_61"));
			query.Append("," + MapColumn("P2086_6_62"));
			query.Append("," + MapColumn("P2086_6_63", Lang));
			query.Append(" FROM " + MapTable("O2086_6"));

			if (id is Guid)
			{
				query.Append(" WHERE " + MapColumn("P2086_6_61") + "=?");

				Command.Parameters.Clear();
				Command.Parameters.Add("@P2086_6_61", MapType("P2086_6_61")).Value = id;
			}
			else
			{
				query.Append(" WHERE " + MapColumn("P2086_6_62") + "=?");

				Command.Parameters.Clear();
				Command.Parameters.Add("@P2086_6_62", MapType("P2086_6_62")).Value = id;
			}

			Command.CommandText = query.ToString();

			DataReader = Command.ExecuteReader();

			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();

			int i = 0;
			// The indexes follow the SELECT column order, so the two must change together.
			item["P2086_6_61"] = DataReader[i++];
			item["P2086_6_62"] = DataReader[i++];
			item["P2086_6_63"] = DataReader[i++];

			DataReader.Close();

			return item;
		}

		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();

			// This call writes into the caller's dictionary. Dictionary.Add throws if the key
			// P2086_6_64 is already present.
			item.Add("P2086_6_64", "|" + Lang + "|");
            
			StringBuilder sbColumns = new StringBuilder();
			StringBuilder sbValues = new StringBuilder();
            
			PrepareParameters(sbColumns, sbValues, item);

			Command.CommandText = "INSERT INTO " + MapTable("O2086_6") + "(" + sbColumns + ") VALUES(" + sbValues + ")";

			Command.ExecuteNonQuery();
		}

		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P2086_6_62", MapType("P2086_6_62")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2086_6_64") + " FROM " + MapTable("O2086_6") + " WHERE " + MapColumn("P2086_6_62") + "=?";
			// The language list is appended to when Lang is new to it. For example, "|en|" with
			// Lang "de" becomes "|en|de|".
			string langs = Convert.ToString(Command.ExecuteScalar());
			if (!langs.Contains("|" + Lang + "|"))
				changes.Add("P2086_6_64", langs + Lang + "|");
			StringBuilder query = new StringBuilder("UPDATE " + MapTable("O2086_6") + " SET ");

			Command.Parameters.Clear();
			PrepareParameters(query, changes);

			// OLE DB binds ? placeholders by position, so id is added after any parameters
			// PrepareParameters adds, matching the ? that follows the SET list.
			Command.Parameters.Add("@P2086_6_62", MapType("P2086_6_62")).Value = id;
			Command.CommandText = query + " WHERE " + MapColumn("P2086_6_62") + "=?";

			Command.ExecuteNonQuery();
		}

		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM " + MapTable("O2086_6") + " WHERE " + MapColumn("P2086_6_62") + "=?";

			Command.Parameters.Clear();

			Command.Parameters.Add("@P2086_6_62", MapType("P2086_6_62")).Value = id;

			Command.ExecuteNonQuery();
		}

		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable table = new DataTable();

			table.Columns.Add("P2086_6_61", MapCSType("P2086_6_61"));
			table.Columns.Add("P2086_6_62", MapCSType("P2086_6_62"));
			table.Columns.Add("P2086_6_63", MapCSType("P2086_6_63"));

			Command.Parameters.Clear();

			StringBuilder sbCondition = new StringBuilder();

			if (!String.IsNullOrEmpty(condition))
			{
				sbCondition.Append(" WHERE P2086_6_64 LIKE '%|" + Lang + "|%' AND ");
				sbCondition.Append("(" + condition + ")");

				ParseCondition(sbCondition, "");
			}
			else
				sbCondition.Append(" WHERE " + MapColumn("P2086_6_64") + " LIKE '%|" + Lang + "|%'");

			if (!String.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P2086_6_62") + " DESC";

			StringBuilder query = new StringBuilder("SELECT");

			// TOP is the end of the requested page. For page 3 and pageSize 10 it is 30, the loop
			// skips i = 20 rows and then keeps 10.
			if (page > 0 && pageSize > 0)
				query.Append(" TOP " + page * pageSize);

			query.Append(" " + MapColumn("P2086_6_61"));
			query.Append("," + MapColumn("P2086_6_62"));
			query.Append("," + MapColumn("P2086_6_63", Lang));
			query.Append(" FROM " + MapTable("O2086_6"));
			query.Append(sbCondition + sort);

			Command.CommandText = query.ToString();

			int rowCounter = 0;
			int pageIterator = 0;
			int i = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();

			while (DataReader.Read())
			{
				// With pageSize -1 there is no TOP and no skipping, so every row is returned. With
				// page 0 and pageSize 10, i is -10, so nothing is skipped and the first 10 rows
				// are kept.
				if (pageSize != -1)
				{
					if (rowCounter < i)
					{
						rowCounter++;
						continue;
					}

					if (pageIterator == pageSize)
						break;
				}

				DataRow dr;

				dr = table.NewRow();
				dr["P2086_6_61"] = DataReader[0];
				dr["P2086_6_62"] = DataReader[1];
				dr["P2086_6_63"] = DataReader[2];

				table.Rows.Add(dr);
                
				pageIterator++;
			}

			DataReader.Close();

			return table;
		}

		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();

			StringBuilder query = new StringBuilder();

			// Builds the same language filter as List, so the count covers the same rows the list
			// draws its pages from.
			if (!String.IsNullOrEmpty(condition))
			{
				query.Append(" WHERE P2086_6_64 LIKE '%|" + Lang + "|%' AND ");
				query.Append("(" + condition + ")");

				ParseCondition(query, "");
			}
			else
				query.Append(" WHERE " + MapColumn("P2086_6_64") + " LIKE '%|" + Lang + "|%'");

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2086_6") + query;

			return Convert.ToInt32(Command.ExecuteScalar());
		}

		#endregion

		/// <summary>
		/// The explicit IDalBase implementation forwards to the inherited CheckRight.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return base.CheckRight; }
			set { base.CheckRight = value; }
		}
	}
}
