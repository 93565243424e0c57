/*
 * Reads and writes records of the table mapped from "O1999_4" over OleDb, using the Command and
 * DataReader it shares with OleDbBase. Each record has two keys: the Guid in P1999_4_25 and the
 * integer in P1999_4_26, and the two lookup methods translate between them. Get, List and
 * GetRecordCount read records; Add, Modify and Delete write them, and Modify also updates the
 * related table "O1999_5". Column P1999_4_28 holds a pipe-delimited list of language codes such as
 * "|en|zh|". List and GetRecordCount only see records tagged with the current Lang. Because one
 * Command is reused, the methods clear its parameters before each query, so calls on one instance
 * must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.OleDb
{
    /// <summary>
    /// The queries use positional "?" placeholders, so parameters are bound in the order they are
    /// added, not by their names.
    /// </summary>
    public class Sex : OleDbBase, ISex, IDalBase
    {
        /// <summary> /// 根据GuidId获取内部id /// </summary> /// <param name="guid">Guid编号</param> /// <returns>内部编号</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_4_25", MapType("P1999_4_25")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1999_4_26") + " FROM " + MapTable("O1999_4") + " WHERE " + MapColumn("P1999_4_25") + "=?";
            // ExecuteScalar returns null when no row matches, which is reported as 0.
            object val = Command.ExecuteScalar();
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
            Command.Parameters.Add("@P1999_4_26", MapType("P1999_4_26")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_4_25") + " FROM " + MapTable("O1999_4") + " WHERE " + MapColumn("P1999_4_26") + "=?";
            object val = Command.ExecuteScalar();
            // A missing Guid key comes back as Guid.Empty, not as an exception.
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
            StringBuilder sbCmdText = new StringBuilder("SELECT TOP 1");
            sbCmdText.Append(" " + MapColumn("P1999_4_25"));
            sbCmdText.Append("," + MapColumn("P1999_4_26"));
            sbCmdText.Append("," + MapColumn("P1999_4_27", Lang));
            sbCmdText.Append("," + MapColumn("P1999_4_430"));
            sbCmdText.Append("," + MapColumn("P1999_4_431"));
            sbCmdText.Append("," + MapColumn("P1999_4_432"));
            sbCmdText.Append("," + MapColumn("P1999_4_433"));
            sbCmdText.Append(" FROM " + MapTable("O1999_4"));

            bool found = false;
            // A string id is first tried as a value of P1999_4_432, then as a Guid or as a numeric
            // inner id.
            if (id is string)
            {
                Command.CommandText = sbCmdText + " WHERE " + MapColumn("P1999_4_432") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1999_4_432", MapType("P1999_4_432")).Value = id;
                // The open reader is kept when rows are found, so the shared read code below can
                // use it.
                DataReader = Command.ExecuteReader();
                if (DataReader.HasRows)
                {
                    found = true;
                }
                else
                {
                    // The reader must be closed before the same Command runs the fallback query.
                    DataReader.Close();
                    // The Guid test comes before the digits test, so a 32-character string made
                    // only of digits is read as a Guid rather than an inner id.
                    if (System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$"))
                    {
                        id = new Guid(id.ToString());
                    }
                    else if (!System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\d+$"))
                    {
                        // A string that is neither a Guid nor all digits cannot match any key, so
                        // the method returns null without another query.
                        return null;
                    }
                }
            }
            if (!found)
            {
                // Otherwise a digit string such as "12" stays a string and is bound against the
                // integer column P1999_4_26.
                if (id is Guid)
                {
                    sbCmdText.Append(" WHERE " + MapColumn("P1999_4_25") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_4_25", MapType("P1999_4_25")).Value = id;
                }
                else
                {
                    sbCmdText.Append(" WHERE " + MapColumn("P1999_4_26") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1999_4_26", MapType("P1999_4_26")).Value = id;
                }
                Command.CommandText = sbCmdText.ToString();
                DataReader = Command.ExecuteReader();
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }
            // Only the first row is read, which matches the TOP 1 in the query.
            DataReader.Read();
            // The reader indexes follow the SELECT column order above, so both lists must change
            // together.
            int i = 0;
            info["P1999_4_25"] = DataReader[i++];
            info["P1999_4_26"] = DataReader[i++];
            info["P1999_4_27"] = DataReader[i++];
            info["P1999_4_430"] = DataReader[i++];
            info["P1999_4_431"] = DataReader[i++];
            // An empty P1999_4_432 falls back to column 1, the inner id, so the entry always has a
            // value.
            info["P1999_4_432"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
            info["P1999_4_433"] = DataReader[i++];
            DataReader.Close();

            return info;
        }
        /// <summary> /// 新增信息 /// </summary> /// <param name="item">待新增的信息</param>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();

            // This tags the new record with the current language. It changes the caller's
            // dictionary, and Dictionary.Add throws if P1999_4_28 is already present.
            item.Add("P1999_4_28", "|" + Lang + "|");

            StringBuilder sbCol = new StringBuilder();
            StringBuilder sbVal = new StringBuilder();
            // PrepareParameters receives both builders and the item; its output fills the column
            // list and the VALUES list below.
            PrepareParameters(sbCol, sbVal, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1999_4") + "(" + sbCol + ") VALUES(" + sbVal + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary> /// 修改信息 /// </summary> /// <param name="id">待修改信息编号</param> /// <param name="changes">待修改的字段</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Command.Parameters.Clear();

            string attrString = null;

            #region Parameters

            // The localized field is looked up under P1999_4_27 plus the language code and written
            // to the language-mapped column P1999_5_61 in O1999_5.
            if (changes.ContainsKey("P1999_4_27" + Lang))
            {
                Command.Parameters.Add("@P1999_5_61", MapType("P1999_5_61")).Value = changes["P1999_4_27" + Lang];
                attrString = MapColumn("P1999_5_61", Lang) + "=?";
            }
            // Each present field adds a parameter and its "col=?" clause in the same order,
            // because the placeholders are positional.
            if (changes.ContainsKey("P1999_4_430"))
            {
                Command.Parameters.Add("@P1999_5_364", MapType("P1999_5_364")).Value = changes["P1999_4_430"];
                if (attrString != null)
                {
                    attrString += ",";
                }
                attrString += MapColumn("P1999_5_364") + "=?";
            }
            if (changes.ContainsKey("P1999_4_431"))
            {
                Command.Parameters.Add("@P1999_5_365", MapType("P1999_5_365")).Value = changes["P1999_4_431"];
                if (attrString != null)
                {
                    attrString += ",";
                }
                attrString += MapColumn("P1999_5_365") + "=?";
            }
            if (changes.ContainsKey("P1999_4_432"))
            {
                Command.Parameters.Add("@P1999_5_366", MapType("P1999_5_366")).Value = changes["P1999_4_432"];
                if (attrString != null)
                {
                    attrString += ",";
                }
                attrString += MapColumn("P1999_5_366") + "=?";
            }
            if (changes.ContainsKey("P1999_4_433"))
            {
                Command.Parameters.Add("@P1999_5_367", MapType("P1999_5_367")).Value = changes["P1999_4_433"];
                if (attrString != null)
                {
                    attrString += ",";
                }
                attrString += MapColumn("P1999_5_367") + "=?";
            }

            #endregion

            // O1999_5 is updated only when at least one of the five mapped fields changed.
            if (attrString != null)
            {
                // The Guid key of the record is fetched here and bound last, to fill the final "?"
                // of the UPDATE on O1999_5. The integer id is written straight into the SQL text.
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1999_4_25") + " FROM " + MapTable("O1999_4") + " WHERE " + MapColumn("P1999_4_26") + "=" + id;
                Command.Parameters.Add("@P1999_5_33", MapType("P1999_5_33")).Value = Command.ExecuteScalar();
                Command.CommandText = "UPDATE " + MapTable("O1999_5") + " SET " + attrString + " WHERE " + MapColumn("P1999_5_33") + "=?";
                Command.ExecuteNonQuery();
            }

            // The parameters are cleared again so the O1999_5 bindings do not leak into the next
            // queries.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_4_26", MapType("P1999_4_26")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1999_4_28") + " FROM " + MapTable("O1999_4") + " WHERE " + MapColumn("P1999_4_26") + "=?";
            // Convert.ToString turns a null result into an empty string, so Contains does not
            // throw.
            string attached = Convert.ToString(Command.ExecuteScalar());
            // When the current language is not yet tagged, it is appended: with "|en|" and Lang
            // "zh" the value becomes "|en|zh|". Add throws if the caller already put P1999_4_28 in
            // changes.
            if (!attached.Contains("|" + Lang + "|"))
            {
                changes.Add("P1999_4_28", attached + Lang + "|");
            }

            StringBuilder sbCmdText = new StringBuilder("UPDATE " + MapTable("O1999_4") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sbCmdText, changes);
            // The id parameter is added after PrepareParameters so it binds to the trailing WHERE
            // placeholder.
            Command.Parameters.Add("@P1999_4_26", MapType("P1999_4_26")).Value = id;
            Command.CommandText = sbCmdText + " WHERE " + MapColumn("P1999_4_26") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary> /// 删除信息 /// </summary> /// <param name="id">待删除信息编号</param>
        public void Delete(int id)
        {
            // This deletes only the O1999_4 row; it does not touch O1999_5.
            Command.CommandText = "DELETE FROM " + MapTable("O1999_4") + " WHERE " + MapColumn("P1999_4_26") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1999_4_26", MapType("P1999_4_26")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary> /// 分页方式获取信息列表 /// </summary> /// <param name="page">页码,从第1页开始,指定为-1时将返回所有信息</param> /// <param name="pageSize">每页显示的记录数</param> /// <param name="condition">查询条件</param> /// <param name="sort">排序方式</param> /// <returns>数据表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt = new DataTable();

            // The table columns use the keys of the Get dictionary, and their types come from
            // MapCSType.
            dt.Columns.Add("P1999_4_25", MapCSType("P1999_4_25"));
            dt.Columns.Add("P1999_4_26", MapCSType("P1999_4_26"));
            dt.Columns.Add("P1999_4_27", MapCSType("P1999_4_27"));
            dt.Columns.Add("P1999_4_430", MapCSType("P1999_4_430"));
            dt.Columns.Add("P1999_4_431", MapCSType("P1999_4_431"));
            dt.Columns.Add("P1999_4_432", MapCSType("P1999_4_432"));
            dt.Columns.Add("P1999_4_433", MapCSType("P1999_4_433"));
            Command.Parameters.Clear();

            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // Every list is limited to records whose language tag contains the current Lang.
                // ParseCondition then runs over the whole builder, including this filter, which
                // uses the raw P1999_4_28 name.
                sbCondition.Append(" WHERE P1999_4_28 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition, "");
            }
            else
            {
                sbCondition.Append(" WHERE " + MapColumn("P1999_4_28") + " LIKE '%|" + Lang + "|%'");
            }
            if (!string.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // Without a sort, the newest inner ids come first.
                sort = " ORDER BY " + MapColumn("P1999_4_26") + " DESC";
            }

            StringBuilder sqlCmd = new StringBuilder("SELECT");
            // TOP fetches every row up to the end of the requested page; earlier pages are skipped
            // on the client. Page 3 with size 10 gives TOP 30, skips 20 rows and keeps 10.
            if (page > 0 && pageSize > 0)
            {
                sqlCmd.Append(" TOP " + (page * pageSize));
            }
            sqlCmd.Append(" " + MapColumn("P1999_4_25"));
            sqlCmd.Append("," + MapColumn("P1999_4_26"));
            sqlCmd.Append("," + MapColumn("P1999_4_27", Lang));
            sqlCmd.Append("," + MapColumn("P1999_4_430"));
            sqlCmd.Append("," + MapColumn("P1999_4_431"));
            sqlCmd.Append("," + MapColumn("P1999_4_432"));
            sqlCmd.Append("," + MapColumn("P1999_4_433"));
            sqlCmd.Append(" FROM " + MapTable("O1999_4"));
            sqlCmd.Append(sbCondition + sort);
            Command.CommandText = sqlCmd.ToString();
            int rsNo = 0, rsCount = 0;
            // With page -1 this value is negative, but it is unused because paging is switched off
            // in the loop.
            int skip = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // Rows are skipped until rsNo reaches skip, and the loop stops once pageSize rows
                // have been kept.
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
                dr["P1999_4_25"] = DataReader[i++];
                dr["P1999_4_26"] = DataReader[i++];
                dr["P1999_4_27"] = DataReader[i++];
                dr["P1999_4_430"] = DataReader[i++];
                dr["P1999_4_431"] = DataReader[i++];
                // As in Get, an empty P1999_4_432 is filled from the inner id in column 1.
                dr["P1999_4_432"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i]; i++;
                dr["P1999_4_433"] = DataReader[i++];
                dt.Rows.Add(dr);
                rsCount++;
            }
            // The shared reader is closed before returning, so the Command can run the next query.
            DataReader.Close();
            return dt;
        }

        /// <summary> /// 获取记录数 /// </summary> /// <param name="condition">查询条件</param> /// <returns>记录数</returns>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            StringBuilder sbCondition = new StringBuilder();
            if (!string.IsNullOrEmpty(condition))
            {
                // This uses the same language filter as List, so the count matches the rows List
                // can page through.
                sbCondition.Append(" WHERE P1999_4_28 LIKE '%|" + Lang + "|%' AND ");
                sbCondition.Append("(" + condition + ")");
                ParseCondition(sbCondition, "");
            }
            else
            {
                sbCondition.Append(" WHERE " + MapColumn("P1999_4_28") + " LIKE '%|" + Lang + "|%'");
            }
            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1999_4") + sbCondition;
            // Convert.ToInt32 handles whatever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// This explicit interface member passes reads and writes through to the CheckRight member
        /// inherited from OleDbBase.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return CheckRight; }
            set { CheckRight = value; }
        }
    }
}
