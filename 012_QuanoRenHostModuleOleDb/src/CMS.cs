/*
 * Reads and writes rows of the table mapped from O1900_12 through the inherited Command and
 * DataReader, following the same lookup, insert, update, delete, paging and count pattern as
 * AppPool, with per-language handling added. Column P1900_12_236 holds a pipe-delimited list of
 * Lang values. Add stores the current Lang, Modify appends it when it is absent, and List and
 * GetRecordCount match only rows whose list contains it. When selecting, columns P1900_12_233 and
 * P1900_12_235 are mapped with Lang.
 */
using QuanoRen.HostModule.Dal;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Text;

namespace QuanoRen.HostModule.OleDb
{
	public class CMS : OleDbBase, ICMS, IDalBase
	{
		#region ICMS Members

		/// <summary>
		/// Returns P1900_12_231 of the row whose P1900_12_230 equals guid, or 0 when no row
		/// matches.
		/// </summary>
		public Int32 GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1900_12_230", MapType("P1900_12_230")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1900_12_231") + " FROM " + MapTable("O1900_12") + " WHERE " + MapColumn("P1900_12_230") + "=?";
			object result = Command.ExecuteScalar();
			if (result == null)
			{
				return 0;
			}
			return (Int32)(result);
		}

		/// <summary>
		/// Returns the P1900_12_230 Guid of the row whose P1900_12_231 equals id, or Guid.Empty
		/// when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1900_12_231", MapType("P1900_12_231")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1900_12_230") + " FROM " + MapTable("O1900_12") + " WHERE " + MapColumn("P1900_12_231") + "=?";
			object result = Command.ExecuteScalar();
			if (result == null)
			{
				return Guid.Empty;
			}
			return (Guid)(result);
		}

		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> model = new Dictionary<string, object>();
			// create builder
			StringBuilder builder = new StringBuilder("SELECT TOP 1");
			builder.Append(" " + MapColumn("P1900_12_230"));
			builder.Append("," + MapColumn("P1900_12_231"));
			builder.Append("," + MapColumn("P1900_12_232"));
			// Passing Lang to MapColumn selects this column and P1900_12_235 through a
			// Lang-dependent mapping, while the model keys stay the plain P1900_12_233 and
			// P1900_12_235.
			builder.Append("," + MapColumn("P1900_12_233", Lang));
			builder.Append("," + MapColumn("P1900_12_234"));
			builder.Append("," + MapColumn("P1900_12_235", Lang));
			builder.Append(" FROM " + MapTable("O1900_12"));
			// A Guid id matches on P1900_12_230; any other value matches on P1900_12_231.
			if (id is Guid)
			{
				Command.CommandText = builder + " WHERE " + MapColumn("P1900_12_230") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1900_12_230", MapType("P1900_12_230")).Value = id;
			}
			else
			{
				Command.CommandText = builder + " WHERE " + MapColumn("P1900_12_231") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1900_12_231", MapType("P1900_12_231")).Value = id;
			}
			DataReader = Command.ExecuteReader();
			// check if row exist
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				// Returns null when no row matches.
				return null;
			}
			// read just one row
			DataReader.Read();
			// get data
			int i = 0;
			// Values are read by ordinal in select order, so the select list and these lines must
			// change together.
			model["P1900_12_230"] = DataReader[i++];
			model["P1900_12_231"] = DataReader[i++];
			model["P1900_12_232"] = DataReader[i++];
			model["P1900_12_233"] = DataReader[i++];
			model["P1900_12_234"] = DataReader[i++];
			model["P1900_12_235"] = DataReader[i++];
			DataReader.Close();
			return model;
		}

		/// <summary>
		/// Before inserting, adds P1900_12_236 as "|" + Lang + "|" to the caller's dictionary; with
		/// Lang "a" the stored list is "|a|". The call therefore changes item, which must not
		/// already hold that key, or Dictionary.Add throws.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// add language
			item.Add("P1900_12_236", "|" + Lang + "|");
			// create parameters
			StringBuilder fields = new StringBuilder();
			StringBuilder values = new StringBuilder();
			PrepareParameters(fields, values, item);
			// run insert
			Command.CommandText = "INSERT INTO " + MapTable("O1900_12") + "(" + fields + ") VALUES(" + values + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Reads the row's current language list before updating. If the list lacks "|" + Lang +
		/// "|", Lang and a closing pipe are appended: with "|a|" stored and Lang "b", changes gets
		/// "|a|b|". changes must not already contain P1900_12_236, since Dictionary.Add throws on a
		/// duplicate key.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1900_12_231", MapType("P1900_12_231")).Value = id;
			// check if languages are same
			Command.CommandText = "SELECT " + MapColumn("P1900_12_236") + " FROM " + MapTable("O1900_12") + " WHERE " + MapColumn("P1900_12_231") + "=?";
			string al = Convert.ToString(Command.ExecuteScalar());
			if (!al.Contains("|" + Lang + "|"))
			{
				changes.Add("P1900_12_236", al + Lang + "|");
			}
			// create parameters
			StringBuilder updates = new StringBuilder("UPDATE " + MapTable("O1900_12") + " SET ");
			// Parameters are cleared again because the lookup's id parameter is still attached.
			// The SET parameters then come first and the id last, matching the order of the ?
			// placeholders.
			Command.Parameters.Clear();
			PrepareParameters(updates, changes);
			Command.Parameters.Add("@P1900_12_231", MapType("P1900_12_231")).Value = id;
			Command.CommandText = updates + " WHERE " + MapColumn("P1900_12_231") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Removes the row whose P1900_12_231 equals id, whatever its language list holds.
		/// </summary>
		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM " + MapTable("O1900_12") + " WHERE " + MapColumn("P1900_12_231") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1900_12_231", MapType("P1900_12_231")).Value = id;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Pages like AppPool.List, fetching TOP page*pageSize rows and skipping earlier pages in
		/// the loop, but it matches only rows whose P1900_12_236 list contains the current Lang.
		/// </summary>
		public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
		{
			// create datatable
			System.Data.DataTable res = new System.Data.DataTable();
			res.Columns.Add("P1900_12_230", MapCSType("P1900_12_230"));
			res.Columns.Add("P1900_12_231", MapCSType("P1900_12_231"));
			res.Columns.Add("P1900_12_232", MapCSType("P1900_12_232"));
			res.Columns.Add("P1900_12_233", MapCSType("P1900_12_233"));
			res.Columns.Add("P1900_12_234", MapCSType("P1900_12_234"));
			res.Columns.Add("P1900_12_235", MapCSType("P1900_12_235"));
			Command.Parameters.Clear();
			// creat filter
			StringBuilder filter = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				// The caller's condition is wrapped in parentheses so that an OR inside it stays
				// under the language test. A Lang of "a" gives the test LIKE '%|a|%'.
				filter.Append(" WHERE " + "P1900_12_236" + " LIKE '%|" + Lang + "|%' AND ");
				filter.Append("(" + condition + ")");
				ParseCondition(filter, "");
			}
			else
			{
				filter.Append(" WHERE " + MapColumn("P1900_12_236") + " LIKE '%|" + Lang + "|%'");
			}
			// manage sort
			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "");
			}
			else
			{
				// Without a sort, rows are ordered by P1900_12_231 descending, which keeps the
				// skip loop's order the same across pages.
				sort = " ORDER BY " + MapColumn("P1900_12_231") + " DESC";
			}
			// create builder
			StringBuilder builder = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
			{
				// up to current page
				builder.Append(" TOP " + (page * pageSize));
			}
			builder.Append(" " + MapColumn("P1900_12_230"));
			builder.Append("," + MapColumn("P1900_12_231"));
			builder.Append("," + MapColumn("P1900_12_232"));
			builder.Append("," + MapColumn("P1900_12_233", Lang));
			builder.Append("," + MapColumn("P1900_12_234"));
			builder.Append("," + MapColumn("P1900_12_235", Lang));
			builder.Append(" FROM " + MapTable("O1900_12"));
			builder.Append(filter + sort);
			Command.CommandText = builder.ToString();
			// init pager
			int totalIndex = 0;
			int effectiveIndex = 0;
			// startFrom is the number of rows before the page; pageSize -1 skips none and keeps
			// all.
			int startFrom = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				if (pageSize != -1)
				{
					if (totalIndex < startFrom)
					{
						totalIndex++;
						continue;
					}
					else if (effectiveIndex == pageSize)
					{
						break;
					}
				}
				System.Data.DataRow row = res.NewRow();
				int i = 0;
				row["P1900_12_230"] = DataReader[i++];
				row["P1900_12_231"] = DataReader[i++];
				row["P1900_12_232"] = DataReader[i++];
				row["P1900_12_233"] = DataReader[i++];
				row["P1900_12_234"] = DataReader[i++];
				row["P1900_12_235"] = DataReader[i++];
				res.Rows.Add(row);
				effectiveIndex++;
			}
			DataReader.Close();
			return res;
		}

		/// <summary>
		/// Counts with the same language filter as List, so the count matches what List pages
		/// through for the same condition.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			// create filter
			StringBuilder filter = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				filter.Append(" WHERE " + "P1900_12_236" + " LIKE '%|" + Lang + "|%' AND ");
				filter.Append("(" + condition + ")");
				ParseCondition(filter, "");
			}
			else
			{
				filter.Append(" WHERE " + MapColumn("P1900_12_236") + " LIKE '%|" + Lang + "|%'");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1900_12") + filter;
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		#endregion

		/// <summary>
		/// Forwards the IDalBase CheckRight property to the inherited OleDbBase value.
		/// </summary>
		bool IDalBase.CheckRight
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
