/*
 * Reads and writes rows of the O2218_17 table through the inherited OleDb Command and DataReader,
 * with table and column names resolved by MapTable and MapColumn. Rows are addressed either by the
 * Guid column P2218_17_217 or the integer column P2218_17_218, and GetInnerIDFromGuid and
 * GetGuidFromInnerID convert between the two. Each query method clears the shared Command's
 * parameters before adding its own, so calls on one instance must not overlap. Writes tag a row's
 * P2218_17_229 with the current Lang between pipes. List and GetRecordCount keep only rows whose
 * tag contains that Lang, joined to O2218_4 on P2218_4_147 = P2218_17_219.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using QuanoRen.PictureModule.Dal;

namespace QuanoRen.PictureModule.OleDb
{
	/// <summary>
	/// Implements IPictureComment and IDalBase on top of OleDbBase, which supplies Command,
	/// DataReader, Lang and the Map helpers used throughout.
	/// </summary>
	public class PictureComment : OleDbBase, IPictureComment, IDalBase
	{
        /// <summary>
		/// 获取内部ID
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			this.Command.Parameters.Clear();
			// OleDb binds parameters to the ? markers by position, so the name only needs to be
			// unique; this single parameter fills the one ? in the WHERE.
			this.Command.Parameters.Add("@" + "P2218_17_217", this.MapType("P2218_17_217")).Value = guid;
			
			this.Command.CommandText = "SELECT " + MapColumn("P2218_17_218") + " FROM " + this.MapTable("O2218_17") + " WHERE " + this.MapColumn("P2218_17_217") + "=?";
			object ret = this.Command.ExecuteScalar();
			// ExecuteScalar yields null when no row matches, and that is reported as 0; a found
			// value is unboxed as int, so P2218_17_218 must map to an integer column.
			if (ret == null)
			{
				return 0;
			}
			else
			{
				return (int)ret;
			}
		}

		/// <summary>
		/// 获取GUID
		/// </summary>
		public Guid GetGuidFromInnerID(Object id)
		{
			this.Command.Parameters.Clear();
			this.Command.Parameters.Add("@" + "P2218_17_218", this.MapType("P2218_17_218")).Value = id;
			
			this.Command.CommandText = "SELECT " + MapColumn("P2218_17_217") + " FROM " + this.MapTable("O2218_17") + " WHERE " + this.MapColumn("P2218_17_218") + "=?";
			object ret = this.Command.ExecuteScalar();
			// No matching row gives Guid.Empty; a found value is unboxed as Guid.
			if (ret == null)
			{
				return Guid.Empty;
			}
			else
			{
				return (Guid)ret;
			}
		}

        /// <summary>
        /// Returns one row as a dictionary keyed by the unmapped column names.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> coll = new Dictionary<string, object>();

            // The column order here fixes the reader indexes read back below.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P2218_17_217"));
            sb.Append("," + MapColumn("P2218_17_218"));
            sb.Append("," + MapColumn("P2218_17_219"));
            sb.Append("," + MapColumn("P2218_17_220"));
            sb.Append("," + MapColumn("P2218_17_221"));
            sb.Append("," + MapColumn("P2218_17_222"));
            sb.Append("," + MapColumn("P2218_17_223"));
            sb.Append("," + MapColumn("P2218_17_224"));
            sb.Append("," + MapColumn("P2218_17_225"));
            sb.Append("," + MapColumn("P2218_17_226"));
            sb.Append("," + MapColumn("P2218_17_227"));
            sb.Append(" FROM " + MapTable("O2218_17"));
            // A Guid argument selects by P2218_17_217; any other value is bound as P2218_17_218,
            // so 42 gives WHERE on the mapped P2218_17_218 with 42.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P2218_17_217") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P2218_17_217", MapType("P2218_17_217")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P2218_17_218") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@" + "P2218_17_218", MapType("P2218_17_218")).Value = id;
            }

            Command.CommandText = sb.ToString();
            DataReader = Command.ExecuteReader();
            // No matching row returns null rather than an empty dictionary.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();
            int i = 0;
            coll["P2218_17_217"] = DataReader[i++];
            coll["P2218_17_218"] = DataReader[i++];
            coll["P2218_17_219"] = DataReader[i++];
            // DBNull in P2218_17_220, P2218_17_223 and P2218_17_226 becomes Guid.Empty so callers
            // can cast those entries to Guid; the other columns keep DBNull as read.
            coll["P2218_17_220"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
            coll["P2218_17_221"] = DataReader[i++];
            coll["P2218_17_222"] = DataReader[i++];
            coll["P2218_17_223"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
            coll["P2218_17_224"] = DataReader[i++];
            coll["P2218_17_225"] = DataReader[i++];
            coll["P2218_17_226"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
            coll["P2218_17_227"] = DataReader[i++];

            DataReader.Close();

            return coll;
        }

        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // The caller's dictionary is changed in place, and Dictionary.Add throws
            // ArgumentException if it already holds P2218_17_229. With Lang "en" the stored tag is
            // |en|.
            item.Add("P2218_17_229", "|" + this.Lang + "|");
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            // Parameters were cleared above, so only those PrepareParameters adds for this item
            // are bound to the INSERT.
            PrepareParameters(columns, values, item);

            Command.CommandText = "INSERT INTO " + MapTable("O2218_17") + "(" + columns + ") VALUES(" + values + ")";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the row with inner id, first making sure its tag in P2218_17_229 includes the
        /// current Lang.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P2218_17_218", MapType("P2218_17_218")).Value = id;

            string lang = Command.CommandText = "SELECT " + MapColumn("P2218_17_229") + " FROM " + MapTable("O2218_17") +
            " WHERE " + MapColumn("P2218_17_218") + "=?";

            // Reads the row's current tag. If Lang is missing it is appended through the changes,
            // so |zh| with Lang en becomes |zh|en|; like Add, this adds to the caller's
            // dictionary.
            lang = Convert.ToString(Command.ExecuteScalar());
            if (!lang.Contains("|" + this.Lang + "|"))
            {
                changes.Add("P2218_17_229", lang + this.Lang + "|");
            }

            StringBuilder update = new StringBuilder("UPDATE " + MapTable("O2218_17") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(update, changes);
            // The id parameter goes after the SET parameters because OleDb matches parameters to ?
            // markers by position, and the WHERE marker comes last.
            Command.Parameters.Add("@" + "P2218_17_218", MapType("P2218_17_218")).Value = id;

            Command.CommandText = update + " WHERE " + MapColumn("P2218_17_218") + "=?";
            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            // The Guid must be read before the row is deleted. GetGuidFromInnerID reuses Command,
            // so its parameters are cleared again below.
            var articleGuid = this.GetGuidFromInnerID(id);
            Command.Parameters.Clear();
            Command.Parameters.Add("@" + "P2218_17_218", MapType("P2218_17_218")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O2218_17") + " WHERE " + MapColumn("P2218_17_218") + "=?";

            Command.ExecuteNonQuery();

            Command.Parameters.Clear();
            // Rows whose P2218_17_220 held the deleted row's Guid have it set to null, which Get
            // and List then report as Guid.Empty. If the id did not exist, articleGuid is
            // Guid.Empty and only rows holding that value are touched.
            Command.Parameters.Add("@" + "P2218_17_220", MapType("P2218_17_220")).Value = articleGuid;
            Command.CommandText = "UPDATE " + MapTable("O2218_17") + " SET " + MapColumn("P2218_17_220") +
                "=null WHERE " + MapColumn("P2218_17_220") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows for the current Lang, filtered by condition and ordered by
        /// sort.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
		{
            DataTable result = new DataTable();
            // The eleven O2218_17 columns are followed by P2218_17_230 and P2218_17_231, which are
            // filled from the joined O2218_4 columns P2218_4_148 and P2218_4_149.
            result.Columns.Add("P2218_17_217", MapCSType("P2218_17_217"));
            result.Columns.Add("P2218_17_218", MapCSType("P2218_17_218"));
            result.Columns.Add("P2218_17_219", MapCSType("P2218_17_219"));
            result.Columns.Add("P2218_17_220", MapCSType("P2218_17_220"));
            result.Columns.Add("P2218_17_221", MapCSType("P2218_17_221"));
            result.Columns.Add("P2218_17_222", MapCSType("P2218_17_222"));
            result.Columns.Add("P2218_17_223", MapCSType("P2218_17_223"));
            result.Columns.Add("P2218_17_224", MapCSType("P2218_17_224"));
            result.Columns.Add("P2218_17_225", MapCSType("P2218_17_225"));
            result.Columns.Add("P2218_17_226", MapCSType("P2218_17_226"));
            result.Columns.Add("P2218_17_227", MapCSType("P2218_17_227"));

            result.Columns.Add("P2218_17_230", MapCSType("P2218_17_230"));
            result.Columns.Add("P2218_17_231", MapCSType("P2218_17_231"));

			Command.Parameters.Clear();
            // The inner join drops rows whose P2218_17_219 has no matching P2218_4_147 in O2218_4.
            string join = " INNER JOIN " + MapTable("O2218_4") + " AS m " +
                " ON m." + MapColumn("P2218_4_147") + "=" + "mc." + MapColumn("P2218_17_219");
            StringBuilder where = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P2218_17_229" + " LIKE '%|" + this.Lang + "|%' AND ");
				
				where.Append("(" + condition + ")");
				
				// A term P2218_17_230=value is rewritten to compare the joined P2218_4_148
				// instead. For example, (P2218_17_230=5) becomes ( m.<mapped P2218_4_148>=5) with
				// the closing parenthesis carried in the captured value.
				Match match = Regex.Match(where.ToString(), @"(?<!\w)P2218_17_230\s?=\s?(?<v>.*)(\s|$)",
					RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					where.Remove(match.Index, match.Length);
                    where.Insert(match.Index, " m." + MapColumn("P2218_4_148") + "=" + match.Groups["v"].Value + " ");
				}
                
				// A term P2218_17_231 equal to a value in single or double quotes is rewritten
				// against the Lang-specific P2218_4_149 column, re-quoted with single quotes.
				match = Regex.Match(where.ToString(), @"(?<!\w)P2218_17_231\s?=\s?('|"")(?<v>.*?)\1(?=\s|\)|$)",
					RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
                    where.Remove(match.Index, match.Length);
                    where.Insert(match.Index, " m." + MapColumn("P2218_4_149", Lang) + "='" + match.Groups["v"].Value + "' ");
				}
				
				
				// The remaining text is then handed to ParseCondition with the main-table alias
				// mc.
				ParseCondition(where, "mc");
            }
            else
            {
                where.Append(" WHERE mc." + MapColumn("P2218_17_229") + " LIKE '%|" +
                     this.Lang + "|%'");
            }
            if (!String.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "mc");
            }
            else
            {
                // Without a sort, rows come in descending P2218_17_218 order.
                sort = " ORDER BY mc." + MapColumn("P2218_17_218") + " DESC";
            }

            StringBuilder _Command = new StringBuilder("SELECT");

            // TOP fetches only rows up to the end of the requested page. Page 3 with pageSize 10
            // fetches 30, and the loop below skips the first 20.
            if (page > 0 && pageSize > 0)
            {
                _Command.Append(" TOP " + (page * pageSize));
            }

            _Command.Append(" mc." + MapColumn("P2218_17_217"));
            _Command.Append(",mc." + MapColumn("P2218_17_218"));
            _Command.Append(",mc." + MapColumn("P2218_17_219"));
            _Command.Append(",mc." + MapColumn("P2218_17_220"));
            _Command.Append(",mc." + MapColumn("P2218_17_221"));
            _Command.Append(",mc." + MapColumn("P2218_17_222"));
            _Command.Append(",mc." + MapColumn("P2218_17_223"));
            _Command.Append(",mc." + MapColumn("P2218_17_224"));
            _Command.Append(",mc." + MapColumn("P2218_17_225"));
            _Command.Append(",mc." + MapColumn("P2218_17_226"));
            _Command.Append(",mc." + MapColumn("P2218_17_227"));
            _Command.Append(",m." + MapColumn("P2218_4_148"));
            _Command.Append(",m." + MapColumn("P2218_4_149", Lang));
            _Command.Append(" FROM " + MapTable("O2218_17") + " AS mc");
			_Command.Append(join + where + sort);

            Command.CommandText = _Command.ToString();
			int startIndex = 0;
			int retCount = 0;
			// offset counts the leading rows skipped on the client. pageSize -1 turns off both the
			// skipping and the limit, returning every row; pageSize 0 returns no rows because
			// retCount already equals it.
			int offset = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
				if (pageSize != -1)
				{
					if (startIndex < offset)
					{
						startIndex++;
						continue;
					}
					else
					{
						if (retCount == pageSize)
						{
							break;
						}
					}
				}
                DataRow row = result.NewRow();
                int i = 0;
                // Reader indexes follow the SELECT order above, and the last two come from the
                // joined table.
                row["P2218_17_217"] = DataReader[i++];
                row["P2218_17_218"] = DataReader[i++];
                row["P2218_17_219"] = DataReader[i++];
                row["P2218_17_220"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
                row["P2218_17_221"] = DataReader[i++];
                row["P2218_17_222"] = DataReader[i++];
                row["P2218_17_223"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
                row["P2218_17_224"] = DataReader[i++];
                row["P2218_17_225"] = DataReader[i++];
                row["P2218_17_226"] = (DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]); i++;
                row["P2218_17_227"] = DataReader[i++];
                row["P2218_17_230"] = DataReader[i++];
                row["P2218_17_231"] = DataReader[i++];
                result.Rows.Add(row);
				retCount++;
            }

            DataReader.Close();

			return result;
		}

        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            string join = " INNER JOIN " + MapTable("O2218_4") + " AS m " +
                " ON m." + MapColumn("P2218_4_147") + "=" + "mc." + MapColumn("P2218_17_219");
            StringBuilder where = new StringBuilder();
            if (!String.IsNullOrEmpty(condition))
            {
                where.Append(" WHERE P2218_17_229" + " LIKE '%|" + this.Lang + "|%' AND ");
				
				where.Append("(" + condition + ")");
				
				Match match = Regex.Match(where.ToString(), @"(?<!\w)P2218_17_230\s?=\s?(?<v>.*)(\s|$)",
					RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
					where.Remove(match.Index, match.Length);
                    where.Insert(match.Index, " m." + MapColumn("P2218_4_148") + "=" + match.Groups["v"].Value + " ");
				}
                
				match = Regex.Match(where.ToString(), @"(?<!\w)P2218_17_231\s?=\s?('|"")(?<v>.*?)\1(?=\s|\)|$)",
					RegexOptions.IgnoreCase | RegexOptions.Compiled);
				if (match.Success)
				{
                    where.Remove(match.Index, match.Length);
                    where.Insert(match.Index, " m." + MapColumn("P2218_4_149", Lang) + "='" + match.Groups["v"].Value + "' ");
				}
				
				
				ParseCondition(where, "mc");
            }
            else
            {
                where.Append(" WHERE mc." + MapColumn("P2218_17_229") + " LIKE '%|" +
                     this.Lang + "|%'");
            }
            // Uses the same join and filter text as List, so the count covers the rows List pages
            // through.
            Command.CommandText = "SELECT COUNT(*)" +
                   " FROM " + MapTable("O2218_17") + " AS mc" +
                    join + where;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the OleDbBase CheckRight property.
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
