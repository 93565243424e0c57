/*
 * Reads and writes rows of the mapped table O2194_6 through OleDb, finding a row either by the
 * Guid in P2194_6_71 or by the integer in P2194_6_72. The data methods share the inherited Command
 * and DataReader, and each one clears the parameters before it builds a new statement. OleDb
 * matches parameters to the positional ? placeholders in order, so parameters must be added in the
 * order their placeholders appear. Add and Modify tag the P2194_6_83 column with the current Lang
 * between pipe characters, and List and GetRecordCount return only rows whose tag contains it.
 * Those two methods also join each row to O2194_2 and rewrite P2194_6_84 and P2194_6_85 in caller
 * conditions into columns of that joined table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using QuanoRen.ArticleModule.Dal;

namespace QuanoRen.ArticleModule.OleDb
{
    public class ArticleComment : OleDbBase, IArticleComment, IDalBase
    {
        /// <summary>
        /// Looks up the integer P2194_6_72 for a row by its P2194_6_71 Guid.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_6_71", MapType("P2194_6_71")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2194_6_72") + " FROM " + MapTable("O2194_6") + " WHERE " + MapColumn("P2194_6_71") + "=?";
            // ExecuteScalar yields null when no row matches, which becomes 0 here.
            object r = Command.ExecuteScalar();
            if (r == null)
                return 0;
            return (int)r;
        }

        /// <summary>
        /// The reverse lookup: returns the Guid for an integer id, or Guid.Empty when no row
        /// matches.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_6_72", MapType("P2194_6_72")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2194_6_71") + " FROM " + MapTable("O2194_6") + " WHERE " + MapColumn("P2194_6_72") + "=?";
            object r = Command.ExecuteScalar();
            if (r == null)
                return Guid.Empty;
            return (Guid)r;
        }

        /// <summary>
        /// Loads a single row as a name-to-value map, or returns null when nothing matches.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> lst = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P2194_6_71"));
            sb.Append("," + MapColumn("P2194_6_72"));
            sb.Append("," + MapColumn("P2194_6_73"));
            sb.Append("," + MapColumn("P2194_6_74"));
            sb.Append("," + MapColumn("P2194_6_75"));
            sb.Append("," + MapColumn("P2194_6_76"));
            sb.Append("," + MapColumn("P2194_6_77"));
            sb.Append("," + MapColumn("P2194_6_78"));
            sb.Append("," + MapColumn("P2194_6_79"));
            sb.Append("," + MapColumn("P2194_6_80"));
            sb.Append("," + MapColumn("P2194_6_81"));
            sb.Append("," + MapColumn("P2194_6_82"));
            sb.Append(" FROM " + MapTable("O2194_6"));
            // A Guid argument is matched against P2194_6_71, and any other value is matched
            // against P2194_6_72.
            if (id is Guid)
            {
                Command.CommandText = sb + " WHERE " + MapColumn("P2194_6_71") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2194_6_71", MapType("P2194_6_71")).Value = id;
            }
            else
            {
                Command.CommandText = sb + " WHERE " + MapColumn("P2194_6_72") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2194_6_72", MapType("P2194_6_72")).Value = id;
            }
            DataReader = Command.ExecuteReader();
            // The reader is closed on this early return as well as on the normal path, so the
            // shared Command can be used again.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            // Values are read by position, so this sequence must follow the column order of the
            // SELECT built above.
            int index = 0;
            lst["P2194_6_71"] = DataReader[index++];
            lst["P2194_6_72"] = DataReader[index++];
            lst["P2194_6_73"] = DataReader[index++];
            // Database nulls in P2194_6_74, P2194_6_77 and P2194_6_80 come back as Guid.Empty
            // rather than DBNull.
            lst["P2194_6_74"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index]; index++;
            lst["P2194_6_75"] = DataReader[index++];
            lst["P2194_6_76"] = DataReader[index++];
            lst["P2194_6_77"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index]; index++;
            lst["P2194_6_78"] = DataReader[index++];
            lst["P2194_6_79"] = DataReader[index++];
            lst["P2194_6_80"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index]; index++;
            lst["P2194_6_81"] = DataReader[index++];
            lst["P2194_6_82"] = DataReader[index++];
            DataReader.Close();
            return lst;
        }

        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // This adds a key to the caller's dictionary, and Dictionary.Add throws if the caller
            // already supplied P2194_6_83. With Lang "en" the stored tag is "|en|".
            item.Add("P2194_6_83", "|" + Lang + "|");
            StringBuilder columns = new StringBuilder(), values = new StringBuilder();
            // PrepareParameters is given the two builders and the item, and the INSERT takes its
            // column list and value list from those builders.
            PrepareParameters(columns, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2194_6") + "(" + columns + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_6_72", MapType("P2194_6_72")).Value = id;
            // Reads the row's current language tag so the current Lang can be added to it without
            // dropping the languages already there.
            Command.CommandText = "SELECT " + MapColumn("P2194_6_83") + " FROM " + MapTable("O2194_6") + " WHERE " + MapColumn("P2194_6_72") + "=?";
            // Convert.ToString turns a null scalar, returned when the row is missing, into an
            // empty string.
            string lang = Convert.ToString(Command.ExecuteScalar());
            if (!lang.Contains("|" + Lang + "|"))
                changes.Add("P2194_6_83", lang + Lang + "|");
            StringBuilder sb = new StringBuilder("UPDATE " + MapTable("O2194_6") + " SET ");
            // Clears the SELECT's parameter so that only the SET parameters come before the WHERE
            // parameter.
            Command.Parameters.Clear();
            PrepareParameters(sb, changes);
            // The id is added after the SET parameters because its placeholder comes last in the
            // statement.
            Command.Parameters.Add("@P2194_6_72", MapType("P2194_6_72")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P2194_6_72") + "=?";
            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            // The Guid is read before the delete, because afterwards the row is gone. If no row
            // has this id, the Guid is Guid.Empty.
            Guid commentGuid = GetGuidFromInnerID(id);
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_6_72", MapType("P2194_6_72")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O2194_6") + " WHERE " + MapColumn("P2194_6_72") + "=?";
            Command.ExecuteNonQuery();
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_6_74", MapType("P2194_6_74")).Value = commentGuid;
            // Clears P2194_6_74 on any rows that held the deleted row's Guid.
            Command.CommandText = "UPDATE " + MapTable("O2194_6") + " SET " + MapColumn("P2194_6_74") + "=null WHERE " + MapColumn("P2194_6_74") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns one page of rows joined to O2194_2. Paging is done by fetching TOP page*pageSize
        /// rows and skipping the earlier pages while reading.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("P2194_6_71", MapCSType("P2194_6_71"));
            dt.Columns.Add("P2194_6_72", MapCSType("P2194_6_72"));
            dt.Columns.Add("P2194_6_73", MapCSType("P2194_6_73"));
            dt.Columns.Add("P2194_6_74", MapCSType("P2194_6_74"));
            dt.Columns.Add("P2194_6_75", MapCSType("P2194_6_75"));
            dt.Columns.Add("P2194_6_76", MapCSType("P2194_6_76"));
            dt.Columns.Add("P2194_6_77", MapCSType("P2194_6_77"));
            dt.Columns.Add("P2194_6_78", MapCSType("P2194_6_78"));
            dt.Columns.Add("P2194_6_79", MapCSType("P2194_6_79"));
            dt.Columns.Add("P2194_6_80", MapCSType("P2194_6_80"));
            dt.Columns.Add("P2194_6_81", MapCSType("P2194_6_81"));
            dt.Columns.Add("P2194_6_82", MapCSType("P2194_6_82"));
            // P2194_6_84 and P2194_6_85 are not columns of O2194_6. They are filled from the
            // joined columns m.P2194_2_27 and m.P2194_2_30.
            dt.Columns.Add("P2194_6_84", MapCSType("P2194_6_84"));
            dt.Columns.Add("P2194_6_85", MapCSType("P2194_6_85"));
            Command.Parameters.Clear();
            string join = " INNER JOIN " + MapTable("O2194_2") + " AS m ON m." + MapColumn("P2194_2_26") + "=mc." + MapColumn("P2194_6_73");
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // Caller conditions are combined with AND after the language filter and wrapped in
                // parentheses, so an OR inside them cannot escape the filter.
                builder.Append(" WHERE P2194_6_83 LIKE '%|" + Lang + "|%' AND ");
                builder.Append("(" + condition + ")");
                // Replaces the first "P2194_6_84 = value" with the joined column. The captured
                // value runs to the last whitespace or to the end of the text and is written back
                // unchanged.
                Match match = System.Text.RegularExpressions.Regex.Match(builder.ToString(), @"(?<!\w)P2194_6_84\s?=\s?(?<v>.*)(\s|$)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    builder.Remove(match.Index, match.Length);
                    builder.Insert(match.Index, " m." + MapColumn("P2194_2_27") + "=" + match.Groups["v"].Value + " ");
                }
                // Replaces the first P2194_6_85 comparison whose value is in single or double
                // quotes. The closing quote must match the opening one and be followed by
                // whitespace, ")" or the end. The value is written back in single quotes.
                match = System.Text.RegularExpressions.Regex.Match(builder.ToString(), @"(?<!\w)P2194_6_85\s?=\s?('|"")(?<v>.*?)\1(?=\s|\)|$)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    builder.Remove(match.Index, match.Length);
                    builder.Insert(match.Index, " m." + MapColumn("P2194_2_30", Lang) + "='" + match.Groups["v"].Value + "' ");
                }
                // ParseCondition is called after the two rewrites and is given the alias mc.
                ParseCondition(builder, "mc");
            }
            else
                builder.Append(" WHERE mc." + MapColumn("P2194_6_83") + " LIKE '%|" + Lang + "|%'");
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "mc");
            else
                sort = " ORDER BY mc." + MapColumn("P2194_6_72") + " DESC";

            StringBuilder columns = new StringBuilder("SELECT");
            // TOP is added only when both page and pageSize are positive.
            if (page > 0 && pageSize > 0)
                columns.Append(" TOP " + (page * pageSize));
            columns.Append(" mc." + MapColumn("P2194_6_71"));
            columns.Append(",mc." + MapColumn("P2194_6_72"));
            columns.Append(",mc." + MapColumn("P2194_6_73"));
            columns.Append(",mc." + MapColumn("P2194_6_74"));
            columns.Append(",mc." + MapColumn("P2194_6_75"));
            columns.Append(",mc." + MapColumn("P2194_6_76"));
            columns.Append(",mc." + MapColumn("P2194_6_77"));
            columns.Append(",mc." + MapColumn("P2194_6_78"));
            columns.Append(",mc." + MapColumn("P2194_6_79"));
            columns.Append(",mc." + MapColumn("P2194_6_80"));
            columns.Append(",mc." + MapColumn("P2194_6_81"));
            columns.Append(",mc." + MapColumn("P2194_6_82"));
            columns.Append(",m." + MapColumn("P2194_2_27"));
            columns.Append(",m." + MapColumn("P2194_2_30", Lang));
            columns.Append(" FROM " + MapTable("O2194_6") + " AS mc");
            Command.CommandText = columns.ToString() + join + builder + sort;
            int i = 0, j = 0;
            // For page 3 with pageSize 10, TOP is 30 and start is 20. The loop skips 20 rows and
            // keeps the next 10.
            int start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // When page or pageSize is -1, no rows are skipped and every fetched row is kept.
                if (page != -1 && pageSize != -1)
                {
                    if (i < start)
                    {
                        i++;
                        continue;
                    }
                    // Stops once a full page has been collected. For page 0, start is negative, so
                    // no rows are skipped and up to pageSize rows are kept.
                    if (j == pageSize)
                        break;
                }
                DataRow dr = dt.NewRow();
                int index = 0;
                dr["P2194_6_71"] = DataReader[index++];
                dr["P2194_6_72"] = DataReader[index++];
                dr["P2194_6_73"] = DataReader[index++];
                dr["P2194_6_74"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index]; index++;
                dr["P2194_6_75"] = DataReader[index++];
                dr["P2194_6_76"] = DataReader[index++];
                dr["P2194_6_77"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index]; index++;
                dr["P2194_6_78"] = DataReader[index++];
                dr["P2194_6_79"] = DataReader[index++];
                dr["P2194_6_80"] = DataReader[index] == DBNull.Value ? Guid.Empty : DataReader[index]; index++;
                dr["P2194_6_81"] = DataReader[index++];
                dr["P2194_6_82"] = DataReader[index++];
                // The last two positions hold the joined m columns, in the order they were
                // appended to the SELECT.
                dr["P2194_6_84"] = DataReader[index++];
                dr["P2194_6_85"] = DataReader[index++];
                dt.Rows.Add(dr);
                j++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// Counts rows using the same join, language filter and condition rewriting as List. The
        /// two must stay in step, or the count will not match the rows that List pages through.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            string join = " INNER JOIN " + MapTable("O2194_2") + " AS m ON m." + MapColumn("P2194_2_26") + "=mc." + MapColumn("P2194_6_73");
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                builder.Append(" WHERE P2194_6_83 LIKE '%|" + Lang + "|%' AND ");
                builder.Append("(" + condition + ")");
                Match match = System.Text.RegularExpressions.Regex.Match(builder.ToString(), @"(?<!\w)P2194_6_84\s?=\s?(?<v>.*)(\s|$)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    builder.Remove(match.Index, match.Length);
                    builder.Insert(match.Index, " m." + MapColumn("P2194_2_27") + "=" + match.Groups["v"].Value + " ");
                }
                match = System.Text.RegularExpressions.Regex.Match(builder.ToString(), @"(?<!\w)P2194_6_85\s?=\s?('|"")(?<v>.*?)\1(?=\s|\)|$)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    builder.Remove(match.Index, match.Length);
                    builder.Insert(match.Index, " m." + MapColumn("P2194_2_30", Lang) + "='" + match.Groups["v"].Value + "' ");
                }
                ParseCondition(builder, "mc");
            }
            else
                builder.Append(" WHERE mc." + MapColumn("P2194_6_83") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2194_6") + " AS mc" + join + builder;
            // COUNT(*) may come back as a type other than int, so Convert.ToInt32 is used instead
            // of a cast.
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit interface implementation that passes reads and writes straight through to the
        /// inherited CheckRight. It is reachable only through an IDalBase reference.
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
