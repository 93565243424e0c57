/*
 * Keeps a tree of category records in one OleDb table, using the Command and DataReader inherited
 * from OleDbBase and table, column and type names resolved through MapTable, MapColumn and
 * MapType. Each record stores its parent's GUID in P2194_1_3 and, in P2194_1_13, a dot-separated
 * path of its ancestors' inner IDs that starts with "0". Add, Modify and Move rebuild that path by
 * walking parent GUIDs upward, while Delete and the move checks match it with LIKE patterns. Three
 * integer orders (P2194_1_12, P2194_1_5, P2194_1_6) are given MAX+1 values and shifted by range
 * updates when a row moves. Every method overwrites the shared command's text and parameters, so
 * calls on one instance must run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

using QuanoRen.Base;
using QuanoRen.ArticleModule.Dal;

using System.Text;
using System.Text.RegularExpressions;

namespace QuanoRen.ArticleModule.OleDb
{
    /// <summary>
    /// Data access for categories over OleDb. Parameters are bound to "?" placeholders by position,
    /// so in every method the order of Parameters.Add calls must follow the order of the
    /// placeholders in the SQL text, whatever the parameter names are.
    /// </summary>
    public class ArticleCategory : OleDbBase, IArticleCategory, IDalBase
    {

        /// <summary>
        /// 获取指定GUID的栏目的内部ID。
        /// </summary>
        /// <param name="guid">栏目 GUID</param>
        /// <returns>栏目的内部ID，如果不存在，则返回 0 。</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // The command is shared by all methods, so parameters left over from an earlier call
            // are cleared before this query binds its own.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_1_1", MapType("P2194_1_1")).Value = guid;

            Command.CommandText = "SELECT " + MapColumn("P2194_1_2") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_1") + "=?";
            // ExecuteScalar returns null when no row matches, which is turned into the documented
            // result of 0.
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                return 0;
            }
            else
            {
                // The unboxing cast only succeeds when the provider returns the column as a boxed
                // Int32.
                return (int)result;
            }
        }
        /// <summary>
        /// 获取指定 ID 的栏目的 GUID。
        /// </summary>
        /// <param name="id">栏目的内部 ID。</param>
        /// <returns>栏目的 GUID，如果不存在，则返回 <see cref="Guid.Empty"/> 。</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // Same lookup as GetInnerIDFromGuid, in the other direction. The id is bound as an
            // object, so the caller may pass any value the mapped parameter type accepts.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_1_2", MapType("P2194_1_2")).Value = id;

            Command.CommandText = "SELECT " + MapColumn("P2194_1_1") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_2") + "=?";
            object result = Command.ExecuteScalar();
            if (result == null)
            {
                // No matching row gives Guid.Empty rather than an exception.
                return Guid.Empty;
            }
            else
            {
                return (Guid)result;
            }
        }
        /// <summary>
        /// 获取指定ID的栏目的所有数据。
        /// </summary>
        /// <param name="id">栏目的ID。为 GUID 时，表示栏目的 GUID；为数字时，表示栏目的内部ID；为其他字符串时，表示栏目的唯一路径名。</param>
        /// <returns>该栏目的所有数据，以 Dictionary 方式返回。</returns>
        public Dictionary<string, object> Get(object id)
        {
            // Filled only on success. Every failed lookup path returns null instead of an empty
            // dictionary.
            Dictionary<string, object> result = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder("SELECT TOP 1");
            sql.Append(" " + MapColumn("P2194_1_1"));// P2194_1_1
            sql.Append("," + MapColumn("P2194_1_2"));// P2194_1_2
            sql.Append("," + MapColumn("P2194_1_4", Lang));// P2194_1_4
            sql.Append("," + MapColumn("P2194_1_105"));// P2194_1_105
            sql.Append("," + MapColumn("P2194_1_3"));// P2194_1_3
            sql.Append("," + MapColumn("P2194_1_9", Lang));// P2194_1_9
            sql.Append("," + MapColumn("P2194_1_15", Lang));// P2194_1_15
            sql.Append("," + MapColumn("P2194_1_10", Lang));// P2194_1_10
            sql.Append("," + MapColumn("P2194_1_11", Lang));// P2194_1_11
            sql.Append("," + MapColumn("P2194_1_5"));// P2194_1_5
            sql.Append("," + MapColumn("P2194_1_6"));// P2194_1_6
            sql.Append("," + MapColumn("P2194_1_104"));// P2194_1_104
            sql.Append("," + MapColumn("P2194_1_99"));// P2194_1_99
            sql.Append("," + MapColumn("P2194_1_100"));// P2194_1_100
            sql.Append("," + MapColumn("P2194_1_101"));// P2194_1_101
            sql.Append("," + MapColumn("P2194_1_102"));// P2194_1_102
            sql.Append("," + MapColumn("P2194_1_103"));// P2194_1_103
            sql.Append(" FROM " + MapTable("O2194_1"));
            bool found = false;
            if (id is string)
            {
                // 判断是不是这个站点的访问路径
                Command.CommandText = sql + " WHERE " + MapColumn("P2194_1_101") + "=?";
                // A string id is tried first as a value of P2194_1_101. Only if no row matches is
                // it treated as a GUID or a number.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2194_1_101", MapType("P2194_1_101")).Value = id;
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    // 判断是 Guid 还是内部 ID
                    DataReader.Close();
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        // A string that is neither a P2194_1_101 match, nor GUID-shaped, nor all
                        // digits gives null without running a second query. For example, "abc"
                        // with no row matched returns here.
                        return null;
                    }
                }
                else
                {
                    found = true;
                }
            }
            if (!found)
            {
                // Reached for Guid ids, for GUID-shaped strings converted above, for all-digit
                // strings (which stay strings and are bound to the P2194_1_2 parameter), and for
                // any non-string id such as an int.
                if (id is Guid)
                {
                    // 判断是不是GUID
                    sql.Append(" WHERE " + MapColumn("P2194_1_1") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2194_1_1", MapType("P2194_1_1")).Value = id;
                }
                else
                {
                    // 按内部 ID
                    sql.Append(" WHERE " + MapColumn("P2194_1_2") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2194_1_2", MapType("P2194_1_2")).Value = id;
                }
                Command.CommandText = sql.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Only the first row is used. TOP 1 already limits the result to one row.
            DataReader.Read();
            int i = 0;
            result["P2194_1_1"] = DataReader[i++];
            result["P2194_1_2"] = DataReader[i++];
            result["P2194_1_4"] = DataReader[i++];
            result["P2194_1_105"] = DataReader[i++];
            // A null parent is reported as Guid.Empty, so callers can compare against Guid.Empty
            // instead of DBNull.
            result["P2194_1_3"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i]; i++;
            result["P2194_1_9"] = DataReader[i++];
            result["P2194_1_15"] = DataReader[i++];
            result["P2194_1_10"] = DataReader[i++];
            result["P2194_1_11"] = DataReader[i++];
            result["P2194_1_5"] = DataReader[i++];
            result["P2194_1_6"] = DataReader[i++];
            result["P2194_1_104"] = DataReader[i++];
            result["P2194_1_99"] = DataReader[i++];
            result["P2194_1_100"] = DataReader[i++];
            // When P2194_1_101 is null, the value falls back to column 1, which is the inner ID
            // P2194_1_2. A category with no P2194_1_101 value is therefore reported under its
            // numeric ID.
            result["P2194_1_101"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
            result["P2194_1_102"] = DataReader[i++];
            result["P2194_1_103"] = DataReader[i++];

            DataReader.Close();
            return result;
        }
        /// <summary>
        /// 新增栏目。
        /// </summary>
        /// <param name="item">栏目各字段的值。</param>
        public void Add(Dictionary<string, object> item)
        {
            // 排序。
            Command.CommandText = "SELECT MAX(" + MapColumn("P2194_1_12") + ") + 1 FROM " + MapTable("O2194_1");
            // The next order value is MAX+1. On an empty table MAX is NULL, so the sum is NULL and
            // comes back as DBNull, which is replaced by 1. With a current maximum of 7, the new
            // row gets 8. The item.Add calls below throw if the caller already supplied these
            // keys.
            object tSort = Command.ExecuteScalar();
            if (tSort == DBNull.Value)
            {
                item.Add("P2194_1_12", 1);
            }
            else
            {
                item.Add("P2194_1_12", tSort);
            }
            // 语言
            item.Add("P2194_1_14", "|" + Lang + "|");
            // 所处位置
            if (item.ContainsKey("P2194_1_3"))
            {
                // The language entry added just above stores Lang between pipes, for example
                // "|L|". List, GetRecordCount and Modify search for that form. A DBNull parent
                // makes the row a top-level category with path "0".
                if (item["P2194_1_3"] == DBNull.Value)
                {
                    item["P2194_1_13"] = "0";
                }
                else
                {
                    // The parameter is added once, and only its value changes in each loop
                    // iteration, so the same statement is reissued for each ancestor.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2194_1_1", MapType("P2194_1_1"));
                    String tPosition = "";
                    Object tParentGUID = item["P2194_1_3"];
                    while (!Convert.IsDBNull(tParentGUID))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P2194_1_3") + "," + MapColumn("P2194_1_2") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_1") + "=?";
                        Command.Parameters["@P2194_1_1"].Value = tParentGUID;
                        DataReader = Command.ExecuteReader();
                        // A parent GUID with no row stops the walk. The IDs already collected are
                        // kept.
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        tParentGUID = DataReader[0];
                        Object tID = DataReader[1];
                        DataReader.Close();
                        tPosition = "." + tID + tPosition;
                    }
                    item["P2194_1_13"] = "0" + tPosition;
                }
            }
            else
            {
                // With no parent key at all, the row is stored as top-level with a null parent.
                item["P2194_1_3"] = DBNull.Value;
                item["P2194_1_13"] = "0";
            }
            // recommend
            if (item.ContainsKey("P2194_1_7"))
            {
                // P2194_1_7 is a flag, not a column. True gives the row the next recommend order
                // (MAX+1, or 1 when no row has a value), and false stores 0. The flag is then
                // removed so it does not reach the INSERT.
                if (Convert.ToBoolean(item["P2194_1_7"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2194_1_5") + ") + 1 FROM " + MapTable("O2194_1");
                    object tRecommend = Command.ExecuteScalar();
                    if (tRecommend == DBNull.Value)
                    {
                        item["P2194_1_5"] = 1;
                    }
                    else
                    {
                        item["P2194_1_5"] = tRecommend;
                    }
                }
                else
                {
                    item["P2194_1_5"] = 0;
                }
                item.Remove("P2194_1_7");
            }
            // hold
            if (item.ContainsKey("P2194_1_8"))
            {
                // Same conversion as the recommend flag above, with P2194_1_8 turned into the
                // order column P2194_1_6.
                if (Convert.ToBoolean(item["P2194_1_8"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2194_1_6") + ") + 1 FROM " + MapTable("O2194_1");
                    object tHold = Command.ExecuteScalar();
                    if (tHold == DBNull.Value)
                    {
                        item["P2194_1_6"] = 1;
                    }
                    else
                    {
                        item["P2194_1_6"] = tHold;
                    }
                }
                else
                {
                    item["P2194_1_6"] = 0;
                }
                item.Remove("P2194_1_8");
            }
            // The caller's dictionary, which now also holds the derived sort, language, path and
            // order entries, supplies the column and value lists of the INSERT through
            // PrepareParameters. The caller sees these added keys after the call returns.
            StringBuilder fields = new StringBuilder();
            StringBuilder values = new StringBuilder();
            Command.Parameters.Clear();
            PrepareParameters(fields, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2194_1") + "(" + fields + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// 修改指定栏目的属性。
        /// </summary>
        /// <param name="id">栏目的内部ID。</param>
        /// <param name="changes">要修改的属性及值。</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The first part of Modify copies some category fields to rows of table O2194_2 linked
            // to this category. The SET fragment and its parameters are built together, so their
            // order matches.
            Command.Parameters.Clear();
            string temp = null;
            // article_content(O2194_2) 同步更新
            if (changes.ContainsKey("P2194_1_4" + Lang))
            {
                // The key checked here carries the language suffix ("P2194_1_4" + Lang), unlike
                // the plain keys used below. The value goes to the language variant of P2194_2_53.
                Command.Parameters.Add("@P2194_2_53", MapType("P2194_2_53")).Value = changes["P2194_1_4" + Lang];
                temp = MapColumn("P2194_2_53", Lang) + "=?";
            }
            // P2194_1_99 - P2194_1_102
            if (changes.ContainsKey("P2194_1_99"))
            {
                // P2194_1_99 to P2194_1_102 map to P2194_2_93 to P2194_2_96. Each present key adds
                // one "column=?" item, with a comma before it when the fragment is not empty. For
                // example, P2194_1_99 and P2194_1_101 give two items and two parameters, in that
                // order.
                Command.Parameters.Add("@P2194_2_93", MapType("P2194_2_93")).Value = changes["P2194_1_99"];
                if (temp != null)
                {
                    temp += ",";
                }
                temp += MapColumn("P2194_2_93") + "=?";
            }
            if (changes.ContainsKey("P2194_1_100"))
            {
                Command.Parameters.Add("@P2194_2_94", MapType("P2194_2_94")).Value = changes["P2194_1_100"];
                if (temp != null)
                {
                    temp += ",";
                }
                temp += MapColumn("P2194_2_94") + "=?";
            }
            if (changes.ContainsKey("P2194_1_101"))
            {
                Command.Parameters.Add("@P2194_2_95", MapType("P2194_2_95")).Value = changes["P2194_1_101"];
                if (temp != null)
                {
                    temp += ",";
                }
                temp += MapColumn("P2194_2_95") + "=?";
            }
            if (changes.ContainsKey("P2194_1_102"))
            {
                Command.Parameters.Add("@P2194_2_96", MapType("P2194_2_96")).Value = changes["P2194_1_102"];
                if (temp != null)
                {
                    temp += ",";
                }
                temp += MapColumn("P2194_2_96") + "=?";
            }
            if (temp != null)
            {
                // Finds this category's GUID using the id written into the SQL text, then binds it
                // as the last parameter, matching the final "?" of the UPDATE. The O2194_2 rows
                // whose P2194_2_28 equals that GUID are updated.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P2194_1_1") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_2") + "=" + id;
                Command.Parameters.Add("@P2194_2_28", MapType("P2194_2_28")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O2194_2") + " SET " + temp + " WHERE " + MapColumn("P2194_2_28") + "=?";
                Command.ExecuteNonQuery();
            }

            // 更新 P2194_1_13
            if (changes.ContainsKey("P2194_1_3") && !Convert.IsDBNull(changes["P2194_1_3"]))
            {
                // 不能移动到其父对象上面
                Command.Parameters.Clear();
                // Refuses a new parent that is the category itself or one of its descendants. For
                // id 5, a parent whose path is "0.5.8" matches '%.5.%', so the count is 1. A path
                // such as "0.15" does not match '%.5', because the dot must come directly before
                // the ID.
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2194_1")
                    + " WHERE " + MapColumn("P2194_1_1") + "=? AND ("
                        + MapColumn("P2194_1_2") + "=" + id
                        + " OR " + MapColumn("P2194_1_13") + " LIKE '%." + id + "'"
                        + " OR " + MapColumn("P2194_1_13") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P2194_1_1", MapType("P2194_1_1")).Value = changes["P2194_1_3"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                {
                    // Only the parent change is dropped. The remaining changes are still applied
                    // by the UPDATE at the end.
                    changes.Remove("P2194_1_3");
                }
            }

            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_1_2", MapType("P2194_1_2")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2194_1_14") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_2") + "=?";
            string languages = Convert.ToString(Command.ExecuteScalar());
            if (!languages.Contains("|" + Lang + "|"))
            {
                // Adds the current language to the row's pipe-delimited list when it is missing.
                // For example, "|A|" becomes "|A|B|" for language B. Add throws if the caller
                // already put P2194_1_14 in changes.
                changes.Add("P2194_1_14", languages + Lang + "|");
            }

            #region 更新该栏目及栏目所属所有子栏目的位置信息
            /*
             * 更新方式：
             * 栏目A
             * |___栏目B P2194_1_13=v.a
             *     |___栏目C P2194_1_13=v.a.b
             *         |___栏目D P2194_1_13=v.a.b.c
             * 
             * 栏目A粘贴为栏目C的子栏目时，应执行
             * 1. COUNT(*) FROM P2194_1 WHERE P2194_1_1=? AND (P2194_1_2=this OR P2194_1_13 LIKE '%.this' OR P2194_1_13 LIKE '%.this.%')
             * 2. SELECT TOP 1 P2194_1_13 FROM P2194_1 WHERE P2194_1_2=this
             * 3. UPDATE P2194_1 SET P2194_1_13='g.a' + Right(P2194_1_13,Len(P2194_1_13) - Length(v.a)) WHERE P2194_1_13 LIKE ('v.a%')
             * 
             * 各数值的意义
             * v 为 "0"
             * a 为 栏目A 的ID
             * b 为 栏目B 的ID
             * c 为 栏目C 的ID
             * g 为 栏目C 的 P2194_1_13
             */
            if (changes.ContainsKey("P2194_1_3"))
            {
                // destTitle receives the category's current stored path, which does not include
                // its own ID.
                object destTitle; // 0.b
                string srcTitle; // v.a
                string destPosition; // 0.b.a
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P2194_1_13") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_2") + "=?";
                destTitle = Command.ExecuteScalar();
                // P2194_1_13
                if (changes["P2194_1_3"] == DBNull.Value)
                {
                    // 移至顶层
                    changes["P2194_1_13"] = "0";
                }
                else
                {
                    // PositionCode
                    Command.Parameters.Clear();
                    // Same ancestor walk as in Add. It starts from the requested parent, so the
                    // stored path becomes the parent's chain of ancestor IDs, ending with the
                    // parent's own ID.
                    Command.Parameters.Add("@P2194_1_1", MapType("P2194_1_1"));
                    String tPosition = "";
                    Object tParentGUID = changes["P2194_1_3"];
                    while (!Convert.IsDBNull(tParentGUID))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P2194_1_3") + "," + MapColumn("P2194_1_2") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_1") + "=?";
                        Command.Parameters["@P2194_1_1"].Value = tParentGUID;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        tParentGUID = DataReader[0];
                        Object tID = DataReader[1];
                        DataReader.Close();
                        tPosition = "." + tID + tPosition;
                    }
                    changes["P2194_1_13"] = "0" + tPosition;
                }
                srcTitle = destTitle + "." + id;
                destPosition = changes["P2194_1_13"] + "." + id;
                // 更新该栏目及其子栏目的"位置"
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_13") + "='" + destPosition
                    + "' + Right(" + MapColumn("P2194_1_13") + ",Len(" + MapColumn("P2194_1_13") + ") - " + srcTitle.Length
                    + ") WHERE " + MapColumn("P2194_1_13") + "='" + srcTitle + "' OR " + MapColumn("P2194_1_13") + " LIKE '" + srcTitle + ".%'";
                Command.ExecuteNonQuery();
            }
            // Same recommend-flag conversion as in Add. A true value always takes a new MAX+1, so
            // a category that is already recommended moves to the end of that order.
            if (changes.ContainsKey("P2194_1_7"))
            {
                if (Convert.ToBoolean(changes["P2194_1_7"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2194_1_5") + ") + 1 FROM " + MapTable("O2194_1");
                    object tRecommend = Command.ExecuteScalar();
                    if (tRecommend == DBNull.Value)
                    {
                        changes["P2194_1_5"] = 1;
                    }
                    else
                    {
                        changes["P2194_1_5"] = tRecommend;
                    }
                }
                else
                {
                    changes["P2194_1_5"] = 0;
                }
                changes.Remove("P2194_1_7");
            }
            // hold
            if (changes.ContainsKey("P2194_1_8"))
            {
                if (Convert.ToBoolean(changes["P2194_1_8"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2194_1_6") + ") + 1 FROM " + MapTable("O2194_1");
                    object tHold = Command.ExecuteScalar();
                    if (tHold == DBNull.Value)
                    {
                        changes["P2194_1_6"] = 1;
                    }
                    else
                    {
                        changes["P2194_1_6"] = tHold;
                    }
                }
                else
                {
                    changes["P2194_1_6"] = 0;
                }
                changes.Remove("P2194_1_8");
            }
            // 执行更新
            StringBuilder sql = new StringBuilder("UPDATE " + MapTable("O2194_1") + " SET ");
            // PrepareParameters writes the SET list from changes, which now include any derived
            // keys. The id parameter is added after it so that it lines up with the final "?" of
            // the WHERE clause.
            Command.Parameters.Clear();
            PrepareParameters(sql, changes);
            Command.Parameters.Add("@P2194_1_2", MapType("P2194_1_2")).Value = id;
            Command.CommandText = sql + " WHERE " + MapColumn("P2194_1_2") + "=?";
            Command.ExecuteNonQuery();
            #endregion
        }
        /// <summary>
        /// 删除指定栏目及其所有子栏目。
        /// </summary>
        /// <param name="id">栏目的内部ID。</param>
        public void Delete(int id)
        {
            // Removes the row with this inner ID and every row whose path ends with ".id" or
            // contains ".id.", which are its descendants. For id 5, paths "0.5" and "0.5.8" are
            // deleted, but "0.15" is not. The id is an int, so it is inlined as digits.
            Command.CommandText = "DELETE FROM " + MapTable("O2194_1")
                + " WHERE " + MapColumn("P2194_1_2") + "=? OR " + MapColumn("P2194_1_13") + " LIKE '%." + id + "' OR " + MapColumn("P2194_1_13") + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_1_2", MapType("P2194_1_2")).Value = id;
            Command.ExecuteNonQuery();
        }
        /// <summary>
        /// 移动栏目。
        /// </summary>
        /// <param name="from">移动源栏目的内部ID</param>
        /// <param name="to">移动目标栏目的内部ID</param>
        public void Move(int from, int to)
        {
            // Move places `from` in the same parent as `to` and gives it `to`'s position in the
            // P2194_1_12 order.
            if (from == to)
            {
                return;
            }
            // One parameter is reused for both the `to` and the `from` lookups. Only its value
            // changes between them.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_1_2", MapType("P2194_1_2"));
            // 移自身或到自身子栏目下判断
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2194_1")
                + " WHERE " + MapColumn("P2194_1_2") + "=? AND ("
                + MapColumn("P2194_1_13") + " LIKE '%." + from + "'"
                + " OR " + MapColumn("P2194_1_13") + " LIKE '%." + from + ".%')";
            // Stops when `to` lies below `from`. A `to` row whose path contains `from` as an
            // ancestor gives a count above 0. For example, `from` 5 and a `to` row at "0.5" return
            // without changes.
            Command.Parameters["@P2194_1_2"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
            {
                // 移自身或到自身子栏目下
                return;
            }
            // 取原sort
            Command.CommandText = "SELECT " + MapColumn("P2194_1_3") + "," + MapColumn("P2194_1_12") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_2") + "=?";
            // The parameter still holds `to`, so tSrcParent and tSrcSort are read from the target
            // row. Read is not checked, so a row with that ID must exist.
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object tSrcParent = DataReader[0];
            int tSrcSort = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            // 取目标sort
            Command.CommandText = "SELECT " + MapColumn("P2194_1_2") + "," + MapColumn("P2194_1_12") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_2") + "=?";
            // This lookup reads `from`. tDestGUID receives its P2194_1_2 value, which is the inner
            // ID itself.
            Command.Parameters["@P2194_1_2"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object tDestGUID = DataReader[0];
            int tDestSort = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            // 信息
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P2194_1_13") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_2") + "=?";
            // Reads `from`'s stored path, because the parameter still holds `from`.
            Object tDestPosition = Command.ExecuteScalar();
            // 移动
            string tDestPositionString;
            string tSrcPositionString;
            // `from`'s new path is the path a child of `to`'s parent would have: "0" when `to` is
            // top-level, otherwise the ancestor walk starting at that parent.
            if (tSrcParent == DBNull.Value)
            {
                tDestPositionString = "0";
            }
            else
            {
                // PositionCode
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2194_1_1", MapType("P2194_1_1"));
                String tPosition = "";
                Object tParentGUID = tSrcParent;
                while (!Convert.IsDBNull(tParentGUID))
                {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P2194_1_3") + "," + MapColumn("P2194_1_2") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_1") + "=?";
                    Command.Parameters["@P2194_1_1"].Value = tParentGUID;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    tParentGUID = DataReader[0];
                    Object tID = DataReader[1];
                    DataReader.Close();
                    tPosition = "." + tID + tPosition;
                }
                tDestPositionString = "0" + tPosition;
            }
            // Builds the old and new prefixes of `from`'s descendants, "path.id". The UPDATE swaps
            // one for the other in the same way as in Modify.
            tSrcPositionString = tDestPosition + "." + tDestGUID;
            string tNewPositionString = tDestPositionString + "." + tDestGUID;
            // 执行
            Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_13") + "='" + tNewPositionString
                + "' + Right(" + MapColumn("P2194_1_13") + ",Len(" + MapColumn("P2194_1_13") + ") - " + tSrcPositionString.Length
                + ") WHERE " + MapColumn("P2194_1_13") + "='" + tSrcPositionString + "' OR " + MapColumn("P2194_1_13") + " LIKE '" + tSrcPositionString + ".%'";
            Command.ExecuteNonQuery();
            // 更新源栏目的父栏目及位置信息
            Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET "
                + MapColumn("P2194_1_3") + "=?,"
                + MapColumn("P2194_1_13") + "='" + tDestPositionString + "'"
                + " WHERE " + MapColumn("P2194_1_2") + "=?";
            // The parent and path placeholders come before the WHERE placeholder, so the
            // parameters are added in that order: parent first, then the ID.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_1_3", MapType("P2194_1_3")).Value = tSrcParent;
            Command.Parameters.Add("@P2194_1_2", MapType("P2194_1_2")).Value = from;
            Command.ExecuteNonQuery();
            // 更新 sort
            if (tDestSort > tSrcSort)
            {
                // |
                // +-源 SORT ---+
                // |            |
                // |   要处理部分
                // |            |
                // +-目标 SORT --+
                // |
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_12") + "=" + MapColumn("P2194_1_12") + "+1 WHERE "
                    + MapColumn("P2194_1_12") + ">=" + tSrcSort + " AND " + MapColumn("P2194_1_12") + " < " + tDestSort;
                // Case where `from` sorts after `to`. Rows in [to's order, from's order) move down
                // by one, and `from` takes `to`'s old value. Example: `to` at 3 and `from` at 6.
                // Rows 3, 4 and 5 become 4, 5 and 6, and `from` becomes 3, just before `to`.
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_12") + "=" + tSrcSort + " WHERE " + MapColumn("P2194_1_2") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2194_1_2", MapType("P2194_1_2")).Value = from;
                Command.ExecuteNonQuery();
            }
            else if (tDestSort == tSrcSort)
            {
                // |
                // |
                // +-源 目标 SORT --+
                // |
                // |
                // |
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_12") + "=" + MapColumn("P2194_1_12") + "+1 WHERE "
                    + MapColumn("P2194_1_12") + ">=" + tSrcSort;
                // Equal orders: every row at or after that value, including both `from` and `to`,
                // is incremented. No row is then reassigned.
                Command.ExecuteNonQuery();
            }
            else
            {
                // |
                // |
                // +-目标 SORT --+
                // |            |
                // |  要处理部分
                // |            |
                // +-源 SORT ---+
                // |
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_12") + "=" + MapColumn("P2194_1_12") + "-1 WHERE "
                    + MapColumn("P2194_1_12") + "<=" + tSrcSort + " AND " + MapColumn("P2194_1_12") + " > " + tDestSort;
                // Case where `from` sorts before `to`. Rows in (from's order, to's order] move up
                // by one, and `from` takes `to`'s old value. Example: `from` at 2 and `to` at 5.
                // Rows 3, 4 and 5 become 2, 3 and 4, and `from` becomes 5, just after `to`.
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_12") + "=" + tSrcSort + " WHERE " + MapColumn("P2194_1_2") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2194_1_2", MapType("P2194_1_2")).Value = from;
                Command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// 修改指定栏目的推荐排序。
        /// </summary>
        /// <param name="from">移动源栏目的内部ID。</param>
        /// <param name="to">移动目标栏目的内部ID。</param>
        public void MoveRecommend(int from, int to)
        {
            // Reorders only the recommend order P2194_1_5. The tree position and P2194_1_12 are
            // left untouched.
            if (from == to)
            {
                return;
            }
            #region 更新 sort
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_1_2", MapType("P2194_1_2"));
            // 取原sort
            Command.CommandText = "SELECT " + MapColumn("P2194_1_5") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_2") + "=?";
            // tSrcSort is `to`'s recommend order. The next lookup rebinds the parameter to `from`,
            // and the UPDATEs below rely on it still holding `from`.
            Command.Parameters["@P2194_1_2"].Value = to;
            int tSrcSort = Convert.ToInt32(Command.ExecuteScalar());
            // 取目标sort
            Command.CommandText = "SELECT " + MapColumn("P2194_1_5") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_2") + "=?";
            Command.Parameters["@P2194_1_2"].Value = from;
            int tDestSort = Convert.ToInt32(Command.ExecuteScalar());
            // 执行
            if (tDestSort > tSrcSort)
            {
                // |
                // +-源 SORT ---+
                // |            |
                // |   要处理部分
                // |            |
                // +-目标 SORT --+
                // |
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_5") + "=" + MapColumn("P2194_1_5") + "+1 WHERE "
                    + MapColumn("P2194_1_5") + ">=" + tSrcSort + " AND " + MapColumn("P2194_1_5") + " < " + tDestSort;
                // Same shifting scheme as in Move. Rows in [to's order, from's order) are
                // incremented, then `from` takes `to`'s old value through the "?" still bound to
                // `from`.
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_5") + "=" + tSrcSort + " WHERE " + MapColumn("P2194_1_2") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (tDestSort == tSrcSort)
            {
                // |
                // |
                // +-源 目标 SORT --+
                // |
                // |
                // |
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_5") + "=" + MapColumn("P2194_1_5") + "+1 WHERE "
                    + MapColumn("P2194_1_5") + ">" + tSrcSort;
                // Unlike Move, equal orders shift only the rows after the value, and `from`
                // becomes value + 1. Example: both at 4. Rows from 5 upward are incremented, and
                // `from` becomes 5, directly after `to`.
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_5") + "=" + (tSrcSort + 1) + " WHERE " + MapColumn("P2194_1_2") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // |
                // |
                // +-目标 SORT --+
                // |            |
                // |  要处理部分
                // |            |
                // +-源 SORT ---+
                // |
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_5") + "=" + MapColumn("P2194_1_5") + "-1 WHERE "
                    + MapColumn("P2194_1_5") + "<=" + tSrcSort + " AND " + MapColumn("P2194_1_5") + " > " + tDestSort;
                // Rows in (from's order, to's order] are decremented, then `from` takes `to`'s old
                // value, placing it after `to`.
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_5") + "=" + tSrcSort + " WHERE " + MapColumn("P2194_1_2") + "=?";
                Command.ExecuteNonQuery();
            }
            #endregion
        }
        /// <summary>
        /// 修改指定栏目的热点排序。
        /// </summary>
        /// <param name="from">移动源栏目的内部ID。</param>
        /// <param name="to">移动目标栏目的内部ID。</param>
        public void MoveHold(int from, int to)
        {
            // Same algorithm as MoveRecommend, applied to the hold order P2194_1_6.
            if (from == to)
            {
                return;
            }
            #region 更新 sort
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2194_1_2", MapType("P2194_1_2"));
            // 取原sort
            Command.CommandText = "SELECT " + MapColumn("P2194_1_6") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_2") + "=?";
            // tSrcSort is `to`'s hold order. The parameter is then rebound to `from` and stays
            // that way for the UPDATEs below.
            Command.Parameters["@P2194_1_2"].Value = to;
            int tSrcSort = Convert.ToInt32(Command.ExecuteScalar());
            // 取目标sort
            Command.CommandText = "SELECT " + MapColumn("P2194_1_6") + " FROM " + MapTable("O2194_1") + " WHERE " + MapColumn("P2194_1_2") + "=?";
            Command.Parameters["@P2194_1_2"].Value = from;
            int tDestSort = Convert.ToInt32(Command.ExecuteScalar());
            // 执行
            if (tDestSort > tSrcSort)
            {
                // |
                // +-源 SORT ---+
                // |            |
                // |   要处理部分
                // |            |
                // +-目标 SORT --+
                // |
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_6") + "=" + MapColumn("P2194_1_6") + "+1 WHERE "
                    + MapColumn("P2194_1_6") + ">=" + tSrcSort + " AND " + MapColumn("P2194_1_6") + " < " + tDestSort;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_6") + "=" + tSrcSort + " WHERE " + MapColumn("P2194_1_2") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (tDestSort == tSrcSort)
            {
                // |
                // |
                // +-源 目标 SORT --+
                // |
                // |
                // |
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_6") + "=" + MapColumn("P2194_1_6") + "+1 WHERE "
                    + MapColumn("P2194_1_6") + ">" + tSrcSort;
                // Equal orders: later rows shift up by one, and `from` is placed at value + 1.
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_6") + "=" + (tSrcSort + 1) + " WHERE " + MapColumn("P2194_1_2") + "=?";
                Command.ExecuteNonQuery();
            }
            else
            {
                // |
                // |
                // +-目标 SORT --+
                // |            |
                // |  要处理部分
                // |            |
                // +-源 SORT ---+
                // |
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_6") + "=" + MapColumn("P2194_1_6") + "-1 WHERE "
                    + MapColumn("P2194_1_6") + "<=" + tSrcSort + " AND " + MapColumn("P2194_1_6") + " > " + tDestSort;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O2194_1") + " SET " + MapColumn("P2194_1_6") + "=" + tSrcSort + " WHERE " + MapColumn("P2194_1_2") + "=?";
                Command.ExecuteNonQuery();
            }
            #endregion
        }



        /// <summary>
        /// 获取分页栏目记录。
        /// </summary>
        /// <param name="page">要获取的页码。</param>
        /// <param name="pageSize">每页中包含的记录数，-1 表示返回所有符合条件的记录。</param>
        /// <param name="condition">筛选条件。</param>
        /// <param name="sort">排序顺序。</param>
        /// <returns>栏目记录集。</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The result columns are a subset of Get's columns: P2194_1_10 and P2194_1_11 are not
            // returned. Types come from MapCSType, so each cell must hold a value of that type or
            // DBNull.
            DataTable table = new DataTable();
            table.Columns.Add("P2194_1_1", MapCSType("P2194_1_1"));
            table.Columns.Add("P2194_1_2", MapCSType("P2194_1_2"));
            table.Columns.Add("P2194_1_3", MapCSType("P2194_1_3"));
            table.Columns.Add("P2194_1_4", MapCSType("P2194_1_4"));
            table.Columns.Add("P2194_1_105", MapCSType("P2194_1_105"));
            table.Columns.Add("P2194_1_9", MapCSType("P2194_1_9"));
            table.Columns.Add("P2194_1_15", MapCSType("P2194_1_15"));
            table.Columns.Add("P2194_1_5", MapCSType("P2194_1_5"));
            table.Columns.Add("P2194_1_6", MapCSType("P2194_1_6"));
            table.Columns.Add("P2194_1_104", MapCSType("P2194_1_104"));
            table.Columns.Add("P2194_1_99", MapCSType("P2194_1_99"));
            table.Columns.Add("P2194_1_100", MapCSType("P2194_1_100"));
            table.Columns.Add("P2194_1_101", MapCSType("P2194_1_101"));
            table.Columns.Add("P2194_1_102", MapCSType("P2194_1_102"));
            table.Columns.Add("P2194_1_103", MapCSType("P2194_1_103"));

            Command.Parameters.Clear();

            // WHERE
            StringBuilder strWhere = new StringBuilder();
            // A caller condition is ANDed, inside parentheses, with the language filter. The
            // filter is written with the unmapped name P2194_1_14, and the whole clause is handed
            // to ParseCondition afterwards.
            if (!string.IsNullOrEmpty(condition))
            {
                Match Matcher = null;
                strWhere.Append(" WHERE P2194_1_14 LIKE '%|" + Lang + "|%' AND ");
                strWhere.Append("(" + condition + ")");
                // Rewrites the first "P2194_1_7 = value" term, where value is true, false, 1 or 0,
                // into a test on the recommend order. The term must follow the start, whitespace
                // or "(" and be followed by whitespace, ")" or the end. Example: "P2194_1_7=1 AND
                // X" becomes "P2194_1_5>0 AND X".
                Matcher = Regex.Match(strWhere.ToString(), @"(?<=(^|\s|\())P2194_1_7\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (Matcher.Success)
                {
                    strWhere.Remove(Matcher.Index, Matcher.Length);
                    // Any value other than true or 1 reaching here is false or 0, which is written
                    // as order = 0. Only the first matching term is rewritten.
                    if (Matcher.Groups["v"].Value.ToLower() == "true" || Matcher.Groups["v"].Value == "1")
                    {
                        strWhere.Insert(Matcher.Index, "P2194_1_5>0");
                    }
                    else
                    {
                        strWhere.Insert(Matcher.Index, "P2194_1_5=0");
                    }
                }
                // Same rewrite for the hold flag P2194_1_8, which is turned into a test on
                // P2194_1_6.
                Matcher = Regex.Match(strWhere.ToString(), @"(?<=(^|\s|\())P2194_1_8\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (Matcher.Success)
                {
                    strWhere.Remove(Matcher.Index, Matcher.Length);
                    if (Matcher.Groups["v"].Value.ToLower() == "true" || Matcher.Groups["v"].Value == "1")
                    {
                        strWhere.Insert(Matcher.Index, "P2194_1_6>0");
                    }
                    else
                    {
                        strWhere.Insert(Matcher.Index, "P2194_1_6=0");
                    }
                }
                // ParseCondition receives the builder after both rewrites, so it sees P2194_1_5
                // and P2194_1_6 tests in place of the flags.
                ParseCondition(strWhere, "");
            }
            else
            {
                // Without a condition, only categories whose language list contains "|Lang|" are
                // listed, with the column name mapped here.
                strWhere.Append(" WHERE " + MapColumn("P2194_1_14") + " LIKE '%|" + Lang + "|%'");
            }

            // ORDER BY
            if (!string.IsNullOrEmpty(sort))
            {
                // Without a sort string, rows come back in P2194_1_12 order, the order that Add
                // and Move maintain.
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + MapColumn("P2194_1_12") + " ASC";
            }

            StringBuilder strSql = new StringBuilder("SELECT");
            // Paging reads the first page*pageSize rows and skips the earlier pages in the loop
            // below. For page 3 with size 10, TOP 30 is selected, 20 rows are skipped and 10 are
            // kept. With pageSize -1 or page 0, no TOP is added.
            if (page > 0 && pageSize > 0)
            {
                strSql.Append(" TOP " + (page * pageSize));
            }
            strSql.Append(" " + MapColumn("P2194_1_1"));// P2194_1_1
            strSql.Append("," + MapColumn("P2194_1_2"));// P2194_1_2
            strSql.Append("," + MapColumn("P2194_1_3"));// P2194_1_3
            strSql.Append("," + MapColumn("P2194_1_4", Lang));// P2194_1_4
            strSql.Append("," + MapColumn("P2194_1_105"));// P2194_1_105
            strSql.Append("," + MapColumn("P2194_1_9", Lang));// P2194_1_9
            strSql.Append("," + MapColumn("P2194_1_15", Lang));// P2194_1_15
            strSql.Append("," + MapColumn("P2194_1_5"));// P2194_1_5
            strSql.Append("," + MapColumn("P2194_1_6"));// P2194_1_6
            strSql.Append("," + MapColumn("P2194_1_104"));// P2194_1_104
            strSql.Append("," + MapColumn("P2194_1_99"));// P2194_1_99
            strSql.Append("," + MapColumn("P2194_1_100"));// P2194_1_100
            strSql.Append("," + MapColumn("P2194_1_101"));// P2194_1_101
            strSql.Append("," + MapColumn("P2194_1_102"));// P2194_1_102
            strSql.Append("," + MapColumn("P2194_1_103"));// P2194_1_103
            strSql.Append(" FROM " + MapTable("O2194_1"));
            strSql.Append(strWhere + sort);
            Command.CommandText = strSql.ToString();
            // The start value is (page−1)*pageSize. A negative start, for example −10 for page 0
            // and size 10, skips nothing, so the first pageSize rows are returned.
            int i = 0, n = 0, start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // pageSize -1 disables both skipping and the stop condition, so every row is
                // returned. pageSize 0 stops before the first row and returns an empty table.
                if (pageSize != -1)
                {
                    if (i < start)
                    {
                        i++;
                        continue;
                    }
                    else if (n == pageSize)
                    {
                        break;
                    }
                }
                DataRow row = table.NewRow();
                int j = 0;
                row["P2194_1_1"] = DataReader[j++];
                row["P2194_1_2"] = DataReader[j++];
                // A null parent becomes Guid.Empty, as in Get.
                row["P2194_1_3"] = DataReader[j] == DBNull.Value ? Guid.Empty : DataReader[j];
                j++;
                row["P2194_1_4"] = DataReader[j++];
                row["P2194_1_105"] = DataReader[j++];
                row["P2194_1_9"] = DataReader[j++];
                row["P2194_1_15"] = DataReader[j++];
                row["P2194_1_5"] = DataReader[j++];
                row["P2194_1_6"] = DataReader[j++];
                row["P2194_1_104"] = DataReader[j++];
                row["P2194_1_99"] = DataReader[j++];
                row["P2194_1_100"] = DataReader[j++];
                // A null P2194_1_101 falls back to column 1, the inner ID, as in Get.
                row["P2194_1_101"] = DataReader[j] == DBNull.Value ? DataReader[1] : DataReader[j]; j++;
                row["P2194_1_102"] = DataReader[j++];
                row["P2194_1_103"] = DataReader[j++];

                table.Rows.Add(row);
                n++;
            }
            DataReader.Close();
            return table;
        }
        /// <summary>
        /// 获取栏目记录数。
        /// </summary>
        /// <param name="condition">栏目条件</param>
        /// <returns>栏目记录数。</returns>
        public int GetRecordCount(string condition)
        {
            // Counts rows with the same WHERE logic as List: language filter, flag rewrites and
            // ParseCondition. A change to one of the two filters needs the same change in the
            // other, or page counts will disagree with the listed rows.
            Command.Parameters.Clear();

            StringBuilder strWhere = new StringBuilder();
            // The recommend and hold flag terms are rewritten here exactly as in List.
            if (!string.IsNullOrEmpty(condition))
            {
                Match Matcher = null;
                strWhere.Append(" WHERE P2194_1_14 LIKE '%|" + Lang + "|%' AND ");
                strWhere.Append("(" + condition + ")");
                Matcher = Regex.Match(strWhere.ToString(), @"(?<=(^|\s|\())P2194_1_7\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (Matcher.Success)
                {
                    strWhere.Remove(Matcher.Index, Matcher.Length);
                    if (Matcher.Groups["v"].Value.ToLower() == "true" || Matcher.Groups["v"].Value == "1")
                    {
                        strWhere.Insert(Matcher.Index, "P2194_1_5>0");
                    }
                    else
                    {
                        strWhere.Insert(Matcher.Index, "P2194_1_5=0");
                    }
                }
                Matcher = Regex.Match(strWhere.ToString(), @"(?<=(^|\s|\())P2194_1_8\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (Matcher.Success)
                {
                    strWhere.Remove(Matcher.Index, Matcher.Length);
                    if (Matcher.Groups["v"].Value.ToLower() == "true" || Matcher.Groups["v"].Value == "1")
                    {
                        strWhere.Insert(Matcher.Index, "P2194_1_6>0");
                    }
                    else
                    {
                        strWhere.Insert(Matcher.Index, "P2194_1_6=0");
                    }
                }
                ParseCondition(strWhere, "");
            }
            else
            {
                strWhere.Append(" WHERE " + MapColumn("P2194_1_14") + " LIKE '%|" + Lang + "|%'");
            }

            // No ORDER BY or TOP applies, so the count covers every row that matches the filter.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2194_1") + strWhere;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit IDalBase implementation that only forwards reads and writes to the CheckRight
        /// property of OleDbBase.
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
