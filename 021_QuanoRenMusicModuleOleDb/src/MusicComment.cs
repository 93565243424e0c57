/*
 * Reads and writes the rows of table O1999_20 over OleDb. Each method fills the inherited Command
 * with SQL whose table and column names come from MapTable and MapColumn, then runs it; Get and
 * List read through the shared DataReader and close it before they return. A row is found either
 * by its Guid key P1999_20_289 or by its integer inner id P1999_20_290, and the two lookup methods
 * convert between them. Each row keeps a bar-delimited language list in P1999_20_301: Add writes
 * it and Modify extends it, and List and GetRecordCount keep only rows whose list holds the
 * current Lang. List also joins each row to an O1999_10 row for two extra fields, and
 * GetRecordCount builds the same join and WHERE.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.OleDb
{
    public class MusicComment : OleDbBase, IMusicComment, IDalBase
    {
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Command is shared by every method, so its parameters are cleared first: OleDb binds
            // ? placeholders by position, and a parameter left from an earlier call would take the
            // place of this Guid.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_20_289", MapType("P1999_20_289")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_20_290") + " FROM " + MapTable("O1999_20") + " WHERE " + MapColumn("P1999_20_289") + "=?";
            object val = Command.ExecuteScalar();
            // ExecuteScalar returns null when no row has the Guid, which becomes 0; a found value
            // is cast straight to int.
            if (val == null)
                return 0;
            return (int)val;
        }


        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_20_290", MapType("P1999_20_290")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_20_289") + " FROM " + MapTable("O1999_20") + " WHERE " + MapColumn("P1999_20_290") + "=?";
            object val = Command.ExecuteScalar();
            // An inner id with no row gives Guid.Empty.
            if (val == null)
                return Guid.Empty;
            return (Guid)val;
        }

        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The twelve columns P1999_20_289 to P1999_20_300 are selected in a fixed order
            // because the reads below take them by position, and TOP 1 keeps the result to at most
            // one row.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1999_20_289"));
            sb.Append("," + MapColumn("P1999_20_290"));
            sb.Append("," + MapColumn("P1999_20_291"));
            sb.Append("," + MapColumn("P1999_20_292"));
            sb.Append("," + MapColumn("P1999_20_293"));
            sb.Append("," + MapColumn("P1999_20_294"));
            sb.Append("," + MapColumn("P1999_20_295"));
            sb.Append("," + MapColumn("P1999_20_296"));
            sb.Append("," + MapColumn("P1999_20_297"));
            sb.Append("," + MapColumn("P1999_20_298"));
            sb.Append("," + MapColumn("P1999_20_299"));
            sb.Append("," + MapColumn("P1999_20_300"));

            sb.Append(" FROM " + MapTable("O1999_20"));

            // The key column is chosen by the argument's runtime type: a Guid is matched against
            // P1999_20_289, and any other value, such as the int 7, against the inner id
            // P1999_20_290.
            if (id is Guid)
            {
                sb.Append(" WHERE " + MapColumn("P1999_20_289") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_20_289", MapType("P1999_20_289")).Value = id;
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1999_20_290") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_20_290", MapType("P1999_20_290")).Value = id;
            }

            Command.CommandText = sb.ToString();

            DataReader = Command.ExecuteReader();

            // No match closes the reader and returns null rather than an empty dictionary.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }

            DataReader.Read();

            // i follows the select list. The three reference columns 292, 295 and 298 read NULL as
            // Guid.Empty, while every other column keeps DBNull.Value as the reader gives it.
            int i = 0;
            item["P1999_20_289"] = DataReader[i++];
            item["P1999_20_290"] = DataReader[i++];
            item["P1999_20_291"] = DataReader[i++];
            item["P1999_20_292"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1999_20_293"] = DataReader[i++];
            item["P1999_20_294"] = DataReader[i++];
            item["P1999_20_295"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1999_20_296"] = DataReader[i++];
            item["P1999_20_297"] = DataReader[i++];
            item["P1999_20_298"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            item["P1999_20_299"] = DataReader[i++];
            item["P1999_20_300"] = DataReader[i++];

            DataReader.Close();
            return item;
        }

        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            // A new row's language list holds only the current language between bars, e.g. |en|
            // for Lang en. The caller's dictionary is changed, and Dictionary.Add throws if it
            // already has this key.
            item.Add("P1999_20_301", "|" + Lang + "|");
            
            StringBuilder sbColumns = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            PrepareParameters(sbColumns, sbValues, item);

            // PrepareParameters supplies the column and value lists, which are wrapped in the two
            // pairs of parentheses here.
            Command.CommandText = "INSERT INTO " + MapTable("O1999_20") + "(" + sbColumns +
                ") VALUES(" + sbValues + ")";

            Command.ExecuteNonQuery();
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();

            Command.Parameters.Add("@P1999_20_290", MapType("P1999_20_290")).Value = id;
            // The stored language list is read first so the current language can be added to it. A
            // list of |en| with Lang de is written back as |en|de| by the same UPDATE that carries
            // the caller's changes.
            Command.CommandText = "SELECT " + MapColumn("P1999_20_301") + " FROM " + MapTable("O1999_20") + " WHERE " + MapColumn("P1999_20_290") + "=?";
            string ba = Convert.ToString(Command.ExecuteScalar());
            // The language is searched for with its bars, so de is not found inside |deu|.
            if (!ba.Contains("|" + Lang + "|"))
                changes.Add("P1999_20_301", ba + Lang + "|");

            StringBuilder sb = new StringBuilder("UPDATE " +
                MapTable("O1999_20") + " SET ");

            // Cleared again, because the id parameter of the read above would otherwise come
            // before the SET parameters.
            Command.Parameters.Clear();

            PrepareParameters(sb, changes);

            // The id parameter is added last because its ? comes last in the text, after those of
            // the SET list.
            Command.Parameters.Add("@P1999_20_290", MapType("P1999_20_290")).Value = id;
            Command.CommandText = sb + " WHERE " + MapColumn("P1999_20_290") + "=?";

            Command.ExecuteNonQuery();
        }

        public void Delete(int id)
        {
            // The Guid is read before the DELETE, while the row still exists to be found.
            Guid gi = GetGuidFromInnerID(id);

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_20_290", MapType("P1999_20_290")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O1999_20") + " WHERE " + MapColumn("P1999_20_290") + "=?";
            Command.ExecuteNonQuery();

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_20_292", MapType("P1999_20_292")).Value = gi;
            // Other rows whose P1999_20_292 held the deleted row's Guid are set to NULL, which Get
            // and List then report as Guid.Empty.
            Command.CommandText = "UPDATE " + MapTable("O1999_20") + " SET " + MapColumn("P1999_20_292") + "=null WHERE " + MapColumn("P1999_20_292") + "=?";
            Command.ExecuteNonQuery();
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {

            // Besides the twelve O1999_20 columns, the result holds P1999_20_302 and P1999_20_303,
            // which are filled from the joined O1999_10 row.
            DataTable dTable = new DataTable();
            dTable.Columns.Add("P1999_20_289", MapCSType("P1999_20_289"));
            dTable.Columns.Add("P1999_20_290", MapCSType("P1999_20_290"));
            dTable.Columns.Add("P1999_20_291", MapCSType("P1999_20_291"));
            dTable.Columns.Add("P1999_20_292", MapCSType("P1999_20_292"));
            dTable.Columns.Add("P1999_20_293", MapCSType("P1999_20_293"));
            dTable.Columns.Add("P1999_20_294", MapCSType("P1999_20_294"));
            dTable.Columns.Add("P1999_20_295", MapCSType("P1999_20_295"));
            dTable.Columns.Add("P1999_20_296", MapCSType("P1999_20_296"));
            dTable.Columns.Add("P1999_20_297", MapCSType("P1999_20_297"));
            dTable.Columns.Add("P1999_20_298", MapCSType("P1999_20_298"));
            dTable.Columns.Add("P1999_20_299", MapCSType("P1999_20_299"));
            dTable.Columns.Add("P1999_20_300", MapCSType("P1999_20_300"));
            dTable.Columns.Add("P1999_20_302", MapCSType("P1999_20_302"));
            dTable.Columns.Add("P1999_20_303", MapCSType("P1999_20_303"));

            Command.Parameters.Clear();

            // Each row is joined to the O1999_10 row whose P1999_10_171 equals its P1999_20_291.
            // Because this is an INNER JOIN, rows without such a match drop out.
            string musicJoin = " INNER JOIN " + MapTable("O1999_10") + " AS m ON m." + MapColumn("P1999_10_171") + "=mc." + MapColumn("P1999_20_291");

            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The language test and the caller's condition are joined with AND. The condition
                // sits in parentheses so that an OR inside it cannot get round the language test.
                sbCondition.Append(" WHERE P1999_20_301 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");

                Match m;
                // P1999_20_302 is not a column of O1999_20, so a test on it is rewritten into a
                // test of m's P1999_10_172 with the same value. The lookbehind stops a match
                // inside a longer name.
                m = Regex.Match(sbCondition.ToString(), @"(?<!\w)P1999_20_302\s?=\s?(?<v>.*)(\s|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " m." + MapColumn("P1999_10_172") + "=" + m.Groups["v"].Value + " ");
                }
                // A test of P1999_20_303 against text in single or double quotes (the \1 requires
                // the closing quote to equal the opening one) becomes a comparison with m's
                // P1999_10_174 in the current language, quoted with single quotes. For example,
                // P1999_20_303="abc" turns into m.(mapped column)='abc'.
                m = Regex.Match(sbCondition.ToString(), @"(?<!\w)P1999_20_303\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " m." + MapColumn("P1999_10_174", Lang) + "='" + m.Groups["v"].Value + "' ");
                }

                // ParseCondition runs only after both rewrites, and it is given mc, the alias
                // O1999_20 has in these queries.
                ParseCondition(sbCondition, "mc");
            }
            else
            {
                // With no condition only the language test applies; Lang de gives LIKE '%|de|%'.
                sbCondition.Append(" WHERE mc." + MapColumn("P1999_20_301") + " LIKE '%|" + Lang + "|%'");
            }

            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "mc");
            }
            else
            {
                // Default order: highest inner id first.
                sort = " ORDER BY mc." + MapColumn("P1999_20_290") + " DESC";
            }

            StringBuilder sb = new StringBuilder("SELECT");

            // The database returns the first page*pageSize rows and the loop drops the earlier
            // pages. Page 3 with pageSize 10 asks for TOP 30, skips 20 and keeps 10. A page or
            // pageSize of 0 or less adds no TOP.
            if (page > 0 && pageSize > 0)
                sb.Append(" TOP " + (page * pageSize));

            sb.Append(" mc." + MapColumn("P1999_20_289"));
            sb.Append(",mc." + MapColumn("P1999_20_290"));
            sb.Append(",mc." + MapColumn("P1999_20_291"));
            sb.Append(",mc." + MapColumn("P1999_20_292"));
            sb.Append(",mc." + MapColumn("P1999_20_293"));
            sb.Append(",mc." + MapColumn("P1999_20_294"));
            sb.Append(",mc." + MapColumn("P1999_20_295"));
            sb.Append(",mc." + MapColumn("P1999_20_296"));
            sb.Append(",mc." + MapColumn("P1999_20_297"));
            sb.Append(",mc." + MapColumn("P1999_20_298"));
            sb.Append(",mc." + MapColumn("P1999_20_299"));
            sb.Append(",mc." + MapColumn("P1999_20_300"));

            // The two joined fields come last, at reader positions 12 and 13, where the loop reads
            // them into P1999_20_302 and P1999_20_303.
            sb.Append(",m." + MapColumn("P1999_10_172"));
            sb.Append(",m." + MapColumn("P1999_10_174", Lang));

            sb.Append(" FROM " + MapTable("O1999_20")+ " AS mc");
            sb.Append(musicJoin + sbCondition + sort);

            Command.CommandText = sb.ToString();

            int current = 0, added = 0;
            // skip is the number of rows on earlier pages. A pageSize of -1 turns off both the
            // skipping and the stop, so every row comes back.
            int skip = (page - 1) * pageSize;

            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                if (pageSize != -1)
                {
                    if (current < skip)
                    {
                        current++;
                        continue;
                    }
                    else if (added == pageSize)
                    { break; }
                }
                DataRow row = dTable.NewRow();
                int i = 0;
                row["P1999_20_289"] = DataReader[i++];
                row["P1999_20_290"] = DataReader[i++];
                row["P1999_20_291"] = DataReader[i++];
                // The same NULL-to-Guid.Empty rule as in Get applies to the three reference
                // columns.
                row["P1999_20_292"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1999_20_293"] = DataReader[i++];
                row["P1999_20_294"] = DataReader[i++];
                row["P1999_20_295"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1999_20_296"] = DataReader[i++];
                row["P1999_20_297"] = DataReader[i++];
                row["P1999_20_298"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
                row["P1999_20_299"] = DataReader[i++];
                row["P1999_20_300"] = DataReader[i++];
                row["P1999_20_302"] = DataReader[i++];
                row["P1999_20_303"] = DataReader[i++];
                dTable.Rows.Add(row);
                added++;
            }
            DataReader.Close();

            return dTable;
        }

        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            string musicJoin = " INNER JOIN " + MapTable("O1999_10") + " AS m ON m." + MapColumn("P1999_10_171") + "=mc." + MapColumn("P1999_20_291");

            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE P1999_20_301 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");

                Match m;
                m = Regex.Match(sbCondition.ToString(), @"(?<!\w)P1999_20_302\s?=\s?(?<v>.*)(\s|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " m." + MapColumn("P1999_10_172") + "=" + m.Groups["v"].Value + " ");
                }
                m = Regex.Match(sbCondition.ToString(), @"(?<!\w)P1999_20_303\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    sbCondition.Remove(m.Index, m.Length);
                    sbCondition.Insert(m.Index, " m." + MapColumn("P1999_10_174", Lang) + "='" + m.Groups["v"].Value + "' ");
                }

                ParseCondition(sbCondition, "mc");
            }
            else
            {
                sbCondition.Append(" WHERE mc." + MapColumn("P1999_20_301") + " LIKE '%|" + Lang + "|%'");
            }

            // Uses the same join and WHERE as List, so the count is taken over the rows List pages
            // through.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_20") +
                " AS mc" + musicJoin + sbCondition;

            return Convert.ToInt32(Command.ExecuteScalar());
        }

        bool IDalBase.CheckRight
        {
            // IDalBase.CheckRight reads and writes the inherited CheckRight value.
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
