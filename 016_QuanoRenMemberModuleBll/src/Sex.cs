/*
 * Handles Sex records through ExecuteService and direct calls, leaving storage to the data-layer
 * object from DbObjectBase after optional ValidateRight checks. ExecuteService builds field
 * dictionaries from query and form values, then calls Add, Modify, Delete or List. There is no
 * Move operation and no parent field, so Add only normalises the Guid key "P2086_6_61".
 */
namespace QuanoRen.MemberModule.Bll
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Web;
    using QuanoRen;
    using QuanoRen.MemberModule.Dal;

    public class Sex : DbObjectBase, QuanoRen.MemberModule.ISex
    {
        public Sex(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

		/// <summary>
		/// Add returns the new Guid and List a DataTable, while Modify and Delete return null. Any
		/// other Operation throws an Exception with the message "lang_header_param".
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object result = null;

			string operation = context.Request.QueryString["Operation"];
			if(operation == "Add")
			{
				// 添加
				Dictionary<string, object> item = new Dictionary<string, object>();

				// 处理P2086(sexType)-性别表(sex)表字段
				item["P2086_6_63" + base.Lang] = context.Request.Form["Name"];

				// Unlike Modify, Add writes the name key even when the form lacks Name, so the key
				// is always present and may hold null.
				result = this.Add(item);
			}
            else if (operation == "Modify")
            {
				// 修改
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				Dictionary<string, object> item = new Dictionary<string, object>();

				// 处理P2086(sexType)-性别表(sex)表字段
				string name = context.Request.Form["Name"];
				if (name != null)
				{
					item["P2086_6_63" + base.Lang] = name;
				}

				this.Modify(id,item);
			}
			else if (operation == "Delete")
			{
				// 删除
				string ids = context.Request.QueryString["ID"];
				// ID holds one or more inner ids joined by '|', and empty pieces are skipped, so
				// "3|7|" deletes 3 and then 7. Each id passes through Delete with its own right
				// check. An exception ends the loop, and ids before it have already been deleted.
				foreach(string strId in ids.Split('|'))
				{
					if(!string.IsNullOrEmpty(strId))
					{
						this.Delete(Convert.ToInt32(strId));
					}
				}
			}
			else if (operation == "List")
			{
				string pageStr = null;
				// Page and PageSize default to -1 when absent and reach the data layer unchanged.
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

            // A missing or empty Guid key gets a new Guid, and a non-Guid value is parsed with new
            // Guid. The cast in the return therefore always holds, and the caller's dictionary
            // keeps the Guid.
            if (!item.ContainsKey("P2086_6_61") || item["P2086_6_61"].ToString() == string.Empty)
            {
                item["P2086_6_61"] = Guid.NewGuid();
            }
            else if (!(item["P2086_6_61"] is Guid))
            {
                item["P2086_6_61"] = new Guid(item["P2086_6_61"].ToString());
            }

            this.Dal.Add(item);

            return (Guid)item["P2086_6_61"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
			#region 验证操作的合法性
			if(base.CheckRight)
			{
				// The Guid serves only the right check; the data layer itself changes the record
				// by its inner id.
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("Modify",guid);
			}
			#endregion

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

        private QuanoRen.MemberModule.Dal.ISex Dal
        {
            // Casts DalBase on each access. It throws InvalidCastException if the object does not
            // implement QuanoRen.MemberModule.Dal.ISex.
            get { return (QuanoRen.MemberModule.Dal.ISex)(base.DalBase); }
        }
    }
}
