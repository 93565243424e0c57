using System;

namespace QuanoRen.Lib {
    /// <summary>
    /// Member pages only require some signed-in user, with no namespace check.
    /// </summary>
    public class MemberPageBase : Page {

        public MemberPageBase(string pathInTemplate) : base(pathInTemplate) { }

        /// <summary>
        /// عند تحميل الصفحة
        /// </summary>
        protected override void OnLoad(EventArgs e) { // تحقق من ان المستخدم مصادق عليه
            // Any signed-in user passes; anonymous visitors go to login.
            if (Manager.User == null) {
                Response.Redirect(BuildUrl(null, "login"));
            }
        }

    }
}
