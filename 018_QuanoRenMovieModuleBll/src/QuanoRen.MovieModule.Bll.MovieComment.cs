/*
 * Business-layer service for movie comments. ExecuteService reads the Operation query value,
 * collects form or query fields into a dictionary keyed by column codes, and dispatches to Add,
 * Modify, Delete, Check, UnCheck or List. Each of those validates rights through the base class
 * when CheckRight is set. Each then normalizes values to Guid, DateTime or DBNull and passes the
 * work to the data-access object taken from DalBase. When a current user exists, the creator and
 * modifier fields are overwritten from that user.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using QuanoRen;

using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.Bll
{
    public class MovieComment : DbObjectBase,IMovieComment
    {	
		public MovieComment(int instanceID,string lang,bool checkRight,string database):base(instanceID,lang,checkRight,database)
		{
			
		}

		//获取对象内存引用
		private QuanoRen.MovieModule.Dal.IMovieComment Dal
		{
			get
			{
				// The cast assumes the base class built DalBase as the data-access movie comment
				// type; any other object throws InvalidCastException here.
				return (QuanoRen.MovieModule.Dal.IMovieComment)this.DalBase;
			}
		}
		
		public override object ExecuteService(System.Web.HttpContext context)
		{
			object result = null;
			
			string operation = context.Request.QueryString["Operation"];
						
			if(operation == "Add")
			{
				//添加
				Dictionary<string,object> items = new Dictionary<string,object>();

				string v = null;
				// MovieID is stored even when the form lacks it. Add then finds a null value under
				// P1998_16_196, and its ToString call throws.
				items["P1998_16_196"] = context.Request.Form["MovieID"];
				v = context.Request.Form["ToID"];
				if(v != null)
				{
					items["P1998_16_197"] = v;
				}
				v = context.Request.Form["Content"];
				if(v != null)
				{
					items["P1998_16_198"] = v;
				}
				v = context.Request.Form["IsChecked"];
				if(v != null)
				{
					items["P1998_16_208"] = v;
				}
				// Creator and CreatorID posted here are replaced inside Add whenever a current
				// user is present.
				v = context.Request.Form["Creator"];
				if(v != null)
				{
					items["P1998_16_199"] = v;
				}
				v = context.Request.Form["CreatorID"];
				if(v != null)
				{
					items["P1998_16_200"] = v;
				}
				
				// The Guid returned by Add becomes the service result; Modify, Delete, Check and
				// UnCheck leave result null.
				result = this.Add(items);
			}
			else if(operation == "Modify")
			{
				//修改
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				Dictionary<string,object> items = new Dictionary<string,object>();
				
				string v = null;
				v = context.Request.Form["ToID"];
				if(v != null)
				{
					items["P1998_16_197"] = v;
				}
				v = context.Request.Form["Content"];
				if(v != null)
				{
					items["P1998_16_198"] = v;
				}
				v = context.Request.Form["IsChecked"];
				if(v != null)
				{
					items["P1998_16_208"] = v;
				}
				v = context.Request.Form["UpdateTime"];
				if(v != null)
				{
					items["P1998_16_204"] = v;
				}
				
				// Convert.ToInt32 turns a missing ID query value into 0, so that id is what
				// reaches Modify.
				this.Modify(id,items);
			}
			else if(operation == "Delete")
			{
				//删除
				string IDs = context.Request.QueryString["ID"];
				
				// IDs are separated by '|' and empty entries are skipped, so "3||7|" deletes
				// records 3 and 7. A missing ID leaves IDs null, and Split throws.
				string[] arrIDs = IDs.Split('|');
				
				for(int i=0;i<arrIDs.Length;i++)
				{
					if(!string.IsNullOrEmpty(arrIDs[i]))
						this.Delete(Convert.ToInt32(arrIDs[i]));
				}
			}
			else if(operation == "Check")
			{
				//审核
				string IDs = context.Request.QueryString["ID"];
				
				string[] arrIDs = IDs.Split('|');
				
				for(int i=0;i<arrIDs.Length;i++)
				{
					if(!string.IsNullOrEmpty(arrIDs[i]))
						this.Check(Convert.ToInt32(arrIDs[i]));
				}
			}
			else if(operation == "UnCheck")
			{
				//取消审核
				string IDs = context.Request.QueryString["ID"];
				
				string[] arrIDs = IDs.Split('|');
				
				for(int i=0;i<arrIDs.Length;i++)
				{
					if(!string.IsNullOrEmpty(arrIDs[i]))
						this.UnCheck(Convert.ToInt32(arrIDs[i]));
				}
			}
			else if(operation == "List")
			{
				//列表
				string v = null;
				// -1 marks Page or PageSize as not supplied; the data layer decides what that
				// means.
				int page = -1;
				
				v = context.Request.QueryString["Page"];
				if(v != null)
				{
					page = Convert.ToInt32(v);
				}
				
				int pageSize= -1;
				
				v = context.Request.QueryString["PageSize"];
				if(v != null)
				{
					pageSize = Convert.ToInt32(v);
				}
				
				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];
				
				result = this.List(page,pageSize,condition,sort);
			}
			else
			{
				// A missing or unknown Operation ends here; the message is a language key rather
				// than readable text.
				throw new Exception("lang_header_param");
			}
			
			return result;
		}
		
		/// <summary>
		/// Plain pass-through with no rights check, like GetGuidFromInnerID below.
		/// </summary>
		public int GetInnerIDFromGuid(Guid guid)
		{
			return this.Dal.GetInnerIDFromGuid(guid);
		}
		
		public Guid GetGuidFromInnerID(object id)
		{
			return this.Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// 获取
		/// </summary>
        public Dictionary<string,object> Get(object id)
        {
			#region 权限检查
			if(this.CheckRight)
			{
				// Rights are checked against the record's Guid, so the inner ID is resolved first.
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("Get",guid);
			}
			#endregion
			
			return this.Dal.Get(id);
    	}
		
		/// <summary>
		/// 添加
		/// </summary>
		public Guid Add(Dictionary<string,object> item)
		{
			#region 权限检查
			if(this.CheckRight)
			{
				// No record exists yet, so Add is validated against Guid.Empty.
				base.ValidateRight("Add",Guid.Empty);
				// IsChecked counts as set unless it is empty, "0" or "false" in any case. For
				// example, "1" or "True" also requires the Check right, so adding an approved
				// comment needs both Add and Check.
				string isChecked = item.ContainsKey("P1998_16_208") ? Convert.ToString(item["P1998_16_208"]) : "";
				if(isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase))
				{
					base.ValidateRight("Check",Guid.Empty);
				}
			}
			#endregion
			
			#region 自动添加创建人
			// The current user's name and ID replace any posted creator values.
			Dictionary<string ,string > creator = base.Manager.User;
			
			if(creator != null)
			{
				item["P1998_16_199"] = creator["Name"];
				// The user's ID string must parse as a Guid, otherwise FormatException is thrown.
				item["P1998_16_200"] = new Guid(creator["ID"]);
			}
			#endregion
			
			// A missing or empty row Guid is generated; any other value is parsed. That Guid is
			// what Add returns.
			if(!item.ContainsKey("P1998_16_194") || item["P1998_16_194"].ToString() == string.Empty)
			{
				item["P1998_16_194"] = Guid.NewGuid();
			}
			else if(!(item["P1998_16_194"] is Guid))
			{
				item["P1998_16_194"] = new Guid(item["P1998_16_194"].ToString());
			}
			
			// MovieID must be present and must be a Guid or a string that parses as one.
			if(!(item["P1998_16_196"] is Guid))
			{
				item["P1998_16_196"] = new Guid(item["P1998_16_196"].ToString());
			}
			
			if(item.ContainsKey("P1998_16_197"))
			{
				string strValue = item["P1998_16_197"].ToString();
				
				// An empty string or the all-zero Guid text is stored as DBNull, so the comment
				// gets no target; anything else must parse as a Guid.
				if( strValue == string.Empty
					|| strValue == System.Guid.Empty.ToString())
				{
					item["P1998_16_197"] = DBNull.Value;
				}
				else
				{
					item["P1998_16_197"] = new Guid(strValue);
				}
			}
			
			if(item.ContainsKey("P1998_16_200"))
			{
				// This round-trips through ToString, so a Guid set from the user above and a
				// posted string both end up as Guid.
				item["P1998_16_200"] = new Guid(item["P1998_16_200"].ToString());
			}
			
			if(item.ContainsKey("P1998_16_201"))
			{
				// A supplied creation time is converted; otherwise both timestamps default to the
				// server's local time.
				item["P1998_16_201"] = Convert.ToDateTime(item["P1998_16_201"]);
			}
			else
			{
				item["P1998_16_201"] = DateTime.Now;
			}
			
			if(item.ContainsKey("P1998_16_204"))
			{
				item["P1998_16_204"] = Convert.ToDateTime(item["P1998_16_204"]);
			}
			else
			{
				item["P1998_16_204"] = DateTime.Now;
			}
			
			
			this.Dal.Add(item);
			
			return (Guid)item["P1998_16_194"];
    	}

        /// <summary>
        /// 修改
        /// </summary>
        public void Modify(int id, Dictionary<string,object> changes)
        {
			#region 确定对象的ID
			Guid guid;
			
			// guid is assigned only inside this branch, which is the only place it is read.
			if(this.CheckRight)
			{
				guid = this.Dal.GetGuidFromInnerID(id);
				//权限检查
				base.ValidateRight("Modify",guid);
				string isChecked = changes.ContainsKey("P1998_16_208") ? Convert.ToString(changes["P1998_16_208"]) : "";
				if(isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase))
				{
					base.ValidateRight("Check",guid);
				}
			}
			#endregion
			
			if(changes.ContainsKey("P1998_16_197"))
			{
				// ToID follows the same empty or all-zero to DBNull rule as in Add.
				string strValue = changes["P1998_16_197"].ToString();
				
				if( strValue == string.Empty
					|| strValue == System.Guid.Empty.ToString())
				{
					changes["P1998_16_197"] = DBNull.Value;
				}
				else
				{
					changes["P1998_16_197"] = new Guid(strValue);
				}
			}
			
			#region 自动添加修改人
			Dictionary<string ,string > user = base.Manager.User;
			
			if(user != null)
			{
				// The modifier name and ID are always taken from the current user when one exists;
				// callers cannot set them.
				changes["P1998_16_202"] = user["Name"];
				changes["P1998_16_203"] = new Guid(user["ID"]);
			}
			#endregion
			
			// UpdateTime is converted only when supplied; unlike Add, Modify gives it no default.
			if(changes.ContainsKey("P1998_16_204"))
			{
				changes["P1998_16_204"] = Convert.ToDateTime(changes["P1998_16_204"]);
			}
			
			this.Dal.Modify(id,changes);
     	}

		/// <summary>
		/// 删除
		/// </summary>
        public void Delete(int id)
        {
			#region 权限检查
			
			if(this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("Delete",guid);
			}
			#endregion
			

			this.Dal.Delete(id);
       	}

        /// <summary>
		/// 审核内容
		/// </summary>
        public void Check(int id)
        {
			#region 权限检查
			
			if(this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("Check",guid);
			}
			#endregion
			
			// Only field P1998_16_208 is written, and it goes straight to the data layer,
			// bypassing this.Modify. The modifier fields and UpdateTime are therefore left
			// unchanged.
			Dictionary<string,object> item = new Dictionary<string,object>();
			item["P1998_16_208"] = true;
			this.Dal.Modify(id,item);
       	}
		
		/// <summary>
		/// 去除审核
		/// </summary>
		public void UnCheck(int id)
		{
			#region 权限检查
			
			if(this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				base.ValidateRight("UnCheck",guid);
			}
			#endregion
			
			// Mirrors Check, writing false to the same field through the data layer directly.
			Dictionary<string,object> item = new Dictionary<string,object>();
			item["P1998_16_208"] = false;
			this.Dal.Modify(id,item);
		}

		/// <summary>
		/// 列表
		/// </summary>
		public DataTable List(int page,int pageSize,string condition,string sort)
		{
			#region 权限检查
			
			if(this.CheckRight)
			{
				// Listing is validated against Guid.Empty because it concerns no single record.
				base.ValidateRight("List",Guid.Empty);
			}
			#endregion
			
			return this.Dal.List(page,pageSize,condition,sort);
		}

		/// <summary>
		/// 获取列表大小
		/// </summary>
		public int GetRecordCount(string condition)
		{
			// The count is returned without any rights check, unlike List.
			return this.Dal.GetRecordCount(condition);
		}
		
		}
}
