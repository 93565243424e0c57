/*
 * Handles feedback records through an HTTP entry point and the IFeedback members. ExecuteService
 * maps form fields onto storage keys and calls Add, Modify, Delete or List. Add and Modify
 * normalize values before handing the dictionary to DalBase. The order ID is turned into a Guid,
 * the order detail ID into a Guid or DBNull, and empty content into DBNull. Add also stamps the
 * current user and the time. Get, Modify and Delete resolve the inner ID to a Guid for
 * ValidateRight when CheckRight is set, while Add and List check against Guid.Empty.
 */
using System;
using System.Data;
using System.Collections.Generic;
using QuanoRen.HostModule.Dal;
using System.Web;

namespace QuanoRen.HostModule.Bll
{
	/// <summary>
	/// Feedback的基础BLL类
	/// </summary>
	public class Feedback : DbObjectBase, IFeedback
	{
		#region 构造函数
		public Feedback(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID, lang, checkRight, database)
		{
		}
		#endregion

        #region 取得Dal
        private QuanoRen.HostModule.Dal.IFeedback Dal
        {
            get
            {
                return (QuanoRen.HostModule.Dal.IFeedback)DalBase;
            }
        }
        #endregion
        #region ExecuteService;
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
				string strTemp = null;
                // OrderID is stored without a null check, so the key Add requires is always
                // present. The other fields are added only when they were posted.
                item["P1900_16_272"] = context.Request.Form["OrderID"];
				strTemp = context.Request.Form["OrderDetailID"];
				if (strTemp != null)
				{
					item["P1900_16_273"] = strTemp;
				}
				strTemp = context.Request.Form["Content"];
				if (strTemp != null)
				{
					item["P1900_16_274"] = strTemp;
				}
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
				string strTemp = null;
				strTemp = context.Request.Form["OrderID"];
				if (strTemp != null)
				{
					item["P1900_16_272"] = strTemp;
				}
				strTemp = context.Request.Form["OrderDetailID"];
				if (strTemp != null)
				{
					item["P1900_16_273"] = strTemp;
				}
				strTemp = context.Request.Form["Content"];
				if (strTemp != null)
				{
					item["P1900_16_274"] = strTemp;
				}
                this.Modify(id, item);
            }
            else if (operation == "Delete")
            {
                // The ID value can list several records separated by '|'. For example, "3|7|"
                // deletes 3 and then 7, and the trailing empty entry is skipped. Each ID is
                // checked and deleted by its own call, so IDs earlier in the list have already
                // been passed to Delete if a later one throws.
                string[] arr = context.Request.QueryString["ID"].Split('|');
                foreach (string strID in arr)
                {
                    if (!string.IsNullOrEmpty(strID))
                    {
                        this.Delete(Convert.ToInt32(strID));
                    }
                }
            }
			else if (operation == "List")
			{
				string strTemp = null;
				// Page and PageSize default to -1 when they are absent. Present values must be
				// numeric or Convert.ToInt32 throws.
				int intPage = -1;
				strTemp = context.Request.QueryString["Page"];
				if (strTemp != null)
				{
					intPage = Convert.ToInt32(strTemp);
				}
				int intPageSize = -1;
				strTemp = context.Request.QueryString["PageSize"];
				if (strTemp != null)
				{
					intPageSize = Convert.ToInt32(strTemp);
				}

				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];
				result = List(intPage, intPageSize, condition, sort);
			}
            else
            {
                throw new Exception("lang_header_param");
            }
            return result;
        }
        #endregion

		#region extra interface
		public int GetInnerIDFromGuid(Guid guid)
		{
			return DalBase.GetInnerIDFromGuid(guid);
		}
		public Guid GetGuidFromInnerID(object id)
		{
			return DalBase.GetGuidFromInnerID(id);
		}
		#endregion

		#region IFeedback成员

		public Dictionary<string, object> Get(object id)
		{
			if (CheckRight)
			{
				Guid guid = DalBase.GetGuidFromInnerID(id);
				ValidateRight("Get", guid);
			}
			return DalBase.Get(id);
		}

		/// <summary>
		/// Checks rights before touching the dictionary. Then it fills the record Guid under
		/// P1900_16_270: an empty or missing value gets a new one and text is parsed. That Guid is
		/// returned after the insert.
		/// </summary>
		public Guid Add(Dictionary<string, object> item)
		{
			if (CheckRight)
			{
				ValidateRight("Add", Guid.Empty);
			}

			/////////////设置guid////////////
			if (!item.ContainsKey("P1900_16_270") || item["P1900_16_270"].ToString() == string.Empty)
			{
				item["P1900_16_270"] = Guid.NewGuid();
			}
			else if (!(item["P1900_16_270"] is Guid))
			{
				item["P1900_16_270"] = new Guid(item["P1900_16_270"].ToString());
			}

			/////////////设置默认值////////////
			if (!(item["P1900_16_272"] is Guid))
			{
				item["P1900_16_272"] = new Guid(item["P1900_16_272"].ToString());
			}
			if (item.ContainsKey("P1900_16_273"))
			{
				// An empty string or the text of Guid.Empty both store DBNull, so "no order
				// detail" is kept as a database null. Any other value must parse as a Guid.
				string tempP1900_16_273 = item["P1900_16_273"].ToString();
				if (tempP1900_16_273 == string.Empty || tempP1900_16_273 == Guid.Empty.ToString())
				{
					item["P1900_16_273"] = DBNull.Value;
				}
				else
				{
					item["P1900_16_273"] = new Guid(tempP1900_16_273);
				}
			}
			if (item.ContainsKey("P1900_16_274"))
			{
				// The direct cast means the content must be a string or null. An empty or null
				// value is stored as DBNull.
				string tempP1900_16_274 = (string)item["P1900_16_274"];
				if (string.IsNullOrEmpty(tempP1900_16_274))
				{
					item["P1900_16_274"] = DBNull.Value;
				}
			}
			// When a current user is available, its "Name" and "ID" entries are written into the
			// record. The ID entry must be Guid text.
			Dictionary<string, string> user = Manager.User;
			if (user != null)
			{
                item["P1900_16_275"] = user["Name"];
                item["P1900_16_276"] = new Guid(user["ID"]);
			}
			// The creation time is always the server's local DateTime.Now and overwrites any value
			// the caller put under this key.
			item["P1900_16_277"] = DateTime.Now;



			DalBase.Add(item);
			return (Guid)item["P1900_16_270"];
		}

		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (CheckRight)
			{
				Guid guid = DalBase.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
			}
			// Applies the same conversions as Add, but only to the keys present in changes. It
			// does not stamp the user or the time.
			if (changes.ContainsKey("P1900_16_272") && !(changes["P1900_16_272"] is Guid))
			{
				changes["P1900_16_272"] = new Guid(changes["P1900_16_272"].ToString());
			}
			if (changes.ContainsKey("P1900_16_273"))
			{
				string tempP1900_16_273 = changes["P1900_16_273"].ToString();
				if (tempP1900_16_273 == string.Empty || tempP1900_16_273 == Guid.Empty.ToString())
				{
					changes["P1900_16_273"] = DBNull.Value;
				}
				else
				{
					changes["P1900_16_273"] = new Guid(tempP1900_16_273);
				}
			}
			if (changes.ContainsKey("P1900_16_274"))
			{
				string tempP1900_16_274 = (string)changes["P1900_16_274"];
				if (string.IsNullOrEmpty(tempP1900_16_274))
				{
					changes["P1900_16_274"] = DBNull.Value;
				}
			}
			DalBase.Modify(id, changes);
		}

		public void Delete(int id)
		{
			if (CheckRight)
			{
				Guid guid = DalBase.GetGuidFromInnerID(id);
				ValidateRight("Delete", guid);
			}
			DalBase.Delete(id);
		}

		/// <summary>
		/// Unlike GetRecordCount, List checks the List right when CheckRight is set.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (CheckRight)
			{
				ValidateRight("List", Guid.Empty);
			}
			return DalBase.List(page, pageSize, condition, sort);
		}

		public int GetRecordCount(string condition)
		{
			return DalBase.GetRecordCount(condition);
		}


		#endregion
    }
}
