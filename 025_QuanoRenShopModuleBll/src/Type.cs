/*
 * Handles the top-level Type records through an HTTP service entry point and an interface of
 * record methods. ExecuteService maps the Operation query value to Add, Modify, Delete, List or a
 * Guid-to-ID lookup. Add and Modify build a dictionary from the Name and Kind form fields, with
 * Name stored under a key suffixed by Lang. When CheckRight is set, each record method calls
 * ValidateRight first and then forwards to the Dal property, which casts the inherited DalBase.
 * The ParameterGroup and Property classes are nested inside this partial class.
 */
using System;
using System.Collections.Generic;
using QuanoRen;
using QuanoRen.ShopModule.Bll;
using System.Data;
using System.Web;

namespace QuanoRen.ShopModule.Bll
{
    public partial class Type : DbObjectBase, IType
    {
        public Type(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) {}

        /// <summary>
        /// Here Delete accepts several IDs at once, and GetInnerIDFromGuid is offered as an
        /// operation. Move is not offered for Type.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string valueString = null;
                
                valueString = context.Request.Form["Name"];
                if (valueString != null)
                    item["P1896_23_127" + Lang] = valueString;
                
                // Kind is kept as text and, unlike Name, has no Lang suffix.
                valueString = context.Request.Form["Kind"];
                if (valueString != null)
                    item["P1896_23_128"] = valueString;
                
                returnValue = Add(item);
            }
            else if (operation == "Modify")
            {
                int iD = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> item = new Dictionary<string, object>();
                string valueString = null;
                
                valueString = context.Request.Form["Name"];
                if (valueString != null)
                    item["P1896_23_127" + Lang] = valueString;
                
                valueString = context.Request.Form["Kind"];
                if (valueString != null)
                    item["P1896_23_128"] = valueString;
                
                Modify(iD, item);
            }
            else if (operation == "Delete")
            {
                // ID is a '|'-separated list. Empty pieces are skipped and the rest are deleted
                // one at a time, in order. For example, "3||7|" splits into "3", "", "7" and "",
                // which calls Delete(3) and then Delete(7). Each call runs its own rights check,
                // so if a later one throws, the earlier deletions have already been made.
                string iDs = context.Request.QueryString["ID"];
                string[] splitedIDs = iDs.Split('|');
                for (int i = 0; i < splitedIDs.Length; i++)
                {
                    if(!string.IsNullOrEmpty(splitedIDs[i]))
                        Delete(Convert.ToInt32(splitedIDs[i]));
                }
            }
            else if (operation == "List")
            {
                string stringValue = null;
                
                int page = -1;
                stringValue = context.Request.QueryString["Page"];
                if (stringValue != null)
                    page = Convert.ToInt32(stringValue);
                
                int pageSize = -1;
                stringValue = context.Request.QueryString["PageSize"];
                if (stringValue != null)
                    pageSize = Convert.ToInt32(stringValue);
                
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                returnValue = List(page, pageSize, condition, sort);
            }
			else if(operation == "GetInnerIDFromGuid")
			{
				// new Guid throws on a missing or malformed ID. The int found by the Dal is
				// returned boxed.
				Guid guid = new Guid(context.Request.QueryString["ID"]);
				returnValue = GetInnerIDFromGuid(guid);
			}
            else throw new Exception("lang_header_param");
            return returnValue;
        }

        #region IType Members
		public int GetInnerIDFromGuid(Guid guid)
		{
			return Dal.GetInnerIDFromGuid(guid);
		}

		public Guid GetGuidFromInnerID(object id)
		{
			return Dal.GetGuidFromInnerID(id);
		}

		public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get" , guid);
            }
            return Dal.Get(id);
        }

        /// <summary>
        /// Only the record's own Guid key is normalised here, because Type has no TypeID-style
        /// field to convert.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add" , Guid.Empty);
            }

            // A key that is absent or whose text is empty gets a fresh Guid, and any other
            // non-Guid value is parsed. The dictionary passed in is changed in place.
            if (!item.ContainsKey("P1896_23_125") || item["P1896_23_125"].ToString() == string.Empty)
                item["P1896_23_125"] = Guid.NewGuid();
            else if (!(item["P1896_23_125"] is Guid))
                item["P1896_23_125"] = new Guid(item["P1896_23_125"].ToString());

            Dal.Add(item);
            Guid newgeneratedGuid = (Guid)item["P1896_23_125"];
            return newgeneratedGuid;
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify" , guid);
            }

            Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete" , guid);
            }

            Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List" , Guid.Empty);
            }

            return Dal.List(page, pageSize, condition, sort);
        }

		public int GetRecordCount(string condition)
		{
			return Dal.GetRecordCount(condition);
		}
		#endregion

        /// <summary>
        /// Casts DalBase to the type data interface on each access.
        /// </summary>
        private QuanoRen.ShopModule.Dal.IType Dal { get { return (QuanoRen.ShopModule.Dal.IType) DalBase; } }
    }
}
