/*
 * Handles HTTP service requests for Special records and their page settings. ExecuteService maps
 * form fields to dictionary keys, appending Lang to the keys for Name, MetaKeywords and
 * MetaDescription. It then calls Add, Modify, Delete or List, or one of the two ID lookups. Add
 * and Modify turn empty text into DBNull, and Add also fills the record Guid, user fields and
 * P2194_9_137. SmartUpdate rereads a stored record and passes its P2194_9_121 to P2194_9_124
 * values to base.SmartUpdate. It runs after Add (only when P2194_9_123 is given), after Modify,
 * and before Delete. All data access goes through the Dal property over the shared DalBase.
 */
using System;
using System.Collections.Generic;
using QuanoRen;
using QuanoRen.ArticleModule.Dal;
using System.Web;

namespace QuanoRen.ArticleModule.Bll
{
    /// <summary>
    /// Special (P2194_9)
    /// </summary>
    public class Special : DbObjectBase, ISpecial
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID">实例ID</param>
        /// <param name="lang">语言</param>
        /// <param name="checkRight">是否检查权限</param>
		/// <param name="database">数据库名</param>
        public Special(int instanceID, string lang, bool checkRight, string database)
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
            string operation = context.Request.QueryString["Operation"];

            #region switch
            // Each optional form field is copied only when present, so Add's ContainsKey tests and
            // defaults apply to those left out.
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
				value = context.Request.Form["Name"];
				if (value != null)
					item["P2194_9_118" + Lang] = value;
				
				value = context.Request.Form["Style"];
				if (value != null)
					item["P2194_9_119"] = value;
				
				value = context.Request.Form["IsDisplay"];
				// IsDisplay is stored under P2194_9_120 as received; Add and Modify apply no
				// DBNull conversion to it.
				if (value != null)
					item["P2194_9_120"] = value;
				
				value = context.Request.Form["MetaKeywords"];
				if (value != null)
					item["P2194_9_126" + Lang] = value;
				
				value = context.Request.Form["MetaDescription"];
				if (value != null)
					item["P2194_9_127" + Lang] = value;
				
				value = context.Request.Form["PageGenerate"];
				if (value != null)
					item["P2194_9_121"] = value;
				
				value = context.Request.Form["PageTemplate"];
				if (value != null)
					item["P2194_9_122"] = value;
				
				value = context.Request.Form["PageID"];
				if (value != null)
					item["P2194_9_123"] = value;
				
				value = context.Request.Form["PageExtension"];
				if (value != null)
					item["P2194_9_124"] = value;
				
				value = context.Request.Form["PageUrl"];
				if (value != null)
					item["P2194_9_125"] = value;
				
				// CreateTime is read only for Add; ExecuteService never sends P2194_9_137 to
				// Modify.
				value = context.Request.Form["CreateTime"];
				if (value != null)
					item["P2194_9_137"] = value;
				
                // Returns the new record's Guid from P2194_9_116.
                ret = Add(item);
            }
            else if (operation == "Modify")
            {
			    // A single integer ID; Delete below accepts a '|'-separated list.
			    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
				value = context.Request.Form["Name"];
				if (value != null)
					changes["P2194_9_118" + Lang] = value;
				
				value = context.Request.Form["Style"];
				if (value != null)
					changes["P2194_9_119"] = value;
				
				value = context.Request.Form["IsDisplay"];
				if (value != null)
					changes["P2194_9_120"] = value;
				
				value = context.Request.Form["MetaKeywords"];
				if (value != null)
					changes["P2194_9_126" + Lang] = value;
				
				value = context.Request.Form["MetaDescription"];
				if (value != null)
					changes["P2194_9_127" + Lang] = value;
				
				value = context.Request.Form["PageGenerate"];
				if (value != null)
					changes["P2194_9_121"] = value;
				
				value = context.Request.Form["PageTemplate"];
				if (value != null)
					changes["P2194_9_122"] = value;
				
				value = context.Request.Form["PageID"];
				if (value != null)
					changes["P2194_9_123"] = value;
				
				value = context.Request.Form["PageExtension"];
				if (value != null)
					changes["P2194_9_124"] = value;
				
				value = context.Request.Form["PageUrl"];
				if (value != null)
					changes["P2194_9_125"] = value;
				
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
			    string id = context.Request.QueryString["ID"];
                // Empty pieces are skipped, so "3||9" deletes records 3 and 9, each through its
                // own Delete call.
                foreach (string current in id.Split('|'))
                {
                    if (!String.IsNullOrEmpty(current))
                        Delete(Convert.ToInt32(current));
                }
            }
            else if (operation == "List")
            {
                string value = null;
                // -1 is passed when Page or PageSize is missing; per List's notes, page -1 means
                // no paging.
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
                ret = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // ID must be Guid text here, or new Guid throws FormatException; the result is the
                // matching integer ID.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                ret = GetInnerIDFromGuid(guid);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                // The reverse lookup takes an integer ID and returns its Guid; neither lookup
                // checks rights.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                ret = GetGuidFromInnerID(id);
            }
            else
            {
                // lang_header_param is the message text for any unsupported Operation.
                throw new Exception("lang_header_param");
            }
            #endregion
            return ret;
        }
		
		/// <summary>
		/// Rereads the stored record and passes its P2194_9_123, P2194_9_124, P2194_9_121 and
		/// P2194_9_122 values, under the name "Special", to base.SmartUpdate. The id may be the
		/// integer ID or the record Guid, depending on the caller.
		/// </summary>
		private void SmartUpdate(object id)
		{
		    // Dal.CheckRight is set to false before the read and is not reset in this method.
		    Dal.CheckRight = false;
            Dictionary<string, object> specialInstance = Dal.Get(id);
            base.SmartUpdate("Special", specialInstance["P2194_9_123"], specialInstance["P2194_9_124"], specialInstance["P2194_9_121"], specialInstance["P2194_9_122"], false);
			// A second base call follows with every argument null; its effect is decided in the
			// base class.
			base.SmartUpdate(null, null, null, null, null, null);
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
            if (CheckRight)
            {
                // The Add right is checked against Guid.Empty because the record has no Guid yet.
                base.ValidateRight("Add", Guid.Empty);
            }
            // P2194_9_116 is the record Guid: generated when missing or empty, parsed when given
            // as text, kept when already a Guid.
            if (item.ContainsKey("P2194_9_116") == false || (item["P2194_9_116"].ToString() == String.Empty))
                item["P2194_9_116"] = Guid.NewGuid();
            else if ((item["P2194_9_116"] is Guid) == false)
                item["P2194_9_116"] = new Guid(item["P2194_9_116"].ToString());

			// Each optional text field is cast to string, so its value must be a string or null,
			// as ExecuteService supplies; empty text is stored as DBNull.
			string style_r;
			if (item.ContainsKey("P2194_9_119"))
			{
                style_r = (string)item["P2194_9_119"];
				if (String.IsNullOrEmpty(style_r))
						item["P2194_9_119"] = DBNull.Value;
            }

			string metaKeywords_r;
			// These tests use the Lang-suffixed key, matching how ExecuteService stored
			// MetaKeywords and MetaDescription; the suffixed Name key gets no DBNull conversion.
			if (item.ContainsKey("P2194_9_126" + Lang))
			{
                metaKeywords_r = (string)item["P2194_9_126" + Lang];
				if (String.IsNullOrEmpty(metaKeywords_r))
						item["P2194_9_126" + Lang] = DBNull.Value;
            }

			string metaDescription_r;
			if (item.ContainsKey("P2194_9_127" + Lang))
			{
                metaDescription_r = (string)item["P2194_9_127" + Lang];
				if (String.IsNullOrEmpty(metaDescription_r))
						item["P2194_9_127" + Lang] = DBNull.Value;
            }

			string pageGenerate_r;
			if (item.ContainsKey("P2194_9_121"))
			{
                pageGenerate_r = (string)item["P2194_9_121"];
				if (String.IsNullOrEmpty(pageGenerate_r))
						item["P2194_9_121"] = DBNull.Value;
            }

			string pageTemplate_r;
			if (item.ContainsKey("P2194_9_122"))
			{
                pageTemplate_r = (string)item["P2194_9_122"];
				if (String.IsNullOrEmpty(pageTemplate_r))
						item["P2194_9_122"] = DBNull.Value;
            }

			string pageID_r;
			if (item.ContainsKey("P2194_9_123"))
			{
                pageID_r = (string)item["P2194_9_123"];
				if (String.IsNullOrEmpty(pageID_r))
						item["P2194_9_123"] = DBNull.Value;
            }

			string pageExtension_r;
			if (item.ContainsKey("P2194_9_124"))
			{
                pageExtension_r = (string)item["P2194_9_124"];
				if (String.IsNullOrEmpty(pageExtension_r))
						item["P2194_9_124"] = DBNull.Value;
            }

			string pageUrl_r;
			if (item.ContainsKey("P2194_9_125"))
			{
                pageUrl_r = (string)item["P2194_9_125"];
				if (String.IsNullOrEmpty(pageUrl_r))
						item["P2194_9_125"] = DBNull.Value;
            }

            // P2194_9_136 and P2194_9_135 get the logged-in user's Name and ID, the ID parsed to
            // Guid; nothing is set when no user is logged in.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                item["P2194_9_136"] = user["Name"];
                item["P2194_9_135"] = new Guid(user["ID"]);
            }

            // A supplied non-empty P2194_9_137 is converted with Convert.ToDateTime; a missing or
            // empty value becomes the current local time instead of reaching the conversion.
            if (item.ContainsKey("P2194_9_137") && item["P2194_9_137"].ToString() != string.Empty)
                item["P2194_9_137"] = Convert.ToDateTime(item["P2194_9_137"]);
            else
                item["P2194_9_137"] = DateTime.Now;
            // SmartUpdate comes after Dal.Add because it reads the stored row. It receives the
            // Guid P2194_9_116 rather than an integer ID, and runs only when P2194_9_123 was
            // supplied, even if that value became DBNull.
            Dal.Add(item);
            if (item.ContainsKey("P2194_9_123"))
            {
                SmartUpdate(item["P2194_9_116"]);
            }
            return (Guid)item["P2194_9_116"];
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
            // The Modify right is checked against the record's Guid, resolved from the integer ID.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Modify", guid);
            }
			
			// Same empty-to-DBNull rule as Add; Modify neither stamps the user nor touches
			// P2194_9_137.
			if (changes.ContainsKey("P2194_9_119"))
			{
                string style_r = (string)changes["P2194_9_119"];
				if (String.IsNullOrEmpty(style_r))
						changes["P2194_9_119"] = DBNull.Value;
            }

			if (changes.ContainsKey("P2194_9_126" + Lang))
			{
                string metaKeywords_r = (string)changes["P2194_9_126" + Lang];
				if (String.IsNullOrEmpty(metaKeywords_r))
						changes["P2194_9_126" + Lang] = DBNull.Value;
            }

			if (changes.ContainsKey("P2194_9_127" + Lang))
			{
                string metaDescription_r = (string)changes["P2194_9_127" + Lang];
				if (String.IsNullOrEmpty(metaDescription_r))
						changes["P2194_9_127" + Lang] = DBNull.Value;
            }

			if (changes.ContainsKey("P2194_9_121"))
			{
                string pageGenerate_r = (string)changes["P2194_9_121"];
				if (String.IsNullOrEmpty(pageGenerate_r))
						changes["P2194_9_121"] = DBNull.Value;
            }

			if (changes.ContainsKey("P2194_9_122"))
			{
                string pageTemplate_r = (string)changes["P2194_9_122"];
				if (String.IsNullOrEmpty(pageTemplate_r))
						changes["P2194_9_122"] = DBNull.Value;
            }

			if (changes.ContainsKey("P2194_9_123"))
			{
                string pageID_r = (string)changes["P2194_9_123"];
				if (String.IsNullOrEmpty(pageID_r))
						changes["P2194_9_123"] = DBNull.Value;
            }

			if (changes.ContainsKey("P2194_9_124"))
			{
                string pageExtension_r = (string)changes["P2194_9_124"];
				if (String.IsNullOrEmpty(pageExtension_r))
						changes["P2194_9_124"] = DBNull.Value;
            }

			if (changes.ContainsKey("P2194_9_125"))
			{
                string pageUrl_r = (string)changes["P2194_9_125"];
				if (String.IsNullOrEmpty(pageUrl_r))
						changes["P2194_9_125"] = DBNull.Value;
            }
            // SmartUpdate follows the write so it reads the updated page settings; it runs on
            // every Modify, whatever fields changed.
            Dal.Modify(id, changes);
            SmartUpdate(id);
        }
        #endregion
        #region 删除(Delete)
        /// <summary>
        /// 删除(Delete)
        /// </summary>
        /// <param name="id">内部ID</param>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Delete", guid);
            }
            // SmartUpdate must run before Dal.Delete, because it rereads the record through
            // Dal.Get.
            SmartUpdate(id);
            Dal.Delete(id);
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
		/// Casts the base DalBase to this module's Special data interface; every data call in this
		/// class, including SmartUpdate's read, goes through it.
		/// </summary>
		private QuanoRen.ArticleModule.Dal.ISpecial Dal
        {
            get
            {
                return (QuanoRen.ArticleModule.Dal.ISpecial)DalBase;
            }
        }
	}
}
