using System;
using System.Data;

namespace QuanoRen.Lib {
    /// <summary>
    /// Admin page base: requires a signed-in user whose Namespace matches this site's channel
    /// value, and resolves the content language once per instance.
    /// </summary>
    public class AdminPageBase : Page {

        public AdminPageBase(string pathInTemplate) : base(pathInTemplate) { }

        private string _contentLang;
        private DataRow _instance;

        /// <summary>
        /// عند تحميل الصفحة
        /// </summary>
        protected override void OnLoad(EventArgs e) { // تحقق من ان المستخدم مصادق عليه
            // A user signed in under another site's namespace is sent to login as well, not just
            // an anonymous visitor.
            if (Manager.User == null || Manager.User["Namespace"] != Channel["P2131_5_116"].ToString()) {
                Response.Redirect(BuildUrl(null, "login"));
            }
        }

        //-----------------------------------------

        /// <summary>لغة العرض المحددة</summary>
        protected string ContentLang {
            get {
                // Cached per page instance; an empty value is treated as unset, so resolution
                // reruns until something non-empty is found.
                if (string.IsNullOrEmpty(_contentLang)) {
                    // Precedence: query string "Lang", then the "DefaultContentLanguage" cookie,
                    // then the site default from the channel.
                    if (string.IsNullOrEmpty(Request.QueryString["Lang"])) {
                        System.Web.HttpCookie langCookie = Request.Cookies["DefaultContentLanguage"];
                        if (langCookie == null) {
                            _contentLang = Channel["P2131_9_145"].ToString(); // تحميل اللغة الافتراضية
                        }
                        else {
                            // A cookie present with an empty value yields empty here and is looked
                            // up again on next access.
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
                // Quotes are doubled so the language code is a valid DataTable filter literal;
                // indexing [0] throws when no language row matches.
                DataRow[] langRecord = Manager.Languages.Select("P2131_4_65='" + (ContentLang ?? string.Empty).Replace("'", "''") + "'"); // جلب سجل اللغة المحددة
                // The name column is chosen by suffixing the page language to the base column
                // name.
                return langRecord[0]["P2131_4_66" + PageLang].ToString(); // عرض اسم اللغة الحالية
            }
        }

        /// <summary>
        /// الحصول على سجل المثيل الحالي
        /// </summary>
        protected DataRow Instance {
            get {
                // Looked up once and cached; throws if no instance row matches InstanceID.
                if (_instance == null) {
                    _instance = Manager.Instances.Select("P2131_3_56=" + InstanceID)[0];
                }
                return _instance;
            }
        }

        /// <summary>
        /// الحصول على مسار لوحة التحكم
        /// </summary>
        protected string AdminPath {
            get {
                return Channel["P2131_9_146"].ToString(); // Admin Path
            }
        }

    }
}
