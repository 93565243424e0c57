/*
 * Exposes feedback records over HTTP and through typed methods, each checking rights before
 * handing off to a data-access object. ExecuteService reads the "Operation" query value and maps
 * request fields onto a dictionary keyed by P1896_16_ codes. It then calls Add, Modify, Delete or
 * List, which run the same path as direct callers. Add fills in the record's Guid, the order Guid,
 * the current user's name and ID when a user is present, and a timestamp before storing. The Dal
 * property narrows the inherited DalBase to the feedback data interface, and every data call goes
 * through it.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Data;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.Bll
{
    /// <summary>
    /// Business-layer wrapper whose public methods call ValidateRight only when CheckRight is true,
    /// then forward to Dal.
    /// </summary>
    public class Feedback : DbObjectBase, IFeedback
    {
        public Feedback(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }
        /// <summary>
        /// Returns the new Guid for Add and a DataTable for List. Modify and Delete return null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;
            string methodName = context.Request.QueryString["Operation"];
            if (methodName == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                // The raw OrderID form string is stored here and converted to a Guid later by Add.
                item["P1896_16_301"] = context.Request.Form["OrderID"];
                item["P1896_16_302"] = context.Request.Form["Content"];
                returnValue = Add(item);
            }
            else if (methodName == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string val = null;
                val = context.Request.Form["Content"];
                // Content is only put into the changes when the form sends it, so an absent field
                // leaves that value as it was.
                if (val != null)
                {
                    changes["P1896_16_302"] = val;
                }
                Modify(id, changes);
            }
            else if (methodName == "Delete")
            {
                string id = context.Request.QueryString["ID"];
                // The ID value may hold several ids joined by '|'. For example "3|7|" splits into
                // "3", "7" and "", so records 3 and 7 are deleted and the empty piece is skipped.
                string[] ids = id.Split(new char[] { '|' });
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (methodName == "List")
            {
                string res = null;
                // Page and PageSize stay -1 when absent from the query, and that -1 is passed
                // through to List unchanged.
                int page = -1;
                res = context.Request.QueryString["Page"];
                if (res != null)
                {
                    page = Convert.ToInt32(res);
                }
                int pageSize = -1;
                res = context.Request.QueryString["PageSize"];
                if (res != null)
                {
                    pageSize = Convert.ToInt32(res);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                returnValue = List(page, pageSize, condition, sort);

            }
            else
            {
                // Any other or missing Operation value ends the request with this exception.
                throw new Exception("lang_header_param");
            }
            return returnValue;
        }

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
                // The integer id is first turned into the record's Guid so the right check is made
                // against that specific record.
                Guid groupId = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", groupId);
            }
            return Dal.Get(id);
        }
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            // A missing or empty P1896_16_299 gets a fresh Guid. A non-Guid value is parsed from
            // its string, and a string not in Guid format makes new Guid throw FormatException.
            if (!item.ContainsKey("P1896_16_299") || item["P1896_16_299"].ToString() == String.Empty)
            {
                item["P1896_16_299"] = Guid.NewGuid();
            }
            else if (!(item["P1896_16_299"] is Guid))
            {
                item["P1896_16_299"] = new Guid(item["P1896_16_299"].ToString());
            }
            // P1896_16_301 must be present; a string value is parsed into a Guid the same way.
            if (!(item["P1896_16_301"] is Guid))
            {
                item["P1896_16_301"] = new Guid(item["P1896_16_301"].ToString());
            }
            Dictionary<string, string> user = Manager.User;
            // Author fields are set only when Manager.User is non-null, and its "ID" entry must
            // parse as a Guid.
            if (user != null)
            {
                item["P1896_16_305"] = user["Name"];
                item["P1896_16_303"] = new Guid(user["ID"]);
            }
            // The timestamp is always overwritten here, whatever the caller supplied.
            item["P1896_16_306"] = DateTime.Now;
            Dal.Add(item);
            // The cast cannot fail, because the steps above leave a Guid under this key.
            return (Guid)item["P1896_16_299"];
        }
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid groupId = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", groupId);
            }
            Dal.Modify(id, changes);

        }
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid groupId = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", groupId);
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
        /// <summary>
        /// Casting DalBase throws InvalidCastException if it does not implement the feedback data
        /// interface.
        /// </summary>
        QuanoRen.ShopModule.Dal.IFeedback Dal
        {
            get { return (QuanoRen.ShopModule.Dal.IFeedback)DalBase; }
        }

    }
}
