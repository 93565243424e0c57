/*
 * Handles HTTP service requests for article comments and applies their business rules before
 * storage. ExecuteService reads the Operation query value and copies form or query fields into
 * dictionaries keyed by column names such as P2194_6_73. It then calls Add, Modify, Delete, Check,
 * UnCheck or List. Each of these, when CheckRight is set, calls base.ValidateRight with an
 * operation name and then goes through the Dal property, which casts the shared DalBase to the
 * module's comment data interface. Add and Modify also convert values to Guid or DateTime, stamp
 * the current Manager.User, and turn empty ToID values into DBNull before the Dal sees them.
 */
using System;
using System.Collections.Generic;
using QuanoRen;
using QuanoRen.ArticleModule.Dal;
using System.Web;

namespace QuanoRen.ArticleModule.Bll
{
    /// <summary>
    /// ArticleComment (P2194_6)
    /// </summary>
    public class ArticleComment : DbObjectBase, IArticleComment
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID">实例ID</param>
        /// <param name="lang">语言</param>
        /// <param name="checkRight">是否检查权限</param>
		/// <param name="database">数据库名</param>
        public ArticleComment(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// 调用服务
        /// </summary>
        /// <param name="context">HTTP上下文</param>
        /// <returns>执行结果</returns>
        public override object ExecuteService(HttpContext context)
        {
            object ret = null;
            // Operation selects the branch below; a missing or unknown value ends in the exception
            // at the bottom.
            string operation = context.Request.QueryString["Operation"];

            #region switch
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
				// ArticleID is copied even when absent, because Add converts P2194_6_73 to a Guid
				// without a ContainsKey test; every other field is added only when present, so
				// Add's ContainsKey checks and defaults apply to it.
				item["P2194_6_73"] =   context.Request.Form["ArticleID"];
				
				value = context.Request.Form["ToID"];
				if (value != null)
					item["P2194_6_74"] = value;
				
				value = context.Request.Form["Content"];
				if (value != null)
					item["P2194_6_75"] = value;
				
				value = context.Request.Form["IsChecked"];
				if (value != null)
					item["P2194_6_82"] = value;
				
				// Creator and CreatorID from the form survive only when Manager.User is null;
				// otherwise Add overwrites them with the logged-in user's Name and ID.
				value = context.Request.Form["Creator"];
				if (value != null)
					item["P2194_6_76"] = value;
				
				value = context.Request.Form["CreatorID"];
				if (value != null)
					item["P2194_6_77"] = value;
				
                // The service result is the new record's Guid, taken from P2194_6_71.
                ret = Add(item);
            }
            else if (operation == "Modify")
            {
			    // Modify takes a single integer ID, whereas Delete, Check and UnCheck accept
			    // several.
			    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
				value = context.Request.Form["ToID"];
				if (value != null)
					changes["P2194_6_74"] = value;
				
				value = context.Request.Form["Content"];
				if (value != null)
					changes["P2194_6_75"] = value;
				
				value = context.Request.Form["IsChecked"];
				if (value != null)
					changes["P2194_6_82"] = value;
				
				// UpdateTime is read only on Modify; on Add, P2194_6_81 is left to Add's default
				// of the current time.
				value = context.Request.Form["UpdateTime"];
				if (value != null)
					changes["P2194_6_81"] = value;
				
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
			    string id = context.Request.QueryString["ID"];
                // ID holds integer IDs separated by '|', and empty pieces are skipped, so "3|7|"
                // deletes records 3 and 7, each through its own Delete call and right check.
                foreach (string current in id.Split('|'))
                {
                    if (!String.IsNullOrEmpty(current))
                        Delete(Convert.ToInt32(current));
                }
            }
            else if (operation == "Check")
            {
			    string id = context.Request.QueryString["ID"];
                // Same '|' list format as Delete; each ID is approved through Check.
                foreach (string current in id.Split('|'))
                {
                    if (!String.IsNullOrEmpty(current))
                        Check(Convert.ToInt32(current));
                }
            }
            else if (operation == "UnCheck")
            {
			    string id = context.Request.QueryString["ID"];
                foreach (string current in id.Split('|'))
                {
                    if (!String.IsNullOrEmpty(current))
                        UnCheck(Convert.ToInt32(current));
                }
            }
            else if (operation == "List")
            {
                string value = null;
                // -1 is passed when Page or PageSize is missing; per List's parameter notes, page
                // -1 means no paging.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                    page = Convert.ToInt32(value);
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                    pageSize = Convert.ToInt32(value);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                // Condition and Sort go to the Dal as given; a missing value stays null.
                ret = List(page, pageSize, condition, sort);
            }
            else
            {
                // lang_header_param is the message text for any unsupported Operation.
                throw new Exception("lang_header_param");
            }
            #endregion
            return ret;
        }
		
		#region GetInnerIDFromGuid
		/// <summary>
        /// 从Guid得到ID
        /// </summary>
        /// <param name="guid">Guid</param>
        /// <returns>ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Maps a Guid to the internal integer ID with no right check.
            return Dal.GetInnerIDFromGuid(guid);
        }
		#endregion
		
		#region GetGuidFromInnerID
		/// <summary>
        /// 从ID得到Guid
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>Guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }
		#endregion

        #region 获取(Get)
        /// <summary>
        /// 获取(Get)
        /// </summary>
        /// <param name="id">内部ID</param>
        /// <returns>返回获取的字典</returns>
        public Dictionary<string, object> Get(object id)
        {
            // The right check needs the record's Guid, so the integer ID is first resolved through
            // the Dal.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }
        #endregion
		
		#region 添加(Add)
        /// <summary>
        /// 添加(Add)
        /// </summary>
        /// <param name="item">条目(Item)</param>
        /// <returns>Guid</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            // The Add right is checked against Guid.Empty because the record has no Guid yet;
            // creating a comment whose P2194_6_82 passes Approves also requires the Check right,
            // so approving through Add needs the same right as Check.
            if (CheckRight)
            {
                base.ValidateRight("Add", Guid.Empty);
                if (item.ContainsKey("P2194_6_82") && Approves(item["P2194_6_82"]))
                    base.ValidateRight("Check", Guid.Empty);
            }
            // When a user is logged in, their Name and ID replace any values already in P2194_6_76
            // and P2194_6_77.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                item["P2194_6_76"] = user["Name"];
                item["P2194_6_77"] = user["ID"];
            }
            // P2194_6_71 is the Guid returned at the end: generated when missing or empty, parsed
            // when given as text, kept when already a Guid.
            if (item.ContainsKey("P2194_6_71") == false || (item["P2194_6_71"].ToString() == String.Empty))
                item["P2194_6_71"] = Guid.NewGuid();
            else if ((item["P2194_6_71"] is Guid) == false)
                item["P2194_6_71"] = new Guid(item["P2194_6_71"].ToString());

			// ArticleID arrives from the form as text and is parsed to a Guid; text not in Guid
			// format makes new Guid throw FormatException.
			if (!(item["P2194_6_73"] is Guid))
				item["P2194_6_73"] = new Guid(item["P2194_6_73"].ToString());

			// An empty ToID, or one equal to Guid.Empty's text, is stored as DBNull rather than as
			// a Guid.
			if (item.ContainsKey("P2194_6_74"))
			{
			    string tmp_r = item["P2194_6_74"].ToString();
			    if (String.IsNullOrEmpty(tmp_r) || tmp_r == Guid.Empty.ToString())
			        item["P2194_6_74"] = DBNull.Value;
			    else
				    item["P2194_6_74"] = new Guid(tmp_r);
			}

			// P2194_6_77 is parsed to Guid whether it came from the form or from Manager.User, so
			// a user ID must be Guid text.
			if (item.ContainsKey("P2194_6_77"))
			{
				item["P2194_6_77"] = new Guid(item["P2194_6_77"].ToString());
			}

            // P2194_6_78 and P2194_6_81 default to the current local time; supplied values are
            // converted with Convert.ToDateTime.
            if (item.ContainsKey("P2194_6_78"))
                item["P2194_6_78"] = Convert.ToDateTime(item["P2194_6_78"]);
            else
                item["P2194_6_78"] = DateTime.Now;

                if (item.ContainsKey("P2194_6_81"))
                    item["P2194_6_81"] = Convert.ToDateTime(item["P2194_6_81"]);
                else
                    item["P2194_6_81"] = DateTime.Now;
            // Dal.Add receives item after all conversions, so the Guid stored at P2194_6_71 is the
            // one returned.
            Dal.Add(item);
            return (Guid)item["P2194_6_71"];
        }
        #endregion
		
        #region 修改(Modify)
        /// <summary>
        /// 修改(Modify)
        /// </summary>
        /// <param name="id">内部ID</param>
        /// <param name="changes">修改值</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Requires the Modify right on this record, plus the Check right when the change would
            // approve it, using the same Approves test as Add.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Modify", guid);
                if (changes.ContainsKey("P2194_6_82") && Approves(changes["P2194_6_82"]))
                    base.ValidateRight("Check", guid);
            }
			
			// Same ToID rule as Add: empty or Guid.Empty text becomes DBNull, anything else must
			// parse as a Guid.
			if (changes.ContainsKey("P2194_6_74"))
			{
			    string tmp_r = changes["P2194_6_74"].ToString();
			    if (String.IsNullOrEmpty(tmp_r) || tmp_r == Guid.Empty.ToString())
			        changes["P2194_6_74"] = DBNull.Value;
			    else
				    changes["P2194_6_74"] = new Guid(tmp_r);
			}

            // P2194_6_79 and P2194_6_80 get the logged-in user's Name and ID, the ID parsed to
            // Guid here directly.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                changes["P2194_6_79"] = user["Name"];
                changes["P2194_6_80"] = new Guid(user["ID"]);
            }

			// P2194_6_81 is converted only when supplied; Modify does not default it to the
			// current time as Add does.
			if (changes.ContainsKey("P2194_6_81"))
			{
                changes["P2194_6_81"] = Convert.ToDateTime(changes["P2194_6_81"]);
			}
            Dal.Modify(id, changes);
        }
        #endregion

        /// <summary>
        /// Treats a P2194_6_82 value as approval unless its text is empty, "0" or "false" in any
        /// letter case. For example, "1", "True" and "yes" approve; null (converted to an empty
        /// string), "0" and "FALSE" do not; a bool true becomes "True" and approves.
        /// </summary>
        private static bool Approves(object isChecked)
        {
            string value = Convert.ToString(isChecked);
            return value != "" && value != "0" && !"false".Equals(value, StringComparison.OrdinalIgnoreCase);
        }
        #region 删除(Delete)
        /// <summary>
        /// 删除(Delete)
        /// </summary>
        /// <param name="id">内部ID</param>
        public void Delete(int id)
        {
            // The Delete right is checked per record before the row is removed.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Delete", guid);
            }
            Dal.Delete(id);
        }
        #endregion
        #region Check
        /// <summary>
        /// Check
        /// </summary>
        /// <param name="id">内部ID</param>
        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Check", guid);
            }
            // Check writes P2194_6_82 = true straight through Dal.Modify, so Modify's user
            // stamping and its extra checks are skipped; only the Check right applies.
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2194_6_82"] = true;
            Dal.Modify(id, item);
        }
        #endregion
        #region UnCheck
        /// <summary>
        /// UnCheck
        /// </summary>
        /// <param name="id">内部ID</param>
        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                base.ValidateRight("UnCheck", guid);
            }
            // UnCheck needs its own right, separate from Check, and writes false without stamping
            // the user.
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2194_6_82"] = false;
            Dal.Modify(id, item);
        }
        #endregion
        #region 列表(List)
        /// <summary>
        /// 列表(List)
        /// </summary>
        /// <param name="page">页号(-1表示不分页)</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="condition">条件</param>
        /// <param name="sort">排序</param>
        /// <returns>返回记录列表</returns>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                // List is checked against Guid.Empty because it covers no single record.
                base.ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }
        #endregion
		#region GetRecordCount
        /// <summary>
        /// 获得记录条数
        /// </summary>
        /// <param name="condition">查询条件</param> 
        /// <returns>记录条数</returns>
        public int GetRecordCount(string condition)
        {
            // Counts through the Dal with no right check, unlike List.
            return Dal.GetRecordCount(condition);
        }
		#endregion
		
		/// <summary>
		/// Casts the base DalBase to this module's comment data interface; every data call in this
		/// class goes through it.
		/// </summary>
		private QuanoRen.ArticleModule.Dal.IArticleComment Dal
        {
            get
            {
                return (QuanoRen.ArticleModule.Dal.IArticleComment)DalBase;
            }
        }
    }
}
