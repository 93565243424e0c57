/*
 * Passes Language records between HTTP requests and a data layer reached through the inherited
 * DalBase. ExecuteService reads Operation from the query string and form fields into dictionaries
 * keyed by P1998_3_* codes, then calls Add, Modify, Delete, List or GetInnerIDFromGuid. Each
 * public operation checks rights first when CheckRight is set. Empty page fields become
 * DBNull.Value before they are stored. Add, Modify and Delete also call SmartUpdate, which reads
 * the stored record and passes its page fields on to the inherited SmartUpdate overload.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.Bll
{
    /// <summary>
    /// The name key has the current Lang appended, so each language keeps its own name value, while
    /// the page fields are shared by all languages.
    /// </summary>
    public class Language : DbObjectBase, ILanguage
    {
        public Language(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        public override object ExecuteService(HttpContext context)
        {
            object returnObject = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                string valueStr = null;
                // Add always sets the name key, even when the form has no Name field, so a null
                // value reaches the data layer; Modify sets it only when the field is sent.
                values["P1998_3_24" + Lang] = context.Request.Form["Name"];
                valueStr = context.Request.Form["PageGenerate"];
                if (valueStr != null)
                    values["P1998_3_284"] = valueStr;
                valueStr = context.Request.Form["PageTemplate"];
                if (valueStr != null)
                    values["P1998_3_285"] = valueStr;
                valueStr = context.Request.Form["PageID"];
                if (valueStr != null)
                    values["P1998_3_286"] = valueStr;
                valueStr = context.Request.Form["PageExtension"];
                if (valueStr != null)
                    values["P1998_3_287"] = valueStr;

                returnObject = Add(values);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws on text that is not a
                // number.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> values = new Dictionary<string, object>();
                string valueStr = null;
                valueStr = context.Request.Form["Name"];
                if (valueStr != null)
                    values["P1998_3_24" + Lang] = valueStr;
                valueStr = context.Request.Form["PageGenerate"];
                if (valueStr != null)
                    values["P1998_3_284"] = valueStr;
                valueStr = context.Request.Form["PageTemplate"];
                if (valueStr != null)
                    values["P1998_3_285"] = valueStr;
                valueStr = context.Request.Form["PageID"];
                if (valueStr != null)
                    values["P1998_3_286"] = valueStr;
                valueStr = context.Request.Form["PageExtension"];
                if (valueStr != null)
                    values["P1998_3_287"] = valueStr;

                Modify(id, values);
            }
            else if (operation == "Delete")
            {
                string ids = context.Request.QueryString["ID"];
                // IDs are separated by '|' and empty entries are skipped: "3||7|" deletes 3 and
                // then 7. A missing ID makes Split throw before anything is deleted.
                string[] idArray = ids.Split('|');
                for (int i = 0; i < idArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idArray[i]))
                        Delete(Convert.ToInt32(idArray[i]));
                }
            }
            else if (operation == "List")
            {
                string valueStr = null;
                // Page and PageSize stay at -1 when absent, and the data layer's List receives
                // them as they are.
                int page = -1;
                valueStr = context.Request.QueryString["Page"];
                if (valueStr != null)
                    page = Convert.ToInt32(valueStr);
                int pageSize = -1;
                valueStr = context.Request.QueryString["PageSize"];
                if (valueStr != null)
                    pageSize = Convert.ToInt32(valueStr);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                returnObject = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The ID must be GUID text; a missing value or malformed text throws before the
                // data layer is called.
                System.Guid guid = new System.Guid(context.Request.QueryString["ID"]);
                returnObject = GetInnerIDFromGuid(guid);
            }
            else
                throw new Exception("lang_header_param");

            return returnObject;
        }

        /// <summary>
        /// Reads the stored record again, so the inherited SmartUpdate sees the saved page fields
        /// (P1998_3_286, 287, 284, 285) rather than the caller's dictionary, then calls it a second
        /// time with all nulls.
        /// </summary>
        public void SmartUpdate(object id)
        {
            // Rights checking on the data layer is switched off before the read; the public
            // callers have already checked rights at this level.
            Dal.CheckRight = false;
            Dictionary<string, object> values = Dal.Get(id);

            SmartUpdate("Language", values["P1998_3_286"], values["P1998_3_287"], values["P1998_3_284"], values["P1998_3_285"], false);

            SmartUpdate(null, null, null, null, null, null);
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
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }

        /// <summary>
        /// Fills in or normalises the GUID key P1998_3_21, turns empty page fields into
        /// DBNull.Value, stores the record and returns its GUID.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty GUID gets a new one. A GUID value is kept, and any other value is
            // parsed from its text, which throws on malformed input.
            if (!item.ContainsKey("P1998_3_21") || item["P1998_3_21"].ToString() == string.Empty)
            {
                item["P1998_3_21"] = Guid.NewGuid();
            }
            else if (!(item["P1998_3_21"] is System.Guid))
            {
                item["P1998_3_21"] = new System.Guid(item["P1998_3_21"].ToString());
            }
            // The casts require string values, as ExecuteService supplies; another value type
            // throws an InvalidCastException.
            if (item.ContainsKey("P1998_3_284"))
            {
                string pageGenerate = (string)item["P1998_3_284"];
                if (string.IsNullOrEmpty(pageGenerate))
                {
                    item["P1998_3_284"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_3_285"))
            {
                string pageTemplate = (string)item["P1998_3_285"];
                if (string.IsNullOrEmpty(pageTemplate))
                {
                    item["P1998_3_285"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_3_286"))
            {
                string pageID = (string)item["P1998_3_286"];
                if (string.IsNullOrEmpty(pageID))
                {
                    item["P1998_3_286"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_3_287"))
            {
                string pageExtension = (string)item["P1998_3_287"];
                if (string.IsNullOrEmpty(pageExtension))
                {
                    item["P1998_3_287"] = DBNull.Value;
                }
            }
            Dal.Add(item);
            // SmartUpdate runs only when a page ID key was supplied, including one just turned
            // into DBNull. It is given the GUID, not an inner ID, so Dal.Get must accept either.
            if (item.ContainsKey("P1998_3_286"))
            {
                SmartUpdate(item["P1998_3_21"]);
            }

            return (Guid)item["P1998_3_21"];

        }

        /// <summary>
        /// Normalises empty page fields to DBNull.Value in the caller's dictionary, stores the
        /// changes, then always runs SmartUpdate for the record.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1998_3_284"))
            {
                string pageGenerate = (string)changes["P1998_3_284"];
                if (string.IsNullOrEmpty(pageGenerate))
                {
                    changes["P1998_3_284"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_3_285"))
            {
                string pageTemplate = (string)changes["P1998_3_285"];
                if (string.IsNullOrEmpty(pageTemplate))
                {
                    changes["P1998_3_285"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_3_286"))
            {
                string pageID = (string)changes["P1998_3_286"];
                if (string.IsNullOrEmpty(pageID))
                {
                    changes["P1998_3_286"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_3_287"))
            {
                string pageExtension = (string)changes["P1998_3_287"];
                if (string.IsNullOrEmpty(pageExtension))
                {
                    changes["P1998_3_287"] = DBNull.Value;
                }
            }
            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            // SmartUpdate reads the record through Dal.Get, so it must run while the row still
            // exists, before Dal.Delete removes it.
            SmartUpdate(id);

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
        /// Unlike List, this does no right check before it queries the data layer.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Casts the shared DalBase to the data layer's language interface. The cast through object
        /// compiles whatever DalBase's static type is, and throws at run time if the object does
        /// not implement that interface.
        /// </summary>
        private QuanoRen.MovieModule.Dal.ILanguage Dal
        {
            get
            {
                return (QuanoRen.MovieModule.Dal.ILanguage)(object)DalBase;
            }
        }
    }
}
