/*
 * Reads and writes the link rows held in the table MapTable("O1998_11") names, through the
 * Command, DataReader and mapping helpers inherited from OleDbBase. Every method clears or reuses
 * the shared Command's parameters before running, so calls on one instance must not overlap, and
 * each normal path closes its reader before returning. The guid column P1998_11_110 and the inner
 * id P1998_11_111 identify a row. P1998_11_112 and P1998_11_113 form the pair that the
 * two-argument Delete removes. List and GetRecordCount join rows to O1998_5 on P1998_11_113, and
 * FilterList and GetFilterRecordCount group by that column with a count per group.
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
        /// Nested in Movie, which gives FilterList access to Movie's private static MapFilterSort.
        /// The explicit IDalBase.CheckRight property at the end forwards to the CheckRight
        /// inherited from OleDbBase.
        /// </summary>
        public class Director : OleDbBase, IDirector, IDalBase
        {
            /// <summary>
            /// 获得对象内部id
            /// </summary>
            /// <param name="guid">对象guid</param>
            /// <returns>内部id</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Parameters from whatever ran last on the shared Command are dropped first.
                // Because OleDb matches ? by position, the one parameter added here is the value
                // the WHERE clause compares, whatever its name.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_11_110", MapType("P1998_11_110")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1998_11_111") + " FROM " + MapTable("O1998_11") + " WHERE " + MapColumn("P1998_11_110") + "=?";
                // A miss comes back from ExecuteScalar as null and is reported as 0. A hit is
                // unboxed with (int), which needs the provider to return a boxed Int32 rather than
                // DBNull.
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
            /// <para/>Movie.Director对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <returns>对象guid</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                // id is object, so its conversion is left to the parameter type MapType gives for
                // P1998_11_111. No row yields Guid.Empty, and a found value must unbox as a Guid.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_11_111", MapType("P1998_11_111")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1998_11_110") + " FROM " + MapTable("O1998_11") + " WHERE " + MapColumn("P1998_11_111") + "=?";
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
            /// 根据内部id，guid或者名称获得Movie.Director对象数据
            /// </summary>
            /// <param name="id">内部id，guid或者名称
            /// <para/>Movie.Director对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <returns>Movie.Director对象数据或者空</returns>
            public Dictionary<string, object> Get(object id)
            {
                // The four values come back under their column keys, in the order of the SELECT
                // list. null means no row matched, and TOP 1 caps the result at one row.
                var item = new Dictionary<string, object>();
                var sqlBuilder = new StringBuilder("SELECT TOP 1");
                sqlBuilder.Append(" " + MapColumn("P1998_11_110"));
                sqlBuilder.Append("," + MapColumn("P1998_11_111"));
                sqlBuilder.Append("," + MapColumn("P1998_11_112"));
                sqlBuilder.Append("," + MapColumn("P1998_11_113"));
                sqlBuilder.Append(" FROM " + MapTable("O1998_11"));
                // A Guid is matched against P1998_11_110. Any other value, an int or a string
                // alike, is bound to the inner id P1998_11_111.
                if (id is Guid)
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_11_110") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_11_110", MapType("P1998_11_110")).Value = id;
                }
                else
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_11_111") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_11_111", MapType("P1998_11_111")).Value = id;
                }
                Command.CommandText = sqlBuilder.ToString();
                DataReader = Command.ExecuteReader();
                // An empty result closes the reader and returns null before Read is called, so no
                // value is read from a missing row.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                // Reader positions follow the SELECT order 0 to 3. Adding a selected column means
                // adding its assignment here at the same position.
                int i = 0;
                item["P1998_11_110"] = DataReader[i++];
                item["P1998_11_111"] = DataReader[i++];
                item["P1998_11_112"] = DataReader[i++];
                item["P1998_11_113"] = DataReader[i++];
                DataReader.Close();
                return item;
            }

            /// <summary>
            /// 添加Movie.Director对象
            /// </summary>
            /// <param name="item">对象数据</param>
            public void Add(Dictionary<string, object> item)
            {
                // After the Clear, the INSERT carries only what PrepareParameters adds for item.
                // The column list and the VALUES list come from the two builders it fills.
                Command.Parameters.Clear();
                var namesBuilder = new StringBuilder();
                var valuesBuilder = new StringBuilder();
                PrepareParameters(namesBuilder, valuesBuilder, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1998_11") + "(" + namesBuilder + ") VALUES(" + valuesBuilder + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 修改带有指定内部id的Movie.Director对象
            /// </summary>
            /// <param name="id">内部id
            /// <para/>Movie.Director对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <param name="changes">改变的对象数据</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // PrepareParameters writes the SET part and its parameters first. The id parameter
                // is added last because the WHERE ? is the final placeholder and OleDb binds in
                // order.
                var sqlBuilder = new StringBuilder("UPDATE " + MapTable("O1998_11") + " SET ");
                Command.Parameters.Clear();
                PrepareParameters(sqlBuilder, changes);
                Command.Parameters.Add("@P1998_11_111", MapType("P1998_11_111")).Value = id;
                Command.CommandText = sqlBuilder + " WHERE " + MapColumn("P1998_11_111") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 删除带有指定内部id的Movie.Director对象
            /// </summary>
            /// <param name="id">内部id
            /// <para/>Movie.Director对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            public void Delete(int id)
            {
                // Deletes by inner id. An unknown id runs without error and affects no row.
                Command.CommandText = "DELETE FROM " + MapTable("O1998_11") + " WHERE " + MapColumn("P1998_11_111") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_11_111", MapType("P1998_11_111")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 删除关系记录
            /// </summary>
            /// <param name="movieID">影片ID</param>
            /// <param name="directorID">影片导演ID</param>
            public void Delete(Guid movieID, Guid directorID)
            {
                // movieID must be the first parameter and directorID the second, matching
                // P1998_11_112 and P1998_11_113 in the WHERE text. All rows with that exact pair
                // are removed.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_11_112", MapType("P1998_11_112")).Value = movieID;
                Command.Parameters.Add("@P1998_11_113", MapType("P1998_11_113")).Value = directorID;
                Command.CommandText = "DELETE FROM " + MapTable("O1998_11") + " WHERE " + MapColumn("P1998_11_112") + "=? AND " + MapColumn("P1998_11_113") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 遍历Movie.Director对象列表
            /// </summary>
            /// <param name="page">起始页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">条件表达式</param>
            /// <param name="sort">排序表达式</param>
            /// <returns>Movie.Director对象数据列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // Column types come from MapCSType. P1998_11_113 and P1998_11_114 borrow the types
                // of the O1998_5 columns P1998_5_37 and P1998_5_42: the first is the join key and
                // the second supplies the value.
                var objects = new DataTable();
                objects.Columns.Add("P1998_11_111", MapCSType("P1998_11_111"));
                objects.Columns.Add("P1998_11_113", MapCSType("P1998_5_37"));
                objects.Columns.Add("P1998_11_114", MapCSType("P1998_5_42"));
                objects.Columns.Add("P1998_11_115", MapCSType("P1998_11_115"));
                objects.Columns.Add("P1998_11_305", MapCSType("P1998_11_305"));
                objects.Columns.Add("P1998_11_306", MapCSType("P1998_11_306"));
                objects.Columns.Add("P1998_11_307", MapCSType("P1998_11_307"));
                Command.Parameters.Clear();
                // Link rows with no matching O1998_5 row (P1998_5_37 equal to md.P1998_11_113) are
                // dropped by the INNER JOIN, and GetRecordCount uses the same join so the two
                // agree.
                string m_t_innerjoin = " INNER JOIN " + MapTable("O1998_5") + " AS s ON s." + MapColumn("P1998_5_37") + "=md." + MapColumn("P1998_11_113");
                var condition1 = new StringBuilder();
                // ParseCondition rewrites the WHERE text in the builder using the alias md. An
                // empty or null condition means no WHERE at all.
                if (!string.IsNullOrEmpty(condition))
                {
                    condition1.Append(" WHERE " + condition);

                    ParseCondition(condition1, "md");
                }
                // Without a caller sort, the highest inner ids come first.
                if (!string.IsNullOrEmpty(sort))
                {
                    sort = " ORDER BY " + ParseSort(sort, "md");
                }
                else
                {
                    sort = " ORDER BY md." + MapColumn("P1998_11_111") + " DESC";
                }
                var sqlBuilder = new StringBuilder("SELECT");
                // page * pageSize rows are requested and the loop below skips the first (page - 1)
                // * pageSize. For example, page 2 with pageSize 20 gives TOP 40, skips 20 and
                // keeps 20. Non-positive values leave out TOP.
                if (page > 0 && pageSize > 0)
                {
                    sqlBuilder.Append(" TOP " + page * pageSize);
                }
                sqlBuilder.Append(" md." + MapColumn("P1998_11_111"));
                sqlBuilder.Append(",md." + MapColumn("P1998_11_113"));
                sqlBuilder.Append(",s." + MapColumn("P1998_5_42", Lang));
                sqlBuilder.Append(",s." + MapColumn("P1998_5_248"));
                sqlBuilder.Append(",s." + MapColumn("P1998_5_249"));
                sqlBuilder.Append(",s." + MapColumn("P1998_5_250"));
                sqlBuilder.Append(",s." + MapColumn("P1998_5_251"));
                // s.P1998_5_38 sits at index 7 with no result column of its own and is read only
                // as the fallback for index 5.
                sqlBuilder.Append(",s." + MapColumn("P1998_5_38"));
                sqlBuilder.Append(" FROM " + MapTable("O1998_11") + " AS md");
                sqlBuilder.Append(m_t_innerjoin + condition1 + sort);
                Command.CommandText = sqlBuilder.ToString();
                int counter = 0, pageCounter = 0;
                // pageSize -1 disables the skip-and-stop logic so every row is kept. Page 0 makes
                // the start index negative, so the first pageSize rows are kept.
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
                    item["P1998_11_111"] = DataReader[columnIndex++];
                    item["P1998_11_113"] = DataReader[columnIndex++];
                    item["P1998_11_114"] = DataReader[columnIndex++];
                    item["P1998_11_115"] = DataReader[columnIndex++];
                    item["P1998_11_305"] = DataReader[columnIndex++];
                    // DBNull at index 5 (s.P1998_5_250) is replaced by the value at index 7
                    // (s.P1998_5_38). The reference comparison works because DBNull.Value is a
                    // singleton.
                    item["P1998_11_306"] = DataReader[columnIndex] == DBNull.Value ? DataReader[7] : DataReader[columnIndex];
                    columnIndex++;
                    item["P1998_11_307"] = DataReader[columnIndex++];
                    objects.Rows.Add(item);
                    pageCounter++;
                    #endregion
                }
                DataReader.Close();
                return objects;
            }

            /// <summary>
            /// 获得满足条件的Movie.Director对象的总数
            /// </summary>
            /// <param name="condition">条件表达式</param>
            /// <returns>Movie.Director对象的总数</returns>
            public int GetRecordCount(string condition)
            {
                // Same join and parsed condition as List, counted with COUNT(*) and with no paging
                // or sort.
                Command.Parameters.Clear();
                string m_t_innerjoin = " INNER JOIN " + MapTable("O1998_5") + " AS s ON s." + MapColumn("P1998_5_37") + "=md." + MapColumn("P1998_11_113");
                var condition1 = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    condition1.Append(" WHERE " + condition);

                    ParseCondition(condition1, "md");
                }
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_11") + " AS md" + m_t_innerjoin + condition1;
                return System.Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// 遍历Movie.Director对象列表
            /// </summary>
            /// <param name="page">起始页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="sort">排序表达式</param>
            /// <returns>Movie.Director对象数据列表</returns>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                // One output row per distinct P1998_11_113 that joins to O1998_5, with COUNT(*) of
                // its link rows in P1998_11_117.
                var objects = new DataTable();
                objects.Columns.Add("P1998_11_114", MapCSType("P1998_11_114"));
                objects.Columns.Add("P1998_11_115", MapCSType("P1998_11_115"));
                objects.Columns.Add("P1998_11_305", MapCSType("P1998_11_305"));
                objects.Columns.Add("P1998_11_306", MapCSType("P1998_11_306"));
                objects.Columns.Add("P1998_11_307", MapCSType("P1998_11_307"));
                objects.Columns.Add("P1998_11_116", MapCSType("P1998_11_116"));
                objects.Columns.Add("P1998_11_117", MapCSType("P1998_11_117"));
                // MapFilterSort accepts UsedTimes (ordinal 7, the count) and HitCount (ordinal 6)
                // or plain ordinals, and throws ArgumentException otherwise. The default orders by
                // the count, descending.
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
                sqlBuilder.Append(" FROM " + MapTable("O1998_11") + " AS vtr INNER JOIN " + MapTable("O1998_5") + " AS t ON t." + MapColumn("P1998_5_37") + "=vtr." + MapColumn("P1998_11_113"));
                // All non-aggregate selected columns are listed in GROUP BY, and the ORDER BY
                // built above follows.
                sqlBuilder.Append(" GROUP BY vtr." + MapColumn("P1998_11_113") + ",t." + MapColumn("P1998_5_42", Lang) + ",t."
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
                    item["P1998_11_114"] = DataReader[columnIndex++];
                    item["P1998_11_115"] = DataReader[columnIndex++];
                    item["P1998_11_305"] = DataReader[columnIndex++];
                    // DBNull at index 3 (t.P1998_5_250) takes the value at index 7 (t.P1998_5_38),
                    // the same fallback List uses.
                    item["P1998_11_306"] = DataReader[columnIndex] == DBNull.Value ? DataReader[7] : DataReader[columnIndex];
                    columnIndex++;
                    item["P1998_11_307"] = DataReader[columnIndex++];
                    item["P1998_11_116"] = DataReader[columnIndex++];
                    // Index 6 is COUNT(*), the number of link rows in the group.
                    item["P1998_11_117"] = DataReader[columnIndex++];
                    objects.Rows.Add(item);
                    pageCounter++;
                    #endregion
                }
                DataReader.Close();
                return objects;
            }

            /// <summary>
            /// 获得Movie.Director对象过滤的总数
            /// </summary>
            public int GetFilterRecordCount()
            {
                // Counts distinct P1998_11_113 values without joining O1998_5, so values with no
                // joined row are counted here but absent from FilterList.
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1998_11_113") + " FROM " + MapTable("O1998_11") + ")";
                return System.Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Forwards the interface property to the inherited CheckRight, so both names read and
            /// write one flag.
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
