/*
 * Reads and writes the main records of the table MapTable("O1998_8"), sharing one inherited OleDb
 * Command and DataReader across all calls, so each method resets Command.Parameters before binding
 * its own positional ? values. Lookups translate between guid P1998_8_126 and inner id
 * P1998_8_127, and Get also accepts a P1998_8_220 value. Rows carry a |-separated language list in
 * P1998_8_150 that Add and Modify maintain and that List, GetRecordCount and GetYearList filter
 * on. With CheckRight set and HasSelfLimitation true on the current user profile, Get, Modify,
 * Delete, List and GetRecordCount also require P1998_8_137 to equal that user's ID. The order
 * columns P1998_8_140 and P1998_8_141 are numbered by Add and Modify and reordered by
 * MoveRecommend and MoveHold.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuanoRen.MovieModule.Dal;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Data;

namespace QuanoRen.MovieModule.OleDb
{
    public partial class Movie : OleDbBase, IMovie, IDalBase
    {
        /// <summary>
        /// 获得对象内部id
        /// </summary>
        /// <param name="guid">对象guid</param>
        /// <returns>内部id</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Old parameters are removed from the shared Command, and this one fills the single
            // positional ?.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_126", MapType("P1998_8_126")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1998_8_127") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_126") + "=?";
            // A miss gives null and then 0. A hit must unbox as an Int32.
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
        /// <para/>Movie对象内部id类型是<see cref="System.Int32"/>
        /// </param>
        /// <returns>对象guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // id is object and is converted by MapType's parameter type. No row gives Guid.Empty.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_8_126") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_127") + "=?";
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
        /// 根据内部id，guid或者名称获得Movie对象数据
        /// </summary>
        /// <param name="id">内部id，guid或者名称
        /// <para/>Movie对象内部id类型是<see cref="System.Int32"/>
        /// </param>
        /// <returns>Movie对象数据或者空</returns>
        public Dictionary<string, object> Get(object id)
        {
            // The SELECT list is built once and reused. The P1998_8_220 lookup and the guid or
            // inner-id lookup add different WHERE clauses to it, and the reading code at the end
            // serves both.
            var item = new Dictionary<string, object>();
            var sqlBuilder = new StringBuilder("SELECT TOP 1");
            sqlBuilder.Append(" " + MapColumn("P1998_8_126"));
            sqlBuilder.Append("," + MapColumn("P1998_8_127"));
            // The columns mapped with Lang are P1998_8_128, 156, 158, 160, 170, 132, 146, 147,
            // 162, 166 and 164. The rest use the plain mapping.
            sqlBuilder.Append("," + MapColumn("P1998_8_128", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_8_223"));
            sqlBuilder.Append("," + MapColumn("P1998_8_129"));
            sqlBuilder.Append("," + MapColumn("P1998_8_156", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_8_224"));
            sqlBuilder.Append("," + MapColumn("P1998_8_225"));
            sqlBuilder.Append("," + MapColumn("P1998_8_226"));
            sqlBuilder.Append("," + MapColumn("P1998_8_227"));
            sqlBuilder.Append("," + MapColumn("P1998_8_130"));
            sqlBuilder.Append("," + MapColumn("P1998_8_158", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_8_228"));
            sqlBuilder.Append("," + MapColumn("P1998_8_229"));
            sqlBuilder.Append("," + MapColumn("P1998_8_230"));
            sqlBuilder.Append("," + MapColumn("P1998_8_231"));
            sqlBuilder.Append("," + MapColumn("P1998_8_131"));
            sqlBuilder.Append("," + MapColumn("P1998_8_160", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_8_236"));
            sqlBuilder.Append("," + MapColumn("P1998_8_237"));
            sqlBuilder.Append("," + MapColumn("P1998_8_238"));
            sqlBuilder.Append("," + MapColumn("P1998_8_239"));
            sqlBuilder.Append("," + MapColumn("P1998_8_145"));
            sqlBuilder.Append("," + MapColumn("P1998_8_170", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_8_232"));
            sqlBuilder.Append("," + MapColumn("P1998_8_233"));
            sqlBuilder.Append("," + MapColumn("P1998_8_234"));
            sqlBuilder.Append("," + MapColumn("P1998_8_235"));
            sqlBuilder.Append("," + MapColumn("P1998_8_171"));
            sqlBuilder.Append("," + MapColumn("P1998_8_132", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_8_133"));
            sqlBuilder.Append("," + MapColumn("P1998_8_134"));
            sqlBuilder.Append("," + MapColumn("P1998_8_146", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_8_147", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_8_167"));
            sqlBuilder.Append("," + MapColumn("P1998_8_137"));
            sqlBuilder.Append("," + MapColumn("P1998_8_135"));
            sqlBuilder.Append("," + MapColumn("P1998_8_168"));
            sqlBuilder.Append("," + MapColumn("P1998_8_138"));
            sqlBuilder.Append("," + MapColumn("P1998_8_136"));
            sqlBuilder.Append("," + MapColumn("P1998_8_139"));
            sqlBuilder.Append("," + MapColumn("P1998_8_140"));
            sqlBuilder.Append("," + MapColumn("P1998_8_141"));
            sqlBuilder.Append("," + MapColumn("P1998_8_142"));
            sqlBuilder.Append("," + MapColumn("P1998_8_143"));
            sqlBuilder.Append("," + MapColumn("P1998_8_144"));
            sqlBuilder.Append("," + MapColumn("P1998_8_148"));
            sqlBuilder.Append("," + MapColumn("P1998_8_149"));
            sqlBuilder.Append("," + MapColumn("P1998_8_162", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_8_248"));
            sqlBuilder.Append("," + MapColumn("P1998_8_249"));
            sqlBuilder.Append("," + MapColumn("P1998_8_250"));
            sqlBuilder.Append("," + MapColumn("P1998_8_251"));
            sqlBuilder.Append("," + MapColumn("P1998_8_166", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_8_240"));
            sqlBuilder.Append("," + MapColumn("P1998_8_241"));
            sqlBuilder.Append("," + MapColumn("P1998_8_242"));
            sqlBuilder.Append("," + MapColumn("P1998_8_243"));
            sqlBuilder.Append("," + MapColumn("P1998_8_164", Lang));
            sqlBuilder.Append("," + MapColumn("P1998_8_244"));
            sqlBuilder.Append("," + MapColumn("P1998_8_245"));
            sqlBuilder.Append("," + MapColumn("P1998_8_246"));
            sqlBuilder.Append("," + MapColumn("P1998_8_247"));
            sqlBuilder.Append("," + MapColumn("P1998_8_218"));
            sqlBuilder.Append("," + MapColumn("P1998_8_219"));
            sqlBuilder.Append("," + MapColumn("P1998_8_220"));
            sqlBuilder.Append("," + MapColumn("P1998_8_221"));
            sqlBuilder.Append("," + MapColumn("P1998_8_222"));
            sqlBuilder.Append(" FROM " + MapTable("O1998_8"));
            // foundByName records whether the P1998_8_220 lookup already left an open reader with
            // a row. If it did, the second lookup is skipped and the Read below uses that reader.
            bool foundByName = false;
            // A string is first tried as a P1998_8_220 value, and only then as a guid or an inner
            // id.
            if (id is string)
            {
                // The WHERE clause is added to a copy of the text rather than appended to
                // sqlBuilder, so the builder stays free of a WHERE and can take a different one if
                // this lookup misses.
                Command.CommandText = sqlBuilder + " WHERE " + MapColumn("P1998_8_220") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_8_220", MapType("P1998_8_220")).Value = id;
                // The same owner limit as the guid and inner-id path: with HasSelfLimitation true,
                // P1998_8_137 must equal the user's ID, and its parameter follows the P1998_8_220
                // one to match the ? order.
                if (CheckRight)
                {
                    Dictionary<string, string> myProfile = Manager.User;
                    if (myProfile != null && Convert.ToBoolean(myProfile["HasSelfLimitation"]))
                    {
                        Command.CommandText += " AND " + MapColumn("P1998_8_137") + "=?";
                        Command.Parameters.Add("@P1998_8_137", MapType("P1998_8_137")).Value = new Guid(myProfile["ID"]);
                    }
                }
                // On a hit the reader is left open for the shared Read at the end. On a miss it is
                // closed just below before any new command runs.
                DataReader = Command.ExecuteReader();
                foundByName = DataReader.HasRows;
                if (!foundByName)
                {
                    DataReader.Close();
                    // Text shaped like a guid, with or without braces and hyphens, is turned into
                    // a Guid. Text made only of digits stays a string and is later bound to the
                    // inner id. Anything else returns null, so "abc" gives null, while "42" is
                    // looked up as inner id 42.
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
            // Runs for non-string ids, and for strings that missed by P1998_8_220 and were not
            // rejected above.
            if (!foundByName)
            {
                // A Guid, including one just parsed from text, searches P1998_8_126. Everything
                // else is bound to the inner id P1998_8_127.
                if (id is Guid)
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_8_126") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_8_126", MapType("P1998_8_126")).Value = id;
                }
                else
                {
                    sqlBuilder.Append(" WHERE " + MapColumn("P1998_8_127") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
                }
                // The owner parameter follows the id parameter, matching the order of the ?
                // placeholders in the WHERE clause.
                if (CheckRight)
                {
                    Dictionary<string, string> myProfile = Manager.User;
                    if (myProfile != null && Convert.ToBoolean(myProfile["HasSelfLimitation"]))
                    {
                        sqlBuilder.Append(" AND " + MapColumn("P1998_8_137") + "=?");
                        Command.Parameters.Add("@P1998_8_137", MapType("P1998_8_137")).Value = new Guid(myProfile["ID"]);
                    }
                }
                Command.CommandText = sqlBuilder.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // One Read serves both paths. TOP 1 means there is at most one row to read.
            DataReader.Read();
            int i = 0;
            item["P1998_8_126"] = DataReader[i++];
            item["P1998_8_127"] = DataReader[i++];
            item["P1998_8_128"] = DataReader[i++];
            item["P1998_8_223"] = DataReader[i++];
            // P1998_8_129, 130, 131, 145, 137 and 138 turn DBNull into Guid.Empty, so callers can
            // cast them to Guid without checking. The other values are stored as read, DBNull
            // included.
            item["P1998_8_129"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_8_156"] = DataReader[i++];
            item["P1998_8_224"] = DataReader[i++];
            item["P1998_8_225"] = DataReader[i++];
            item["P1998_8_226"] = DataReader[i++];
            item["P1998_8_227"] = DataReader[i++];
            item["P1998_8_130"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_8_158"] = DataReader[i++];
            item["P1998_8_228"] = DataReader[i++];
            item["P1998_8_229"] = DataReader[i++];
            item["P1998_8_230"] = DataReader[i++];
            item["P1998_8_231"] = DataReader[i++];
            item["P1998_8_131"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_8_160"] = DataReader[i++];
            item["P1998_8_236"] = DataReader[i++];
            item["P1998_8_237"] = DataReader[i++];
            item["P1998_8_238"] = DataReader[i++];
            item["P1998_8_239"] = DataReader[i++];
            item["P1998_8_145"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_8_170"] = DataReader[i++];
            item["P1998_8_232"] = DataReader[i++];
            item["P1998_8_233"] = DataReader[i++];
            item["P1998_8_234"] = DataReader[i++];
            item["P1998_8_235"] = DataReader[i++];
            item["P1998_8_171"] = DataReader[i++];
            item["P1998_8_132"] = DataReader[i++];
            item["P1998_8_133"] = DataReader[i++];
            item["P1998_8_134"] = DataReader[i++];
            item["P1998_8_146"] = DataReader[i++];
            item["P1998_8_147"] = DataReader[i++];
            item["P1998_8_167"] = DataReader[i++];
            item["P1998_8_137"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_8_135"] = DataReader[i++];
            item["P1998_8_168"] = DataReader[i++];
            item["P1998_8_138"] = DataReader[i] == DBNull.Value ? Guid.Empty : DataReader[i];
            i++;
            item["P1998_8_136"] = DataReader[i++];
            item["P1998_8_139"] = DataReader[i++];
            item["P1998_8_140"] = DataReader[i++];
            item["P1998_8_141"] = DataReader[i++];
            item["P1998_8_142"] = DataReader[i++];
            item["P1998_8_143"] = DataReader[i++];
            item["P1998_8_144"] = DataReader[i++];
            item["P1998_8_148"] = DataReader[i++];
            item["P1998_8_149"] = DataReader[i++];
            item["P1998_8_162"] = DataReader[i++];
            item["P1998_8_248"] = DataReader[i++];
            item["P1998_8_249"] = DataReader[i++];
            item["P1998_8_250"] = DataReader[i++];
            item["P1998_8_251"] = DataReader[i++];
            item["P1998_8_166"] = DataReader[i++];
            item["P1998_8_240"] = DataReader[i++];
            item["P1998_8_241"] = DataReader[i++];
            item["P1998_8_242"] = DataReader[i++];
            item["P1998_8_243"] = DataReader[i++];
            item["P1998_8_164"] = DataReader[i++];
            item["P1998_8_244"] = DataReader[i++];
            item["P1998_8_245"] = DataReader[i++];
            item["P1998_8_246"] = DataReader[i++];
            item["P1998_8_247"] = DataReader[i++];
            item["P1998_8_218"] = DataReader[i++];
            item["P1998_8_219"] = DataReader[i++];
            // With no P1998_8_220 value, the inner id at index 1 is stored instead. For example, a
            // row with an empty P1998_8_220 and inner id 42 returns 42 under P1998_8_220.
            item["P1998_8_220"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            i++;
            item["P1998_8_221"] = DataReader[i++];
            item["P1998_8_222"] = DataReader[i++];
            DataReader.Close();
            return item;
        }

        /// <summary>
        /// 添加Movie对象
        /// </summary>
        /// <param name="item">对象数据</param>
        public void Add(Dictionary<string, object> item)
        {
            // Changes the caller's dictionary: the language list is added, and the P1998_8_151 and
            // P1998_8_152 flags are replaced by numbers before the INSERT.
            Command.Parameters.Clear();
            // Lang "en" stores "|en|". Dictionary.Add throws ArgumentException if item already
            // contains P1998_8_150.
            item.Add("P1998_8_150", "|" + Lang + "|");
            // P1998_8_151 is a flag, not a column. True gives P1998_8_140 the next number (MAX +
            // 1), false gives 0, and the flag key is removed so it is not inserted. For example, a
            // current maximum of 5 makes the new row 6.
            if (item.ContainsKey("P1998_8_151"))
            {
                if (Convert.ToBoolean(item["P1998_8_151"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_8_140") + ") + 1 FROM " + MapTable("O1998_8");
                    object serialNumberObject = Command.ExecuteScalar();
                    // MAX over an empty table or an all-NULL column is NULL, and NULL + 1 stays
                    // NULL. It arrives here as DBNull, so numbering starts at 1.
                    if (serialNumberObject == System.DBNull.Value)
                    {
                        item["P1998_8_140"] = 1;
                    }
                    else
                    {
                        item["P1998_8_140"] = serialNumberObject;
                    }
                }
                else
                {
                    item["P1998_8_140"] = 0;
                }
                // Removing the flag keeps it out of the column list that PrepareParameters builds.
                item.Remove("P1998_8_151");
            }
            // The same handling as for P1998_8_151, applied to the P1998_8_152 flag and the
            // P1998_8_141 number.
            if (item.ContainsKey("P1998_8_152"))
            {
                if (Convert.ToBoolean(item["P1998_8_152"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_8_141") + ") + 1 FROM " + MapTable("O1998_8");
                    object serialNumberObject = Command.ExecuteScalar();
                    if (serialNumberObject == System.DBNull.Value)
                    {
                        item["P1998_8_141"] = 1;
                    }
                    else
                    {
                        item["P1998_8_141"] = serialNumberObject;
                    }
                }
                else
                {
                    item["P1998_8_141"] = 0;
                }
                item.Remove("P1998_8_152");
            }
            var namesBuilder = new StringBuilder();
            var valuesBuilder = new StringBuilder();
            // Parameters are cleared once at the top, and the MAX queries add none, so the INSERT
            // carries only what PrepareParameters adds for item.
            PrepareParameters(namesBuilder, valuesBuilder, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1998_8") + "(" + namesBuilder + ") VALUES(" + valuesBuilder + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 修改带有指定内部id的Movie对象
        /// </summary>
        /// <param name="id">内部id
        /// <para/>Movie对象内部id类型是<see cref="System.Int32"/>
        /// </param>
        /// <param name="changes">改变的对象数据</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The stored language list is read first so this edit also records the current Lang.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_8_150") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_127") + "=?";
            string languages = Convert.ToString(Command.ExecuteScalar());
            // For example, a stored "|zh|" with Lang "en" becomes "|zh|en|". A list that already
            // contains "|en|" is unchanged. changes.Add throws ArgumentException if changes
            // already has P1998_8_150.
            if (!languages.Contains("|" + Lang + "|"))
            {
                changes.Add("P1998_8_150", languages + Lang + "|");
            }
            // A true flag assigns MAX + 1 even when this row already has a number, so the row
            // moves to the end. For example, a row at 3 in a table whose maximum is 5 becomes 6.
            // False sets the number to 0.
            if (changes.ContainsKey("P1998_8_151"))
            {
                if (Convert.ToBoolean(changes["P1998_8_151"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_8_140") + ") + 1 FROM " + MapTable("O1998_8");
                    object serialNumberObject = Command.ExecuteScalar();
                    if (serialNumberObject == System.DBNull.Value)
                    {
                        changes["P1998_8_140"] = 1;
                    }
                    else
                    {
                        changes["P1998_8_140"] = serialNumberObject;
                    }
                }
                else
                {
                    changes["P1998_8_140"] = 0;
                }
                changes.Remove("P1998_8_151");
            }
            if (changes.ContainsKey("P1998_8_152"))
            {
                if (Convert.ToBoolean(changes["P1998_8_152"]))
                {
                    Command.CommandText = "SELECT MAX(" + MapColumn("P1998_8_141") + ") + 1 FROM " + MapTable("O1998_8");
                    object serialNumberObject = Command.ExecuteScalar();
                    if (serialNumberObject == System.DBNull.Value)
                    {
                        changes["P1998_8_141"] = 1;
                    }
                    else
                    {
                        changes["P1998_8_141"] = serialNumberObject;
                    }
                }
                else
                {
                    changes["P1998_8_141"] = 0;
                }
                changes.Remove("P1998_8_152");
            }
            var sqlBuilder = new StringBuilder("UPDATE " + MapTable("O1998_8") + " SET ");

            // Clearing removes the id parameter used by the language SELECT, so the SET parameters
            // come first. The id and owner parameters are then added in the order of the WHERE
            // placeholders.
            Command.Parameters.Clear();
            PrepareParameters(sqlBuilder, changes);

            // The order of the ? values is SET values, then id, then the optional owner ID.
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
            sqlBuilder.Append(" WHERE " + MapColumn("P1998_8_127") + "=?");
            // With the owner limit on, a row belonging to another user is simply not updated, and
            // no error is raised.
            if (CheckRight)
            {
                Dictionary<string, string> myProfile = Manager.User;
                if (myProfile != null && Convert.ToBoolean(myProfile["HasSelfLimitation"]))
                {
                    sqlBuilder.Append(" AND " + MapColumn("P1998_8_137") + "=?");
                    Command.Parameters.Add("@P1998_8_137", MapType("P1998_8_137")).Value = new Guid(myProfile["ID"]);
                }
            }
            Command.CommandText = sqlBuilder.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除带有指定内部id的Movie对象
        /// </summary>
        /// <param name="id">内部id
        /// <para/>Movie对象内部id类型是<see cref="System.Int32"/>
        /// </param>
        public void Delete(int id)
        {
            // The id parameter is added before the optional owner parameter, matching the order of
            // the ? placeholders in the text.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
            var sqlBuilder = new StringBuilder("DELETE FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_127") + "=?");
            // With HasSelfLimitation true, only a row whose P1998_8_137 equals the user's ID can
            // be deleted. Otherwise nothing is removed.
            if (CheckRight)
            {
                Dictionary<string, string> myProfile = Manager.User;
                if (myProfile != null && Convert.ToBoolean(myProfile["HasSelfLimitation"]))
                {
                    sqlBuilder.Append(" AND " + MapColumn("P1998_8_137") + "=?");
                    Command.Parameters.Add("@P1998_8_137", MapType("P1998_8_137")).Value = new Guid(myProfile["ID"]);
                }
            }
            Command.CommandText = sqlBuilder.ToString();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 移动推荐级别
        /// </summary>
        /// <param name="from">移动开始内部id</param>
        /// <param name="to">移动到达内部id</param>
        public void MoveRecommend(int from, int to)
        {
            // Moves row from to row to's P1998_8_140 number and shifts the rows in between by one.
            // Equal ids change nothing.
            if (from == to)
            {
                return;
            }
            Command.Parameters.Clear();
            // One parameter is reused for both reads. Its value ends up as from, so the final
            // UPDATE's WHERE ? targets the row being moved.
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127"));
            Command.CommandText = "SELECT " + MapColumn("P1998_8_140") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_127") + "=?";
            Command.Parameters["@P1998_8_127"].Value = to;
            // Convert.ToInt32 turns a missing row (null) into 0, and that 0 then takes part in the
            // shifting below.
            int to_serialNumber = System.Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P1998_8_140") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_127") + "=?";
            Command.Parameters["@P1998_8_127"].Value = from;
            int from_serialNumber = System.Convert.ToInt32(Command.ExecuteScalar());
            // Moving up: with from at 5 and to at 2, rows numbered 2, 3 and 4 become 3, 4 and 5,
            // and the moved row takes 2.
            if (from_serialNumber > to_serialNumber)
            {
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_140") + "=" + MapColumn("P1998_8_140") + "+1 WHERE "
                    + MapColumn("P1998_8_140") + ">=" + to_serialNumber + " AND " + MapColumn("P1998_8_140") + " < " + from_serialNumber;
                Command.ExecuteNonQuery();
                // The target number is written into the SQL text as an integer. Only the id comes
                // from the parameter, still holding from.
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_140") + "=" + to_serialNumber + " WHERE "
                    + MapColumn("P1998_8_127") + "=?";
                Command.ExecuteNonQuery();
                return;
            }
            else if (from_serialNumber == to_serialNumber)
            {
                // Equal numbers: every other row numbered at or above the shared value moves up by
                // one, and the moved row keeps it. With both at 3, a row at 3 becomes 4 and one at
                // 7 becomes 8.
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_140") + "=" + MapColumn("P1998_8_140") + "+1 WHERE "
                    + MapColumn("P1998_8_140") + ">=" + to_serialNumber + " AND " + MapColumn("P1998_8_127") + "<>?";
                Command.ExecuteNonQuery();
                return;
            }
            else
            {
                // Moving down: with from at 2 and to at 5, rows numbered 3, 4 and 5 become 2, 3
                // and 4, and the moved row takes 5.
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_140") + "=" + MapColumn("P1998_8_140") + "-1 WHERE "
                    + MapColumn("P1998_8_140") + "<=" + to_serialNumber + " AND " + MapColumn("P1998_8_140") + " > " + from_serialNumber;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_140") + "=" + to_serialNumber + " WHERE "
                    + MapColumn("P1998_8_127") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 移动精品级别
        /// </summary>
        /// <param name="from">移动开始内部id</param>
        /// <param name="to">移动到达内部id</param>
        public void MoveHold(int from, int to)
        {
            // The same algorithm as MoveRecommend, applied to P1998_8_141. The single parameter
            // again ends holding from for the final UPDATE.
            if (from == to)
            {
                return;
            }
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127"));
            Command.CommandText = "SELECT " + MapColumn("P1998_8_141") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_127") + "=?";
            Command.Parameters["@P1998_8_127"].Value = to;
            int to_serialNumber = System.Convert.ToInt32(Command.ExecuteScalar());
            Command.CommandText = "SELECT " + MapColumn("P1998_8_141") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_127") + "=?";
            Command.Parameters["@P1998_8_127"].Value = from;
            int from_serialNumber = System.Convert.ToInt32(Command.ExecuteScalar());
            // With from at 6 and to at 1, rows 1 to 5 move up by one and the moved row takes 1.
            if (from_serialNumber > to_serialNumber)
            {
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_141") + "=" + MapColumn("P1998_8_141") + "+1 WHERE "
                    + MapColumn("P1998_8_141") + ">=" + to_serialNumber + " AND " + MapColumn("P1998_8_141") + " < " + from_serialNumber;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_141") + "=" + to_serialNumber + " WHERE "
                    + MapColumn("P1998_8_127") + "=?";
                Command.ExecuteNonQuery();
                return;
            }
            else if (from_serialNumber == to_serialNumber)
            {
                // With equal numbers, the other rows at or above that number move up, and the
                // moved row keeps its place.
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_141") + "=" + MapColumn("P1998_8_141") + "+1 WHERE "
                    + MapColumn("P1998_8_141") + ">=" + to_serialNumber + " AND " + MapColumn("P1998_8_127") + "<>?";
                Command.ExecuteNonQuery();
                return;
            }
            else
            {
                // With from at 1 and to at 4, rows 2 to 4 move down and the moved row takes 4.
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_141") + "=" + MapColumn("P1998_8_141") + "-1 WHERE "
                    + MapColumn("P1998_8_141") + "<=" + to_serialNumber + " AND " + MapColumn("P1998_8_141") + " > " + from_serialNumber;
                Command.ExecuteNonQuery();
                Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_141") + "=" + to_serialNumber + " WHERE "
                    + MapColumn("P1998_8_127") + "=?";
                Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 遍历Movie对象列表
        /// </summary>
        /// <param name="page">起始页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="condition">条件表达式</param>
        /// <param name="sort">排序表达式</param>
        /// <returns>Movie对象数据列表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The result columns match the SELECT below position by position. Unlike Get, List
            // leaves out P1998_8_140, P1998_8_141, P1998_8_146, P1998_8_147, P1998_8_148 and
            // P1998_8_149, and reads P1998_8_134 before P1998_8_133.
            var objects = new DataTable();
            objects.Columns.Add("P1998_8_126", MapCSType("P1998_8_126"));
            objects.Columns.Add("P1998_8_127", MapCSType("P1998_8_127"));
            objects.Columns.Add("P1998_8_128", MapCSType("P1998_8_128"));
            objects.Columns.Add("P1998_8_223", MapCSType("P1998_8_223"));
            objects.Columns.Add("P1998_8_129", MapCSType("P1998_8_129"));
            objects.Columns.Add("P1998_8_156", MapCSType("P1998_8_156"));
            objects.Columns.Add("P1998_8_224", MapCSType("P1998_8_224"));
            objects.Columns.Add("P1998_8_225", MapCSType("P1998_8_225"));
            objects.Columns.Add("P1998_8_226", MapCSType("P1998_8_226"));
            objects.Columns.Add("P1998_8_227", MapCSType("P1998_8_227"));
            objects.Columns.Add("P1998_8_130", MapCSType("P1998_8_130"));
            objects.Columns.Add("P1998_8_158", MapCSType("P1998_8_158"));
            objects.Columns.Add("P1998_8_228", MapCSType("P1998_8_228"));
            objects.Columns.Add("P1998_8_229", MapCSType("P1998_8_229"));
            objects.Columns.Add("P1998_8_230", MapCSType("P1998_8_230"));
            objects.Columns.Add("P1998_8_231", MapCSType("P1998_8_231"));
            objects.Columns.Add("P1998_8_131", MapCSType("P1998_8_131"));
            objects.Columns.Add("P1998_8_160", MapCSType("P1998_8_160"));
            objects.Columns.Add("P1998_8_236", MapCSType("P1998_8_236"));
            objects.Columns.Add("P1998_8_237", MapCSType("P1998_8_237"));
            objects.Columns.Add("P1998_8_238", MapCSType("P1998_8_238"));
            objects.Columns.Add("P1998_8_239", MapCSType("P1998_8_239"));
            objects.Columns.Add("P1998_8_145", MapCSType("P1998_8_145"));
            objects.Columns.Add("P1998_8_170", MapCSType("P1998_8_170"));
            objects.Columns.Add("P1998_8_232", MapCSType("P1998_8_232"));
            objects.Columns.Add("P1998_8_233", MapCSType("P1998_8_233"));
            objects.Columns.Add("P1998_8_234", MapCSType("P1998_8_234"));
            objects.Columns.Add("P1998_8_235", MapCSType("P1998_8_235"));
            objects.Columns.Add("P1998_8_171", MapCSType("P1998_8_171"));
            objects.Columns.Add("P1998_8_132", MapCSType("P1998_8_132"));
            objects.Columns.Add("P1998_8_167", MapCSType("P1998_8_167"));
            objects.Columns.Add("P1998_8_137", MapCSType("P1998_8_137"));
            objects.Columns.Add("P1998_8_135", MapCSType("P1998_8_135"));
            objects.Columns.Add("P1998_8_168", MapCSType("P1998_8_168"));
            objects.Columns.Add("P1998_8_138", MapCSType("P1998_8_138"));
            objects.Columns.Add("P1998_8_136", MapCSType("P1998_8_136"));
            objects.Columns.Add("P1998_8_139", MapCSType("P1998_8_139"));
            objects.Columns.Add("P1998_8_142", MapCSType("P1998_8_142"));
            objects.Columns.Add("P1998_8_143", MapCSType("P1998_8_143"));
            objects.Columns.Add("P1998_8_144", MapCSType("P1998_8_144"));
            objects.Columns.Add("P1998_8_134", MapCSType("P1998_8_134"));
            objects.Columns.Add("P1998_8_133", MapCSType("P1998_8_133"));
            objects.Columns.Add("P1998_8_162", MapCSType("P1998_8_162"));
            objects.Columns.Add("P1998_8_248", MapCSType("P1998_8_248"));
            objects.Columns.Add("P1998_8_249", MapCSType("P1998_8_249"));
            objects.Columns.Add("P1998_8_250", MapCSType("P1998_8_250"));
            objects.Columns.Add("P1998_8_251", MapCSType("P1998_8_251"));
            objects.Columns.Add("P1998_8_166", MapCSType("P1998_8_166"));
            objects.Columns.Add("P1998_8_240", MapCSType("P1998_8_240"));
            objects.Columns.Add("P1998_8_241", MapCSType("P1998_8_241"));
            objects.Columns.Add("P1998_8_242", MapCSType("P1998_8_242"));
            objects.Columns.Add("P1998_8_243", MapCSType("P1998_8_243"));
            objects.Columns.Add("P1998_8_164", MapCSType("P1998_8_164"));
            objects.Columns.Add("P1998_8_244", MapCSType("P1998_8_244"));
            objects.Columns.Add("P1998_8_245", MapCSType("P1998_8_245"));
            objects.Columns.Add("P1998_8_246", MapCSType("P1998_8_246"));
            objects.Columns.Add("P1998_8_247", MapCSType("P1998_8_247"));
            objects.Columns.Add("P1998_8_218", MapCSType("P1998_8_218"));
            objects.Columns.Add("P1998_8_219", MapCSType("P1998_8_219"));
            objects.Columns.Add("P1998_8_220", MapCSType("P1998_8_220"));
            objects.Columns.Add("P1998_8_221", MapCSType("P1998_8_221"));
            objects.Columns.Add("P1998_8_222", MapCSType("P1998_8_222"));
            Command.Parameters.Clear();
            #region 解析条件表达式
            // Each join added below contributes one "(" here and one ")" after its ON clause,
            // giving the nested joins in a FROM clause that OleDb's Access SQL expects.
            string linksToCategoryTableTempName = string.Empty;
            string innerJoinsStatement = string.Empty;
            var condition1 = new StringBuilder();

            if (!string.IsNullOrEmpty(condition))
            {
                Match m1 = null;
                // The language test uses the bare key P1998_8_150 and goes through ParseCondition
                // along with the caller's text. The caller's condition is wrapped in parentheses
                // so that an OR inside it cannot escape this AND.
                condition1.Append(" WHERE P1998_8_150 LIKE '%|" + Lang + "|%' AND ");
                condition1.Append("(" + condition + ")");
                // P1998_8_151 is not a column. A test such as "P1998_8_151 = true" is swapped for
                // a test on P1998_8_140. The lookarounds require the key to stand after a start, a
                // space or "(" and before a space, ")" or the end, so "XP1998_8_151=1" is not
                // matched.
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_8_151\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    condition1.Remove(m1.Index, m1.Length);
                    // "TRUE" or "1" becomes P1998_8_140>0, and "false" or "0" becomes
                    // P1998_8_140=0. Regex.Match replaces only the first such test.
                    if (m1.Groups["v"].Value.ToLower() == "true" || m1.Groups["v"].Value == "1")
                    {
                        condition1.Insert(m1.Index, "P1998_8_140>0");
                    }
                    else
                    {
                        condition1.Insert(m1.Index, "P1998_8_140=0");
                    }
                }
                // The same rewrite for P1998_8_152, which becomes a test on P1998_8_141.
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_8_152\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    condition1.Remove(m1.Index, m1.Length);
                    if (m1.Groups["v"].Value.ToLower() == "true" || m1.Groups["v"].Value == "1")
                    {
                        condition1.Insert(m1.Index, "P1998_8_141>0");
                    }
                    else
                    {
                        condition1.Insert(m1.Index, "P1998_8_141=0");
                    }
                }

                // The rewrites above run first, so their inserted tests go through ParseCondition
                // with the alias m together with the rest of the condition.
                ParseCondition(condition1, "m");

                // A P1998_8_154 test, searched for after ParseCondition, takes either a number or
                // a guid with optional braces or quotes. It becomes a join to O1998_2 plus a test
                // on that table. Only the first occurrence is handled.
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_8_154\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    condition1.Remove(m1.Index, m1.Length);
                    object categoryInnerID = null;
                    // A number is used as the inner id directly. A guid is first resolved to the
                    // inner id P1998_2_15 with a separate query.
                    if (m1.Groups["InnerID"].Success)
                    {
                        categoryInnerID = m1.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string guidString_1 = m1.Groups["Guid"].Value;
                        // A bare guid is wrapped in braces, so xxxxxxxx-… becomes {xxxxxxxx-…}.
                        // Text starting with { or ' is kept as matched.
                        if (!guidString_1.StartsWith("{") && !guidString_1.StartsWith("'"))
                        {
                            guidString_1 = "{" + guidString_1 + "}";
                        }
                        // This runs on the shared Command before the final query. Its text is
                        // replaced later, and no parameter is bound here.
                        Command.CommandText = "SELECT " + MapColumn("P1998_2_15") + " FROM " + MapTable("O1998_2") + " WHERE " + MapColumn("P1998_2_14") + "=" + guidString_1;
                        categoryInnerID = Command.ExecuteScalar();
                    }
                    // With both the P1998_8_154 and P1998_8_153 joins, the FROM clause reads
                    // "((O1998_8 AS m INNER JOIN … AS r ON …) INNER JOIN … AS mc ON …)", using the
                    // mapped names.
                    linksToCategoryTableTempName += "(";
                    innerJoinsStatement += " INNER JOIN " + MapTable("O1998_2") + " AS r ON r." + MapColumn("P1998_2_14") + "=m." + MapColumn("P1998_8_130") + ")";
                    // Matches the row itself or any row whose P1998_2_19 ends with ".id" or
                    // contains ".id.". With id 12, the values "1.12" and "1.12.30" match but
                    // "1.120" does not.
                    condition1.Insert(m1.Index, "(r." + MapColumn("P1998_2_15") + "=" + categoryInnerID + " OR r." + MapColumn("P1998_2_19") + " LIKE '%." + categoryInnerID + "' OR r." + MapColumn("P1998_2_19") + " LIKE '%." + categoryInnerID + ".%')");
                }
                // The same handling for P1998_8_153, resolved against O1998_7 through P1998_7_75
                // and joined on m.P1998_8_129.
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_8_153\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    condition1.Remove(m1.Index, m1.Length);
                    object subjectInnerID = null;
                    if (m1.Groups["InnerID"].Success)
                    {
                        subjectInnerID = m1.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string guidString_1 = m1.Groups["Guid"].Value;
                        if (!guidString_1.StartsWith("{") && !guidString_1.StartsWith("'"))
                        {
                            guidString_1 = "{" + guidString_1 + "}";
                        }
                        Command.CommandText = "SELECT " + MapColumn("P1998_7_75") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_74") + "=" + guidString_1;
                        subjectInnerID = Command.ExecuteScalar();
                    }
                    linksToCategoryTableTempName += "(";
                    // The alias mc refers to O1998_7 joined on m.P1998_8_129, and its dot test
                    // uses P1998_7_84.
                    innerJoinsStatement += " INNER JOIN " + MapTable("O1998_7") + " AS mc ON mc." + MapColumn("P1998_7_74") + "=m." + MapColumn("P1998_8_129") + ")";
                    condition1.Insert(m1.Index, "(mc." + MapColumn("P1998_7_75") + "=" + subjectInnerID + " OR mc." + MapColumn("P1998_7_84") + " LIKE '%." + subjectInnerID + "' OR mc." + MapColumn("P1998_7_84") + " LIKE '%." + subjectInnerID + ".%')");
                }

            }
            else
            {
                // With no caller condition, only the language filter is applied, written with the
                // m alias and the mapped column.
                condition1.Append(" WHERE m." + MapColumn("P1998_8_150") + " LIKE '%|" + Lang + "|%'");
            }
            #region 限制只能获得自己的数据
            // The owner test is added after ParseCondition and is prefixed with m. directly. Its
            // parameter is the only one this method binds.
            if (CheckRight)
            {
                Dictionary<string, string> myProfile1 = Manager.User;
                if (myProfile1 != null && Convert.ToBoolean(myProfile1["HasSelfLimitation"]))
                {
                    if (condition1.Length > 0)
                    {
                        condition1.Append(" AND ");
                    }
                    condition1.Append("m." + MapColumn("P1998_8_137") + "=?");
                    Command.Parameters.Add("@P1998_8_137", MapType("P1998_8_137")).Value = new Guid(myProfile1["ID"]);
                }
            }
            #endregion
            // The default order is descending m.P1998_8_127.
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "m");
            }
            else
            {
                sort = " ORDER BY m." + MapColumn("P1998_8_127") + " DESC";
            }
            #endregion
            var sqlBuilder = new StringBuilder("SELECT");
            // TOP page * pageSize, then skip (page - 1) * pageSize rows. For example, page 2 with
            // pageSize 25 gives TOP 50, skips 25 and keeps 25.
            if (page > 0 && pageSize > 0)
            {
                sqlBuilder.Append(" TOP " + page * pageSize);
            }
            sqlBuilder.Append(" " + "m." + MapColumn("P1998_8_126"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_127"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_128", Lang));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_223"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_129"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_156", Lang));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_224"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_225"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_226"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_227"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_130"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_158", Lang));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_228"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_229"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_230"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_231"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_131"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_160", Lang));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_236"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_237"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_238"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_239"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_145"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_170", Lang));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_232"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_233"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_234"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_235"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_171"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_132", Lang));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_167"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_137"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_135"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_168"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_138"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_136"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_139"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_142"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_143"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_144"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_134"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_133"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_162", Lang));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_248"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_249"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_250"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_251"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_166", Lang));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_240"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_241"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_242"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_243"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_164", Lang));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_244"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_245"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_246"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_247"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_218"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_219"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_220"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_221"));
            sqlBuilder.Append("," + "m." + MapColumn("P1998_8_222"));
            // The opening parentheses collected above must come before the table name, and the
            // joins, each closed with ")", follow it.
            sqlBuilder.Append(" FROM " + linksToCategoryTableTempName + MapTable("O1998_8") + " AS m");
            sqlBuilder.Append(innerJoinsStatement + condition1 + sort);
            Command.CommandText = sqlBuilder.ToString();
            int counter = 0, pageCounter = 0;
            // A page or pageSize of -1 keeps every row. Page 0 gives a negative start and keeps
            // the first pageSize rows.
            int start_recordIndex = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                #region 推动记录指针至当前记录
                // Unlike the other list methods, this one also turns off paging when page is -1,
                // not only when pageSize is -1.
                if (page != -1 && pageSize != -1)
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
                item["P1998_8_126"] = DataReader[columnIndex++];
                item["P1998_8_127"] = DataReader[columnIndex++];
                item["P1998_8_128"] = DataReader[columnIndex++];
                item["P1998_8_223"] = DataReader[columnIndex++];
                // The same Guid.Empty replacement for DBNull as in Get, for the same six guid
                // columns.
                item["P1998_8_129"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                columnIndex++;
                item["P1998_8_156"] = DataReader[columnIndex++];
                item["P1998_8_224"] = DataReader[columnIndex++];
                item["P1998_8_225"] = DataReader[columnIndex++];
                item["P1998_8_226"] = DataReader[columnIndex++];
                item["P1998_8_227"] = DataReader[columnIndex++];
                item["P1998_8_130"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                columnIndex++;
                item["P1998_8_158"] = DataReader[columnIndex++];
                item["P1998_8_228"] = DataReader[columnIndex++];
                item["P1998_8_229"] = DataReader[columnIndex++];
                item["P1998_8_230"] = DataReader[columnIndex++];
                item["P1998_8_231"] = DataReader[columnIndex++];
                item["P1998_8_131"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                columnIndex++;
                item["P1998_8_160"] = DataReader[columnIndex++];
                item["P1998_8_236"] = DataReader[columnIndex++];
                item["P1998_8_237"] = DataReader[columnIndex++];
                item["P1998_8_238"] = DataReader[columnIndex++];
                item["P1998_8_239"] = DataReader[columnIndex++];
                item["P1998_8_145"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                columnIndex++;
                item["P1998_8_170"] = DataReader[columnIndex++];
                item["P1998_8_232"] = DataReader[columnIndex++];
                item["P1998_8_233"] = DataReader[columnIndex++];
                item["P1998_8_234"] = DataReader[columnIndex++];
                item["P1998_8_235"] = DataReader[columnIndex++];
                item["P1998_8_171"] = DataReader[columnIndex++];
                item["P1998_8_132"] = DataReader[columnIndex++];
                item["P1998_8_167"] = DataReader[columnIndex++];
                item["P1998_8_137"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                columnIndex++;
                item["P1998_8_135"] = DataReader[columnIndex++];
                item["P1998_8_168"] = DataReader[columnIndex++];
                item["P1998_8_138"] = DataReader[columnIndex] == DBNull.Value ? Guid.Empty : DataReader[columnIndex];
                columnIndex++;
                item["P1998_8_136"] = DataReader[columnIndex++];
                item["P1998_8_139"] = DataReader[columnIndex++];
                item["P1998_8_142"] = DataReader[columnIndex++];
                item["P1998_8_143"] = DataReader[columnIndex++];
                item["P1998_8_144"] = DataReader[columnIndex++];
                item["P1998_8_134"] = DataReader[columnIndex++];
                item["P1998_8_133"] = DataReader[columnIndex++];
                item["P1998_8_162"] = DataReader[columnIndex++];
                item["P1998_8_248"] = DataReader[columnIndex++];
                item["P1998_8_249"] = DataReader[columnIndex++];
                item["P1998_8_250"] = DataReader[columnIndex++];
                item["P1998_8_251"] = DataReader[columnIndex++];
                item["P1998_8_166"] = DataReader[columnIndex++];
                item["P1998_8_240"] = DataReader[columnIndex++];
                item["P1998_8_241"] = DataReader[columnIndex++];
                item["P1998_8_242"] = DataReader[columnIndex++];
                item["P1998_8_243"] = DataReader[columnIndex++];
                item["P1998_8_164"] = DataReader[columnIndex++];
                item["P1998_8_244"] = DataReader[columnIndex++];
                item["P1998_8_245"] = DataReader[columnIndex++];
                item["P1998_8_246"] = DataReader[columnIndex++];
                item["P1998_8_247"] = DataReader[columnIndex++];
                item["P1998_8_218"] = DataReader[columnIndex++];
                item["P1998_8_219"] = DataReader[columnIndex++];
                // With no P1998_8_220 value, the inner id at index 1 is stored instead, as Get
                // does.
                item["P1998_8_220"] = DataReader[columnIndex] == DBNull.Value ? DataReader[1] : DataReader[columnIndex];
                columnIndex++;
                item["P1998_8_221"] = DataReader[columnIndex++];
                item["P1998_8_222"] = DataReader[columnIndex++];
                objects.Rows.Add(item);
                pageCounter++;
                #endregion
            }
            DataReader.Close();
            return objects;
        }

        /// <summary>
        /// 获得满足条件的Movie对象的总数
        /// </summary>
        /// <param name="condition">条件表达式</param>
        /// <returns>Movie对象的总数</returns>
        public int GetRecordCount(string condition)
        {
            // Mirrors List's WHERE building exactly: the language test, the flag rewrites,
            // ParseCondition, the two joins and the owner limit. The count then agrees with the
            // rows List can page through.
            Command.Parameters.Clear();
            #region 解析条件表达式
            string linksToCategoryTableTempName = string.Empty;
            string innerJoinsStatement = string.Empty;
            var condition1 = new StringBuilder();

            // The same P1998_8_151 and P1998_8_152 rewrites as List, applied before
            // ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                Match m1 = null;
                condition1.Append(" WHERE P1998_8_150 LIKE '%|" + Lang + "|%' AND ");
                condition1.Append("(" + condition + ")");
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_8_151\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    condition1.Remove(m1.Index, m1.Length);
                    if (m1.Groups["v"].Value.ToLower() == "true" || m1.Groups["v"].Value == "1")
                    {
                        condition1.Insert(m1.Index, "P1998_8_140>0");
                    }
                    else
                    {
                        condition1.Insert(m1.Index, "P1998_8_140=0");
                    }
                }
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_8_152\s?=\s?(?<v>true|false|0|1)(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    condition1.Remove(m1.Index, m1.Length);
                    if (m1.Groups["v"].Value.ToLower() == "true" || m1.Groups["v"].Value == "1")
                    {
                        condition1.Insert(m1.Index, "P1998_8_141>0");
                    }
                    else
                    {
                        condition1.Insert(m1.Index, "P1998_8_141=0");
                    }
                }

                // As in List, P1998_8_154 and P1998_8_153 are looked for only after this call.
                ParseCondition(condition1, "m");

                // Turns the first P1998_8_154 test into a join to O1998_2 and a test on that row's
                // P1998_2_15 and P1998_2_19. A guid is first resolved to P1998_2_15.
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_8_154\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    condition1.Remove(m1.Index, m1.Length);
                    object categoryInnerID = null;
                    if (m1.Groups["InnerID"].Success)
                    {
                        categoryInnerID = m1.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string guidString_1 = m1.Groups["Guid"].Value;
                        if (!guidString_1.StartsWith("{") && !guidString_1.StartsWith("'"))
                        {
                            guidString_1 = "{" + guidString_1 + "}";
                        }
                        Command.CommandText = "SELECT " + MapColumn("P1998_2_15") + " FROM " + MapTable("O1998_2") + " WHERE " + MapColumn("P1998_2_14") + "=" + guidString_1;
                        categoryInnerID = Command.ExecuteScalar();
                    }
                    // Each join adds one opening parenthesis before the table name and closes its
                    // own with ")".
                    linksToCategoryTableTempName += "(";
                    innerJoinsStatement += " INNER JOIN " + MapTable("O1998_2") + " AS r ON r." + MapColumn("P1998_2_14") + "=m." + MapColumn("P1998_8_130") + ")";
                    condition1.Insert(m1.Index, "(r." + MapColumn("P1998_2_15") + "=" + categoryInnerID + " OR r." + MapColumn("P1998_2_19") + " LIKE '%." + categoryInnerID + "' OR r." + MapColumn("P1998_2_19") + " LIKE '%." + categoryInnerID + ".%')");
                }
                m1 = Regex.Match(condition1.ToString(), @"(?<=(^|\s|\())P1998_8_153\s?=\s?((?<InnerID>\d+)|(?<Guid>(\{|'|'\{)?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}(\}|'|\}')?))(?=(\s|\)|$))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (m1.Success)
                {
                    condition1.Remove(m1.Index, m1.Length);
                    object subjectInnerID = null;
                    if (m1.Groups["InnerID"].Success)
                    {
                        subjectInnerID = m1.Groups["InnerID"].Value;
                    }
                    else
                    {
                        string guidString_1 = m1.Groups["Guid"].Value;
                        if (!guidString_1.StartsWith("{") && !guidString_1.StartsWith("'"))
                        {
                            guidString_1 = "{" + guidString_1 + "}";
                        }
                        Command.CommandText = "SELECT " + MapColumn("P1998_7_75") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_74") + "=" + guidString_1;
                        subjectInnerID = Command.ExecuteScalar();
                    }
                    linksToCategoryTableTempName += "(";
                    innerJoinsStatement += " INNER JOIN " + MapTable("O1998_7") + " AS mc ON mc." + MapColumn("P1998_7_74") + "=m." + MapColumn("P1998_8_129") + ")";
                    condition1.Insert(m1.Index, "(mc." + MapColumn("P1998_7_75") + "=" + subjectInnerID + " OR mc." + MapColumn("P1998_7_84") + " LIKE '%." + subjectInnerID + "' OR mc." + MapColumn("P1998_7_84") + " LIKE '%." + subjectInnerID + ".%')");
                }

            }
            else
            {
                // With no condition, only the language filter applies.
                condition1.Append(" WHERE m." + MapColumn("P1998_8_150") + " LIKE '%|" + Lang + "|%'");
            }
            #region 限制只能获得自己的数据
            // The owner limit binds the same single parameter as in List.
            if (CheckRight)
            {
                Dictionary<string, string> myProfile1 = Manager.User;
                if (myProfile1 != null && Convert.ToBoolean(myProfile1["HasSelfLimitation"]))
                {
                    if (condition1.Length > 0)
                    {
                        condition1.Append(" AND ");
                    }
                    condition1.Append("m." + MapColumn("P1998_8_137") + "=?");
                    Command.Parameters.Add("@P1998_8_137", MapType("P1998_8_137")).Value = new Guid(myProfile1["ID"]);
                }
            }
            #endregion
            #endregion
            // The parentheses, table, joins and WHERE are joined in the same order List uses. Only
            // COUNT(*) is selected.
            Command.CommandText = "SELECT COUNT(*) FROM " + linksToCategoryTableTempName + MapTable("O1998_8") + " AS m" + innerJoinsStatement + condition1;
            return System.Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// 增加Movie对象点击计数
        /// </summary>
        /// <param name="id">内部id
        /// <para/>Movie对象内部id类型是<see cref="System.Int32"/>
        /// </param>
        public void IncrementHitCount(int id)
        {
            // The increment happens inside one UPDATE statement, so no separate read is needed. A
            // NULL counter stays NULL, because NULL + 1 is NULL.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_139") + "=" + MapColumn("P1998_8_139") + "+1 WHERE " + MapColumn("P1998_8_127") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 增加Movie对象推荐计数
        /// </summary>
        /// <param name="id">内部id
        /// <para/>Movie对象内部id类型是<see cref="System.Int32"/>
        /// </param>
        public void IncrementUp(int id)
        {
            // Adds 1 to P1998_8_142 for this inner id. An unknown id changes nothing.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_142") + "=" + MapColumn("P1998_8_142") + "+1 WHERE " + MapColumn("P1998_8_127") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 增加Movie对象反对计数
        /// </summary>
        /// <param name="id">内部id
        /// <para/>Movie对象内部id类型是<see cref="System.Int32"/>
        /// </param>
        public void IncrementDown(int id)
        {
            // Adds 1 to P1998_8_143 for this inner id.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
            Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_143") + "=" + MapColumn("P1998_8_143") + "+1 WHERE " + MapColumn("P1998_8_127") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// 取得Movie对象点击总计
        /// </summary>
        /// <param name="id">内部id
        /// <para/>Movie对象内部id类型是<see cref="System.Int32"/>
        /// </param>
        /// <returns>Movie对象点击总计</returns>
        public int GetHitCount(int id)
        {
            // A missing row gives null, which Convert.ToInt32 turns into 0. A DBNull counter
            // throws InvalidCastException.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_8_139") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_127") + "=?";
            return System.Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// 取得Movie对象推荐总计
        /// </summary>
        /// <param name="id">内部id
        /// <para/>Movie对象内部id类型是<see cref="System.Int32"/>
        /// </param>
        /// <returns>Movie对象推荐总计</returns>
        public int GetUp(int id)
        {
            // Reads P1998_8_142. A missing row gives 0.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_8_142") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_127") + "=?";
            return System.Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// 取得Movie对象反对总计
        /// </summary>
        /// <param name="id">内部id
        /// <para/>Movie对象内部id类型是<see cref="System.Int32"/>
        /// </param>
        /// <returns>Movie对象反对总计</returns>
        public int GetDown(int id)
        {
            // Reads P1998_8_143. A missing row gives 0.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_8_143") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_127") + "=?";
            return System.Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// 取得Movie对象投错总计
        /// </summary>
        /// <param name="id">内部id
        /// <para/>Movie对象内部id类型是<see cref="System.Int32"/>
        /// </param>
        /// <returns>Movie对象投错总计</returns>
        public int GetError(int id)
        {
            // Reads P1998_8_144, the counter that Url.IncrementError raises on the linked row.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_8_144") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_127") + "=?";
            return System.Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// 替换Movie对象的相关属性值
        /// </summary>
        /// <param name="property">属性名</param>
        /// <param name="from">源属性值</param>
        /// <param name="to">需要替换的属性值</param>
        public void Replace(string property, string from, string to)
        {
            // Only the listed property names do anything. Any other text falls through the switch
            // and the method returns without a query.
            switch (property)
            {
                // Moves every row from the O1998_7 row whose guid is from to the one whose guid is
                // to, copying that row's five values into the matching P1998_8 columns.
                case "CategoryID":
                    {
                        #region 读取要替换的文件夹属性
                        Command.Parameters.Clear();
                        // Both from and to must be guid text. new Guid throws FormatException
                        // otherwise.
                        Command.Parameters.Add("@P1998_7_74", MapType("P1998_7_74")).Value = new Guid(to);
                        Command.CommandText = "SELECT " + MapColumn("P1998_7_77", Lang) + "," + MapColumn("P1998_7_269") + "," + MapColumn("P1998_7_270") + "," + MapColumn("P1998_7_271") + "," + MapColumn("P1998_7_272") + " FROM " + MapTable("O1998_7") + " WHERE " + MapColumn("P1998_7_74") + "=?";
                        DataReader = Command.ExecuteReader();
                        // Read is not checked. If no O1998_7 row has guid to, indexing the reader
                        // throws InvalidOperationException and nothing is updated.
                        DataReader.Read();
                        object categoryNameObnect = DataReader[0];
                        object categoryPictureObnect = DataReader[1];
                        object categoryThumbnailObnect = DataReader[2];
                        object categoryURLObnect = DataReader[3];
                        object categoryDownloadObnect = DataReader[4];
                        DataReader.Close();
                        #endregion
                        // The @P1998_7_74 parameter is kept on purpose: it is the first of the
                        // seven positional values and fills SET P1998_8_129=?. The five copied
                        // values come next, and the from guid fills the WHERE ?.
                        Command.Parameters.Add("@P1998_8_156", MapType("P1998_8_156")).Value = categoryNameObnect;
                        Command.Parameters.Add("@P1998_8_224", MapType("P1998_8_224")).Value = categoryPictureObnect;
                        Command.Parameters.Add("@P1998_8_225", MapType("P1998_8_225")).Value = categoryThumbnailObnect;
                        Command.Parameters.Add("@P1998_8_226", MapType("P1998_8_226")).Value = categoryURLObnect;
                        Command.Parameters.Add("@P1998_8_227", MapType("P1998_8_227")).Value = categoryDownloadObnect;
                        // This last parameter matches the final ?, so only rows still pointing at
                        // the from guid are changed.
                        Command.Parameters.Add("@P1998_8_129", MapType("P1998_8_129")).Value = new Guid(from);
                        Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_129") + "=?," + MapColumn("P1998_8_156", Lang) + "=?,"
                            + MapColumn("P1998_8_224") + "=?," + MapColumn("P1998_8_225") + "=?," + MapColumn("P1998_8_226") + "=?," + MapColumn("P1998_8_227") + "=? WHERE "
                            + MapColumn("P1998_8_129") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    return;
                // The same pattern as CategoryID, using O1998_2 and the P1998_8_130 group of
                // columns. The first parameter again supplies the new guid.
                case "RegionID":
                    {
                        #region 读取要替换的地区属性
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1998_2_14", MapType("P1998_2_14")).Value = new Guid(to);
                        Command.CommandText = "SELECT " + MapColumn("P1998_2_17", Lang) + "," + MapColumn("P1998_2_288") + "," + MapColumn("P1998_2_289") + "," + MapColumn("P1998_2_290") + "," + MapColumn("P1998_2_291") + " FROM " + MapTable("O1998_2") + " WHERE " + MapColumn("P1998_2_14") + "=?";
                        DataReader = Command.ExecuteReader();
                        DataReader.Read();
                        object regionNameObnect = DataReader[0];
                        object regionPictureObnect = DataReader[1];
                        object regionThumbnailObnect = DataReader[2];
                        object regionURLObnect = DataReader[3];
                        object regionDownloadObnect = DataReader[4];
                        DataReader.Close();
                        #endregion
                        Command.Parameters.Add("@P1998_8_158", MapType("P1998_8_158")).Value = regionNameObnect;
                        Command.Parameters.Add("@P1998_8_228", MapType("P1998_8_228")).Value = regionPictureObnect;
                        Command.Parameters.Add("@P1998_8_229", MapType("P1998_8_229")).Value = regionThumbnailObnect;
                        Command.Parameters.Add("@P1998_8_230", MapType("P1998_8_230")).Value = regionURLObnect;
                        Command.Parameters.Add("@P1998_8_231", MapType("P1998_8_231")).Value = regionDownloadObnect;
                        Command.Parameters.Add("@P1998_8_130", MapType("P1998_8_130")).Value = new Guid(from);
                        Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_130") + "=?," + MapColumn("P1998_8_158", Lang) + "=?,"
                            + MapColumn("P1998_8_228") + "=?," + MapColumn("P1998_8_229") + "=?," + MapColumn("P1998_8_230") + "=?," + MapColumn("P1998_8_231") + "=? WHERE "
                            + MapColumn("P1998_8_130") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    return;
                // The same pattern using O1998_3 and the P1998_8_131 group of columns, with the to
                // guid kept as the first positional value.
                case "LanguageID":
                    {
                        #region 读取要替换的语言属性
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1998_3_21", MapType("P1998_3_21")).Value = new Guid(to);
                        Command.CommandText = "SELECT " + MapColumn("P1998_3_24", Lang) + "," + MapColumn("P1998_3_284") + "," + MapColumn("P1998_3_285") + "," + MapColumn("P1998_3_286") + "," + MapColumn("P1998_3_287") + " FROM " + MapTable("O1998_3") + " WHERE " + MapColumn("P1998_3_21") + "=?";
                        DataReader = Command.ExecuteReader();
                        DataReader.Read();
                        object languageNameObnect = DataReader[0];
                        object languagePictureObnect = DataReader[1];
                        object languageThumbnailObnect = DataReader[2];
                        object languageURLObnect = DataReader[3];
                        object languageDownloadObnect = DataReader[4];
                        DataReader.Close();
                        #endregion
                        Command.Parameters.Add("@P1998_8_160", MapType("P1998_8_160")).Value = languageNameObnect;
                        Command.Parameters.Add("@P1998_8_236", MapType("P1998_8_236")).Value = languagePictureObnect;
                        Command.Parameters.Add("@P1998_8_237", MapType("P1998_8_237")).Value = languageThumbnailObnect;
                        Command.Parameters.Add("@P1998_8_238", MapType("P1998_8_238")).Value = languageURLObnect;
                        Command.Parameters.Add("@P1998_8_239", MapType("P1998_8_239")).Value = languageDownloadObnect;
                        Command.Parameters.Add("@P1998_8_131", MapType("P1998_8_131")).Value = new Guid(from);
                        Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_131") + "=?," + MapColumn("P1998_8_160", Lang) + "=?,"
                            + MapColumn("P1998_8_236") + "=?," + MapColumn("P1998_8_237") + "=?," + MapColumn("P1998_8_238") + "=?," + MapColumn("P1998_8_239") + "=? WHERE "
                            + MapColumn("P1998_8_131") + "=?";
                        Command.ExecuteNonQuery();
                    }
                    return;
                // Finds rows whose Lang-mapped P1998_8_128 contains from, then rewrites each one
                // with string.Replace.
                case "Name":
                    {
                        #region 查找要被替换对象
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1998_8_128", MapType("P1998_8_128")).Value = from;
                        // Fill uses the same Command, so it runs the SELECT with the single from
                        // parameter.
                        var DataAdapter = new OleDbDataAdapter();
                        DataAdapter.SelectCommand = Command;
                        var DataTable = new DataTable();
                        // Jet LIKE is case-insensitive, while string.Replace below is not. A row
                        // that matches only by case is written back unchanged.
                        Command.CommandText = "SELECT " + MapColumn("P1998_8_128", Lang) + "," + MapColumn("P1998_8_127") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_128", Lang) + " LIKE '%' + ? + '%'";
                        DataAdapter.Fill(DataTable);
                        // The second parameter is added after Fill, so the SELECT sees only one.
                        // The UPDATE then binds [0] to the new text and [1] to the inner id.
                        Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127"));
                        foreach (DataRow item in DataTable.Rows)
                        {
                            // For example, from "Part" and to "Vol" turn "Part 1" into "Vol 1".
                            // Every occurrence in the text is replaced.
                            Command.Parameters[0].Value = item[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = item[1];
                            Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_128", Lang) + "=? WHERE " + MapColumn("P1998_8_127") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        #endregion
                        break;
                    }
                // The same find-and-replace applied to the Lang-mapped P1998_8_132.
                case "Description":
                    {
                        #region 查找要被替换对象
                        Command.Parameters.Clear();
                        // This parameter uses OleDbType.VarWChar directly rather than MapType. It
                        // is reused as the new-text value in the loop.
                        Command.Parameters.Add("@P1998_8_132", OleDbType.VarWChar).Value = from;
                        var DataAdapter = new OleDbDataAdapter();
                        DataAdapter.SelectCommand = Command;
                        var DataTable = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1998_8_132", Lang) + "," + MapColumn("P1998_8_127") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_132", Lang) + " LIKE '%' + ? + '%'";
                        DataAdapter.Fill(DataTable);
                        Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127"));
                        foreach (DataRow item in DataTable.Rows)
                        {
                            Command.Parameters[0].Value = item[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = item[1];
                            Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_132", Lang) + "=? WHERE " + MapColumn("P1998_8_127") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        #endregion
                        break;
                    }
                // The same find-and-replace on P1998_8_133, which is not mapped with Lang.
                case "Picture":
                    {
                        #region 查找要被替换对象
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1998_8_133", MapType("P1998_8_133")).Value = from;
                        var DataAdapter = new OleDbDataAdapter();
                        DataAdapter.SelectCommand = Command;
                        var DataTable = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1998_8_133") + "," + MapColumn("P1998_8_127") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_133") + " LIKE '%' + ? + '%'";
                        DataAdapter.Fill(DataTable);
                        Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127"));
                        foreach (DataRow item in DataTable.Rows)
                        {
                            Command.Parameters[0].Value = item[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = item[1];
                            Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_133") + "=? WHERE " + MapColumn("P1998_8_127") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        #endregion
                        break;
                    }
                // The same find-and-replace on P1998_8_134.
                case "Thumbnail":
                    {
                        #region 查找要被替换对象
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1998_8_134", MapType("P1998_8_134")).Value = from;
                        var DataAdapter = new OleDbDataAdapter();
                        DataAdapter.SelectCommand = Command;
                        var DataTable = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1998_8_134") + "," + MapColumn("P1998_8_127") + " FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_134") + " LIKE '%' + ? + '%'";
                        DataAdapter.Fill(DataTable);
                        Command.Parameters.Add("@P1998_8_127", MapType("P1998_8_127"));
                        foreach (DataRow item in DataTable.Rows)
                        {
                            Command.Parameters[0].Value = item[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = item[1];
                            Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + MapColumn("P1998_8_134") + "=? WHERE " + MapColumn("P1998_8_127") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        #endregion
                        break;
                    }
                // Works on O1998_10 instead of O1998_8: rewrites P1998_10_102 on rows whose text
                // contains from, keyed by the inner id P1998_10_97.
                case "URL":
                    {
                        #region 查找要被替换的下载地址对象
                        Command.Parameters.Clear();
                        // Parameter [0] first carries from for the LIKE, then the new text for
                        // each UPDATE, with [1] holding the row's P1998_10_97.
                        Command.Parameters.Add("@P1998_10_102", MapType("P1998_10_102")).Value = from;
                        var DataAdapter = new OleDbDataAdapter();
                        DataAdapter.SelectCommand = Command;
                        var DataTable = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1998_10_102") + "," + MapColumn("P1998_10_97") + " FROM " + MapTable("O1998_10") + " WHERE " + MapColumn("P1998_10_102") + " LIKE '%' + ? + '%'";
                        DataAdapter.Fill(DataTable);
                        Command.Parameters.Add("@P1998_10_97", MapType("P1998_10_97"));
                        foreach (DataRow item in DataTable.Rows)
                        {
                            Command.Parameters[0].Value = item[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = item[1];
                            Command.CommandText = "UPDATE " + MapTable("O1998_10") + " SET " + MapColumn("P1998_10_102") + "=? WHERE " + MapColumn("P1998_10_97") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        #endregion
                        break;
                    }
                // The same replacement on O1998_10.P1998_10_103.
                case "Download":
                    {
                        #region 查找要被替换的下载地址对象
                        Command.Parameters.Clear();
                        Command.Parameters.Add("@P1998_10_103", MapType("P1998_10_103")).Value = from;
                        var DataAdapter = new OleDbDataAdapter();
                        DataAdapter.SelectCommand = Command;
                        var DataTable = new DataTable();
                        Command.CommandText = "SELECT " + MapColumn("P1998_10_103") + "," + MapColumn("P1998_10_97") + " FROM " + MapTable("O1998_10") + " WHERE " + MapColumn("P1998_10_103") + " LIKE '%' + ? + '%'";
                        DataAdapter.Fill(DataTable);
                        Command.Parameters.Add("@P1998_10_97", MapType("P1998_10_97"));
                        foreach (DataRow item in DataTable.Rows)
                        {
                            Command.Parameters[0].Value = item[0].ToString().Replace(from, to);
                            Command.Parameters[1].Value = item[1];
                            Command.CommandText = "UPDATE " + MapTable("O1998_10") + " SET " + MapColumn("P1998_10_103") + "=? WHERE " + MapColumn("P1998_10_97") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        #endregion
                        break;
                    }
            }
        }

        /// <summary>
        /// 将过滤列表的排序表达式转换为列序号排序
        /// </summary>
        /// <param name="sort">排序表达式</param>
        /// <returns>列序号排序表达式</returns>
        private static string MapFilterSort(string sort)
        {
            // Turns UsedTimes into 7 and HitCount into 6, the ordinals FilterList uses for
            // COUNT(*) and the column before it. For example, "UsedTimes DESC, HitCount" becomes
            // "7 DESC, 6".
            string ordinals = sort.Replace("UsedTimes", "7").Replace("HitCount", "6");
            // The result must be a comma-separated list of column numbers, each optionally
            // followed by ASC or DESC. Any other text, such as "Name ASC", throws
            // ArgumentException.
            if (!Regex.IsMatch(ordinals, @"^\s*\d+(\s+(ASC|DESC))?(\s*,\s*\d+(\s+(ASC|DESC))?)*\s*$", RegexOptions.IgnoreCase))
            {
                throw new ArgumentException("Invalid sort expression.", "sort");
            }
            return ordinals;
        }

        /// <summary>
        /// 获得Movie的年份列表
        /// </summary>
        public DataTable GetYearList(int page, int pageSize, string sort)
        {
            // Returns distinct values of the first four characters of P1998_8_171 for rows whose
            // language list contains Lang, with values shorter than four characters left out.
            DataTable Result = new DataTable();
            Result.Columns.Add("Year", typeof(string));
            if (!string.IsNullOrEmpty(sort))
            {
                // sort is appended after "ORDER BY 1 ", so it is expected to be a direction: "ASC"
                // gives " ORDER BY 1 ASC". The default is descending.
                sort = " ORDER BY 1 " + sort;
            }
            else
            {
                sort = " ORDER BY 1 DESC";
            }
            StringBuilder Builder = new StringBuilder("SELECT DISTINCT");
            if (page > 0 && pageSize > 0)
                Builder.Append(" TOP " + page * pageSize);
            // DISTINCT applies to the four-character value, so many rows sharing the same leading
            // four characters give one result row.
            Builder.Append(" left(" + MapColumn("P1998_8_171") + ", 4) FROM " + MapTable("O1998_8") + " WHERE " + MapColumn("P1998_8_150") + " LIKE '%|" + Lang + "|%' AND len(" + MapColumn("P1998_8_171") + ") >= 4" + sort);
            Command.CommandText = Builder.ToString();
            int counter = 0, pageCounter = 0;
            // The same client-side paging as the list methods. pageSize -1 returns every distinct
            // value.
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
                var item = Result.NewRow();
                // Only one column is selected, so index 0 is the four-character value.
                item["Year"] = DataReader[columnIndex++];
                Result.Rows.Add(item);
                pageCounter++;
                #endregion
            }
            DataReader.Close();
            return Result;
        }

        /// <summary>
        /// Explicit interface property forwarding to the inherited CheckRight, the flag that turns
        /// on the owner limit in Get, Modify, Delete, List and GetRecordCount.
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
