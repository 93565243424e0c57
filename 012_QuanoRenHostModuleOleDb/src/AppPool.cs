/*
 * Reads and writes rows of the table mapped from O1900_3 through the Command and DataReader
 * inherited from OleDbBase. Each method clears the command's parameters, sets its text and
 * executes it. Rows travel as dictionaries or DataTables keyed by the plain P1900_3_* names, while
 * the SQL uses the names returned by MapColumn and MapTable. A row is found either by the Guid
 * column P1900_3_46 or by the Int32 column P1900_3_47, and Modify and Delete key on the latter.
 * List and GetRecordCount pass the same condition string through ParseCondition, so a caller can
 * page with one and size the pager with the other.
 */
using QuanoRen.HostModule.Dal;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Text;

namespace QuanoRen.HostModule.OleDb
{
	public class AppPool : OleDbBase, IAppPool, IDalBase
	{
		#region IAppPool Members

		/// <summary>
		/// Returns P1900_3_47 of the row whose P1900_3_46 equals guid, or 0 when no row matches,
		/// because ExecuteScalar yields null for an empty result. OleDb binds parameters by
		/// position to each ?, so the parameter name is only a label.
		/// </summary>
		public Int32 GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1900_3_46", MapType("P1900_3_46")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1900_3_47") + " FROM " + MapTable("O1900_3") + " WHERE " + MapColumn("P1900_3_46") + "=?";
			object result = Command.ExecuteScalar();
			if (result == null)
			{
				return 0;
			}
			return (Int32)(result);
		}

		/// <summary>
		/// Reverse lookup: returns the P1900_3_46 Guid of the row whose P1900_3_47 equals id, or
		/// Guid.Empty when no row matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1900_3_47", MapType("P1900_3_47")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1900_3_46") + " FROM " + MapTable("O1900_3") + " WHERE " + MapColumn("P1900_3_47") + "=?";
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
			// The select list order must match the ordinal reads below. P1900_3_71 is selected
			// before P1900_3_70 and is read in that same order, so moving a column here means
			// moving its read too.
			builder.Append(" " + MapColumn("P1900_3_46"));
			builder.Append("," + MapColumn("P1900_3_47"));
			builder.Append("," + MapColumn("P1900_3_48"));
			builder.Append("," + MapColumn("P1900_3_49"));
			builder.Append("," + MapColumn("P1900_3_50"));
			builder.Append("," + MapColumn("P1900_3_51"));
			builder.Append("," + MapColumn("P1900_3_52"));
			builder.Append("," + MapColumn("P1900_3_53"));
			builder.Append("," + MapColumn("P1900_3_54"));
			builder.Append("," + MapColumn("P1900_3_55"));
			builder.Append("," + MapColumn("P1900_3_56"));
			builder.Append("," + MapColumn("P1900_3_57"));
			builder.Append("," + MapColumn("P1900_3_58"));
			builder.Append("," + MapColumn("P1900_3_59"));
			builder.Append("," + MapColumn("P1900_3_60"));
			builder.Append("," + MapColumn("P1900_3_61"));
			builder.Append("," + MapColumn("P1900_3_62"));
			builder.Append("," + MapColumn("P1900_3_63"));
			builder.Append("," + MapColumn("P1900_3_64"));
			builder.Append("," + MapColumn("P1900_3_65"));
			builder.Append("," + MapColumn("P1900_3_66"));
			builder.Append("," + MapColumn("P1900_3_67"));
			builder.Append("," + MapColumn("P1900_3_68"));
			builder.Append("," + MapColumn("P1900_3_69"));
			builder.Append("," + MapColumn("P1900_3_71"));
			builder.Append("," + MapColumn("P1900_3_70"));
			builder.Append(" FROM " + MapTable("O1900_3"));
			// A Guid id matches on P1900_3_46; any other value, such as an int, matches on
			// P1900_3_47.
			if (id is Guid)
			{
				Command.CommandText = builder + " WHERE " + MapColumn("P1900_3_46") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1900_3_46", MapType("P1900_3_46")).Value = id;
			}
			else
			{
				Command.CommandText = builder + " WHERE " + MapColumn("P1900_3_47") + "=?";
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1900_3_47", MapType("P1900_3_47")).Value = id;
			}
			// The reader is stored in the shared DataReader member, and closing it on both return
			// paths leaves Command ready for the next call.
			DataReader = Command.ExecuteReader();
			// check if row exist
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				// A missing row yields null rather than an empty dictionary, so callers must test
				// for null.
				return null;
			}
			// read just one row
			DataReader.Read();
			// get data
			int i = 0;
			// i advances once per read, so each key takes the value at the ordinal where its
			// column was selected.
			model["P1900_3_46"] = DataReader[i++];
			model["P1900_3_47"] = DataReader[i++];
			model["P1900_3_48"] = DataReader[i++];
			model["P1900_3_49"] = DataReader[i++];
			model["P1900_3_50"] = DataReader[i++];
			model["P1900_3_51"] = DataReader[i++];
			model["P1900_3_52"] = DataReader[i++];
			model["P1900_3_53"] = DataReader[i++];
			model["P1900_3_54"] = DataReader[i++];
			model["P1900_3_55"] = DataReader[i++];
			model["P1900_3_56"] = DataReader[i++];
			model["P1900_3_57"] = DataReader[i++];
			model["P1900_3_58"] = DataReader[i++];
			model["P1900_3_59"] = DataReader[i++];
			model["P1900_3_60"] = DataReader[i++];
			model["P1900_3_61"] = DataReader[i++];
			model["P1900_3_62"] = DataReader[i++];
			model["P1900_3_63"] = DataReader[i++];
			model["P1900_3_64"] = DataReader[i++];
			model["P1900_3_65"] = DataReader[i++];
			model["P1900_3_66"] = DataReader[i++];
			model["P1900_3_67"] = DataReader[i++];
			model["P1900_3_68"] = DataReader[i++];
			model["P1900_3_69"] = DataReader[i++];
			model["P1900_3_71"] = DataReader[i++];
			model["P1900_3_70"] = DataReader[i++];
			DataReader.Close();
			return model;
		}

		/// <summary>
		/// PrepareParameters turns the item's keys and values into the column list and the ?
		/// placeholders, and fills Command.Parameters in the same order. The earlier Clear keeps
		/// parameters from a previous call out of the insert.
		/// </summary>
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// create parameters
			StringBuilder fields = new StringBuilder();
			StringBuilder values = new StringBuilder();
			PrepareParameters(fields, values, item);
			// run insert
			Command.CommandText = "INSERT INTO " + MapTable("O1900_3") + "(" + fields + ") VALUES(" + values + ")";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// PrepareParameters writes the SET list and adds its parameters before the id parameter is
		/// added. Because OleDb binds each ? by position, the id must come last to line up with the
		/// WHERE placeholder.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			// create parameters
			StringBuilder updates = new StringBuilder("UPDATE " + MapTable("O1900_3") + " SET ");
			Command.Parameters.Clear();
			PrepareParameters(updates, changes);
			Command.Parameters.Add("@P1900_3_47", MapType("P1900_3_47")).Value = id;
			Command.CommandText = updates + " WHERE " + MapColumn("P1900_3_47") + "=?";
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Removes the row whose P1900_3_47 equals id; if no row matches, nothing changes.
		/// </summary>
		public void Delete(int id)
		{
			Command.CommandText = "DELETE FROM " + MapTable("O1900_3") + " WHERE " + MapColumn("P1900_3_47") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1900_3_47", MapType("P1900_3_47")).Value = id;
			Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns one page of rows in a DataTable whose column types come from MapCSType. The
		/// query fetches TOP page*pageSize rows, and the loop skips the earlier pages on the
		/// client: for page 3 and pageSize 10 it fetches 30 rows, skips 20 and keeps 10. When page
		/// or pageSize is not positive, no TOP is added, and pageSize -1 returns every row.
		/// </summary>
		public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
		{
			// create datatable
			System.Data.DataTable res = new System.Data.DataTable();
			res.Columns.Add("P1900_3_46", MapCSType("P1900_3_46"));
			res.Columns.Add("P1900_3_47", MapCSType("P1900_3_47"));
			res.Columns.Add("P1900_3_48", MapCSType("P1900_3_48"));
			res.Columns.Add("P1900_3_49", MapCSType("P1900_3_49"));
			res.Columns.Add("P1900_3_50", MapCSType("P1900_3_50"));
			res.Columns.Add("P1900_3_51", MapCSType("P1900_3_51"));
			res.Columns.Add("P1900_3_52", MapCSType("P1900_3_52"));
			res.Columns.Add("P1900_3_53", MapCSType("P1900_3_53"));
			res.Columns.Add("P1900_3_54", MapCSType("P1900_3_54"));
			res.Columns.Add("P1900_3_55", MapCSType("P1900_3_55"));
			res.Columns.Add("P1900_3_56", MapCSType("P1900_3_56"));
			res.Columns.Add("P1900_3_57", MapCSType("P1900_3_57"));
			res.Columns.Add("P1900_3_58", MapCSType("P1900_3_58"));
			res.Columns.Add("P1900_3_59", MapCSType("P1900_3_59"));
			res.Columns.Add("P1900_3_60", MapCSType("P1900_3_60"));
			res.Columns.Add("P1900_3_61", MapCSType("P1900_3_61"));
			res.Columns.Add("P1900_3_62", MapCSType("P1900_3_62"));
			res.Columns.Add("P1900_3_63", MapCSType("P1900_3_63"));
			res.Columns.Add("P1900_3_64", MapCSType("P1900_3_64"));
			res.Columns.Add("P1900_3_65", MapCSType("P1900_3_65"));
			res.Columns.Add("P1900_3_66", MapCSType("P1900_3_66"));
			res.Columns.Add("P1900_3_67", MapCSType("P1900_3_67"));
			res.Columns.Add("P1900_3_68", MapCSType("P1900_3_68"));
			res.Columns.Add("P1900_3_69", MapCSType("P1900_3_69"));
			res.Columns.Add("P1900_3_71", MapCSType("P1900_3_71"));
			res.Columns.Add("P1900_3_70", MapCSType("P1900_3_70"));
			Command.Parameters.Clear();
			// creat filter
			StringBuilder filter = new StringBuilder();
			// The condition text is appended after WHERE and then handed, with the builder, to
			// ParseCondition. A null or empty condition leaves no WHERE clause.
			if (!string.IsNullOrEmpty(condition))
			{
				filter.Append(" WHERE " + condition);
				ParseCondition(filter, "");
			}
			// manage sort
			if (!string.IsNullOrEmpty(sort))
			{
				// A caller's sort goes through ParseSort. Otherwise rows are ordered by P1900_3_47
				// descending, so the client-side skip sees the same order on every page.
				sort = " ORDER BY " + ParseSort(sort, "");
			}
			else
			{
				sort = " ORDER BY " + MapColumn("P1900_3_47") + " DESC";
			}
			// create builder
			StringBuilder builder = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
			{
				// up to current page
				builder.Append(" TOP " + (page * pageSize));
			}
			builder.Append(" " + MapColumn("P1900_3_46"));
			builder.Append("," + MapColumn("P1900_3_47"));
			builder.Append("," + MapColumn("P1900_3_48"));
			builder.Append("," + MapColumn("P1900_3_49"));
			builder.Append("," + MapColumn("P1900_3_50"));
			builder.Append("," + MapColumn("P1900_3_51"));
			builder.Append("," + MapColumn("P1900_3_52"));
			builder.Append("," + MapColumn("P1900_3_53"));
			builder.Append("," + MapColumn("P1900_3_54"));
			builder.Append("," + MapColumn("P1900_3_55"));
			builder.Append("," + MapColumn("P1900_3_56"));
			builder.Append("," + MapColumn("P1900_3_57"));
			builder.Append("," + MapColumn("P1900_3_58"));
			builder.Append("," + MapColumn("P1900_3_59"));
			builder.Append("," + MapColumn("P1900_3_60"));
			builder.Append("," + MapColumn("P1900_3_61"));
			builder.Append("," + MapColumn("P1900_3_62"));
			builder.Append("," + MapColumn("P1900_3_63"));
			builder.Append("," + MapColumn("P1900_3_64"));
			builder.Append("," + MapColumn("P1900_3_65"));
			builder.Append("," + MapColumn("P1900_3_66"));
			builder.Append("," + MapColumn("P1900_3_67"));
			builder.Append("," + MapColumn("P1900_3_68"));
			builder.Append("," + MapColumn("P1900_3_69"));
			builder.Append("," + MapColumn("P1900_3_71"));
			builder.Append("," + MapColumn("P1900_3_70"));
			builder.Append(" FROM " + MapTable("O1900_3"));
			builder.Append(filter + sort);
			Command.CommandText = builder.ToString();
			// init pager
			int totalIndex = 0;
			int effectiveIndex = 0;
			// startFrom is the number of rows before the requested page; for page 1 it is 0.
			int startFrom = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// pageSize -1 bypasses both the skip and the stop, so every row read is kept.
				if (pageSize != -1)
				{
					if (totalIndex < startFrom)
					{
						totalIndex++;
						continue;
					}
					else if (effectiveIndex == pageSize)
					{
						// Stops once pageSize rows are kept, even though TOP already bounds the
						// read when paging.
						break;
					}
				}
				System.Data.DataRow row = res.NewRow();
				int i = 0;
				row["P1900_3_46"] = DataReader[i++];
				row["P1900_3_47"] = DataReader[i++];
				row["P1900_3_48"] = DataReader[i++];
				row["P1900_3_49"] = DataReader[i++];
				row["P1900_3_50"] = DataReader[i++];
				row["P1900_3_51"] = DataReader[i++];
				row["P1900_3_52"] = DataReader[i++];
				row["P1900_3_53"] = DataReader[i++];
				row["P1900_3_54"] = DataReader[i++];
				row["P1900_3_55"] = DataReader[i++];
				row["P1900_3_56"] = DataReader[i++];
				row["P1900_3_57"] = DataReader[i++];
				row["P1900_3_58"] = DataReader[i++];
				row["P1900_3_59"] = DataReader[i++];
				row["P1900_3_60"] = DataReader[i++];
				row["P1900_3_61"] = DataReader[i++];
				row["P1900_3_62"] = DataReader[i++];
				row["P1900_3_63"] = DataReader[i++];
				row["P1900_3_64"] = DataReader[i++];
				row["P1900_3_65"] = DataReader[i++];
				row["P1900_3_66"] = DataReader[i++];
				row["P1900_3_67"] = DataReader[i++];
				row["P1900_3_68"] = DataReader[i++];
				row["P1900_3_69"] = DataReader[i++];
				row["P1900_3_71"] = DataReader[i++];
				row["P1900_3_70"] = DataReader[i++];
				res.Rows.Add(row);
				effectiveIndex++;
			}
			DataReader.Close();
			return res;
		}

		/// <summary>
		/// Builds the filter the same way List does, so the two agree for the same condition.
		/// Convert.ToInt32 accepts whatever numeric type the provider returns for COUNT(*).
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			// create filter
			StringBuilder filter = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				filter.Append(" WHERE " + condition);
				ParseCondition(filter, "");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1900_3") + filter;
			return Convert.ToInt32(Command.ExecuteScalar());
		}

		#endregion

		/// <summary>
		/// Explicit IDalBase implementation that forwards to the inherited CheckRight, so setting
		/// it through the interface changes the OleDbBase value.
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
