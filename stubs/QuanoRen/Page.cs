// Stand-in: the host's template page and control bases. pathInTemplate names the page in the
// template tree; its first segment is the module ("SystemModule/Privilege/List"), whose instance
// and channel the page works under.
using System;
using System.Data;

namespace QuanoRen
{
    internal static class TemplateContext
    {
        public static DataRow ChannelOf(Manager manager, string pathInTemplate)
        {
            string module = "QuanoRen." + (pathInTemplate ?? string.Empty).TrimStart('/').Split('/')[0];
            DataRow[] rows = manager.Channels.Select("P2131_5_116='" + module.Replace("'", "''") + "'");
            return rows.Length > 0 ? rows[0] : SystemChannelOf(manager);
        }

        public static DataRow SystemChannelOf(Manager manager)
        {
            return manager.Channels.Select("P2131_3_56=0")[0];
        }

        /// <summary>The language the page itself is shown in: ?PageLang=, else the channel's default.</summary>
        public static string PageLang(System.Web.HttpRequest request, DataRow channel)
        {
            return string.IsNullOrEmpty(request.QueryString["PageLang"]) ? channel["P2131_9_145"].ToString() : request.QueryString["PageLang"];
        }

        public static string BuildUrl(object instanceID, string page)
        {
            return "/" + page + ".aspx" + (instanceID == null ? "" : "?InstanceID=" + instanceID);
        }
    }

    public class Page : System.Web.UI.Page
    {
        private readonly Manager _manager = new Manager();
        private DataRow _channel;

        public Page(string pathInTemplate)
        {
            PathInTemplate = pathInTemplate;
        }

        public string PathInTemplate { get; private set; }
        public Manager Manager { get { return _manager; } }
        public DataRow Channel { get { return _channel ?? (_channel = TemplateContext.ChannelOf(_manager, PathInTemplate)); } }
        public DataRow SystemChannel { get { return TemplateContext.SystemChannelOf(_manager); } }
        public int InstanceID { get { return Convert.ToInt32(Channel["P2131_3_56"]); } }

        public string PageLang
        {
            get { return TemplateContext.PageLang(Request, Channel); }
        }

        public string BuildUrl(object instanceID, string page) { return TemplateContext.BuildUrl(instanceID, page); }
    }

    public class UserControl : System.Web.UI.UserControl
    {
        private readonly Manager _manager = new Manager();
        private DataRow _channel;

        public UserControl(string pathInTemplate)
        {
            PathInTemplate = pathInTemplate;
        }

        public string PathInTemplate { get; private set; }
        public Manager Manager { get { return _manager; } }
        public DataRow Channel { get { return _channel ?? (_channel = TemplateContext.ChannelOf(_manager, PathInTemplate)); } }
        public DataRow SystemChannel { get { return TemplateContext.SystemChannelOf(_manager); } }
        public int InstanceID { get { return Convert.ToInt32(Channel["P2131_3_56"]); } }

        public string PageLang
        {
            get { return TemplateContext.PageLang(Request, Channel); }
        }

        public string BuildUrl(object instanceID, string page) { return TemplateContext.BuildUrl(instanceID, page); }
    }
}
