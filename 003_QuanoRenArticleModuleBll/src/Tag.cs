/*
 * Handles tag records for an article module instance. ExecuteService reads Operation and the form
 * values into dictionaries and routes them to Add, Modify, Delete, List, the hit-count methods and
 * GetInnerIDFromGuid. The IDbObject methods call ValidateRight when CheckRight is set and then
 * call the data layer. Add and Modify store empty strings in the page fields P2194_5_106 to
 * P2194_5_109 as DBNull. After a record is added or modified, and before it is deleted, the
 * private SmartUpdate reads the stored page fields and passes them to the base class's
 * SmartUpdate.
 */
using System;
using System.Data;
using System.Collections.Generic;
using QuanoRen;
using QuanoRen.ArticleModule.Dal;


namespace QuanoRen.ArticleModule.Bll
{
    public class Tag : DbObjectBase, ITag
    {
        /// <summary>
        /// Typed view of DalBase, used for the hit-count calls and by SmartUpdate.
        /// </summary>
        QuanoRen.ArticleModule.Dal.ITag Dal
        {
            get { return (QuanoRen.ArticleModule.Dal.ITag)DalBase; }
        }

        public Tag(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #region IBasic Members

        /// <summary>
        /// Dispatches on the Operation query value; a missing or unknown value throws an exception
        /// with the message lang_header_param. Only Add, List, GetHitCount and GetInnerIDFromGuid
        /// return a value; the other operations return null.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object returnValue = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                string value = null;
                value = context.Request.Form["Name"];
                // The name key has the current Lang appended; absent form fields are left out of
                // the dictionary.
                if (value != null)
                    item["P2194_5_68" + Lang] = value;
                // The page fields are copied as raw strings, and Add or Modify later turn empty
                // ones into DBNull.
                value = context.Request.Form["PageGenerate"];
                if (value != null)
                    item["P2194_5_106"] = value;
                value = context.Request.Form["PageTemplate"];
                if (value != null)
                    item["P2194_5_107"] = value;
                value = context.Request.Form["PageID"];
                if (value != null)
                    item["P2194_5_108"] = value;
                value = context.Request.Form["PageExtension"];
                if (value != null)
                    item["P2194_5_109"] = value;


                returnValue = Add(item);
            }
            else if (operation == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string value = null;
                value = context.Request.Form["Name"];
                if (value != null)
                    changes["P2194_5_68" + Lang] = value;
                value = context.Request.Form["PageGenerate"];
                if (value != null)
                    changes["P2194_5_106"] = value;
                value = context.Request.Form["PageTemplate"];
                if (value != null)
                    changes["P2194_5_107"] = value;
                value = context.Request.Form["PageID"];
                if (value != null)
                    changes["P2194_5_108"] = value;
                value = context.Request.Form["PageExtension"];
                if (value != null)
                    changes["P2194_5_109"] = value;


                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string idString = context.Request.QueryString["ID"];
                // ID may hold several IDs joined by '|', and empty entries are skipped. For
                // example, "4||9" deletes 4 and 9, each through Delete with its own rights check.
                string[] ids = idString.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;
                // Page and PageSize stay -1 when they are absent and are passed on unchanged.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                    page = Convert.ToInt32(value);

                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                    pageSize = Convert.ToInt32(value);

                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                returnValue = List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementHitCount")
            {
                // Convert.ToInt32 gives 0 for a missing ID and throws on text that is not a
                // number.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                IncrementHitCount(id);
            }
            else if (operation == "GetHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                returnValue = GetHitCount(id);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // Here ID must be a Guid string; new Guid throws on a missing or badly formed
                // value.
                Guid guid = new Guid(context.Request.QueryString["ID"]);

                returnValue = GetInnerIDFromGuid(guid);
            }
            else
                throw new Exception("lang_header_param");

            return returnValue;
        }

        /// <summary>
        /// Reads the record with rights checking turned off on the DAL, and the flag stays false on
        /// that DAL object afterwards. The first base call passes "Tag" and the page fields in the
        /// order P2194_5_108, P2194_5_109, P2194_5_106, P2194_5_107; the second passes null for
        /// every argument. The id is an integer, except from Add, which passes the record's Guid.
        /// Every caller in this class passes false for justObject.
        /// </summary>
        private void SmartUpdate(object id, bool justObject)
        {
            Dal.CheckRight = false;
            Dictionary<string, object> item = Dal.Get(id);
            base.SmartUpdate("Tag", item["P2194_5_108"], item["P2194_5_109"], item["P2194_5_106"], item["P2194_5_107"], justObject);
            base.SmartUpdate(null, null, null, null, null, null);
        }

        #endregion

        #region IDbObject Members

        public int GetInnerIDFromGuid(Guid guid)
        {
            return DalBase.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id)
        {
            return DalBase.GetGuidFromInnerID(id);
        }
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid guid = DalBase.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return DalBase.Get(id);
        }
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
                ValidateRight("Add", Guid.Empty);

            // Makes sure P2194_5_66 holds a Guid: a missing or empty value gets a new one, a value
            // of another type is parsed, and an existing Guid is kept.
            if (!item.ContainsKey("P2194_5_66") || item["P2194_5_66"].ToString() == string.Empty)
                item["P2194_5_66"] = Guid.NewGuid();
            else
                if (!(item["P2194_5_66"] is Guid))
                    item["P2194_5_66"] = new Guid(item["P2194_5_66"].ToString());
            // Empty page fields are stored as DBNull.Value rather than an empty string; for
            // example, a PageID of "" becomes DBNull. These values must be strings, because the
            // cast throws otherwise.
            if(item.ContainsKey("P2194_5_106"))
            {
                string payload = (string)item["P2194_5_106"];
                if(string.IsNullOrEmpty(payload)){
                    item["P2194_5_106"] = DBNull.Value;
                }
            }
            if(item.ContainsKey("P2194_5_107"))
            {
                string payload = (string)item["P2194_5_107"];
                if(string.IsNullOrEmpty(payload)){
                    item["P2194_5_107"] = DBNull.Value;
                }
            }
            if(item.ContainsKey("P2194_5_108"))
            {
                string payload = (string)item["P2194_5_108"];
                if(string.IsNullOrEmpty(payload)){
                    item["P2194_5_108"] = DBNull.Value;
                }
            }
            if(item.ContainsKey("P2194_5_109"))
            {
                string payload = (string)item["P2194_5_109"];
                if(string.IsNullOrEmpty(payload)){
                    item["P2194_5_109"] = DBNull.Value;
                }
            }
            DalBase.Add(item);
            // SmartUpdate runs only when P2194_5_108 was supplied, even if it was just turned into
            // DBNull. It looks the record up by its Guid, because the new integer id is not known
            // here.
            if (item.ContainsKey("P2194_5_108"))
            {
                SmartUpdate(item["P2194_5_66"], false);
            }
            return (Guid)item["P2194_5_66"];
        }
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = DalBase.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // Applies the same empty-to-DBNull rule as Add, but only to fields present in changes.
            if(changes.ContainsKey("P2194_5_106"))
            {
                string payload = (string)changes["P2194_5_106"];
                if(string.IsNullOrEmpty(payload)){
                    changes["P2194_5_106"] = DBNull.Value;
                }
            }
            if(changes.ContainsKey("P2194_5_107"))
            {
                string payload = (string)changes["P2194_5_107"];
                if(string.IsNullOrEmpty(payload)){
                    changes["P2194_5_107"] = DBNull.Value;
                }
            }
            if(changes.ContainsKey("P2194_5_108"))
            {
                string payload = (string)changes["P2194_5_108"];
                if(string.IsNullOrEmpty(payload)){
                    changes["P2194_5_108"] = DBNull.Value;
                }
            }
            if(changes.ContainsKey("P2194_5_109"))
            {
                string payload = (string)changes["P2194_5_109"];
                if(string.IsNullOrEmpty(payload)){
                    changes["P2194_5_109"] = DBNull.Value;
                }
            }
            DalBase.Modify(id, changes);
            // SmartUpdate runs after every Modify and reads the stored record, so it sees the
            // updated page fields.
            SmartUpdate(id, false);
        }
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = DalBase.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // SmartUpdate must run before the row is deleted, because it reads the record's page
            // fields.
            SmartUpdate(id, false);

            DalBase.Delete(id);
        }
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
                ValidateRight("List", Guid.Empty);

            return DalBase.List(page, pageSize, condition, sort);
        }
        /// <summary>
        /// Counts records without a ValidateRight step.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return DalBase.GetRecordCount(condition);
        }

        #endregion

        #region ITag Members

        /// <summary>
        /// Both hit-count methods call the data layer directly, with no ValidateRight step.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Dal.IncrementHitCount(id);
        }
        public int GetHitCount(int id)
        {
            return Dal.GetHitCount(id);
        }

        #endregion
    }
}
