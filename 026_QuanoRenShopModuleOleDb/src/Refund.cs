/*
 * Reads and writes rows of O1896_20 through the Command and DataReader inherited from OleDbBase,
 * building SQL from mapped table and column names with positional ? parameters. Get and List alias
 * O1896_20 as d and inner-join O1896_13 as o on o.P1896_13_155 = d.P1896_20_330. That join adds
 * two o columns to each row and drops any d row that has no matching o row. Rows carry a
 * pipe-delimited Lang list in P1896_20_346: Add and Modify append to it, and List and
 * GetRecordCount filter on it. Writes here touch O1896_20 only.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.OleDb
{
	public class Refund : OleDbBase, IRefund
	{
	#region IRefund Members

		/// <summary>
		/// Looks up P1896_20_329 by P1896_20_328 and returns 0 when no row matches; the (int) cast
		/// needs an Int32 result.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_20_328", MapType("P1896_20_328")).Value = guid;

			Command.CommandText="SELECT "+MapColumn("P1896_20_329")+" FROM "+MapTable("O1896_20")+" WHERE "+MapColumn("P1896_20_328")+"=?";

			object result = Command.ExecuteScalar();
			return result == null ? 0 : (int)result;
		}

		/// <summary>
		/// Reverse lookup of GetInnerIDFromGuid; returns Guid.Empty when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_20_329", MapType("P1896_20_329")).Value = id;

			Command.CommandText = "SELECT " + MapColumn("P1896_20_328") + " FROM " + MapTable("O1896_20") + " WHERE " + MapColumn("P1896_20_329") + "=?";

			object result = Command.ExecuteScalar();
			return result == null ? Guid.Empty : (Guid)result;
		}

		/// <summary>
		/// Returns the joined row as a dictionary, or null when nothing matches. A Guid id filters
		/// on d.P1896_20_328; any other object filters on d.P1896_20_329.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> items = new Dictionary<string, object>();
			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" d." + MapColumn("P1896_20_328"));
			sql.Append(",d." + MapColumn("P1896_20_329"));
			sql.Append(",d." + MapColumn("P1896_20_331"));
			sql.Append(",d." + MapColumn("P1896_20_330"));
			sql.Append(",d." + MapColumn("P1896_20_332"));
			sql.Append(",d." + MapColumn("P1896_20_333"));
			sql.Append(",d." + MapColumn("P1896_20_334"));
			sql.Append(",d." + MapColumn("P1896_20_335"));
			sql.Append(",d." + MapColumn("P1896_20_336"));
			sql.Append(",d." + MapColumn("P1896_20_337"));
			sql.Append(",d." + MapColumn("P1896_20_338"));
			sql.Append(",d." + MapColumn("P1896_20_339"));
			sql.Append(",d." + MapColumn("P1896_20_340"));
			sql.Append(",d." + MapColumn("P1896_20_341"));
			sql.Append(",d." + MapColumn("P1896_20_342"));
			sql.Append(",d." + MapColumn("P1896_20_343"));
			sql.Append(",d." + MapColumn("P1896_20_344"));
			sql.Append(",d." + MapColumn("P1896_20_345"));
			// These two columns come from O1896_13 and are stored below under the keys
			// P1896_20_347 and P1896_20_348.
			sql.Append(",o." + MapColumn("P1896_13_157"));
			sql.Append(",o." + MapColumn("P1896_13_158"));
			sql.Append(" FROM " + MapTable("O1896_20") + " AS d");
			// Because this is an INNER JOIN, a refund row with no O1896_13 match makes Get return
			// null even though the row exists.
			sql.Append(" INNER JOIN " + MapTable("O1896_13") + " AS o ON o." + MapColumn("P1896_13_155") + "=d." + MapColumn("P1896_20_330"));

			if (id is Guid)
			{
				sql.Append(" WHERE d." + MapColumn("P1896_20_328") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1896_20_328", MapType("P1896_20_328")).Value = id;
			}
			else
			{
				sql.Append(" WHERE d." + MapColumn("P1896_20_329") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1896_20_329", MapType("P1896_20_329")).Value = id;
			}
			Command.CommandText = sql.ToString();

			DataReader = Command.ExecuteReader();
			// The reader is closed on both paths so the shared Command can be reused.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();
			// Values are read by position, so this order, including P1896_20_331 before
			// P1896_20_330, must match the SELECT list.
			int index = 0;
			items["P1896_20_328"] = DataReader[index++];
			items["P1896_20_329"] = DataReader[index++];
			items["P1896_20_331"] = DataReader[index++];
			items["P1896_20_330"] = DataReader[index++];
			items["P1896_20_332"] = DataReader[index++];
			items["P1896_20_333"] = DataReader[index++];
			items["P1896_20_334"] = DataReader[index++];
			items["P1896_20_335"] = DataReader[index++];
			items["P1896_20_336"] = DataReader[index++];
			items["P1896_20_337"] = DataReader[index++];
			items["P1896_20_338"] = DataReader[index++];
			items["P1896_20_339"] = DataReader[index++];
			items["P1896_20_340"] = DataReader[index++];
			items["P1896_20_341"] = DataReader[index++];
			items["P1896_20_342"] = DataReader[index++];
			items["P1896_20_343"] = DataReader[index++];
			items["P1896_20_344"] = DataReader[index++];
			items["P1896_20_345"] = DataReader[index++];
			items["P1896_20_347"] = DataReader[index++];
			items["P1896_20_348"] = DataReader[index++];

			DataReader.Close();

			return items;
		}

		/// <summary>
		/// Tags the new row with the current Lang and inserts it. Dictionary.Add throws if item
		/// already holds P1896_20_346, and the caller's dictionary keeps the added entry.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();

			item.Add("P1896_20_346", "|" + Lang + "|");
			StringBuilder names = new StringBuilder();
			StringBuilder values = new StringBuilder();
			// PrepareParameters hands back the column list and VALUES list that are spliced into
			// the INSERT below.
			PrepareParameters(names, values, item);

			Command.CommandText = "INSERT INTO " + MapTable("O1896_20") + "(" + names + ") VALUES(" + values + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Appends Lang to P1896_20_346 when it is missing, then applies changes to the row with
		/// this P1896_20_329.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P1896_20_329", MapType("P1896_20_329")).Value = id;
			Command.CommandText="SELECT "+MapColumn("P1896_20_346")+" FROM "+MapTable("O1896_20")+" WHERE "+MapColumn("P1896_20_329")+"=?";
			// A missing row or DBNull converts to an empty string. Example: a stored "|en|" with
			// Lang "fr" becomes "|en|fr|".
			string currLang = Convert.ToString(Command.ExecuteScalar());
			if (!currLang.Contains("|" + Lang + "|"))
				changes.Add("P1896_20_346", currLang + Lang + "|");

			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1896_20") + " SET ");

			Command.Parameters.Clear();
			// The SET parameters are bound first and the id parameter last, matching the
			// positional order of the ? placeholders.
			PrepareParameters(sql, changes);

			Command.Parameters.Add("@P1896_20_329", MapType("P1896_20_329")).Value = id;
			Command.CommandText= sql + " WHERE " + MapColumn("P1896_20_329") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Deletes a single row by P1896_20_329; unlike the card methods, no count is refreshed
		/// afterwards.
		/// </summary>
		public void Delete(int id)
		{
			Command.CommandText="DELETE FROM "+MapTable("O1896_20")+" WHERE "+MapColumn("P1896_20_329")+"=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_20_329", MapType("P1896_20_329")).Value = id;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns one page of joined rows for the current Lang. Columns P1896_20_347 and
		/// P1896_20_348 hold the O1896_13 values.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable result = new DataTable();
			result.Columns.Add("P1896_20_328", MapCSType("P1896_20_328"));
			result.Columns.Add("P1896_20_329", MapCSType("P1896_20_329"));
			result.Columns.Add("P1896_20_331", MapCSType("P1896_20_331"));
			result.Columns.Add("P1896_20_330", MapCSType("P1896_20_330"));
			result.Columns.Add("P1896_20_332", MapCSType("P1896_20_332"));
			result.Columns.Add("P1896_20_333", MapCSType("P1896_20_333"));
			result.Columns.Add("P1896_20_334", MapCSType("P1896_20_334"));
			result.Columns.Add("P1896_20_335", MapCSType("P1896_20_335"));
			result.Columns.Add("P1896_20_336", MapCSType("P1896_20_336"));
			result.Columns.Add("P1896_20_337", MapCSType("P1896_20_337"));
			result.Columns.Add("P1896_20_338", MapCSType("P1896_20_338"));
			result.Columns.Add("P1896_20_339", MapCSType("P1896_20_339"));
			result.Columns.Add("P1896_20_340", MapCSType("P1896_20_340"));
			result.Columns.Add("P1896_20_341", MapCSType("P1896_20_341"));
			result.Columns.Add("P1896_20_342", MapCSType("P1896_20_342"));
			result.Columns.Add("P1896_20_343", MapCSType("P1896_20_343"));
			result.Columns.Add("P1896_20_344", MapCSType("P1896_20_344"));
			result.Columns.Add("P1896_20_345", MapCSType("P1896_20_345"));
			result.Columns.Add("P1896_20_347", MapCSType("P1896_20_347"));
			result.Columns.Add("P1896_20_348", MapCSType("P1896_20_348"));

			Command.Parameters.Clear();

			// The join clause is placed between FROM and the WHERE clause built below.
			string onClause = " INNER JOIN " + MapTable("O1896_13") + " AS o ON o." + MapColumn("P1896_13_155") + "=d." + MapColumn("P1896_20_330");
			StringBuilder sqlCondition = new StringBuilder();
			if(!string.IsNullOrEmpty(condition))
			{
				// The caller's condition is parenthesised under the language filter and passed to
				// ParseCondition with alias d, matching the d prefix used across this query.
				sqlCondition.Append(" WHERE P1896_20_346 LIKE '%|" + Lang + "|%' AND ");
				sqlCondition.Append("(" + condition + ")");
				ParseCondition(sqlCondition, "d");
			}
			else
				sqlCondition.Append(" WHERE d." + MapColumn("P1896_20_346") + " LIKE '%|" + Lang + "|%'");

			// ParseSort also gets alias d. With no sort given, rows are ordered by d.P1896_20_329
			// descending.
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "d");
			else
				sort = " ORDER BY d." + MapColumn("P1896_20_329") + " DESC";

			StringBuilder sql = new StringBuilder("SELECT");
			// TOP is the end of the requested page. For example, page 2 with pageSize 25 fetches
			// 50 rows and keeps rows 26–50.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + (page * pageSize));
			sql.Append(" d." + MapColumn("P1896_20_328"));
			sql.Append(",d." + MapColumn("P1896_20_329"));
			sql.Append(",d." + MapColumn("P1896_20_331"));
			sql.Append(",d." + MapColumn("P1896_20_330"));
			sql.Append(",d." + MapColumn("P1896_20_332"));
			sql.Append(",d." + MapColumn("P1896_20_333"));
			sql.Append(",d." + MapColumn("P1896_20_334"));
			sql.Append(",d." + MapColumn("P1896_20_335"));
			sql.Append(",d." + MapColumn("P1896_20_336"));
			sql.Append(",d." + MapColumn("P1896_20_337"));
			sql.Append(",d." + MapColumn("P1896_20_338"));
			sql.Append(",d." + MapColumn("P1896_20_339"));
			sql.Append(",d." + MapColumn("P1896_20_340"));
			sql.Append(",d." + MapColumn("P1896_20_341"));
			sql.Append(",d." + MapColumn("P1896_20_342"));
			sql.Append(",d." + MapColumn("P1896_20_343"));
			sql.Append(",d." + MapColumn("P1896_20_344"));
			sql.Append(",d." + MapColumn("P1896_20_345"));
			sql.Append(",o." + MapColumn("P1896_13_157"));
			sql.Append(",o." + MapColumn("P1896_13_158"));
			sql.Append(" FROM " + MapTable("O1896_20") + " AS d");
			sql.Append(onClause + sqlCondition + sort);

			Command.CommandText = sql.ToString();

			int i = 0, j = 0;
			int from = ((page - 1) * pageSize);
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 returns every row. A pageSize of 0 with page above 0 breaks on
				// the first row and returns an empty table.
				if (pageSize != -1)
				{
					if (i < from)
					{
						i++;
						continue;
					}
					else if (j == pageSize)
						break;
				}

				DataRow item = result.NewRow();
				int index = 0;
				item["P1896_20_328"] = DataReader[index++];
				item["P1896_20_329"] = DataReader[index++];
				item["P1896_20_331"] = DataReader[index++];
				item["P1896_20_330"] = DataReader[index++];
				item["P1896_20_332"] = DataReader[index++];
				item["P1896_20_333"] = DataReader[index++];
				item["P1896_20_334"] = DataReader[index++];
				item["P1896_20_335"] = DataReader[index++];
				item["P1896_20_336"] = DataReader[index++];
				item["P1896_20_337"] = DataReader[index++];
				item["P1896_20_338"] = DataReader[index++];
				item["P1896_20_339"] = DataReader[index++];
				item["P1896_20_340"] = DataReader[index++];
				item["P1896_20_341"] = DataReader[index++];
				item["P1896_20_342"] = DataReader[index++];
				item["P1896_20_343"] = DataReader[index++];
				item["P1896_20_344"] = DataReader[index++];
				item["P1896_20_345"] = DataReader[index++];
				item["P1896_20_347"] = DataReader[index++];
				item["P1896_20_348"] = DataReader[index++];
				result.Rows.Add(item);
				j++;
			}
			DataReader.Close();

			return result;
		}
		/// <summary>
		/// Counts rows of O1896_20 on its own, without the O1896_13 join used by List, and passes
		/// an empty alias to ParseCondition.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();

			StringBuilder sqlCondition = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				sqlCondition.Append(" WHERE P1896_20_346 LIKE '%|" + Lang + "|%' AND ");
				sqlCondition.Append("(" + condition + ")");
				ParseCondition(sqlCondition, "");
			}
			else
				sqlCondition.Append(" WHERE " + MapColumn("P1896_20_346") + " LIKE '%|" + Lang + "|%'");

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_20") + sqlCondition;
			return Convert.ToInt32(Command.ExecuteScalar());
		}

	#endregion
		#region IDalBase Members

		/// <summary>
		/// This explicit interface implementation forwards IDalBase.CheckRight to the inherited
		/// CheckRight member.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return CheckRight; }
			set { CheckRight = value; }
		}

		#endregion
	}
}
