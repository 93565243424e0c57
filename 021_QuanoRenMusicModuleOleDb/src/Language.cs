/*
 * Implements the language contract against an OleDb database, reading and writing rows of the
 * mapped table O1999_3 through the Command and DataReader members inherited from OleDbBase. Every
 * table name, column name and parameter type goes through MapTable, MapColumn and MapType. Each
 * method clears the shared Command's parameters before adding its own, so calls on one instance
 * must not overlap. OleDb binds ? placeholders by position, so parameters must be added in the
 * same order their ? marks appear. Rows carry both a Guid key (P1999_3_21) and an integer inner id
 * (P1999_3_22). Column P1999_3_24 holds a pipe-delimited language list that Add and Modify stamp
 * with the current Lang, and that List and GetRecordCount filter on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.OleDb
{
    public class Language : OleDbBase, ILanguage, IDalBase
    {
        /// <summary> /// 根据GuidId获取内部id /// </summary> /// <param name="guid">Guid编号</param> /// <returns>内部编号</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Parameters left on the shared Command by an earlier call are cleared, so only this
            // lookup's Guid binds to the single ?.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_3_21", MapType("P1999_3_21")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_3_22") + " FROM " + MapTable("O1999_3") + " WHERE " + MapColumn("P1999_3_21") + "=?";
            object val = Command.ExecuteScalar();
            // ExecuteScalar yields null when no row matches, so an unknown Guid returns 0.
            if (val == null)
            {
                return 0;
            }
            return (int)val;
        }
        /// <summary> /// 根据内部id编号获取Guid /// </summary> /// <param name="id">内部Id编号</param> /// <returns>Guid编号</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_3_22", MapType("P1999_3_22")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_3_21") + " FROM " + MapTable("O1999_3") + " WHERE " + MapColumn("P1999_3_22") + "=?";
            object val = Command.ExecuteScalar();
            // No matching row gives Guid.Empty.
            if (val == null)
            {
                return Guid.Empty;
            }
            return (Guid)val;
        }
        /// <summary> /// 获取一条信息 /// </summary> /// <param name="id">编号,支持数值型与Guid型</param> /// <returns>得到的信息,查询不到时返回Null</returns>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            // The column order here fixes the reader indexes used below: the Guid key is at 0, the
            // inner id at 1, then the language-specific P1999_3_23 and the four remaining columns.
            StringBuilder sbCmdText = new StringBuilder("SELECT TOP 1");
            sbCmdText.Append(" " + MapColumn("P1999_3_21"));
            sbCmdText.Append("," + MapColumn("P1999_3_22"));
            sbCmdText.Append("," + MapColumn("P1999_3_23", Lang));
            sbCmdText.Append("," + MapColumn("P1999_3_422"));
            sbCmdText.Append("," + MapColumn("P1999_3_423"));
            sbCmdText.Append("," + MapColumn("P1999_3_424"));
            sbCmdText.Append("," + MapColumn("P1999_3_425"));
            sbCmdText.Append(" FROM " + MapTable("O1999_3"));

            bool found = false;
            // A string id is first tried as a value of column P1999_3_424. Only when that finds
            // nothing is it reinterpreted: a string in Guid form, with or without braces, becomes
            // a Guid lookup, and an all-digit string is looked up by inner id.
            if (id is string)
            {
                Command.CommandText = sbCmdText + " WHERE " + MapColumn("P1999_3_424") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_3_424", MapType("P1999_3_424")).Value = id;
                DataReader = Command.ExecuteReader();
                // On a hit the reader stays open, positioned before the row, and found skips the
                // fallback query so control goes straight to Read.
                if (DataReader.HasRows)
                {
                    found = true;
                }
                else
                {
                    // The reader must be closed before the Command can run another query.
                    DataReader.Close();
                    if (System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        // A string that is neither in Guid form nor all digits cannot match
                        // another key, so the lookup ends with null. An all-digit string falls
                        // through unchanged and is bound as the inner-id parameter.
                        return null;
                    }
                }
            }
            if (!found)
            {
                // A Guid, whether passed in or parsed above, is matched against P1999_3_21.
                // Anything else, including an int or an all-digit string, is matched against the
                // inner id P1999_3_22.
                if (id is Guid)
                {
                    sbCmdText.Append(" WHERE " + MapColumn("P1999_3_21") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_3_21", MapType("P1999_3_21")).Value = id;
                }
                else
                {
                    sbCmdText.Append(" WHERE " + MapColumn("P1999_3_22") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_3_22", MapType("P1999_3_22")).Value = id;
                }
                Command.CommandText = sbCmdText.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Because of TOP 1, only the first matching row is read.
            DataReader.Read();
            int i = 0;
            info["P1999_3_21"] = DataReader[i++];
            info["P1999_3_22"] = DataReader[i++];
            info["P1999_3_23"] = DataReader[i++];
            info["P1999_3_422"] = DataReader[i++];
            info["P1999_3_423"] = DataReader[i++];
            // An empty P1999_3_424 falls back to the inner id at index 1, so a row with
            // P1999_3_424 null and inner id 7 reports 7 here. i is advanced on its own because the
            // conditional reads index i twice.
            info["P1999_3_424"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
            info["P1999_3_425"] = DataReader[i++];
            DataReader.Close();

            return info;
        }
        /// <summary> /// 新增信息 /// </summary> /// <param name="item">待新增的信息</param>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            // Stamps the new row's language list with only the current language, so Lang "en"
            // gives "|en|". This changes the caller's dictionary, and Dictionary.Add throws if
            // P1999_3_24 is already present.
            item.Add("P1999_3_24", "|" + Lang + "|");

            StringBuilder sbCol = new StringBuilder();
            StringBuilder sbVal = new StringBuilder();
            // PrepareParameters is given both builders and the item to produce the column list and
            // the value list for the INSERT.
            PrepareParameters(sbCol, sbVal, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1999_3") + "(" + sbCol + ") VALUES(" + sbVal + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary> /// 修改信息 /// </summary> /// <param name="id">待修改信息编号</param> /// <param name="changes">待修改的字段</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();

            // attrString collects the SET list for table O1999_5. It stays null when none of the
            // five keys below is present, and that skips the O1999_5 update.
            string attrString = null;

            #region Parameters

            // The text key is P1999_3_23 with the current Lang appended, and it is written to the
            // language-specific column from MapColumn with Lang. Each later block adds a comma
            // only once attrString is non-null, and it adds its parameter in the same order as its
            // ?.
            if (changes.ContainsKey("P1999_3_23" + Lang))
            {
                Command.Parameters.Add("@P1999_5_59", MapType("P1999_5_59")).Value = changes["P1999_3_23" + Lang];
                attrString = MapColumn("P1999_5_59", Lang) + "=?";
            }
            if (changes.ContainsKey("P1999_3_422"))
            {
                Command.Parameters.Add("@P1999_5_368", MapType("P1999_5_368")).Value = changes["P1999_3_422"];
                if (attrString != null)
                {
                    attrString += ",";
                }
                attrString += MapColumn("P1999_5_368") + "=?";
            }
            if (changes.ContainsKey("P1999_3_423"))
            {
                Command.Parameters.Add("@P1999_5_369", MapType("P1999_5_369")).Value = changes["P1999_3_423"];
                if (attrString != null)
                {
                    attrString += ",";
                }
                attrString += MapColumn("P1999_5_369") + "=?";
            }
            if (changes.ContainsKey("P1999_3_424"))
            {
                Command.Parameters.Add("@P1999_5_370", MapType("P1999_5_370")).Value = changes["P1999_3_424"];
                if (attrString != null)
                {
                    attrString += ",";
                }
                attrString += MapColumn("P1999_5_370") + "=?";
            }
            if (changes.ContainsKey("P1999_3_425"))
            {
                Command.Parameters.Add("@P1999_5_371", MapType("P1999_5_371")).Value = changes["P1999_3_425"];
                if (attrString != null)
                {
                    attrString += ",";
                }
                attrString += MapColumn("P1999_5_371") + "=?";
            }

            #endregion

            // The O1999_5 row is keyed by the Guid, so the Guid is fetched from O1999_3 first. It
            // is added as the last parameter to match the trailing WHERE ?.
            if (attrString != null)
            {
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_3_21") + " FROM " + MapTable("O1999_3") + " WHERE " + MapColumn("P1999_3_22") + "=" + id;
                Command.Parameters.Add("@P1999_5_32", MapType("P1999_5_32")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + attrString + " WHERE " + MapColumn("P1999_5_32") + "=?";
                Command.ExecuteNonQuery();
            }

            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_3_22", MapType("P1999_3_22")).Value = id;
            // Reads the stored language list to see whether this language is already attached.
            Command.CommandText = "SELECT " + MapColumn("P1999_3_24") + " FROM " + MapTable("O1999_3") + " WHERE " + MapColumn("P1999_3_22") + "=?";
            string attached = Convert.ToString(Command.ExecuteScalar());
            // A missing language is appended, so a stored "|en|" with Lang "fr" becomes "|en|fr|".
            // The new entry goes into changes, so the update below writes it along with the other
            // fields.
            if (!attached.Contains("|" + Lang + "|"))
            {
                changes.Add("P1999_3_24", attached + Lang + "|");
            }

            StringBuilder sbCmdText = new StringBuilder("UPDATE " + MapTable("O1999_3") + " SET ");
            Command.Parameters.Clear();
            // PrepareParameters builds the SET list from changes. The id parameter is added after
            // it so that it binds to the final WHERE ?.
            PrepareParameters(sbCmdText, changes);
            Command.Parameters.Add("@P1999_3_22", MapType("P1999_3_22")).Value = id;
            Command.CommandText = sbCmdText + " WHERE " + MapColumn("P1999_3_22") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary> /// 删除信息 /// </summary> /// <param name="id">待删除信息编号</param>
        public void Delete(int id)
        {
            // Issues a single DELETE against O1999_3 by inner id and sends no statement to
            // O1999_5.
            Command.CommandText = "DELETE FROM " + MapTable("O1999_3") + " WHERE " + MapColumn("P1999_3_22") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_3_22", MapType("P1999_3_22")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary> /// 分页方式获取信息列表 /// </summary> /// <param name="page">页码,从第1页开始,指定为-1时将返回所有信息</param> /// <param name="pageSize">每页显示的记录数</param> /// <param name="condition">查询条件</param> /// <param name="sort">排序方式</param> /// <returns>数据表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The returned table uses the unmapped logical names as column names, the same keys
            // Get uses, with types from MapCSType.
            DataTable dt = new DataTable();

            dt.Columns.Add("P1999_3_21", MapCSType("P1999_3_21"));
            dt.Columns.Add("P1999_3_22", MapCSType("P1999_3_22"));
            dt.Columns.Add("P1999_3_23", MapCSType("P1999_3_23"));
            dt.Columns.Add("P1999_3_422", MapCSType("P1999_3_422"));
            dt.Columns.Add("P1999_3_423", MapCSType("P1999_3_423"));
            dt.Columns.Add("P1999_3_424", MapCSType("P1999_3_424"));
            dt.Columns.Add("P1999_3_425", MapCSType("P1999_3_425"));
            Command.Parameters.Clear();

            StringBuilder sbCondition = new StringBuilder();
            // Rows are restricted to those whose language list contains |Lang|. A caller's
            // condition is ANDed in parentheses, and the whole clause is then passed to
            // ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE P1999_3_24 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition, "");
            }
            else
            {
                sbCondition.Append(" WHERE " + MapColumn("P1999_3_24") + " LIKE '%|" + Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // With no sort given, the default order is the highest inner id first.
                sort = " ORDER BY " + MapColumn("P1999_3_22") + " DESC";
            }

            StringBuilder sqlCmd = new StringBuilder("SELECT");
            // The database returns only the first page*pageSize rows, and the loop below skips the
            // earlier pages itself. For example, page 3 with pageSize 10 asks for TOP 30, skips 20
            // rows and keeps 10. With page -1 no TOP is added, and the loop keeps every row.
            if (page > 0 && pageSize > 0)
            {
                sqlCmd.Append(" TOP " + (page * pageSize));
            }
            sqlCmd.Append(" " + MapColumn("P1999_3_21"));
            sqlCmd.Append("," + MapColumn("P1999_3_22"));
            sqlCmd.Append("," + MapColumn("P1999_3_23", Lang));
            sqlCmd.Append("," + MapColumn("P1999_3_422"));
            sqlCmd.Append("," + MapColumn("P1999_3_423"));
            sqlCmd.Append("," + MapColumn("P1999_3_424"));
            sqlCmd.Append("," + MapColumn("P1999_3_425"));
            sqlCmd.Append(" FROM " + MapTable("O1999_3"));
            // sbCondition already begins with WHERE, so the pieces concatenate directly.
            sqlCmd.Append(sbCondition + sort);
            Command.CommandText = sqlCmd.ToString();
            int rsNo = 0, rsCount = 0;
            // For page 0, skip is negative, so no row is skipped and the first pageSize rows come
            // back.
            int skip = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // Paging is bypassed when either page or pageSize is -1.
                if (page != -1 && pageSize != -1)
                {
                    if (rsNo < skip)
                    {
                        rsNo++;
                        continue;
                    }
                    else if (rsCount == pageSize)
                    {
                        break;
                    }
                }
                DataRow dr = dt.NewRow();
                int i = 0;
                dr["P1999_3_21"] = DataReader[i++];
                dr["P1999_3_22"] = DataReader[i++];
                dr["P1999_3_23"] = DataReader[i++];
                dr["P1999_3_422"] = DataReader[i++];
                dr["P1999_3_423"] = DataReader[i++];
                // Uses the same fallback as Get: a null P1999_3_424 is reported as the inner id.
                dr["P1999_3_424"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
                dr["P1999_3_425"] = DataReader[i++];
                dt.Rows.Add(dr);
                rsCount++;
            }
            DataReader.Close();
            return dt;
        }

        /// <summary> /// 获取记录数 /// </summary> /// <param name="condition">查询条件</param> /// <returns>记录数</returns>
        public int GetRecordCount(string condition)
        {
            // Uses the same language filter and condition handling as List, so the count matches
            // the row count of List with page -1.
            Command.Parameters.Clear();
            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                sbCondition.Append(" WHERE P1999_3_24 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition, "");
            }
            else
            {
                sbCondition.Append(" WHERE " + MapColumn("P1999_3_24") + " LIKE '%|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_3") + sbCondition;
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// Explicit IDalBase implementation that forwards both get and set to the inherited
        /// CheckRight member.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return CheckRight; }
            set { CheckRight = value; }
        }
    }
}
