/*
 * Reads and writes the category records of table O2218_7 through one shared OleDb Command and
 * DataReader, passing every table and column name through MapTable and MapColumn, and some text
 * columns also through the current Lang. The records form a tree: P2218_7_200 holds the parent's
 * Guid and P2218_7_208 holds a dotted path of ancestor inner IDs that starts at "0". Add, Modify
 * and Move rebuild that path by walking up the parents, and Delete and the ancestor checks search
 * it with LIKE. P2218_7_207, P2218_7_203 and P2218_7_204 are integer orders that Add and Modify
 * seed with MAX+1 and that Move, MoveRecommend and MoveHold shift by ranges. Because Command is
 * shared, each method clears or rebinds its parameters and closes the reader before the next
 * command, and parameters must be added in the order of the positional ? placeholders.
 */
namespace QuanoRen.PictureModule.OleDb {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// 相册类别
    /// </summary>
    public class AlbumCategory : OleDbBase, QuanoRen.PictureModule.Dal.IAlbumCategory, IDalBase {

        #region 函数

        /// <summary>
        /// 通过 GUID 获取内部 ID
        /// </summary>
        /// <param name="guid">全局ID</param>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid) {
            // Command is shared with every other method, so leftover parameters are cleared first;
            // the single parameter added here fills the single ? placeholder.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_7_198", MapType("P2218_7_198")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P2218_7_199") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_198") + "=?";
            object value = Command.ExecuteScalar();
            // ExecuteScalar returns null when no row has this Guid, so an unknown Guid yields 0
            // rather than an exception.
            if (value == null) return 0;
            return (int)value;
        }

        /// <summary>
        /// 由 ID 获取 GUID
        /// </summary>
        /// <param name="id">内部ID</param>
        /// <returns></returns>
        public Guid GetGuidFromInnerID(Object id) {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_7_199", MapType("P2218_7_199")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_7_198") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=?";
            object value = Command.ExecuteScalar();
            // No matching inner ID gives null from ExecuteScalar, which is returned as Guid.Empty.
            if (value == null) return Guid.Empty;
            return (Guid)value;
        }

        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="id">相册编号或相册别名</param>
        public Dictionary<string, object> Get(Object id) {
            // The SELECT lists 16 columns, and its order fixes the reader indexes used when the
            // row is copied out below, so both places must change together.
            Dictionary<string, object> result = new Dictionary<string, object>();
            StringBuilder strWhere = new StringBuilder("SELECT TOP 1");
            strWhere.Append(" " + MapColumn("P2218_7_198"));
            strWhere.Append("," + MapColumn("P2218_7_199"));
            strWhere.Append("," + MapColumn("P2218_7_201", Lang));
            strWhere.Append("," + MapColumn("P2218_7_325"));
            strWhere.Append("," + MapColumn("P2218_7_200"));
            strWhere.Append("," + MapColumn("P2218_7_202", Lang));
            strWhere.Append("," + MapColumn("P2218_7_205", Lang));
            strWhere.Append("," + MapColumn("P2218_7_206", Lang));
            strWhere.Append("," + MapColumn("P2218_7_203"));
            strWhere.Append("," + MapColumn("P2218_7_204"));
            strWhere.Append("," + MapColumn("P2218_7_324"));
            strWhere.Append("," + MapColumn("P2218_7_319"));
            strWhere.Append("," + MapColumn("P2218_7_320"));
            strWhere.Append("," + MapColumn("P2218_7_321"));
            strWhere.Append("," + MapColumn("P2218_7_322"));
            strWhere.Append("," + MapColumn("P2218_7_323"));
            strWhere.Append(" FROM " + MapTable("O2218_7"));
            bool found = false;
            //通过别名来获取相册
            if (id is string) {
                // A string is first tried as a value of P2218_7_321; on a hit the reader stays
                // open and the read below uses it directly.
                Command.CommandText = strWhere + " WHERE " + MapColumn("P2218_7_321") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_7_321", MapType("P2218_7_321")).Value = id;
                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows) found = true;
                else {
                    DataReader.Close();
                    // After a miss the reader is closed. A GUID-shaped string (with or without
                    // braces and hyphens) is turned into a Guid for a P2218_7_198 lookup. An
                    // all-digit string such as "42" stays a string and is matched against
                    // P2218_7_199, and anything else returns null.
                    if (Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                        id = new Guid(id.ToString());
                    else if (!Regex.IsMatch(id.ToString(), @"^\d+$"))
                        return null;
                }
            }
            // This is reached for Guid or numeric input, or for a numeric string that matched no
            // P2218_7_321 value. The WHERE column and the parameter name both switch on whether id
            // is now a Guid (198) or not (199).
            if (!found) {
                if (id is Guid)
                    strWhere.Append(" WHERE " + MapColumn("P2218_7_198") + "=?");
                else
                    strWhere.Append(" WHERE " + MapColumn("P2218_7_199") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_7_" + (id is Guid ? 198 : 199), MapType("P2218_7_" + (id is Guid ? 198 : 199))).Value = id;
                Command.CommandText = strWhere.ToString();
                DataReader = Command.ExecuteReader();
                // With no row the reader is closed and null is returned, so callers get null for
                // both an unknown alias and an unknown ID.
                if (!DataReader.HasRows) {
                    DataReader.Close();
                    return null;
                }
            }

            // Only the first row is read, and i walks the SELECT order: 198, 199, 201, 325, 200,
            // 202, 205, 206, 203, 204, 324, 319, 320, 321, 322, 323.
            DataReader.Read();
            int i = 0;
            result["P2218_7_198"] = DataReader[i++];
            result["P2218_7_199"] = DataReader[i++];
            result["P2218_7_201"] = DataReader[i++];
            result["P2218_7_325"] = DataReader[i++];
            // A NULL parent in P2218_7_200 is returned as Guid.Empty, not DBNull, so callers test
            // against Guid.Empty.
            result["P2218_7_200"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            result["P2218_7_202"] = DataReader[i++];
            result["P2218_7_205"] = DataReader[i++];
            result["P2218_7_206"] = DataReader[i++];
            result["P2218_7_203"] = DataReader[i++];
            result["P2218_7_204"] = DataReader[i++];
            result["P2218_7_324"] = DataReader[i++];
            result["P2218_7_319"] = DataReader[i++];
            result["P2218_7_320"] = DataReader[i++];
            // A NULL P2218_7_321 falls back to column 1, the P2218_7_199 value; a row with inner
            // ID 12 and no value there returns 12.
            result["P2218_7_321"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            i++;
            result["P2218_7_322"] = DataReader[i++];
            result["P2218_7_323"] = DataReader[i++];

            // Closing the reader frees the shared connection for the next command.
            DataReader.Close();
            return result;
        }

        /// <summary>
        /// 添加
        /// </summary>
        public void Add(Dictionary<string, object> item) {
            Command.Parameters.Clear();

            // P2218_7_207 gets the table's MAX+1. MAX over an empty table is NULL, read as DBNull,
            // so the first record gets 1, and a table whose highest value is 9 gives 10.
            // Dictionary.Add throws if the caller already put this key in item.
            Command.CommandText = "SELECT MAX(" + MapColumn("P2218_7_207") + ") + 1 FROM " + MapTable("O2218_7");
            object v = Command.ExecuteScalar();
            if (v == DBNull.Value) item.Add("P2218_7_207", 1);
            else item.Add("P2218_7_207", v);
            // The language list starts as Lang between bars, such as "|en|" for "en". Modify
            // appends to this format, and List and GetRecordCount search it with LIKE '%|lang|%'.
            item.Add("P2218_7_209", "|" + Lang + "|");

            // P2218_7_208 becomes "0" for a record without a parent (key missing or DBNull).
            // Otherwise it becomes "0" followed by ".innerID" for each ancestor from the root
            // down.
            if (item.ContainsKey("P2218_7_200")) {
                if (item["P2218_7_200"] == DBNull.Value)
                    item["P2218_7_208"] = "0";
                else {
                    Command.Parameters.Clear();
                    // The parameter is added once and only its value changes on each step, so the
                    // loop's query always has exactly one bound ?.
                    Command.Parameters.Add("@P2218_7_198", MapType("P2218_7_198"));

                    string path = "";
                    object parentID = item["P2218_7_200"];

                    // Each step loads the current ancestor's own parent Guid and inner ID and puts
                    // the ID in front of path. Take a parent with inner ID 7 whose parent has ID 3
                    // and a NULL parent: path goes "" to ".7" to ".3.7", so the stored value is
                    // "0.3.7".
                    while (!Convert.IsDBNull(parentID)) {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_7_200") + "," + MapColumn("P2218_7_199") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_198") + "=?";
                        Command.Parameters["@P2218_7_198"].Value = parentID;
                        DataReader = Command.ExecuteReader();
                        // A Guid with no row ends the walk and keeps the path gathered so far.
                        if (!DataReader.HasRows) {
                            DataReader.Close();
                            break;
                        }

                        DataReader.Read();
                        parentID = DataReader[0];
                        object innerID = DataReader[1];
                        // The reader is closed before the next iteration reuses Command.
                        DataReader.Close();
                        path = "." + innerID + path;
                    }

                    // The new record's own ID is not part of its path; its children's paths are
                    // this value plus "." plus its ID, which is what Modify and Delete search for.
                    item["P2218_7_208"] = "0" + path;
                }
            }
            else {
                // Without a parent key, both columns are set explicitly: DBNull for the parent and
                // the root path "0".
                item["P2218_7_200"] = DBNull.Value;
                item["P2218_7_208"] = "0";
            }

            if (item.ContainsKey("P2218_7_210")) {
                // P2218_7_210 is a flag for P2218_7_203. True appends the record at the end of
                // that order (MAX+1, or 1 when MAX is NULL), and false stores 0, which List's
                // rewrite treats as unset.
                if (Convert.ToBoolean(item["P2218_7_210"])) {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2218_7_203") + ") + 1 FROM " + MapTable("O2218_7");
                    object result = Command.ExecuteScalar();
                    if (result == DBNull.Value) item["P2218_7_203"] = 1;
                    else item["P2218_7_203"] = result;
                }
                else item["P2218_7_203"] = 0;
                // The flag key is removed so that only real column keys reach PrepareParameters.
                item.Remove("P2218_7_210");
            }


            if (item.ContainsKey("P2218_7_211")) {
                // The same scheme as the P2218_7_210 flag, applied to P2218_7_211 and the
                // P2218_7_204 order.
                if (Convert.ToBoolean(item["P2218_7_211"])) {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2218_7_204") + ") + 1 FROM " + MapTable("O2218_7");
                    object result = Command.ExecuteScalar();
                    if (result == DBNull.Value) item["P2218_7_204"] = 1;
                    else item["P2218_7_204"] = result;
                }
                else item["P2218_7_204"] = 0;
                item.Remove("P2218_7_211");

            }

            StringBuilder strFields = new StringBuilder();
            StringBuilder strValues = new StringBuilder();

            // The lookups above leave parameters on Command, so they are cleared before
            // PrepareParameters is given item together with the field and value builders used in
            // the INSERT text.
            Command.Parameters.Clear();
            PrepareParameters(strFields, strValues, item);
            Command.CommandText = "INSERT INTO " + MapTable("O2218_7") + "(" + strFields + ") VALUES(" + strValues + ")";

            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 修改
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes) {
            Command.Parameters.Clear();

            // The name key is "P2218_7_201" plus Lang, for example "P2218_7_201en", and it and
            // P2218_7_319 to 322 are written to O2218_1 under P2218_1 columns. strSet collects
            // comma-joined "column=?" pieces, and the parameters are added in the same order
            // because OleDb binds ? by position.
            string strSet = null;
            if (changes.ContainsKey("P2218_7_201" + Lang)) {
                Command.Parameters.Add("@P2218_1_110", MapType("P2218_1_110")).Value = changes["P2218_7_201" + Lang];
                strSet = MapColumn("P2218_1_110", Lang) + "=?";
            }
            if (changes.ContainsKey("P2218_7_319")) {
                Command.Parameters.Add("@P2218_1_283", MapType("P2218_1_283")).Value = changes["P2218_7_319"];
                if (strSet != null) strSet += ",";
                strSet += MapColumn("P2218_1_283") + "=?";
            }
            if (changes.ContainsKey("P2218_7_320")) {
                Command.Parameters.Add("@P2218_1_284", MapType("P2218_1_284")).Value = changes["P2218_7_320"];
                if (strSet != null) strSet += ",";
                strSet += MapColumn("P2218_1_284") + "=?";
            }
            if (changes.ContainsKey("P2218_7_321")) {
                Command.Parameters.Add("@P2218_1_285", MapType("P2218_1_285")).Value = changes["P2218_7_321"];
                if (strSet != null) strSet += ",";
                strSet += MapColumn("P2218_1_285") + "=?";
            }
            if (changes.ContainsKey("P2218_7_322")) {
                Command.Parameters.Add("@P2218_1_286", MapType("P2218_1_286")).Value = changes["P2218_7_322"];
                if (strSet != null) strSet += ",";
                strSet += MapColumn("P2218_1_286") + "=?";
            }

            if (strSet != null) {
                // The record's Guid is looked up by inner ID and bound as the last parameter,
                // after all the SET parameters, to match the trailing WHERE ?. id is an int, so
                // concatenating it inserts only digits.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_7_198") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=" + id;
                Command.Parameters.Add("@P2218_1_105", MapType("P2218_1_105")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O2218_1") + " SET " + strSet + " WHERE " + MapColumn("P2218_1_105") + "=?";
                this.Command.ExecuteNonQuery();
            }

            if (changes.ContainsKey("P2218_7_200") && !Convert.IsDBNull(changes["P2218_7_200"])) {
                Command.Parameters.Clear();
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_198") + "=? AND (" + MapColumn("P2218_7_199") + "=" + id + " OR " + MapColumn("P2218_7_208") + " LIKE '%." + id + "' OR " + MapColumn("P2218_7_208") + " LIKE '%." + id + ".%')";
                Command.Parameters.Add("@P2218_7_198", MapType("P2218_7_198")).Value = changes["P2218_7_200"];
                if (Convert.ToInt32(Command.ExecuteScalar()) > 0) changes.Remove("P2218_7_200");
            }

            Command.Parameters.Clear();
            // The parameter bound here to id is also used by the old-path SELECT further down,
            // which relies on it not being cleared in between.
            Command.Parameters.Add("@P2218_7_199", MapType("P2218_7_199")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P2218_7_209") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=?";
            string langArray = Convert.ToString(Command.ExecuteScalar());
            // If Lang is missing from the record's language list it is appended, so "|zh|" becomes
            // "|zh|en|" and the record then passes List's filter for that language too.
            if (!langArray.Contains("|" + Lang + "|")) {
                changes.Add("P2218_7_209", langArray + Lang + "|");
            }

            //更改分类
            if (changes.ContainsKey("P2218_7_200")) {
                // The old path is read before any change is written, since the subtree update
                // needs the old prefix.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_7_208") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=?";
                object oldPath = Command.ExecuteScalar();
                string path;
                // A parent of DBNull means the record moves to the root, whose path is "0".
                if (changes["P2218_7_200"] == DBNull.Value)
                    changes["P2218_7_208"] = "0";
                else {
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P2218_7_198", MapType("P2218_7_198"));

                    path = "";
                    object parentID = changes["P2218_7_200"];
                    // The same upward walk as in Add, giving "0" followed by the ancestor IDs of
                    // the new parent chain.
                    while (!Convert.IsDBNull(parentID)) {
                        Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_7_200") + "," + MapColumn("P2218_7_199") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_198") + "=?";
                        Command.Parameters["@P2218_7_198"].Value = parentID;
                        DataReader = Command.ExecuteReader();
                        if (!DataReader.HasRows) {
                            DataReader.Close();
                            break;
                        }

                        DataReader.Read();
                        parentID = DataReader[0];
                        object innerID = DataReader[1];
                        DataReader.Close();
                        path = "." + innerID + path;
                    }

                    changes["P2218_7_208"] = "0" + path;
                }

                path = oldPath + "." + id;
                string newPath = changes["P2218_7_208"] + "." + id;
                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_208") + "='" + newPath + "' + Right(" + MapColumn("P2218_7_208") + ",Len(" + MapColumn("P2218_7_208") + ") - " + path.Length + ") WHERE " + MapColumn("P2218_7_208") + "='" + path + "' OR " + MapColumn("P2218_7_208") + " LIKE '" + path + ".%'";
                Command.ExecuteNonQuery();
            }

            if (changes.ContainsKey("P2218_7_210")) {
                // The flags are handled as in Add, but the resulting order values are stored back
                // into changes and the flag keys are removed before the final UPDATE.
                if (Convert.ToBoolean(changes["P2218_7_210"])) {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2218_7_203") + ") + 1 FROM " + MapTable("O2218_7");
                    object result = Command.ExecuteScalar();
                    if (result == DBNull.Value) changes["P2218_7_203"] = 1;
                    else changes["P2218_7_203"] = result;
                }
                else changes["P2218_7_203"] = 0;
                changes.Remove("P2218_7_210");
            }

            if (changes.ContainsKey("P2218_7_211")) {
                if (Convert.ToBoolean(changes["P2218_7_211"])) {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P2218_7_204") + ") + 1 FROM " + MapTable("O2218_7");
                    object result = Command.ExecuteScalar();
                    if (result == DBNull.Value) changes["P2218_7_204"] = 1;
                    else changes["P2218_7_204"] = result;
                }
                else changes["P2218_7_204"] = 0;
                changes.Remove("P2218_7_211");

            }

            StringBuilder strSql = new StringBuilder("UPDATE " + MapTable("O2218_7") + " SET ");
            // Parameters are cleared so that the SET placeholders appended by PrepareParameters
            // come first. The id parameter is added after them to match the trailing WHERE ?.
            Command.Parameters.Clear();

            PrepareParameters(strSql, changes);


            Command.Parameters.Add("@P2218_7_199", MapType("P2218_7_199")).Value = id;

            Command.CommandText = strSql.ToString() + " WHERE " + MapColumn("P2218_7_199") + "=?";
            Command.ExecuteNonQuery();


        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">相册编号</param>
        public void Delete(int id) {
            Command.CommandText = "DELETE FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=? OR " + MapColumn("P2218_7_208") + " LIKE '%." + id + "' OR " + MapColumn("P2218_7_208") + " LIKE '%." + id + ".%'";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_7_199", MapType("P2218_7_199")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 提升
        /// </summary>
        /// <param name="from">源位置</param>
        /// <param name="to">目标位置</param>
        public void Move(int from, int to) {
            if (from == to) return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_7_199", MapType("P2218_7_199"));

            // The move stops when `to` lies inside from's subtree, that is, when its path ends in
            // ".from" or contains ".from.". The parameter is bound to `to` here and keeps that
            // value for the next read.
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=? AND (" + MapColumn("P2218_7_208") + " LIKE '%." + from + "' OR " + MapColumn("P2218_7_208") + " LIKE '%." + from + ".%')";
            Command.Parameters["@P2218_7_199"].Value = to;
            if (Convert.ToInt32(Command.ExecuteScalar()) > 0) return;

            // With the parameter still set to `to`, this reads the parent Guid and P2218_7_207 of
            // the `to` record into fromParentID and fromSortNumber.
            Command.CommandText = "SELECT " + MapColumn("P2218_7_200") + "," + MapColumn("P2218_7_207") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=?";
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object fromParentID = DataReader[0];
            int fromSortNumber = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            // After rebinding to `from`, this reads its P2218_7_199 and P2218_7_207, so toParentID
            // holds from's own inner ID and toSortNumber holds from's order value.
            Command.CommandText = "SELECT " + MapColumn("P2218_7_199") + "," + MapColumn("P2218_7_207") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=?";
            Command.Parameters["@P2218_7_199"].Value = from;
            DataReader = Command.ExecuteReader();
            DataReader.Read();
            object toParentID = DataReader[0];
            int toSortNumber = Convert.ToInt32(DataReader[1]);
            DataReader.Close();

            Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_7_208") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=?";
            // The parameter is still bound to `from`, so toPath is from's current path.
            object toPath = Command.ExecuteScalar();

            string toPathValue;
            // toPathValue is the path a child of to's parent gets: "0" when that parent is NULL,
            // otherwise built by the same upward walk as Add.
            if (fromParentID == DBNull.Value)
                toPathValue = "0";
            else {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_7_198", MapType("P2218_7_198"));

                string path = "";
                object parentID = fromParentID;
                while (!Convert.IsDBNull(parentID)) {
                    Command.CommandText = "SELECT TOP 1 " + MapColumn("P2218_7_200") + "," + MapColumn("P2218_7_199") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_198") + "=?";
                    Command.Parameters["@P2218_7_198"].Value = parentID;
                    DataReader = Command.ExecuteReader();
                    if (!DataReader.HasRows) {
                        DataReader.Close();
                        break;
                    }

                    DataReader.Read();
                    parentID = DataReader[0];
                    object innerID = DataReader[1];
                    DataReader.Close();
                    path = "." + innerID + path;
                }

                toPathValue = "0" + path;
            }

            string pathFrom = toPath + "." + toParentID;
            string pathTo = toPathValue + "." + toParentID;

            Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_208") + "='" + pathTo + "' + Right(" + MapColumn("P2218_7_208") + ",Len(" + MapColumn("P2218_7_208") + ") - " + pathFrom.Length + ") WHERE " + MapColumn("P2218_7_208") + "='" + pathFrom + "' OR " + MapColumn("P2218_7_208") + " LIKE '" + pathFrom + ".%'";
            Command.ExecuteNonQuery();

            // Finally `from` takes to's parent Guid and the new path, and the two parameters are
            // added in the order of the two ? placeholders.
            Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_200") + "=?," + MapColumn("P2218_7_208") + "='" + toPathValue + "' WHERE " + MapColumn("P2218_7_199") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_7_200", MapType("P2218_7_200")).Value = fromParentID;
            Command.Parameters.Add("@P2218_7_199", MapType("P2218_7_199")).Value = from;
            Command.ExecuteNonQuery();

            // fromSortNumber is to's P2218_7_207 and toSortNumber is from's. When `from` sorts
            // after `to`, rows in [to's, from's) move up one and `from` takes to's old number,
            // placing it just before `to`. For example, with `to` at 2 and `from` at 5, rows 2, 3,
            // 4 become 3, 4, 5 and `from` becomes 2.
            if (toSortNumber > fromSortNumber) {
                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_207") + "=" + MapColumn("P2218_7_207") + "+1 WHERE " + MapColumn("P2218_7_207") + ">=" + fromSortNumber + " AND " + MapColumn("P2218_7_207") + " < " + toSortNumber;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_207") + "=" + fromSortNumber + " WHERE " + MapColumn("P2218_7_199") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_7_199", MapType("P2218_7_199")).Value = from;
                Command.ExecuteNonQuery();
            }
            else if (toSortNumber == fromSortNumber) {
                // With equal numbers, every row at or above that number moves up one, `from` and
                // `to` included, so their relative order is left to ties.
                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_207") + "=" + MapColumn("P2218_7_207") + "+1 WHERE " + MapColumn("P2218_7_207") + ">=" + fromSortNumber;
                Command.ExecuteNonQuery();
            }
            else {
                // When `from` sorts before `to`, rows in (from's, to's] move down one and `from`
                // takes to's old number, placing it just after `to`. With `from` at 2 and `to` at
                // 5, rows 3, 4, 5 become 2, 3, 4 and `from` becomes 5.
                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_207") + "=" + MapColumn("P2218_7_207") + "-1 WHERE " + MapColumn("P2218_7_207") + "<=" + fromSortNumber + " AND " + MapColumn("P2218_7_207") + " > " + toSortNumber;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_207") + "=" + fromSortNumber + " WHERE " + MapColumn("P2218_7_199") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P2218_7_199", MapType("P2218_7_199")).Value = from;
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 推荐操作
        /// </summary>
        /// <param name="from">源位置</param>
        /// <param name="to">目标位置</param>
        public void MoveRecommend(int from, int to) {
            // A record moved onto itself changes nothing, so this returns early.
            if (from == to) return;

            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_7_199", MapType("P2218_7_199"));

            // The P2218_7_203 values of `to` and `from` are read with one parameter. It ends bound
            // to `from`, which is what the final UPDATE in each branch relies on.
            Command.CommandText = "SELECT " + MapColumn("P2218_7_203") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=?";
            Command.Parameters["@P2218_7_199"].Value = to;
            int innerToResult = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P2218_7_203") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=?";
            Command.Parameters["@P2218_7_199"].Value = from;
            int innerFromResult = Convert.ToInt32(Command.ExecuteScalar());

            // When `from` ranks above `to`, rows in [to's, from's) move up one and `from` takes
            // to's value. With `to` at 2 and `from` at 5, rows 2, 3, 4 become 3, 4, 5 and `from`
            // becomes 2.
            if (innerFromResult > innerToResult) {
                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_203") + "=" + MapColumn("P2218_7_203") + "+1 WHERE " + MapColumn("P2218_7_203") + ">=" + innerToResult + " AND " + MapColumn("P2218_7_203") + " < " + innerFromResult;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_203") + "=" + innerToResult + " WHERE " + MapColumn("P2218_7_199") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (innerFromResult == innerToResult) {
                // With equal values, rows strictly above move up one and `from` takes the value
                // plus 1. If both are at 4, rows 5 and 6 become 6 and 7 and `from` becomes 5.
                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_203") + "=" + MapColumn("P2218_7_203") + "+1 WHERE " + MapColumn("P2218_7_203") + ">" + innerToResult;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_203") + "=" + (innerToResult + 1) + " WHERE " + MapColumn("P2218_7_199") + "=?";
                Command.ExecuteNonQuery();
            }
            else {
                // When `from` ranks below `to`, rows in (from's, to's] move down one and `from`
                // takes to's value, ending just after `to`.
                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_203") + "=" + MapColumn("P2218_7_203") + "-1 WHERE " + MapColumn("P2218_7_203") + "<=" + innerToResult + " AND " + MapColumn("P2218_7_203") + " > " + innerFromResult;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_203") + "=" + innerToResult + " WHERE " + MapColumn("P2218_7_199") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 固顶操作
        /// </summary>
        /// <param name="from">源位置</param>
        /// <param name="to">目标位置</param>
        public void MoveHold(int from, int to) {
            // This applies the same three-way reordering as MoveRecommend to P2218_7_204, again
            // relying on the parameter ending bound to `from`.
            if (from == to) return;
            Command.Parameters.Clear();
            Command.Parameters.Add("@P2218_7_199", MapType("P2218_7_199"));

            Command.CommandText = "SELECT " + MapColumn("P2218_7_204") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=?";
            Command.Parameters["@P2218_7_199"].Value = to;
            int innerToResult = Convert.ToInt32(Command.ExecuteScalar());

            Command.CommandText = "SELECT " + MapColumn("P2218_7_204") + " FROM " + MapTable("O2218_7") + " WHERE " + MapColumn("P2218_7_199") + "=?";
            Command.Parameters["@P2218_7_199"].Value = from;
            int innerFromResult = Convert.ToInt32(Command.ExecuteScalar());

            if (innerFromResult > innerToResult) {
                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_204") + "=" + MapColumn("P2218_7_204") + "+1 WHERE " + MapColumn("P2218_7_204") + ">=" + innerToResult + " AND " + MapColumn("P2218_7_204") + " < " + innerFromResult;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_204") + "=" + innerToResult + " WHERE " + MapColumn("P2218_7_199") + "=?";
                Command.ExecuteNonQuery();
            }
            else if (innerFromResult == innerToResult) {
                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_204") + "=" + MapColumn("P2218_7_204") + "+1 WHERE " + MapColumn("P2218_7_204") + ">" + innerToResult;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_204") + "=" + (innerToResult + 1) + " WHERE " + MapColumn("P2218_7_199") + "=?";
                Command.ExecuteNonQuery();
            }
            else {
                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_204") + "=" + MapColumn("P2218_7_204") + "-1 WHERE " + MapColumn("P2218_7_204") + "<=" + innerToResult + " AND " + MapColumn("P2218_7_204") + " > " + innerFromResult;
                Command.ExecuteNonQuery();

                Command.CommandText = "UPDATE " + MapTable("O2218_7") + " SET " + MapColumn("P2218_7_204") + "=" + innerToResult + " WHERE " + MapColumn("P2218_7_199") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 列表
        /// </summary>
        /// <param name="page">页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="condition">附加条件</param>
        /// <param name="sort">排序</param>
        /// <returns></returns>
        public DataTable List(int page, int pageSize, string condition, string sort) {
            // The result columns are keyed by the unmapped names and typed through MapCSType, so
            // callers read them by these names. Unlike Get, P2218_7_205 and P2218_7_206 are not
            // included.
            DataTable result = new DataTable();
            result.Columns.Add("P2218_7_198", MapCSType("P2218_7_198"));
            result.Columns.Add("P2218_7_199", MapCSType("P2218_7_199"));
            result.Columns.Add("P2218_7_200", MapCSType("P2218_7_200"));
            result.Columns.Add("P2218_7_201", MapCSType("P2218_7_201"));
            result.Columns.Add("P2218_7_325", MapCSType("P2218_7_325"));
            result.Columns.Add("P2218_7_202", MapCSType("P2218_7_202"));
            result.Columns.Add("P2218_7_203", MapCSType("P2218_7_203"));
            result.Columns.Add("P2218_7_204", MapCSType("P2218_7_204"));
            result.Columns.Add("P2218_7_324", MapCSType("P2218_7_324"));
            result.Columns.Add("P2218_7_319", MapCSType("P2218_7_319"));
            result.Columns.Add("P2218_7_320", MapCSType("P2218_7_320"));
            result.Columns.Add("P2218_7_321", MapCSType("P2218_7_321"));
            result.Columns.Add("P2218_7_322", MapCSType("P2218_7_322"));
            result.Columns.Add("P2218_7_323", MapCSType("P2218_7_323"));

            Command.Parameters.Clear();
            StringBuilder strWhere = new StringBuilder();
            if (!string.IsNullOrEmpty(condition)) {
                Match m = null;

                // A non-empty condition is ANDed with the language filter and wrapped in
                // parentheses. This filter uses the unmapped name P2218_7_209, while the else
                // branch maps it, and the whole clause is then handed to ParseCondition.
                strWhere.Append(" WHERE P2218_7_209 LIKE '%|" + Lang + "|%' AND ");
                strWhere.Append("(" + condition + ")");

                // The P2218_7_210 flag is rewritten to a test on P2218_7_203: "P2218_7_210=true"
                // or "=1" becomes "P2218_7_203>0", and false or 0 becomes "P2218_7_203=0". The
                // lookarounds require start, space or "(" before and space, ")" or end after, and
                // only the first occurrence is rewritten.
                m = Regex.Match(strWhere.ToString(), @"(?<=(^|\s|\())P2218_7_210\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success) {

                    // Removing and then inserting at the same index replaces only the matched text
                    // and leaves the rest of the clause in place.
                    strWhere.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        strWhere.Insert(m.Index, "P2218_7_203>0");
                    else
                        strWhere.Insert(m.Index, "P2218_7_203=0");
                }

                // The P2218_7_211 flag is rewritten the same way into a test on P2218_7_204.
                m = Regex.Match(strWhere.ToString(), @"(?<=(^|\s|\())P2218_7_211\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m.Success) {
                    strWhere.Remove(m.Index, m.Length);
                    if (m.Groups["v"].Value.ToLower() == "true" || m.Groups["v"].Value == "1")
                        strWhere.Insert(m.Index, "P2218_7_204>0");
                    else
                        strWhere.Insert(m.Index, "P2218_7_204=0");
                }

                ParseCondition(strWhere, "");
            }
            else strWhere.Append(" WHERE " + MapColumn("P2218_7_209") + " LIKE '%|" + Lang + "|%'");
            // Without a sort, rows come in P2218_7_207 ascending order, which is the order that
            // Add and Move maintain.
            if (!string.IsNullOrEmpty(sort)) sort = " ORDER BY " + ParseSort(sort, "");
            else sort = " ORDER BY " + MapColumn("P2218_7_207") + " ASC";

            StringBuilder sql = new StringBuilder("SELECT");
            // When both values are positive, TOP page*pageSize reads only up to the end of the
            // requested page; page 3 with size 10 gives TOP 30.
            if (page > 0 && pageSize > 0) sql.Append(" TOP " + (page * pageSize));
            sql.Append(" " + MapColumn("P2218_7_198"));
            sql.Append("," + MapColumn("P2218_7_199"));
            sql.Append("," + MapColumn("P2218_7_200"));
            sql.Append("," + MapColumn("P2218_7_201", Lang));
            sql.Append("," + MapColumn("P2218_7_325"));
            sql.Append("," + MapColumn("P2218_7_202", Lang));
            sql.Append("," + MapColumn("P2218_7_203"));
            sql.Append("," + MapColumn("P2218_7_204"));
            sql.Append("," + MapColumn("P2218_7_324"));
            sql.Append("," + MapColumn("P2218_7_319"));
            sql.Append("," + MapColumn("P2218_7_320"));
            sql.Append("," + MapColumn("P2218_7_321"));
            sql.Append("," + MapColumn("P2218_7_322"));
            sql.Append("," + MapColumn("P2218_7_323"));
            sql.Append(" FROM " + MapTable("O2218_7"));
            sql.Append(strWhere + sort);
            Command.CommandText = sql.ToString();

            // minIndex is the number of rows to skip, (3-1)*10 = 20 in that example, so rows 21 to
            // 30 are kept. A pageSize of -1 adds no TOP and skips nothing, so every row is
            // returned. Page 0 with size 10 gives minIndex -10, so nothing is skipped and the
            // first 10 rows are kept.
            int index = 0, count = 0, minIndex = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read()) {
                if (pageSize != -1) {
                    if (index < minIndex) {
                        index++;
                        continue;
                    }
                    else if (count == pageSize) break;
                }

                // i follows this query's SELECT order, where P2218_7_200 sits at index 2. A NULL
                // parent becomes Guid.Empty and a NULL P2218_7_321 falls back to the inner ID in
                // column 1, as in Get.
                DataRow row = result.NewRow();
                int i = 0;
                row["P2218_7_198"] = DataReader[i++];
                row["P2218_7_199"] = DataReader[i++];
                row["P2218_7_200"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
                i++;
                row["P2218_7_201"] = DataReader[i++];
                row["P2218_7_325"] = DataReader[i++];
                row["P2218_7_202"] = DataReader[i++];
                row["P2218_7_203"] = DataReader[i++];
                row["P2218_7_204"] = DataReader[i++];
                row["P2218_7_324"] = DataReader[i++];
                row["P2218_7_319"] = DataReader[i++];
                row["P2218_7_320"] = DataReader[i++];
                row["P2218_7_321"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
                i++;
                row["P2218_7_322"] = DataReader[i++];
                row["P2218_7_323"] = DataReader[i++];

                result.Rows.Add(row);
                count++;
            }
            DataReader.Close();
            return result;
        }

        /// <summary>
        /// 获取记录数
        /// </summary>
        /// <param name="condition">条件</param>
        public int GetRecordCount(string condition) {
            // This builds the same language-filtered WHERE as List, but without the P2218_7_210
            // and P2218_7_211 rewriting, so those names reach ParseCondition as written.
            Command.Parameters.Clear();
            StringBuilder sql = new StringBuilder();
            if (!string.IsNullOrEmpty(condition)) {
                sql.Append(" WHERE P2218_7_209 LIKE '%|" + Lang + "|%' AND ");
                sql.Append("(" + condition + ")");
                ParseCondition(sql, "");
            }
            else sql.Append(" WHERE " + MapColumn("P2218_7_209") + " LIKE '%|" + Lang + "|%'");
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O2218_7") + sql;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        #endregion

        #region IDalBase 成员

        /// <summary>
        /// The explicit interface property passes both get and set through to the CheckRight member
        /// this class inherits.
        /// </summary>
        bool IDalBase.CheckRight {
            get {
                return CheckRight;
            }
            set {
                CheckRight = value;
            }
        }

        #endregion
    }
}
