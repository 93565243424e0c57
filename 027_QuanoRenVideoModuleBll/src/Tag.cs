/*
 * Business layer for tag records. ExecuteService reads the "Operation" query value and form
 * fields, packs them into dictionaries, and dispatches to the record methods. Those methods check
 * rights through the base class when CheckRight is set, then forward to the data-access object
 * obtained by casting DalBase. Add and Modify turn empty page fields into DBNull before storing.
 * After an add or modify, and before a delete, SmartUpdate reloads the record and hands its page
 * fields to the base SmartUpdate, so that step depends on the record existing in storage.
 */
using System;
using System.Web;
using System.Data;
using System.Collections.Generic;

using QuanoRen;
using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.Bll
{
	/// <summary>
	/// Tag的BLL。
	/// </summary>
	public class Tag : DbObjectBase, ITag
	{
		/// <summary>
		/// Typed view of DalBase; the cast fails if the base was given a data-access object that
		/// does not implement the Dal ITag interface.
		/// </summary>
		private QuanoRen.VideoModule.Dal.ITag Dal
		{
			get { return (QuanoRen.VideoModule.Dal.ITag)DalBase; }
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		public Tag(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID, lang, checkRight, database)
		{
		}


        #region 实现IBll中的方法

        /// <summary>
        /// Returns the Guid from Add, the DataTable from List, an int for the hit-count and ID
        /// lookups, and null for Modify, Delete and IncrementHitCount.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string testValue = null;
                testValue = context.Request.Form["Name"];
                // Only form fields that were actually posted are added, so absent fields are left
                // out of the dictionary rather than stored as null; the name key carries the
                // current Lang suffix, so each language has its own name column.
                if (testValue != null) item["P1989_15_239" + Lang] = testValue; 
                testValue = context.Request.Form["PageGenerate"];
                if (testValue != null) item["P1989_15_375"] = testValue; 
                testValue = context.Request.Form["PageTemplate"];
                if (testValue != null) item["P1989_15_376"] = testValue; 
                testValue = context.Request.Form["PageID"];
                if (testValue != null) item["P1989_15_377"] = testValue; 
                testValue = context.Request.Form["PageExtension"];
                if (testValue != null) item["P1989_15_378"] = testValue;
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // A missing ID converts to 0, while a non-numeric ID throws FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string testValue = null;
                testValue = context.Request.Form["Name"];
                // Same mapping as Add, but here an absent field leaves the stored column
                // unchanged.
                if (testValue != null) changes["P1989_15_239" + Lang] = testValue; 
                testValue = context.Request.Form["PageGenerate"];
                if (testValue != null) changes["P1989_15_375"] = testValue; 
                testValue = context.Request.Form["PageTemplate"];
                if (testValue != null) changes["P1989_15_376"] = testValue; 
                testValue = context.Request.Form["PageID"];
                if (testValue != null) changes["P1989_15_377"] = testValue; 
                testValue = context.Request.Form["PageExtension"];
                if (testValue != null) changes["P1989_15_378"] = testValue;
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
				string ids = context.Request.QueryString["ID"];
				// IDs are pipe-separated and empty segments are skipped, so "3||7|" deletes
				// records 3 and 7; a missing ID query value makes Split throw on null.
				string[] idArray = ids.Split('|');
				for (int i = 0; i < idArray.Length; i++)
				{
					if (!string.IsNullOrEmpty(idArray[i])) this.Delete(Convert.ToInt32(idArray[i]));
				}
            }
            else if (operation == "List")
            {
                string testValue = null;
                // Page and PageSize default to -1 when not supplied and are passed through to the
                // data layer unchanged.
                int page = -1;
                testValue = context.Request.QueryString["Page"];
                if (testValue != null) page = Convert.ToInt32(testValue);
                int pageSize = -1;
                testValue = context.Request.QueryString["PageSize"];
                if (testValue != null) pageSize = Convert.ToInt32(testValue);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementHitCount(id);
            }
            else if (operation == "GetHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = this.GetHitCount(id);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws if ID is missing or not in a valid Guid format.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(id);
            }
            else
            {
                // Raised for an unknown or absent Operation value.
                throw new Exception("lang_header_param");
            }
            return result;
        }

	    #region 处理SmartPage

	    /// <summary>
	    /// Reads the record with rights checking turned off on the data-access object, so the read
	    /// succeeds regardless of the caller's rights; the flag is left false afterwards.
	    /// </summary>
	    private void SmartUpdate(object id, bool justObject)
		{
            this.Dal.CheckRight = false;
            Dictionary<string, object> item = Dal.Get(id);

            // Passes the page ID, extension, generate flag and template columns to the base class,
            // under the type name "Tag".
            base.SmartUpdate("Tag", item["P1989_15_377"], item["P1989_15_378"], item["P1989_15_375"], item["P1989_15_376"], justObject);
			base.SmartUpdate(null, null, null, null, null, null);
		}

		#endregion
        #endregion
#region 实现ITag中的方法
		/// <summary>
		/// 根据一个GUID标识返回一个内部ID
		/// </summary>
		/// <param name="guid">记录的GUID标识符</param>
		/// <returns></returns>
		public int GetInnerIDFromGuid(Guid guid)
		{
			// The data layer's result is converted to int, so whatever type it returns must be
			// convertible.
			return Convert.ToInt32(this.Dal.GetInnerIDFromGuid(guid));
		}

		/// <summary>
		/// 根据一个内部ID返回一个GUID标识
		/// </summary>
		/// <param name="id">记录的ID标识符</param>
		/// <returns></returns>
		public Guid GetGuidFromInnerID(object id)
		{
			return this.Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// 根据id获取Tag记录。
		/// </summary>
		/// <param name="id">Tag记录的ID标识符。</param>
		public Dictionary<string, object> Get(object id)
		{
			Dictionary<string, object> result;
			// When rights are checked, the inner ID is first mapped to its Guid, because
			// ValidateRight works on Guids.
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Get", guid);
				result = this.Dal.Get(id);
				return result;
			}
			result = this.Dal.Get(id);
			return result;
		}

		/// <summary>
		/// 添加Tag记录。
		/// </summary>
		/// <param name="item">添加的Tag记录。</param>
		/// <returns>返回新添加的Tag记录的Guid标识符。</returns>
		public Guid Add(Dictionary<string, object> item)
		{
			if (this.CheckRight)
			{
				// Adding has no existing record yet, so the right is validated against Guid.Empty.
				this.ValidateRight("Add", Guid.Empty);
			}
			// Missing or empty Guid key gets a fresh Guid; a non-Guid value such as a string is
			// parsed, which throws if it is not valid Guid text.
			if (!item.ContainsKey("P1989_15_237") || item["P1989_15_237"].ToString() == string.Empty)
			{
				item["P1989_15_237"] = Guid.NewGuid();
			}
			else if (!(item["P1989_15_237"] is Guid))
			{
				item["P1989_15_237"] = new Guid(item["P1989_15_237"].ToString());
			}
			if (item.ContainsKey("P1989_15_375"))
			{
				// The cast requires a string value; any other type throws InvalidCastException,
				// and "" or null becomes DBNull.
				string value = (string)item["P1989_15_375"];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_15_375"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1989_15_376"))
			{
				string value = (string)item["P1989_15_376"];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_15_376"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1989_15_377"))
			{
				string value = (string)item["P1989_15_377"];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_15_377"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1989_15_378"))
			{
				string value = (string)item["P1989_15_378"];
				if (string.IsNullOrEmpty(value))
				{
					item["P1989_15_378"] = DBNull.Value;
				}
			}

			this.Dal.Add(item);
			// SmartUpdate runs only when the page ID key was supplied, even if it was just
			// converted to DBNull, and it looks the new record up by its Guid.
			if (item.ContainsKey("P1989_15_377")) SmartUpdate(item["P1989_15_237"], false);
			// The Guid key is guaranteed to hold a Guid at this point by the normalisation above.
			return (Guid)item["P1989_15_237"];
		}

		/// <summary>
		/// 修改Tag记录。
		/// </summary>
		/// <param name="id">Tag记录的ID标识符。</param>
		/// <param name="changes">修改的Tag记录。</param>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Modify", guid);
			}
			if (changes.ContainsKey("P1989_15_375"))
			{
				// Same empty-to-DBNull rule as Add, applied only to the keys present in changes.
				string value = (string)changes["P1989_15_375"];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_15_375"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1989_15_376"))
			{
				string value = (string)changes["P1989_15_376"];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_15_376"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1989_15_377"))
			{
				string value = (string)changes["P1989_15_377"];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_15_377"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1989_15_378"))
			{
				string value = (string)changes["P1989_15_378"];
				if (string.IsNullOrEmpty(value))
				{
					changes["P1989_15_378"] = DBNull.Value;
				}
			}

			this.Dal.Modify(id, changes);
			// Unlike Add, SmartUpdate always runs after a modify, using the refreshed record.
			SmartUpdate(id, false);
		}

		/// <summary>
		/// 删除Tag记录。
		/// </summary>
		/// <param name="id">Tag记录的ID标识符。</param>
		public void Delete(int id)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Delete", guid);
			}
			// Runs before the data-layer delete so the record is still available for SmartUpdate
			// to read.
			SmartUpdate(id, false);
			this.Dal.Delete(id);
		}

		/// <summary>
		/// 根据指定参数查询Tag记录。
		/// </summary>
		/// <param name="page">返回第几页的记录，从0开始计数。</param>
		/// <param name="pageSize">返回记录的页大小。</param>
		/// <param name="condition">查询的过滤条件。</param>
		/// <param name="sort">查询记录的排序字段。</param>
		/// <returns>返回Tag列表。</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                // Listing is not tied to one record, so the right is checked against Guid.Empty.
                ValidateRight("List", Guid.Empty);
            }
            DataTable dt = Dal.List(page, pageSize, condition, sort);
            return dt;
        }

		/// <summary>
		/// 根据指定参数查询Tag记录数量。
		/// </summary>
		/// <param name="condition">查询的过滤条件。</param>
		/// <returns>返回根据指定参数查询的Tag记录数量。</returns>
		public int GetRecordCount(string condition)
		{
			// Unlike the methods above, this performs no rights check and goes straight to the
			// data layer.
			return this.Dal.GetRecordCount(condition);
		}
		/// <summary>
		/// Neither hit-count method checks rights; both defer entirely to the data layer.
		/// </summary>
		public void IncrementHitCount(int id)
		{
			this.Dal.IncrementHitCount(id);
		}
		public int GetHitCount(int id)
		{
			return this.Dal.GetHitCount(id);
		}
#endregion
	}
}
