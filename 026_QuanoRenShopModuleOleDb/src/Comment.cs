/*
 * Reads and writes rows of the table mapped from O1896_22 through the inherited shared Command and
 * DataReader, building SQL text from MapTable and MapColumn names and binding values to positional
 * ? placeholders. Each row has two keys: a Guid in P1896_22_376 and an int in P1896_22_377.
 * GetInnerIDFromGuid and GetGuidFromInnerID convert between them, and Get accepts either. Add and
 * Modify stamp P1896_22_388 with a pipe-delimited list of Lang values, and List and GetRecordCount
 * only return rows whose list contains the current Lang. List and GetRecordCount join O1896_2 as m
 * and rewrite conditions on P1896_22_389 and P1896_22_390 into conditions on m's columns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace QuanoRen.ShopModule.OleDb
{
    /// <summary>
    /// [عایق دیدگاه-موقت] دسترسی به بانک داده ها
    /// </summary>
    public class Comment:Base.OleDbBase, QuanoRen.ShopModule.Dal.IComment
    {
        /// <summary>
        /// گرفتن شماره ردیف مقدار دانه ای با کمک انگشتی
        /// </summary>
        /// <param name="guid">کلید یکتای مورد جستجو</param>
        /// <returns>شماره ردیف مقدار دانه ای</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Clears parameters left on the shared Command by earlier calls. OleDb binds ?
            // placeholders by position, so leftover parameters would shift every binding.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_22_376", MapType("P1896_22_376")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1896_22_377") + " FROM " + MapTable("O1896_22") + " WHERE " + MapColumn("P1896_22_376") + "=?";
            object result = Command.ExecuteScalar();
            // ExecuteScalar yields null when no row matches, so an unknown Guid gives 0; a match
            // is cast straight to int.
            if (result == null) return 0;
            return (int)result;
        }

        /// <summary>
        /// گرفتن انگشتی با کمک شماره ردیف مقدار دانه ای
        /// </summary>
        /// <param name="id">کلید مورد جستجو</param>
        /// <returns>انگشتی</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_22_377", MapType("P1896_22_377")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_22_376") + " FROM " + MapTable("O1896_22") + " WHERE " + MapColumn("P1896_22_377") + "=?";
            object result = Command.ExecuteScalar();
            // An inner ID with no row gives Guid.Empty.
            if (result == null) return Guid.Empty;
            return (Guid)result;
        }
        /// <summary>
        /// گرفتن رکورد
        /// </summary>
        /// <returns>مجموعه مقادیر رکورد</returns>
        public Dictionary<string, object> Get(object id)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();

            // Selects eleven columns in a fixed order. The reads below go by position, so adding
            // or moving a column needs the same change in both places.
            StringBuilder sbSql = new StringBuilder("SELECT TOP 1");

            sbSql.Append(" " + MapColumn("P1896_22_376"));
            sbSql.Append("," + MapColumn("P1896_22_377"));
            sbSql.Append("," + MapColumn("P1896_22_378"));
            sbSql.Append("," + MapColumn("P1896_22_379"));
            sbSql.Append("," + MapColumn("P1896_22_380"));
            sbSql.Append("," + MapColumn("P1896_22_381"));
            sbSql.Append("," + MapColumn("P1896_22_382"));
            sbSql.Append("," + MapColumn("P1896_22_383"));
            sbSql.Append("," + MapColumn("P1896_22_384"));
            sbSql.Append("," + MapColumn("P1896_22_385"));
            sbSql.Append("," + MapColumn("P1896_22_386"));
            sbSql.Append(" FROM " + MapTable("O1896_22"));
            // A Guid id is matched against P1896_22_376; any other value, such as an int 42, is
            // bound to P1896_22_377.
            if (id is Guid)
            {
                sbSql.Append(" WHERE " + MapColumn("P1896_22_376") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_22_376", MapType("P1896_22_376")).Value = id;
            }
            else
            {
                sbSql.Append(" WHERE " + MapColumn("P1896_22_377") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_22_377", MapType("P1896_22_377")).Value = id;
            }
            Command.CommandText = sbSql.ToString();

            DataReader = Command.ExecuteReader();
            // With no matching row the result is null, not an empty dictionary. The reader is
            // closed first so the shared Command can run later statements.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int idx = 0;

            values["P1896_22_376"] = DataReader[idx++];

            values["P1896_22_377"] = DataReader[idx++];

            values["P1896_22_378"] = DataReader[idx++];

            // DBNull in P1896_22_379, P1896_22_382 and P1896_22_385 is stored as Guid.Empty, so
            // callers never see DBNull for these three; the other columns keep DBNull as read.
            values["P1896_22_379"] = DataReader[idx] == DBNull.Value ? Guid.Empty : DataReader[idx];
            idx++;

            values["P1896_22_380"] = DataReader[idx++];

            values["P1896_22_381"] = DataReader[idx++];

            values["P1896_22_382"] = DataReader[idx] == DBNull.Value ? Guid.Empty : DataReader[idx];
            idx++;

            values["P1896_22_383"] = DataReader[idx++];

            values["P1896_22_384"] = DataReader[idx++];

            values["P1896_22_385"] = DataReader[idx] == DBNull.Value ? Guid.Empty : DataReader[idx];
            idx++;

            values["P1896_22_386"] = DataReader[idx++];

            DataReader.Close();
            return values;
        }

        /// <summary>
        /// اضافه کردن رکورد
        /// </summary>
        /// <param name="item">مجموعه مقادیر</param>
        public void Add(Dictionary<string, object> item)
        {
            Command.Parameters.Clear();
            // Puts the current Lang wrapped in pipes, for example |A|, into the caller's own
            // dictionary. Dictionary.Add throws if the caller already supplied this key.
            item.Add("P1896_22_388","|" + Lang + "|");
            StringBuilder strColumns = new StringBuilder();
            StringBuilder strValues = new StringBuilder();
            PrepareParameters(strColumns, strValues, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1896_22") + "(" + strColumns + ") VALUES(" + strValues + ")";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// ویرایش رکورد
        /// </summary>
        /// <param name="id">کلید اصلی رکورد</param>
        /// <param name="changes">مجموعه تغییرات</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // بروز رسانی پس زمینه برای چند زبانه
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_22_377", MapType("P1896_22_377")).Value = id;
            // Reads the row's current language list so that it can be extended rather than
            // overwritten.
            Command.CommandText = "SELECT " + MapColumn("P1896_22_388") + " FROM " + MapTable("O1896_22") + " WHERE " + MapColumn("P1896_22_377") + "=?";
            // Convert.ToString turns a null result (no row) or DBNull into an empty string, so the
            // Contains test below fails and the key is added.
            string lang = Convert.ToString(Command.ExecuteScalar());
            // Example: stored |A| with Lang B becomes |A|B|, while Lang A leaves changes
            // untouched. An empty stored value becomes B| with no leading pipe.
            if (!lang.Contains("|" + Lang + "|"))
            {
                changes.Add("P1896_22_388", lang + Lang + "|");
            }

            // قرار دادن مقدار متغیرهای تغییر یافته در عبارت بروز رسانی
            StringBuilder strSql = new StringBuilder("UPDATE " + MapTable("O1896_22") + " SET ");
            // Parameters are cleared again so that those added for the SET clause come first and
            // the id added after them lines up with the final ? in WHERE.
            Command.Parameters.Clear();
            PrepareParameters(strSql, changes);
            Command.Parameters.Add("@P1896_22_377", MapType("P1896_22_377")).Value = id;
            Command.CommandText = strSql + " WHERE " + MapColumn("P1896_22_377") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// حذف رکورد
        /// </summary>
        /// <param name="id">کلید اصلی رکورد</param>
        public void Delete(int id)
        {
            // The Guid is fetched before the delete, while the row still exists; after the delete
            // the lookup would return Guid.Empty.
            Guid guid = GetGuidFromInnerID(id);
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_22_377", MapType("P1896_22_377")).Value = id;
            Command.CommandText = "DELETE FROM " + MapTable("O1896_22") + " WHERE " + MapColumn("P1896_22_377") + "=?";
            Command.ExecuteNonQuery();

            // Sets P1896_22_379 to null on every row whose value equals the deleted row's Guid, so
            // no remaining row holds that value.
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_22_379", MapType("P1896_22_379")).Value = guid;
            Command.CommandText = "UPDATE " + MapTable("O1896_22") + " SET " + MapColumn("P1896_22_379") + "=null WHERE " + MapColumn("P1896_22_379") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// فهرست رکوردها
        /// </summary>
        /// <param name="page">شماره صحفه</param>
        /// <param name="pageSize">تعداد در صحفه</param>
        /// <returns>جدول فهرست رکوردها</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The result has the eleven O1896_22 columns plus P1896_22_389 and P1896_22_390, which
            // are filled from the joined m table.
            DataTable dataTable = new DataTable();
            
            dataTable.Columns.Add("P1896_22_376", MapCSType("P1896_22_376"));
            
            dataTable.Columns.Add("P1896_22_377", MapCSType("P1896_22_377"));
            
            dataTable.Columns.Add("P1896_22_378", MapCSType("P1896_22_378"));
            
            dataTable.Columns.Add("P1896_22_379", MapCSType("P1896_22_379"));
            
            dataTable.Columns.Add("P1896_22_380", MapCSType("P1896_22_380"));
            
            dataTable.Columns.Add("P1896_22_381", MapCSType("P1896_22_381"));
            
            dataTable.Columns.Add("P1896_22_382", MapCSType("P1896_22_382"));
            
            dataTable.Columns.Add("P1896_22_383", MapCSType("P1896_22_383"));
            
            dataTable.Columns.Add("P1896_22_384", MapCSType("P1896_22_384"));
            
            dataTable.Columns.Add("P1896_22_385", MapCSType("P1896_22_385"));
            
            dataTable.Columns.Add("P1896_22_386", MapCSType("P1896_22_386"));

            dataTable.Columns.Add("P1896_22_389", MapCSType("P1896_22_389"));
            dataTable.Columns.Add("P1896_22_390", MapCSType("P1896_22_390"));

            Command.Parameters.Clear();

            //شرط-با جداول مرتبط
            string strJoin = " INNER JOIN " + MapTable("O1896_2") + " AS m ON m." + MapColumn("P1896_2_24") + "=mc." + MapColumn("P1896_22_378");

            //شرط-مشخصات رکوردها
            StringBuilder strCondition = new StringBuilder();

            // A caller condition is joined to the language filter with AND and wrapped in
            // parentheses, so an OR inside it cannot bypass the language filter.
            if (!String.IsNullOrEmpty(condition))
            {
                strCondition.Append(" WHERE P1896_22_388 LIKE '%|" + Lang + "|%' AND ");
                strCondition.Append("(" + condition + ")");

                // Rewrites a P1896_22_389 = value comparison as a comparison on m's mapped
                // P1896_2_25. The v group is greedy and takes everything after the equals sign up
                // to the last whitespace or the end of the text.
                Match match = Regex.Match(strCondition.ToString(), @"(?<!\w)P1896_22_389\s?=\s?(?<v>.*)(\s|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    strCondition.Remove(match.Index, match.Length);
                    strCondition.Insert(match.Index, " m." + MapColumn("P1896_2_25") + "=" + match.Groups["v"].Value + " ");
                }

                // Rewrites a quoted P1896_22_390 value in the same way. The \1 backreference
                // requires the same closing quote, followed by whitespace, a parenthesis or the
                // end. For example, P1896_22_390="abc" becomes m.<mapped P1896_2_30 for
                // Lang>='abc'.
                match = Regex.Match(strCondition.ToString(), @"(?<!\w)P1896_22_390\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    strCondition.Remove(match.Index, match.Length);
                    strCondition.Insert(match.Index, " m." + MapColumn("P1896_2_30", Lang) + "='" + match.Groups["v"].Value + "' ");
                }

                // Runs after both rewrites, so ParseCondition gets text that already names m's
                // columns; mc is the alias given to O1896_22 in the FROM clause.
                ParseCondition(strCondition, "mc");
            }
            else
            {
                // With no condition, only the language filter applies, using the mapped column
                // qualified by mc.
                strCondition.Append(" WHERE mc." + MapColumn("P1896_22_388") + " LIKE '%|" + Lang + "|%'");
            }

            if (!String.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "mc");
            }
            else
            {
                // The default order puts the highest inner ID first.
                sort = " ORDER BY mc." + MapColumn("P1896_22_377") + " DESC";
            }

            //عبارت تعداد صحفه در یک جستجو
            StringBuilder strSql = new StringBuilder("SELECT");
            // TOP page*pageSize fetches every row up to the end of the requested page. For
            // example, page 3 with pageSize 10 gives TOP 30, and the loop skips the first 20.
            if (page > 0 && pageSize > 0)
            {
                strSql.Append(" TOP " + (page * pageSize));
            }

            strSql.Append(" mc." + MapColumn("P1896_22_376"));
            strSql.Append(",mc." + MapColumn("P1896_22_377"));
            strSql.Append(",mc." + MapColumn("P1896_22_378"));
            strSql.Append(",mc." + MapColumn("P1896_22_379"));
            strSql.Append(",mc." + MapColumn("P1896_22_380"));
            strSql.Append(",mc." + MapColumn("P1896_22_381"));
            strSql.Append(",mc." + MapColumn("P1896_22_382"));
            strSql.Append(",mc." + MapColumn("P1896_22_383"));
            strSql.Append(",mc." + MapColumn("P1896_22_384"));
            strSql.Append(",mc." + MapColumn("P1896_22_385"));
            strSql.Append(",mc." + MapColumn("P1896_22_386"));

            strSql.Append(",m." + MapColumn("P1896_2_25"));
            strSql.Append(",m." + MapColumn("P1896_2_30", Lang));

            strSql.Append(" FROM " + MapTable("O1896_22") + " AS mc");
            strSql.Append(strJoin + strCondition + sort);
            Command.CommandText = strSql.ToString();

            int readedRecord = 0;
            int recordCount = 0;
            // For page 0 or below, offset is zero or negative, so the loop skips nothing and keeps
            // the first pageSize rows.
            int offset = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();

            while (DataReader.Read())
            {
                // With pageSize -1, no TOP was added and neither skipping nor the size limit
                // applies, so every matching row is returned.
                if (pageSize != -1)
                {
                    // Rows before offset are counted and dropped. Once pageSize rows are kept, the
                    // loop stops without reading the rest.
                    if (readedRecord < offset)
                    {
                        readedRecord++;
                        continue;
                    }
                    else if (recordCount == pageSize)
                    {
                        break;
                    }
                }
                DataRow dataRow = dataTable.NewRow();
                int idx = 0;

                dataRow["P1896_22_376"] = DataReader[idx++];

                dataRow["P1896_22_377"] = DataReader[idx++];

                dataRow["P1896_22_378"] = DataReader[idx++];

                // Same DBNull to Guid.Empty mapping as in Get for these three columns.
                dataRow["P1896_22_379"] = DataReader[idx] == DBNull.Value ? Guid.Empty : DataReader[idx];
                idx++;

                dataRow["P1896_22_380"] = DataReader[idx++];

                dataRow["P1896_22_381"] = DataReader[idx++];

                dataRow["P1896_22_382"] = DataReader[idx] == DBNull.Value ? Guid.Empty : DataReader[idx];
                idx++;

                dataRow["P1896_22_383"] = DataReader[idx++];

                dataRow["P1896_22_384"] = DataReader[idx++];

                dataRow["P1896_22_385"] = DataReader[idx] == DBNull.Value ? Guid.Empty : DataReader[idx];
                idx++;

                dataRow["P1896_22_386"] = DataReader[idx++];

                // The last two values come from the m columns appended at the end of the SELECT
                // list.
                dataRow["P1896_22_389"] = DataReader[idx++];
                dataRow["P1896_22_390"] = DataReader[idx];

                dataTable.Rows.Add(dataRow);
                recordCount++;
            }
            DataReader.Close();

            return dataTable;
        }

        /// <summary>
        /// تعداد رکوردها
        /// </summary>
        /// <returns>تعداد رکوردها</returns>
        public int GetRecordCount(string condition)
        {
            Command.Parameters.Clear();

            //شرط-با جداول مرتبط
            string strJoin = " INNER JOIN " + MapTable("O1896_2") + " AS m ON m." + MapColumn("P1896_2_24") + "=mc." + MapColumn("P1896_22_378");

            //شرط-مشخصات رکورد ها
            StringBuilder strCondition = new StringBuilder();

            // Builds exactly the same WHERE clause as List, with both rewrites. Because of the
            // INNER JOIN, the count also leaves out rows with no matching m row, so it matches the
            // total List can page through.
            if (!String.IsNullOrEmpty(condition))
            {
                strCondition.Append(" WHERE P1896_22_388 LIKE '%|" + Lang + "|%' AND ");
                strCondition.Append("(" + condition + ")");

                Match match = Regex.Match(strCondition.ToString(), @"(?<!\w)P1896_22_389\s?=\s?(?<v>.*)(\s|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    strCondition.Remove(match.Index, match.Length);
                    strCondition.Insert(match.Index, " m." + MapColumn("P1896_2_25") + "=" + match.Groups["v"].Value + " ");
                }

                match = Regex.Match(strCondition.ToString(), @"(?<!\w)P1896_22_390\s?=\s?('|"")(?<v>.*)\1(?=\s|\)|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                if (match.Success)
                {
                    strCondition.Remove(match.Index, match.Length);
                    strCondition.Insert(match.Index, " m." + MapColumn("P1896_2_30", Lang) + "='" + match.Groups["v"].Value + "' ");
                }

                ParseCondition(strCondition, "mc");
            }
            else
            {
                strCondition.Append(" WHERE mc." + MapColumn("P1896_22_388") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_22") + " AS mc" + strJoin + strCondition;
            // Convert.ToInt32, rather than a cast, accepts whatever numeric type the provider
            // returns for COUNT(*).
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
