/*
 * Serves language records to HTTP callers and applies business rules before handing them to the
 * data-access layer. ExecuteService reads the Operation query value and sends Add, Modify, Delete,
 * List and GetInnerIDFromGuid requests to the matching public methods, building field dictionaries
 * from form values. Those methods call ValidateRight when CheckRight is set, turn empty page
 * fields into DBNull and then pass the dictionary to the Dal object. Around each add, modify and
 * delete, the private SmartUpdate reads the stored page fields back and passes them to the
 * inherited SmartUpdate overload, so it must run while the record still exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.Bll
{
    public partial class Language : DbObjectBase, ILanguage
    {
        /// <summary>
        /// Passes the instance ID, language, rights flag and database name unchanged to
        /// DbObjectBase.
        /// </summary>
        public Language(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Only Add, List and GetInnerIDFromGuid produce a result, while Modify and Delete return
        /// null. Any other Operation value, or a missing one, throws an Exception with the message
        /// lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object o = null;
            string op = context.Request.QueryString["Operation"];

            if (op == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                // The name key ends with the current language, so each language keeps its own
                // name. The value is stored even when the form has no Name field, in which case it
                // is null.
                item["P1999_3_23" + Lang] = context.Request.Form["Name"];
                string str = null;

                // Optional page fields are copied only when the form sends them, so absent fields
                // never reach the dictionary and Add leaves them unset.
                str = context.Request.Form["PageGenerate"];

                if (str != null) item["P1999_3_422"] = str;
                str = context.Request.Form["PageTemplate"];

                if (str != null) item["P1999_3_423"] = str;
                str = context.Request.Form["PageID"];

                if (str != null) item["P1999_3_424"] = str;
                str = context.Request.Form["PageExtension"];

                if (str != null) item["P1999_3_425"] = str;

                o = Add(item);
            }
            else if (op == "Modify")
            {
                // ID must be numeric text: Convert.ToInt32 throws on other text and yields 0 for a
                // missing value.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();

                // Unlike Add, the name is written only when present, so a partial form changes
                // just the fields it sends.
                string str = context.Request.Form["Name"];

                if (str != null) item["P1999_3_23" + Lang] = str;

                str = context.Request.Form["PageGenerate"];

                if (str != null) item["P1999_3_422"] = str;

                str = context.Request.Form["PageTemplate"];

                if (str != null) item["P1999_3_423"] = str;

                str = context.Request.Form["PageID"];

                if (str != null) item["P1999_3_424"] = str;

                str = context.Request.Form["PageExtension"];

                if (str != null) item["P1999_3_425"] = str;

                Modify(id, item);
            }
            else if (op == "Delete")
            {
                string idstr = context.Request.QueryString["ID"];

                // ID holds inner IDs separated by '|'. For "3|7|" the parts are "3", "7" and "",
                // so Delete runs for 3 and 7 and the empty tail is skipped.
                string[] ids = idstr.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (op == "List")
            {
                string str = null;

                // -1 is forwarded to Dal.List whenever Page or PageSize is absent from the query.
                int page = -1;

                str = context.Request.QueryString["Page"];

                if (str != null) page = Convert.ToInt32(str);
                int pageSize = -1;

                str = context.Request.QueryString["PageSize"];

                if (str != null) pageSize = Convert.ToInt32(str);
                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                o = List(page, pageSize, condition, sort);
            }
            else if (op == "GetInnerIDFromGuid")
            {
                // The ID value must be GUID text, because the Guid constructor throws on any other
                // format.
                Guid guid = new Guid(context.Request.QueryString["ID"]);

                o = GetInnerIDFromGuid(guid);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return o;
        }

        /// <summary>
        /// Reads the saved record with rights checks switched off on the Dal. It then passes the
        /// record's PageID, PageExtension, PageGenerate and PageTemplate values, in that order, to
        /// the inherited SmartUpdate overload, followed by a second call with every argument null.
        /// </summary>
        private void SmartUpdate(object id)
        {
            Dal.CheckRight = false;

            Dictionary<string, object> sourceItem = Dal.Get(id);

            SmartUpdate("Language",
                sourceItem["P1999_3_424"],
                sourceItem["P1999_3_425"],
                sourceItem["P1999_3_422"],
                sourceItem["P1999_3_423"],
                false);

            SmartUpdate(null, null, null, null, null, null);
        }

        #region ILanguage interface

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
            // Rights are checked against the record's GUID, so the inner ID is resolved first.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                ValidateRight("Get", guid);
            }

            return Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                // A new record has no GUID yet, so the Add right is checked against Guid.Empty.
                ValidateRight("Add", Guid.Empty);
            }

            //GUID
            if (!item.ContainsKey("P1999_3_21") || item["P1999_3_21"].ToString() == string.Empty)
            {
                // A missing or empty GUID is replaced by a fresh one, and GUID text is parsed.
                // Either way the stored and returned value is a Guid, unless the text fails to
                // parse and the constructor throws.
                item["P1999_3_21"] = Guid.NewGuid();
            }
            else if (!(item["P1999_3_21"] is Guid))
            {
                item["P1999_3_21"] = new Guid(item["P1999_3_21"].ToString());
            }

            {
                //PageGenerate
                if (item.ContainsKey("P1999_3_422"))
                {
                    // The cast requires page values to be strings or null. Empty ones are stored
                    // as DBNull instead of "".
                    string str = (string)item["P1999_3_422"];

                    if (string.IsNullOrEmpty(str)) item["P1999_3_422"] = System.DBNull.Value;
                }

                //PageTemplate
                if (item.ContainsKey("P1999_3_423"))
                {
                    string str = (string)item["P1999_3_423"];

                    if (string.IsNullOrEmpty(str)) item["P1999_3_423"] = System.DBNull.Value;
                }

                //PageID
                if (item.ContainsKey("P1999_3_424"))
                {
                    string str = (string)item["P1999_3_424"];

                    if (string.IsNullOrEmpty(str)) item["P1999_3_424"] = System.DBNull.Value;
                }

                //PageExtension
                if (item.ContainsKey("P1999_3_425"))
                {
                    string str = (string)item["P1999_3_425"];

                    if (string.IsNullOrEmpty(str)) item["P1999_3_425"] = System.DBNull.Value;
                }
            }

            Dal.Add(item);

            //多语言
            if(item.ContainsKey("P1999_3_424"))
            {
                // SmartUpdate runs only when PageID was supplied. It comes after Dal.Add so the
                // new record can be read back, and it receives the GUID rather than an inner ID.
                SmartUpdate(item["P1999_3_21"]);
            }

            // Returns the stored GUID, whether it was generated here or given by the caller.
            return (Guid)item["P1999_3_21"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                ValidateRight("Modify", guid);
            }

            {
                //PageGenerate
                if (changes.ContainsKey("P1999_3_422"))
                {
                    // Applies the same empty-to-DBNull rule as Add, but only to the page fields
                    // present in changes.
                    string str = (string)changes["P1999_3_422"];

                    if (string.IsNullOrEmpty(str)) changes["P1999_3_422"] = System.DBNull.Value;
                }

                //PageTemplate
                if (changes.ContainsKey("P1999_3_423"))
                {
                    string str = (string)changes["P1999_3_423"];

                    if (string.IsNullOrEmpty(str)) changes["P1999_3_423"] = System.DBNull.Value;
                }

                //PageID
                if (changes.ContainsKey("P1999_3_424"))
                {
                    string str = (string)changes["P1999_3_424"];

                    if (string.IsNullOrEmpty(str)) changes["P1999_3_424"] = System.DBNull.Value;
                }

                //PageExtension
                if (changes.ContainsKey("P1999_3_425"))
                {
                    string str = (string)changes["P1999_3_425"];

                    if (string.IsNullOrEmpty(str)) changes["P1999_3_425"] = System.DBNull.Value;
                }
            }

            Dal.Modify(id, changes);

            //多语言
            {
                // Runs on every modify, whether or not page fields changed. It comes after
                // Dal.Modify so it reads the updated values.
                SmartUpdate(id);
            }
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                ValidateRight("Delete", guid);
            }

            // Must come before Dal.Delete, because SmartUpdate reads the record through Dal.Get.
            SmartUpdate(id);

            Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                // A listing is not tied to one record, so the right is checked against Guid.Empty.
                ValidateRight("List", Guid.Empty);
            }

            return Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            // No ValidateRight call is made here, whatever CheckRight is set to.
            return Dal.GetRecordCount(condition);
        }

        #endregion

        /// <summary>
        /// Treats the inherited DalBase as the language data-access interface. A DalBase of another
        /// type makes the cast throw InvalidCastException.
        /// </summary>
        private QuanoRen.MusicModule.Dal.ILanguage Dal
        {
            get { return (QuanoRen.MusicModule.Dal.ILanguage)DalBase; }
        }
    }
}
