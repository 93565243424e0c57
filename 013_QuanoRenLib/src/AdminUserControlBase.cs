using System;
using System.Data;

namespace QuanoRen.Lib {
    /// <summary>
    /// Control base repeating the page language rules so controls resolve the same language as
    /// admin pages.
    /// </summary>
    public class AdminUserControlBase : UserControl {

        public AdminUserControlBase(string pathInTemplate) : base(pathInTemplate) { }

        private string _contentLang;

        //-----------------------------------------

        /// <summary>لغة العرض المحددة</summary>
        protected string ContentLang {
            get {
                // Per control instance; resolves query string, then cookie, then channel default,
                // rerunning while empty.
                if (string.IsNullOrEmpty(_contentLang)) {
                    if (string.IsNullOrEmpty(Request.QueryString["Lang"])) {
                        System.Web.HttpCookie langCookie = Request.Cookies["DefaultContentLanguage"];
                        if (langCookie == null) {
                            _contentLang = Channel["P2131_9_145"].ToString(); // تحميل اللغة الافتراضية
                        }
                        else {
                            _contentLang = langCookie.Value; // فيما عدا ذلك يتم استخدام اللغة الافتراضية
                        }
                    }
                    else {
                        _contentLang = Request.QueryString["Lang"]; // في حال وجود لغة داخل الرابط
                    }
                }
                return _contentLang;
            }
        }

        /// <summary>
        /// الحصول على اللغة التي يعمل بها موقع الويب حاليا
        /// </summary>
        protected string CurrentLanguage {
            get {
                // Doubled quotes keep the filter valid; an unknown language code makes [0] throw.
                DataRow[] langRecord = Manager.Languages.Select("P2131_4_65='" + (ContentLang ?? string.Empty).Replace("'", "''") + "'"); // جلب سجل اللغة المحددة
                return langRecord[0]["P2131_4_66" + PageLang].ToString(); // عرض اسم اللغة الحالية
            }
        }

    }
}
