/*
 * Handles unit records through an HTTP entry point and the IUnit members. ExecuteService copies
 * the posted ID and Name into a dictionary, with the Name key suffixed by the current Lang, and
 * then calls Add, Modify, Delete or List. In this class the posted ID field becomes the record's
 * Guid key, which Add generates or parses. When CheckRight is set, Get, Modify and Delete look up
 * the record Guid from the inner ID for ValidateRight, and Add and List check against Guid.Empty.
 */
using System;
using System.Data;
using System.Collections.Generic;
using QuanoRen.HostModule.Dal;
using System.Web;

namespace QuanoRen.HostModule.Bll
{
	/// <summary>
	/// Unit的基础BLL类
	/// </summary>
	public class Unit : DbObjectBase, IUnit
	{
		#region 构造函数
		public Unit(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID, lang, checkRight, database)
		{
		}
		#endregion

        #region 取得Dal
        /// <summary>
        /// Typed cast of DalBase to the unit data interface. It throws InvalidCastException if the
        /// base holds another data object.
        /// </summary>
        private QuanoRen.HostModule.Dal.IUnit Dal
        {
            get
            {
                return (QuanoRen.HostModule.Dal.IUnit)DalBase;
            }
        }
        #endregion
        #region ExecuteService;
        /// <summary>
        /// Dispatches on the Operation query value. An unknown or missing operation throws with
        /// lang_header_param. Add returns the record Guid and List returns the list result, while
        /// the other branches return null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
				string strTemp = null;
				// The posted ID is stored under P1900_6_77, the same key Add uses as the record
				// Guid. A supplied value must be Guid text, and an empty one makes Add generate a
				// new Guid.
				strTemp = context.Request.Form["ID"];
				if (strTemp != null)
				{
					item["P1900_6_77"] = strTemp;
				}
				strTemp = context.Request.Form["Name"];
				if (strTemp != null)
				{
					// With a Lang of "en", the name goes under "P1900_6_79en", so each language
					// holds its own name.
					item["P1900_6_79" + this.Lang] = strTemp;
				}
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // The record to modify is identified by the integer ID in the query string, while
                // the form's ID field is a separate value placed in the change set.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
				string strTemp = null;
				strTemp = context.Request.Form["ID"];
				if (strTemp != null)
				{
					item["P1900_6_77"] = strTemp;
				}
				strTemp = context.Request.Form["Name"];
				if (strTemp != null)
				{
					item["P1900_6_79" + this.Lang] = strTemp;
				}
                this.Modify(id, item);
            }
            else if (operation == "Delete")
            {
                // Deletes every non-empty '|'-separated ID in order. For example, "4|9" results in
                // two Delete calls, each with its own right check.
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
				// Page and PageSize default to -1 when they are absent from the query string.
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

		#region IUnit成员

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
		/// After the optional right check, the record Guid is filled in: it is generated when
		/// missing or empty, and parsed when it is text. It is returned once DalBase.Add has run.
		/// </summary>
		public Guid Add(Dictionary<string, object> item)
		{
			if (CheckRight)
			{
				ValidateRight("Add", Guid.Empty);
			}

			/////////////设置guid////////////
			if (!item.ContainsKey("P1900_6_77") || item["P1900_6_77"].ToString() == string.Empty)
			{
				item["P1900_6_77"] = Guid.NewGuid();
			}
			else if (!(item["P1900_6_77"] is Guid))
			{
				item["P1900_6_77"] = new Guid(item["P1900_6_77"].ToString());
			}


			DalBase.Add(item);
			return (Guid)item["P1900_6_77"];
		}

		/// <summary>
		/// The change set goes to the data layer unchanged, including any P1900_6_77 text copied
		/// from the form.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (CheckRight)
			{
				Guid guid = DalBase.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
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
		/// List requires the List right when CheckRight is on, and GetRecordCount passes the
		/// condition straight to DalBase.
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
