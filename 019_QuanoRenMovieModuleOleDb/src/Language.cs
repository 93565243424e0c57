/*
 * Reads and writes records of the table mapped from O1998_3 through the Command and DataReader
 * inherited from OleDbBase, building SQL text from MapTable and MapColumn and binding values to
 * positional "?" placeholders. Because the one Command is shared, most methods clear its
 * parameters first and add new ones in the same order as the placeholders. Column P1998_3_23 holds
 * a pipe-delimited list of Lang values: Add seeds it, Modify appends the current Lang, and List
 * and GetRecordCount keep only rows that contain it. Modify also copies some changes into tables
 * O1998_8 and O1998_5, keyed by the P1998_3_21 value looked up from the record number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using QuanoRen.Base;
using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.OleDb
{
    /// <summary>
    /// قالب برنامه نویسی فایل زبان در دسترسی به پایگاه داده
    /// </summary>
    public class Language : OleDbBase, ILanguage, IDalBase
    {
        /// <summary>
        /// دریافت کلید اصلی اداری
        /// </summary>
        /// <param name="guid">کلید اصلی اصلی</param>
        /// <returns>کلید اصلی اداری</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // OleDb binds parameters by position, not by name, so any parameter left over from an
            // earlier call would shift this value away from the single "?" below.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_3_21", MapType("P1998_3_21")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1998_3_22") + " FROM " + MapTable("O1998_3") + " WHERE " + MapColumn("P1998_3_21") + "=?";
            // ExecuteScalar gives null when no row matches, and that case is turned into 0 instead
            // of a cast failure.
            var result = Command.ExecuteScalar();
            if (result == null) return 0;

            return (int)result;
        }

        /// <summary>
        /// دریافت کلید اصلی اصلی
        /// </summary>
        /// <param name="id">کلید اصلی اداری</param>
        /// <returns>کلید اصلی اصلی</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_3_22", MapType("P1998_3_22")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_3_21") + " FROM " + MapTable("O1998_3") + " WHERE " + MapColumn("P1998_3_22") + "=?";
            var result = Command.ExecuteScalar();
            // With no matching row the result is Guid.Empty, the same way GetInnerIDFromGuid falls
            // back to 0.
            if (result == null) return Guid.Empty;

            return (Guid)result;
        }

        /// <summary>
        /// دریافت یک زبان خاص
        /// </summary>
        /// <param name="id">کلید یگانه</param>
        /// <returns>کتابخانه‌ی رکورد</returns>
        public Dictionary<string, object> Get(object id)
        {
            var dic = new Dictionary<string, object>();
            // The column order here is fixed; the reads by index further down and the DBNull
            // fallback to index 1 depend on it.
            var sbSql = new StringBuilder("SELECT TOP 1");
            sbSql.Append(" " + MapColumn("P1998_3_21"));
            sbSql.Append("," + MapColumn("P1998_3_22"));
            sbSql.Append("," + MapColumn("P1998_3_24", Lang));
            sbSql.Append("," + MapColumn("P1998_3_284"));
            sbSql.Append("," + MapColumn("P1998_3_285"));
            sbSql.Append("," + MapColumn("P1998_3_286"));
            sbSql.Append("," + MapColumn("P1998_3_287"));
            sbSql.Append(" FROM " + MapTable("O1998_3"));
            var found = false;
            // A string id is first matched against column P1998_3_286. Only this branch sets
            // CommandText directly and leaves sbSql without a WHERE, so the fallback below can
            // still append its own WHERE.
            if (id is string)
            {
                Command.CommandText = sbSql + " WHERE " + MapColumn("P1998_3_286") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1998_3_286", MapType("P1998_3_286")).Value = id;
                // On a match the reader stays open and is read by the shared code after the
                // fallback block.
                DataReader = Command.ExecuteReader();
                found = DataReader.HasRows;
                if (!found)
                {
                    DataReader.Close();
                    // When nothing matches, a string of 32 hex digits (hyphens and braces
                    // optional) becomes a Guid and takes the P1998_3_21 branch. An all-digit
                    // string such as "42" stays a string and takes the P1998_3_22 branch. Any
                    // other string ends the lookup with null.
                    if (System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\{?[a-fA-F0-9]{8}(-?[a-fA-F0-9]{4}){3}-?[a-fA-F0-9]{12}\}?$")) id = new Guid(id.ToString());
                    else if (!System.Text.RegularExpressions.Regex.IsMatch(id.ToString(), @"^\d+$")) return null;
                }
            }

            if (!found)
            {
                // Only a Guid uses the P1998_3_21 branch. Every other id, including numbers and
                // all-digit strings, is compared with P1998_3_22.
                if (id is Guid)
                {
                    sbSql.Append(" WHERE " + MapColumn("P1998_3_21") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_3_21", MapType("P1998_3_21")).Value = id;
                }
                else
                {
                    sbSql.Append(" WHERE " + MapColumn("P1998_3_22") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1998_3_22", MapType("P1998_3_22")).Value = id;
                }

                Command.CommandText = sbSql.ToString();
                DataReader = Command.ExecuteReader();
                // An empty result closes the reader and returns null, so callers must test for
                // null instead of an empty dictionary.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
            }

            // Read is not checked because HasRows was true on both paths that reach this point.
            DataReader.Read();
            int i = 0;
            dic["P1998_3_21"] = DataReader[i++];
            dic["P1998_3_22"] = DataReader[i++];
            dic["P1998_3_24"] = DataReader[i++];
            dic["P1998_3_284"] = DataReader[i++];
            dic["P1998_3_285"] = DataReader[i++];

            // If P1998_3_286 is DBNull, the value of P1998_3_22 (index 1) is stored under that key
            // instead.
            dic["P1998_3_286"] = DataReader[i] == DBNull.Value ? DataReader[1] : DataReader[i];
            i++;

            dic["P1998_3_287"] = DataReader[i++];
            DataReader.Close();

            return dic;
        }

        /// <summary>
        /// افزودن یک زبان خاص
        /// </summary>
        /// <param name="item">آیتم افزوده شده</param>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // This changes the caller's dictionary. For a Lang of L the list starts as "|L|".
            // Dictionary.Add throws if item already holds this key.
            item.Add("P1998_3_23", "|" + Lang + "|");
            var fields = new StringBuilder();
            var values = new StringBuilder();
            PrepareParameters(fields, values, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1998_3") + "(" + fields + ") VALUES(" + values + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// ویرایش زبان
        /// </summary>
        /// <param name="id">زبان مورد نظر</param>
        /// <param name="changes">تغییرات</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The same five change keys are written twice, first to O1998_8 in pass 0 and then to
            // O1998_5 in pass 1. Each pass resets the parameters and sql and has its own column
            // names.
            for(int i = 0; i < 2; i++)
            {
                Command.Parameters.Clear();
                string sql = null;
                switch(i)
                {
                    case 0:
                        // The name change is looked up under "P1998_3_24" with Lang appended, not
                        // under the bare key.
                        if (changes.ContainsKey("P1998_3_24" + Lang))
                        {
                            Command.Parameters.Add("@P1998_8_160", MapType("P1998_8_160")).Value = changes["P1998_3_24" + Lang];
                            sql = MapColumn("P1998_8_160", Lang) + "=?";
                        }

                        if (changes.ContainsKey("P1998_3_284"))
                        {
                            Command.Parameters.Add("@P1998_8_236", MapType("P1998_8_236")).Value = changes["P1998_3_284"];
                            // A comma is added only when an earlier assignment is already in sql,
                            // so the SET list never starts with a separator.
                            if (sql != null)
                                sql += ",";
                            sql += MapColumn("P1998_8_236") + "=?";
                        }

                        if (changes.ContainsKey("P1998_3_285"))
                        {
                            Command.Parameters.Add("@P1998_8_237", MapType("P1998_8_237")).Value = changes["P1998_3_285"];
                            if (sql != null)
                                sql += ",";
                            sql += MapColumn("P1998_8_237") + "=?";
                        }

                        if (changes.ContainsKey("P1998_3_286"))
                        {
                            Command.Parameters.Add("@P1998_8_238", MapType("P1998_8_238")).Value = changes["P1998_3_286"];
                            if (sql != null)
                                sql += ",";
                            sql += MapColumn("P1998_8_238") + "=?";
                        }

                        if (changes.ContainsKey("P1998_3_287"))
                        {
                            Command.Parameters.Add("@P1998_8_239", MapType("P1998_8_239")).Value = changes["P1998_3_287"];
                            if (sql != null)
                                sql += ",";
                            sql += MapColumn("P1998_8_239") + "=?";
                        }

                        // A pass that found none of its keys sends no queries.
                        if (sql != null)
                        {
                            // The key lookup joins the int id straight into the text and has no
                            // placeholder of its own. The SET parameters are already in the
                            // collection, and the key parameter is added after them so that it
                            // lines up with the last "?", the one in the WHERE clause.
                            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_3_21") + " FROM " + MapTable("O1998_3") + " WHERE " + MapColumn("P1998_3_22") + "=" + id;
                            Command.Parameters.Add("@P1998_8_131", MapType("P1998_8_131")).Value = Command.ExecuteScalar();
                            Command.CommandText = "UPDATE " + MapTable("O1998_8") + " SET " + sql + " WHERE " + MapColumn("P1998_8_131") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        break;
                    case 1:
                        // This pass uses the same steps as pass 0, but with the O1998_5 columns
                        // and key P1998_5_40.
                        if (changes.ContainsKey("P1998_3_24" + Lang))
                        {
                            Command.Parameters.Add("@P1998_5_67", MapType("P1998_5_67")).Value = changes["P1998_3_24" + Lang];
                            sql = MapColumn("P1998_5_67", Lang) + "=?";
                        }

                        if (changes.ContainsKey("P1998_3_284"))
                        {
                            Command.Parameters.Add("@P1998_5_261", MapType("P1998_5_261")).Value = changes["P1998_3_284"];
                            if (sql != null)
                                sql += ",";
                            sql += MapColumn("P1998_5_261") + "=?";
                        }

                        if (changes.ContainsKey("P1998_3_285"))
                        {
                            Command.Parameters.Add("@P1998_5_262", MapType("P1998_5_262")).Value = changes["P1998_3_285"];
                            if (sql != null)
                                sql += ",";
                            sql += MapColumn("P1998_5_262") + "=?";
                        }

                        if (changes.ContainsKey("P1998_3_286"))
                        {
                            Command.Parameters.Add("@P1998_5_263", MapType("P1998_5_263")).Value = changes["P1998_3_286"];
                            if (sql != null)
                                sql += ",";
                            sql += MapColumn("P1998_5_263") + "=?";
                        }

                        if (changes.ContainsKey("P1998_3_287"))
                        {
                            Command.Parameters.Add("@P1998_5_264", MapType("P1998_5_264")).Value = changes["P1998_3_287"];
                            if (sql != null)
                                sql += ",";
                            sql += MapColumn("P1998_5_264") + "=?";
                        }

                        if (sql != null)
                        {
                            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1998_3_21") + " FROM " + MapTable("O1998_3") + " WHERE " + MapColumn("P1998_3_22") + "=" + id;
                            Command.Parameters.Add("@P1998_5_40", MapType("P1998_5_40")).Value = Command.ExecuteScalar();
                            Command.CommandText = "UPDATE " + MapTable("O1998_5") + " SET " + sql + " WHERE " + MapColumn("P1998_5_40") + "=?";
                            Command.ExecuteNonQuery();
                        }
                        break;
                }
            }

            // After both passes, this reads the current language list of the record.
            // Convert.ToString turns a null or DBNull result into an empty string.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_3_22", MapType("P1998_3_22")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1998_3_23") + " FROM " + MapTable("O1998_3") + " WHERE " + MapColumn("P1998_3_22") + "=?";
            var available = Convert.ToString(Command.ExecuteScalar());
            // The current Lang is added only when it is missing. For example, "|a|" with Lang b
            // becomes "|a|b|". This changes the caller's dictionary and throws if changes already
            // holds P1998_3_23.
            if (!available.Contains("|" + Lang + "|"))
                changes.Add("P1998_3_23", available + Lang + "|");
            var sbSql = new StringBuilder("UPDATE " + MapTable("O1998_3") + " SET ");
            Command.Parameters.Clear();
            PrepareParameters(sbSql, changes);
            // The id parameter is added after PrepareParameters so that it binds to the trailing
            // WHERE "?".
            Command.Parameters.Add("@P1998_3_22", MapType("P1998_3_22")).Value = id;
            Command.CommandText = sbSql + " WHERE " + MapColumn("P1998_3_22") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// حذف یک زبان خاص
        /// </summary>
        /// <param name="id">شماره‌ی شناسه</param>
        public void Delete(int id)
        {
            // Only the O1998_3 row is deleted here; this method sends no statements to O1998_8 or
            // O1998_5.
            Command.CommandText = "DELETE FROM " + MapTable("O1998_3") + " WHERE " + MapColumn("P1998_3_22") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1998_3_22", MapType("P1998_3_22")).Value = id;
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// لیست زبان‌ها
        /// </summary>
        /// <param name="page">شماره صفحه</param>
        /// <param name="pageSize">تعداد موارد در هر صفحه</param>
        /// <param name="condition">شرط</param>
        /// <param name="sort">مرتب‌سازی</param>
        /// <returns>فهرست زبان‌ها</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The column types come from MapCSType, and the order matches the SELECT below so that
            // the reads by index line up.
            var dt = new DataTable();
            dt.Columns.Add("P1998_3_21", MapCSType("P1998_3_21"));
            dt.Columns.Add("P1998_3_22", MapCSType("P1998_3_22"));
            dt.Columns.Add("P1998_3_24", MapCSType("P1998_3_24"));
            dt.Columns.Add("P1998_3_284", MapCSType("P1998_3_284"));
            dt.Columns.Add("P1998_3_285", MapCSType("P1998_3_285"));
            dt.Columns.Add("P1998_3_286", MapCSType("P1998_3_286"));
            dt.Columns.Add("P1998_3_287", MapCSType("P1998_3_287"));
            Command.Parameters.Clear();
            var the_condition = new StringBuilder();
            // A caller condition is wrapped in parentheses and joined with AND to the Lang filter,
            // and the whole builder is then passed to ParseCondition.
            if (!string.IsNullOrEmpty(condition))
            {
                the_condition.Append(" WHERE P1998_3_23 LIKE '%|" + Lang + "|%' AND ");
                the_condition.Append("(" + condition + ")");
                ParseCondition(the_condition, "");
            }
            else
                the_condition.Append(" WHERE " + MapColumn("P1998_3_23") + " LIKE '%|" + Lang + "|%'");
            // With no sort given, the newest records by P1998_3_22 come first.
            if (!string.IsNullOrEmpty(sort))
                sort = " ORDER BY " + ParseSort(sort, "");
            else
                sort = " ORDER BY " + MapColumn("P1998_3_22") + " DESC";
            var sbSql = new StringBuilder("SELECT");
            // TOP fetches every row up to the end of the requested page, and the loop then skips
            // the earlier pages. For page 3 and pageSize 10, TOP 30 is sent, the first 20 rows are
            // skipped and 10 are kept. If page or pageSize is 0 or less, no TOP is sent.
            if (page > 0 && pageSize > 0)
                sbSql.Append(" TOP " + (page * pageSize));
            sbSql.Append(" " + MapColumn("P1998_3_21"));
            sbSql.Append("," + MapColumn("P1998_3_22"));
            sbSql.Append("," + MapColumn("P1998_3_24", Lang));
            sbSql.Append("," + MapColumn("P1998_3_284"));
            sbSql.Append("," + MapColumn("P1998_3_285"));
            sbSql.Append("," + MapColumn("P1998_3_286"));
            sbSql.Append("," + MapColumn("P1998_3_287"));
            sbSql.Append(" FROM " + MapTable("O1998_3"));
            sbSql.Append(the_condition + sort);
            Command.CommandText = sbSql.ToString();
            var i = 0;
            var r = 0;
            var start = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();
            while (DataReader.Read())
            {
                // A pageSize of -1 turns off both skipping and the limit, so every filtered row is
                // returned. With pageSize 0 the loop stops at once and the table is empty. With
                // page 0 and pageSize 10, start is -10, so the first 10 rows are returned.
                if (pageSize != -1)
                {
                    if (i < start)
                    {
                        i++;
                        continue;
                    }
                    if (r == pageSize)
                        break;
                }
                var row = dt.NewRow();
                var n = 0;
                row["P1998_3_21"] = DataReader[n++];
                row["P1998_3_22"] = DataReader[n++];
                row["P1998_3_24"] = DataReader[n++];
                row["P1998_3_284"] = DataReader[n++];
                row["P1998_3_285"] = DataReader[n++];

                // The same DBNull fallback as in Get: a missing P1998_3_286 takes the P1998_3_22
                // value.
                row["P1998_3_286"] = DataReader[n] == DBNull.Value ? DataReader[1] : DataReader[n];
                n++;

                row["P1998_3_287"] = DataReader[n++];
                dt.Rows.Add(row);
                r++;
            }

            // The reader is closed only after the loop ends, whether by break or by running out of
            // rows, so the shared DataReader is free for the next call.
            DataReader.Close();
            return dt;
        }

        /// <summary>
        /// دریافت تعداد رکوردهای موجود
        /// </summary>
        /// <param name="condition">شرط فیلتر رکوردها</param>
        /// <returns>تعداد یافت شده</returns>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();
            var the_condition = new StringBuilder();
            // The filter is built the same way as in List, so the count covers the rows List would
            // return before paging.
            if (!string.IsNullOrEmpty(condition))
            {
                the_condition.Append(" WHERE P1998_3_23 LIKE '%|" + Lang + "|%' AND ");
                the_condition.Append("(" + condition + ")");
                ParseCondition(the_condition, "");
            }
            else
                the_condition.Append(" WHERE " + MapColumn("P1998_3_23") + " LIKE '%|" + Lang + "|%'");

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1998_3") + the_condition;
            // Convert.ToInt32 accepts whichever numeric type the provider returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }

        /// <summary>
        /// This explicit interface member passes reads and writes through to the inherited
        /// CheckRight member.
        /// </summary>
        bool IDalBase.CheckRight
        {
            get { return CheckRight; }
            set { CheckRight = value; }
        }
    }
}
