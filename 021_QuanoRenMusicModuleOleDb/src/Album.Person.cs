/*
 * Reads and writes O1999_8 link rows. Each row pairs a P1999_8_120 Guid with a P1999_8_119 Guid
 * and carries its own Guid (P1999_8_117) and inner id (P1999_8_118). Every method builds its SQL
 * from MapTable, MapColumn and MapType, binds positional OleDb parameters on the shared Command
 * and reads through the shared DataReader, which it closes before returning. List and
 * GetRecordCount join each link row to its O1999_5 row. FilterList and GetFilterRecordCount group
 * the links by P1999_8_119 to count how often each is used.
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
        /// Each method clears and rebinds the parameters of the Command inherited from OleDbBase
        /// and replaces the DataReader field, so calls on one instance must run one at a time.
        /// </summary>
        public class Person : OleDbBase, Dal.Album.IPerson, IDalBase
        {
            #region IPerson Members

            /// <summary>
            /// ExecuteScalar gives null when no row has this Guid, and that case is returned as 0.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_8_117", MapType("P1999_8_117")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1999_8_118") + " FROM " + MapTable("O1999_8") + " WHERE " + MapColumn("P1999_8_117") + "=?";
                object id = Command.ExecuteScalar();
                // A missing row and a row whose inner id is 0 both come back as 0, so callers
                // cannot tell them apart by the result alone.
                if (id == null) return 0;
                return (int)id;
            }

            /// <summary>
            /// This is the reverse of GetInnerIDFromGuid. When no row has this inner id, the result
            /// is Guid.Empty.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_8_118", MapType("P1999_8_118")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1999_8_117") + " FROM " + MapTable("O1999_8") + " WHERE " + MapColumn("P1999_8_118") + "=?";
                object guid = Command.ExecuteScalar();
                if (guid == null) return Guid.Empty;
                return (Guid)guid;
            }

            /// <summary>
            /// Either key works. A Guid is matched against P1999_8_117, and any other value, boxed
            /// int or otherwise, is bound against P1999_8_118. The result is null when nothing
            /// matches; otherwise it is a dictionary keyed by the four column names.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                StringBuilder sql = new StringBuilder("SELECT TOP 1");
                sql.Append(" " + MapColumn("P1999_8_117"));
                sql.Append("," + MapColumn("P1999_8_118"));
                sql.Append("," + MapColumn("P1999_8_120"));
                sql.Append("," + MapColumn("P1999_8_119"));
                sql.Append(" FROM " + MapTable("O1999_8"));

                // The test is on the runtime type, so a Guid passed as a string takes the inner-id
                // branch.
                if (id is Guid)
                {
                    sql.Append(" WHERE " + MapColumn("P1999_8_117") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_8_117", MapType("P1999_8_117")).Value = id;
                }
                else
                {
                    sql.Append(" WHERE " + MapColumn("P1999_8_118") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_8_118", MapType("P1999_8_118")).Value = id;
                }
                Command.CommandText = sql.ToString();

                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }

                // Fields are read by position, so the keys below must stay in the same order as
                // the columns appended to the SELECT.
                DataReader.Read();
                int i = 0;
                item["P1999_8_117"] = DataReader[i++];
                item["P1999_8_118"] = DataReader[i++];
                item["P1999_8_120"] = DataReader[i++];
                item["P1999_8_119"] = DataReader[i++];
                DataReader.Close();

                return item;
            }

            /// <summary>
            /// Inserts one link row. The parameters are cleared first so that nothing from an
            /// earlier call is bound. PrepareParameters then receives item and fills the column
            /// list and the value list that go into the INSERT.
            /// </summary>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                StringBuilder names = new StringBuilder();
                StringBuilder values = new StringBuilder();

                PrepareParameters(names, values, item);

                Command.CommandText = "INSERT INTO " + MapTable("O1999_8") + "(" + names + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Link rows are added and deleted here but not edited; this always throws
            /// NotSupportedException.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Deletes the single row with this inner id. A missing id affects no rows and raises
            /// nothing here.
            /// </summary>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1999_8") + " WHERE " + MapColumn("P1999_8_118") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_8_118", MapType("P1999_8_118")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Deletes every link between this P1999_8_120 Guid and this P1999_8_119 Guid. The
            /// parameters are added in the same order as the two ? marks because OleDb binds them
            /// by position.
            /// </summary>
            public void Delete(Guid albumID, Guid personID)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_8_120", MapType("P1999_8_120")).Value = albumID;
                Command.Parameters.Add("@P1999_8_119", MapType("P1999_8_119")).Value = personID;
                Command.CommandText = "DELETE FROM " + MapTable("O1999_8") + " WHERE " + MapColumn("P1999_8_120") + "=? AND "
                    + MapColumn("P1999_8_119") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Returns one page of link rows, each with fields from its joined O1999_5 row. A page
            /// beyond the data yields an empty table. A pageSize of -1 returns every row.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable result = new DataTable();
                result.Columns.Add("P1999_8_118", MapCSType("P1999_8_118"));
                result.Columns.Add("P1999_8_119", MapCSType("P1999_8_119"));
                result.Columns.Add("P1999_5_34", MapCSType("P1999_5_34"));
                result.Columns.Add("P1999_5_355", MapCSType("P1999_5_355"));
                result.Columns.Add("P1999_5_356", MapCSType("P1999_5_356"));
                result.Columns.Add("P1999_5_357", MapCSType("P1999_5_357"));
                result.Columns.Add("P1999_5_358", MapCSType("P1999_5_358"));
                Command.Parameters.Clear();

                // An inner join, so a link row whose P1999_8_119 has no O1999_5 row is left out of
                // both List and GetRecordCount.
                string tables = " INNER JOIN " + MapTable("O1999_5") + " AS t ON t." + MapColumn("P1999_5_29")
                    + "=mt." + MapColumn("P1999_8_119");
                StringBuilder where = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    // The caller's condition is passed to ParseCondition together with the alias
                    // mt, after WHERE has been prefixed to it.
                    ParseCondition(where, "mt");
                }

                // With no sort given, the newest inner ids come first.
                if (!string.IsNullOrEmpty(sort))
                    sort = " ORDER BY " + ParseSort(sort, "mt");
                else sort = " ORDER BY mt." + MapColumn("P1999_8_118") + " DESC";

                StringBuilder sql = new StringBuilder("SELECT");
                // The query asks for all rows up to the end of the requested page. The earlier
                // pages are skipped while reading below. For example, page 3 with pageSize 10
                // selects TOP 30 and keeps rows 21 to 30.
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" mt." + MapColumn("P1999_8_118"));
                sql.Append(",mt." + MapColumn("P1999_8_119"));
                // P1999_5_34 is mapped with Lang, so the column read depends on the current
                // language.
                sql.Append(",t." + MapColumn("P1999_5_34", Lang));
                sql.Append(",t." + MapColumn("P1999_5_355"));
                sql.Append(",t." + MapColumn("P1999_5_356"));
                sql.Append(",t." + MapColumn("P1999_5_357"));
                sql.Append(",t." + MapColumn("P1999_5_358"));
                // P1999_5_30 is the eighth selected column (index 7). It is not copied to the
                // table on its own and serves only as the fallback below.
                sql.Append(",t." + MapColumn("P1999_5_30"));
                sql.Append(" FROM " + MapTable("O1999_8") + " AS mt");
                sql.Append(tables + where + sort);

                Command.CommandText = sql.ToString();

                // minIndex is the number of rows to skip. For page 3 and pageSize 10 it is
                // (3-1)*10 = 20. With pageSize 0 the loop stops at once because j already equals
                // pageSize.
                int i = 0, j = 0, minIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    // When pageSize is -1, no TOP was added and no rows are skipped, so every row
                    // is read.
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
                    r["P1999_8_118"] = DataReader[k++];
                    r["P1999_8_119"] = DataReader[k++];
                    r["P1999_5_34"] = DataReader[k++];
                    r["P1999_5_355"] = DataReader[k++];
                    r["P1999_5_356"] = DataReader[k++];
                    // When P1999_5_357 is null, the value of P1999_5_30 (index 7) is stored
                    // instead.
                    r["P1999_5_357"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_5_358"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            /// <summary>
            /// Uses the same join and the same condition handling as List, so the count matches the
            /// rows List can page through.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                string join = " INNER JOIN " + MapTable("O1999_5") + " AS t ON t." + MapColumn("P1999_5_29")
                    + "=mt." + MapColumn("P1999_8_119");
                StringBuilder where = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    where.Append(" WHERE " + condition);
                    ParseCondition(where, "mt");
                }

                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_8") + " AS mt" + join + where;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Returns one page of O1999_5 rows that are used by at least one link. Each row gets
            /// UsedTimes, the number of link rows that point to it, and HitCount from P1999_5_42.
            /// Paging works as in List.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                DataTable result = new DataTable();
                result.Columns.Add("P1999_5_34", MapCSType("P1999_5_34"));
                result.Columns.Add("P1999_5_355", MapCSType("P1999_5_355"));
                result.Columns.Add("P1999_5_356", MapCSType("P1999_5_356"));
                result.Columns.Add("P1999_5_357", MapCSType("P1999_5_357"));
                result.Columns.Add("P1999_5_358", MapCSType("P1999_5_358"));
                result.Columns.Add("HitCount", MapCSType("P1999_5_42"));
                result.Columns.Add("UsedTimes", typeof(int));

                // Music.BuildFilterSort produces the ORDER BY text that is appended after GROUP
                // BY.
                sort = Music.BuildFilterSort(sort);

                StringBuilder sql = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
                sql.Append(" t." + MapColumn("P1999_5_34", Lang));
                sql.Append(",t." + MapColumn("P1999_5_355"));
                sql.Append(",t." + MapColumn("P1999_5_356"));
                sql.Append(",t." + MapColumn("P1999_5_357"));
                sql.Append(",t." + MapColumn("P1999_5_358"));
                sql.Append(",t." + MapColumn("P1999_5_42"));
                // COUNT(*) counts the link rows in each group and ends up in UsedTimes.
                sql.Append(",COUNT(*)");
                sql.Append(",t." + MapColumn("P1999_5_30"));
                // Grouping is on the link column plus every selected O1999_5 column, so each used
                // O1999_5 row forms one group.
                sql.Append(" FROM " + MapTable("O1999_8") + " AS vtr INNER JOIN " + MapTable("O1999_5") + " AS t ON t."
                    + MapColumn("P1999_5_29") + "=vtr." + MapColumn("P1999_8_119") + " GROUP BY vtr." + MapColumn("P1999_8_119")
                    + ",t." + MapColumn("P1999_5_34", Lang) + ",t." + MapColumn("P1999_5_355") + ",t." + MapColumn("P1999_5_356")
                    + ",t." + MapColumn("P1999_5_357") + ",t." + MapColumn("P1999_5_358") + ",t." + MapColumn("P1999_5_42")
                    + ",t." + MapColumn("P1999_5_30") + sort);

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
                    r["P1999_5_34"] = DataReader[k++];
                    r["P1999_5_355"] = DataReader[k++];
                    r["P1999_5_356"] = DataReader[k++];
                    // The fallback again reads index 7, which here is t.P1999_5_30, the column
                    // selected after COUNT(*).
                    r["P1999_5_357"] = (DataReader[k] == DBNull.Value ? DataReader[7] : DataReader[k]); k++;
                    r["P1999_5_358"] = DataReader[k++];
                    r["HitCount"] = DataReader[k++];
                    r["UsedTimes"] = DataReader[k++];
                    result.Rows.Add(r);
                    j++;
                }
                DataReader.Close();

                return result;
            }

            /// <summary>
            /// Counts the distinct P1999_8_119 values in the link table. The parameters are not
            /// cleared because the query has no ? marks.
            /// </summary>
            public int GetFilterRecordCount()
            {
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1999_8_119") +
                    " FROM " + MapTable("O1999_8") + ")";
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            #endregion

            #region IDalBase Members

            /// <summary>
            /// The explicit IDalBase member passes reads and writes through to
            /// OleDbBase.CheckRight.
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
