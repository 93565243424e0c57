/*
 * Reads and writes records of one table over OLE DB, where each record can be found either by a
 * Guid key or by an integer inner id. SQL is built from mapped table, column and type names, and
 * all of it runs through a shared Command and DataReader. For that reason every method clears the
 * parameter collection before binding its own positional "?" values. A pipe-delimited column
 * records the languages a record has content in: Add writes it, Modify extends it, and List and
 * GetRecordCount filter on it whenever Lang is set.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.Data.OleDb;
using System.Data;
using QuanoRen.AdModule.Dal;

namespace QuanoRen.AdModule.OleDb
{
public class Position:OleDbBase,IPosition
{
	#region IPosition Members

	/// <summary>
	/// Returns 0 when no row matches, because ExecuteScalar yields null for an empty result set.
	/// </summary>
	public int GetInnerIDFromGuid(Guid guid)
	{
		Command.Parameters.Clear();
		Command.Parameters.Add("@P1651_4_10", MapType("P1651_4_10")).Value = guid;

		Command.CommandText = "SELECT "+MapColumn("P1651_4_11")+" FROM "+MapTable("O1651_4") +
			" WHERE "+MapColumn("P1651_4_10")+"=?";

		object value = Command.ExecuteScalar();
		if (value == null)
		{
			return 0;
		}
		return (int)value;
	}
	
	/// <summary>
	/// Reverse of GetInnerIDFromGuid; returns Guid.Empty when no row has the given inner id.
	/// </summary>
	public Guid GetGuidFromInnerID(object id)
	{
		Command.Parameters.Clear();
		Command.Parameters.Add("@P1651_4_11", MapType("P1651_4_11")).Value = id;

		Command.CommandText = "SELECT " + MapColumn("P1651_4_10") + " FROM " +MapTable("O1651_4") +
			" WHERE "+MapColumn("P1651_4_11")+"=?";

		object value = Command.ExecuteScalar();
		if (value == null)
		{
			return Guid.Empty;
		}
		return (Guid)value;
	}
	
	/// <summary>
	/// Returns null when nothing matches. Otherwise the dictionary is keyed by unmapped column
	/// names, with language-dependent columns resolved through the current Lang.
	/// </summary>
	public Dictionary<string,object> Get(object id)
	{
		Dictionary<string,object> row = new Dictionary<string,object>();

		StringBuilder sql = new StringBuilder("SELECT TOP 1");
		sql.Append(" "+MapColumn("P1651_4_10"));
		sql.Append("," + MapColumn("P1651_4_11"));
		sql.Append("," + MapColumn("P1651_4_12"));
		sql.Append("," + MapColumn("P1651_4_13",Lang));
		sql.Append("," + MapColumn("P1651_4_14"));
		sql.Append("," + MapColumn("P1651_4_15"));
		sql.Append("," + MapColumn("P1651_4_16",Lang));
		sql.Append("," + MapColumn("P1651_4_17",Lang));
		sql.Append("," + MapColumn("P1651_4_18",Lang));
		sql.Append("," + MapColumn("P1651_4_19",Lang));
		sql.Append("," + MapColumn("P1651_4_20",Lang));
		sql.Append("," + MapColumn("P1651_4_25",Lang));
		sql.Append("," + MapColumn("P1651_4_26"));
		sql.Append("," + MapColumn("P1651_4_27",Lang));
		sql.Append("," + MapColumn("P1651_4_21",Lang));
		sql.Append("," + MapColumn("P1651_4_22"));
		sql.Append("," + MapColumn("P1651_4_23"));
		
		sql.Append(" FROM " + MapTable("O1651_4"));
		
		// The key column is chosen by the runtime type of id: a Guid matches P1651_4_10, and any
		// other value, such as a boxed int, matches P1651_4_11.
		if (id is Guid)
		{
			Command.CommandText = sql +" WHERE "+ MapColumn("P1651_4_10") + "=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1651_4_10", MapType("P1651_4_10")).Value = id;
		}
		else
		{
			Command.CommandText = sql + " WHERE "+MapColumn("P1651_4_11")+"=?";
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1651_4_11", MapType("P1651_4_11")).Value = id;
		}
		DataReader = Command.ExecuteReader();
		if (!DataReader.HasRows)
		{
			DataReader.Close();
			return null;
		}
		DataReader.Read();
		// The reader is read by position, so these assignments must follow exactly the order of
		// the SELECT list built above.
		int i = 0;
		row["P1651_4_10"] = DataReader[i++];
		row["P1651_4_11"] = DataReader[i++];
		row["P1651_4_12"] = DataReader[i++];
		row["P1651_4_13"] = DataReader[i++];
		row["P1651_4_14"] = DataReader[i++];
		row["P1651_4_15"] = DataReader[i++];
		row["P1651_4_16"] = DataReader[i++];
		row["P1651_4_17"] = DataReader[i++];
		row["P1651_4_18"] = DataReader[i++];
		row["P1651_4_19"] = DataReader[i++];
		row["P1651_4_20"] = DataReader[i++];
		row["P1651_4_25"] = DataReader[i++];
		row["P1651_4_26"] = DataReader[i++];
		row["P1651_4_27"] = DataReader[i++];
		row["P1651_4_21"] = DataReader[i++];
		row["P1651_4_22"] = DataReader[i++];
		row["P1651_4_23"] = DataReader[i++];
		DataReader.Close();
		return row;
	}
	
	/// <summary>
	/// Modifies the caller's dictionary by adding the language list, which starts as the current
	/// language alone (Lang "en" gives "|en|"). Dictionary.Add throws if item already holds that
	/// key.
	/// </summary>
	public void Add(Dictionary<string,object> item)
	{
		Command.Parameters.Clear();
		item.Add("P1651_4_24", "|" + this.Lang + "|");
		StringBuilder cols = new StringBuilder();
		StringBuilder vals = new StringBuilder();
		
		// PrepareParameters fills both the column list and the VALUES list from item.
		PrepareParameters(cols, vals, item); 

		Command.CommandText = "INSERT INTO " + MapTable("O1651_4") + "(" + cols + ") VALUES(" + vals + ")";
		Command.ExecuteNonQuery();
	}


	/// <summary>
	/// Before updating, reads the stored language list and appends the current language only if it
	/// is absent. For example, "|en|" with Lang "fr" becomes "|en|fr|", while a second edit in "fr"
	/// leaves it unchanged.
	/// </summary>
	public void Modify(int id, Dictionary<string,object> changes)
	{
		Command.Parameters.Clear();
		Command.Parameters.Add("@P1651_4_11", MapType("P1651_4_11")).Value = id;
		Command.CommandText = "SELECT " + MapColumn("P1651_4_24") + " FROM " + MapTable("O1651_4") +
			" WHERE " + MapColumn("P1651_4_11") + "=?";
		string langs = Convert.ToString(Command.ExecuteScalar());
		if (!langs.Contains("|" + this.Lang + "|"))
		{
			changes.Add("P1651_4_24",langs + this.Lang + "|");
		}
		StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O1651_4") + " SET ");
		// The lookup parameter is cleared because OLE DB binds "?" by position. The SET parameters
		// come first, and the id is added last to match the trailing WHERE placeholder.
		Command.Parameters.Clear();
		PrepareParameters(sql, changes);
		Command.Parameters.Add("@P1651_4_11", MapType("P1651_4_11")).Value = id;

		Command.CommandText = sql + " WHERE " + MapColumn("P1651_4_11") + "=?";
		Command.ExecuteNonQuery();
	}
    
	public void Delete(int id)
	{
		Command.CommandText = "DELETE FROM " +MapTable("O1651_4") + " WHERE " + MapColumn("P1651_4_11") + "=?";
		Command.Parameters.Clear();
		Command.Parameters.Add("@P1651_4_11", MapType("P1651_4_11")).Value = id;
		Command.ExecuteNonQuery();
	}
	


	/// <summary>
	/// The schema depends on Lang. An empty string adds one column set per row of
	/// Manager.Languages, each suffixed with its language code. A non-empty Lang adds a single
	/// unsuffixed set. A null Lang leaves only the four fixed columns.
	/// </summary>
	public DataTable List(int page, int pageSize, string condition,string sort)
	{
		DataTable table = new DataTable();
		table.Columns.Add("P1651_4_10", MapCSType("P1651_4_10"));
		table.Columns.Add("P1651_4_11", MapCSType("P1651_4_11"));
		table.Columns.Add("P1651_4_26", MapCSType("P1651_4_26"));
		table.Columns.Add("P1651_4_22", MapCSType("P1651_4_22"));
		if (Lang == string.Empty)
		{
			foreach (DataRow lang in Manager.Languages.Rows)
			{
				table.Columns.Add("P1651_4_13" + lang["P2131_4_65"], MapCSType("P1651_4_13"));
				table.Columns.Add("P1651_4_25" + lang["P2131_4_65"], MapCSType("P1651_4_25"));
				table.Columns.Add("P1651_4_27" + lang["P2131_4_65"], MapCSType("P1651_4_27"));
				table.Columns.Add("P1651_4_16" + lang["P2131_4_65"], MapCSType("P1651_4_16"));
				table.Columns.Add("P1651_4_18" + lang["P2131_4_65"], MapCSType("P1651_4_18"));
				table.Columns.Add("P1651_4_21" + lang["P2131_4_65"], MapCSType("P1651_4_21"));
			}
		}
		else if (Lang != null)
		{
			table.Columns.Add("P1651_4_13", MapCSType("P1651_4_13"));
			table.Columns.Add("P1651_4_25", MapCSType("P1651_4_25"));
			table.Columns.Add("P1651_4_27", MapCSType("P1651_4_27"));
			table.Columns.Add("P1651_4_16", MapCSType("P1651_4_16"));
			table.Columns.Add("P1651_4_18", MapCSType("P1651_4_18"));
			table.Columns.Add("P1651_4_21", MapCSType("P1651_4_21"));
		}

		Command.Parameters.Clear();
		StringBuilder cond = new StringBuilder();
		// A caller condition is ANDed with the language filter and wrapped in parentheses before
		// ParseCondition rewrites the builder. With Lang "en" the filter is LIKE '%|en|%', which
		// matches the delimited list written by Add and Modify.
		if (!string.IsNullOrEmpty(condition))
		{
			cond.Append(" WHERE ");
			if (!string.IsNullOrEmpty(Lang))
			{
				cond.Append("P1651_4_24 LIKE '%|" + EscapeLiteral(Lang) + "|%' AND ");
			}
			cond.Append("(" + condition + ")");
			ParseCondition(cond);
		}
		else if(!string.IsNullOrEmpty(Lang))
		{
			cond.Append(" WHERE "+MapColumn("P1651_4_24")+" LIKE '%|" + EscapeLiteral(Lang) + "|%'");
		}
		if (!string.IsNullOrEmpty(sort))
		{
			sort = " ORDER BY " + ParseSort(sort);
		}
		else
		{
			// Without a sort, the newest records come first, ordered by inner id descending.
			sort = " ORDER BY " + MapColumn("P1651_4_11")+" DESC";
		}

		StringBuilder sql = new StringBuilder("SELECT");
		// Paging is done on the client. TOP limits the fetch to everything up to the end of the
		// requested page: page 3 with pageSize 20 gives TOP 60, and the loop below skips the first
		// 40 rows. When page or pageSize is zero or less, TOP is omitted.
		if (page > 0 && pageSize > 0)
		{
			sql.Append(" TOP " + (page * pageSize));
		}
		sql.Append(" " + MapColumn("P1651_4_10"));
		sql.Append("," + MapColumn("P1651_4_11"));
		sql.Append("," + MapColumn("P1651_4_26"));
		sql.Append("," + MapColumn("P1651_4_22"));
		if (Lang == string.Empty)
		{
			foreach (DataRow lang in Manager.Languages.Rows)
			{
				sql.Append("," + MapColumn("P1651_4_13",lang["P2131_4_65"].ToString()));
				sql.Append("," + MapColumn("P1651_4_25",lang["P2131_4_65"].ToString()));
				sql.Append("," + MapColumn("P1651_4_27",lang["P2131_4_65"].ToString()));
				sql.Append("," + MapColumn("P1651_4_16",lang["P2131_4_65"].ToString()));
				sql.Append("," + MapColumn("P1651_4_18",lang["P2131_4_65"].ToString()));
				sql.Append("," + MapColumn("P1651_4_21",lang["P2131_4_65"].ToString()));
			}
		}
		else if (Lang != null)
		{
			sql.Append("," + MapColumn("P1651_4_13",Lang));
			sql.Append("," + MapColumn("P1651_4_25",Lang));
			sql.Append("," + MapColumn("P1651_4_27",Lang));
			sql.Append("," + MapColumn("P1651_4_16",Lang));
			sql.Append("," + MapColumn("P1651_4_18",Lang));
			sql.Append("," + MapColumn("P1651_4_21",Lang));
		}
		
		sql.Append(" FROM " + MapTable("O1651_4"));

		sql.Append(cond + sort);

		Command.CommandText = sql.ToString();

		int count = 0, got = 0, start = (page - 1) * pageSize;
		DataReader = Command.ExecuteReader();

		while (DataReader.Read())
		{
			// A pageSize of -1 returns every row. A pageSize of 0 stops at the first row read, so
			// the table comes back empty.
			if (pageSize != -1)
			{
				if (count < start)
				{
					count++;
					continue;
				}
				if (got == pageSize)
				{
					break;
				}
			}
			DataRow row = table.NewRow();
			int i = 0;
			row["P1651_4_10"] = DataReader[i++];
			row["P1651_4_11"] = DataReader[i++];
			row["P1651_4_26"] = DataReader[i++];
			row["P1651_4_22"] = DataReader[i++];
			// These branches must mirror the column branches above, both in order and in the Lang
			// cases, so that each positional read lands in the right column.
			if (Lang == string.Empty)
			{
				foreach (DataRow lang in Manager.Languages.Rows)
				{
					row["P1651_4_13" + lang["P2131_4_65"]] = DataReader[i++];
					row["P1651_4_25" + lang["P2131_4_65"]] = DataReader[i++];
					row["P1651_4_27" + lang["P2131_4_65"]] = DataReader[i++];
					row["P1651_4_16" + lang["P2131_4_65"]] = DataReader[i++];
					row["P1651_4_18" + lang["P2131_4_65"]] = DataReader[i++];
					row["P1651_4_21" + lang["P2131_4_65"]] = DataReader[i++];
				}
			}
			else if (Lang != null)
			{
				row["P1651_4_13"] = DataReader[i++];
				row["P1651_4_25"] = DataReader[i++];
				row["P1651_4_27"] = DataReader[i++];
				row["P1651_4_16"] = DataReader[i++];
				row["P1651_4_18"] = DataReader[i++];
				row["P1651_4_21"] = DataReader[i++];
			}
			table.Rows.Add(row);
			got++;
		}

		DataReader.Close();
		return table;
	}
    
	/// <summary>
	/// The WHERE clause is built the same way as in List, so the count matches the rows List can
	/// page through. Both copies must be changed together.
	/// </summary>
	public int GetRecordCount(string condition)
	{
		Command.Parameters.Clear();
		StringBuilder cond = new StringBuilder();
		if (!string.IsNullOrEmpty(condition))
		{
			cond.Append(" WHERE ");
			if (!string.IsNullOrEmpty(Lang))
			{
				cond.Append("P1651_4_24 LIKE '%|" + EscapeLiteral(Lang) + "|%' AND ");
			}
			cond.Append("(" + condition + ")");
			ParseCondition(cond);
		}
		else if (!string.IsNullOrEmpty(Lang))
		{
			cond.Append(" WHERE "+MapColumn("P1651_4_24")+" LIKE '%|" + EscapeLiteral(Lang) + "|%'");
		}
		Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1651_4") + cond;
		return Convert.ToInt32(Command.ExecuteScalar());
	}
    #endregion

	/// <summary>
	/// Doubles single quotes so the language code can sit inside a quoted SQL literal; null passes
	/// through unchanged.
	/// </summary>
	private static string EscapeLiteral(string value)
	{
		return value == null ? null : value.Replace("'", "''");
	}
}
}
