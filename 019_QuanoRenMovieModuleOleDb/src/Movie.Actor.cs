/*
 * Reads and writes the link rows held in the table MapTable("O1998_12") names, using the Command,
 * DataReader and mapping helpers inherited from OleDbBase. Every method resets or reuses
 * Command.Parameters, sets CommandText and executes, so one instance serves one call at a time,
 * and each normal return path closes the reader it opened. GetInnerIDFromGuid, GetGuidFromInnerID
 * and Get find rows by the guid column P1998_12_118 or the inner id P1998_12_119. List and
 * GetRecordCount join each row to O1998_5 through P1998_12_121, while FilterList and
 * GetFilterRecordCount group rows by that column. Paged reads ask for a TOP window and then skip
 * the leading rows in a loop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using QuanoRen.MovieModule.Dal;
using QuanoRen.MovieModule.Dal.Movie;
using System.Data.OleDb;

namespace QuanoRen.MovieModule.OleDb
{
    public partial class Movie
    {
        /// <summary>
        /// Because this class is nested inside Movie, FilterList can call Movie's private static
        /// MapFilterSort without qualifying it. CheckRight comes from OleDbBase and is also exposed
        /// through the explicit IDalBase property at the end.
        /// </summary>
        public class Actor : OleDbBase, IActor, IDalBase
        {
            /// <summary>
            /// 获得对象内部id
            /// </summary>
            /// <param name="guid">对象guid</param>
            /// <returns>内部id</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // The Command is shared by every method, so parameters left by an earlier call are
                // cleared first. OleDb binds ? placeholders by position and ignores the @ name, so
                // this single parameter fills the only ? in the WHERE clause.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_12_118", MapType("P1998_12_118")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1998_12_119") + " FROM " + MapTable("O1998_12") + " WHERE " + MapColumn("P1998_12_118") + "=?";
                // ExecuteScalar returns null when no row matches, and that is reported as 0. A
                // found value is unboxed with (int), which only works when the provider returns a
                // boxed Int32 and not DBNull.
                object innerIDObject = Command.ExecuteScalar();
                if (innerIDObject == null)
                {
                    return 0;
                }
                else
                {
                    return (int)innerIDObject;
                }
            }

            /// <summary>
            /// 通过对象内部id获得对象guid
            /// </summary>
            /// <param name="id">对象内部id
            /// <para/>Movie.Actor对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <returns>对象guid</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                // id is untyped and is converted by the OleDb type that MapType gives for
                // P1998_12_119, so text such as "7" also works if the provider can convert it. A
                // miss returns Guid.Empty, and a hit must unbox as a Guid.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_12_119", MapType("P1998_12_119")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1998_12_118") + " FROM " + MapTable("O1998_12") + " WHERE " + MapColumn("P1998_12_119") + "=?";
                object guidObject = Command.ExecuteScalar();
                if (guidObject == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return (Guid)guidObject;
                }
            }

            /// <summary>
            /// 根据内部id，guid或者名称获得Movie.Actor对象数据
            /// </summary>
            /// <param name="id">内部id，guid或者名称
            /// <para/>Movie.Actor对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <returns>Movie.Actor对象数据或者空</returns>
            public Dictionary<string, object> Get(object id)
            {
                // Returns one row as a dictionary keyed by the four column keys rather than the
                // mapped column names, or null when nothing matches. TOP 1 keeps the reader to at
                // most one row.
                var item = new Dictionary<string, object>();
                var sqlBuilder = new StringBuilder("SELECT TOP 1");
                sqlBuilder.Append(" " + MapColumn("P1998_12_118"));
                sqlBuilder.Append("," + MapColumn("P1998_12_119"));
                sqlBuilder.Append("," + MapColumn("P1998_12_120"));
                sqlBuilder.Append("," + MapColumn("P1998_12_121"));
                sqlBuilder.Append(" FROM " + MapTable("O1998_12"));
                // Only a real Guid searches P1998_12_118. Every other value, strings included, is
                // bound as the inner id P1998_12_119, so a guid passed as text goes down the
                // inner-id branch.
                if (id is Guid)
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_12_118") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_12_118", MapType("P1998_12_118")).Value = id;
                }
                else
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_12_119") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_12_119", MapType("P1998_12_119")).Value = id;
                }
                Command.CommandText = sqlBuilder.ToString();
                DataReader = Command.ExecuteReader();
                // HasRows is checked before Read so that a miss closes the reader and returns null
                // instead of indexing into an empty result.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                // i walks the SELECT list in order, from 0 to 3. A column added to or moved in the
                // SELECT above needs the same change in these assignments.
                int i = 0;
                item["P1998_12_118"] = DataReader[i++];
                item["P1998_12_119"] = DataReader[i++];
                item["P1998_12_120"] = DataReader[i++];
                item["P1998_12_121"] = DataReader[i++];
                DataReader.Close();
                return item;
            }

            /// <summary>
            /// 添加Movie.Actor对象
            /// </summary>
            /// <param name="item">对象数据</param>
            public void Add(Dictionary<string, object> item)
            {
                // Clearing first means the INSERT carries only the parameters PrepareParameters
                // adds for item. PrepareParameters also fills namesBuilder and valuesBuilder,
                // which become the column list and the VALUES list.
                Command.Parameters.Clear();
                var namesBuilder = new StringBuilder();
                var valuesBuilder = new StringBuilder();
                PrepareParameters(namesBuilder, valuesBuilder, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1998_12") + "(" + namesBuilder + ") VALUES(" + valuesBuilder + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 修改带有指定内部id的Movie.Actor对象
            /// </summary>
            /// <param name="id">内部id
            /// <para/>Movie.Actor对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <param name="changes">改变的对象数据</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // PrepareParameters appends the SET assignments for changes to sqlBuilder and adds
                // their parameters. The id parameter goes in after them because the WHERE
                // placeholder is the last ? in the statement and OleDb binds by position.
                var sqlBuilder = new StringBuilder("UPDATE " + MapTable("O1998_12") + " SET ");
                Command.Parameters.Clear();
                PrepareParameters(sqlBuilder, changes);
                Command.Parameters.Add("@P1998_12_119", MapType("P1998_12_119")).Value = id;
                Command.CommandText = sqlBuilder + " WHERE " + MapColumn("P1998_12_119") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 删除带有指定内部id的Movie.Actor对象
            /// </summary>
            /// <param name="id">内部id
            /// <para/>Movie.Actor对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            public void Delete(int id)
            {
                // Removes the rows whose inner id equals id. An id with no row runs without error
                // and changes nothing. Setting CommandText before the parameters has no effect on
                // the result, since nothing executes in between.
                Command.CommandText = "DELETE FROM " + MapTable("O1998_12") + " WHERE " + MapColumn("P1998_12_119") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_12_119", MapType("P1998_12_119")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 删除关系记录
            /// </summary>
            /// <param name="movieID">影片ID</param>
            /// <param name="actorID">影片演员ID</param>
            public void Delete(Guid movieID, Guid actorID)
            {
                // movieID is added before actorID to match the order of the two ? in the WHERE
                // clause. Swapping them would test each value against the other column. Every row
                // holding exactly that pair is deleted.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_12_120", MapType("P1998_12_120")).Value = movieID;
                Command.Parameters.Add("@P1998_12_121", MapType("P1998_12_121")).Value = actorID;
                Command.CommandText = "DELETE FROM " + MapTable("O1998_12") + " WHERE " + MapColumn("P1998_12_120") + "=? AND " + MapColumn("P1998_12_121") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 遍历Movie.Actor对象列表
            /// </summary>
            /// <param name="page">起始页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">条件表达式</param>
            /// <param name="sort">排序表达式</param>
            /// <returns>Movie.Actor对象数据列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // The result table is built before the query runs. Two of its columns take their
                // types from O1998_5: P1998_12_121 from the join key P1998_5_37, and P1998_12_122
                // from P1998_5_42, whose value it receives.
                var objects = new DataTable();
                objects.Columns.Add("P1998_12_119", MapCSType("P1998_12_119"));
                objects.Columns.Add("P1998_12_121", MapCSType("P1998_5_37"));
                objects.Columns.Add("P1998_12_122", MapCSType("P1998_5_42"));
                objects.Columns.Add("P1998_12_123", MapCSType("P1998_12_123"));
                objects.Columns.Add("P1998_12_308", MapCSType("P1998_12_308"));
                objects.Columns.Add("P1998_12_309", MapCSType("P1998_12_309"));
                objects.Columns.Add("P1998_12_310", MapCSType("P1998_12_310"));
                Command.Parameters.Clear();
                // The INNER JOIN keeps only link rows whose P1998_12_121 finds a row in O1998_5
                // through P1998_5_37. GetRecordCount builds the same join, so its count matches
                // what List can page over.
                string m_t_innerjoin = " INNER JOIN " + MapTable("O1998_5") + " AS s ON s." + MapColumn("P1998_5_37") + "=ma." + MapColumn("P1998_12_121");
                var condition1 = new StringBuilder();
                // A non-empty condition is prefixed with WHERE and handed to ParseCondition with
                // the alias ma, which edits the builder in place. A null or empty condition leaves
                // out WHERE, so every joined row is read.
                if (!string.IsNullOrEmpty(condition))
                {
                    condition1.Append(" WHERE " + condition);

                    ParseCondition(condition1, "ma");
                }
                // A caller's sort goes through ParseSort with the alias ma. Without one, rows come
                // in descending order of ma.P1998_12_119.
                if (!string.IsNullOrEmpty(sort))
                {
                    sort = " ORDER BY " + ParseSort(sort, "ma");
                }
                else
                {
                    sort = " ORDER BY ma." + MapColumn("P1998_12_119") + " DESC";
                }
                var sqlBuilder = new StringBuilder("SELECT");
                // TOP fetches every row up to the end of the wanted page, and the loop drops the
                // earlier ones. For example, page 3 with pageSize 10 selects TOP 30, skips 20 rows
                // and keeps 10. A page or pageSize of 0 or less leaves TOP out.
                if (page > 0 && pageSize > 0)
                {
                    sqlBuilder.Append(" TOP " + page * pageSize);
                }
                sqlBuilder.Append(" ma." + MapColumn("P1998_12_119"));
                sqlBuilder.Append(",ma." + MapColumn("P1998_12_121"));
                sqlBuilder.Append(",s." + MapColumn("P1998_5_42", Lang));
                sqlBuilder.Append(",s." + MapColumn("P1998_5_248"));
                sqlBuilder.Append(",s." + MapColumn("P1998_5_249"));
                sqlBuilder.Append(",s." + MapColumn("P1998_5_250"));
                sqlBuilder.Append(",s." + MapColumn("P1998_5_251"));
                // s.P1998_5_38 is the eighth selected column, at index 7. It has no column of its
                // own in the result table and is read only as the fallback for index 5.
                sqlBuilder.Append(",s." + MapColumn("P1998_5_38"));
                sqlBuilder.Append(" FROM " + MapTable("O1998_12") + " AS ma");
                sqlBuilder.Append(m_t_innerjoin + condition1 + sort);
                Command.CommandText = sqlBuilder.ToString();
                int counter = 0, pageCounter = 0;
                // start_recordIndex is the number of leading rows to skip. A pageSize of -1 turns
                // off both the skipping and the stop check, so every row is read. Page 0 with
                // pageSize 10 gives -10, so nothing is skipped and the first 10 rows are kept.
                int start_recordIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    #region 推动记录指针至当前记录
                    if (pageSize != -1)
                    {
                        if (counter < start_recordIndex)
                        {
                            counter++;
                            continue;
                        }
                        if (pageCounter == pageSize)
                        {
                            break;
                        }
                    }
                    #endregion
                    #region 读取一行数据
                    int columnIndex = 0;
                    var item = objects.NewRow();
                    item["P1998_12_119"] = DataReader[columnIndex++];
                    item["P1998_12_121"] = DataReader[columnIndex++];
                    item["P1998_12_122"] = DataReader[columnIndex++];
                    item["P1998_12_123"] = DataReader[columnIndex++];
                    item["P1998_12_308"] = DataReader[columnIndex++];
                    // If index 5 (s.P1998_5_250) is DBNull, the value at index 7 (s.P1998_5_38) is
                    // stored instead. The == compares object references, which works because
                    // DBNull.Value is the single DBNull instance.
                    item["P1998_12_309"] = DataReader[columnIndex] == DBNull.Value ? DataReader[7] : DataReader[columnIndex];
                    columnIndex++;
                    item["P1998_12_310"] = DataReader[columnIndex++];
                    objects.Rows.Add(item);
                    pageCounter++;
                    #endregion
                }
                DataReader.Close();
                return objects;
            }

            /// <summary>
            /// 获得满足条件的Movie.Actor对象的总数
            /// </summary>
            /// <param name="condition">条件表达式</param>
            /// <returns>Movie.Actor对象的总数</returns>
            public int GetRecordCount(string condition)
            {
                // Counts the same joined and filtered rows that List reads, with no TOP, skipping
                // or sort. For example, 45 rows with pageSize 10 let a caller show 5 pages.
                Command.Parameters.Clear();
                string m_t_innerjoin = " INNER JOIN " + MapTable("O1998_5") + " AS s ON s." + MapColumn("P1998_5_37") + "=ma." + MapColumn("P1998_12_121");
                var condition1 = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    condition1.Append(" WHERE " + condition);

                    ParseCondition(condition1, "ma");
                }
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_12") + " AS ma" + m_t_innerjoin + condition1;
                return System.Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// 遍历Movie.Actor对象列表
            /// </summary>
            /// <param name="page">起始页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="sort">排序表达式</param>
            /// <returns>Movie.Actor对象数据列表</returns>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                // Returns one row per P1998_12_121 value that joins to O1998_5. Each row holds the
                // joined columns plus COUNT(*), the number of link rows in that group, stored as
                // P1998_12_125. No condition is taken, so all link rows are grouped.
                var objects = new DataTable();
                objects.Columns.Add("P1998_12_122", MapCSType("P1998_12_122"));
                objects.Columns.Add("P1998_12_123", MapCSType("P1998_12_123"));
                objects.Columns.Add("P1998_12_308", MapCSType("P1998_12_308"));
                objects.Columns.Add("P1998_12_309", MapCSType("P1998_12_309"));
                objects.Columns.Add("P1998_12_310", MapCSType("P1998_12_310"));
                objects.Columns.Add("P1998_12_124", MapCSType("P1998_12_124"));
                objects.Columns.Add("P1998_12_125", MapCSType("P1998_12_125"));
                // A given sort goes through MapFilterSort, which turns UsedTimes into 7 and
                // HitCount into 6 and throws ArgumentException unless the result is a list of
                // column numbers. Without a sort, groups come in descending order of the seventh
                // selected column, COUNT(*).
                if (!string.IsNullOrEmpty(sort))
                {
                    sort = " ORDER BY " + MapFilterSort(sort);
                }
                else
                {
                    sort = " ORDER BY 7 DESC";
                }
                var sqlBuilder = new StringBuilder("SELECT");
                if (page > 0 && pageSize > 0)
                {
                    sqlBuilder.Append(" TOP " + page * pageSize);
                }
                sqlBuilder.Append(" t." + MapColumn("P1998_5_42", Lang));
                sqlBuilder.Append(",t." + MapColumn("P1998_5_248"));
                sqlBuilder.Append(",t." + MapColumn("P1998_5_249"));
                sqlBuilder.Append(",t." + MapColumn("P1998_5_250"));
                sqlBuilder.Append(",t." + MapColumn("P1998_5_251"));
                sqlBuilder.Append(",t." + MapColumn("P1998_5_50"));
                sqlBuilder.Append(",COUNT(*)");
                sqlBuilder.Append(",t." + MapColumn("P1998_5_38"));
                sqlBuilder.Append(" FROM " + MapTable("O1998_12") + " AS vtr INNER JOIN " + MapTable("O1998_5") + " AS t ON t." + MapColumn("P1998_5_37") + "=vtr." + MapColumn("P1998_12_121"));
                // Every selected column except COUNT(*) also appears in GROUP BY, as a grouped
                // query requires. The ORDER BY built above is appended last.
                sqlBuilder.Append(" GROUP BY vtr." + MapColumn("P1998_12_121") + ",t." + MapColumn("P1998_5_42", Lang) + ",t."
                    + MapColumn("P1998_5_248") + ",t." + MapColumn("P1998_5_249") + ",t." + MapColumn("P1998_5_250") + ",t." + MapColumn("P1998_5_251") + ",t."
                    + MapColumn("P1998_5_50") + ",t." + MapColumn("P1998_5_38") + sort);
                Command.CommandText = sqlBuilder.ToString();
                int counter = 0, pageCounter = 0;
                int start_recordIndex = (page - 1) * pageSize;
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    #region 推动记录指针至当前记录
                    if (pageSize != -1)
                    {
                        if (counter < start_recordIndex)
                        {
                            counter++;
                            continue;
                        }
                        if (pageCounter == pageSize)
                        {
                            break;
                        }
                    }
                    #endregion
                    #region 读取一行数据
                    int columnIndex = 0;
                    var item = objects.NewRow();
                    item["P1998_12_122"] = DataReader[columnIndex++];
                    item["P1998_12_123"] = DataReader[columnIndex++];
                    item["P1998_12_308"] = DataReader[columnIndex++];
                    // The same fallback as in List, at a different position: DBNull at index 3
                    // (t.P1998_5_250) is replaced by index 7 (t.P1998_5_38).
                    item["P1998_12_309"] = DataReader[columnIndex] == DBNull.Value ? DataReader[7] : DataReader[columnIndex];
                    columnIndex++;
                    item["P1998_12_310"] = DataReader[columnIndex++];
                    item["P1998_12_124"] = DataReader[columnIndex++];
                    // Index 6 is COUNT(*), the size of the group. Index 7 is read only by the
                    // fallback above.
                    item["P1998_12_125"] = DataReader[columnIndex++];
                    objects.Rows.Add(item);
                    pageCounter++;
                    #endregion
                }
                DataReader.Close();
                return objects;
            }

            /// <summary>
            /// 获得Movie.Actor对象过滤的总数
            /// </summary>
            public int GetFilterRecordCount()
            {
                // Counts distinct P1998_12_121 values across the whole link table without the
                // O1998_5 join. It can therefore exceed the number of rows FilterList returns when
                // some values have no joined row.
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1998_12_121") + " FROM " + MapTable("O1998_12") + ")";
                return System.Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Explicit IDalBase implementation that forwards get and set to the inherited
            /// CheckRight, so a caller holding the interface changes the same flag.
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
}
