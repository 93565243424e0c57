/*
 * Handles discount records through one HTTP entry point and the IDiscount members, on top of
 * DbObjectBase. ExecuteService reads the Operation query value, copies form fields into a
 * dictionary keyed by storage column names, and calls Add, Modify, Set or Delete, or the base
 * HandleCommonList. When CheckRight is set, Get, Modify and Delete first map the inner integer ID
 * to the record Guid and pass it to ValidateRight, while Add and Set check with Guid.Empty. Each
 * member then delegates to the data object held in DalBase, except Set, which goes through the
 * typed Dal view.
 */
using System;
using System.Data;
using System.Collections.Generic;
using QuanoRen.HostModule.Dal;
using System.Web;

namespace QuanoRen.HostModule.Bll
{
	/// <summary>
	/// Discount的基础BLL类
	/// </summary>
	public class Discount : DbObjectBase, IDiscount
	{
		#region 构造函数
		public Discount(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID, lang, checkRight, database)
		{
		}
		#endregion

        #region 取得Dal
        /// <summary>
        /// Typed view of DalBase as the discount data interface. The cast throws
        /// InvalidCastException if the base holds another kind of data object. Only Set calls
        /// through it.
        /// </summary>
        private QuanoRen.HostModule.Dal.IDiscount Dal
        {
            get
            {
                return (QuanoRen.HostModule.Dal.IDiscount)DalBase;
            }
        }
        #endregion
        #region ExecuteService;
        /// <summary>
        /// Dispatches on the Operation query value. A missing or unknown operation throws with the
        /// message key lang_header_param. Only Add and List produce a result: Add returns the new
        /// record Guid and List returns the base list result. Every other branch returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
				string strTemp = null;
				strTemp = context.Request.Form["RoleInnerID"];
				if (strTemp != null)
				{
					item["P1900_4_74"] = strTemp;
				}
				strTemp = context.Request.Form["Amount"];
				if (strTemp != null)
				{
					item["P1900_4_75"] = strTemp;
				}
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException on
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
				string strTemp = null;
				strTemp = context.Request.Form["Amount"];
				if (strTemp != null)
				{
					item["P1900_4_75"] = strTemp;
				}
                this.Modify(id, item);
            }
            else if (operation == "Set")
            {
                // Unlike Add, Set takes both values as integers, so a missing field becomes 0 and
                // non-numeric text throws before Set runs.
                int roleInnerID = Convert.ToInt32(context.Request.Form["RoleInnerID"]);
                int amount = Convert.ToInt32(context.Request.Form["Amount"]);
                this.Set(roleInnerID, amount);
            }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.Delete(id);
            }
            else if (operation == "List")
            {
                result = HandleCommonList(context);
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

		#region IDiscount成员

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
		/// Guarantees a Guid under P1900_4_72 before the insert. A missing or empty value gets
		/// Guid.NewGuid(), and other text is parsed, which throws FormatException if it is
		/// malformed. The caller's dictionary is changed in place, and the same Guid is returned
		/// after DalBase.Add.
		/// </summary>
		public Guid Add(Dictionary<string, object> item)
		{
			/////////////设置guid////////////
			if (!item.ContainsKey("P1900_4_72") || item["P1900_4_72"].ToString() == string.Empty)
			{
				item["P1900_4_72"] = Guid.NewGuid();
			}
			else if (!(item["P1900_4_72"] is Guid))
			{
				item["P1900_4_72"] = new Guid(item["P1900_4_72"].ToString());
			}



			if (CheckRight)
			{
				ValidateRight("Add", Guid.Empty);
			}
			DalBase.Add(item);
			return (Guid)item["P1900_4_72"];
		}

		public void Modify(int id, Dictionary<string, object> changes)
		{

			if (CheckRight)
			{
				Guid guid = DalBase.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
			}
			DalBase.Modify(id, changes);
		}

		public void Set(int roleInnerID, int amount)
		{
			if (CheckRight)
			{
				ValidateRight("Set", Guid.Empty);
			}
			this.Dal.Set(roleInnerID,amount);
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
		/// List and GetRecordCount pass straight to the data layer, with no ValidateRight call in
		/// this class.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			return DalBase.List(page, pageSize, condition, sort);
		}

		public int GetRecordCount(string condition)
		{
			return DalBase.GetRecordCount(condition);
		}


		#endregion
    }
}
