/*
 * Exposes records to web service calls. It forwards deletes, paged lists, record counts and hot
 * lists to a data layer object taken from the base class. ExecuteService dispatches on the
 * Operation query parameter to Delete or List, and both of these check rights first when
 * CheckRight is set. The single-record IIn members throw NotSupportedException, so they never
 * reach storage.
 */
using System;
using System.Web;
using System.Data;
using System.Collections.Generic;

namespace QuanoRen.LinkModule.Bll
{
	public class In : DbObjectBase, IIn
    {
        #region Constructor
        public In(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        { }
        #endregion

        #region Execute Services
        /// <summary>
        /// Handle web service calls
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;

            // Only Delete and List are handled, and any other or missing operation ends in the
            // exception below. Delete returns null because result stays unset.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Delete")
            {
                string idStr = context.Request.QueryString["ID"];
                // ID holds IDs joined by '|'. For example "4||7" splits into "4", "" and "7": the
                // empty entry is skipped, and records 4 and 7 are deleted one at a time, each with
                // its own right check.
                string[] ids = idStr.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                        Delete(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "List")
            {
                string str = null;
                // An absent Page or PageSize stays -1 and is passed to the data layer unchanged. A
                // non-numeric value makes Convert.ToInt32 throw FormatException.
                int page = -1;
				str = context.Request.QueryString["Page"];
				if (str != null)
					page = Convert.ToInt32(str);
                int pageSize = -1;
				str = context.Request.QueryString["PageSize"];
				if (str != null)
					pageSize = Convert.ToInt32(str);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }
        #endregion

        #region IIn Members

        public int GetInnerIDFromGuid(Guid guid)
        {
            throw new NotSupportedException();
        }

        public Guid GetGuidFromInnerID(object id)
        {
            throw new NotSupportedException();
        }

        public Dictionary<string, object> Get(object id)
        {
            throw new NotSupportedException();
        }

        public Guid Add(Dictionary<string, object> item)
        {
            throw new NotSupportedException();
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            throw new NotSupportedException();
        }

        public void Delete(int id)
        {
            // The right is checked against Guid.Empty rather than the Guid of the record being
            // deleted.
            if (CheckRight)
                ValidateRight("Delete", Guid.Empty);

            Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
                ValidateRight("List", Guid.Empty);
                                 
            return Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        public DataTable HotList(int page, int pageSize, int day)
        {
            return Dal.HotList(page, pageSize, day);
        }

        #endregion

		private Dal.IIn Dal
		{
			get
			{
				// Casts the inherited DalBase to the interface this class needs. A data layer
				// object of another type throws InvalidCastException on first use.
				return (Dal.IIn)DalBase;
			}
		}
    }
}
