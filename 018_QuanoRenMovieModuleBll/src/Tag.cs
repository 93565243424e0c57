/*
 * Turns web service requests for tag records into calls on a data-access object. ExecuteService
 * maps the Operation query value and the posted fields onto Add, Modify, Delete, List, the
 * hit-count calls or GetInnerIDFromGuid. Writes call ValidateRight first when CheckRight is set,
 * swap empty page-setting strings for DBNull.Value, and go through Dal. They then call
 * SmartUpdate, which rereads the row and passes its page keys to the base class. Hit counts go
 * straight to Dal with no rights check.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

using QuanoRen;
using System.Data.SqlClient;
using System.Xml.Serialization;
using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.Bll
{
    /// <summary>
    /// Instance id, language, rights flag and database go to DbObjectBase. Only the Name key
    /// carries the Lang suffix.
    /// </summary>
    public class Tag : DbObjectBase, ITag
    {
        public Tag(int instanceID,string lang, bool checkRight, string database)
            : base(instanceID,lang, checkRight, database)
        {
        }
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                // Only posted fields get a key. With Lang "en", Name goes to "P1998_14_182en",
                // while the four page keys stay plain.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;

                value = context.Request.Form["Name"];
                if (value != null) item["P1998_14_182" + Lang] = value;

                value = context.Request.Form["PageGenerate"];
                if (value != null) item["P1998_14_276"] = value;

                value = context.Request.Form["PageTemplate"];
                if (value != null) item["P1998_14_277"] = value;

                value = context.Request.Form["PageID"];
                if (value != null) item["P1998_14_278"] = value;

                value = context.Request.Form["PageExtension"];
                if (value != null) item["P1998_14_279"] = value;

                result = Add(item);

            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws on non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;

                value = context.Request.Form["Name"];
                if (value != null) changes["P1998_14_182" + Lang] = value;

                value = context.Request.Form["PageGenerate"];
                if (value != null) changes["P1998_14_276"] = value;

                value = context.Request.Form["PageTemplate"];
                if (value != null) changes["P1998_14_277"] = value;

                value = context.Request.Form["PageID"];
                if (value != null) changes["P1998_14_278"] = value;

                value = context.Request.Form["PageExtension"];
                if (value != null) changes["P1998_14_279"] = value;

                Modify(id, changes);

            }
            else if (operation == "Delete")
            {
                string idStr = context.Request.QueryString["ID"];
                
                // For "4||9|" only 4 and 9 are deleted, because empty segments are skipped. Each
                // id is deleted in its own call.
                string[] idArr = idStr.Split('|');
                for (int i = 0; i < idArr.Length; i++)
                {

                    if (!string.IsNullOrEmpty(idArr[i]))
                    {
                        Delete(Convert.ToInt32(idArr[i]));

                    }
                }

            }
            else if (operation == "List")
            {
                string value = null;

                // When Page or PageSize is absent, List receives -1.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null) page = Convert.ToInt32(value);

                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null) pageSize = Convert.ToInt32(value);

                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                result = List(page, pageSize, condition, sort);

            }
            else if (operation == "IncrementHitCount")
            {
                // Neither hit-count operation checks rights before calling Dal.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementHitCount(id);

            }
            else if (operation == "GetHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Returns at once rather than setting result.
                return GetHitCount(id);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on null or badly formed text.
                Guid guid = new Guid(context.Request.QueryString["ID"]);

                result = GetInnerIDFromGuid(guid);

            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;

        }

        /// <summary>
        /// justObject is forwarded as the first base call's last argument, and every call shown
        /// passes false. The row is read with Dal.CheckRight set to false, and the flag is not
        /// restored. The PageID, PageExtension, PageGenerate and PageTemplate values (keys _278,
        /// _279, _276, _277) go to the base class, followed by an all-null call.
        /// </summary>
        private void SmartUpdate(object id,bool justObject)
        {
            Dal.CheckRight = false;
            Dictionary<string, object> item = Dal.Get(id);
            base.SmartUpdate("Tag", item["P1998_14_278"], item["P1998_14_279"], item["P1998_14_276"], item["P1998_14_277"],justObject);
            base.SmartUpdate(null, null, null, null, null,null);
        }

        #region ITag Members

        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// When CheckRight is set, the inner id is mapped to its Guid for ValidateRight.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid guid=Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }


            return Dal.Get(id);
        }

        /// <summary>
        /// Rights are checked against Guid.Empty because the record has no Guid yet. Returns the
        /// Guid stored under P1998_14_180.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty key gets a fresh Guid, and other non-Guid values are parsed. This
            // happens before Dal.Add so that the stored row and the returned Guid match.
            if (!item.ContainsKey("P1998_14_180")||item["P1998_14_180"].ToString() == string.Empty)
            {
                item["P1998_14_180"] = Guid.NewGuid();
            }
            else if (!(item["P1998_14_180"] is Guid))
            {
                item["P1998_14_180"] = new Guid(item["P1998_14_180"].ToString());
            }
            


            // Only the four page keys are converted to DBNull.Value when empty. The Name key keeps
            // an empty string.
            if (item.ContainsKey("P1998_14_276"))
            {
                string temp=(string)item["P1998_14_276"];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_14_276"] = DBNull.Value;
                }            
            }
            if (item.ContainsKey("P1998_14_277"))
            {
                string temp=(string)item["P1998_14_277"];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_14_277"] = DBNull.Value;
                }            
            }
            if (item.ContainsKey("P1998_14_278"))
            {
                string temp=(string)item["P1998_14_278"];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_14_278"] = DBNull.Value;
                }            
            }
            if (item.ContainsKey("P1998_14_279"))
            {
                string temp=(string)item["P1998_14_279"];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_14_279"] = DBNull.Value;
                }            
            }

            Dal.Add(item);

            // Runs only when the PageID key is present, and is passed the Guid rather than an
            // inner id.
            if (item.ContainsKey("P1998_14_278"))
            {
                SmartUpdate(item["P1998_14_180"],false);
            }


            return (Guid)item["P1998_14_180"];
        }

        /// <summary>
        /// Follows the same empty-to-DBNull rule as Add for the four page keys.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }


            if (changes.ContainsKey("P1998_14_276"))
            {
                string temp=(string)changes["P1998_14_276"];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_14_276"] = DBNull.Value;
                }            
            }
            if (changes.ContainsKey("P1998_14_277"))
            {
                string temp=(string)changes["P1998_14_277"];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_14_277"] = DBNull.Value;
                }            
            }
            if (changes.ContainsKey("P1998_14_278"))
            {
                string temp=(string)changes["P1998_14_278"];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_14_278"] = DBNull.Value;
                }            
            }
            if (changes.ContainsKey("P1998_14_279"))
            {
                string temp=(string)changes["P1998_14_279"];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_14_279"] = DBNull.Value;
                }            
            }
            Dal.Modify(id, changes);

            
            
        // Runs after Dal.Modify so that the updated page values are read. It runs on every Modify.
        SmartUpdate(id,false);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Must run before Dal.Delete, because SmartUpdate reads the row through Dal.Get.
            SmartUpdate(id,false);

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

        /// <summary>
        /// Unlike List, this makes no rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        #endregion
        /// <summary>
        /// Casts DalBase to this module's tag interface on each access. The cast throws
        /// InvalidCastException if DalBase is of another type.
        /// </summary>
        private QuanoRen.MovieModule.Dal.ITag Dal
        {
            get
            {
                return (QuanoRen.MovieModule.Dal.ITag)DalBase;
            }
        }
        #region ITag Members


        /// <summary>
        /// Calls Dal directly without checking CheckRight.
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
