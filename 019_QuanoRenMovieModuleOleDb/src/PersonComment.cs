/*
 * Reads and writes rows of the table mapped from O1998_17 through OleDb, keyed both by a Guid in
 * P1998_17_209 and by an integer in P1998_17_210. It covers conversion between the two keys,
 * single-row reads into a dictionary, inserts, updates and deletes, and paged listing and counting
 * joined to the table mapped from O1998_5. Every method reuses the inherited Command, clearing its
 * parameters before binding new ones. Because OleDb binds ? placeholders by position, parameters
 * are added in the order they appear in the SQL. P1998_17_220 holds a |-delimited language list
 * that Add and Modify extend and that List and GetRecordCount filter on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.Common;
using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.OleDb
{
	public class PersonComment : OleDbBase, IPersonComment, IDalBase
	{
		/// <summary>
		/// Returns the integer key of the row whose P1998_17_209 equals guid, or 0 when no row
		/// matches, since ExecuteScalar yields null for an empty result.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			Command.Parameters.Clear();
			this.Command.Parameters.Add("@P1998_17_209", MapType("P1998_17_209")).Value = guid;
			this.Command.CommandText = "SELECT " + MapColumn("P1998_17_210") + " FROM " + MapTable("O1998_17") + " WHERE " + MapColumn("P1998_17_209") + "=?";
			object result = Command.ExecuteScalar();
			if (result == null)
				return 0;

			return (int)result;
		}
		/// <summary>
		/// Inverse of GetInnerIDFromGuid: returns Guid.Empty when no row has the given
		/// P1998_17_210.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_17_210", MapType("P1998_17_210")).Value = id;
			this.Command.CommandText = "SELECT " + MapColumn("P1998_17_209") + " FROM " + MapTable("O1998_17") + " WHERE " + MapColumn("P1998_17_210") + "=?";
			object result = Command.ExecuteScalar();
			if (result == null)
				return Guid.Empty;

			return (Guid)result;
		}
		/// <summary>
		/// Selects by P1998_17_209 when id is a Guid and by P1998_17_210 for any other type, and
		/// returns null if nothing matches; the reader is read by index, so the SELECT list and the
		/// assignments below must stay in the same order.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> temp = new Dictionary<string, object>();
			StringBuilder cmd = new StringBuilder("SELECT TOP 1");
			cmd.Append(" " + MapColumn("P1998_17_209"));
			cmd.Append("," + MapColumn("P1998_17_210"));
			cmd.Append("," + MapColumn("P1998_17_211"));
			cmd.Append("," + MapColumn("P1998_17_212"));
			cmd.Append("," + MapColumn("P1998_17_213"));
			cmd.Append("," + MapColumn("P1998_17_214"));
			cmd.Append("," + MapColumn("P1998_17_215"));
			cmd.Append("," + MapColumn("P1998_17_216"));
			cmd.Append("," + MapColumn("P1998_17_217"));
			cmd.Append("," + MapColumn("P1998_17_218"));
			cmd.Append("," + MapColumn("P1998_17_219"));
			cmd.Append("," + MapColumn("P1998_17_223"));
			cmd.Append(" FROM " + MapTable("O1998_17"));
			if (id is Guid)
			{
				cmd.Append(" WHERE " + MapColumn("P1998_17_209") + "=?");
				this.Command.Parameters.Clear();
				Command.Parameters.Add("@P1998_17_209", MapType("P1998_17_209")).Value = id;
			}
			else
			{
				cmd.Append(" WHERE " + MapColumn("P1998_17_210") + "=?");
				this.Command.Parameters.Clear();
				Command.Parameters.Add("@P1998_17_210", MapType("P1998_17_210")).Value = id;
			}
			this.Command.CommandText = cmd.ToString();

			// DataReader is an inherited member shared with List; it is closed on both exits
			// because an open reader keeps the connection from running the next command.
			DataReader = Command.ExecuteReader();
			if (!DataReader.HasRows)
			{
				DataReader.Close();
				return null;
			}
			DataReader.Read();
			int i = 0;
			temp["P1998_17_209"] = DataReader[i++];
			temp["P1998_17_210"] = DataReader[i++];
			temp["P1998_17_211"] = DataReader[i++];
			// DBNull in P1998_17_212, P1998_17_215 and P1998_17_218 becomes Guid.Empty, so callers
			// never get DBNull for these three; the other columns are passed on as read.
			temp["P1998_17_212"] = (DataReader[i] == System.DBNull.Value ? Guid.Empty : DataReader[i]); i++;
			temp["P1998_17_213"] = DataReader[i++];
			temp["P1998_17_214"] = DataReader[i++];
			temp["P1998_17_215"] = (DataReader[i] == System.DBNull.Value ? Guid.Empty : DataReader[i]); i++;
			temp["P1998_17_216"] = DataReader[i++];
			temp["P1998_17_217"] = DataReader[i++];
			temp["P1998_17_218"] = (DataReader[i] == System.DBNull.Value ? Guid.Empty : DataReader[i]); i++;
			temp["P1998_17_219"] = DataReader[i++];
			temp["P1998_17_223"] = DataReader[i++];
			DataReader.Close();
			return temp;
		}
		public void Add(Dictionary<string, object> item)
		{
			Command.Parameters.Clear();
			// Tags the new row with the current language as |Lang|, e.g. |en| when Lang is en;
			// this changes the caller's dictionary, and Dictionary.Add throws if the item already
			// holds P1998_17_220.
			item.Add("P1998_17_220", "|" + Lang + "|");

			StringBuilder cols = new StringBuilder();
			StringBuilder vals = new StringBuilder();
			this.PrepareParameters(cols, vals, item);
			this.Command.CommandText = "INSERT INTO " + MapTable("O1998_17") + "(" + cols + ") VALUES(" + vals + ")";
			Command.ExecuteNonQuery();
		}
		public void Modify(int id, Dictionary<string, object> changes)
		{
			this.Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_17_210", MapType("P1998_17_210")).Value = id;
			this.Command.CommandText = "SELECT " + MapColumn("P1998_17_220") + " FROM " + MapTable("O1998_17") + " WHERE " + MapColumn("P1998_17_210") + "=?";
			// Convert.ToString turns a null scalar into an empty string, so a missing row does not
			// throw here.
			string lang = Convert.ToString(Command.ExecuteScalar());
			// Adds the language only once: with a stored |en| and Lang fr the value becomes
			// |en|fr|, while with Lang en it is left unchanged; changes.Add throws if the caller
			// already supplied P1998_17_220.
			if (!lang.Contains("|" + Lang + "|"))
				changes.Add("P1998_17_220", lang + Lang + "|");

			StringBuilder cmd = new StringBuilder("UPDATE " + MapTable("O1998_17") + " SET ");
			this.Command.Parameters.Clear();
			this.PrepareParameters(cmd, changes);
			// The id is bound after the SET parameters because the WHERE placeholder is the last ?
			// in the statement.
			Command.Parameters.Add("@P1998_17_210", MapType("P1998_17_210")).Value = id;
			this.Command.CommandText = cmd + " WHERE " + MapColumn("P1998_17_210") + "=?";
			Command.ExecuteNonQuery();
		}
		public void Delete(int id)
		{
			// The Guid has to be read before the delete, since the row is gone afterwards.
			Guid guid = GetGuidFromInnerID(id);
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_17_210", MapType("P1998_17_210")).Value = id;
			this.Command.CommandText = "DELETE FROM " + MapTable("O1998_17") + " WHERE " + MapColumn("P1998_17_210") + "=?";
			Command.ExecuteNonQuery();

			// Clears P1998_17_212 on every remaining row that held the deleted row's Guid.
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1998_17_212", MapType("P1998_17_212")).Value = guid;
			this.Command.CommandText = "UPDATE " + MapTable("O1998_17") + " SET " + MapColumn("P1998_17_212") + "=null" + " WHERE " + MapColumn("P1998_17_212") + "=?";
			Command.ExecuteNonQuery();
		}
		/// <summary>
		/// The result has the twelve columns read by Get plus P1998_17_221 and P1998_17_222, which
		/// come from the joined table aliased s.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			DataTable temp = new DataTable();
			temp.Columns.Add("P1998_17_209", MapCSType("P1998_17_209"));
			temp.Columns.Add("P1998_17_210", MapCSType("P1998_17_210"));
			temp.Columns.Add("P1998_17_211", MapCSType("P1998_17_211"));
			temp.Columns.Add("P1998_17_212", MapCSType("P1998_17_212"));
			temp.Columns.Add("P1998_17_213", MapCSType("P1998_17_213"));
			temp.Columns.Add("P1998_17_214", MapCSType("P1998_17_214"));
			temp.Columns.Add("P1998_17_215", MapCSType("P1998_17_215"));
			temp.Columns.Add("P1998_17_216", MapCSType("P1998_17_216"));
			temp.Columns.Add("P1998_17_217", MapCSType("P1998_17_217"));
			temp.Columns.Add("P1998_17_218", MapCSType("P1998_17_218"));
			temp.Columns.Add("P1998_17_219", MapCSType("P1998_17_219"));
			temp.Columns.Add("P1998_17_223", MapCSType("P1998_17_223"));
			temp.Columns.Add("P1998_17_221", MapCSType("P1998_17_221"));
			temp.Columns.Add("P1998_17_222", MapCSType("P1998_17_222"));
			this.Command.Parameters.Clear();
			// Inner join: rows of sc with no matching s row are left out of both List and
			// GetRecordCount.
			string join = " INNER JOIN " + MapTable("O1998_5") + " AS s ON s." + MapColumn("P1998_5_37") + "=sc." + MapColumn("P1998_17_211");
			StringBuilder cond = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				cond.Append(" WHERE P1998_17_220 LIKE '%|" + Lang + "|%' AND ");
				cond.Append("(" + condition + ")");
				// Terms on P1998_17_221 and P1998_17_222 refer to columns of s, not sc, so they
				// are rewritten to the s columns before ParseCondition handles the rest with the
				// sc alias; a P1998_17_222 value must be in single or double quotes and is put
				// back in single quotes.
				Match match = Regex.Match(cond.ToString(), @"(?<!\w)P1998_17_221\s?=\s?(?<v>.*)(\s|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					cond.Remove(match.Index, match.Length);
					cond.Insert(match.Index, " s." + MapColumn("P1998_5_38") + "=" + match.Groups["v"].Value + " ");
				}
				match = Regex.Match(cond.ToString(), @"(?<!\w)P1998_17_222\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					cond.Remove(match.Index, match.Length);
					cond.Insert(match.Index, " s." + MapColumn("P1998_5_42", Lang) + "='" + match.Groups["v"].Value + "' ");
				}
				ParseCondition(cond, "sc");
			}
			else
				cond.Append(" WHERE sc." + MapColumn("P1998_17_220") + " LIKE '%|" + Lang + "|%'");
			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "sc");
			}
			else
				sort = " ORDER BY sc." + MapColumn("P1998_17_210") + " DESC";

			StringBuilder cmd = new StringBuilder("SELECT");
			// Paging is split between SQL and the loop below: TOP page*pageSize limits the result,
			// and the loop skips the first (page-1)*pageSize rows. For page 3 and pageSize 10 the
			// query returns up to 30 rows, 20 are skipped and up to 10 are kept.
			if (page > 0 && pageSize > 0)
			{
				cmd.Append(" TOP " + (page * pageSize));
			}
			cmd.Append(" sc." + MapColumn("P1998_17_209"));
			cmd.Append(",sc." + MapColumn("P1998_17_210"));
			cmd.Append(",sc." + MapColumn("P1998_17_211"));
			cmd.Append(",sc." + MapColumn("P1998_17_212"));
			cmd.Append(",sc." + MapColumn("P1998_17_213"));
			cmd.Append(",sc." + MapColumn("P1998_17_214"));
			cmd.Append(",sc." + MapColumn("P1998_17_215"));
			cmd.Append(",sc." + MapColumn("P1998_17_216"));
			cmd.Append(",sc." + MapColumn("P1998_17_217"));
			cmd.Append(",sc." + MapColumn("P1998_17_218"));
			cmd.Append(",sc." + MapColumn("P1998_17_219"));
			cmd.Append(",sc." + MapColumn("P1998_17_223"));
			cmd.Append(",s." + MapColumn("P1998_5_38"));
			cmd.Append(",s." + MapColumn("P1998_5_42", Lang));
			cmd.Append(" FROM " + MapTable("O1998_17") + " AS sc");
			cmd.Append(join + cond + sort);

			this.Command.CommandText = cmd.ToString();
			int i = 0;
			int j = 0;
			int start = (page - 1) * pageSize;

			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// A pageSize of -1 turns paging off: no TOP is added and every row is copied. A
				// pageSize of 0 makes j equal pageSize on the first kept row, so the table comes
				// back empty.
				if (pageSize != -1)
				{
					if (i < start)
					{
						i++;
						continue;
					}
					else if (j == pageSize)
						break;
				}

				DataRow row = temp.NewRow();
				int k = 0;
				row["P1998_17_209"] = DataReader[k++];
				row["P1998_17_210"] = DataReader[k++];
				row["P1998_17_211"] = DataReader[k++];
				// The reader indexes follow the SELECT list above, with the two s columns read
				// last.
				row["P1998_17_212"] = (DataReader[k] == System.DBNull.Value ? Guid.Empty : DataReader[k]); k++;
				row["P1998_17_213"] = DataReader[k++];
				row["P1998_17_214"] = DataReader[k++];
				row["P1998_17_215"] = (DataReader[k] == System.DBNull.Value ? Guid.Empty : DataReader[k]); k++;
				row["P1998_17_216"] = DataReader[k++];
				row["P1998_17_217"] = DataReader[k++];
				row["P1998_17_218"] = (DataReader[k] == System.DBNull.Value ? Guid.Empty : DataReader[k]); k++;
				row["P1998_17_219"] = DataReader[k++];
				row["P1998_17_223"] = DataReader[k++];
				row["P1998_17_221"] = DataReader[k++];
				row["P1998_17_222"] = DataReader[k++];
				temp.Rows.Add(row);
				j++;
			}
			DataReader.Close();
			return temp;
		}
		/// <summary>
		/// Uses the same language filter, join and condition rewriting as List, so the count
		/// matches the rows List pages through.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			this.Command.Parameters.Clear();
			string join = " INNER JOIN " + MapTable("O1998_5") + " AS s ON s." + MapColumn("P1998_5_37") + "=sc." + MapColumn("P1998_17_211");
			StringBuilder cond = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				cond.Append(" WHERE P1998_17_220 LIKE '%|" + Lang + "|%' AND ");
				cond.Append("(" + condition + ")");
				Match match = Regex.Match(cond.ToString(), @"(?<!\w)P1998_17_221\s?=\s?(?<v>.*)(\s|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					cond.Remove(match.Index, match.Length);
					cond.Insert(match.Index, " s." + MapColumn("P1998_5_38") + "=" + match.Groups["v"].Value + " ");
				}
				match = Regex.Match(cond.ToString(), @"(?<!\w)P1998_17_222\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					cond.Remove(match.Index, match.Length);
					cond.Insert(match.Index, " s." + MapColumn("P1998_5_42", Lang) + "='" + match.Groups["v"].Value + "' ");
				}
				ParseCondition(cond, "sc");
			}
			else
				cond.Append(" WHERE sc." + MapColumn("P1998_17_220") + " LIKE '%|" + Lang + "|%'");
			this.Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_17") + " sc" + join + cond;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
		/// <summary>
		/// Explicit IDalBase implementation that only forwards to the inherited CheckRight.
		/// </summary>
		bool IDalBase.CheckRight
		{
			get { return base.CheckRight; }
			set { base.CheckRight = value; }
		}
	}

}
