/*
 * Reads and writes rows of the table mapped from O1896_15 through the inherited shared Command and
 * DataReader, binding values to positional ? placeholders. Each row is keyed by a Guid in
 * P1896_15_294 and an int in P1896_15_295, and also holds P1896_15_296 and P1896_15_297, which Set
 * fills with a role's inner ID and an amount. Set builds on the other methods: it deletes, adds
 * through Add, or updates through Modify. Add and Modify stamp P1896_15_298 with a pipe-delimited
 * Lang list, and List and GetRecordCount filter on it without any join.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace QuanoRen.ShopModule.OleDb
{
    /// <summary>
    /// دسترسی به بانک داده ها
    /// </summary>
    public class Discount:Base.OleDbBase, QuanoRen.ShopModule.Dal.IDiscount
    {
        /// <summary>
        /// گرفتن شماره ردیف مقدار دانه ای با کمک انگشتی
        /// </summary>
        /// <param name="guid">کلید یکتای مورد جستجو</param>
        /// <returns>شماره ردیف مقدار دانه ای</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_15_294", MapType("P1896_15_294")).Value = guid;
            Command.CommandText = "SELECT " + MapColumn("P1896_15_295") + " FROM " + MapTable("O1896_15") + " WHERE " + MapColumn("P1896_15_294") + "=?";
            object result = Command.ExecuteScalar();
            // No matching row gives 0; a match is cast to int.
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
            Command.Parameters.Add("@P1896_15_295", MapType("P1896_15_295")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_15_294") + " FROM " + MapTable("O1896_15") + " WHERE " + MapColumn("P1896_15_295") + "=?";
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

            // Selects four columns that are read back by position below, so the two orders must
            // match.
            StringBuilder sbSql = new StringBuilder("SELECT TOP 1");

            sbSql.Append(" " + MapColumn("P1896_15_294"));
            sbSql.Append("," + MapColumn("P1896_15_295"));
            sbSql.Append("," + MapColumn("P1896_15_296"));
            sbSql.Append("," + MapColumn("P1896_15_297"));
            sbSql.Append(" FROM " + MapTable("O1896_15"));
            // A Guid id is matched against P1896_15_294; any other value is bound to P1896_15_295.
            if (id is Guid)
            {
                sbSql.Append(" WHERE " + MapColumn("P1896_15_294") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_15_294", MapType("P1896_15_294")).Value = id;
            }
            else
            {
                sbSql.Append(" WHERE " + MapColumn("P1896_15_295") + "=?");
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_15_295", MapType("P1896_15_295")).Value = id;
            }
            Command.CommandText = sbSql.ToString();

            DataReader = Command.ExecuteReader();
            // With no matching row the result is null, and the reader is closed first.
            if (!DataReader.HasRows)
            {
                DataReader.Close();
                return null;
            }
            DataReader.Read();
            int idx = 0;

            values["P1896_15_294"] = DataReader[idx++];

            values["P1896_15_295"] = DataReader[idx++];

            values["P1896_15_296"] = DataReader[idx++];

            values["P1896_15_297"] = DataReader[idx++];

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
            // Adds |Lang| to the caller's dictionary; the call fails if the caller already
            // supplied this key.
            item.Add("P1896_15_298","|" + Lang + "|");
            StringBuilder strColumns = new StringBuilder();
            StringBuilder strValues = new StringBuilder();
            PrepareParameters(strColumns, strValues, item);
            Command.CommandText = "INSERT INTO " + MapTable("O1896_15") + "(" + strColumns + ") VALUES(" + strValues + ")";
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
            Command.Parameters.Add("@P1896_15_295", MapType("P1896_15_295")).Value = id;
            Command.CommandText = "SELECT " + MapColumn("P1896_15_298") + " FROM " + MapTable("O1896_15") + " WHERE " + MapColumn("P1896_15_295") + "=?";
            // A missing row or a DBNull value becomes an empty string here.
            string lang = Convert.ToString(Command.ExecuteScalar());
            // Example: stored |A| with Lang B becomes |A|B|; if Lang is already listed, nothing is
            // added.
            if (!lang.Contains("|" + Lang + "|"))
            {
                changes.Add("P1896_15_298", lang + Lang + "|");
            }

            // قرار دادن مقدار متغیرهای تغییر یافته در عبارت بروز رسانی
            StringBuilder strSql = new StringBuilder("UPDATE " + MapTable("O1896_15") + " SET ");
            // Cleared so that the SET parameters come first and the id, added last, binds to the
            // final ? in WHERE.
            Command.Parameters.Clear();
            PrepareParameters(strSql, changes);
            Command.Parameters.Add("@P1896_15_295", MapType("P1896_15_295")).Value = id;
            Command.CommandText = strSql + " WHERE " + MapColumn("P1896_15_295") + "=?";
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// بازنویسی رکورد
        /// </summary>
        /// <param name="roleInnerID">شماره ردیف مقدار دانه ای گروه کاربران</param>
        /// <param name="amount">مبلغ تخفیف</param>
        public void Set(int roleInnerID, int amount)
        {
            Command.Parameters.Clear();

            // Bound once, this parameter serves both the DELETE and the SELECT below, since each
            // has a single ? for P1896_15_296.
            Command.Parameters.Add("@P1896_15_296", MapType("P1896_15_296")).Value = roleInnerID;
            // An amount of exactly 100 is never stored: every row for the role is deleted, and the
            // method returns.
            if (amount == 100)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1896_15") + " WHERE " + MapColumn("P1896_15_296") + "=?";
                Command.ExecuteNonQuery();
                return;
            }
            
            // If several rows carry the role, only the first row's inner ID is used.
            Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_15_295") + " FROM " + MapTable("O1896_15") + " WHERE " + MapColumn("P1896_15_296") + "=?";
            object result = Command.ExecuteScalar();
            // With no existing row, a row is inserted with a fresh Guid. Add then clears the
            // parameters itself and adds the language stamp.
            if (result == null)
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                values["P1896_15_294"] = Guid.NewGuid();
                values["P1896_15_296"] = roleInnerID;
                values["P1896_15_297"] = amount;
                Add(values);
                return;
            }
            else
            {
                // With an existing row, only P1896_15_297 is changed. Modify also appends the
                // current Lang to P1896_15_298 if it is missing.
                Dictionary<string, object> values = new Dictionary<string, object>();
                values["P1896_15_297"] = amount;
                Modify((int)result, values);
            }
        }

        /// <summary>
        /// حذف رکورد
        /// </summary>
        /// <param name="id">کلید اصلی رکورد</param>
        public void Delete(int id)
        {
            // Deletes by inner ID regardless of the row's language list.
            Command.CommandText = "DELETE FROM " + MapTable("O1896_15") + " WHERE " + MapColumn("P1896_15_295") + "=?";
            Command.Parameters.Clear();
            Command.Parameters.Add("@P1896_15_295", MapType("P1896_15_295")).Value = id;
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
            // The result table has the same four columns as Get.
            DataTable dataTable = new DataTable();
            
            dataTable.Columns.Add("P1896_15_294", MapCSType("P1896_15_294"));
            
            dataTable.Columns.Add("P1896_15_295", MapCSType("P1896_15_295"));
            
            dataTable.Columns.Add("P1896_15_296", MapCSType("P1896_15_296"));
            
            dataTable.Columns.Add("P1896_15_297", MapCSType("P1896_15_297"));

            Command.Parameters.Clear();

            //شرط-مشخصات رکورد ها
            StringBuilder strCondition = new StringBuilder();

            // The condition is ANDed in parentheses with the language filter. ParseCondition gets
            // an empty alias because this query has no join.
            if (!String.IsNullOrEmpty(condition))
            {
                strCondition.Append(" WHERE P1896_15_298 LIKE '%|" + Lang + "|%' AND ");
                strCondition.Append("(" + condition + ")");
                ParseCondition(strCondition, "");
            }
            else
            {
                strCondition.Append(" WHERE " + MapColumn("P1896_15_298") + " LIKE '%|" + Lang + "|%'");
            }

            if (!String.IsNullOrEmpty(sort))
            {
                sort = " ORDER BY " + ParseSort(sort, "");
            }
            else
            {
                // The default order puts the highest inner ID first.
                sort = " ORDER BY " + MapColumn("P1896_15_295") + " DESC";
            }

            //عبارت تعداد صحفه در یک جستجو
            StringBuilder strSql = new StringBuilder("SELECT");
            // Example: page 2 with pageSize 5 gives TOP 10; the loop skips 5 rows and keeps the
            // next 5.
            if (page > 0 && pageSize > 0)
            {
                strSql.Append(" TOP " + (page * pageSize));
            }

            strSql.Append(" " + MapColumn("P1896_15_294"));
            strSql.Append("," + MapColumn("P1896_15_295"));
            strSql.Append("," + MapColumn("P1896_15_296"));
            strSql.Append("," + MapColumn("P1896_15_297"));

            strSql.Append(" FROM " + MapTable("O1896_15"));
            strSql.Append(strCondition + sort);
            Command.CommandText = strSql.ToString();

            int readedRecord = 0;
            int recordCount = 0;
            int offset = (page - 1) * pageSize;
            DataReader = Command.ExecuteReader();

            while (DataReader.Read())
            {
                // With pageSize -1, no TOP was added and no rows are skipped or capped. With page
                // 0 or below, offset is zero or negative, so nothing is skipped.
                if (pageSize != -1)
                {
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

                dataRow["P1896_15_294"] = DataReader[idx++];

                dataRow["P1896_15_295"] = DataReader[idx++];

                dataRow["P1896_15_296"] = DataReader[idx++];

                dataRow["P1896_15_297"] = DataReader[idx++];

                dataTable.Rows.Add(dataRow);
                recordCount++;
            }
            // The reader is closed after the loop, whether it ended by running out of rows or by
            // break.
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

            //شرط-مشخصات رکورد ها
            StringBuilder strCondition = new StringBuilder();

            // Uses the same WHERE clause as List, so the count matches the rows List pages
            // through.
            if (!String.IsNullOrEmpty(condition))
            {
                strCondition.Append(" WHERE P1896_15_298 LIKE '%|" + Lang + "|%' AND ");
                strCondition.Append("(" + condition + ")");
                ParseCondition(strCondition, "");
            }
            else
            {
                strCondition.Append(" WHERE " + MapColumn("P1896_15_298") + " LIKE '%|" + Lang + "|%'");
            }

            Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_15") + strCondition;
            return Convert.ToInt32(Command.ExecuteScalar());
        }
    }
}
