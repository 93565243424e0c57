/*
 * Stores and reads a tree of records in table O1884_3 through OleDb. Each row has a Guid in
 * P1884_3_63 and an integer id in P1884_3_64. P1884_3_65 holds the parent's Guid, and P1884_3_68
 * holds a dot-separated path of ancestor ids that starts with "0". P1884_3_67 is an order value
 * counted across the whole table, and P1884_3_69 is a language list such as "|a|b|". Add, Modify
 * and Move build paths by walking parent links upward; Modify and Move rewrite the path prefix of
 * every descendant, and Delete matches that path to remove a subtree. All methods share the
 * inherited Command and DataReader, clear parameters before binding, and bind "?" markers by
 * position, so the order of parameter Add calls must follow the order of markers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace QuanoRen.LinkModule.OleDb
{
    /// <summary>
    /// OleDb数据操作类【Region】
    /// </summary>
    public class Region : OleDbBase, Dal.IRegion, IDalBase
    {
        /// <summary>
        /// 获取所指定的Guid的系统ID
        /// </summary>
        /// <param name="guid">registryguid的Guid</param>
        /// <returns>所指定的Guid的系统ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // The Command is shared by every method, so parameters left over from an earlier call
            // are cleared first. When no row has this Guid, ExecuteScalar returns null and the
            // method returns 0.
            Command.Parameters.Clear();
            // OleDb ignores the parameter name here and binds to the single "?" in the WHERE
            // clause by position.
            Command.Parameters.Add("@P1884_3_63", MapType("P1884_3_63")).Value = guid;
            Command.CommandText = ("SELECT " + MapColumn("P1884_3_64") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_63") + "=?");
            object innerID = Command.ExecuteScalar();

            if (innerID == null)
            {
                return 0;
            }
            else
            {
                return (int)innerID;
            }
        }

        /// <summary>
        /// 获取所指定的系统ID的记录的Guid
        /// </summary>
        /// <param name="id">registry的系统ID</param>
        /// <returns>所指定的系统ID的记录的Guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // This is the reverse of GetInnerIDFromGuid: it looks up the Guid by integer id and
            // returns Guid.Empty when no row matches.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_3_64", MapType("P1884_3_64")).Value = id;
            Command.CommandText = ("SELECT " + MapColumn("P1884_3_63") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_64") + "=?");
            object guid = Command.ExecuteScalar();

            if (guid == null)
            {
                return Guid.Empty;
            }
            else
            {
                return ((Guid)guid);
            }
        }

        /// <summary>
        /// 获取指定系列的详细信息
        /// </summary>
        /// <param name="id">_id</param>
        /// <returns>指定系列的详细信息[Dictionary]</returns>
        public Dictionary<string, object> Get(object id)
        {
            // id may be a string, a Guid or a number. A string is first matched against
            // P1884_3_124. If nothing matches, a Guid-shaped string becomes a Guid, a string of
            // digits is kept, and any other string gives null. For example, "42" with no
            // P1884_3_124 match passes the digit test and is then looked up as P1884_3_64 = 42.
            Dictionary<string, object> dic = new Dictionary<string, object>();

            // The index-based reads further down depend on this column order: 63, 64, 66, 65, 122,
            // 123, 124, 125.
            StringBuilder sb = new StringBuilder("SELECT TOP 1");
            sb.Append(" " + MapColumn("P1884_3_63"));
            sb.Append("," + MapColumn("P1884_3_64"));
            // Only P1884_3_66 is mapped with Lang as well as its name.
            sb.Append("," + MapColumn("P1884_3_66", Lang));
            sb.Append("," + MapColumn("P1884_3_65"));
            sb.Append("," + MapColumn("P1884_3_122"));
            sb.Append("," + MapColumn("P1884_3_123"));
            sb.Append("," + MapColumn("P1884_3_124"));
            sb.Append("," + MapColumn("P1884_3_125"));
            sb.Append(" FROM " + MapTable("O1884_3"));

            bool found = false;
            if (id is string)
            {
                Command.CommandText = sb + " WHERE " + MapColumn("P1884_3_124") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1884_3_124", MapType("P1884_3_124")).Value = id;
                DataReader = Command.ExecuteReader();

                // On a match the reader is left open, and the row is read after the if-block.
                if (DataReader.HasRows)
                {
                    found = true;
                }
                else
                {
                    // The reader must be closed before the same Command runs the fallback query.
                    DataReader.Close();

                    // This accepts 32 hex digits with optional braces and optional hyphens between
                    // the groups.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        return null;
                    }
                }
            }
            if (!found)
            {
                // A Guid is matched against P1884_3_63. Anything else, an int or a digit string,
                // is matched against P1884_3_64.
                if (id is Guid)
                {
                    sb.Append(" WHERE " + MapColumn("P1884_3_63") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1884_3_63", MapType("P1884_3_63")).Value = id;
                }
                else
                {
                    sb.Append(" WHERE " + MapColumn("P1884_3_64") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1884_3_64", MapType("P1884_3_64")).Value = id;
                }
                Command.CommandText = sb.ToString();
                DataReader = Command.ExecuteReader();

                // No match returns null rather than an empty dictionary, and the reader is closed
                // first.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }

            // Both branches arrive here with an open reader that has at least one row; TOP 1
            // limits it to one row.
            DataReader.Read();
            int i = 0;

            dic["P1884_3_63"] = DataReader[i++];
            dic["P1884_3_64"] = DataReader[i++];
            dic["P1884_3_66"] = DataReader[i++];
            // A DBNull parent is returned as Guid.Empty, so callers never see DBNull for this key.
            dic["P1884_3_65"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            dic["P1884_3_122"] = DataReader[i++];
            dic["P1884_3_123"] = DataReader[i++];
            // When P1884_3_124 is DBNull, the value from index 1, the P1884_3_64 id, is used
            // instead. For example, a row with id 7 and no P1884_3_124 yields 7.
            dic["P1884_3_124"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            i++;
            dic["P1884_3_125"] = DataReader[i++];

            DataReader.Close();

            return dic;
        }

        /// <summary>
        /// 添加一条记录
        /// </summary>
        /// <param name="item">Dictionary(key为列名, value为相应的值)</param>
        public void Add(Dictionary<string, object> item)
        {
            // Before inserting, Add adds the derived keys P1884_3_67, P1884_3_69 and P1884_3_68 to
            // the caller's dictionary. Because Dictionary.Add throws on an existing key, item must
            // not already contain P1884_3_67 or P1884_3_69.
            Command.Parameters.Clear();

            // The new row goes after every existing one. With a maximum of 5 the query yields 6.
            // On an empty table MAX is NULL, the scalar is DBNull, and 1 is used.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1884_3_67") + ") + 1 FROM " + MapTable("O1884_3");
            object maxID = Command.ExecuteScalar();
            if (maxID == DBNull.Value)
            {
                item.Add("P1884_3_67", 1);
            }
            else
            {
                item.Add("P1884_3_67", maxID);
            }
            
            // The language list starts as "|Lang|". Modify appends to it, and List and
            // GetRecordCount filter on "%|Lang|%".
            item.Add("P1884_3_69", "|" + Lang + "|");

            // A DBNull parent makes a root row with path "0". Otherwise the path is built by
            // walking up from the parent.
            if (item.ContainsKey("P1884_3_65"))
            {
                if (item["P1884_3_65"] == DBNull.Value)
                {
                    item["P1884_3_68"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    // The parameter is added once without a value, and each loop pass only resets
                    // its value.
                    Command.Parameters.Add("@P1884_3_63", MapType("P1884_3_63"));

                    string path = "";
                    object currentPath = item["P1884_3_65"];
                    // Each pass finds the row whose Guid is currentPath, puts ".id" in front of
                    // path, and moves on to that row's parent. For example, with parent id 7 under
                    // root id 3, the passes give ".7", then ".3.7", then stop on DBNull, so the
                    // path is "0.3.7". The path holds only ancestors, not the new row's own id.
                    while (!Convert.IsDBNull(currentPath))
                    {
                        Command.CommandText = ("SELECT TOP 1 " + MapColumn("P1884_3_65") + "," + MapColumn("P1884_3_64") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_63") + "=?");
                        Command.Parameters["@P1884_3_63"].Value = currentPath;
                        DataReader = Command.ExecuteReader();
                        // If a parent Guid matches no row, the walk stops and keeps the part of
                        // the path built so far.
                        if(!DataReader.HasRows){
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();

                        currentPath = DataReader[0];
                        object innerID = DataReader[1];
                        DataReader.Close();

                        path = "." + innerID + path;
                    }
                    item["P1884_3_68"] = "0" + path;
                }
            }
            else
            {
                // When no parent key is given, the row is stored as a root.
                item["P1884_3_65"] = DBNull.Value;
                item["P1884_3_68"] = "0";
            }
            
            StringBuilder cols = new StringBuilder();
            StringBuilder vals = new StringBuilder();
            // Only the parameters made by PrepareParameters from item are bound to the INSERT, in
            // the order of its value markers.
            Command.Parameters.Clear();

            PrepareParameters(cols, vals, item);
            Command.CommandText = ("INSERT INTO " + MapTable("O1884_3") + "(" + cols + ") VALUES(" + vals + ")");
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 修改一条已有的记录
        /// </summary>
        /// <param name="id">_id</param>
        /// <param name="changes">修改项(key列名=>val值的Dictionary)</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Modify runs in five steps. It copies some fields to table O1884_1, drops a parent
            // change that would make a cycle, and records Lang in the language list. It then
            // rebuilds this row's path and its descendants' paths, and finally updates the row
            // itself. The changes dictionary is changed along the way.
            Command.Parameters.Clear();

            string registryVals = null;
            // The key is "P1884_3_66" joined directly with the current Lang value.
            if (changes.ContainsKey("P1884_3_66" + Lang))
            {
                // Each parameter is added in the same order as its "?" is appended to
                // registryVals, so positional binding lines up.
                Command.Parameters.Add("@P1884_1_38", MapType("P1884_1_38")).Value = changes["P1884_3_66" + Lang];
                registryVals = MapColumn("P1884_1_38", Lang) + "=?";
            }
            if (changes.ContainsKey("P1884_3_122"))
            {
                Command.Parameters.Add("@P1884_1_103", MapType("P1884_1_103")).Value = changes["P1884_3_122"];
                // A comma is needed only when an earlier assignment is already in the list.
                if (registryVals != null)
                {
                    registryVals += ",";
                }
                registryVals += MapColumn("P1884_1_103") + "=?";
            }
            if (changes.ContainsKey("P1884_3_123"))
            {
                Command.Parameters.Add("@P1884_1_104", MapType("P1884_1_104")).Value = changes["P1884_3_123"];
                if (registryVals != null)
                {
                    registryVals += ",";
                }
                registryVals += MapColumn("P1884_1_104") + "=?";
            }
            if (changes.ContainsKey("P1884_3_124"))
            {
                Command.Parameters.Add("@P1884_1_105", MapType("P1884_1_105")).Value = changes["P1884_3_124"];
                if (registryVals != null)
                {
                    registryVals += ",";
                }
                registryVals += MapColumn("P1884_1_105") + "=?";
            }
            if (changes.ContainsKey("P1884_3_125"))
            {
                Command.Parameters.Add("@P1884_1_106", MapType("P1884_1_106")).Value = changes["P1884_3_125"];
                if (registryVals != null)
                {
                    registryVals += ",";
                }
                registryVals += MapColumn("P1884_1_106") + "=?";
            }

            if (registryVals != null)
            {
                // This looks up the row's Guid by id. The Guid becomes the last parameter, which
                // matches the "?" in the WHERE clause at the end of the UPDATE below.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1884_3_63") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_64") + "=" + id;
                Command.Parameters.Add("@P1884_1_22", MapType("P1884_1_22")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O1884_1") + " SET " + registryVals + " WHERE " + MapColumn("P1884_1_22") + "=?";
                Command.ExecuteNonQuery();
            }

            // The parent change is dropped if the new parent is this row itself or a descendant. A
            // descendant's path ends in ".id" or contains ".id.". For example, if row 7 has path
            // "0.3", moving row 3 under row 7 matches '%.3', so the parent change is removed. The
            // path rewrite below is then skipped too.
            if (changes.ContainsKey("P1884_3_65") && !Convert.IsDBNull(changes["P1884_3_65"]))
            {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_63") + "=? AND (" + MapColumn("P1884_3_64") + "=" + id + " OR " + MapColumn("P1884_3_68") + " LIKE '%." + id + "' OR " + MapColumn("P1884_3_68") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P1884_3_63", MapType("P1884_3_63")).Value = changes["P1884_3_65"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                {
                    changes.Remove("P1884_3_65");
                }
            }

            // The P1884_3_64 parameter bound here is also used by the path query further down,
            // which adds no parameter of its own.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_3_64", MapType("P1884_3_64")).Value = id;
            Command.CommandText = ("SELECT " + MapColumn("P1884_3_69") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_64") + "=?");
            // Convert.ToString gives "" for null or DBNull. With "|a|" stored and Lang "b", the
            // new list is "|a|b|". Adding fails if the caller already put P1884_3_69 in changes.
            string existedLangs = Convert.ToString(Command.ExecuteScalar());
            if (!existedLangs.Contains("|" + Lang + "|"))
            {
                changes.Add("P1884_3_69", existedLangs + Lang + "|");
            }

            if (changes.ContainsKey("P1884_3_65"))
            {
                // This reads the row's path as it was before the move. Its descendants' old prefix
                // is built from it.
                Command.CommandText = ("SELECT TOP 1 " + MapColumn("P1884_3_68") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_64") + "=?");
                object targetPath = Command.ExecuteScalar();//目标节点根路径

                // Clearing the parent makes this row a root with path "0".
                if (changes["P1884_3_65"] == DBNull.Value)
                {
                    changes["P1884_3_68"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1884_3_63", MapType("P1884_3_63"));

                    // This is the same upward walk as in Add, starting from the new parent, so the
                    // result holds the new ancestors only.
                    string path = "";
                    object currentPath = changes["P1884_3_65"];
                    while (!Convert.IsDBNull(currentPath))
                    {
                        Command.CommandText = ("SELECT TOP 1 " + MapColumn("P1884_3_65") + "," + MapColumn("P1884_3_64") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_63") + "=?");
                        Command.Parameters["@P1884_3_63"].Value = currentPath;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();

                        currentPath = DataReader[0];
                        object innerID = DataReader[1];
                        DataReader.Close();

                        path = "." + innerID + path;
                    }
                    changes["P1884_3_68"] = "0" + path;
                }

                string sourcePath = targetPath + "." + id;//根路径
                string targetRootPath = changes["P1884_3_68"] + "." + id;//目标根路径
                // The SQL uses Right, Len and + string joining. It matches paths equal to the old
                // prefix or starting with the prefix and a dot. This row's own path is set by the
                // final UPDATE through changes["P1884_3_68"].
                Command.CommandText = ("UPDATE " + MapTable("O1884_3") + " SET " + MapColumn("P1884_3_68") + "='" + targetRootPath + "' + Right(" + MapColumn("P1884_3_68") + ",Len(" + MapColumn("P1884_3_68") + ") - " + sourcePath.Length + ") WHERE " + MapColumn("P1884_3_68") + "='" + sourcePath + "' OR " + MapColumn("P1884_3_68") + " LIKE '" + sourcePath + ".%'");
                Command.ExecuteNonQuery();
            }

            StringBuilder updateStatement = new StringBuilder("UPDATE " + MapTable("O1884_3") + " SET ");
            Command.Parameters.Clear();

            // The id parameter is added after those from PrepareParameters because its "?" comes
            // last, in the WHERE clause.
            PrepareParameters(updateStatement, changes);
            Command.Parameters.Add("@P1884_3_64", MapType("P1884_3_64")).Value = id;
            Command.CommandText = (updateStatement + " WHERE " + MapColumn("P1884_3_64") + "=?");
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除一条已有的记录
        /// </summary>
        /// <param name="id">_id</param>
        public void Delete(int id)
        {
            // This removes the row and all descendants at any depth, found by ".id" at the end of
            // the path or ".id." inside it. The leading dot keeps id 3 from matching "0.13". The
            // P1884_3_67 values of deleted rows are not renumbered.
            Command.CommandText = "DELETE FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_64") + "=? OR " + MapColumn("P1884_3_68") + " LIKE '%." + id + "' OR " + MapColumn("P1884_3_68") + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_3_64", MapType("P1884_3_64")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 移动记录位置
        /// </summary>
        /// <param name="from">_id1</param>
        /// <param name="to">_id2</param>
        public void Move(int from, int to)
        {
            // Move gives row from the same parent as row to and places it next to row to in the
            // order. It returns without changes when both ids are the same or when to lies in
            // from's subtree.
            if (from == to)
            {
                return;
            }

            Command.Parameters.Clear();

            Command.Parameters.Add("@P1884_3_64", MapType("P1884_3_64"));
            // If row to's path ends in ".from" or contains ".from.", then to is a descendant of
            // from, and the move would create a cycle.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_64") + "=? AND (" + MapColumn("P1884_3_68") + " LIKE '%." + from + "' OR " + MapColumn("P1884_3_68") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P1884_3_64"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
            {
                return;
            }

            // The parameter still holds to, so this reads to's parent Guid and order value. Both
            // rows must exist, because the readers here are read without a HasRows check.
            Command.CommandText = ("SELECT " + MapColumn("P1884_3_65") + "," + MapColumn("P1884_3_67") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_64") + "=?");
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object toPath = DataReader[0];
            int toIndex = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = ("SELECT " + MapColumn("P1884_3_64") + "," + MapColumn("P1884_3_67") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_64") + "=?");
            // Switching the value to from also serves the path query after this one, which uses
            // the same parameter.
            Command.Parameters["@P1884_3_64"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            int fromIndex = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = ("SELECT TOP 1 " + MapColumn("P1884_3_68") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_64") + "=?");
            object oldRootPath = Command.ExecuteScalar();

            string path;
            // When to is a root, from becomes a root with path "0". Otherwise the walk starts at
            // to's parent, so path ends up equal to to's own path.
            if (toPath == DBNull.Value)
            {
                path = "0";
            }
            else
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1884_3_63", MapType("P1884_3_63"));

                path = "";
                object currentPath = toPath;
                while (!Convert.IsDBNull(currentPath))
                {
                    Command.CommandText = ("SELECT TOP 1 " + MapColumn("P1884_3_65") + "," + MapColumn("P1884_3_64") + " FROM " + MapTable("O1884_3") + " WHERE " + MapColumn("P1884_3_63") + "=?");
                    Command.Parameters["@P1884_3_63"].Value = currentPath;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();

                    currentPath = DataReader[0];
                    object innerID = DataReader[1];
                    DataReader.Close();

                    path = "." + innerID + path;
                }
                path = "0" + path;
            }
            string oldPath = oldRootPath + "." + from;
            string newPath = path + "." + from;
            Command.CommandText = ("UPDATE " + MapTable("O1884_3") + " SET " + MapColumn("P1884_3_68") + "='" + newPath + "' + Right(" + MapColumn("P1884_3_68") + ",Len(" + MapColumn("P1884_3_68") + ") - " + oldPath.Length + ") WHERE " + MapColumn("P1884_3_68") + "='" + oldPath + "' OR " + MapColumn("P1884_3_68") + " LIKE '" + oldPath + ".%'");
            Command.ExecuteNonQuery();

            // Row from itself now gets to's parent and the new path. The parameters are added in
            // marker order: parent first, then id.
            Command.CommandText = ("UPDATE " + MapTable("O1884_3") + " SET " + MapColumn("P1884_3_65") + "=?," + MapColumn("P1884_3_68") + "='" + path + "' WHERE " + MapColumn("P1884_3_64") + "=?");
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1884_3_65", MapType("P1884_3_65")).Value = toPath;
            Command.Parameters.Add("@P1884_3_64", MapType("P1884_3_64")).Value = from;
            Command.ExecuteNonQuery();

            // The order values have no parent filter, so the shift applies across the whole table.
            // For example, with from 5 and to 2, rows 2 to 4 become 3 to 5 and from takes 2, so it
            // sits just before to.
            if (fromIndex > toIndex)
            {
                Command.CommandText = "UPDATE " + MapTable("O1884_3") + " SET " + MapColumn("P1884_3_67") + "=" + MapColumn("P1884_3_67") + "+1 WHERE " + MapColumn("P1884_3_67") + ">=" + toIndex + " AND " + MapColumn("P1884_3_67") + " < " + fromIndex;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1884_3") + " SET " + MapColumn("P1884_3_67") + "=" + toIndex + " WHERE " + MapColumn("P1884_3_64") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1884_3_64", MapType("P1884_3_64")).Value = from;
                Command.ExecuteNonQuery();
            }
            else if (fromIndex == toIndex)
            {
                // With equal values, every row at or above toIndex goes up by one, both rows
                // included, and no row is then given toIndex.
                Command.CommandText = "UPDATE " + MapTable("O1884_3") + " SET " + MapColumn("P1884_3_67") + "=" + MapColumn("P1884_3_67") + "+1 WHERE " + MapColumn("P1884_3_67") + ">=" + toIndex;
                Command.ExecuteNonQuery();
            }
            else
            {
                // For example, with from 2 and to 5, rows 3 to 5 become 2 to 4 and from takes 5,
                // so it sits just after to.
                Command.CommandText = "UPDATE " + MapTable("O1884_3") + " SET " + MapColumn("P1884_3_67") + "=" + MapColumn("P1884_3_67") + "-1 WHERE " + MapColumn("P1884_3_67") + "<=" + toIndex + " AND " + MapColumn("P1884_3_67") + " > " + fromIndex;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O1884_3") + " SET " + MapColumn("P1884_3_67") + "=" + toIndex + " WHERE " + MapColumn("P1884_3_64") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1884_3_64", MapType("P1884_3_64")).Value = from;
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 获取指定条件的指定列列表
        /// </summary>
        /// <param name="page">从第几页开始获取</param>
        /// <param name="pageSize">每页多少条记录</param>
        /// <param name="condition">条件语句，注意对sql脚本处理</param>
        /// <param name="sort">排序列语句，注意对sql脚本处理</param>
        /// <returns>指定条件的指定列列表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The column types come from MapCSType. Rows are filled by name, so this column order
            // does not need to match the SELECT.
            DataTable dt = new DataTable();

            dt.Columns.Add("P1884_3_63", MapCSType("P1884_3_63"));
            dt.Columns.Add("P1884_3_64", MapCSType("P1884_3_64"));
            dt.Columns.Add("P1884_3_65", MapCSType("P1884_3_65"));
            dt.Columns.Add("P1884_3_66", MapCSType("P1884_3_66"));
            dt.Columns.Add("P1884_3_122", MapCSType("P1884_3_122"));
            dt.Columns.Add("P1884_3_123", MapCSType("P1884_3_123"));
            dt.Columns.Add("P1884_3_124", MapCSType("P1884_3_124"));
            dt.Columns.Add("P1884_3_125", MapCSType("P1884_3_125"));
            
            Command.Parameters.Clear();

            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // Unlike the else branch, this language filter writes the unmapped name
                // P1884_3_69. The whole clause, the caller's condition included, is then passed to
                // ParseCondition.
                sb.Append(" WHERE P1884_3_69 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1884_3_69") + " LIKE '%|" + Lang + "|%'");
            }
            
            // With no sort given, rows come out in P1884_3_67 order, the order that Add and Move
            // maintain.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                sort = " ORDER BY " + MapColumn("P1884_3_67") + " ASC";
            }

            StringBuilder sb1 = new StringBuilder("SELECT");
            // TOP fetches only up to the end of the requested page, and the loop skips the earlier
            // pages. For example, page 3 with pageSize 10 gives TOP 30, skips 20 rows and keeps
            // 10. A page or pageSize of zero or less drops TOP.
            if (page > 0 && pageSize > 0)
            {
                sb1.Append(" TOP " + (page * pageSize));
            }
            sb1.Append(" " + MapColumn("P1884_3_63"));
            sb1.Append("," + MapColumn("P1884_3_64"));
            sb1.Append("," + MapColumn("P1884_3_65"));
            // Unlike Get, this places P1884_3_65 before P1884_3_66, and the index reads below
            // follow this order.
            sb1.Append("," + MapColumn("P1884_3_66", Lang));
            sb1.Append("," + MapColumn("P1884_3_122"));
            sb1.Append("," + MapColumn("P1884_3_123"));
            sb1.Append("," + MapColumn("P1884_3_124"));
            sb1.Append("," + MapColumn("P1884_3_125"));
            sb1.Append(" FROM " + MapTable("O1884_3"));
            sb1.Append(sb + sort);

            Command.CommandText = (sb1.ToString());
            int cnt = 0, recordCnt = 0, startIndex = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the page limit, so every row read
                // is returned.
                if (pageSize != -1)
                {
                    if (cnt < startIndex)
                    {
                        cnt++;
                        continue;
                    }
                    else if (recordCnt == pageSize)
                    {
                        break;
                    }
                }

                DataRow dr = dt.NewRow();
                int i = 0;

                dr["P1884_3_63"] = DataReader[i++];
                dr["P1884_3_64"] = DataReader[i++];
                // As in Get, a DBNull parent becomes Guid.Empty, and an empty P1884_3_124 falls
                // back to the id at index 1.
                dr["P1884_3_65"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                dr["P1884_3_66"] = DataReader[i++];
                dr["P1884_3_122"] = DataReader[i++];
                dr["P1884_3_123"] = DataReader[i++];
                dr["P1884_3_124"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
                i++;
                dr["P1884_3_125"] = DataReader[i++];

                dt.Rows.Add(dr);
                recordCnt++;
            }

            DataReader.Close();

            return dt;
        }

        /// <summary>
        /// 获取指定条件的记录数
        /// </summary>
        /// <param name="condition">条件语句，注意对sql脚本处理</param>
        /// <returns>指定条件的记录数</returns>
        public int GetRecordCount(string condition)
        {
            // This builds the same WHERE clause as List, so the count matches the rows List can
            // page through.
            Command.Parameters.Clear();

            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sb.Append(" WHERE P1884_3_69 LIKE '%|" + Lang + "|%' AND ");
                sb.Append("(" + condition + ")");
                ParseCondition(sb, "");
            }
            else
            {
                sb.Append(" WHERE " + MapColumn("P1884_3_69") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1884_3") + sb;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// This explicit interface property is reachable only through an IDalBase reference. It
        /// reads and writes the CheckRight member of this object.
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
