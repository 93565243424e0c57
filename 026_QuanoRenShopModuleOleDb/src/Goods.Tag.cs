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
        public class Tag : OleDbBase, ITag, IDalBase
        {
            /// <summary>
            /// اعداد شناسه داخلی را از روی شناسه گوید برگرداند
            /// </summary>
            /// <param name="guid">شناسه گوید</param>
            public int GetInnerIDFromGuid(Guid guid)
            {
				// ExecuteScalar gives null when nothing matches, so 0 means not found.
				Command.Parameters.Clear();
				Command.Parameters.Add("@P1896_5_77", MapType("P1896_5_77")).Value = guid;
				Command.CommandText = "SELECT " + MapColumn("P1896_5_78") + " FROM " + MapTable("O1896_5") + " WHERE " + MapColumn("P1896_5_77") + "=?";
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
				Command.Parameters.Add("@P1896_5_78", MapType("P1896_5_78")).Value = id;
				Command.CommandText = "SELECT " + MapColumn("P1896_5_77") + " FROM " + MapTable("O1896_5") + " WHERE " + MapColumn("P1896_5_78") + "=?";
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
				commandText.Append(" "+MapColumn("P1896_5_77"));
				commandText.Append(","+MapColumn("P1896_5_78"));
				commandText.Append(","+MapColumn("P1896_5_79"));
				commandText.Append(","+MapColumn("P1896_5_80"));
                commandText.Append(" FROM " + MapTable("O1896_5"));
	            if (id is Guid)
                {
                    // جستجو بر اساس شناسه گوید
                    commandText.Append(" WHERE " + MapColumn("P1896_5_77") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_5_77", MapType("P1896_5_77")).Value = id;
                }
                else
                {
                    // جستجو بر اساس شناسه داخلی
                    commandText.Append(" WHERE " + MapColumn("P1896_5_78") + "=?");
                    Command.Parameters.Clear();
                    Command.Parameters.Add("@P1896_5_78", MapType("P1896_5_78")).Value = id;
                }
                Command.CommandText = commandText.ToString();
                DataReader = Command.ExecuteReader();
                // Returns null when nothing matches. The reader is closed so the shared Command
                // can run again.
                if (!DataReader.HasRows)
                {
                    DataReader.Close();
                    return null;
                }
                DataReader.Read();
				int i = 0;
				result["P1896_5_77"] = DataReader[i++];
				result["P1896_5_78"] = DataReader[i++];
				result["P1896_5_79"] = DataReader[i++];
				result["P1896_5_80"] = DataReader[i++];
                DataReader.Close();
                return result;
            }

            /// <summary>
            /// افزودن مشخصات فرمان جدید
            /// </summary>
            /// <param name="item">مشخصات رشته</param>
            public void Add(Dictionary<string, object> item)
            {
                // No language tag is added, so the item is inserted with exactly the keys
                // supplied.
                Command.Parameters.Clear();
                StringBuilder columns = new StringBuilder();
                StringBuilder values = new StringBuilder();
                PrepareParameters(columns, values, item);
                Command.CommandText = "INSERT INTO " + MapTable("O1896_5") + "(" + columns + ") VALUES(" + values + ")";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// به روز کردن مشخصات
            /// </summary>
            /// <param name="id">شماره</param>
            /// <param name="changes">تغییرات</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                StringBuilder commandText = new StringBuilder("UPDATE " + MapTable("O1896_5") + " SET ");
                // OleDb binds by position, so the SET parameters must come before the id used in
                // the WHERE clause.
                Command.Parameters.Clear();
                PrepareParameters(commandText, changes);
                Command.Parameters.Add("@P1896_5_78", MapType("P1896_5_78")).Value = id;
                Command.CommandText = commandText + " WHERE " + MapColumn("P1896_5_78") + "=?";
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// پاک کردن مشخصات رشته
            /// </summary>
            /// <param name="id">شماره رشته</param>
            public void Delete(int id)
            {
                Command.CommandText = "DELETE FROM " + MapTable("O1896_5") + " WHERE " + MapColumn("P1896_5_78") + "=?";
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_5_78", MapType("P1896_5_78")).Value = id;
                Command.ExecuteNonQuery();
            }

            /// <summary>
            /// پاک کردن برچسب یک محصول
            /// </summary>
            /// <param name="goodsID">شناسه محصول</param>
            /// <param name="tagID">شناسه برچسب</param>
            public void Delete(Guid goodsID, Guid tagID)
            {
                // Removes every link between this goods and this tag, however many rows hold the
                // pair.
                Command.Parameters.Clear();
                Command.Parameters.Add("@P1896_5_79", MapType("P1896_5_79")).Value = goodsID;
                Command.Parameters.Add("@P1896_5_80", MapType("P1896_5_80")).Value = tagID;
                Command.CommandText = "DELETE FROM " + MapTable("O1896_5") + " WHERE " + MapColumn("P1896_5_79") + "=? AND " + MapColumn("P1896_5_80") + "=?";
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
                DataTable tags = new DataTable();
				tags.Columns.Add("P1896_5_78", MapCSType("P1896_5_78"));
				tags.Columns.Add("P1896_5_80", MapCSType("P1896_5_80"));
                tags.Columns.Add("P1896_5_81", MapCSType("P1896_5_81"));
				tags.Columns.Add("P1896_5_82", MapCSType("P1896_5_82"));
                tags.Columns.Add("P1896_5_441", MapCSType("P1896_5_441"));
                tags.Columns.Add("P1896_5_442", MapCSType("P1896_5_442"));
                tags.Columns.Add("P1896_5_443", MapCSType("P1896_5_443"));
                Command.Parameters.Clear();
                // The INNER JOIN drops links whose tag id has no O1896_10 row. GetRecordCount uses
                // the same join, so its count matches this list.
                string join = " INNER JOIN " + MapTable("O1896_10") + " AS t ON t." + MapColumn("P1896_10_243") + "=mt." + MapColumn("P1896_5_80");
				// عملیات تغییر شرط
				StringBuilder conditionBuilder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
                {
                    // There is no language filter and the condition is not parenthesised.
                    // ParseCondition and ParseSort receive the "mt" prefix so terms resolve
                    // against O1896_5.
                    conditionBuilder.Append(" WHERE " + condition);
					ParseCondition(conditionBuilder, "mt");
				}
				// عملیات تغییر مرتب سازی
				if (!string.IsNullOrEmpty(sort))
					sort = " ORDER BY " + ParseSort(sort, "mt");
                else
                    sort = " ORDER BY mt." + MapColumn("P1896_5_78") + " DESC";
				// عملیات برگرداندن لیست
				StringBuilder commandText = new StringBuilder("SELECT");
                // Paging over-fetches. TOP page*pageSize rows are read and the first
                // (page-1)*pageSize skipped. For example, page 2 with pageSize 20 gives TOP 40 and
                // rows 21 to 40.
                if (page > 0 && pageSize > 0)
                    // اگر اندیس صفحه و تعداد مطلب در هر صفحه معتبر باشند تعداد بازگشت پرس و جوی جستجو را محدود می کنیم
                    commandText.Append(" TOP " + (page * pageSize));
				commandText.Append(" mt."+MapColumn("P1896_5_78"));
				commandText.Append(",mt."+MapColumn("P1896_5_80"));
				commandText.Append(",t."+MapColumn("P1896_10_245", Lang));
				commandText.Append(",t."+MapColumn("P1896_10_435"));
				commandText.Append(",t."+MapColumn("P1896_10_436"));
				commandText.Append(",t."+MapColumn("P1896_10_437"));
				commandText.Append(",t."+MapColumn("P1896_10_438"));
				commandText.Append(",t."+MapColumn("P1896_10_244"));
				commandText.Append(" FROM " + MapTable("O1896_5") + " AS mt");
				commandText.Append(join);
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
                    DataRow tagRow = tags.NewRow();
                    int i = 0;
				    tagRow["P1896_5_78"] = DataReader[i++];
				    tagRow["P1896_5_80"] = DataReader[i++];
                    tagRow["P1896_5_81"] = DataReader[i++];
				    tagRow["P1896_5_82"] = DataReader[i++];
                    tagRow["P1896_5_441"] = DataReader[i++];
                    // If t's P1896_10_437 at position 5 is DBNull, P1896_5_442 falls back to t's
                    // P1896_10_244 at position 7. Position 7 is read only for this fallback, so
                    // P1896_10_244 must stay the last selected column.
                    tagRow["P1896_5_442"] = DataReader[i] == DBNull.Value ? DataReader[7] : DataReader[i];
                    i++;
				    tagRow["P1896_5_443"] = DataReader[i++];
				    tags.Rows.Add(tagRow);
                    rowCount++;
                }
                DataReader.Close();
                return tags;
            }

            /// <summary>
            /// تعداد کل مطالب را با توجه به شرایط تعیین شده برگرداند
            /// </summary>
            /// <param name="condition">
            /// </param>
            public int GetRecordCount(string condition)
            {
                Command.Parameters.Clear();
                string join = " INNER JOIN " + MapTable("O1896_10") + " AS t ON t." + MapColumn("P1896_10_243") + "=mt." + MapColumn("P1896_5_80");
				StringBuilder conditionBuilder = new StringBuilder();
				if (!string.IsNullOrEmpty(condition))
                {
                    conditionBuilder.Append(" WHERE " + condition);
					ParseCondition(conditionBuilder, "mt");
				}
                Command.CommandText = "SELECT COUNT(*) FROM " + MapTable("O1896_5") + " AS mt" + join + conditionBuilder;
                return Convert.ToInt32(Command.ExecuteScalar());
            }


            /// <summary>
            /// فهرست علامت دادن برچسب ها
            /// </summary>
            /// <param name="page">صفحه جاری</param>
            /// <param name="pageSize">تعداد سطر هر صفحه</param>
            /// <param name="sort">مرتب کردن بر حسب</param>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                DataTable tags = new DataTable();
                tags.Columns.Add("P1896_5_81", MapCSType("P1896_5_81"));
				tags.Columns.Add("P1896_5_82", MapCSType("P1896_5_82"));
                tags.Columns.Add("P1896_5_441", MapCSType("P1896_5_441"));
                tags.Columns.Add("P1896_5_442", MapCSType("P1896_5_442"));
                tags.Columns.Add("P1896_5_443", MapCSType("P1896_5_443"));
                tags.Columns.Add("P1896_5_83", MapCSType("P1896_5_83"));
                tags.Columns.Add("P1896_5_84", MapCSType("P1896_5_84"));
				if (!string.IsNullOrEmpty(sort))
					sort = " ORDER BY " + sort.Replace("UsedTimes", "7").Replace("HitCount", "6");
                else
                    sort = " ORDER BY 7 DESC";
				// عملیات برگرداندن لیست
                StringBuilder commandText = new StringBuilder("SELECT");
                // FilterList pages the same way, by fetching TOP page*pageSize grouped rows and
                // skipping the leading ones in the loop below.
                if (page > 0 && pageSize > 0)
                    // اگر اندیس صفحه و تعداد مطلب در هر صفحه معتبر باشند تعداد بازگشت پرس و جوی جستجو را محدود می کنیم
                    commandText.Append(" TOP " + (page * pageSize));
				commandText.Append(" t."+MapColumn("P1896_10_245", Lang));
				commandText.Append(",t."+MapColumn("P1896_10_435"));
				commandText.Append(",t."+MapColumn("P1896_10_436"));
				commandText.Append(",t."+MapColumn("P1896_10_437"));
				commandText.Append(",t."+MapColumn("P1896_10_438"));
				commandText.Append(",t."+MapColumn("P1896_10_246"));
				commandText.Append(",COUNT(*)");
				commandText.Append(",t."+MapColumn("P1896_10_244"));
                commandText.Append(" FROM " + MapTable("O1896_5") + " AS vtr INNER JOIN " + MapTable("O1896_10") + " AS t ON t."+MapColumn("P1896_10_243")+"=vtr."+MapColumn("P1896_5_80"));
                // The GROUP BY lists the tag id and every non-aggregated selected column. COUNT(*)
                // is therefore the number of O1896_5 rows linking goods to each tag.
                commandText.Append(" GROUP BY vtr."+MapColumn("P1896_5_80")+",t."+MapColumn("P1896_10_245", Lang)+",t."+MapColumn("P1896_10_435")+",t."+MapColumn("P1896_10_436")+",t."+MapColumn("P1896_10_437")+",t."+MapColumn("P1896_10_438")+",t."+MapColumn("P1896_10_246")+",t."+MapColumn("P1896_10_244"));
				commandText.Append(sort);
				Command.CommandText = commandText.ToString();
                int rc = 0; // تعداد سطر رد شده
                int rowCount = 0; // تعداد سطر برگشت داده شده
                int start = (page - 1) * pageSize; // سطری که خواندن از آن باید آغاز شود
                DataReader = Command.ExecuteReader();
                while (DataReader.Read())
                {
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
                    DataRow tagRow = tags.NewRow();
                    int i = 0;
                    // The reads map t's localized P1896_10_245 and the next four columns to
                    // P1896_5_81, _82, _441, _442 and _443. P1896_10_246 goes to _83 and the usage
                    // count to _84.
                    tagRow["P1896_5_81"] = DataReader[i++];
				    tagRow["P1896_5_82"] = DataReader[i++];
                    tagRow["P1896_5_441"] = DataReader[i++];
                    // As in List, a DBNull P1896_10_437 falls back to P1896_10_244, which is again
                    // at position 7 here.
                    tagRow["P1896_5_442"] = DataReader[i] == DBNull.Value ? DataReader[7] : DataReader[i];
                    i++;
                    tagRow["P1896_5_443"] = DataReader[i++];
                    tagRow["P1896_5_83"] = DataReader[i++];
                    tagRow["P1896_5_84"] = DataReader[i++];
				    tags.Rows.Add(tagRow);
                    rowCount++;
                }
                DataReader.Close();
                return tags;
            }

            /// <summary>
            /// تعداد علامت دادن برچسب ها
            /// </summary>
            public int GetFilterRecordCount()
            {
				// Counts distinct tag ids in O1896_5 without the join FilterList uses. A tag id
				// with no O1896_10 row is counted here but not listed there.
				Command.CommandText = "SELECT COUNT(*) FROM (SELECT DISTINCT " + MapColumn("P1896_5_80") + " FROM " + MapTable("O1896_5") + ")";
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
