/*
 * Handles refund records through an HTTP entry point and the IRefund members. ExecuteService maps
 * posted fields onto storage keys and calls Add, Modify, Delete or List. Before each call to
 * DalBase, Add and Modify normalize values: the order ID becomes a Guid, the order detail ID
 * becomes a Guid or DBNull, the time becomes a DateTime, and an empty memo becomes DBNull. Add
 * also fills in a record Guid, a default time and the current user. Rights are checked through
 * ValidateRight when CheckRight is set, using the record Guid for Get, Modify and Delete and
 * Guid.Empty for Add and List.
 */
using System;
using System.Data;
using System.Collections.Generic;
using QuanoRen.HostModule.Dal;
using System.Web;

namespace QuanoRen.HostModule.Bll
{
	/// <summary>
	/// Refund的基础BLL类
	/// </summary>
	public class Refund : DbObjectBase, IRefund
	{
		#region 构造函数
		public Refund(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID, lang, checkRight, database)
		{
		}
		#endregion

        #region 取得Dal
        private QuanoRen.HostModule.Dal.IRefund Dal
        {
            get
            {
                return (QuanoRen.HostModule.Dal.IRefund)DalBase;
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
                // Number and OrderID are copied even when absent, so both keys always exist for
                // Add. Number is not read in the Modify branch, so this handler sets it only at
                // creation.
                item["P1900_18_298"] = context.Request.Form["Number"];
                item["P1900_18_299"] = context.Request.Form["OrderID"];
				strTemp = context.Request.Form["OrderDetailID"];
				if (strTemp != null)
				{
					item["P1900_18_300"] = strTemp;
				}
				strTemp = context.Request.Form["Amount"];
				if (strTemp != null)
				{
					item["P1900_18_301"] = strTemp;
				}
				strTemp = context.Request.Form["Time"];
				if (strTemp != null)
				{
					item["P1900_18_302"] = strTemp;
				}
				strTemp = context.Request.Form["Memo"];
				if (strTemp != null)
				{
					item["P1900_18_303"] = strTemp;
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
					item["P1900_18_299"] = strTemp;
				}
				strTemp = context.Request.Form["OrderDetailID"];
				if (strTemp != null)
				{
					item["P1900_18_300"] = strTemp;
				}
				strTemp = context.Request.Form["Amount"];
				if (strTemp != null)
				{
					item["P1900_18_301"] = strTemp;
				}
				strTemp = context.Request.Form["Time"];
				if (strTemp != null)
				{
					item["P1900_18_302"] = strTemp;
				}
				strTemp = context.Request.Form["Memo"];
				if (strTemp != null)
				{
					item["P1900_18_303"] = strTemp;
				}
                this.Modify(id, item);
            }
            else if (operation == "Delete")
            {
                // Splits ID on '|' and deletes each non-empty entry in turn. For example, "12||15"
                // deletes 12 and 15. An entry that is not numeric throws FormatException after the
                // earlier entries have been deleted.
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
				// Page and PageSize fall back to -1 when they are not in the query string.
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

		#region IRefund成员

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
		/// The right check runs first. The record Guid under P1900_18_296 is then generated when it
		/// is missing or empty, or parsed from text, and returned after the insert.
		/// </summary>
		public Guid Add(Dictionary<string, object> item)
		{
			if (CheckRight)
			{
				ValidateRight("Add", Guid.Empty);
			}

			/////////////设置guid////////////
			if (!item.ContainsKey("P1900_18_296") || item["P1900_18_296"].ToString() == string.Empty)
			{
				item["P1900_18_296"] = Guid.NewGuid();
			}
			else if (!(item["P1900_18_296"] is Guid))
			{
				item["P1900_18_296"] = new Guid(item["P1900_18_296"].ToString());
			}

			/////////////设置默认值////////////
			if (!(item["P1900_18_299"] is Guid))
			{
				item["P1900_18_299"] = new Guid(item["P1900_18_299"].ToString());
			}
			if (item.ContainsKey("P1900_18_300"))
			{
				// Empty text or Guid.Empty's text becomes DBNull, and any other value is parsed
				// into a Guid. For example, a posted "" stores a null order detail.
				string tempP1900_18_300 = item["P1900_18_300"].ToString();
				if (tempP1900_18_300 == string.Empty || tempP1900_18_300 == Guid.Empty.ToString())
				{
					item["P1900_18_300"] = DBNull.Value;
				}
				else
				{
					item["P1900_18_300"] = new Guid(tempP1900_18_300);
				}
			}
			// A supplied time is converted with Convert.ToDateTime, which parses text using the
			// current culture. If no time is given, the server's local current time is used.
			if (item.ContainsKey("P1900_18_302"))
			{
				item["P1900_18_302"] = Convert.ToDateTime(item["P1900_18_302"]);
			}
			else
			{
				item["P1900_18_302"] = DateTime.Now;
			}
			if (item.ContainsKey("P1900_18_303"))
			{
				// The memo must be a string or null, because of the direct cast. An empty memo is
				// stored as DBNull.
				string tempP1900_18_303 = (string)item["P1900_18_303"];
				if (string.IsNullOrEmpty(tempP1900_18_303))
				{
					item["P1900_18_303"] = DBNull.Value;
				}
			}
			// When a current user exists, its "Name" and "ID" entries are recorded. The ID must be
			// Guid text.
			Dictionary<string, string> user = Manager.User;
			if (user != null)
			{
                item["P1900_18_304"] = user["Name"];
                item["P1900_18_305"] = new Guid(user["ID"]);
			}


			DalBase.Add(item);
			return (Guid)item["P1900_18_296"];
		}

		/// <summary>
		/// Normalizes only the keys present in changes, using the same rules as Add. Modify
		/// supplies no time default and no user stamp, so omitted fields are left out of the
		/// update.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (CheckRight)
			{
				Guid guid = DalBase.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
			}
			if (changes.ContainsKey("P1900_18_299") && !(changes["P1900_18_299"] is Guid))
			{
				changes["P1900_18_299"] = new Guid(changes["P1900_18_299"].ToString());
			}
			if (changes.ContainsKey("P1900_18_300"))
			{
				string tempP1900_18_300 = changes["P1900_18_300"].ToString();
				if (tempP1900_18_300 == string.Empty || tempP1900_18_300 == Guid.Empty.ToString())
				{
					changes["P1900_18_300"] = DBNull.Value;
				}
				else
				{
					changes["P1900_18_300"] = new Guid(tempP1900_18_300);
				}
			}
			if (changes.ContainsKey("P1900_18_302"))
			{
				changes["P1900_18_302"] = Convert.ToDateTime(changes["P1900_18_302"]);
			}
			if (changes.ContainsKey("P1900_18_303"))
			{
				string tempP1900_18_303 = (string)changes["P1900_18_303"];
				if (string.IsNullOrEmpty(tempP1900_18_303))
				{
					changes["P1900_18_303"] = DBNull.Value;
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
