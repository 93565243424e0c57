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
        public class RelatedGoods : OleDbBase, IRelatedGoods, IDalBase
        {
            /// <summary>
            /// اعداد شناسه داخلی را از روی شناسه گوید برگرداند
            /// </summary>
            /// <param name="guid">شناسه گوید</param>
            public int GetInnerIDFromGuid(Guid guid)
            {
				// ExecuteScalar gives null when nothing matches, so 0 means not found.
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1896_4_9", MapType("P1896_4_9")).Value = guid;
				Command.CommandText = "SELECT " + MapColumn("P1896_4_10") + " FROM " + MapTable("O1896_4") + " WHERE " + MapColumn("P1896_4_9") + "=?";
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
				Command.Parameters.Add("@P1896_4_10", MapType("P1896_4_10")).Value = id;
				Command.CommandText = "SELECT " + MapColumn("P1896_4_9") + " FROM " + MapTable("O1896_4") + " WHERE " + MapColumn("P1896_4_10") + "=?";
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
				// The values are read back by ordinal, so this column order must match the reads
				// below.
				commandText.Append(" "+MapColumn("P1896_4_9"));
				commandText.Append(","+MapColumn("P1896_4_10"));
				commandText.Append(","+MapColumn("P1896_4_11"));
				commandText.Append(","+MapColumn("P1896_4_12"));
                commandText.Append(" FROM " + MapTable("O1896_4"));
	            if (id is Guid)
                {
                    // جستجو بر اساس شناسه گوید
                    commandText.Append(" WHERE " + MapColumn("P1896_4_9") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_4_9", MapType("P1896_4_9")).Value = id;
                }
                else
                {
                    // جستجو بر اساس شناسه داخلی
                    commandText.Append(" WHERE " + MapColumn("P1896_4_10") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_4_10", MapType("P1896_4_10")).Value = id;
                }
                Command.CommandText = commandText.ToString();
                DataReader = Command.ExecuteReader();
                // Returns null when nothing matches. The reader is closed before returning so the
                // shared Command can run again.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
				int i = 0;
				result["P1896_4_9"] = DataReader[i++];
				result["P1896_4_10"] = DataReader[i++];
				result["P1896_4_11"] = DataReader[i++];
				result["P1896_4_12"] = DataReader[i++];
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
                StringBuilder columns = new StringBuilder();
                StringBuilder values = new StringBuilder();
                PrepareParameters(columns, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1896_4") + "(" + columns + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// تغییر مشخصات مطلب
            /// </summary>
            /// <param name="id">شماره مطلب</param>
            /// <param name="changes">تغییرات مطلب به صورت شناسه فیلد و مقدار</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // انجام به روز کردن
                StringBuilder commandText = new StringBuilder("UPDATE " + MapTable("O1896_4") + " SET ");
                // OleDb binds by position, so the SET parameters go in before the id used in the
                // WHERE clause.
                Command.Parameters.Clear();
                PrepareParameters(commandText, changes);
                // افزودن شماره رشته به فرمان
                Command.Parameters.Add("@P1896_4_10", MapType("P1896_4_10")).Value = id;
                Command.CommandText = commandText + " WHERE " + MapColumn("P1896_4_10") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// Upserts the ordered pair (main, related). Only this direction is looked up and
            /// inserted, and no reverse row is written whatever the value of both. The flag is
            /// simply stored in P1896_4_15.
            /// </summary>
            public void Set(Guid mainID, Guid relatedID, bool both)
            {
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_4_11", MapType("P1896_4_11")).Value = mainID;
                Command.Parameters.Add("@P1896_4_12", MapType("P1896_4_12")).Value = relatedID;
                Command.CommandText = "SELECT TOP 1 " + MapColumn("P1896_4_10") + " FROM " + MapTable("O1896_4") + " WHERE " + MapColumn("P1896_4_11") + "=? AND " + MapColumn("P1896_4_12") + "=?";
                object id = Command.ExecuteScalar();
                if (id == null)
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["P1896_4_9"] = Guid.NewGuid();
                    item["P1896_4_11"] = mainID;
                    item["P1896_4_12"] = relatedID;
                    item["P1896_4_15"] = both;
                    Add(item);
                }
                else
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["P1896_4_15"] = both;
                    // The cast relies on the inner id column coming back as an int.
                    Modify((int)id, item);
                }
            }

            /// <summary>
            /// پاک کردن مشخصات رشته
            /// </summary>
            /// <param name="id">شماره رشته</param>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1896_4") + " WHERE " + MapColumn("P1896_4_10") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_4_10", MapType("P1896_4_10")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// پاک کردن ارتباط دو محصول
            /// </summary>
            /// <param name="mainID">شناسه محصول اصلی</param>
            /// <param name="relatedID">شناسه محصول مرتبط</param>
            public void Delete(Guid mainID,Guid relatedID)
            {
                // Removes every row for this ordered pair. The reverse pair (related, main) is
                // left untouched.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_4_11", MapType("P1896_4_11")).Value = mainID;
                Command.Parameters.Add("@P1896_4_12", MapType("P1896_4_12")).Value = relatedID;
                Command.CommandText = "DELETE FROM " + MapTable("O1896_4") + " WHERE " + MapColumn("P1896_4_11") + "=? AND " + MapColumn("P1896_4_12") + "=?";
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
                DataTable parameters = new DataTable();
				parameters.Columns.Add("P1896_4_10", MapCSType("P1896_4_10"));
				parameters.Columns.Add("P1896_4_11", MapCSType("P1896_4_11"));
				parameters.Columns.Add("P1896_4_18", MapCSType("P1896_4_18"));
				parameters.Columns.Add("P1896_4_17", MapCSType("P1896_4_17"));
				parameters.Columns.Add("P1896_4_19", MapCSType("P1896_4_19"));
				parameters.Columns.Add("P1896_4_12", MapCSType("P1896_4_12"));
				parameters.Columns.Add("P1896_4_16", MapCSType("P1896_4_16"));
				parameters.Columns.Add("P1896_4_13", MapCSType("P1896_4_13"));
				parameters.Columns.Add("P1896_4_14", MapCSType("P1896_4_14"));
				parameters.Columns.Add("P1896_4_15", MapCSType("P1896_4_15"));
                Command.Parameters.Clear();
                // Jet SQL needs nested parentheses when more than one JOIN follows FROM, as in
                // "FROM ((O1896_4 AS rg INNER JOIN … AS gr ON …) INNER JOIN … AS gm ON …)". The
                // two opening brackets here are closed by the two ")" in joinCondition, so adding
                // another join means adding a bracket on both sides.
                string join = "((";
                string joinCondition = " INNER JOIN " + MapTable("O1896_2") + " AS gr ON gr." + MapColumn("P1896_2_24") + "=rg." + MapColumn("P1896_4_12") + ") INNER JOIN " + MapTable("O1896_2") + " AS gm ON gm." + MapColumn("P1896_2_24") + "=rg." + MapColumn("P1896_4_11") + ")";
				// عملیات تغییر شرط
				StringBuilder conditionBuilder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
                {
                    // The condition is not parenthesised and has no language filter.
                    // ParseCondition receives the "rg" prefix so terms resolve against O1896_4.
                    conditionBuilder.Append(" WHERE " + condition);
					ParseCondition(conditionBuilder, "rg");
				}
				// عملیات تغییر مرتب سازی
				if (!string.IsNullOrEmpty(sort))
					sort = " ORDER BY " + ParseSort(sort, "rg");
                else
                    sort = " ORDER BY rg." + MapColumn("P1896_4_10") + " ASC";
				// عملیات برگرداندن لیست
				StringBuilder commandText = new StringBuilder("SELECT");
                // Paging over-fetches. TOP page*pageSize rows are read and the first
                // (page-1)*pageSize skipped. For example, page 2 with pageSize 5 gives TOP 10 and
                // rows 6 to 10.
                if (page > 0 && pageSize > 0)
                    // اگر اندیس صفحه و تعداد مطلب در هر صفحه معتبر باشند تعداد بازگشت پرس و جوی جستجو را محدود می کنیم
                    commandText.Append(" TOP " + (page * pageSize));
				// gm is the main goods row, joined on P1896_4_11, and gr is the related one,
				// joined on P1896_4_12. The same three goods columns are read from each.
				commandText.Append(" rg."+MapColumn("P1896_4_10"));
				commandText.Append(",rg."+MapColumn("P1896_4_11"));
				commandText.Append(",gm."+MapColumn("P1896_2_25"));
				commandText.Append(",gm."+MapColumn("P1896_2_30", Lang));
				commandText.Append(",gm."+MapColumn("P1896_2_43"));
				commandText.Append(",rg."+MapColumn("P1896_4_12"));
				commandText.Append(",gr."+MapColumn("P1896_2_25"));
				commandText.Append(",gr."+MapColumn("P1896_2_30", Lang));
				commandText.Append(",gr."+MapColumn("P1896_2_43"));
				commandText.Append(",rg."+MapColumn("P1896_4_15"));
                commandText.Append(" FROM " + join + MapTable("O1896_4") + " AS rg");
				commandText.Append(joinCondition);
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
                    // the break fires first. A page of 0 or less yields the first pageSize rows.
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
                    DataRow parameterRow = parameters.NewRow();
                    int i = 0;
				    // The joined goods columns are renamed. Positions 2 to 4 (gm's P1896_2_25,
				    // localized P1896_2_30 and P1896_2_43) go to P1896_4_18, _17 and _19.
				    // Positions 6 to 8 from gr go to P1896_4_16, _13 and _14. The SELECT order and
				    // these reads must stay aligned.
				    parameterRow["P1896_4_10"] = DataReader[i++];
				    parameterRow["P1896_4_11"] = DataReader[i++];
                    parameterRow["P1896_4_18"] = DataReader[i++];
                    parameterRow["P1896_4_17"] = DataReader[i++];
                    parameterRow["P1896_4_19"] = DataReader[i++];
				    parameterRow["P1896_4_12"] = DataReader[i++];
                    parameterRow["P1896_4_16"] = DataReader[i++];
                    parameterRow["P1896_4_13"] = DataReader[i++];
                    parameterRow["P1896_4_14"] = DataReader[i++];
				    parameterRow["P1896_4_15"] = DataReader[i++];
				    parameters.Rows.Add(parameterRow);
                    rowCount++;
                }
                DataReader.Close();
                return parameters;
            }

            /// <summary>
            /// تعداد کل مطالب را با توجه به شرایط تعیین شده برگرداند
            /// </summary>
            /// <param name="condition">
            /// </param>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                // The count joins only the related side (alias g), while List also requires a
                // match on the main side through gm. A row whose main goods has no O1896_2 match
                // is counted here but not listed.
                string join = " INNER JOIN " + MapTable("O1896_2") + " AS g ON g." + MapColumn("P1896_2_24") + "=rg." + MapColumn("P1896_4_12");
				StringBuilder conditionBuilder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
                {
                    conditionBuilder.Append(" WHERE " + condition);
					ParseCondition(conditionBuilder, "rg");
				}
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_4") + " AS rg" + join + conditionBuilder;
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
