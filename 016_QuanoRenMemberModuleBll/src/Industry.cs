/*
 * Provides add, get, modify, delete, move and paged list operations on Industry records, both
 * through ExecuteService for HTTP requests and through direct calls, and leaves storage to the
 * data-layer object supplied by DbObjectBase. ExecuteService turns query and form values into a
 * field dictionary and then calls the public methods, so both routes get the same right checks and
 * value conversions. When CheckRight is set, Get, Add, Modify, Delete, Move and List call
 * ValidateRight before their main data-layer call. Parent links under "P2086_4_52" arrive as text
 * and are stored as a Guid or DBNull.
 */
namespace QuanoRen.MemberModule.Bll
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Web;
    using QuanoRen;
    using QuanoRen.MemberModule.Dal;

    public class Industry : DbObjectBase, QuanoRen.MemberModule.IIndustry
    {
        public Industry(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

		/// <summary>
		/// Dispatches on the Operation query value. Add returns the new Guid and List returns a
		/// DataTable, while Modify, Delete and Move return null. A missing or unknown Operation
		/// throws an Exception with the message "lang_header_param".
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object result = null;

			string operation = context.Request.QueryString["Operation"];
			if(operation == "Add")
			{
				// 添加
				Dictionary<string, object> item = new Dictionary<string, object>();

                string parentID = context.Request.Form["ParentID"];
                if (parentID != null)
                {
                    item["P2086_4_52"] = parentID;
                }

				string name = context.Request.Form["Name"];
				if (name != null)
				{
					// The name key carries the language as a suffix, so with Lang "en" the key is
					// "P2086_4_53en". A form without Name leaves the field out.
					item["P2086_4_53" + base.Lang] = name;
				}

				// No Guid key "P2086_4_50" is set here, so Add generates a fresh Guid for each
				// record created over HTTP.
				result = this.Add(item);
			}
            else if (operation == "Modify")
            {
				// 修改
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				Dictionary<string, object> item = new Dictionary<string, object>();

				string name = context.Request.Form["Name"];
				if (name != null)
				{
					item["P2086_4_53" + base.Lang] = name;
				}

                string parentID = context.Request.Form["ParentID"];
                if (parentID != null)
                {
                    item["P2086_4_52"] = parentID;
                }

				// Only form fields that were sent enter the dictionary, so Modify changes just
				// those columns. ParentID is still text here and is converted inside Modify.
				this.Modify(id,item);
			}
			else if (operation == "Delete")
			{
				// 删除
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				this.Delete(id);
			}
            else if (operation == "Move")
            {
				// 移动
				int from = Convert.ToInt32(context.Request.QueryString["From"]);
				int to = Convert.ToInt32(context.Request.QueryString["To"]);

				// Convert.ToInt32 yields 0 for a missing From or To and throws FormatException on
				// non-numeric text.
				this.Move(from,to);
			}
			else if (operation == "List")
			{
				string pageStr = null;
				// Page and PageSize become -1 when absent from the query and reach the data layer
				// unchanged.
				int page = -1;
				pageStr = context.Request.QueryString["Page"];
				if (pageStr != null)
				{
					page = Convert.ToInt32(pageStr);
				}

				int pageSize = -1;
				pageStr = context.Request.QueryString["PageSize"];
				if (pageStr != null)
				{
					pageSize = Convert.ToInt32(pageStr);
				}

				string condition = context.Request.QueryString["Condition"];

				string sort = context.Request.QueryString["Sort"];

				result = this.List(page, pageSize, condition, sort);
			}
			else
			{
				throw new Exception("lang_header_param");
			}

			return result; 
		}

        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        public Dictionary<string, object> Get(object id)
        {
			#region 验证操作的合法性
			if(base.CheckRight)
			{
				// Record-level checks first resolve the record's Guid from its inner id, so
				// ValidateRight can judge that specific record. Add, Move and List pass Guid.Empty
				// instead.
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("Get",guid);
			}
			#endregion
			
            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
			#region 验证操作的合法性
			if(base.CheckRight)
			{
				base.ValidateRight("Add",Guid.Empty);
			}
			#endregion

            // A missing or empty Guid key gets a new Guid. A value that is not already a Guid is
            // parsed with new Guid, which throws FormatException on bad text. Either way the cast
            // in the return holds, and the caller's own dictionary keeps the Guid.
            if (!item.ContainsKey("P2086_4_50") || item["P2086_4_50"].ToString() == string.Empty)
            {
                item["P2086_4_50"] = Guid.NewGuid();
            }
            else if (!(item["P2086_4_50"] is Guid))
            {
                item["P2086_4_50"] = new Guid(item["P2086_4_50"].ToString());
            }

            if (item.ContainsKey("P2086_4_52"))
            {
                string parentID = item["P2086_4_52"].ToString();
                // An empty parent, or the text of Guid.Empty, is stored as DBNull, meaning the
                // record has no parent. Any other text must parse as a Guid.
                if (parentID == string.Empty || parentID == Guid.Empty.ToString())
                {
                    item["P2086_4_52"] = DBNull.Value;
                }
                else
                {
                    item["P2086_4_52"] = new Guid(parentID);
                }
            }

            this.Dal.Add(item);

            return (Guid)item["P2086_4_50"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
			#region 验证操作的合法性
			if(base.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("Modify",guid);
			}
			#endregion

            if (changes.ContainsKey("P2086_4_52"))
            {
                // Applies the same parent rule as Add, but only when the change set names the
                // parent key.
                string parentID = changes["P2086_4_52"].ToString();
                if (parentID == string.Empty || parentID == Guid.Empty.ToString())
                {
                    changes["P2086_4_52"] = DBNull.Value;
                }
                else
                {
                    changes["P2086_4_52"] = new Guid(parentID);
                }
            }

            this.Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
			#region 验证操作的合法性
			if(base.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("Delete",guid);
			}
			#endregion

            this.Dal.Delete(id);
        }

		public void Move(int from,int to)
		{
			#region 验证操作的合法性
			if(base.CheckRight)
			{
				base.ValidateRight("Move",Guid.Empty);
			}
			#endregion

			this.Dal.Move(from,to);
		}

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
			#region 验证操作的合法性
			if(base.CheckRight)
			{
				base.ValidateRight("List",Guid.Empty);
			}
			#endregion
			
            return this.Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        private QuanoRen.MemberModule.Dal.IIndustry Dal
        {
            // Casts DalBase on each access. An object that does not implement
            // QuanoRen.MemberModule.Dal.IIndustry makes the cast throw InvalidCastException.
            get { return (QuanoRen.MemberModule.Dal.IIndustry)(base.DalBase); }
        }
    }
}
