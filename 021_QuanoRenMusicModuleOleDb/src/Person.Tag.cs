/*
 * Reads and writes the link rows of table O1999_19, each of which ties a person (P1999_19_68) to a
 * tag (P1999_19_69) that is a row of O1999_15. Every query runs through the inherited Command,
 * with positional ? parameters, and rows are read through the shared DataReader. List pages
 * through the links that match a condition, together with their tag's fields. FilterList groups
 * all links by tag to count how often each tag is used. GetRecordCount and GetFilterRecordCount
 * give totals, links are only added or deleted, and Modify always throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace QuanoRen.MusicModule.OleDb
{
    public partial class Person
    {
        public class Tag : OleDbBase, Dal.Person.ITag, IDalBase
        {
            #region ITag Members

            public int GetInnerIDFromGuid(Guid guid)
            {
                // Parameters are cleared because Command is shared and OleDb binds the ?
                // placeholders by position.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_19_66", MapType("P1999_19_66")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1999_19_67") + " FROM " + MapTable("O1999_19") + " WHERE " + MapColumn("P1999_19_66") + "=?";
                object id = Command.ExecuteScalar();
                // When no link has the Guid, ExecuteScalar returns null, which is reported as 0.
                if (id == null) return 0;
                return (int)id;
            }

            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_19_67", MapType("P1999_19_67")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1999_19_66") + " FROM " + MapTable("O1999_19") + " WHERE " + MapColumn("P1999_19_67") + "=?";
                object guid = Command.ExecuteScalar();
                // An inner id with no match gives Guid.Empty.
                if (guid == null) return Guid.Empty;
                return (Guid)guid;
            }

            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                StringBuilder sql = new StringBuilder("SELECT TOP 1");
                // Four columns are selected in a fixed order and read back by position. A Guid
                // argument is matched against P1999_19_66, and any other value against the inner
                // id P1999_19_67.
                sql.Append(" " + MapColumn("P1999_19_66"));
                sql.Append("," + MapColumn("P1999_19_67"));
                sql.Append("," + MapColumn("P1999_19_68"));
                sql.Append("," + MapColumn("P1999_19_69"));
                sql.Append(" FROM " + MapTable("O1999_19"));

                if (id is Guid)
                {
                    sql.Append(" WHERE " + MapColumn("P1999_19_66") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_19_66", MapType("P1999_19_66")).Value = id;
                }
                else
                {
                    sql.Append(" WHERE " + MapColumn("P1999_19_67") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_19_67", MapType("P1999_19_67")).Value = id;
                }
                Command.CommandText = sql.ToString();

                DataReader = Command.ExecuteReader();
                // With no row, the reader is closed and null is returned.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                DataReader.Read();
                int i = 0;
                item["P1999_19_66"] = DataReader[i++];
                item["P1999_19_67"] = DataReader[i++];
                item["P1999_19_68"] = DataReader[i++];
                item["P1999_19_69"] = DataReader[i++];
                DataReader.Close();

                return item;
            }

            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                StringBuilder names = new StringBuilder();
                StringBuilder values = new StringBuilder();

                // Only the caller's keys are inserted; no language list is added to a link.
                PrepareParameters(names, values, item);

                Command.CommandText = "INSERT INTO " + MapTable("O1999_19") + "(" + names + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            public void Modify(int id, Dictionary<string, object> changes)
            {
                // This always throws, so a link is changed only by deleting it and adding another.
                throw new NotSupportedException();
            }

            public void Delete(int id)
            {
                // The text is set before the parameters; both are in place by the time
                // ExecuteNonQuery runs.
                Command.CommandText = "DELETE FROM " + MapTable("O1999_19") + " WHERE " + MapColumn("P1999_19_67") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_19_67", MapType("P1999_19_67")).Value = id;
                Command.ExecuteNonQuery();
            }

            public void Delete(Guid personID, Guid tagID)
            {
                Command.Parameters.Clear();
                // Removes every link between this person and this tag. The parameters are added in
                // the same order as the two ? placeholders.
                Command.Parameters.Add("@P1999_19_68", MapType("P1999_19_68")).Value = personID;
                Command.Parameters.Add("@P1999_19_69", MapType("P1999_19_69")).Value = tagID;
                Command.CommandText = "DELETE FROM " + MapTable("O1999_19") + " WHERE " + MapColumn("P1999_19_68") + "=? AND "
                    + MapColumn("P1999_19_69") + "=?";
                Command.ExecuteNonQuery();
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // The result has seven columns, though eight are selected: the last, P1999_15_232,
                // only serves as the fallback for P1999_15_416.
                DataTable result = new DataTable();
                result.Columns.Add("P1999_19_67", MapCSType("P1999_19_67"));
                result.Columns.Add("P1999_19_69", MapCSType("P1999_19_69"));
                result.Columns.Add("P1999_15_233", MapCSType("P1999_15_233"));
                result.Columns.Add("P1999_15_414", MapCSType("P1999_15_414"));
                result.Columns.Add("P1999_15_415", MapCSType("P1999_15_415"));
                result.Columns.Add("P1999_15_416", MapCSType("P1999_15_416"));
                result.Columns.Add("P1999_15_417", MapCSType("P1999_15_417"));
                Command.Parameters.Clear();

                // Each link is joined to its tag where t.P1999_15_231 equals mt.P1999_19_69, so
                // links whose tag row is missing drop out.
                string tables = " INNER JOIN " + MapTable("O1999_15") + " AS t ON t." + MapColumn("P1999_15_231")
                    + "=mt." + MapColumn("P1999_19_69");
                StringBuilder where = new StringBuilder();

                // Without a condition there is no WHERE, and every link is listed. ParseCondition
                // is given mt, the alias O1999_19 has here.
                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "mt");
                }

                // Default order: highest inner id first.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "mt");
                else sort = " ORDER BY mt." + MapColumn("P1999_19_67") + " DESC";

                StringBuilder sql = new StringBuilder("SELECT");
                // TOP page*pageSize plus the skipping below yield one page: page 2 with pageSize
                // 20 fetches 40 rows and keeps rows 21 to 40. With a page or pageSize of 0 or
                // less, no TOP is added.
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" mt." + MapColumn("P1999_19_67"));
                sql.Append(",mt." + MapColumn("P1999_19_69"));
                // P1999_15_233 is read in the current language.
                sql.Append(",t." + MapColumn("P1999_15_233", Lang));
                sql.Append(",t." + MapColumn("P1999_15_414"));
                sql.Append(",t." + MapColumn("P1999_15_415"));
                sql.Append(",t." + MapColumn("P1999_15_416"));
                sql.Append(",t." + MapColumn("P1999_15_417"));
                sql.Append(",t." + MapColumn("P1999_15_232"));
                sql.Append(" FROM " + MapTable("O1999_19") + " AS mt");
                sql.Append(tables + where + sort);

                Command.CommandText = sql.ToString();

                // i counts skipped rows, j counts kept ones, and minIndex is the number of rows on
                // earlier pages. A pageSize of -1 keeps every row.
                int i = 0, j = 0, minIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (i < minIndex)
                        {
                            i++;
                            continue;
                        }
                        if (j == pageSize) break;
                    }
                    DataRow r = result.NewRow();
                    int k = 0;
                    r["P1999_19_67"] = DataReader[k++];
                    r["P1999_19_69"] = DataReader[k++];
                    r["P1999_15_233"] = DataReader[k++];
                    r["P1999_15_414"] = DataReader[k++];
                    r["P1999_15_415"] = DataReader[k++];
                    // When the tag's P1999_15_416 is NULL, DataReader[7], which is the same tag's
                    // P1999_15_232, is stored instead.
                    r["P1999_15_416"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_15_417"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                // Uses the same join as List, so links without a tag row are not counted either.
                string join = " INNER JOIN " + MapTable("O1999_15") + " AS t ON t." + MapColumn("P1999_15_231")
                    + "=mt." + MapColumn("P1999_19_69");
                StringBuilder where = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "mt");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_19") + " AS mt" + join + where;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            public DataTable FilterList(int page, int pageSize, string sort)
            {
                // Returns one row per used tag: its fields, its P1999_15_234 as HitCount and its
                // number of links as UsedTimes.
                DataTable result = new DataTable();
                result.Columns.Add("P1999_15_233", MapCSType("P1999_15_233"));
                result.Columns.Add("P1999_15_414", MapCSType("P1999_15_414"));
                result.Columns.Add("P1999_15_415", MapCSType("P1999_15_415"));
                result.Columns.Add("P1999_15_416", MapCSType("P1999_15_416"));
                result.Columns.Add("P1999_15_417", MapCSType("P1999_15_417"));
                result.Columns.Add("HitCount", MapCSType("P1999_15_234"));
                result.Columns.Add("UsedTimes", typeof(int));

                // The value returned by Music.BuildFilterSort is appended directly after the GROUP
                // BY list.
                sort = Music.BuildFilterSort(sort);

                StringBuilder sql = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" t." + MapColumn("P1999_15_233", Lang));
                sql.Append(",t." + MapColumn("P1999_15_414"));
                sql.Append(",t." + MapColumn("P1999_15_415"));
                sql.Append(",t." + MapColumn("P1999_15_416"));
                sql.Append(",t." + MapColumn("P1999_15_417"));
                sql.Append(",t." + MapColumn("P1999_15_234"));
                // COUNT(*) counts the links in each group. t.P1999_15_232 goes last and is used
                // only for the P1999_15_416 fallback.
                sql.Append(",COUNT(*)");
                sql.Append(",t." + MapColumn("P1999_15_232"));
                // Grouping by the tag id and by every selected tag column gives one row per tag,
                // since SQL requires each non-aggregate selected column to appear in GROUP BY.
                sql.Append(" FROM " + MapTable("O1999_19") + " AS vtr INNER JOIN " + MapTable("O1999_15") + " AS t ON t."
                    + MapColumn("P1999_15_231") + "=vtr." + MapColumn("P1999_19_69") + " GROUP BY vtr." + MapColumn("P1999_19_69")
                    + ",t." + MapColumn("P1999_15_233", Lang) + ",t." + MapColumn("P1999_15_414") + ",t." + MapColumn("P1999_15_415")
                    + ",t." + MapColumn("P1999_15_416") + ",t." + MapColumn("P1999_15_417") + ",t." + MapColumn("P1999_15_234")
                    + ",t." + MapColumn("P1999_15_232") + sort);

                Command.CommandText = sql.ToString();

                // Paging works as in List: the first (page-1)*pageSize groups are skipped, and
                // pageSize -1 keeps them all.
                int i = 0, j = 0, minIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    if (pageSize != -1)
                    {
                        if (i < minIndex)
                        {
                            i++;
                            continue;
                        }
                        if (j == pageSize) break;
                    }
                    DataRow r = result.NewRow();
                    int k = 0;
                    r["P1999_15_233"] = DataReader[k++];
                    r["P1999_15_414"] = DataReader[k++];
                    r["P1999_15_415"] = DataReader[k++];
                    // Same fallback as in List: position 7 holds P1999_15_232.
                    r["P1999_15_416"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_15_417"] = DataReader[k++];
                    // Position 5 is P1999_15_234 and position 6 is the COUNT(*).
                    r["HitCount"] = DataReader[k++];
                    r["UsedTimes"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            public int GetFilterRecordCount()
            {
                // Counts the distinct tag ids in O1999_19 by counting the rows of the DISTINCT
                // subquery.
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1999_19_69") +
                    " FROM " + MapTable("O1999_19") + ")";
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            #endregion

            #region IDalBase Members

            bool IDalBase.CheckRight
            {
                // IDalBase.CheckRight reads and writes the inherited CheckRight value.
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }

            #endregion
        }
    }
}
