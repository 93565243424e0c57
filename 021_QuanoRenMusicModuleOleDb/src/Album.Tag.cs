/*
 * Reads and writes O1999_7 link rows. Each row ties a P1999_7_127 Guid to a P1999_7_128 Guid and
 * has its own Guid (P1999_7_125) and inner id (P1999_7_126). All queries are assembled from
 * MapTable, MapColumn and MapType, run on the shared Command with positional parameters, and read
 * through the shared DataReader, which is closed before each method returns. List and
 * GetRecordCount join the links to O1999_15 on P1999_15_231. FilterList and GetFilterRecordCount
 * group the links by P1999_7_128 to report how often each O1999_15 row is used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace QuanoRen.MusicModule.OleDb
{
    public partial class Album
    {
        /// <summary>
        /// The inherited Command and DataReader are reused by every method, which resets the
        /// parameters each time, so one instance handles one call at a time.
        /// </summary>
        public class Tag : OleDbBase, Dal.Album.ITag, IDalBase
        {
            #region ITag Members

            /// <summary>
            /// A lookup with no match makes ExecuteScalar return null, and the method returns 0 for
            /// it.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_7_125", MapType("P1999_7_125")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1999_7_126") + " FROM " + MapTable("O1999_7") + " WHERE " + MapColumn("P1999_7_125") + "=?";
                object id = Command.ExecuteScalar();
                if (id == null) return 0;
                return (int)id;
            }

            /// <summary>
            /// Maps an inner id back to the row Guid. Guid.Empty means that no row has this id.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_7_126", MapType("P1999_7_126")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1999_7_125") + " FROM " + MapTable("O1999_7") + " WHERE " + MapColumn("P1999_7_126") + "=?";
                object guid = Command.ExecuteScalar();
                if (guid == null) return Guid.Empty;
                return (Guid)guid;
            }

            /// <summary>
            /// A boxed Guid selects by P1999_7_125; every other value is bound against P1999_7_126.
            /// The result is null when no row matches; otherwise it holds the four fields under
            /// their column names.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                StringBuilder sql = new StringBuilder("SELECT TOP 1");
                sql.Append(" " + MapColumn("P1999_7_125"));
                sql.Append("," + MapColumn("P1999_7_126"));
                sql.Append("," + MapColumn("P1999_7_127"));
                sql.Append("," + MapColumn("P1999_7_128"));
                sql.Append(" FROM " + MapTable("O1999_7"));

                // Only a real Guid takes this branch; the text of a Guid goes to the inner-id
                // branch.
                if (id is Guid)
                {
                    sql.Append(" WHERE " + MapColumn("P1999_7_125") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_7_125", MapType("P1999_7_125")).Value = id;
                }
                else
                {
                    sql.Append(" WHERE " + MapColumn("P1999_7_126") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_7_126", MapType("P1999_7_126")).Value = id;
                }
                Command.CommandText = sql.ToString();

                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                // Values are read by index, so these keys must follow the SELECT column order
                // exactly.
                DataReader.Read();
                int i = 0;
                item["P1999_7_125"] = DataReader[i++];
                item["P1999_7_126"] = DataReader[i++];
                item["P1999_7_127"] = DataReader[i++];
                item["P1999_7_128"] = DataReader[i++];
                DataReader.Close();

                return item;
            }

            /// <summary>
            /// Inserts one link row. The parameters are cleared first so that PrepareParameters
            /// starts from an empty set when it builds the column and value lists from item.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                StringBuilder names = new StringBuilder();
                StringBuilder values = new StringBuilder();

                PrepareParameters(names, values, item);

                Command.CommandText = "INSERT INTO " + MapTable("O1999_7") + "(" + names + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Link rows here can only be added or deleted, so this always throws
            /// NotSupportedException.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Deletes by inner id. An id with no row deletes nothing.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1999_7") + " WHERE " + MapColumn("P1999_7_126") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_7_126", MapType("P1999_7_126")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Removes every link between the two Guids. The parameter order matches the order of
            /// the ? marks because OleDb binds positionally.
            /// </summary>
            public void Delete(Guid albumID, Guid tagID)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_7_127", MapType("P1999_7_127")).Value = albumID;
                Command.Parameters.Add("@P1999_7_128", MapType("P1999_7_128")).Value = tagID;
                Command.CommandText = "DELETE FROM " + MapTable("O1999_7") + " WHERE " + MapColumn("P1999_7_127") + "=? AND "
                    + MapColumn("P1999_7_128") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Returns one page of link rows with the fields of the O1999_15 row each one points
            /// to. pageSize -1 returns all rows, and a page past the end returns an empty table.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable result = new DataTable();
                result.Columns.Add("P1999_7_126", MapCSType("P1999_7_126"));
                result.Columns.Add("P1999_7_128", MapCSType("P1999_7_128"));
                result.Columns.Add("P1999_15_233", MapCSType("P1999_15_233"));
                result.Columns.Add("P1999_15_414", MapCSType("P1999_15_414"));
                result.Columns.Add("P1999_15_415", MapCSType("P1999_15_415"));
                result.Columns.Add("P1999_15_416", MapCSType("P1999_15_416"));
                result.Columns.Add("P1999_15_417", MapCSType("P1999_15_417"));
                Command.Parameters.Clear();

                // Because this is an inner join, links whose P1999_7_128 has no O1999_15 row
                // appear neither here nor in GetRecordCount.
                string tables = " INNER JOIN " + MapTable("O1999_15") + " AS t ON t." + MapColumn("P1999_15_231")
                    + "=mt." + MapColumn("P1999_7_128");
                StringBuilder where = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    // WHERE is prefixed to the condition, and the result is passed to
                    // ParseCondition with the alias mt.
                    ParseCondition(where, "mt");
                }

                // With no sort given, rows are ordered by inner id, highest first.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "mt");
                else sort = " ORDER BY mt." + MapColumn("P1999_7_126") + " DESC";

                StringBuilder sql = new StringBuilder("SELECT");
                // TOP covers everything up to the end of the page. For example, page 2 with
                // pageSize 25 selects TOP 50, and the reader loop discards the first 25.
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" mt." + MapColumn("P1999_7_126"));
                sql.Append(",mt." + MapColumn("P1999_7_128"));
                // P1999_15_233 is mapped with Lang, so its column varies with the current
                // language.
                sql.Append(",t." + MapColumn("P1999_15_233", Lang));
                sql.Append(",t." + MapColumn("P1999_15_414"));
                sql.Append(",t." + MapColumn("P1999_15_415"));
                sql.Append(",t." + MapColumn("P1999_15_416"));
                sql.Append(",t." + MapColumn("P1999_15_417"));
                // P1999_15_232 is selected last (index 7) and is used only as the fallback for
                // P1999_15_416.
                sql.Append(",t." + MapColumn("P1999_15_232"));
                sql.Append(" FROM " + MapTable("O1999_7") + " AS mt");
                sql.Append(tables + where + sort);

                Command.CommandText = sql.ToString();

                // minIndex = (page-1)*pageSize is the count of rows to discard. For page 2 and
                // pageSize 25 that is 25.
                int i = 0, j = 0, minIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    // pageSize -1 turns off both skipping and the stop, so every row the query
                    // returns is copied.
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
                    r["P1999_7_126"] = DataReader[k++];
                    r["P1999_7_128"] = DataReader[k++];
                    r["P1999_15_233"] = DataReader[k++];
                    r["P1999_15_414"] = DataReader[k++];
                    r["P1999_15_415"] = DataReader[k++];
                    // A null P1999_15_416 is replaced by P1999_15_232 from index 7.
                    r["P1999_15_416"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_15_417"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            /// <summary>
            /// Uses the same join and condition parsing as List, so the total agrees with what List
            /// pages over.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                string join = " INNER JOIN " + MapTable("O1999_15") + " AS t ON t." + MapColumn("P1999_15_231")
                    + "=mt." + MapColumn("P1999_7_128");
                StringBuilder where = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "mt");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_7") + " AS mt" + join + where;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Returns one page of the O1999_15 rows that are referenced by links. UsedTimes holds
            /// the number of referencing link rows, and HitCount holds P1999_15_234. The page is
            /// cut the same way as in List.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                DataTable result = new DataTable();
                result.Columns.Add("P1999_15_233", MapCSType("P1999_15_233"));
                result.Columns.Add("P1999_15_414", MapCSType("P1999_15_414"));
                result.Columns.Add("P1999_15_415", MapCSType("P1999_15_415"));
                result.Columns.Add("P1999_15_416", MapCSType("P1999_15_416"));
                result.Columns.Add("P1999_15_417", MapCSType("P1999_15_417"));
                result.Columns.Add("HitCount", MapCSType("P1999_15_234"));
                result.Columns.Add("UsedTimes", typeof(int));

                // The ORDER BY text comes from Music.BuildFilterSort and follows the GROUP BY.
                sort = Music.BuildFilterSort(sort);

                StringBuilder sql = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" t." + MapColumn("P1999_15_233", Lang));
                sql.Append(",t." + MapColumn("P1999_15_414"));
                sql.Append(",t." + MapColumn("P1999_15_415"));
                sql.Append(",t." + MapColumn("P1999_15_416"));
                sql.Append(",t." + MapColumn("P1999_15_417"));
                sql.Append(",t." + MapColumn("P1999_15_234"));
                // The count of link rows in each group is read back as UsedTimes.
                sql.Append(",COUNT(*)");
                sql.Append(",t." + MapColumn("P1999_15_232"));
                // The group key is the link column plus every selected O1999_15 column, which
                // gives one group per referenced O1999_15 row.
                sql.Append(" FROM " + MapTable("O1999_7") + " AS vtr INNER JOIN " + MapTable("O1999_15") + " AS t ON t."
                    + MapColumn("P1999_15_231") + "=vtr." + MapColumn("P1999_7_128") + " GROUP BY vtr." + MapColumn("P1999_7_128")
                    + ",t." + MapColumn("P1999_15_233", Lang) + ",t." + MapColumn("P1999_15_414") + ",t." + MapColumn("P1999_15_415")
                    + ",t." + MapColumn("P1999_15_416") + ",t." + MapColumn("P1999_15_417") + ",t." + MapColumn("P1999_15_234")
                    + ",t." + MapColumn("P1999_15_232") + sort);

                Command.CommandText = sql.ToString();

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
                    // Index 7 here is t.P1999_15_232, selected after COUNT(*). Its value stands in
                    // when P1999_15_416 is null.
                    r["P1999_15_416"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_15_417"] = DataReader[k++];
                    r["HitCount"] = DataReader[k++];
                    r["UsedTimes"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            /// <summary>
            /// Counts the distinct P1999_7_128 values among all link rows. No parameters are needed
            /// because the query has no ? marks.
            /// </summary>
            public int GetFilterRecordCount()
            {
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1999_7_128") +
                    " FROM " + MapTable("O1999_7") + ")";
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            #endregion

            #region IDalBase Members

            /// <summary>
            /// Forwards the explicit IDalBase property to the CheckRight of OleDbBase.
            /// </summary>
            bool IDalBase.CheckRight
            {
                get { return base.CheckRight; }
                set { base.CheckRight = value; }
            }

            #endregion
        }
    }
}
