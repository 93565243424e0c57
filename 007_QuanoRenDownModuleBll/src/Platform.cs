/*
 * Turns HTTP requests into add, modify, delete, list and id-lookup calls on one record type,
 * chosen by the Operation query value. Each call checks rights when CheckRight is on, cleans up
 * field values and forwards to the Dal cast from DalBase. Posted fields are stored under keys
 * P1894_7_218 to P1894_7_221, with Lang appended to the name key P1894_7_147. The private
 * SmartUpdate reads a record back after Add and Modify and before Delete, and gives its page
 * fields to the base-class SmartUpdate.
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
    /// 业务逻辑类Platform 的摘要说明。
    /// </summary>
    public class Platform : DbObjectBase, IPlatform
	{
         /// <summary>
         /// All settings go to DbObjectBase, which supplies Lang, CheckRight and DalBase to the
         /// methods here.
         /// </summary>
         public Platform(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Returns a Guid for Add, a DataTable for List, an int for GetInnerIDFromGuid and null for
        /// Modify or Delete.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string action = context.Request.QueryString["Operation"];
            // Matching is exact, so any other spelling of the operation falls through to the
            // exception below.
            if (action == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string itemValue = null;
                // Name is stored even when absent, in which case the value is null. The page
                // fields are stored only when posted.
                item["P1894_7_147" + this.Lang] = context.Request.Form["Name"];
                itemValue = context.Request.Form["PageGenerate"];
                    if (itemValue != null) { item["P1894_7_218"] = itemValue; }
                itemValue = context.Request.Form["PageTemplate"];
                    if (itemValue != null) { item["P1894_7_219"] = itemValue; }
                itemValue = context.Request.Form["PageID"];
                    if (itemValue != null) { item["P1894_7_220"] = itemValue; }
                itemValue = context.Request.Form["PageExtension"];
                    if (itemValue != null) { item["P1894_7_221"] = itemValue; }
                result = this.Add(item);
            }
            else if (action == "Modify")
            {
                // A missing ID converts to 0, and text that is not a number throws
                // FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // A field missing from the form never enters changes, while an empty posted field
                // becomes DBNull inside Modify.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string changeValue = null;
                changeValue = context.Request.Form["Name"];
                    if (changeValue != null) { changes["P1894_7_147" + this.Lang] = changeValue; }
                changeValue = context.Request.Form["PageGenerate"];
                    if (changeValue != null) { changes["P1894_7_218"] = changeValue; }
                changeValue = context.Request.Form["PageTemplate"];
                    if (changeValue != null) { changes["P1894_7_219"] = changeValue; }
                changeValue = context.Request.Form["PageID"];
                    if (changeValue != null) { changes["P1894_7_220"] = changeValue; }
                changeValue = context.Request.Form["PageExtension"];
                    if (changeValue != null) { changes["P1894_7_221"] = changeValue; }
                this.Modify(id, changes);
            }
            else if (action == "Delete")
            {
                // Several ids can be sent at once, separated by '|'. For example, "12|" deletes 12
                // and skips the trailing empty piece.
                string idList = context.Request.QueryString["ID"];
                string[] ids = idList.Split(new char[] { '|' });
                // Deletes run one at a time, each with its own right check, so a failure partway
                // leaves the earlier ids already deleted.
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
                // -1 is used for whichever of Page and PageSize is not in the query string.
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
                // Throws if ID is absent or is not valid Guid text.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(guid);
            }
            else
            {
                // Reached by an unknown or missing Operation.
                throw new Exception("lang_header_param");
            }
            return result;
        }
        /// <summary>
        /// Loads the stored record through the Dal and passes its PageID, PageExtension,
        /// PageGenerate and PageTemplate values to the base SmartUpdate.
        /// </summary>
        private void SmartUpdate(Object id)
        {
            // The Dal's CheckRight stays false after this method returns, since nothing here
            // restores it.
            this.Dal.CheckRight = false;
			Dictionary<String, Object> item = this.Dal.Get(id);
            base.SmartUpdate("Platform", item["P1894_7_220"], item["P1894_7_221"], item["P1894_7_218"], item["P1894_7_219"], false);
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
		/// Under CheckRight, the Guid of the inner id is looked up so ValidateRight can be called
		/// with it.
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
		/// Mutates the caller's dictionary and returns the Guid stored under P1894_7_145.
		/// </summary>
		public System.Guid Add(Dictionary<System.String, Object> item)
		{
			if (this.CheckRight)
			{
				this.ValidateRight("Add", Guid.Empty);
			}

            // A missing or empty key gets Guid.NewGuid(), a string is parsed into a Guid, and an
            // existing Guid is left alone.
            if (!item.ContainsKey("P1894_7_145") || item["P1894_7_145"].ToString() == string.Empty)
            {
                item["P1894_7_145"] = System.Guid.NewGuid();
            }
            else if (!(item["P1894_7_145"] is System.Guid))
            {
                item["P1894_7_145"] = new Guid(item["P1894_7_145"].ToString());
            }
            // Values under these page keys must be strings or null, or the cast fails. Null and ""
            // are stored as DBNull.Value.
            if (item.ContainsKey("P1894_7_218"))
            {
                string fieldValue = (string)item["P1894_7_218"];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_7_218"] = System.DBNull.Value;
            }

            if (item.ContainsKey("P1894_7_219"))
            {
                string fieldValue = (string)item["P1894_7_219"];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_7_219"] = System.DBNull.Value;
            }

            if (item.ContainsKey("P1894_7_220"))
            {
                string fieldValue = (string)item["P1894_7_220"];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_7_220"] = System.DBNull.Value;
            }

            if (item.ContainsKey("P1894_7_221"))
            {
                string fieldValue = (string)item["P1894_7_221"];
                if (string.IsNullOrEmpty(fieldValue))
                    item["P1894_7_221"] = System.DBNull.Value;
            }


            // The row must exist before SmartUpdate reads it back.
            this.Dal.Add(item);
            // Only the presence of the PageID key matters here, even if its value was just turned
            // into DBNull.
            if (item.ContainsKey("P1894_7_220"))
            {
                this.SmartUpdate(item["P1894_7_145"]);
            }
            
			return (System.Guid)item["P1894_7_145"];
		}
		
		/// <summary>
		/// Identifies the record by its inner int id.
		/// </summary>
		public void Modify(int id, Dictionary<System.String, Object> changes)
		{   
			if (this.CheckRight)
			{
				Guid _guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", _guid);
			}
		    
			
			// Applies the same empty-to-DBNull rule as Add. The name key is left unchanged.
			if(changes.ContainsKey("P1894_7_218"))
            {
                string fieldValue = (string)changes["P1894_7_218"];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_7_218"] = System.DBNull.Value;
            }
			
			if(changes.ContainsKey("P1894_7_219"))
            {
                string fieldValue = (string)changes["P1894_7_219"];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_7_219"] = System.DBNull.Value;
            }
			
			if(changes.ContainsKey("P1894_7_220"))
            {
                string fieldValue = (string)changes["P1894_7_220"];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_7_220"] = System.DBNull.Value;
            }
			
			if(changes.ContainsKey("P1894_7_221"))
            {
                string fieldValue = (string)changes["P1894_7_221"];
                if (string.IsNullOrEmpty(fieldValue))
                    changes["P1894_7_221"] = System.DBNull.Value;
            }
			
			// The write comes first so SmartUpdate sees the updated row. SmartUpdate runs after
			// every Modify.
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
			// Runs before Dal.Delete so the record can still be read.
			this.SmartUpdate(id);
			this.Dal.Delete(id);
            
		}

        /// <summary>
        /// Passes Guid.Empty to ValidateRight because the check covers the whole list, not one
        /// record.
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
        /// Has no CheckRight branch, and the condition goes straight to the Dal.
        /// </summary>
        public int GetRecordCount(string condition)
		{
			return this.Dal.GetRecordCount(condition);
		}

        /// <summary>
        /// Typed view of DalBase, which throws InvalidCastException if the stored Dal does not
        /// implement this interface.
        /// </summary>
        private QuanoRen.DownModule.Dal.IPlatform Dal
        {
            get
            {
                return (QuanoRen.DownModule.Dal.IPlatform)this.DalBase;
            }
        }
	}
	
	
}
