/*
 * Reads and writes rows of the O1896_12 table through the Command and DataReader inherited from
 * OleDbBase, building SQL text from MapTable and MapColumn names and binding values as positional
 * ? parameters. Every method clears Command.Parameters before adding its own, because the same
 * command object is reused for each statement. Rows carry a pipe-delimited list of Lang values in
 * P1896_12_261: Add and Modify write it, and List and GetRecordCount filter on the current Lang.
 * Add, Modify and Delete each end by counting the rows that share a P1896_12_257 value and have a
 * null P1896_12_260, then storing that count in P1896_2_31 of O1896_2.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.OleDb
{
	public class Card : OleDbBase, ICard
	{
	#region ICard Members

		/// <summary>
		/// Looks up P1896_12_256 by P1896_12_255 and returns 0 when no row matches, since
		/// ExecuteScalar then yields null; the (int) unboxing needs the provider to return an
		/// Int32.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_12_255", MapType("P1896_12_255")).Value = guid;

			Command.CommandText="SELECT "+MapColumn("P1896_12_256")+" FROM "+MapTable("O1896_12")+" WHERE "+MapColumn("P1896_12_255")+"=?";

			object result = Command.ExecuteScalar();
			return result == null ? 0 : (int)result;
		}

		/// <summary>
		/// Reverse lookup of GetInnerIDFromGuid; returns Guid.Empty when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_12_256", MapType("P1896_12_256")).Value = id;

			Command.CommandText = "SELECT " + MapColumn("P1896_12_255") + " FROM " + MapTable("O1896_12") + " WHERE " + MapColumn("P1896_12_256") + "=?";

			object result = Command.ExecuteScalar();
			return result == null ? Guid.Empty : (Guid)result;
		}

		/// <summary>
		/// Returns one row as a dictionary keyed by the unmapped names, or null when nothing
		/// matches. A Guid id selects by P1896_12_255; any other object selects by P1896_12_256.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> items = new Dictionary<string, object>();
			StringBuilder sql = new StringBuilder("SELECT TOP 1");
			sql.Append(" " + MapColumn("P1896_12_255"));
			sql.Append("," + MapColumn("P1896_12_256"));
			sql.Append("," + MapColumn("P1896_12_257"));
			// MapColumn receives Lang for P1896_12_258 and P1896_12_259, so the column read for
			// these two can differ with the current Lang.
			sql.Append("," + MapColumn("P1896_12_258", Lang));
			sql.Append("," + MapColumn("P1896_12_259", Lang));
			sql.Append("," + MapColumn("P1896_12_260"));
			sql.Append("," + MapColumn("P1896_12_262"));
			sql.Append(" FROM " + MapTable("O1896_12"));

			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P1896_12_255") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1896_12_255", MapType("P1896_12_255")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " + MapColumn("P1896_12_256") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1896_12_256", MapType("P1896_12_256")).Value = id;
			}
			Command.CommandText = sql.ToString();

			DataReader = Command.ExecuteReader();
			// The reader is closed on both the empty path and the found path, so Command is free
			// to run the next statement.
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}

			DataReader.Read();
			// Values are read by position, so this order must stay in step with the SELECT list
			// above.
			int index = 0;
			items["P1896_12_255"] = DataReader[index++];
			items["P1896_12_256"] = DataReader[index++];
			items["P1896_12_257"] = DataReader[index++];
			items["P1896_12_258"] = DataReader[index++];
			items["P1896_12_259"] = DataReader[index++];
			// A null P1896_12_260 is handed back as Guid.Empty instead of DBNull.
			items["P1896_12_260"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
			index++;
			items["P1896_12_262"] = DataReader[index++];

			DataReader.Close();

			return items;
		}

		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();

			// Dictionary.Add throws if the caller already put P1896_12_261 in item, and the
			// caller's dictionary keeps this entry after the call.
			item.Add("P1896_12_261", "|" + Lang + "|");
			StringBuilder names = new StringBuilder();
			StringBuilder values = new StringBuilder();
			// PrepareParameters hands back the text that is spliced into the INSERT as the column
			// list and the VALUES list.
			PrepareParameters(names, values, item);

			Command.CommandText = "INSERT INTO " + MapTable("O1896_12") + "(" + names + ") VALUES(" + values + ")";
			Command.ExecuteNonQuery();

			// After the insert, the count is refreshed for this item's P1896_12_257. item must
			// contain that key, otherwise the indexer throws after the row has already been
			// inserted.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_12_257", MapType("P1896_12_257")).Value = item["P1896_12_257"];
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_12") + " WHERE " + MapColumn("P1896_12_257") + "=? AND " + MapColumn("P1896_12_260") + " IS NULL";
			object count = Command.ExecuteScalar();

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_2_31", MapType("P1896_2_31")).Value = count;
			Command.Parameters.Add("@P1896_2_24", MapType("P1896_2_24")).Value = item["P1896_12_257"];
			Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_31") + "=? WHERE " + MapColumn("P1896_2_24") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Appends the current Lang to the row's P1896_12_261 list if it is missing, applies
		/// changes, then refreshes the O1896_2 count for the row's P1896_12_257.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P1896_12_256", MapType("P1896_12_256")).Value = id;
			Command.CommandText="SELECT "+MapColumn("P1896_12_261")+" FROM "+MapTable("O1896_12")+" WHERE "+MapColumn("P1896_12_256")+"=?";
			// Convert.ToString turns a null result or DBNull into an empty string, so Contains
			// never sees null. Example: a stored "|en|" with Lang "de" becomes "|en|de|", while a
			// stored "|en|de|" is left unchanged.
			string currLang = Convert.ToString(Command.ExecuteScalar());
			if (!currLang.Contains("|" + Lang + "|"))
				changes.Add("P1896_12_261", currLang + Lang + "|");

			StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1896_12") + " SET ");

			Command.Parameters.Clear();
			// The id parameter is added only after PrepareParameters has bound the SET values,
			// because OleDb binds ? placeholders by position and the WHERE placeholder comes last.
			PrepareParameters(sql, changes);

			Command.Parameters.Add("@P1896_12_256", MapType("P1896_12_256")).Value = id;
			Command.CommandText= sql + " WHERE " + MapColumn("P1896_12_256") + "=?";
			Command.ExecuteNonQuery();

			// P1896_12_257 is read after the update, so the recount uses whatever value changes
			// left in the row.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_12_256", MapType("P1896_12_256")).Value = id;
			Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_12_257") + " FROM " + MapTable("O1896_12") + " WHERE " + MapColumn("P1896_12_256") + "=?";
			object codePerson = Command.ExecuteScalar();

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_12_257", MapType("P1896_12_257")).Value = codePerson;
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_12") + " WHERE " + MapColumn("P1896_12_260") + " IS NULL AND " + MapColumn("P1896_12_257") + "=?";
			object count = Command.ExecuteScalar();

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_2_31", MapType("P1896_2_31")).Value = count;
			Command.Parameters.Add("@P1896_2_24", MapType("P1896_2_24")).Value = codePerson;
			Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_31") + "=? WHERE " + MapColumn("P1896_2_24") + "=?";
			Command.ExecuteNonQuery();

		}

		/// <summary>
		/// Deletes the row by P1896_12_256, then refreshes the O1896_2 count for the P1896_12_257
		/// value the row had.
		/// </summary>
		public void Delete(int id)
		{
			Command.Parameters.Clear();

			Command.Parameters.Add("@P1896_12_256", MapType("P1896_12_256")).Value = id;
			// P1896_12_257 has to be read before the DELETE, because once the row is gone there is
			// nothing left to read it from.
			Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_12_257") + " FROM " + MapTable("O1896_12") + " WHERE " + MapColumn("P1896_12_256") + "=?";
			object codePerson = Command.ExecuteScalar();

			Command.CommandText="DELETE FROM "+MapTable("O1896_12")+" WHERE "+MapColumn("P1896_12_256")+"=?";

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_12_256", MapType("P1896_12_256")).Value = id;
			Command.ExecuteNonQuery();


			// The recount runs after the delete, so the removed row is no longer counted.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_12_257", MapType("P1896_12_257")).Value = codePerson;
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_12") + " WHERE " + MapColumn("P1896_12_260") + " IS NULL AND " + MapColumn("P1896_12_257") + "=?";
			object count = Command.ExecuteScalar();

			Command.Parameters.Clear();
			Command.Parameters.Add("@P1896_2_31", MapType("P1896_2_31")).Value = count;
			Command.Parameters.Add("@P1896_2_24", MapType("P1896_2_24")).Value = codePerson;
			Command.CommandText = "UPDATE " + MapTable("O1896_2") + " SET " + MapColumn("P1896_2_31") + "=? WHERE " + MapColumn("P1896_2_24") + "=?";
			Command.ExecuteNonQuery();

		}

		/// <summary>
		/// Returns one page of rows for the current Lang as a DataTable. The query asks for TOP
		/// page*pageSize rows and the loop skips the first (page-1)*pageSize. For example, page 3
		/// with pageSize 10 fetches 30 rows and keeps rows 21–30.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable result = new DataTable();
			result.Columns.Add("P1896_12_255", MapCSType("P1896_12_255"));
			result.Columns.Add("P1896_12_256", MapCSType("P1896_12_256"));
			result.Columns.Add("P1896_12_257", MapCSType("P1896_12_257"));
			result.Columns.Add("P1896_12_258", MapCSType("P1896_12_258"));
			result.Columns.Add("P1896_12_259", MapCSType("P1896_12_259"));
			result.Columns.Add("P1896_12_260", MapCSType("P1896_12_260"));
			result.Columns.Add("P1896_12_262", MapCSType("P1896_12_262"));

			Command.Parameters.Clear();
			StringBuilder sqlCondition = new StringBuilder();
			// The caller's condition is wrapped in parentheses so that OR terms inside it stay
			// under the language filter, and the clause is then passed to ParseCondition with an
			// empty alias.
			if(!string.IsNullOrEmpty(condition))
			{
				sqlCondition.Append(" WHERE P1896_12_261 LIKE '%|" + Lang + "|%' AND ");
				sqlCondition.Append("(" + condition + ")");
				ParseCondition(sqlCondition, "");
			}
			else
				sqlCondition.Append(" WHERE " + MapColumn("P1896_12_261") + " LIKE '%|" + Lang + "|%'");

			// With no sort given, the newest P1896_12_256 values come first.
			if (!string.IsNullOrEmpty(sort))
				sort = " ORDER BY " + ParseSort(sort, "");
			else
				sort = " ORDER BY " + MapColumn("P1896_12_256") + " DESC";

			StringBuilder sql = new StringBuilder("SELECT");
			// When page or pageSize is zero or less, no TOP is emitted and the whole filtered set
			// is read.
			if (page > 0 && pageSize > 0)
				sql.Append(" TOP " + (page * pageSize));
			sql.Append(" " + MapColumn("P1896_12_255"));
			sql.Append("," + MapColumn("P1896_12_256"));
			sql.Append("," + MapColumn("P1896_12_257"));
			sql.Append("," + MapColumn("P1896_12_258", Lang));
			sql.Append("," + MapColumn("P1896_12_259", Lang));
			sql.Append("," + MapColumn("P1896_12_260"));
			sql.Append("," + MapColumn("P1896_12_262"));
			sql.Append(" FROM " + MapTable("O1896_12"));
			sql.Append(sqlCondition + sort);

			Command.CommandText = sql.ToString();

			int i = 0, j = 0;
			int from = ((page - 1) * pageSize);
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 turns off both skipping and the page limit, so every row is
				// returned. A pageSize of 0 with page above 0 hits j == pageSize on the first row
				// and returns an empty table.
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
				item["P1896_12_255"] = DataReader[index++];
				item["P1896_12_256"] = DataReader[index++];
				item["P1896_12_257"] = DataReader[index++];
				item["P1896_12_258"] = DataReader[index++];
				item["P1896_12_259"] = DataReader[index++];
				// As in Get, a null P1896_12_260 becomes Guid.Empty.
				item["P1896_12_260"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index];
				index++;
				item["P1896_12_262"] = DataReader[index++];
				result.Rows.Add(item);
				j++;
			}
			DataReader.Close();

			return result;
		}
		/// <summary>
		/// Counts rows using the same language filter and condition handling as List.
		/// Convert.ToInt32 accepts whichever numeric type COUNT(*) comes back as.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			StringBuilder sqlCondition = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				sqlCondition.Append(" WHERE P1896_12_261 LIKE '%|" + Lang + "|%' AND ");
				sqlCondition.Append("(" + condition + ")");
				ParseCondition(sqlCondition, "");
			}
			else
				sqlCondition.Append(" WHERE " + MapColumn("P1896_12_261") + " LIKE '%|" + Lang + "|%'");

			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_12") + sqlCondition;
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
