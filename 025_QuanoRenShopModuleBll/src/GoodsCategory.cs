using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Data;

namespace QuanoRen.ShopModule.Bll
{
    /// <summary>
    /// بسته مدیریت گروههاي کالا
    /// </summary>
    public class GoodsCategory: DbObjectBase, IGoodsCategory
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
        public GoodsCategory(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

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
                // A field is added only when it was posted. Add leaves the others to Dal defaults,
                // and Modify changes only the posted fields.
                if (context.Request.Form["ParentID"]!=null) item.Add("P1896_6_113", context.Request.Form["ParentID"]);
		        if (context.Request.Form["Name"] != null) item.Add("P1896_6_114" + this.Lang, context.Request.Form["Name"]);
                if (context.Request.Form["Picture"] != null) item.Add("P1896_6_115" + this.Lang, context.Request.Form["Picture"]);
		        if (context.Request.Form["MetaKeywords"] != null) item.Add("P1896_6_118" + this.Lang, context.Request.Form["MetaKeywords"]);
                if (context.Request.Form["MetaDescription"] != null) item.Add("P1896_6_119" + this.Lang, context.Request.Form["MetaDescription"]);
                if (context.Request.Form["IsRecommended"]!=null) item.Add("P1896_6_123", context.Request.Form["IsRecommended"]);
                if (context.Request.Form["IsHeld"]!=null) item.Add("P1896_6_124", context.Request.Form["IsHeld"]);
		        if (context.Request.Form["PageGenerate"] != null) item.Add("P1896_6_426", context.Request.Form["PageGenerate"]);
                if (context.Request.Form["PageTemplate"] != null) item.Add("P1896_6_427", context.Request.Form["PageTemplate"]);
                if (context.Request.Form["PageID"] != null) item.Add("P1896_6_428", context.Request.Form["PageID"]);
                if (context.Request.Form["PageExtension"] != null) item.Add("P1896_6_429", context.Request.Form["PageExtension"]);
                result = this.Add(item);
	        }
	        else if (operation == "Modify")
	        {
		        // A missing ID converts to 0 instead of throwing.
		        int id = Convert.ToInt32(context.Request.QueryString["ID"]);
		        Dictionary<string, object> item = new Dictionary<string, object>();
		        if (context.Request.Form["ParentID"] != null) item.Add("P1896_6_113", context.Request.Form["ParentID"]);
		        if (context.Request.Form["Name"] != null) item.Add("P1896_6_114" + this.Lang , context.Request.Form["Name"]);
                if (context.Request.Form["Picture"] != null) item.Add("P1896_6_115" + this.Lang, context.Request.Form["Picture"]);
		        if (context.Request.Form["MetaKeywords"] != null) item.Add("P1896_6_118" + this.Lang , context.Request.Form["MetaKeywords"]);
                if (context.Request.Form["MetaDescription"] != null) item.Add("P1896_6_119" + this.Lang, context.Request.Form["MetaDescription"]);
                if (context.Request.Form["IsRecommended"] != null) item.Add("P1896_6_123", context.Request.Form["IsRecommended"]);
		        if (context.Request.Form["IsHeld"] != null) item.Add("P1896_6_124", context.Request.Form["IsHeld"]);
                if (context.Request.Form["PageGenerate"] != null) item.Add("P1896_6_426", context.Request.Form["PageGenerate"]);
                if (context.Request.Form["PageTemplate"] != null) item.Add("P1896_6_427", context.Request.Form["PageTemplate"]);
                if (context.Request.Form["PageID"] != null) item.Add("P1896_6_428", context.Request.Form["PageID"]);
                if (context.Request.Form["PageExtension"] != null) item.Add("P1896_6_429", context.Request.Form["PageExtension"]);
                this.Modify(id, item);
	        }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.Delete(id);
            }
	        else if (operation == "Display")
	        {
		        // ID holds '|'-separated inner ids, and empty parts are skipped, so "3|7|" acts on
		        // 3 and then 7. Each id is handled on its own, so a failure part way through
		        // leaves the earlier ids changed. A missing ID throws at Split.
		        string[] items = context.Request.QueryString["ID"].Split('|');
		        foreach (string item in items)
		        {
			        if (!string.IsNullOrEmpty(item)) this.Display(Convert.ToInt32(item));
		        }
	        }
	        else if (operation == "UnDisplay")
	        {
		        string[] items = context.Request.QueryString["ID"].Split('|');
		        foreach (string item in items)
		        {
                    if (!string.IsNullOrEmpty(item)) this.UnDisplay(Convert.ToInt32(item));
		        }
	        }
	        else if (operation == "Recommend")
	        {
		        string[] items = context.Request.QueryString["ID"].Split('|');
		        foreach (string item in items)
		        {
                    if (!string.IsNullOrEmpty(item)) this.Recommend(Convert.ToInt32(item));
		        }
	        }
	        else if (operation == "UnRecommend")
	        {
		        string[] items = context.Request.QueryString["ID"].Split('|');
		        foreach (string item in items)
		        {
                    if (!string.IsNullOrEmpty(item)) this.UnRecommend(Convert.ToInt32(item));
		        }
	        }
	        else if (operation == "Hold")
	        {
		        string[] items = context.Request.QueryString["ID"].Split('|');
		        foreach (string item in items)
		        {
                    if (!string.IsNullOrEmpty(item)) this.Hold(Convert.ToInt32(item));
		        }
	        }
	        else if (operation == "UnHold")
	        {
		        string[] items = context.Request.QueryString["ID"].Split('|');
		        foreach (string item in items)
		        {
                    if (!string.IsNullOrEmpty(item)) this.UnHold(Convert.ToInt32(item));
		        }
	        }
	        else if (operation == "Move")
	        {
		        int from = Convert.ToInt32(context.Request.QueryString["From"]);
		        int to = Convert.ToInt32(context.Request.QueryString["To"]);
		        this.Move(from, to);
	        }
            else if (operation == "MoveRecommend")
	        {
		        int from = Convert.ToInt32(context.Request.QueryString["From"]);
		        int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveRecommend(from, to);
	        }
            else if (operation == "MoveHold")
	        {
		        int from = Convert.ToInt32(context.Request.QueryString["From"]);
		        int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveHold(from, to);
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
            else if (operation == "GetInnerIDFromGuid")
            {
                Guid woid = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(woid);
            }
            else 
	        {
		        // Any operation name not listed above throws.
		        throw new Exception("lang_header_param");
	        }
		
	        return result;

        }

        /// <summary>
        /// سرویس آپلود سرور
        /// </summary>
        /// <param name="fieldName">فیلد ورودی فایل در فرم در حال آپلود</param>
        /// <param name="uploadFile">مسیر فایل آپلود شده</param>
        /// <param name="isLast">آیا اخرین ارسال در یک آپلود است یا نه</param>
        /// <remarks>
        /// در صورتیکه اخرین ارسال باشد مسیر فایل نباید عوض شود - پس از پایان میتوان در ادامه کار فایل مورد نظر را از مسیر واقعی ان بخواند 
        /// در صورتیکه اخرین ارسال نباشد میتوان مسرر فایل را عوض کرد و سمت کاربر به همین مسیر ارسال خواهد شد و در فرم فایل مورد نظر با ان مسیر جدید تکمیل میشود
        /// </remarks>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            // UploadPicture is the only upload operation; any other Operation value throws.
            if (operation == "UploadPicture")
            {
                this.UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// Re-reads this category and then each ancestor through the parent key P1896_6_113,
        /// calling the base SmartUpdate for each with the type name "GoodsCategory" and its page
        /// fields in the order PageID (428), PageExtension (429), PageGenerate (426), PageTemplate
        /// (427). The id may be the inner int or the Guid key, because Dal.Get takes an object.
        /// </summary>
        private void SmartUpdate(object id)
        {
            // Ancestor reads go through the Dal directly, so they are not limited by the caller's
            // rights. This leaves the Dal with rights checking switched off after the method
            // returns.
            Dal.CheckRight = false;
            Dictionary<string, object> goodsCategory = Dal.Get(id);
            this.SmartUpdate("GoodsCategory", goodsCategory["P1896_6_428"], goodsCategory["P1896_6_429"], goodsCategory["P1896_6_426"], goodsCategory["P1896_6_427"], false);
            // The walk stops only when a parent key equals Guid.Empty. For a chain child → parent
            // → root, the per-category call runs three times.
            while (!object.Equals(goodsCategory["P1896_6_113"],Guid.Empty))
            {
                goodsCategory = Dal.Get((Guid)goodsCategory["P1896_6_113"]);
                this.SmartUpdate("GoodsCategory", goodsCategory["P1896_6_428"], goodsCategory["P1896_6_429"], goodsCategory["P1896_6_426"], goodsCategory["P1896_6_427"], false);
            }
            // The all-null call always comes last, after the record and every ancestor have been
            // passed.
            this.SmartUpdate(null, null, null, null, null, null);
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
		    // P1896_6_111 is the Guid key returned to the caller. When it is missing or empty, a
		    // new one is created; otherwise it is parsed, and text that is not a Guid throws
		    // before anything is stored.
		    if (!item.ContainsKey("P1896_6_111") || item["P1896_6_111"].ToString() == string.Empty)
		    {
			    item["P1896_6_111"] = Guid.NewGuid();
		    }
		    else if (!(item["P1896_6_111"] is Guid))
		    {
			    item["P1896_6_111"] = new Guid(item["P1896_6_111"].ToString());
		    }
		    // An empty parent or the all-zero Guid string is stored as DBNull, which makes the
		    // category top level. Anything else must parse as a Guid or the add fails.
		    if (item.ContainsKey("P1896_6_113"))
		    {
		        string temp = item["P1896_6_113"].ToString();
		        if (temp == string.Empty || temp == Guid.Empty.ToString())
		        {
		            item["P1896_6_113"] = DBNull.Value;
		        }
		        else
		        {
		            item["P1896_6_113"] = new Guid(temp);
		        }
		    }
		    // These fields must hold strings or null, since any other type throws at the cast.
		    // Empty text is stored as DBNull rather than "".
		    if (item.ContainsKey("P1896_6_118" + this.Lang))
		    {
			    string temp = (string)item["P1896_6_118" + this.Lang];
			    if (string.IsNullOrEmpty(temp)) item["P1896_6_118" + this.Lang] = DBNull.Value;
		    }
		    if (item.ContainsKey("P1896_6_119" + this.Lang))
		    {
			    string temp = (string)item["P1896_6_119" + this.Lang];
			    if (string.IsNullOrEmpty(temp)) item["P1896_6_119" + this.Lang] = DBNull.Value;
		    }
            if (item.ContainsKey("P1896_6_426"))
            {
                string temp = (string)item["P1896_6_426"];
                if (string.IsNullOrEmpty(temp)) item["P1896_6_426"] = DBNull.Value;
            }
            if (item.ContainsKey("P1896_6_427"))
            {
                string temp = (string)item["P1896_6_427"];
                if (string.IsNullOrEmpty(temp)) item["P1896_6_427"] = DBNull.Value;
            }
            if (item.ContainsKey("P1896_6_428"))
            {
                string temp = (string)item["P1896_6_428"];
                if (string.IsNullOrEmpty(temp)) item["P1896_6_428"] = DBNull.Value;
            }
            if (item.ContainsKey("P1896_6_429"))
            {
                string temp = (string)item["P1896_6_429"];
                if (string.IsNullOrEmpty(temp)) item["P1896_6_429"] = DBNull.Value;
            }
		    Dal.Add(item);
            // SmartUpdate runs only when a PageID key was supplied, and it has to come after
            // Dal.Add so the new row can be read back.
            if (item.ContainsKey("P1896_6_428"))
            {
                SmartUpdate(item["P1896_6_111"]);
            }
		    return (Guid)item["P1896_6_111"];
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
		    if (changes.ContainsKey("P1896_6_113"))
		    {
		        string temp = changes["P1896_6_113"].ToString();
		        if (temp == string.Empty || temp == Guid.Empty.ToString())
		        {
		            changes["P1896_6_113"] = DBNull.Value;
		        }
		        else
		        {
		            changes["P1896_6_113"] = new Guid(temp);
		        }
		    }
		    if (changes.ContainsKey("P1896_6_118" + this.Lang))
		    {
			    string temp = (string)changes["P1896_6_118" + this.Lang];
			    if (string.IsNullOrEmpty(temp)) changes["P1896_6_118" + this.Lang] = DBNull.Value;
		    }
		    if (changes.ContainsKey("P1896_6_119" + this.Lang))
		    {
			    string temp = (string)changes["P1896_6_119" + this.Lang];
			    if (string.IsNullOrEmpty(temp)) changes["P1896_6_119" + this.Lang] = DBNull.Value;
		    }
            if (changes.ContainsKey("P1896_6_426"))
            {
                string temp = (string)changes["P1896_6_426"];
                if (string.IsNullOrEmpty(temp)) changes["P1896_6_426"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1896_6_427"))
            {
                string temp = (string)changes["P1896_6_427"];
                if (string.IsNullOrEmpty(temp)) changes["P1896_6_427"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1896_6_428"))
            {
                string temp = (string)changes["P1896_6_428"];
                if (string.IsNullOrEmpty(temp)) changes["P1896_6_428"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1896_6_429"))
            {
                string temp = (string)changes["P1896_6_429"];
                if (string.IsNullOrEmpty(temp)) changes["P1896_6_429"] = DBNull.Value;
            }
		    Dal.Modify(id, changes);
            // Runs after Dal.Modify so the page update sees the changed values, including a new
            // parent.
            this.SmartUpdate(id);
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
            // Goes through this.Get, so with CheckRight set a delete also needs the "Get" right on
            // the same record.
            Dictionary<string, object> item = this.Get(id);
            string fileName = item["P1896_6_115"].ToString();
            // The picture file is removed only when its path lies under this instance's
            // "goods_category/" data folder, contains no "..", and exists on disk. Any other
            // stored path leaves the disk untouched.
            if (fileName.StartsWith(Manager.GetDataPath(this.InstanceID, this.Lang) + "goods_category/", StringComparison.InvariantCultureIgnoreCase) && !fileName.Contains("..") && File.Exists(Manager.MapPath(fileName)))
            {
                File.Delete(Manager.MapPath(fileName));
            }
            // Must run before Dal.Delete, because SmartUpdate reads the record and its parents
            // back through Dal.Get.
            this.SmartUpdate(id);
            Dal.Delete(id);
	    }

	    /// <summary>
	    /// فعال سازی رکورد
	    /// </summary>
	    /// <param name="id">کد منحصر به فرد موجودیت</param>
	    public void Display(int id)
	    {
		    if (this.CheckRight)
		    {
			    Guid guid = Dal.GetGuidFromInnerID(id);
			    this.ValidateRight("Display", guid);
		    }
		    Dictionary<string, object> changes = new Dictionary<string, object>();
		    // P1896_6_430 has no form field in ExecuteService, so it is set only through Display
		    // and UnDisplay.
		    changes["P1896_6_430"] = true;
		    Dal.Modify(id, changes);
            this.SmartUpdate(id);
	    }

	    /// <summary>
	    /// غیر فعال سازی رکورد
	    /// </summary>
	    /// <param name="id">کد منحصر به فرد موجودیت</param>
	    public void UnDisplay(int id)
	    {
		    if (this.CheckRight)
		    {
			    Guid guid = Dal.GetGuidFromInnerID(id);
			    this.ValidateRight("UnDisplay", guid);
		    }
		    Dictionary<string, object> changes = new Dictionary<string, object>();
		    changes["P1896_6_430"] = false;
		    Dal.Modify(id, changes);
            this.SmartUpdate(id);
	    }

	    /// <summary>
	    /// ویژه سازی رکورد
	    /// </summary>
	    /// <param name="id">کد منحصر به فرد موجودیت</param>
	    public void Recommend(int id)
	    {
		    if (this.CheckRight)
		    {
			    Guid guid = Dal.GetGuidFromInnerID(id);
			    this.ValidateRight("Recommend", guid);
		    }
		    Dictionary<string, object> changes = new Dictionary<string, object>();
		    // Same column as the IsRecommended form field, so Modify can also change it.
		    changes["P1896_6_123"] = true;
		    Dal.Modify(id, changes);
            this.SmartUpdate(id);
	    }

	    /// <summary>
	    /// غیر ویژه سازی رکورد
	    /// </summary>
	    /// <param name="id">کد منحصر به فرد موجودیت</param>
	    public void UnRecommend(int id)
	    {
		    if (this.CheckRight)
		    {
			    Guid guid = Dal.GetGuidFromInnerID(id);
			    this.ValidateRight("UnRecommend", guid);
		    }
		    Dictionary<string, object> changes = new Dictionary<string, object>();
		    changes["P1896_6_123"] = false;
		    Dal.Modify(id, changes);
            this.SmartUpdate(id);
	    }

	    /// <summary>
	    /// نگهدار سازی رکورد
	    /// </summary>
	    /// <param name="id">کد منحصر به فرد موجودیت</param>
	    public void Hold(int id)
	    {
		    if (this.CheckRight)
		    {
			    Guid guid = Dal.GetGuidFromInnerID(id);
			    this.ValidateRight("Hold", guid);
		    }
		    Dictionary<string, object> changes = new Dictionary<string, object>();
		    // Same column as the IsHeld form field, so Modify can also change it.
		    changes["P1896_6_124"] = true;
		    Dal.Modify(id, changes);
            this.SmartUpdate(id);
	    }

	    /// <summary>
	    /// غیر نگهدار سازی رکورد
	    /// </summary>
	    /// <param name="id">کد منحصر به فرد موجودیت</param>
	    public void UnHold(int id)
	    {
		    if (this.CheckRight)
		    {
			    Guid guid = Dal.GetGuidFromInnerID(id);
			    this.ValidateRight("UnHold", guid);
		    }
		    Dictionary<string, object> changes = new Dictionary<string, object>();
		    changes["P1896_6_124"] = false;
		    Dal.Modify(id, changes);
            this.SmartUpdate(id);
	    }

	    /// <summary>
        /// متد جابجا کردن دو موجودیت
        /// </summary>
        /// <param name="from">مکان قبل از جابجایی</param>
        /// <param name="to">مکان بعد از جابجایی</param>
	    public void Move(int from, int to)
        {
            // The right is checked against Guid.Empty rather than a record. Afterwards only the
            // record at from is passed to SmartUpdate.
            if (this.CheckRight)
		    {
			    this.ValidateRight("Move", Guid.Empty);
		    }
            Dal.Move(from, to);
            this.SmartUpdate(from);
        }

	    /// <summary>
	    /// متد جابجا کردن دو موجودیت
	    /// </summary>
        /// <param name="from">مکان قبل از جابجایی</param>
        /// <param name="to">مکان بعد از جابجایی</param>
        public void MoveRecommend(int from, int to)
        {
            if (this.CheckRight)
		    {
			    this.ValidateRight("MoveRecommend", Guid.Empty);
		    }
            Dal.MoveRecommend(from, to);
            this.SmartUpdate(from);
        }

	    /// <summary>
	    /// متد جابجا کردن دو موجودیت
	    /// </summary>
        /// <param name="from">مکان قبل از جابجایی</param>
        /// <param name="to">مکان بعد از جابجایی</param>
        public void MoveHold(int from, int to)
        {
            if (this.CheckRight)
		    {
			    this.ValidateRight("MoveHold", Guid.Empty);
		    }
            Dal.MoveHold(from, to);
            this.SmartUpdate(from);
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
        /// متد آپلود تصویر بند
        /// </summary>
        /// <param name="fieldName">فیلد ورودی فایل در فرم در حال آپلود</param>
        /// <param name="uploadFile">مسیر فایل آپلود شده</param>
        /// <param name="isLast">آیا اخرین ارسال در یک آپلود است یا نه</param>
        /// <remarks>
        /// در صورتیکه اخرین ارسال باشد مسیر فایل نباید عوض شود - پس از پایان میتوان در ادامه کار فایل مورد نظر را از مسیر واقعی ان بخواند 
        /// در صورتیکه اخرین ارسال نباشد میتوان مسرر فایل را عوض کرد و سمت کاربر به همین مسیر ارسال خواهد شد و در فرم فایل مورد نظر با ان مسیر جدید تکمیل میشود
        /// </remarks>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
	        if (this.CheckRight)
	        {
		        // The record id is read and converted here before the upload runs. A missing ID
		        // becomes 0, and non-numeric text throws before any file handling.
		        this.ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
	        }

	        HttpRequest request = HttpContext.Current.Request;
	
	        int id = Convert.ToInt32(request.QueryString["ID"]);
	        // Runs once per upload part. Before the last part, only the target path is chosen, and
	        // the client is sent back the returned path. On the last part, the path must not
	        // change; the record is updated from it.
	        if (!isLast)
	        {
                string path = Manager.GetDataPath(this.InstanceID, this.Lang) + "goods_category/";
		        Manager.MakeSureFolderExist(Manager.MapPath(path));
		        // A missing flag converts to false, while text other than true or false throws.
		        if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
		        {
			        // System naming gives the record id, an underscore, a 14-digit yyyyMMddHHmmss
			        // timestamp and the original extension, for example "12_" plus the timestamp
			        // plus ".jpg". Two uploads for the same id within one second get the same
			        // name.
			        uploadFile = path + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile) ;
		        }
		        else
		        {
			        // GetFileName keeps only the file name, so any directory part sent by the
			        // client is dropped and the file always lands in the category folder.
			        uploadFile = path + System.IO.Path.GetFileName(uploadFile);
		        }
	        }
	        else
	        {
		        Dictionary<string, object> item = Dal.Get(id);
                string fileName = item["P1896_6_115"].ToString();
		        // The previous picture is deleted only when it differs from the new path, ignoring
		        // case. Re-uploading under the same name therefore keeps the file that was just
		        // written. The same folder, ".." and existence checks as in Delete apply.
		        if (!fileName.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && 
			        fileName.StartsWith(Manager.GetDataPath(this.InstanceID, this.Lang) + "goods_category/", StringComparison.InvariantCultureIgnoreCase) && !fileName.Contains("..") && File.Exists(Manager.MapPath(fileName)))
		        {
			        File.Delete(Manager.MapPath(fileName));
		        }
		        // The watermark is applied to the file on disk before its path is stored, and only
		        // when AddWaterMark is true.
		        if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
		        {
			        Manager.AddWaterMark(Manager.MapPath(uploadFile), this.Lang);
		        }
		        Dictionary<string, object> changes = new Dictionary<string, object>();
                // The path is stored under the language-suffixed picture key, followed by
                // SmartUpdate so pages see the new picture.
                changes["P1896_6_115" + this.Lang] = uploadFile;
		        Dal.Modify(id, changes);
                this.SmartUpdate(id);
	        }

        }

	    /// <summary>
	    /// Throws InvalidCastException if DalBase is not the goods category Dal.
	    /// </summary>
	    private QuanoRen.ShopModule.Dal.IGoodsCategory Dal
        {
            get
            {
                return (QuanoRen.ShopModule.Dal.IGoodsCategory)this.DalBase;
            }
        }
    }
}
