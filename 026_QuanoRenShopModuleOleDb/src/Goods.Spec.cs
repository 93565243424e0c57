using System;
using System.Web;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using QuanoRen.Base;
using QuanoRen.ShopModule.Dal.Goods;

namespace QuanoRen.ShopModule.OleDb
{
    public partial class Goods
    {
        /// <summary>
        /// توابع و روالهای مربوط به برقرار کردن اطلاعات و گزینه ها با مطلب
        /// </summary>
        public class Spec : OleDbBase, ISpec, IDalBase
        {
            /// <summary>
            /// اعداد شناسه داخلی را از روی شناسه گوید برگرداند
            /// </summary>
            /// <param name="guid">شناسه گوید</param>
            public int GetInnerIDFromGuid(Guid guid)
            {
				// ExecuteScalar gives null when no row has this guid, so 0 means not found.
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1896_24_98", MapType("P1896_24_98")).Value = guid;
				Command.CommandText = "SELECT " + MapColumn("P1896_24_99") + " FROM " + MapTable("O1896_24") + " WHERE " + MapColumn("P1896_24_98") + "=?";
                object innerID = Command.ExecuteScalar();
                return innerID == null ? 0 : (int)innerID;
            }

            /// <summary>
            /// اعداد شناسه جهانی را از روی شناسه داخلی برگرداند
            /// </summary>
            /// <param name="id">شناسه داخلی</param>
            public Guid GetGuidFromInnerID(object id)
            {
				// Guid.Empty means no row has this inner id.
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1896_24_99", MapType("P1896_24_99")).Value = id;
				Command.CommandText = "SELECT " + MapColumn("P1896_24_98") + " FROM " + MapTable("O1896_24") + " WHERE " + MapColumn("P1896_24_99") + "=?";
                object guid = Command.ExecuteScalar();
                return guid == null ? Guid.Empty : (Guid)guid;
            }

			/// <summary>
            /// مشخصات مطلب را با شناسه مشخص شده برگرداند
            /// </summary>
            /// <param name="id">شناسه داخلی یا گوید مطلب</param>
            public Dictionary<string, object> Get(object id)
            {
                Dictionary<string, object> result = new Dictionary<string,object>();
                // ایجاد دستور برگرداندن مشخصات مطلب
                StringBuilder commandText = new StringBuilder("SELECT TOP 1");
				// The twelve values are read back by ordinal, so this order must match the reads
				// below. P1896_24_101 precedes _100, and three columns (_105, _107, _109) are
				// mapped with Lang but returned under their bare keys.
				commandText.Append(" "+MapColumn("P1896_24_98"));
				commandText.Append(","+MapColumn("P1896_24_99"));
				commandText.Append(","+MapColumn("P1896_24_101"));
				commandText.Append(","+MapColumn("P1896_24_100"));
				commandText.Append(","+MapColumn("P1896_24_105", Lang));
				commandText.Append(","+MapColumn("P1896_24_102"));
				commandText.Append(","+MapColumn("P1896_24_103"));
				commandText.Append(","+MapColumn("P1896_24_104"));
				commandText.Append(","+MapColumn("P1896_24_106"));
				commandText.Append(","+MapColumn("P1896_24_107", Lang));
				commandText.Append(","+MapColumn("P1896_24_108"));
				commandText.Append(","+MapColumn("P1896_24_109", Lang));
                commandText.Append(" FROM " + MapTable("O1896_24"));
	            if (id is Guid)
                {
                    // جستجو بر اساس شناسه گوید
                    commandText.Append(" WHERE " + MapColumn("P1896_24_98") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_24_98", MapType("P1896_24_98")).Value = id;
                }
                else
                {
                    // جستجو بر اساس شناسه داخلی
                    commandText.Append(" WHERE " + MapColumn("P1896_24_99") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_24_99", MapType("P1896_24_99")).Value = id;
                }
                Command.CommandText = commandText.ToString();
                DataReader = Command.ExecuteReader();
                // Returns null rather than an empty dictionary. The reader is closed so the shared
                // Command can run the next query.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
				int i = 0;
				result["P1896_24_98"] = DataReader[i++];
				result["P1896_24_99"] = DataReader[i++];
				result["P1896_24_101"] = DataReader[i++];
				result["P1896_24_100"] = DataReader[i++];
				result["P1896_24_105"] = DataReader[i++];
				result["P1896_24_102"] = DataReader[i++];
				result["P1896_24_103"] = DataReader[i++];
				result["P1896_24_104"] = DataReader[i++];
				result["P1896_24_106"] = DataReader[i++];
				result["P1896_24_107"] = DataReader[i++];
				result["P1896_24_108"] = DataReader[i++];
				result["P1896_24_109"] = DataReader[i++];
                DataReader.Close();
                return result;
            }

            /// <summary>
            /// افزودن مشخصات فرمان جدید
            /// </summary>
            /// <param name="item">مشخصات رشته</param>
            public void Add(Dictionary<string, object> item)
            {
                Command.Parameters.Clear();
                // اضافه کردن تگ زبان
                item.Add("P1896_24_110", "|" + Lang + "|");
                StringBuilder columns = new StringBuilder();
                StringBuilder values = new StringBuilder();
                PrepareParameters(columns, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1896_24") + "(" + columns + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// تغییر مشخصات مطلب
            /// </summary>
            /// <param name="id">شماره مطلب</param>
            /// <param name="changes">تغییرات مطلب به صورت شناسه فیلد و مقدار</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // The current tags are read so this language can be appended. For example, "|fa|"
                // with Lang en becomes "|fa|en|". When no row has this id the scalar is null and
                // Convert.ToString gives "", so "en|" is written.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_24_99", MapType("P1896_24_99")).Value = id;
                Command.CommandText = "SELECT " + MapColumn("P1896_24_110") + " FROM " + MapTable("O1896_24") + " WHERE " + MapColumn("P1896_24_99") + "=?";
                string tags = Convert.ToString(Command.ExecuteScalar());
                // The pipe-bracketed form keeps one language code from matching inside another.
                if (!tags.Contains("|" + Lang + "|"))
                    changes.Add("P1896_24_110", tags + Lang + "|");
                // انجام به روز کردن
                StringBuilder commandText = new StringBuilder("UPDATE " + MapTable("O1896_24") + " SET ");
                // The id parameter from the tag query is cleared. OleDb binds by position, so the
                // SET values must be added before the id that fills the WHERE placeholder.
                Command.Parameters.Clear();
                PrepareParameters(commandText, changes);
                // افزودن شماره رشته به فرمان
                Command.Parameters.Add("@P1896_24_99", MapType("P1896_24_99")).Value = id;
                Command.CommandText = commandText + " WHERE " + MapColumn("P1896_24_99") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// پاک کردن مشخصات رشته
            /// </summary>
            /// <param name="id">شماره رشته</param>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1896_24") + " WHERE " + MapColumn("P1896_24_99") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_24_99", MapType("P1896_24_99")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// لیست کل مشخصات رشته ها را با توجه به شماره صفحه و تعداد در هر صفحه و شرط و مرتب سازی برمی گرداند
            /// </summary>
            /// <param name="page">شماره صفحه</param>
            /// <param name="pageSize">تعدادر هر صفحه</param>
            /// <param name="condition">شرط نمایش مطالب:
            /// مثال: __ID__=2 or __ALIAS__ like 'sample%'
            /// متغییر هایی که باید در شرط بکار گرفته شوند بین دو زیر خط قرار می گیرند. این متغییرها عبارتند از
            /// 0. ID - شماره - نوع عدد
            /// 1. GUID - شماره جهانی - نوع متن
            /// 2. TITLE - عنوان - نوع متن
            /// 3. LEAD - چکیده - نوع متن
            /// 4. NAME - نام - نوع متن
            /// 5. ALIAS - نام مستعار - نوع متن
            /// 6. GROUP - گروه - نوع متن
            /// 7. CATEGORY - دسته بندی - نوع متن
            /// 8. ADD_DATE - تاریخ افزودن - نوع تاریخ
            /// 9. EDIT_DATE - تاریخ ویرایش - نوع تاریخ
            /// 10. VIEW_DATE - تاریخ نمایش - نوع تاریخ
            /// 11. VIEW_COUNT - تعداد مشاهده - نوع عدد
            /// 12. REMAIND - باقیمانده - نوع عدد
            /// 13. PRICE - قیمت - نوع عدد
            /// 14. AVAILABLE - موجود - نوع صفت هست / نیست
            /// مثال: __TITLE__ LIKE 'بانو%' AND __VIEW_COUNT__=20 AND __VIEW_DATE__='1387/4/27'
            /// </param>
            /// <param name="sort">مرتب سازی مطالب:
            /// مثال: __ID__ desc, __TITLE__, __VIEW_COUNT__
            /// و یا یکی از موارد فوق
            /// به صورت صعودی
            /// شماره-عنوان-تاریخ افزودن
            /// به صورت نزولی
            /// -شماره-عنوان-تاریخ افزودن
            /// </param>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                DataTable specs = new DataTable();
				specs.Columns.Add("P1896_24_98", MapCSType("P1896_24_98"));
				specs.Columns.Add("P1896_24_99", MapCSType("P1896_24_99"));
				specs.Columns.Add("P1896_24_101", MapCSType("P1896_24_101"));
				specs.Columns.Add("P1896_24_100", MapCSType("P1896_24_100"));
				specs.Columns.Add("P1896_24_105", MapCSType("P1896_24_105"));
				specs.Columns.Add("P1896_24_102", MapCSType("P1896_24_102"));
				specs.Columns.Add("P1896_24_103", MapCSType("P1896_24_103"));
				specs.Columns.Add("P1896_24_104", MapCSType("P1896_24_104"));
				specs.Columns.Add("P1896_24_106", MapCSType("P1896_24_106"));
				specs.Columns.Add("P1896_24_107", MapCSType("P1896_24_107"));
				specs.Columns.Add("P1896_24_108", MapCSType("P1896_24_108"));
				specs.Columns.Add("P1896_24_109", MapCSType("P1896_24_109"));
                Command.Parameters.Clear();
				// عملیات تغییر شرط
				StringBuilder conditionBuilder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
                {
                    // The caller's condition is parenthesised so an OR inside it cannot bypass the
                    // language filter. The pattern matches rows whose tags hold the current
                    // language between pipes, for example "|fa|en|" for en.
                    conditionBuilder.Append(" WHERE P1896_24_110 LIKE '%|" + Lang + "|%' AND ");
				    conditionBuilder.Append("(" + condition + ")");
					ParseCondition(conditionBuilder);
				}
                else
                    conditionBuilder.Append(" WHERE " + MapColumn("P1896_24_110") + " LIKE '%|" + Lang + "|%'");
				// عملیات تغییر مرتب سازی
				if (!string.IsNullOrEmpty(sort))
					sort = " ORDER BY " + ParseSort(sort);
                else
                    sort = " ORDER BY " + MapColumn("P1896_24_99") + " DESC";
				// عملیات برگرداندن لیست
				StringBuilder commandText = new StringBuilder("SELECT");
                // Paging over-fetches. TOP page*pageSize rows are read and the first
                // (page-1)*pageSize skipped below. For example, page 4 with pageSize 5 fetches TOP
                // 20 and returns rows 16 to 20.
                if (page > 0 && pageSize > 0)
                    // اگر اندیس صفحه و تعداد مطلب در هر صفحه معتبر باشند تعداد بازگشت پرس و جوی جستجو را محدود می کنیم
                    commandText.Append(" TOP " + (page * pageSize));
				commandText.Append(" "+MapColumn("P1896_24_98"));
				commandText.Append(","+MapColumn("P1896_24_99"));
				commandText.Append(","+MapColumn("P1896_24_101"));
				commandText.Append(","+MapColumn("P1896_24_100"));
				commandText.Append(","+MapColumn("P1896_24_105", Lang));
				commandText.Append(","+MapColumn("P1896_24_102"));
				commandText.Append(","+MapColumn("P1896_24_103"));
				commandText.Append(","+MapColumn("P1896_24_104"));
				commandText.Append(","+MapColumn("P1896_24_106"));
				commandText.Append(","+MapColumn("P1896_24_107", Lang));
				commandText.Append(","+MapColumn("P1896_24_108"));
				commandText.Append(","+MapColumn("P1896_24_109", Lang));
                commandText.Append(" FROM " + MapTable("O1896_24"));
                commandText.Append(conditionBuilder);
                commandText.Append(sort);
                Command.CommandText = commandText.ToString();
                int rc = 0; // تعداد سطر رد شده
                int rowCount = 0; // تعداد سطر برگشت داده شده
                int start = (page - 1) * pageSize; // سطری که خواندن از آن باید آغاز شود
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
                    // A pageSize of -1 returns every row. A pageSize of 0 returns none, because
                    // the break fires before any row is added. A page of 0 or less yields the
                    // first pageSize rows.
                    if (pageSize != -1)
                    {
                        if (rc < start)
                        {
                            rc++;
                            continue;
                        }
                        else if (rowCount == pageSize)
                            break;
                    }
                    DataRow specRow = specs.NewRow();
                    int i = 0;
				    // The reads follow the SELECT order above, and localized values are stored
				    // under their bare column names.
				    specRow["P1896_24_98"] = DataReader[i++];
				    specRow["P1896_24_99"] = DataReader[i++];
				    specRow["P1896_24_101"] = DataReader[i++];
				    specRow["P1896_24_100"] = DataReader[i++];
				    specRow["P1896_24_105"] = DataReader[i++];
				    specRow["P1896_24_102"] = DataReader[i++];
				    specRow["P1896_24_103"] = DataReader[i++];
				    specRow["P1896_24_104"] = DataReader[i++];
				    specRow["P1896_24_106"] = DataReader[i++];
				    specRow["P1896_24_107"] = DataReader[i++];
				    specRow["P1896_24_108"] = DataReader[i++];
				    specRow["P1896_24_109"] = DataReader[i++];
				    specs.Rows.Add(specRow);
                    rowCount++;
                }
                DataReader.Close();
                return specs;
            }

            /// <summary>
            /// تعداد کل مطالب را با توجه به شرایط تعیین شده برگرداند
            /// </summary>
            /// <param name="condition">
            /// </param>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
				StringBuilder conditionBuilder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
                {
                    // This uses the same filter as List, so the count matches the rows List can
                    // return.
                    conditionBuilder.Append(" WHERE P1896_24_110 LIKE '%|" + Lang + "|%' AND ");
				    conditionBuilder.Append("(" + condition + ")");
					ParseCondition(conditionBuilder);
				}
                else
                    conditionBuilder.Append(" WHERE " + MapColumn("P1896_24_110") + " LIKE '%|" + Lang + "|%'");
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_24") + conditionBuilder;
                return Convert.ToInt32(Command.ExecuteScalar());
            }

            bool IDalBase.CheckRight
            {
                get { return CheckRight; }
                set { CheckRight = value; }
            }
        }
    }
}
