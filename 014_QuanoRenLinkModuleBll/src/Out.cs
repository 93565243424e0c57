/*
 * Handles service requests for Out records. ExecuteService reads Operation from the query string
 * and dispatches to Delete or List. Those two methods check rights through the base class when
 * CheckRight is set, then pass the work to the data layer. GetRecordCount and HotList go straight
 * to the data layer with no rights check.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;

namespace QuanoRen.LinkModule.Bll
{
    public class Out : QuanoRen.DbObjectBase, IOut
    {
        public Out(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        { 
        }

        /// <summary>
        /// Returns the DataTable from List, or null after a Delete. Any other Operation value,
        /// including a missing one, throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object retVal = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Delete")
            {
                string ids = context.Request.QueryString["ID"];
                // IDs are separated by '|' and empty pieces are skipped, so "3||7|" deletes
                // records 3 and 7. A non-numeric piece makes Convert.ToInt32 throw partway, and
                // deletes already made stay done.
                string[] strIDs = ids.Split('|');
                for (int i = 0; i < strIDs.Length; i++)
                {
                    if (!String.IsNullOrEmpty(strIDs[i]))
                    {
                        Delete(Convert.ToInt32(strIDs[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string variant = null;
                // -1 is passed on when Page or PageSize is absent from the query string.
                int page = -1;
                variant = context.Request.QueryString["Page"];
                if (variant != null)
                {
                    page = Convert.ToInt32(variant);
                }
                int pageSize = -1;
                variant = context.Request.QueryString["PageSize"];
                if (variant != null)
                {
                    pageSize = Convert.ToInt32(variant);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                retVal = List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return retVal;
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                ValidateRight("Delete", Guid.Empty);
            }
            Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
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

        /// <summary>
        /// Casts the base class's DalBase to this module's Out data interface, throwing
        /// InvalidCastException if DalBase holds another type.
        /// </summary>
        private QuanoRen.LinkModule.Dal.IOut Dal
        {
            get { return (QuanoRen.LinkModule.Dal.IOut)DalBase; }
        }
    }
}
