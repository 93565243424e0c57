/*
 * Reads and writes the link rows held in the table MapTable("O1998_9") names, through the OleDb
 * Command and DataReader inherited from OleDbBase, with MapColumn, MapTable and MapType supplying
 * names and types for the column keys. The guid column P1998_9_88 and the inner id P1998_9_89
 * identify a row, and P1998_9_90 with P1998_9_91 form the pair the two-argument Delete matches.
 * List and GetRecordCount join rows to O1998_14 on P1998_9_91. FilterList and GetFilterRecordCount
 * group link rows by that column and count them. The shared Command is reset at the start of each
 * call, so calls on one instance run one at a time.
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
        /// The interface is written with its full namespace. Being nested in Movie lets FilterList
        /// call Movie's private static MapFilterSort.
        /// </summary>
        public class Tag : OleDbBase, QuanoRen.MovieModule.Dal.Movie.ITag, IDalBase
        {
            /// <summary>
            /// 获得对象内部id
            /// </summary>
            /// <param name="guid">对象guid</param>
            /// <returns>内部id</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Earlier parameters are cleared from the shared Command. With OleDb's positional
                // binding, this one parameter feeds the WHERE ?.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_9_88", MapType("P1998_9_88")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1998_9_89") + " FROM " + MapTable("O1998_9") + " WHERE " + MapColumn("P1998_9_88") + "=?";
                // No row gives null and therefore 0. A hit must unbox as Int32, so DBNull is not
                // accepted by the cast.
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
            /// <para/>Movie.Tag对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <returns>对象guid</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                // id is object and is converted by the parameter type from MapType("P1998_9_89").
                // A miss returns Guid.Empty.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_9_89", MapType("P1998_9_89")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1998_9_88") + " FROM " + MapTable("O1998_9") + " WHERE " + MapColumn("P1998_9_89") + "=?";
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
            /// 根据内部id，guid或者名称获得Movie.Tag对象数据
            /// </summary>
            /// <param name="id">内部id，guid或者名称
            /// <para/>Movie.Tag对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <returns>Movie.Tag对象数据或者空</returns>
            public Dictionary<string, object> Get(object id)
            {
                // Returns the four values keyed by column key, or null when no row matches. TOP 1
                // limits the read to one row.
                var item = new Dictionary<string, object>();
                var sqlBuilder = new StringBuilder("SELECT TOP 1");
                sqlBuilder.Append(" " + MapColumn("P1998_9_88"));
                sqlBuilder.Append("," + MapColumn("P1998_9_89"));
                sqlBuilder.Append("," + MapColumn("P1998_9_90"));
                sqlBuilder.Append("," + MapColumn("P1998_9_91"));
                sqlBuilder.Append(" FROM " + MapTable("O1998_9"));
                // Only a Guid is matched against P1998_9_88. Any other value is bound to the inner
                // id P1998_9_89.
                if (id is Guid)
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_9_88") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_9_88", MapType("P1998_9_88")).Value = id;
                }
                else
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_9_89") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_9_89", MapType("P1998_9_89")).Value = id;
                }
                Command.CommandText = sqlBuilder.ToString();
                DataReader = Command.ExecuteReader();
                // A miss is detected before Read, the reader is closed and null is returned.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                // Positions 0 to 3 follow the SELECT order and must change along with it.
                int i = 0;
                item["P1998_9_88"] = DataReader[i++];
                item["P1998_9_89"] = DataReader[i++];
                item["P1998_9_90"] = DataReader[i++];
                item["P1998_9_91"] = DataReader[i++];
                DataReader.Close();
                return item;
            }

            /// <summary>
            /// 添加Movie.Tag对象
            /// </summary>
            /// <param name="item">对象数据</param>
            public void Add(Dictionary<string, object> item)
            {
                // Only the parameters PrepareParameters adds for item remain after the Clear. Its
                // two builders become the column list and the VALUES list.
                Command.Parameters.Clear();
                var namesBuilder = new StringBuilder();
                var valuesBuilder = new StringBuilder();
                PrepareParameters(namesBuilder, valuesBuilder, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1998_9") + "(" + namesBuilder + ") VALUES(" + valuesBuilder + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 修改带有指定内部id的Movie.Tag对象
            /// </summary>
            /// <param name="id">内部id
            /// <para/>Movie.Tag对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <param name="changes">改变的对象数据</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // The SET parameters come first and the id last, matching the order of the ?
                // placeholders in UPDATE ... SET ... WHERE.
                var sqlBuilder = new StringBuilder("UPDATE " + MapTable("O1998_9") + " SET ");
                Command.Parameters.Clear();
                PrepareParameters(sqlBuilder, changes);
                Command.Parameters.Add("@P1998_9_89", MapType("P1998_9_89")).Value = id;
                Command.CommandText = sqlBuilder + " WHERE " + MapColumn("P1998_9_89") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 删除带有指定内部id的Movie.Tag对象
            /// </summary>
            /// <param name="id">内部id
            /// <para/>Movie.Tag对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            public void Delete(int id)
            {
                // Removes the rows with this inner id. An unknown id changes nothing.
                Command.CommandText = "DELETE FROM " + MapTable("O1998_9") + " WHERE " + MapColumn("P1998_9_89") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_9_89", MapType("P1998_9_89")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 删除关系记录
            /// </summary>
            /// <param name="movieID">影片ID</param>
            /// <param name="tagID">影片标签ID</param>
            public void Delete(Guid movieID, Guid tagID)
            {
                // movieID then tagID, in the same order as P1998_9_90 and P1998_9_91 in the WHERE
                // text. Every row with that pair is deleted.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_9_90", MapType("P1998_9_90")).Value = movieID;
                Command.Parameters.Add("@P1998_9_91", MapType("P1998_9_91")).Value = tagID;
                Command.CommandText = "DELETE FROM " + MapTable("O1998_9") + " WHERE " + MapColumn("P1998_9_90") + "=? AND " + MapColumn("P1998_9_91") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 遍历Movie.Tag对象列表
            /// </summary>
            /// <param name="page">起始页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">条件表达式</param>
            /// <param name="sort">排序表达式</param>
            /// <returns>Movie.Tag对象数据列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // P1998_9_91 and P1998_9_92 take the types of the O1998_14 columns P1998_14_180
                // (the join key) and P1998_14_182 (the column read into P1998_9_92).
                var objects = new DataTable();
                objects.Columns.Add("P1998_9_89", MapCSType("P1998_9_89"));
                objects.Columns.Add("P1998_9_91", MapCSType("P1998_14_180"));
                objects.Columns.Add("P1998_9_92", MapCSType("P1998_14_182"));
                objects.Columns.Add("P1998_9_93", MapCSType("P1998_9_93"));
                objects.Columns.Add("P1998_9_302", MapCSType("P1998_9_302"));
                objects.Columns.Add("P1998_9_303", MapCSType("P1998_9_303"));
                objects.Columns.Add("P1998_9_304", MapCSType("P1998_9_304"));
                Command.Parameters.Clear();
                // Only link rows whose P1998_9_91 matches an O1998_14 row on P1998_14_180 survive
                // the join. GetRecordCount repeats the join so totals and pages agree.
                string m_t_innerjoin = " INNER JOIN " + MapTable("O1998_14") + " AS t ON t." + MapColumn("P1998_14_180") + "=mt." + MapColumn("P1998_9_91");
                var condition1 = new StringBuilder();
                // ParseCondition edits the WHERE text in place using the alias mt. With no
                // condition, every joined row is read.
                if (!string.IsNullOrEmpty(condition))
                {
                    condition1.Append(" WHERE " + condition);

                    ParseCondition(condition1, "mt");
                }
                // The default order is descending mt.P1998_9_89.
                if (!string.IsNullOrEmpty(sort))
                {
                    sort = " ORDER BY " + ParseSort(sort, "mt");
                }
                else
                {
                    sort = " ORDER BY mt." + MapColumn("P1998_9_89") + " DESC";
                }
                var sqlBuilder = new StringBuilder("SELECT");
                // For example, page 4 and pageSize 5 give TOP 20, and the loop skips 15 rows and
                // keeps 5. page or pageSize of 0 or less drops TOP.
                if (page > 0 && pageSize > 0)
                {
                    sqlBuilder.Append(" TOP " + page * pageSize);
                }
                sqlBuilder.Append(" mt." + MapColumn("P1998_9_89"));
                sqlBuilder.Append(",mt." + MapColumn("P1998_9_91"));
                sqlBuilder.Append(",t." + MapColumn("P1998_14_182", Lang));
                sqlBuilder.Append(",t." + MapColumn("P1998_14_276"));
                sqlBuilder.Append(",t." + MapColumn("P1998_14_277"));
                sqlBuilder.Append(",t." + MapColumn("P1998_14_278"));
                sqlBuilder.Append(",t." + MapColumn("P1998_14_279"));
                // t.P1998_14_181 is at index 7 and is used only as the fallback for index 5. The
                // result table has no column for it.
                sqlBuilder.Append(",t." + MapColumn("P1998_14_181"));
                sqlBuilder.Append(" FROM " + MapTable("O1998_9") + " AS mt");
                sqlBuilder.Append(m_t_innerjoin + condition1 + sort);
                Command.CommandText = sqlBuilder.ToString();
                int counter = 0, pageCounter = 0;
                // A pageSize of -1 reads every row. Page 0 gives a negative start, so nothing is
                // skipped.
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
                    item["P1998_9_89"] = DataReader[columnIndex++];
                    item["P1998_9_91"] = DataReader[columnIndex++];
                    item["P1998_9_92"] = DataReader[columnIndex++];
                    item["P1998_9_93"] = DataReader[columnIndex++];
                    item["P1998_9_302"] = DataReader[columnIndex++];
                    // If index 5 (t.P1998_14_278) is DBNull, the value at index 7 (t.P1998_14_181)
                    // is stored. DBNull.Value is a singleton, so the reference comparison holds.
                    item["P1998_9_303"] = DataReader[columnIndex] == DBNull.Value ? DataReader[7] : DataReader[columnIndex];
                    columnIndex++;
                    item["P1998_9_304"] = DataReader[columnIndex++];
                    objects.Rows.Add(item);
                    pageCounter++;
                    #endregion
                }
                DataReader.Close();
                return objects;
            }

            /// <summary>
            /// 获得满足条件的Movie.Tag对象的总数
            /// </summary>
            /// <param name="condition">条件表达式</param>
            /// <returns>Movie.Tag对象的总数</returns>
            public int GetRecordCount(string condition)
            {
                // The same join and parsed condition as List, counted without paging or sort.
                Command.Parameters.Clear();
                string m_t_innerjoin = " INNER JOIN " + MapTable("O1998_14") + " AS t ON t." + MapColumn("P1998_14_180") + "=mt." + MapColumn("P1998_9_91");
                var condition1 = new StringBuilder();
                if (!string.IsNullOrEmpty(condition))
                {
                    condition1.Append(" WHERE " + condition);

                    ParseCondition(condition1, "mt");
                }
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_9") + " AS mt" + m_t_innerjoin + condition1;
                return System.Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// 遍历Movie.Tag对象列表
            /// </summary>
            /// <param name="page">起始页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="sort">排序表达式</param>
            /// <returns>Movie.Tag对象数据列表</returns>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                // One row per P1998_9_91 group that joins to O1998_14, with COUNT(*) of its link
                // rows stored in P1998_9_95.
                var objects = new DataTable();
                objects.Columns.Add("P1998_9_92", MapCSType("P1998_9_92"));
                objects.Columns.Add("P1998_9_93", MapCSType("P1998_9_93"));
                objects.Columns.Add("P1998_9_302", MapCSType("P1998_9_302"));
                objects.Columns.Add("P1998_9_303", MapCSType("P1998_9_303"));
                objects.Columns.Add("P1998_9_304", MapCSType("P1998_9_304"));
                objects.Columns.Add("P1998_9_94", MapCSType("P1998_9_94"));
                objects.Columns.Add("P1998_9_95", MapCSType("P1998_9_95"));
                // MapFilterSort maps UsedTimes to ordinal 7 (the count) and HitCount to ordinal 6
                // (t.P1998_14_183) and rejects other text with ArgumentException. The default
                // sorts by the count, descending.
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
                sqlBuilder.Append(" t." + MapColumn("P1998_14_182", Lang));
                sqlBuilder.Append(",t." + MapColumn("P1998_14_276"));
                sqlBuilder.Append(",t." + MapColumn("P1998_14_277"));
                sqlBuilder.Append(",t." + MapColumn("P1998_14_278"));
                sqlBuilder.Append(",t." + MapColumn("P1998_14_279"));
                sqlBuilder.Append(",t." + MapColumn("P1998_14_183"));
                sqlBuilder.Append(",COUNT(*)");
                sqlBuilder.Append(",t." + MapColumn("P1998_14_181"));
                sqlBuilder.Append(" FROM " + MapTable("O1998_9") + " AS vtr INNER JOIN " + MapTable("O1998_14") + " AS t ON t." + MapColumn("P1998_14_180") + "=vtr." + MapColumn("P1998_9_91"));
                // GROUP BY lists every selected column except COUNT(*), followed by the ORDER BY.
                sqlBuilder.Append(" GROUP BY vtr." + MapColumn("P1998_9_91") + ",t." + MapColumn("P1998_14_182", Lang) + ",t."
                    + MapColumn("P1998_14_276") + ",t." + MapColumn("P1998_14_277") + ",t." + MapColumn("P1998_14_278") + ",t." + MapColumn("P1998_14_279") + ",t."
                    + MapColumn("P1998_14_183") + ",t." + MapColumn("P1998_14_181") + sort);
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
                    item["P1998_9_92"] = DataReader[columnIndex++];
                    item["P1998_9_93"] = DataReader[columnIndex++];
                    item["P1998_9_302"] = DataReader[columnIndex++];
                    // DBNull at index 3 (t.P1998_14_278) is replaced by index 7 (t.P1998_14_181),
                    // the same fallback as in List.
                    item["P1998_9_303"] = DataReader[columnIndex] == DBNull.Value ? DataReader[7] : DataReader[columnIndex];
                    columnIndex++;
                    item["P1998_9_304"] = DataReader[columnIndex++];
                    item["P1998_9_94"] = DataReader[columnIndex++];
                    // Index 6 is COUNT(*), the size of the group.
                    item["P1998_9_95"] = DataReader[columnIndex++];
                    objects.Rows.Add(item);
                    pageCounter++;
                    #endregion
                }
                DataReader.Close();
                return objects;
            }

            /// <summary>
            /// 获得Movie.Tag对象过滤的总数
            /// </summary>
            public int GetFilterRecordCount()
            {
                // Distinct P1998_9_91 values over the whole table, without the O1998_14 join.
                // Values with no joined row count here but do not appear in FilterList.
                Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1998_9_91") + " FROM " + MapTable("O1998_9") + ")";
                return System.Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Explicit interface property passing through to the inherited CheckRight.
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
