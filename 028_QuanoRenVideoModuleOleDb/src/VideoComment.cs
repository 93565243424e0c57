/*
 * Reads and writes rows of table O1989_18 through the Command and DataReader inherited from
 * OleDbBase, turning logical keys such as P1989_18_252 into real names with MapTable, MapColumn
 * and MapType. Each method clears Command.Parameters, adds parameters in the order of the '?'
 * marks, sets CommandText and executes, so one call must finish before the next starts on the same
 * instance. Add and Modify maintain a pipe-delimited list of Lang values in P1989_18_263, and List
 * and GetRecordCount filter on it. List also joins O1989_10 for two extra columns and pages the
 * result on the client side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Data;

namespace QuanoRen.VideoModule.OleDb
{
    public class VideoComment:OleDbBase, QuanoRen.VideoModule.Dal.IVideoComment, IDalBase
    {
        /// <summary>
        /// Returns P1989_18_252 for the row whose P1989_18_251 equals guid. It returns 0 when no
        /// row matches, because ExecuteScalar yields null for an empty result. The cast needs the
        /// column to come back as an int.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)				   
        {
			Command.Parameters.Clear();
			// OleDb binds parameters by position, not by name, so this one parameter fills the
			// single '?' in the WHERE clause.
			Command.Parameters.Add("@P1989_18_251", MapType("P1989_18_251")).Value = guid;
			Command.CommandText = "SELECT " + MapColumn("P1989_18_252") + " FROM " + MapTable("O1989_18")
                   + " WHERE " + MapColumn("P1989_18_251") + "=?";
			object d = Command.ExecuteScalar();
			if (d == null)
			{
				return 0;
			}
			else
			{
				return (int)d;
			}
        }
        /// <summary>
        /// Does the reverse of GetInnerIDFromGuid and returns Guid.Empty when no row has this
        /// P1989_18_252 value.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)		     
        {
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_18_252", MapType("P1989_18_252")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1989_18_251") + " FROM " + MapTable("O1989_18")
                  + " WHERE " + MapColumn("P1989_18_252") + "=?";
			object d = Command.ExecuteScalar();
		    if (d == null)
		    {
		        return Guid.Empty;
		    }
		    else
		    {
		        return (Guid)d;
		    }
        }
        /// <summary>
        /// Returns one row as a dictionary keyed by logical column names, or null when nothing
        /// matches. A Guid id is matched against P1989_18_251, and any other value is matched
        /// against P1989_18_252.
        /// </summary>
        public Dictionary<string, object> Get(object id)  
        {
			var data=new Dictionary<string, object>();
			var sql = new StringBuilder("SELECT TOP 1");
		    sql.Append(" " + MapColumn("P1989_18_251"));
		    sql.Append("," + MapColumn("P1989_18_252"));
		    sql.Append("," + MapColumn("P1989_18_253"));
		    sql.Append("," + MapColumn("P1989_18_254"));
		    sql.Append("," + MapColumn("P1989_18_255"));
		    sql.Append("," + MapColumn("P1989_18_256"));
		    sql.Append("," + MapColumn("P1989_18_257"));
		    sql.Append("," + MapColumn("P1989_18_258"));
		    sql.Append("," + MapColumn("P1989_18_259"));
		    sql.Append("," + MapColumn("P1989_18_260"));
		    sql.Append("," + MapColumn("P1989_18_261"));
		    sql.Append(" FROM " + MapTable("O1989_18"));
			if (id is Guid)
			{
				sql.Append(" WHERE " + MapColumn("P1989_18_251") + "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_18_251", MapType("P1989_18_251")).Value = id;
			}
			else
			{
				sql.Append(" WHERE " +MapColumn("P1989_18_252")+ "=?");
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1989_18_252", MapType("P1989_18_252")).Value = id;
			}

			Command.CommandText = sql.ToString();
            DataReader = Command.ExecuteReader();
            // Closing the shared reader before returning null lets the next command on Command
            // run.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
			// Values are read by ordinal, so these assignments must stay in the same order as the
			// columns appended to the SELECT above.
			var c = 0;
		    data["P1989_18_251"] = DataReader[c++];
		    data["P1989_18_252"] = DataReader[c++];
		    data["P1989_18_253"] = DataReader[c++];
		    // P1989_18_254, P1989_18_257 and P1989_18_260 hold Guid.Empty instead of DBNull when
		    // the column is null, the same mapping List uses.
		    data["P1989_18_254"] = DataReader[c] == DBNull.Value ? Guid.Empty : DataReader[c];
		    c++;
		    data["P1989_18_255"] = DataReader[c++];
		    data["P1989_18_256"] = DataReader[c++];
		    data["P1989_18_257"] = DataReader[c] == DBNull.Value ? Guid.Empty : DataReader[c];
		    c++;
		    data["P1989_18_258"] = DataReader[c++];
		    data["P1989_18_259"] = DataReader[c++];
		    data["P1989_18_260"] = DataReader[c] == DBNull.Value ? Guid.Empty : DataReader[c];
		    c++;
		    data["P1989_18_261"] = DataReader[c++];
            DataReader.Close();
			return data;
        }
        /// <summary>
        /// Inserts a row built from item, tagged with the current language as '|Lang|'. That entry
        /// is added to the caller's dictionary, and Dictionary.Add throws if item already holds
        /// P1989_18_263.
        /// </summary>
        public void Add(Dictionary<string, object> item)   
        {
			Command.Parameters.Clear();
			item.Add("P1989_18_263", "|" + Lang + "|");
			var c = new StringBuilder();
			var v = new StringBuilder();
			// The builders c and v are handed to PrepareParameters and then spliced into the
			// column list and the VALUES list of the INSERT.
			PrepareParameters(c, v, item);
			Command.CommandText = "INSERT INTO "
                + MapTable("O1989_18") + "(" + c + ") VALUES(" + v + ")";
			Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Updates the row whose P1989_18_252 equals id with changes, after first making sure the
        /// row's language list includes the current Lang.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_18_252", MapType("P1989_18_252")).Value = id;
			Command.CommandText = "SELECT " + MapColumn("P1989_18_263")
			  + " FROM " + MapTable("O1989_18")
			  + " WHERE " + MapColumn("P1989_18_252") + "=?";
			var _langs = Convert.ToString(Command.ExecuteScalar());
			// For example, a stored list '|x|' with Lang 'y' does not contain '|y|', so changes
			// gets '|x|y|'. With Lang 'x' nothing is added. If changes already holds P1989_18_263,
			// Add throws ArgumentException.
			if (!_langs.Contains("|" + Lang + "|"))
			{
				changes.Add("P1989_18_263", _langs + Lang + "|");
			}
			var sql = new StringBuilder("UPDATE " + MapTable("O1989_18") + " SET ");

			Command.Parameters.Clear();
			PrepareParameters(sql, changes);
			// The id parameter goes in after the SET parameters because OleDb fills the '?' marks
			// in order, and the WHERE marker comes last in the text.
			Command.Parameters.Add("@P1989_18_252", MapType("P1989_18_252")).Value = id;
			Command.CommandText = sql 
                + " WHERE " + MapColumn("P1989_18_252") + "=?";

			Command.ExecuteNonQuery();
        }
        public void Delete(int id)
        {
			// The Guid is read before the DELETE because the row cannot be looked up afterwards.
			// The second statement then sets P1989_18_254 to null in every row whose P1989_18_254
			// held that Guid.
			var guid = GetGuidFromInnerID(id);
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_18_252", MapType("P1989_18_252")).Value = id;
			Command.CommandText = "DELETE FROM " 
                + MapTable("O1989_18") + " WHERE " + MapColumn("P1989_18_252") + "=?";
			Command.ExecuteNonQuery();
			
			Command.Parameters.Clear();
			Command.Parameters.Add("@P1989_18_254", MapType("P1989_18_254")).Value = guid;
			Command.CommandText = "UPDATE " + MapTable("O1989_18") + " SET "
				+ MapColumn("P1989_18_254") + "=null WHERE "
				+ MapColumn("P1989_18_254") + "=?";
			Command.ExecuteNonQuery();
        }
        /// <summary>
        /// Returns one page of O1989_18 rows (alias mc) joined with O1989_10 (alias m). Only rows
        /// tagged with the current Lang are included, optionally narrowed by condition and ordered
        /// by sort.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            var dt = new DataTable();
			dt.Columns.Add("P1989_18_251", MapCSType("P1989_18_251"));
			dt.Columns.Add("P1989_18_252", MapCSType("P1989_18_252"));
			dt.Columns.Add("P1989_18_253", MapCSType("P1989_18_253"));
			dt.Columns.Add("P1989_18_254", MapCSType("P1989_18_254"));
			dt.Columns.Add("P1989_18_255", MapCSType("P1989_18_255"));
			dt.Columns.Add("P1989_18_256", MapCSType("P1989_18_256"));
			dt.Columns.Add("P1989_18_257", MapCSType("P1989_18_257"));
			dt.Columns.Add("P1989_18_258", MapCSType("P1989_18_258"));
			dt.Columns.Add("P1989_18_259", MapCSType("P1989_18_259"));
			dt.Columns.Add("P1989_18_260", MapCSType("P1989_18_260"));
			dt.Columns.Add("P1989_18_261", MapCSType("P1989_18_261"));
			// These last two columns are filled from the joined table m, not from O1989_18.
			dt.Columns.Add("P1989_18_264", MapCSType("P1989_18_264"));
			dt.Columns.Add("P1989_18_265", MapCSType("P1989_18_265"));
			Command.Parameters.Clear();
			var j = " INNER JOIN " + MapTable("O1989_10") + " AS m ON m."
				+ MapColumn("P1989_10_176") + "=mc." + MapColumn("P1989_18_253");
			var where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1989_18_263 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				// A test on P1989_18_264 in condition is rewritten to test m's mapped
				// P1989_10_177. The greedy value group runs to the end of the text and is put back
				// after the new column, so everything after the '=' is kept.
				var r = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<!\w)P1989_18_264\s?=\s?(?<v>.*)(\s|$)",
					System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				if (r.Success)
				{
					where.Remove(r.Index, r.Length);
					where.Insert(r.Index, " m." + MapColumn("P1989_10_177") + "=" + r.Groups["v"].Value + " ");
				}
				// A quoted test on P1989_18_265 becomes a test on m's mapped P1989_10_178 for
				// Lang. The closing quote must be the same character as the opening one, and the
				// value is written back inside single quotes.
				r = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<!\w)P1989_18_265\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)",
					System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				if (r.Success)
				{
					where.Remove(r.Index, r.Length);
					where.Insert(r.Index, " m." + MapColumn("P1989_10_178", Lang) + "='" + r.Groups["v"].Value + "' ");
				}
				// The condition goes to ParseCondition with alias mc only after both rewrites.
				ParseCondition(where, "mc");
			}
			else
			{
				where.Append(" WHERE mc." + MapColumn("P1989_18_263") + " LIKE '%|"+Lang+"|%'");
				}
			if (!string.IsNullOrEmpty(sort))
			{
				sort = " ORDER BY " + ParseSort(sort, "mc");
			}
			else
			{
				// Without sort, rows come in descending P1989_18_252 order.
				sort = " ORDER BY mc." + MapColumn("P1989_18_252") + " DESC";
			}
			var sql = new StringBuilder("SELECT");
			// The query fetches the first page*pageSize rows, and the loop below skips the earlier
			// pages. For example, page 3 with pageSize 10 gives TOP 30 and f = 20, so rows 21 to
			// 30 are kept. If page or pageSize is not above 0, no TOP is added.
			if (page > 0 && pageSize > 0)
			{
				sql.Append(" TOP " + (page * pageSize));
			}
			sql.Append(" mc." + MapColumn("P1989_18_251"));
			sql.Append(",mc." + MapColumn("P1989_18_252"));
			sql.Append(",mc." + MapColumn("P1989_18_253"));
			sql.Append(",mc." + MapColumn("P1989_18_254"));
			sql.Append(",mc." + MapColumn("P1989_18_255"));
			sql.Append(",mc." + MapColumn("P1989_18_256"));
			sql.Append(",mc." + MapColumn("P1989_18_257"));
			sql.Append(",mc." + MapColumn("P1989_18_258"));
			sql.Append(",mc." + MapColumn("P1989_18_259"));
			sql.Append(",mc." + MapColumn("P1989_18_260"));
			sql.Append(",mc." + MapColumn("P1989_18_261"));
			sql.Append(",m." + MapColumn("P1989_10_177"));
			sql.Append(",m." + MapColumn("P1989_10_178", Lang));
			sql.Append(" FROM " + MapTable("O1989_18")+" AS mc");
			sql.Append(j);
			sql.Append(where);
			sql.Append(sort);
			Command.CommandText = sql.ToString();
			int s = 0, e = 0, f = (page - 1) * pageSize;
			DataReader = Command.ExecuteReader();
			while (DataReader.Read())
			{
				// With pageSize -1, neither skipping nor stopping happens, so every fetched row is
				// returned. With pageSize 0 and a positive page, the loop stops at the first row
				// and the table stays empty.
				if (pageSize != -1)
				{
					if (s < f)
					{
						s++;
						continue;
					}
					if (e == pageSize)
					{
						break;
					}
				}
				var row = dt.NewRow();
				var c = 0;
				// Ordinals follow the SELECT above, with the two m columns read last.
				row["P1989_18_251"] = DataReader[c++];
				row["P1989_18_252"] = DataReader[c++];
				row["P1989_18_253"] = DataReader[c++];
				row["P1989_18_254"] = DataReader[c] == DBNull.Value ? Guid.Empty : DataReader[c];
				c++;
				row["P1989_18_255"] = DataReader[c++];
				row["P1989_18_256"] = DataReader[c++];
				row["P1989_18_257"] = DataReader[c] == DBNull.Value ? Guid.Empty : DataReader[c];
				c++;
				row["P1989_18_258"] = DataReader[c++];
				row["P1989_18_259"] = DataReader[c++];
				row["P1989_18_260"] = DataReader[c] == DBNull.Value ? Guid.Empty : DataReader[c];
				c++;
				row["P1989_18_261"] = DataReader[c++];
				row["P1989_18_264"] = DataReader[c++];
				row["P1989_18_265"] = DataReader[c++];
				dt.Rows.Add(row);
				e++;
			}

			DataReader.Close();
			return dt;
		}
        /// <summary>
        /// Counts rows using the same join and WHERE building as List, so the total matches the set
        /// List pages through. Sort and paging do not apply here.
        /// </summary>
        public int GetRecordCount(string condition)
        {
			Command.Parameters.Clear();
			var j = " INNER JOIN " + MapTable("O1989_10") + " AS m ON m."
				+ MapColumn("P1989_10_176") + "=mc." + MapColumn("P1989_18_253");
			var where = new StringBuilder();
			if (!string.IsNullOrEmpty(condition))
			{
				where.Append(" WHERE P1989_18_263 LIKE '%|" + Lang + "|%' AND ");
				where.Append("(" + condition + ")");
				var r = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<!\w)P1989_18_264\s?=\s?(?<v>.*)(\s|$)",
					System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				if (r.Success)
				{
					where.Remove(r.Index, r.Length);
					where.Insert(r.Index, " m." + MapColumn("P1989_10_177") + "=" + r.Groups["v"].Value + " ");
				}
				r = System.Text.RegularExpressions.Regex.Match(where.ToString(), @"(?<!\w)P1989_18_265\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)",
					System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				if (r.Success)
				{
					where.Remove(r.Index, r.Length);
					where.Insert(r.Index, " m." + MapColumn("P1989_10_178", Lang) + "='" + r.Groups["v"].Value + "' ");
				}
				ParseCondition(where, "mc");
			}
			else
			{
				where.Append(" WHERE mc." + MapColumn("P1989_18_263") + " LIKE '%|" + Lang + "|%'");
			}
			Command.CommandText = "SELECT COUNT(*) FROM " 
                + MapTable("O1989_18") + " AS mc" + j + where;
			return Convert.ToInt32(Command.ExecuteScalar());
		}
        /// <summary>
        /// Explicit IDalBase implementation that passes reads and writes through to the inherited
        /// CheckRight member.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get
            {
                return CheckRight;
            }
            set
            {
                CheckRight = value;
            }
        }
	}
}
