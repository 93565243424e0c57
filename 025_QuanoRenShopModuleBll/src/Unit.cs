using System;
using System.Collections.Generic;
using System.Web;
using System.Data;

namespace QuanoRen.ShopModule.Bll
{
    /// <summary>
    /// بازوی مدیریت واحدها
    /// </summary>
    public class Unit: DbObjectBase, IUnit
    {
        /// <summary>
        /// سازنده بسته
        /// </summary>
        /// <param name="instanceID">کد شناسائی نمونه بسته: یک نمونه بسته مانند یک نمونه واقعی بسته است که میتوان چندین نمونه از آن ساخت که هر نمونه خود مانند یک بسته مجزاست</param>
        /// <param name="lang">نام زبان</param>
        /// <param name="checkRight">مشخص کننده آن که آیا باید حقوق کاربر فعال مورد بررسی قرار بگیرد یا نه</param>
        /// <param name="database">نام دیتابیس</param>
        /// <remarks>
        /// نیازی به بستن مدیر برای آزاد سازی منابع در متد ذیل نیست
        /// </remarks>
        public Unit(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

        /// <summary>
        ///  سرویس ویژه ارتباط ایجاکس پویا
        /// </summary>
        /// <param name="context">متغیر کنترل جاری</param>
        /// <returns>نتیجه اجرای سرویس</returns>
        /// <remarks>
        /// سازنده پیشنهاد میشود با استفاده از متد ثابت ذیل سازنده بسته را فراخوانی کند : 
        /// 
        /// HttpContext bllContext = this.CreateBllContext(context);
        /// 
        /// پس از کسب مقدار فوق میتوان به راحتی سازنده را فراخوانی کرد
        /// </remarks>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                // Name is always added, even when it was not posted, so an add without Name passes
                // null for this language.
                item.Add("P1896_9_241" + this.Lang, context.Request.Form["Name"]);
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // A missing ID converts to 0 instead of throwing.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
                // Only a posted Name is changed, so an empty form leaves the record untouched.
                if (context.Request.Form["Name"] != null) item.Add("P1896_9_241" + this.Lang, context.Request.Form["Name"]);
                this.Modify(id, item);
            }
            else if (operation == "Delete")
            {
                // ID holds '|'-separated inner ids, and empty parts are skipped, so "4||9" deletes
                // 4 and 9. Deletes run one by one, so a failure stops the rest while the earlier
                // ones stay deleted. A missing ID throws at Split.
                string[] items = context.Request.QueryString["ID"].Split('|');
                foreach (string item in items)
                {
                    if (!string.IsNullOrEmpty(item)) this.Delete(Convert.ToInt32(item));
                }
            }
            else if (operation == "List")
            {
                string temp = null;
                // A missing Page or PageSize is passed on as -1.
                int page = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null) page = Convert.ToInt32(temp);
                int pageSize = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null) pageSize = Convert.ToInt32(temp);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, sort);
            }
            else 
            {
                // Any operation name not listed above throws.
                throw new Exception("lang_header_param");
            }
		
            return result;

        }

        /// <summary>
        /// تبدیل شناسه یکتا به شناسه تودرتوی دال
        /// </summary>
        /// <param name="guid">شناسه یکتا</param>
        /// <returns>شناسه تودرتوی دال</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
	        return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// تبدیل شناسه تودرتوی دال به شناسه یکتا
        /// </summary>
        /// <param name="id">شناسه تودرتوی دال</param>
        /// <returns>شناسه یکتا</returns>
        public Guid GetGuidFromInnerID(object id)
        {
	        return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// جستجوی براساس کلید اصلی
        /// </summary>
        /// <param name="id">کد منحصر به فرد موجودیت</param>
        /// <returns>رکورد مورد نظر</returns>
        /// <remarks>
        /// در حالت تست کافی است متدهای مدیر دال مثل گت را یک بار فراخوانی کیم تا در گرفتن شناسه موجودیت مشکلی وجود نداشته باشد
        /// 
        /// در صورت بروز خطا در اجرای یک متد در حالت تست، متد مورد نظر با تنظیم صفر کردن کنترل حقوقی گروه کاربران در حالت کارکرد عادی فراخوانی میشوند
        /// 
        /// در متد مدیر دال فوق پس از فراخوانی ظاحالت تست اشکال گیری زیر بلافاصله قبل از فراخوانی همان متد ولی بدون حالت های تست اشکال گیری لازم است
        /// </remarks>
        public Dictionary<string, object> Get(object id) 
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }

        /// <summary>
        /// ایجاد رکورد جدید
        /// </summary>
        /// <param name="item">مجموعه متغیرها و ویژگی های رکورد که با استفاده از نام متغیر برای دسترسی به مقدار آن ایجاد میشود</param>
        /// <returns>شناسه یکتای موجودیت ایجاد شده</returns>
        /// <remarks>
        /// در هر یک از شاخصه متدهای فوق نباید متد دال تغییر کند اما در داخل متد ممکن است بر حسب شرایط تعدادی از شاخصه ها را عوض کرد
        /// </remarks>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
	        {
		        this.ValidateRight("Add", Guid.Empty);
	        }
            // P1896_9_239 is the Guid key returned to the caller. When it is missing or empty, a
            // new one is created; otherwise it is parsed, and text that is not a Guid throws
            // before Dal.Add runs.
            if (!item.ContainsKey("P1896_9_239") || item["P1896_9_239"].ToString() == string.Empty)
	        {
                item["P1896_9_239"] = Guid.NewGuid();
	        }
            else if (!(item["P1896_9_239"] is Guid))
	        {
                item["P1896_9_239"] = new Guid(item["P1896_9_239"].ToString());
	        }
	        Dal.Add(item);
            return (Guid)item["P1896_9_239"];
        }

        /// <summary>
        /// ایجاد تغییر در رکورد مورد نظر
        /// </summary>
        /// <param name="id">کد منحصر به فرد موجودیت</param>
        /// <param name="changes">مجموعه تغییرات که با استفاده از نام متغیر دسترسی به مقدار آن برای اعمال تغییرات ایجاد میشود</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
	        {
		        Guid guid = Dal.GetGuidFromInnerID(id);
		        this.ValidateRight("Modify", guid);
	        }
	        // Changes go to the Dal exactly as given, with no conversion of empty values.
	        Dal.Modify(id, changes);
        }

        /// <summary>
        /// حذف رکورد مورد نظر
        /// </summary>
        /// <param name="id">کد منحصر به فرد موجودیت</param>
        public void Delete(int id)
        {
            if (this.CheckRight)
	        {
		        Guid guid = Dal.GetGuidFromInnerID(id);
		        this.ValidateRight("Delete", guid);
	        }
	        Dal.Delete(id);
        }

        /// <summary>
        /// لیست کردن گروهی از اطلاعات
        /// </summary>
        /// <param name="page">شماره برگه</param>
        /// <param name="pageSize">تعداد ردیف در هر برگه</param>
        /// <param name="condition">شرط لیست شدن اطلاعات</param>
        /// <param name="sort">مرتب سازی اطلاعات</param>
        /// <returns>جدول حاوی اطلاعات مربوطه</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// تعیین تعداد سطر حاصل از یک شرط
        /// </summary>
        /// <param name="condition">شرط بدست آمدن رکورد</param>
        /// <returns>تعداد سطر بدست آمده از شرط مورد نظر</returns>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Throws InvalidCastException if DalBase is not the unit Dal.
        /// </summary>
        private QuanoRen.ShopModule.Dal.IUnit Dal
        {
            get
            {
                return (QuanoRen.ShopModule.Dal.IUnit)this.DalBase;
            }
        }
        
    }
}
