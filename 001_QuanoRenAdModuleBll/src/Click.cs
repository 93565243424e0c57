/*
 * Records and lists advertisement clicks. Over HTTP, ExecuteService offers only Delete, with
 * '|'-separated IDs, and paged List; Add and Modify always throw NotSupportedException. New rows
 * come only from ClickAd, which counts a visitor's click on an ad at most once per 24 hours and
 * stores its time, host address, browser and platform. The rows left in place are what
 * Ad.SettleCpc later totals and deletes.
 */
using System;
using System.Collections.Generic;
using QuanoRen;
using System.Web;
using System.Data;

namespace QuanoRen.AdModule.Bll
{
    /// <summary>
    /// 广告点击
    /// </summary>
    public class Click : DbObjectBase, IClick
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="instanceID">实例ID</param>
        /// <param name="lang">语言</param>
        /// <param name="checkRight">是否进行权限验证</param>
        /// <param name="database">数据库</param>
        public Click(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        //===更多的Bll必须实现的方法===
        #region override ExecuteService

        /// <summary>
        /// 提供统一的Http接口，服务端方法如下：
        /// （如果权限验证有效，则都受到用户权限控制）
        ///	1、Delete：
        ///		请求参数：ID
        ///	2、List：
        ///		请求参数：Page、PageSize
        ///		返回结果：指定数据的ID、Alias、Name、Type列表
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override object ExecuteService(HttpContext context)
        {
            object res = null;
            // Anything other than Delete or List, including a missing Operation, throws.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Delete")
            {
                // IDs are split on '|' and empty segments are skipped, so "4|9|" deletes 4 and 9.
                // A missing ID fails on null.
                String id = context.Request.QueryString["ID"];
                String[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                String value = null;
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                {
                    page = Convert.ToInt32(value);
                }
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                {
                    pageSize = Convert.ToInt32(value);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                // Missing Page or PageSize values are passed as -1.
                res = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return res;
        }

        #endregion 

        #region IDbObject Members

        /// <summary>
        /// 再QuanoRen框架中，数据一般存储在数据库中。数据在数据库中的存储，一般使用自动增长的
        /// ID进行自增性，并使用GUID做系统统一的标识（称为InnerID和Guid）。本方法可以根据Guid来
        /// 获取对应的InnerID。
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 再QuanoRen框架中，数据一般存储在数据库中。数据在数据库中的存储，一般使用自动增长的
        /// ID进行自增性，并使用GUID做系统统一的标识（称为InnerID和Guid）。本方法可以根据InnerID来
        /// 获取对应的Guid。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获取日志
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns></returns>
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            Dictionary<String, Object> result = this.Dal.Get(id);
         
            return result;
        }

        /// <summary>
        /// 添加（不支持）
        /// </summary>
        /// <param name="item">日志数据</param>
        public Guid Add(Dictionary<string, object> item)
        {
            // Clicks cannot be added through this interface. ClickAd writes through the data layer
            // directly instead.
            throw new NotSupportedException();
        }
        /// <summary>
        /// 修改（不支持）
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="changes">日志数据</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 删除
        /// 注意：调用这个方法的请求必须带有预订义的HTTP Header
        /// </summary>
        /// <param name="id">id</param>
        public void Delete(int id)
        {
            // With checks on, the right is validated against the Guid of the click being removed.
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }

        /// <summary>
        /// Lists
        /// </summary>
        /// <param name="page">n</param>
        /// <param name="pageSize">size</param>
        /// <param name="condition">c</param>
        /// <param name="sort">s</param>
        /// <returns></returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            DataTable data = this.Dal.List(page, pageSize, condition, sort);

            return data;
        }

        /// <summary>
        /// 获取日志列表的记录总数
        /// </summary>
        /// <param name="condition">过滤条件</param>
        /// <returns></returns>
        public int GetRecordCount(String condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// 分页显示按 CPC 统计的日志数据
        /// </summary>
        /// <param name="page">当前页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="condition">过滤条件</param>
        /// <param name="sort">排序方法</param>
        /// <returns></returns>
        public DataTable ListCpc(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                ValidateRight("ListCpc", Guid.Empty);
            }

            DataTable data = this.Dal.ListCpc(page, pageSize, condition, sort);

            return data;
        }

        /// <summary>
        /// 获取 CPC 统计的日志列表的记录总数
        /// </summary>
        /// <param name="condition">过滤条件</param>
        /// <returns></returns>
        public int GetCpcRecordCount(String condition)
        {
            return this.Dal.GetCpcRecordCount(condition);
        }
        #endregion

        #region Business methods

        /// <summary>
        /// 标记广告被点击了一次
        /// </summary>
        /// <param name="adID">广告ID</param>
        public void ClickAd(int adID)
        {
            //在指定时间内多次点击只统计一次
            HttpRequest request = HttpContext.Current.Request;
            // Browser.Cookies reports the browser's declared capability, not whether a cookie was
            // actually sent.
            if (request.Browser.Cookies) //如果是支持Cookies的，则通过Cookies进行统计
            {
                // The cookie name combines instance and ad ID, so each ad in each instance is
                // limited separately for that visitor.
                if (request.Cookies["Ad_" + InstanceID + "_" + adID] != null)
                {
                    return;
                }
            }
            else //否则，根据最后一次的点击时间进行统计
            {
                // Without cookies, the first row the data layer returns for this ad, with no sort
                // given, is compared to now. This limit applies per ad, not per visitor.
                DataTable data = this.Dal.List(1, 1, "P1651_6_62=" + adID, null);
                if (data.Rows.Count > 0)
                {
                    TimeSpan ts = DateTime.Now - (DateTime)data.Rows[0]["P1651_6_56"];
                    // A click within 24 hours of that row is ignored. For example, 23.5 hours
                    // returns here, while 24 hours is counted.
                    if (ts.TotalHours < 24)
                    {
                        return;
                    }
                }
            }

            // A counted click sets a cookie for the whole site that expires in 24 hours, scoped to
            // the server name.
            HttpCookie cookie = new HttpCookie("Ad_" + InstanceID+"_"+adID);
            cookie.Expires = DateTime.Now.Add(new TimeSpan(24, 0, 0));
            cookie.Domain = request.ServerVariables["SERVER_NAME"];
            cookie.Path = "/";
            HttpContext.Current.Response.SetCookie(cookie);

            Dictionary<string, object> adData = null;
            using (IAd pointAd = (IAd)Manager.CreateObject("Ad", InstanceID, Lang, false))
            {
                // The ad record supplies the Guid stored on the click and its position key.
                adData = pointAd.Get(adID);
            }

            using (IPosition position = (IPosition)Manager.CreateObject("Position", InstanceID, Lang, false))
            {
                position.Get(position.GetInnerIDFromGuid((Guid)adData["P1651_5_30"]));
            }

            //保存点击记录
            Dictionary<string, object> clickData = new Dictionary<string, object>();
            clickData["P1651_6_53"] = Guid.NewGuid();
            clickData["P1651_6_55"] = adData["P1651_5_28"];
            // This time is what the cookie-less check and SettleCpc's period later read.
            clickData["P1651_6_56"] = DateTime.Now;
            clickData["P1651_6_57"] = request.UserHostAddress;
            clickData["P1651_6_58"] = request.Browser.Browser+" "+request.Browser.Version;
            // The platform is derived from the raw user agent string.
            clickData["P1651_6_59"] = ParsePlatform(request.UserAgent);

            // The row is written through the data layer, bypassing the unsupported Add.
            this.Dal.Add(clickData);
            if ((Boolean)adData["P1651_5_43"])
            {
            }
        }

        private String ParsePlatform(String agent)
        {
            // Matching is case-insensitive through upper-casing, and order matters: "NT 5.2" and
            // "NT 5.1" come before "NT 5", and "NT 4.9" before "NT 4". For example, "Windows NT
            // 5.1" gives Windows XP.
            string s = agent.ToUpper();
            if (s.Contains("NT 5.2"))
                return "Windows 2003";
            if (s.Contains("NT 5.1"))
                return "Windows XP";
            if (s.Contains("NT 5"))
                return "Windows 2000";
            if (s.Contains("NT 4.9"))
                return "Windows ME";
            if (s.Contains("NT 4"))
                return "Windows NT4";
            if (s.Contains("NT 98"))
                return "Windows 98";
            if (s.Contains("NT 95"))
                return "Windows 95";
            if (s.Contains("MAC"))
                return "Mac";
            if (s.Contains("UNIX"))
                return "UNIX";
            if (s.Contains("LINUX"))
                return "Linux";
            if (s.Contains("SUNOS"))
                return "SunOS";

            // An agent matching no pattern is stored unchanged.
            return agent;
        }

        #endregion

        #region Properties
        #region Dal
        /// <summary>
        /// Hides the inherited Dal and casts DalBase to the click data interface.
        /// </summary>
        private new QuanoRen.AdModule.Dal.IClick Dal
        {
            get
            {
                return (QuanoRen.AdModule.Dal.IClick)DalBase;
            }
        }
        #endregion
        #endregion
    }
}
