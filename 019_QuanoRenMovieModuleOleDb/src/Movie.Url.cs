/*
 * Reads and writes rows of the table MapTable("O1998_10") through the inherited OleDb Command and
 * DataReader. A row is found by guid P1998_10_96 or inner id P1998_10_97. Each row keeps a
 * |-separated language list in P1998_10_109: Add sets it, Modify extends it with the current Lang,
 * and List and GetRecordCount filter on it when Lang is non-empty. When CheckRight is on and the
 * current user profile has HasSelfLimitation, Get, List and GetRecordCount also require
 * P1998_10_311 to equal that user's ID. IncrementError raises a counter here and one on the linked
 * O1998_8 row, and GetError reads the first back.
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
        /// CheckRight, tested in Get, List and GetRecordCount, is the inherited flag that the
        /// explicit IDalBase property at the end also sets.
        /// </summary>
        public class Url : OleDbBase, IUrl, IDalBase
        {
            /// <summary>
            /// 获得对象内部id
            /// </summary>
            /// <param name="guid">对象guid</param>
            /// <returns>内部id</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // The shared Command's old parameters are cleared, and this one feeds the single
                // positional ?.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_10_96", MapType("P1998_10_96")).Value = guid;
                Command.CommandText = "SELECT " + MapColumn("P1998_10_97") + " FROM " + MapTable("O1998_10") + " WHERE " + MapColumn("P1998_10_96") + "=?";
                // null from a miss becomes 0. A hit must unbox as Int32.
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
            /// <para/>Movie.Url对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <returns>对象guid</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                // id is converted by the parameter type from MapType. No match gives Guid.Empty.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_10_97", MapType("P1998_10_97")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1998_10_96") + " FROM " + MapTable("O1998_10") + " WHERE " + MapColumn("P1998_10_97") + "=?";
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
            /// 根据内部id，guid或者名称获得Movie.Url对象数据
            /// </summary>
            /// <param name="id">内部id，guid或者名称
            /// <para/>Movie.Url对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <returns>Movie.Url对象数据或者空</returns>
            public Dictionary<string, object> Get(object id)
            {
                // Returns fifteen values keyed by column key, or null. TOP 1 limits the read to
                // one row.
                var item = new Dictionary<string, object>();
                var sqlBuilder = new StringBuilder("SELECT TOP 1");
                sqlBuilder.Append(" " + MapColumn("P1998_10_96"));
                sqlBuilder.Append("," + MapColumn("P1998_10_97"));
                sqlBuilder.Append("," + MapColumn("P1998_10_98"));
                sqlBuilder.Append("," + MapColumn("P1998_10_99"));
                // Four columns (P1998_10_101, P1998_10_104, P1998_10_107 and P1998_10_108) are
                // mapped with Lang and the rest without. The dictionary keys stay the bare keys
                // either way.
                sqlBuilder.Append("," + MapColumn("P1998_10_101", Lang));
                sqlBuilder.Append("," + MapColumn("P1998_10_102"));
                sqlBuilder.Append("," + MapColumn("P1998_10_103"));
                sqlBuilder.Append("," + MapColumn("P1998_10_100"));
                sqlBuilder.Append("," + MapColumn("P1998_10_104", Lang));
                sqlBuilder.Append("," + MapColumn("P1998_10_105"));
                sqlBuilder.Append("," + MapColumn("P1998_10_107", Lang));
                sqlBuilder.Append("," + MapColumn("P1998_10_108", Lang));
                sqlBuilder.Append("," + MapColumn("P1998_10_106"));
                sqlBuilder.Append("," + MapColumn("P1998_10_312"));
                sqlBuilder.Append("," + MapColumn("P1998_10_311"));
                sqlBuilder.Append(" FROM " + MapTable("O1998_10"));
                // A Guid searches P1998_10_96. Any other value is bound to the inner id
                // P1998_10_97.
                if (id is Guid)
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_10_96") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_10_96", MapType("P1998_10_96")).Value = id;
                }
                else
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_10_97") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_10_97", MapType("P1998_10_97")).Value = id;
                }
                // With CheckRight on, a user whose HasSelfLimitation converts to true only sees
                // rows whose P1998_10_311 equals their ID, so another user's row reads as missing
                // and null is returned. A null Manager.User skips the limit. The flag text must be
                // one that Convert.ToBoolean accepts, such as "True", and ID must parse as a Guid,
                // or an exception is thrown.
                if (CheckRight)
                {
                    Dictionary<string, string> myProfile = Manager.User;
                    if (myProfile != null && Convert.ToBoolean(myProfile["HasSelfLimitation"]))
                    {
                        // The owner parameter is added after the id parameter, matching the order
                        // of the two ? in the WHERE clause.
                        sqlBuilder.Append(" AND " + MapColumn("P1998_10_311") + "=?");
                        Command.Parameters.Add("@P1998_10_311", MapType("P1998_10_311")).Value = new Guid(myProfile["ID"]);
                    }
                }
                Command.CommandText = sqlBuilder.ToString();
                DataReader = Command.ExecuteReader();
                // A miss closes the reader and returns null before Read is called.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
                int i = 0;
                item["P1998_10_96"] = DataReader[i++];
                item["P1998_10_97"] = DataReader[i++];
                item["P1998_10_98"] = DataReader[i++];
                // A DBNull in P1998_10_99 is stored as Guid.Empty, so callers can cast the value
                // to Guid without checking for DBNull.
                item["P1998_10_99"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                item["P1998_10_101"] = DataReader[i++];
                item["P1998_10_102"] = DataReader[i++];
                item["P1998_10_103"] = DataReader[i++];
                item["P1998_10_100"] = DataReader[i++];
                item["P1998_10_104"] = DataReader[i++];
                item["P1998_10_105"] = DataReader[i++];
                item["P1998_10_107"] = DataReader[i++];
                item["P1998_10_108"] = DataReader[i++];
                item["P1998_10_106"] = DataReader[i++];
                item["P1998_10_312"] = DataReader[i++];
                item["P1998_10_311"] = DataReader[i++];
                DataReader.Close();
                return item;
            }

            /// <summary>
            /// 添加Movie.Url对象
            /// </summary>
            /// <param name="item">对象数据</param>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                // The current language is written into P1998_10_109 wrapped in bars, so Lang "en"
                // stores "|en|". Dictionary.Add changes the caller's dictionary and throws
                // ArgumentException if item already holds this key.
                item.Add("P1998_10_109", "|" + Lang + "|");
                var namesBuilder = new StringBuilder();
                var valuesBuilder = new StringBuilder();
                PrepareParameters(namesBuilder, valuesBuilder, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1998_10") + "(" + namesBuilder + ") VALUES(" + valuesBuilder + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 修改带有指定内部id的Movie.Url对象
            /// </summary>
            /// <param name="id">内部id
            /// <para/>Movie.Url对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <param name="changes">改变的对象数据</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // The stored language list is read first so the UPDATE can add the current Lang to
                // it.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_10_97", MapType("P1998_10_97")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1998_10_109") + " FROM " + MapTable("O1998_10") + " WHERE " + MapColumn("P1998_10_97") + "=?";
                string languages = Convert.ToString(Command.ExecuteScalar());
                // For example, a stored "|zh|" with Lang "en" gets "|zh|en|", and a list that
                // already holds "|en|" is left alone. For a missing row, Convert.ToString(null)
                // gives "", so "en|" is queued, but the UPDATE then matches no row.
                if (!languages.Contains("|" + Lang + "|"))
                {
                    changes.Add("P1998_10_109", languages + Lang + "|");
                }
                var sqlBuilder = new StringBuilder("UPDATE " + MapTable("O1998_10") + " SET ");

                // Clearing drops the id parameter used by the SELECT, so the SET parameters from
                // PrepareParameters come first and the id, added again after them, lines up with
                // the final ?.
                Command.Parameters.Clear();
                PrepareParameters(sqlBuilder, changes);

                Command.Parameters.Add("@P1998_10_97", MapType("P1998_10_97")).Value = id;
                Command.CommandText = sqlBuilder + " WHERE " + MapColumn("P1998_10_97") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 删除带有指定内部id的Movie.Url对象
            /// </summary>
            /// <param name="id">内部id
            /// <para/>Movie.Url对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            public void Delete(int id)
            {
                // Deletes by inner id alone. CheckRight is not consulted here.
                Command.CommandText = "DELETE FROM " + MapTable("O1998_10") + " WHERE " + MapColumn("P1998_10_97") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_10_97", MapType("P1998_10_97")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 遍历Movie.Url对象列表
            /// </summary>
            /// <param name="page">起始页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">条件表达式</param>
            /// <param name="sort">排序表达式</param>
            /// <returns>Movie.Url对象数据列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // Ten fixed columns are added first. The text column P1998_10_101 is added below
                // in a shape that depends on Lang.
                var objects = new DataTable();
                objects.Columns.Add("P1998_10_96", MapCSType("P1998_10_96"));
                objects.Columns.Add("P1998_10_97", MapCSType("P1998_10_97"));
                objects.Columns.Add("P1998_10_98", MapCSType("P1998_10_98"));
                objects.Columns.Add("P1998_10_99", MapCSType("P1998_10_99"));
                objects.Columns.Add("P1998_10_102", MapCSType("P1998_10_102"));
                objects.Columns.Add("P1998_10_103", MapCSType("P1998_10_103"));
                objects.Columns.Add("P1998_10_100", MapCSType("P1998_10_100"));
                objects.Columns.Add("P1998_10_104", MapCSType("P1998_10_104"));
                objects.Columns.Add("P1998_10_105", MapCSType("P1998_10_105"));
                objects.Columns.Add("P1998_10_106", MapCSType("P1998_10_106"));
                // With Lang empty, one column is added per Manager.Languages row, named
                // P1998_10_101 plus that row's P2131_4_65, so values "en" and "zh" give
                // P1998_10_101en and P1998_10_101zh. With Lang null there is no such column, and
                // otherwise there is a single P1998_10_101.
                if (Lang == string.Empty)
                {
                    foreach (DataRow row in Manager.Languages.Rows)
                    {
                        objects.Columns.Add("P1998_10_101" + row["P2131_4_65"], MapCSType("P1998_10_101"));
                    }
                }
                else if (Lang != null)
                {
                    objects.Columns.Add("P1998_10_101", MapCSType("P1998_10_101"));
                }
                Command.Parameters.Clear();
                #region 解析条件表达式
                var condition1 = new StringBuilder();

                // With a condition, the language test is written with the bare key P1998_10_109
                // and the whole clause goes through ParseCondition with an empty alias. Without a
                // condition ParseCondition is not called, so the column is mapped here with
                // MapColumn.
                if (!string.IsNullOrEmpty(condition))
                {
                    condition1.Append(" WHERE ");
                    if (!string.IsNullOrEmpty(Lang))
                    {
                        // The bars keep one code from matching inside another: '%|en|%' matches
                        // "|zh|en|" but not "|eng|".
                        condition1.Append("P1998_10_109 LIKE '%|" + Lang + "|%' AND ");
                    }
                    // The caller's text is wrapped in parentheses so that an OR inside it cannot
                    // escape the preceding AND with the language test.
                    condition1.Append("(" + condition + ")");

                    ParseCondition(condition1, "");
                }
                else
                {
                    if (!string.IsNullOrEmpty(Lang))
                    {
                        condition1.Append(" WHERE " + MapColumn("P1998_10_109") + " LIKE '%|" + Lang + "|%'");
                    }
                }
                #region 限制只能获得自己的数据
                // The owner restriction is added the same way as in Get and binds the current
                // user's ID as a Guid parameter. ParseCondition has already run, so this text is
                // not passed through it.
                if (CheckRight)
                {
                    Dictionary<string, string> myProfile1 = Manager.User;
                    if (myProfile1 != null && Convert.ToBoolean(myProfile1["HasSelfLimitation"]))
                    {
                        // AND is needed only when an earlier clause already started the WHERE.
                        if (condition1.Length > 0)
                        {
                            condition1.Append(" AND ");
                        }
                        condition1.Append(MapColumn("P1998_10_311") + "=?");
                        Command.Parameters.Add("@P1998_10_311", MapType("P1998_10_311")).Value = new Guid(myProfile1["ID"]);
                    }
                }
                #endregion
                // The default order is ascending inner id.
                if (!string.IsNullOrEmpty(sort))
                {
                    sort = " ORDER BY " + ParseSort(sort, "");
                }
                else
                {
                    sort = " ORDER BY " + MapColumn("P1998_10_97") + " ASC";
                }
                #endregion
                var sqlBuilder = new StringBuilder("SELECT");
                // TOP page * pageSize followed by skipping (page - 1) * pageSize rows in the loop.
                // For example, page 2 with pageSize 15 gives TOP 30, skips 15 and keeps 15.
                if (page > 0 && pageSize > 0)
                {
                    sqlBuilder.Append(" TOP " + page * pageSize);
                }
                sqlBuilder.Append(" " + MapColumn("P1998_10_96"));
                sqlBuilder.Append("," + MapColumn("P1998_10_97"));
                sqlBuilder.Append("," + MapColumn("P1998_10_98"));
                sqlBuilder.Append("," + MapColumn("P1998_10_99"));
                sqlBuilder.Append("," + MapColumn("P1998_10_102"));
                sqlBuilder.Append("," + MapColumn("P1998_10_103"));
                sqlBuilder.Append("," + MapColumn("P1998_10_100"));
                sqlBuilder.Append("," + MapColumn("P1998_10_104", Lang));
                sqlBuilder.Append("," + MapColumn("P1998_10_105"));
                sqlBuilder.Append("," + MapColumn("P1998_10_106"));
                // This must add the same language columns, in the same order, as the DataTable
                // branch above, because the reading loop consumes them by position after the ten
                // fixed columns.
                if (Lang == string.Empty)
                {
                    foreach (DataRow row in Manager.Languages.Rows)
                    {
                        sqlBuilder.Append("," + MapColumn("P1998_10_101", row["P2131_4_65"].ToString()));
                    }
                }
                else if (Lang != null)
                {
                    sqlBuilder.Append("," + MapColumn("P1998_10_101", Lang));
                }
                sqlBuilder.Append(" FROM " + MapTable("O1998_10"));
                sqlBuilder.Append(condition1 + sort);
                Command.CommandText = sqlBuilder.ToString();
                int counter = 0, pageCounter = 0;
                // A pageSize of -1 keeps every row, and page 0 gives a negative start, so nothing
                // is skipped.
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
                    item["P1998_10_96"] = DataReader[columnIndex++];
                    item["P1998_10_97"] = DataReader[columnIndex++];
                    item["P1998_10_98"] = DataReader[columnIndex++];
                    // A DBNull in P1998_10_99 becomes Guid.Empty, as in Get.
                    item["P1998_10_99"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                    columnIndex++;
                    item["P1998_10_102"] = DataReader[columnIndex++];
                    item["P1998_10_103"] = DataReader[columnIndex++];
                    item["P1998_10_100"] = DataReader[columnIndex++];
                    item["P1998_10_104"] = DataReader[columnIndex++];
                    item["P1998_10_105"] = DataReader[columnIndex++];
                    item["P1998_10_106"] = DataReader[columnIndex++];
                    // Manager.Languages is walked again in the same order as the column and SELECT
                    // loops, so each language value lands in its own result column.
                    if (Lang == string.Empty)
                    {
                        foreach (DataRow row in Manager.Languages.Rows)
                        {
                            item["P1998_10_101" + row["P2131_4_65"]] = DataReader[columnIndex++];
                        }
                    }
                    else if (Lang != null)
                    {
                        item["P1998_10_101"] = DataReader[columnIndex++];
                    }
                    objects.Rows.Add(item);
                    pageCounter++;
                    #endregion
                }
                DataReader.Close();
                return objects;
            }

            /// <summary>
            /// 获得满足条件的Movie.Url对象的总数
            /// </summary>
            /// <param name="condition">条件表达式</param>
            /// <returns>Movie.Url对象的总数</returns>
            public int GetRecordCount(string condition)
            {
                // Builds the same WHERE as List, with the language test, the parsed condition and
                // the owner limit, and counts rows without paging or sort.
                Command.Parameters.Clear();
                #region 解析条件表达式
                var condition1 = new StringBuilder();

                if (!string.IsNullOrEmpty(condition))
                {
                    condition1.Append(" WHERE ");
                    if (!string.IsNullOrEmpty(Lang))
                    {
                        condition1.Append("P1998_10_109 LIKE '%|" + Lang + "|%' AND ");
                    }
                    condition1.Append("(" + condition + ")");

                    ParseCondition(condition1, "");
                }
                else
                {
                    if (!string.IsNullOrEmpty(Lang))
                    {
                        condition1.Append(" WHERE " + MapColumn("P1998_10_109") + " LIKE '%|" + Lang + "|%'");
                    }
                }
                #region 限制只能获得自己的数据
                if (CheckRight)
                {
                    Dictionary<string, string> myProfile1 = Manager.User;
                    if (myProfile1 != null && Convert.ToBoolean(myProfile1["HasSelfLimitation"]))
                    {
                        if (condition1.Length > 0)
                        {
                            condition1.Append(" AND ");
                        }
                        condition1.Append(MapColumn("P1998_10_311") + "=?");
                        Command.Parameters.Add("@P1998_10_311", MapType("P1998_10_311")).Value = new Guid(myProfile1["ID"]);
                    }
                }
                #endregion
                #endregion
                // No language-specific columns are selected, so only the WHERE text depends on
                // Lang.
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_10") + condition1;
                return System.Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// 增加Movie.Url对象错误计数
            /// </summary>
            /// <param name="id">内部id
            /// <para/>Movie.Url对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            public void IncrementError(int id)
            {
                // The one id parameter serves both UPDATEs, so it is not cleared between them. The
                // two statements run separately, one after the other.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_10_97", MapType("P1998_10_97")).Value = id;
                Command.CommandText = "UPDATE " + MapTable("O1998_10") + " SET " + MapColumn("P1998_10_106") + "=" + MapColumn("P1998_10_106") + "+1 WHERE " + MapColumn("P1998_10_97") + "=?";
                Command.ExecuteNonQuery();
                // Raises P1998_8_144 on O1998_8 rows whose P1998_8_126 equals this row's
                // P1998_10_98, found by the subquery on the same id. If this row has no
                // P1998_10_98 value, no O1998_8 row changes.
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_144") + "=" + MapColumn("P1998_8_144") + "+1 WHERE " + MapColumn("P1998_8_126")
                    + " IN (SELECT " + MapColumn("P1998_10_98") + " FROM " + MapTable("O1998_10") + " WHERE " + MapColumn("P1998_10_97") + "=?)";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// 取得Movie.Url对象错误总计
            /// </summary>
            /// <param name="id">内部id
            /// <para/>Movie.Url对象内部id类型是<see cref="System.Int32"/>
            /// </param>
            /// <returns>Movie.Url对象错误总计</returns>
            public int GetError(int id)
            {
                // Convert.ToInt32 turns a missing row (null) into 0, but a DBNull counter value
                // throws InvalidCastException.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_10_97", MapType("P1998_10_97")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1998_10_106") + " FROM " + MapTable("O1998_10") + " WHERE " + MapColumn("P1998_10_97") + "=?";
                return System.Convert.ToInt32(Command.ExecuteScalar());
            }

            /// <summary>
            /// Explicit interface property forwarding to the inherited CheckRight.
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
