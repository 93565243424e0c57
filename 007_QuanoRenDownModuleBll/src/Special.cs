/*
 * Handles HTTP requests for one record type, choosing Add, Modify, Delete, List or one of two id
 * lookups from the Operation query value. The methods check rights when CheckRight is set, turn
 * empty strings into DBNull and delegate storage to the Dal cast from DalBase. Three keys (name,
 * MetaKeywords, MetaDescription) carry the current Lang as a suffix. Add also stamps the current
 * user's name and id and a creation time. After Add and Modify, and before Delete, the private
 * SmartUpdate reloads the record and passes its page fields to the base SmartUpdate.
 */
using System;
using System.Data;
using System.Web.Caching;
using System.Collections.Generic;
using System.Web;
using QuanoRen;
using QuanoRen.DownModule.Dal;

namespace QuanoRen.DownModule.Bll
{
    /// <summary>
    /// 业务逻辑类Special 的摘要说明。
    /// </summary>
    public class Special : DbObjectBase, ISpecial
	{
         /// <summary>
         /// Hands every setting to DbObjectBase, which supplies Lang, CheckRight, DalBase and
         /// Manager.
         /// </summary>
         public Special(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Returns a Guid for Add and for GetGuidFromInnerID, an int for GetInnerIDFromGuid, a
        /// DataTable for List, and null for Modify and Delete.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            // The comparison is case-sensitive, so unknown or differently cased values reach the
            // throw at the end.
            string action = context.Request.QueryString["Operation"];
            if (action == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string itemValue = null;
                // Every field, Name included, is added only when the form posts it, so absent
                // fields never reach Add.
                itemValue = context.Request.Form["Name"];
                    if (itemValue != null) { item["P1894_17_152" + this.Lang] = itemValue; }
                itemValue = context.Request.Form["Style"];
                    if (itemValue != null) { item["P1894_17_226"] = itemValue; }
                // IsDisplay stays the raw form string. Add does not normalize this key, so an
                // empty value is stored as "".
                itemValue = context.Request.Form["IsDisplay"];
                    if (itemValue != null) { item["P1894_17_153"] = itemValue; }
                // Keys for language-dependent text get Lang appended, so each language's text is
                // kept under its own key.
                itemValue = context.Request.Form["MetaKeywords"];
                    if (itemValue != null) { item["P1894_17_159" + this.Lang] = itemValue; }
                itemValue = context.Request.Form["MetaDescription"];
                    if (itemValue != null) { item["P1894_17_160" + this.Lang] = itemValue; }
                itemValue = context.Request.Form["PageGenerate"];
                    if (itemValue != null) { item["P1894_17_154"] = itemValue; }
                itemValue = context.Request.Form["PageTemplate"];
                    if (itemValue != null) { item["P1894_17_155"] = itemValue; }
                itemValue = context.Request.Form["PageID"];
                    if (itemValue != null) { item["P1894_17_156"] = itemValue; }
                itemValue = context.Request.Form["PageExtension"];
                    if (itemValue != null) { item["P1894_17_157"] = itemValue; }
                itemValue = context.Request.Form["PageUrl"];
                    if (itemValue != null) { item["P1894_17_158"] = itemValue; }
                // CreateTime is read only for Add. Modify has no such branch, so this service
                // never changes it after creation.
                itemValue = context.Request.Form["CreateTime"];
                    if (itemValue != null) { item["P1894_17_163"] = itemValue; }
                result = this.Add(item);
            }
            else if (action == "Modify")
            {
                // A missing ID becomes 0, and non-numeric text throws FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Only the posted fields go into changes, so a form carrying just Style passes
                // only that one key to Modify.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string changeValue = null;
                changeValue = context.Request.Form["Name"];
                    if (changeValue != null) { changes["P1894_17_152" + this.Lang] = changeValue; }
                changeValue = context.Request.Form["Style"];
                    if (changeValue != null) { changes["P1894_17_226"] = changeValue; }
                changeValue = context.Request.Form["IsDisplay"];
                    if (changeValue != null) { changes["P1894_17_153"] = changeValue; }
                changeValue = context.Request.Form["MetaKeywords"];
                    if (changeValue != null) { changes["P1894_17_159" + this.Lang] = changeValue; }
                changeValue = context.Request.Form["MetaDescription"];
                    if (changeValue != null) { changes["P1894_17_160" + this.Lang] = changeValue; }
                changeValue = context.Request.Form["PageGenerate"];
                    if (changeValue != null) { changes["P1894_17_154"] = changeValue; }
                changeValue = context.Request.Form["PageTemplate"];
                    if (changeValue != null) { changes["P1894_17_155"] = changeValue; }
                changeValue = context.Request.Form["PageID"];
                    if (changeValue != null) { changes["P1894_17_156"] = changeValue; }
                changeValue = context.Request.Form["PageExtension"];
                    if (changeValue != null) { changes["P1894_17_157"] = changeValue; }
                changeValue = context.Request.Form["PageUrl"];
                    if (changeValue != null) { changes["P1894_17_158"] = changeValue; }
                this.Modify(id, changes);
            }
            else if (action == "Delete")
            {
                // Accepts several ids joined by '|', such as "4|9", and empty pieces between
                // separators are skipped.
                string idList = context.Request.QueryString["ID"];
                string[] ids = idList.Split(new char[] { '|' });
                // Each id is deleted in turn with its own right check. An exception stops the
                // loop, and ids already handled stay deleted.
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (action == "List")
            {
                string temp = null;
                // -1 is what List receives for a Page or PageSize that was not sent.
                int page = -1, pageSize = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null)
                {
                    page = Convert.ToInt32(temp);
                }
                temp = context.Request.QueryString["PageSize"];
                if (temp != null)
                {
                    pageSize = Convert.ToInt32(temp);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, sort);
            }
            else if (action == "GetInnerIDFromGuid")
            {
                // Missing or malformed Guid text makes this constructor throw.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(guid);
            }
            else if (action == "GetGuidFromInnerID")
            {
                // Converts ID to an int, with 0 when absent, and returns the matching Guid.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = this.GetGuidFromInnerID(id);
            }
            else
            {
                // Raised for any Operation value not matched above.
                throw new Exception("lang_header_param");
            }
            return result;
        }
        /// <summary>
        /// Reads the record through the Dal and passes its PageID, PageExtension, PageGenerate and
        /// PageTemplate values to the base SmartUpdate, in that order.
        /// </summary>
        private void SmartUpdate(Object id)
        {
            // Cleared before Dal.Get and never set back here, so the Dal keeps CheckRight false
            // afterwards.
            this.Dal.CheckRight = false;
			Dictionary<String, Object> item = this.Dal.Get(id);
            base.SmartUpdate("Special", item["P1894_17_156"], item["P1894_17_157"], item["P1894_17_154"], item["P1894_17_155"], false);
            base.SmartUpdate(null, null, null, null, null, null);
        }
		
		public int GetInnerIDFromGuid(Guid guid)
		{
			return this.Dal.GetInnerIDFromGuid(guid);
			
		}
		
		public Guid GetGuidFromInnerID(Object id)
		{
			return this.Dal.GetGuidFromInnerID(id);
			
		}
		
		/// <summary>
		/// When rights are checked, the inner id is first resolved to its Guid, which ValidateRight
		/// takes.
		/// </summary>
		public Dictionary<System.String, Object> Get(Object id)
		{
			if (this.CheckRight)
			{
				Guid _guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", _guid);
			}
			return this.Dal.Get(id);
		}
		
		/// <summary>
		/// Fills in defaults on the caller's dictionary, writes it through the Dal and returns the
		/// record's Guid.
		/// </summary>
		public System.Guid Add(Dictionary<System.String, Object> item)
		{
			if (this.CheckRight)
			{
				this.ValidateRight("Add", Guid.Empty);
			}

            // A missing or empty key receives a new Guid, string text is parsed (FormatException
            // if invalid), and a Guid value is kept as is.
            if (!item.ContainsKey("P1894_17_150") || item["P1894_17_150"].ToString() == string.Empty)
            {
                item["P1894_17_150"] = System.Guid.NewGuid();
            }
            else if (!(item["P1894_17_150"] is System.Guid))
            {
                item["P1894_17_150"] = new Guid(item["P1894_17_150"].ToString());
            }
            // Every normalized key must hold a string or null, since the cast throws otherwise.
            // Null and "" become DBNull.Value.
            if (item.ContainsKey("P1894_17_226"))
            {
                string fieldValue = (string)item["P1894_17_226"];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_17_226"] = System.DBNull.Value;
            }

            // The key is built with the same Lang suffix that ExecuteService used, so the text
            // sent for this language is the one checked.
            if (item.ContainsKey("P1894_17_159" + this.Lang))
            {
                string fieldValue = (string)item["P1894_17_159" + this.Lang];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_17_159" + this.Lang] = System.DBNull.Value;
            }

            if (item.ContainsKey("P1894_17_160" + this.Lang))
            {
                string fieldValue = (string)item["P1894_17_160" + this.Lang];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_17_160" + this.Lang] = System.DBNull.Value;
            }

            if (item.ContainsKey("P1894_17_154"))
            {
                string fieldValue = (string)item["P1894_17_154"];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_17_154"] = System.DBNull.Value;
            }

            if (item.ContainsKey("P1894_17_155"))
            {
                string fieldValue = (string)item["P1894_17_155"];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_17_155"] = System.DBNull.Value;
            }

            if (item.ContainsKey("P1894_17_156"))
            {
                string fieldValue = (string)item["P1894_17_156"];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_17_156"] = System.DBNull.Value;
            }

            if (item.ContainsKey("P1894_17_157"))
            {
                string fieldValue = (string)item["P1894_17_157"];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_17_157"] = System.DBNull.Value;
            }

            if (item.ContainsKey("P1894_17_158"))
            {
                string fieldValue = (string)item["P1894_17_158"];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_17_158"] = System.DBNull.Value;
            }

            // With a known user, the name and Guid from Manager.User replace anything the caller
            // put under these two keys, and new Guid throws if user["ID"] is not Guid text. With
            // no user, both keys are left as given.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                item["P1894_17_162"] = user["Name"];
                item["P1894_17_161"] = new Guid(user["ID"]);
            }

            // A non-empty value is parsed by Convert.ToDateTime, which uses the current culture
            // and throws FormatException on bad text. Missing, null or empty values get
            // DateTime.Now, so the key always holds a DateTime at the write.
            if (item.ContainsKey("P1894_17_163") && Convert.ToString(item["P1894_17_163"]) != string.Empty)
            {
                item["P1894_17_163"] = Convert.ToDateTime(item["P1894_17_163"]);
            }
            else
            {
                item["P1894_17_163"] = System.DateTime.Now;
            }


            // Stored before SmartUpdate, which reads this record back.
            this.Dal.Add(item);
            // Key presence decides, so a PageID that was posted empty and turned into DBNull still
            // leads to SmartUpdate.
            if (item.ContainsKey("P1894_17_156"))
            {
                // Hands the Guid key to SmartUpdate, which passes it to Dal.Get.
                this.SmartUpdate(item["P1894_17_150"]);
            }
            
			// This cast holds because the Guid checks above always leave a Guid in this key.
			return (System.Guid)item["P1894_17_150"];
		}
		
		/// <summary>
		/// The id is the inner int id. The creator, create-time and IsDisplay keys pass through
		/// without any handling here.
		/// </summary>
		public void Modify(int id, Dictionary<System.String, Object> changes)
		{   
			if (this.CheckRight)
			{
				Guid _guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", _guid);
			}
		    
			
			if(changes.ContainsKey("P1894_17_226"))
            {
                string fieldValue = (string)changes["P1894_17_226"];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_17_226"] = System.DBNull.Value;
            }
			
			// The key must carry the same Lang suffix as in ExecuteService to be found and
			// normalized.
			if(changes.ContainsKey("P1894_17_159" + this.Lang))
            {
                string fieldValue = (string)changes["P1894_17_159" + this.Lang];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_17_159" + this.Lang] = System.DBNull.Value;
            }
			
			if(changes.ContainsKey("P1894_17_160" + this.Lang))
            {
                string fieldValue = (string)changes["P1894_17_160" + this.Lang];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_17_160" + this.Lang] = System.DBNull.Value;
            }
			
			if(changes.ContainsKey("P1894_17_154"))
            {
                string fieldValue = (string)changes["P1894_17_154"];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_17_154"] = System.DBNull.Value;
            }
			
			if(changes.ContainsKey("P1894_17_155"))
            {
                string fieldValue = (string)changes["P1894_17_155"];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_17_155"] = System.DBNull.Value;
            }
			
			if(changes.ContainsKey("P1894_17_156"))
            {
                string fieldValue = (string)changes["P1894_17_156"];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_17_156"] = System.DBNull.Value;
            }
			
			if(changes.ContainsKey("P1894_17_157"))
            {
                string fieldValue = (string)changes["P1894_17_157"];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_17_157"] = System.DBNull.Value;
            }
			
			if(changes.ContainsKey("P1894_17_158"))
            {
                string fieldValue = (string)changes["P1894_17_158"];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_17_158"] = System.DBNull.Value;
            }
			
			// Writes first so SmartUpdate reads the changed values. SmartUpdate follows every
			// Modify, even when no page field changed.
			this.Dal.Modify(id, changes);
			this.SmartUpdate(id);
		}

		public  void Delete(int id)
		{		
			if (this.CheckRight)
			{
				Guid _guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", _guid);
			}
			// Must precede Dal.Delete, since SmartUpdate needs the record still present to read
			// its page fields.
			this.SmartUpdate(id);
			this.Dal.Delete(id);
            
		}

        /// <summary>
        /// ValidateRight gets Guid.Empty because the check applies to the whole listing.
        /// </summary>
        public System.Data.DataTable List(int page, int pageSize, string condition, string sort)
		{
            if (this.CheckRight)
			{
                this.ValidateRight("List", Guid.Empty);
			}
			
			return this.Dal.List(page, pageSize, condition, sort);
		}

        /// <summary>
        /// No CheckRight branch in this method, and the condition is forwarded unchanged.
        /// </summary>
        public int GetRecordCount(string condition)
		{
			return this.Dal.GetRecordCount(condition);
		}

        /// <summary>
        /// Casts DalBase to the typed interface, and throws InvalidCastException if the stored Dal
        /// is of another type.
        /// </summary>
        private QuanoRen.DownModule.Dal.ISpecial Dal
        {
            get
            {
                return (QuanoRen.DownModule.Dal.ISpecial)this.DalBase;
            }
        }
	}
	
	
}
