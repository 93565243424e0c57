/*
 * Stores and queries a tree of records in the O1894_5 table over OLE DB. Each row keeps a dotted
 * ancestor path (P1894_5_142), a table-wide order number (P1894_5_141) and a list of languages it
 * has been saved in (P1894_5_143). Every method goes through the Command and DataReader inherited
 * from OleDbBase, clearing parameters before reuse and closing the reader before the next command
 * runs. Add and Modify build a path by walking parent links upward one query per level, Modify and
 * Move rewrite descendant paths by prefix replacement, and Delete removes a row with its
 * descendants by finding its ID inside paths. List and GetRecordCount show only rows whose
 * language list holds the current Lang.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using QuanoRen.DownModule.Dal;

namespace QuanoRen.DownModule.OleDb
{
    /// <summary>
    /// Rows are keyed two ways: P1894_5_137 holds a Guid and P1894_5_138 an int. The parent link
    /// P1894_5_139 stores the parent's P1894_5_137 value, while paths are built from P1894_5_138
    /// values.
    /// </summary>
    public class UrlCategory : OleDbBase, IUrlCategory, IDalBase
    {
        #region IUrlCategory 成员

        /// <summary>
        /// 由Guid获取内部ID
        /// </summary>
        /// <param name="guid">Guid</param>
        /// <returns>内部ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Parameters are cleared first because Command is shared by every method. OLE DB binds
            // "?" placeholders by position, so the one parameter added here fills the only "?" in
            // the WHERE clause.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_5_137", MapType("P1894_5_137")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1894_5_138") + " FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_137") + "=?";
            object result = Command.ExecuteScalar();
            // ExecuteScalar returns null when no row matches, so an unknown Guid yields 0 rather
            // than an exception; a match is cast straight to int.
            if (result == null)
                return 0;
            else
                return (int)result;
        }

        /// <summary>
        /// 由内部ID获取Guid
        /// </summary>
        /// <param name="id">内部ID</param>
        /// <returns>Guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_5_138", MapType("P1894_5_138")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_5_137") + " FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_138") + "=?";
            object result = Command.ExecuteScalar();
            // An ID that matches no row yields Guid.Empty.
            if (result == null)
                return Guid.Empty;
            else
                return (Guid)result;
        }

        /// <summary>
        /// 获取一行记录
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>此行记录</returns>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            StringBuilder this_command = new StringBuilder("SELECT TOP 1");
            this_command.Append(" " + MapColumn("P1894_5_137"));
            this_command.Append("," + MapColumn("P1894_5_138"));
            this_command.Append("," + MapColumn("P1894_5_140", Lang));
            this_command.Append("," + MapColumn("P1894_5_139"));
            this_command.Append("," + MapColumn("P1894_5_144"));
            this_command.Append(" FROM " + MapTable("O1894_5"));
            // A Guid argument is matched against P1894_5_137, and anything else, such as a boxed
            // int, against P1894_5_138.
            if (id is Guid)
            {
                Command.CommandText = this_command + " WHERE " + MapColumn("P1894_5_137") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_5_137", MapType("P1894_5_137")).Value = id;
            }
            else
            {
                Command.CommandText = this_command + " WHERE " + MapColumn("P1894_5_138") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_5_138", MapType("P1894_5_138")).Value = id;
            }
            DataReader = Command.ExecuteReader();
            // A missing row returns null rather than an empty dictionary, so callers must check
            // for null. The reader is closed first because the shared Command cannot run another
            // query while it stays open.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int i = 0;
            // Reader indexes follow the SELECT order above, where P1894_5_140 comes before
            // P1894_5_139, so changing the column list means changing these reads too.
            result["P1894_5_137"] = DataReader[i++];
            result["P1894_5_138"] = DataReader[i++];
            result["P1894_5_140"] = DataReader[i++];
            // A row with no parent reports Guid.Empty rather than DBNull.
            result["P1894_5_139"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            result["P1894_5_144"] = DataReader[i++];
            DataReader.Close();
            return result;
        }

        /// <summary>
        /// 新加一行记录
        /// </summary>
        /// <param name="item">记录的所有数据</param>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // The new row's order number is one above the current maximum. MAX over an empty table
            // comes back as DBNull, so the first row gets 1.
            Command.CommandText = "SELECT MAX(" + MapColumn("P1894_5_141") + ") + 1 FROM " + MapTable("O1894_5");
            object result = Command.ExecuteScalar();
            if (result == DBNull.Value)
                item.Add("P1894_5_141", 1);
            else
                item.Add("P1894_5_141", result);
            // item is changed in place, and Dictionary.Add throws if the caller already put
            // P1894_5_141 or P1894_5_143 into it. The language list starts as just "|Lang|".
            item.Add("P1894_5_143", "|" + Lang + "|");
            if (item.ContainsKey("P1894_5_139"))
            {
                // An explicit DBNull parent makes the row a root with path "0".
                if (item["P1894_5_139"] == DBNull.Value)
                {
                    item["P1894_5_142"] = "0";
                }
                else
                {
                    Command.Parameters.Clear();
                    // The parameter is added once without a value, and its value is reset on each
                    // pass of the loop.
                    Command.Parameters.Add("@P1894_5_137", MapType("P1894_5_137"));
                    string path = "";
                    object parentId = item["P1894_5_139"];
                    // Each pass fetches the parent and P1894_5_138 of the row whose P1894_5_137
                    // equals parentId, prepends "." plus that ID, then moves up. It stops at a row
                    // with a DBNull parent or at a Guid that matches no row. Example: a parent
                    // with ID 5, whose own parent has ID 2 and no parent, gives ".5" then ".2.5",
                    // so the path becomes "0.2.5".
                    while (!Convert.IsDBNull(parentId))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_5_139") + "," + MapColumn("P1894_5_138") + " FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_137") + "=?";
                        Command.Parameters["@P1894_5_137"].Value = parentId;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        parentId = DataReader[0];
                        object a1id = DataReader[1];
                        DataReader.Close();
                        path = "." + a1id + path;
                    }
                    // The stored path lists the ancestors only, not the row's own P1894_5_138.
                    item["P1894_5_142"] = "0" + path;
                }
            }
            else
            {
                // With no parent key at all, the row is stored as a root with a DBNull parent and
                // path "0".
                item["P1894_5_139"] = DBNull.Value;
                item["P1894_5_142"] = "0";
            }
            StringBuilder this_command = new StringBuilder();
            StringBuilder this_param = new StringBuilder();
            Command.Parameters.Clear();
            // PrepareParameters is given the whole item, including the entries added above, and
            // the two builders it fills become the column list and the VALUES list below.
            PrepareParameters(this_command, this_param, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1894_5") + "(" + this_command + ") VALUES(" + this_param + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 修改一行记录
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="changes">变动过的数据集合</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // A parent change is checked first. The query counts rows whose P1894_5_137 equals the
            // new parent and that are either this row (P1894_5_138 equals id) or a descendant
            // (path ending in ".id" or holding ".id."). A nonzero count silently drops only the
            // parent change, so a row cannot be placed under itself, while the other changes still
            // apply.
            if (changes.ContainsKey("P1894_5_139") && !Convert.IsDBNull(changes["P1894_5_139"]))
            {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_137") + "=? " +
                    "AND (" + MapColumn("P1894_5_138") + "=" + id + " OR " + MapColumn("P1894_5_142") + " LIKE '%." + id + "' OR " + MapColumn("P1894_5_142") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P1894_5_137", MapType("P1894_5_137")).Value = changes["P1894_5_139"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                {
                    changes.Remove("P1894_5_139");
                }
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_5_138", MapType("P1894_5_138")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1894_5_143") + " FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_138") + "=?";
            // Convert.ToString turns a null scalar, meaning no row has this id, into an empty
            // string. A missing Lang is appended, so "|a|" with Lang "b" becomes "|a|b|".
            // changes.Add throws if the caller already supplied P1894_5_143.
            string lang = Convert.ToString(Command.ExecuteScalar());
            if (!lang.Contains("|" + Lang + "|"))
                changes.Add("P1894_5_143", lang + Lang + "|");
            if (changes.ContainsKey("P1894_5_139"))
            {
                // The row's current path is read before it changes. The @P1894_5_138 parameter set
                // above still holds id, and this read must come before the parameter list is
                // cleared for the parent walk.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_5_142") + " FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_138") + "=?";
                object parentPath = Command.ExecuteScalar();
                if (changes["P1894_5_139"] == DBNull.Value)
                {
                    changes["P1894_5_142"] = "0";
                }
                else
                {
                    // Same upward walk as in Add, starting from the new parent.
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1894_5_137", MapType("P1894_5_137"));
                    string path = "";
                    object parentId = changes["P1894_5_139"];
                    while (!Convert.IsDBNull(parentId))
                    {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_5_139") + "," + MapColumn("P1894_5_138") + " FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_137") + "=?";
                        Command.Parameters["@P1894_5_137"].Value = parentId;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows)
                        {
                            DataReader.Close();
                            break;
                        }
                        DataReader.Read();
                        parentId = DataReader[0];
                        object a1id = DataReader[1];
                        DataReader.Close();
                        path = "." + a1id + path;
                    }
                    changes["P1894_5_142"] = "0" + path;
                }
                string oldFullPath = parentPath + "." + id;
                string newFullPath = changes["P1894_5_142"] + "." + id;
                // Both paths are written into the SQL text rather than bound. The statement uses +
                // to join strings and Right and Len to keep each matched path's tail.
                Command.CommandText = "UPDATE " + MapTable("O1894_5") + " SET " + MapColumn("P1894_5_142") + "='" + newFullPath +
                    "' + Right(" + MapColumn("P1894_5_142") + ",Len(" + MapColumn("P1894_5_142") + ") - " + oldFullPath.Length + ") WHERE " + MapColumn("P1894_5_142") + "='" + oldFullPath + "' OR " + MapColumn("P1894_5_142") + " LIKE '" + oldFullPath + ".%'";
                Command.ExecuteNonQuery();
            }
            // PrepareParameters adds a parameter for each change. The id parameter goes after them
            // because OLE DB fills "?" placeholders in order, and the WHERE placeholder comes
            // last.
            StringBuilder this_command = new StringBuilder("UPDATE " + MapTable("O1894_5") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(this_command, changes);
            Command.Parameters.Add("@P1894_5_138", MapType("P1894_5_138")).Value = id;
            Command.CommandText = this_command + " WHERE " + MapColumn("P1894_5_138") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除一行记录
        /// </summary>
        /// <param name="id">ID</param>
        public void Delete(int id)
        {
            // Deletes the row and every descendant, found through its ID inside other rows' paths.
            // The dot before the ID keeps ID 5 from matching a path such as "0.15", and the second
            // pattern catches the ID in the middle, as in "0.5.8". Only the row's own ID is bound;
            // the patterns write it into the text.
            Command.CommandText = "DELETE FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_138") + "=? OR " + MapColumn("P1894_5_142") +
                " LIKE '%." + id + "' OR " + MapColumn("P1894_5_142") + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_5_138", MapType("P1894_5_138")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 将节点从原来的位置移动到新的位置
        /// </summary>
        /// <param name="from">原节点ID</param>
        /// <param name="to">新节点ID</param>
        public void Move(int from, int to)
        {
            // Moving a node onto itself does nothing.
            if (from == to)
                return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_5_138", MapType("P1894_5_138"));
            // The single @P1894_5_138 parameter holds to here, so the count finds whether row to
            // lies below from. If it does, the method returns without error, because from would
            // otherwise end up under its own descendant.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_138") + "=? AND (" + MapColumn("P1894_5_142") + " LIKE '%." + from + "' OR " + MapColumn("P1894_5_142") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P1894_5_138"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0)
                return;
            // With the parameter still set to to, this reads row to's parent and order number into
            // parentId and fromOrder. from becomes a sibling of to under this parent.
            Command.CommandText = "SELECT " + MapColumn("P1894_5_139") + "," + MapColumn("P1894_5_141") + " FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_138") + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object parentId = DataReader[0];
            int fromOrder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            // With the parameter now set to from, this reads from's own P1894_5_138 into
            // newParentId and its order number into toOrder. The next query reads from's current
            // path with the same parameter.
            Command.CommandText = "SELECT " + MapColumn("P1894_5_138") + "," + MapColumn("P1894_5_141") + " FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_138") + "=?";
            Command.Parameters["@P1894_5_138"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object newParentId = DataReader[0];
            int toOrder = Convert.ToInt32(DataReader[1]);
            DataReader.Close();
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_5_142") + " FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_138") + "=?";
            object parentPath = Command.ExecuteScalar();
            string path;
            // A root target gives path "0"; otherwise the same upward walk as in Add builds the
            // path of to's parent chain.
            if (parentId == DBNull.Value)
            {
                path = "0";
            }
            else
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_5_137", MapType("P1894_5_137"));
                string path1 = "";
                object parentId1 = parentId;
                while (!Convert.IsDBNull(parentId1))
                {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P1894_5_139") + "," + MapColumn("P1894_5_138") + " FROM " + MapTable("O1894_5") + " WHERE " + MapColumn("P1894_5_137") + "=?";
                    Command.Parameters["@P1894_5_137"].Value = parentId1;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows)
                    {
                        DataReader.Close();
                        break;
                    }
                    DataReader.Read();
                    parentId1 = DataReader[0];
                    object a1id = DataReader[1];
                    DataReader.Close();
                    path1 = "." + a1id + path1;
                }
                path = "0" + path1;
            }
            // Same prefix rewrite as in Modify, carrying from's descendants over to the new path.
            string oldFullPath = parentPath + "." + newParentId;
            string newFullPath = path + "." + newParentId;
            Command.CommandText = "UPDATE " + MapTable("O1894_5") + " SET " + MapColumn("P1894_5_142") + "='" + newFullPath +
                "' + Right(" + MapColumn("P1894_5_142") + ",Len(" + MapColumn("P1894_5_142") + ") - " + oldFullPath.Length + ") WHERE " + MapColumn("P1894_5_142") + "='" + oldFullPath + "' OR " + MapColumn("P1894_5_142") + " LIKE '" + oldFullPath + ".%'";
            Command.ExecuteNonQuery();
            // The row from then gets to's parent and the new path. The placeholders are filled in
            // the order the parameters are added: parent first, then the ID.
            Command.CommandText = "UPDATE " + MapTable("O1894_5") + " SET " + MapColumn("P1894_5_139") + "=?," + MapColumn("P1894_5_142") + "='" + path +
                "' WHERE " + MapColumn("P1894_5_138") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1894_5_139", MapType("P1894_5_139")).Value = parentId;
            Command.Parameters.Add("@P1894_5_138", MapType("P1894_5_138")).Value = from;
            Command.ExecuteNonQuery();
            // Order numbers are then shifted so that from takes to's former order. For example,
            // with to at 3 and from at 6, orders 3, 4 and 5 become 4, 5 and 6, and from becomes 3.
            // The shift has no parent filter, so it touches every row in that range.
            if (toOrder > fromOrder)
            {
                Command.CommandText = "UPDATE " + MapTable("O1894_5") + " SET " + MapColumn("P1894_5_141") + "=" + MapColumn("P1894_5_141") + "+1 WHERE " + MapColumn("P1894_5_141") + ">=" + fromOrder +
                    " AND " + MapColumn("P1894_5_141") + " < " + toOrder;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1894_5") + " SET " + MapColumn("P1894_5_141") + "=" + fromOrder + " WHERE " + MapColumn("P1894_5_138") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_5_138", MapType("P1894_5_138")).Value = from;
                Command.ExecuteNonQuery();
            }
            else if (toOrder == fromOrder)
            {
                // With equal orders, every row at fromOrder or above, from and to included, moves
                // up one, and from is not set separately.
                Command.CommandText = "UPDATE " + MapTable("O1894_5") + " SET " + MapColumn("P1894_5_141") + "=" + MapColumn("P1894_5_141") + "+1 WHERE " + MapColumn("P1894_5_141") + ">=" + fromOrder;
                Command.ExecuteNonQuery();
            }
            else
            {
                // When from had the lower order, rows in (toOrder, fromOrder] move down one and
                // from takes fromOrder. For example, with from at 2 and to at 5, orders 3, 4 and 5
                // become 2, 3 and 4, and from becomes 5.
                Command.CommandText = "UPDATE " + MapTable("O1894_5") + " SET " + MapColumn("P1894_5_141") + "=" + MapColumn("P1894_5_141") + "-1 WHERE " + MapColumn("P1894_5_141") + "<=" + fromOrder +
                    " AND " + MapColumn("P1894_5_141") + " > " + toOrder;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1894_5") + " SET " + MapColumn("P1894_5_141") + "=" + fromOrder + " WHERE " + MapColumn("P1894_5_138") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1894_5_138", MapType("P1894_5_138")).Value = from;
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 获取所有记录
        /// </summary>
        /// <param name="page">页码，-1表示不分页</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="condition">查询条件</param>
        /// <param name="sort">排序方式</param>
        /// <returns>记录集合</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable result = new DataTable();
            // Rows are filled by column name, so the order of these columns need not match the
            // SELECT order.
            result.Columns.Add("P1894_5_137", MapCSType("P1894_5_137"));
            result.Columns.Add("P1894_5_138", MapCSType("P1894_5_138"));
            result.Columns.Add("P1894_5_139", MapCSType("P1894_5_139"));
            result.Columns.Add("P1894_5_140", MapCSType("P1894_5_140"));
            result.Columns.Add("P1894_5_144", MapCSType("P1894_5_144"));

            Command.Parameters.Clear();
            StringBuilder sbCondi = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // Only rows saved in the current Lang are listed. The caller's condition is
                // wrapped in parentheses so that an OR inside it stays within the AND with the
                // language filter. The whole builder is then handed to ParseCondition.
                sbCondi.Append(" WHERE P1894_5_143 LIKE '%|" + Lang + "|%' AND ");
                sbCondi.Append("(" + condition + ")");
                ParseCondition(sbCondi, "");
            }
            else
            {
                sbCondi.Append(" WHERE " + MapColumn("P1894_5_143") + " LIKE '%|" + Lang + "|%'");
            }
            // Without a sort, rows come back by order number.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1894_5_141") + " ASC";
            StringBuilder this_command = new StringBuilder("SELECT");
            // Paging takes two steps: TOP limits the query to page * pageSize rows, and the reader
            // loop skips the first (page - 1) * pageSize of them. Example: page 3 and size 10 give
            // TOP 30, skip 20 and return rows 21 to 30. A page of -1 adds no TOP, and the check
            // below then lets every row through.
            if (page > 0 && pageSize > 0)
            {
                this_command.Append(" TOP " + page * pageSize);
            }
            this_command.Append(" " + MapColumn("P1894_5_137"));
            this_command.Append("," + MapColumn("P1894_5_138"));
            this_command.Append("," + MapColumn("P1894_5_139"));
            this_command.Append("," + MapColumn("P1894_5_140", Lang));
            this_command.Append("," + MapColumn("P1894_5_144"));
            this_command.Append(" FROM " + MapTable("O1894_5"));
            Command.CommandText = this_command + sbCondi.ToString() + sort;

            int readedCount = 0;
            int recordCount = 0;
            int offset = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // Page 0 with a positive size adds no TOP and gives a negative offset, so nothing
                // is skipped and the first pageSize rows come back.
                if (page != -1 && pageSize != -1)
                {
                    if (readedCount < offset)
                    {
                        readedCount++;
                        continue;
                    }
                    if (recordCount == pageSize)
                        break;
                }
                DataRow this_row = result.NewRow();
                int i = 0;
                this_row["P1894_5_137"] = DataReader[i++];
                this_row["P1894_5_138"] = DataReader[i++];
                // Rows without a parent get Guid.Empty, as in Get.
                this_row["P1894_5_139"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                this_row["P1894_5_140"] = DataReader[i++];
                this_row["P1894_5_144"] = DataReader[i++];
                result.Rows.Add(this_row);
                recordCount++;
            }
            DataReader.Close();
            return result;
        }

        /// <summary>
        /// 获取所有记录的总数
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>记录总数</returns>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sbCondi = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // The filter is the same one List builds, so the count covers the rows List pages
                // through.
                sbCondi.Append(" WHERE P1894_5_143 LIKE '%|" + Lang + "|%' AND ");
                sbCondi.Append("(" + condition + ")");
                ParseCondition(sbCondi, "");
            }
            else
            {
                sbCondi.Append(" WHERE " + MapColumn("P1894_5_143") + " LIKE '%|" + Lang + "|%'");
            }
            // COUNT(*) always returns one row, so the scalar is never null here.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1894_5") + sbCondi;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
        #endregion

        /// <summary>
        /// This explicit interface implementation forwards IDalBase.CheckRight to the inherited
        /// CheckRight, so reading or setting it through the interface uses the base value.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return base.CheckRight; }
            set { base.CheckRight = value; }
        }
    }
}
