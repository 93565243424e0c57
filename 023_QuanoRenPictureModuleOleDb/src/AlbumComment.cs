/*
 * Reads and writes rows of one mapped OleDb table: it converts between a row's Guid key and its
 * integer key, loads one row into a dictionary, inserts, updates and deletes rows, and lists or
 * counts rows joined to a second table. Every method reuses the inherited Command and clears its
 * parameters first. Parameters are positional "?" markers, so the order they are added must match
 * their order in the SQL text. A pipe-delimited tag column records which Lang values a row belongs
 * to: Add seeds it, Modify appends the current Lang when it is missing, and List and
 * GetRecordCount filter on it.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

using QuanoRen.PictureModule.Dal;
namespace QuanoRen.PictureModule.OleDb
{
	public class AlbumComment : OleDbBase, IAlbumComment, IDalBase
	{
		# region IAlbumComment Members
		/// <summary>
		/// Looks up the integer key for a Guid key and returns 0 when ExecuteScalar finds no row.
		/// The cast requires the column to come back as a boxed Int32.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2218_18_232", MapType("P2218_18_232")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P2218_18_233") + " FROM " + MapTable("O2218_18") + " WHERE " + MapColumn("P2218_18_232") + "=?";
			object o = Command.ExecuteScalar();
			if (o == null)
				return 0;
			return (int)o;
		}
		/// <summary>
		/// Does the reverse lookup of GetInnerIDFromGuid and returns Guid.Empty when no row
		/// matches.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2218_18_233", MapType("P2218_18_233")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P2218_18_232") + " FROM " + MapTable("O2218_18") + " WHERE " + MapColumn("P2218_18_233") + "=?";
			object o = Command.ExecuteScalar();
			if (o == null)
				return Guid.Empty;
			return (Guid)o;
		}
		/// <summary>
		/// A Guid argument selects by the Guid column, and any other type selects by the integer
		/// column. Returns null when nothing matches.
		/// </summary>
		public Dictionary<string, object> Get(object /* int id, Guid guid*/ id)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			StringBuilder strSQL = new StringBuilder("SELECT TOP 1");
			strSQL.Append(" " + MapColumn("P2218_18_232"));
			strSQL.Append("," + MapColumn("P2218_18_233"));
			strSQL.Append("," + MapColumn("P2218_18_234"));
			strSQL.Append("," + MapColumn("P2218_18_235"));
			strSQL.Append("," + MapColumn("P2218_18_236"));
			strSQL.Append("," + MapColumn("P2218_18_237"));
			strSQL.Append("," + MapColumn("P2218_18_238"));
			strSQL.Append("," + MapColumn("P2218_18_239"));
			strSQL.Append("," + MapColumn("P2218_18_240"));
			strSQL.Append("," + MapColumn("P2218_18_241"));
			strSQL.Append("," + MapColumn("P2218_18_242"));
			strSQL.Append(" FROM " + MapTable("O2218_18"));
			if (id is Guid)
			{
				strSQL.Append(" WHERE " + MapColumn("P2218_18_232") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2218_18_232", MapType("P2218_18_232")).Value = id;
			}
			else
			{
				strSQL.Append(" WHERE " + MapColumn("P2218_18_233") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P2218_18_233", MapType("P2218_18_233")).Value = id;
			}
			Command.CommandText = strSQL.ToString();
			DataReader = Command.ExecuteReader();
			if (DataReader.HasRows == false)
			{
				DataReader.Close();
				return null;
			}
			// Values are read by position, so these assignments must follow the column order of
			// the SELECT above.
			DataReader.Read();
			int i = 0;
			dictionary["P2218_18_232"] = DataReader[i++];
			dictionary["P2218_18_233"] = DataReader[i++];
			dictionary["P2218_18_234"] = DataReader[i++];
			// This column and the other two treated the same way are read as Guids, and DBNull
			// becomes Guid.Empty so callers do not have to handle DBNull.
			dictionary["P2218_18_235"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
			i++;
			dictionary["P2218_18_236"] = DataReader[i++];
			dictionary["P2218_18_237"] = DataReader[i++];
			dictionary["P2218_18_238"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
			i++;
			dictionary["P2218_18_239"] = DataReader[i++];
			dictionary["P2218_18_240"] = DataReader[i++];
			dictionary["P2218_18_241"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
			i++;
			dictionary["P2218_18_242"] = DataReader[i++];
			DataReader.Close();
			return dictionary;
		}
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// Changes the caller's dictionary, and Dictionary.Add throws if the caller already
			// supplied this key. With a Lang of "en" the stored tag is "|en|".
			item.Add("P2218_18_244", "|" + Lang + "|");
			StringBuilder strCol = new StringBuilder();
			StringBuilder strVal = new StringBuilder();
			PrepareParameters(strCol, strVal, item);
			Command.CommandText = "INSERT INTO " + MapTable("O2218_18") + "(" + strCol + ") VALUES(" + strVal + ")";
			Command.ExecuteNonQuery();
		}
		public void Modify(int id, Dictionary<string, object> changes)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P2218_18_233", MapType("P2218_18_233")).Value = id;
			// Reads the existing language tag first so that the current Lang is added to it only
			// once.
			Command.CommandText = "SELECT " + MapColumn("P2218_18_244") + " FROM " + MapTable("O2218_18") + " WHERE " + MapColumn("P2218_18_233") + "=?";
			string plng = Convert.ToString(Command.ExecuteScalar());
			if (!plng.Contains("|" + Lang + "|"))
			{
				// Appends rather than replaces. For example, a stored "|en|" with Lang "fr"
				// becomes "|en|fr|". Like Add, this throws if changes already holds the key.
				changes.Add("P2218_18_244", plng + Lang + "|");
			}
			StringBuilder strSQL = new StringBuilder("UPDATE " + MapTable("O2218_18") + " SET ");
			// Clears the SELECT's parameter. The SET parameters then go in first and the id goes
			// in last, because the WHERE placeholder comes last in the text.
			Command.Parameters.Clear();
			PrepareParameters(strSQL, changes);
			Command.Parameters.Add("@P2218_18_233", MapType("P2218_18_233")).Value = id;
			Command.CommandText = strSQL + " WHERE " + MapColumn("P2218_18_233") + "=?";
			Command.ExecuteNonQuery();
		}
		public void Delete(int id)
		{
			// The Guid has to be read before the row is deleted, because afterwards the lookup
			// would find nothing.
			Guid guid = GetGuidFromInnerID(id);

			Command.Parameters.Clear();
			Command.Parameters.Add("@P2218_18_233", MapType("P2218_18_233")).Value = id;
			Command.CommandText = "DELETE FROM " + MapTable("O2218_18") + " WHERE " + MapColumn("P2218_18_233") + "=?";
			Command.ExecuteNonQuery();

			Command.Parameters.Clear();
			// Any rows whose column 235 holds the deleted row's Guid have that column set to null,
			// which Get and List then report as Guid.Empty.
			Command.Parameters.Add("@P2218_18_235", MapType("P2218_18_235")).Value = guid;
			Command.CommandText = "UPDATE " + MapTable("O2218_18") + " SET " + MapColumn("P2218_18_235") + "=null WHERE " + MapColumn("P2218_18_235") + "=?";

			Command.ExecuteNonQuery();
		}
		/// <summary>
		/// Returns the 11 own columns plus 2 columns from the table joined as m. It fetches the
		/// first page*pageSize rows and skips the earlier pages while reading.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("P2218_18_232", MapCSType("P2218_18_232"));
			dataTable.Columns.Add("P2218_18_233", MapCSType("P2218_18_233"));
			dataTable.Columns.Add("P2218_18_234", MapCSType("P2218_18_234"));
			dataTable.Columns.Add("P2218_18_235", MapCSType("P2218_18_235"));
			dataTable.Columns.Add("P2218_18_236", MapCSType("P2218_18_236"));
			dataTable.Columns.Add("P2218_18_237", MapCSType("P2218_18_237"));
			dataTable.Columns.Add("P2218_18_238", MapCSType("P2218_18_238"));
			dataTable.Columns.Add("P2218_18_239", MapCSType("P2218_18_239"));
			dataTable.Columns.Add("P2218_18_240", MapCSType("P2218_18_240"));
			dataTable.Columns.Add("P2218_18_241", MapCSType("P2218_18_241"));
			dataTable.Columns.Add("P2218_18_242", MapCSType("P2218_18_242"));
			dataTable.Columns.Add("P2218_18_245", MapCSType("P2218_18_245"));
			dataTable.Columns.Add("P2218_18_246", MapCSType("P2218_18_246"));
			Command.Parameters.Clear();
			string strFrom = " INNER JOIN " + MapTable("O2218_1") + " AS m ON m." + MapColumn("P2218_1_85") + "=mc." + MapColumn("P2218_18_234");
			StringBuilder strWhere = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				// The caller's condition is wrapped in parentheses and ANDed with the language
				// filter.
				strWhere.Append(" WHERE P2218_18_244 LIKE '%|" + Lang + "|%' AND ");
				strWhere.Append("(" + condition + ")");

				// Rewrites the first P2218_18_245 comparison so that it targets the joined table.
				// The greedy value runs to the last whitespace or to the end. For example, "...
				// AND (P2218_18_245=5)" captures "5)" and becomes " m.<col>=5) ".
				Match m = Regex.Match(strWhere.ToString(), @"(?<!\w)P2218_18_245\s?=\s?(?<v>.*)(\s|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (m.Success)
				{
					strWhere.Remove(m.Index, m.Length);
					strWhere.Insert(m.Index, " m." + MapColumn("P2218_1_86") + "=" + m.Groups["v"].Value + " ");
				}
				// Rewrites the first quoted P2218_18_246 comparison to the joined column for the
				// current Lang. Single or double quotes are accepted, and the value is always
				// re-emitted in single quotes, so "abc" becomes 'abc'.
				m = Regex.Match(strWhere.ToString(), @"(?<!\w)P2218_18_246\s?=\s?('|"")(?<v>.*?)\1(?=\s|\)|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (m.Success)
				{
					strWhere.Remove(m.Index, m.Length);
					strWhere.Insert(m.Index, " m." + MapColumn("P2218_1_87", Lang) + "='" + m.Groups["v"].Value + "' ");
				}
				// ParseCondition receives the rewritten text together with the mc alias.
				ParseCondition(strWhere, "mc");
			}
			else
			{
				strWhere.Append(" WHERE mc." + MapColumn("P2218_18_244") + " LIKE '%|" + Lang + "|%'");
			}
			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "mc");
			}
			else
			{
				// Without a sort, rows come in descending order of the integer key.
				sort = " ORDER BY mc." + MapColumn("P2218_18_233") + " DESC";
			}
			StringBuilder strSelectSQL = new StringBuilder("SELECT");
			if (page > 0 && pageSize > 0)
			{
				// TOP is added only when both page and pageSize are positive. Page 3 of size 10
				// fetches 30 rows.
				strSelectSQL.Append(" TOP " + (page * pageSize));
			}
			strSelectSQL.Append(" mc." + MapColumn("P2218_18_232"));
			strSelectSQL.Append(",mc." + MapColumn("P2218_18_233"));
			strSelectSQL.Append(",mc." + MapColumn("P2218_18_234"));
			strSelectSQL.Append(",mc." + MapColumn("P2218_18_235"));
			strSelectSQL.Append(",mc." + MapColumn("P2218_18_236"));
			strSelectSQL.Append(",mc." + MapColumn("P2218_18_237"));
			strSelectSQL.Append(",mc." + MapColumn("P2218_18_238"));
			strSelectSQL.Append(",mc." + MapColumn("P2218_18_239"));
			strSelectSQL.Append(",mc." + MapColumn("P2218_18_240"));
			strSelectSQL.Append(",mc." + MapColumn("P2218_18_241"));
			strSelectSQL.Append(",mc." + MapColumn("P2218_18_242"));
			strSelectSQL.Append(",m." + MapColumn("P2218_1_86"));
			strSelectSQL.Append(",m." + MapColumn("P2218_1_87", Lang));
			strSelectSQL.Append(" FROM " + MapTable("O2218_18") + " AS mc");
			Command.CommandText = strSelectSQL + strFrom + strWhere + sort;

			int index = 0, count = 0;
			// For page 3 of size 10 this is 20, so rows 0 to 19 are skipped and rows 20 to 29 are
			// kept.
			int min = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 turns off skipping and limiting. With no TOP either, every
				// matching row is returned. A pageSize of 0 breaks on the first row and returns an
				// empty table.
				if (pageSize != -1)
				{
					if (index < min)
					{
						index++;
						continue;
					}
					if (count == pageSize)
					{
						break;
					}
				}
				DataRow dataRow = dataTable.NewRow();
				int i = 0;
				dataRow["P2218_18_232"] = DataReader[i++];
				dataRow["P2218_18_233"] = DataReader[i++];
				dataRow["P2218_18_234"] = DataReader[i++];
				// These reads follow the same order and Guid.Empty substitution as Get, plus the
				// two joined columns at the end.
				dataRow["P2218_18_235"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
				i++;
				dataRow["P2218_18_236"] = DataReader[i++];
				dataRow["P2218_18_237"] = DataReader[i++];
				dataRow["P2218_18_238"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
				i++;
				dataRow["P2218_18_239"] = DataReader[i++];
				dataRow["P2218_18_240"] = DataReader[i++];
				dataRow["P2218_18_241"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
				i++;
				dataRow["P2218_18_242"] = DataReader[i++];
				dataRow["P2218_18_245"] = DataReader[i++];
				dataRow["P2218_18_246"] = DataReader[i++];
				dataTable.Rows.Add(dataRow);
				count++;
			}
			DataReader.Close();
			return dataTable;
		}
		/// <summary>
		/// Builds the same joined WHERE clause as List, so the count matches the rows List can page
		/// through. Any change to one clause must also be made in the other.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			Command.Parameters.Clear();
			string strFrom = " INNER JOIN " + MapTable("O2218_1") + " AS m ON m." + MapColumn("P2218_1_85") + "=mc." + MapColumn("P2218_18_234");
			StringBuilder strWhere = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				strWhere.Append(" WHERE P2218_18_244 LIKE '%|" + Lang + "|%' AND ");
				strWhere.Append("(" + condition + ")");

				Match m = Regex.Match(strWhere.ToString(), @"(?<!\w)P2218_18_245\s?=\s?(?<v>.*)(\s|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (m.Success)
				{
					strWhere.Remove(m.Index, m.Length);
					strWhere.Insert(m.Index, " m." + MapColumn("P2218_1_86") + "=" + m.Groups["v"].Value + " ");
				}
				m = Regex.Match(strWhere.ToString(), @"(?<!\w)P2218_18_246\s?=\s?('|"")(?<v>.*?)\1(?=\s|\)|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (m.Success)
				{
					strWhere.Remove(m.Index, m.Length);
					strWhere.Insert(m.Index, " m." + MapColumn("P2218_1_87", Lang) + "='" + m.Groups["v"].Value + "' ");
				}
				ParseCondition(strWhere, "mc");
			}
			else
			{
				strWhere.Append(" WHERE mc." + MapColumn("P2218_18_244") + " LIKE '%|" + Lang + "|%'");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_18") + " AS mc" + strFrom + strWhere;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		# endregion
		# region IDalBase Members
		/// <summary>
		/// An explicit interface implementation that is reachable only through an IDalBase
		/// reference. Both the getter and the setter pass straight through to the inherited
		/// CheckRight.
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
		# endregion
	}
}
