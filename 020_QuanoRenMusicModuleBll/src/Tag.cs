/*
 * Manages tag records. ExecuteService maps the Operation query value and form fields to Add,
 * Modify, Delete, List, the hit counter and GUID lookup. When CheckRight is on, Add, Modify and
 * Delete run ValidateRight, write through the Dal data object and refresh the tag's generated page
 * with SmartUpdate; Add refreshes only when a page ID key was given. Page fields sent empty become
 * DBNull before storing. Person records refresh the Tag page type as well, from their own
 * '|'-joined tag lists.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Data;
namespace QuanoRen.MusicModule.Bll
{
    public class Tag : DbObjectBase, ITag
    {
        #region Constructors
        public Tag(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) { }
        #endregion

        #region IObject Members
        /// <summary>
        /// Unknown or missing Operation values throw with the text lang_header_param. Only Add,
        /// List, GetHitCount and GetInnerIDFromGuid set a result.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string name = null;
                // Only present fields are copied, and the Name key gets Lang appended.
                name = context.Request.Form["Name"];
                if (name != null)
                    item["P1999_15_233" + this.Lang] = name;
                name = context.Request.Form["PageGenerate"];
                if (name != null)
                    item["P1999_15_414"] = name;
                name = context.Request.Form["PageTemplate"];
                if (name != null)
                    item["P1999_15_415"] = name;
                name = context.Request.Form["PageID"];
                if (name != null)
                    item["P1999_15_416"] = name;
                name = context.Request.Form["PageExtension"];
                if (name != null)
                    item["P1999_15_417"] = name;

                result = this.Add(item);
                
                
            }
            else if (operation == "Modify")
            {
                // The inner ID comes from the query and the values from the form, so absent fields
                // stay unchanged.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
                string name = null;
                name = context.Request.Form["Name"];
                if (name != null)
                    item["P1999_15_233" + this.Lang] = name;
                name = context.Request.Form["PageGenerate"];
                if (name != null)
                    item["P1999_15_414"] = name;
                name = context.Request.Form["PageTemplate"];
                if (name != null)
                    item["P1999_15_415"] = name;
                name = context.Request.Form["PageID"];
                if (name != null)
                    item["P1999_15_416"] = name;
                name = context.Request.Form["PageExtension"];
                if (name != null)
                    item["P1999_15_417"] = name;
                this.Modify(id, item);
                
            }
            else if (operation == "Delete")
            {
                // Same '|' batch as in Person: empty entries are skipped, and each ID gets its own
                // right check and page refresh.
                string ids = context.Request.QueryString["ID"];
                string[] idarr = ids.Split('|');
                for (int i = 0; i < idarr.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idarr[i]))
                        this.Delete(Convert.ToInt32(idarr[i]));
                }
                
            }
            else if (operation == "List")
            {
                string page = null;
                // -1 stands for a missing Page or PageSize.
                int pageInt = -1;
                page = context.Request.QueryString["Page"];
                if (page != null) pageInt = Convert.ToInt32(page);
                int pageSize = -1;
                page = context.Request.QueryString["PageSize"];
                if (page != null) pageSize = Convert.ToInt32(page);

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = this.List(pageInt, pageSize, condition, sort);
                
            }
            else if (operation == "IncrementHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementHitCount(id);
            }
            else if (operation == "GetHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = this.GetHitCount(id);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else throw new Exception("lang_header_param");
            return result;
        }
        #endregion
        #region Smart Update User
        /// <summary>
        /// Reads the tag back by inner ID or GUID and passes its page ID, extension, generate and
        /// template values to the base method, then makes the closing all-null call. The data
        /// object's CheckRight flag is turned off first and stays off.
        /// </summary>
        private void SmartUpdate(object id, bool justObject)
        {
            Dal.CheckRight = false;
            Dictionary<string, object> itemDict = this.Dal.Get(id);
            base.SmartUpdate("Tag", itemDict["P1999_15_416"], itemDict["P1999_15_417"], itemDict["P1999_15_414"], itemDict["P1999_15_415"], justObject);
            base.SmartUpdate(null, null, null, null, null, null);
            
        }
        #endregion

        #region ITag Members
        public int GetInnerIDFromGuid(Guid guid)
        {
            int result = this.Dal.GetInnerIDFromGuid(guid);
            return result;
        }
        public Guid GetGuidFromInnerID(object id)
        {
            Guid guid = this.Dal.GetGuidFromInnerID(id);
            return guid;
        }
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            Dictionary<string, object> result = this.Dal.Get(id);
            return result;
        }
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
                this.ValidateRight("Add", Guid.Empty);
            // A missing or empty GUID key gets a new GUID and GUID text is parsed, so the return
            // cast finds a Guid.
            if (!item.ContainsKey("P1999_15_231") || item["P1999_15_231"].ToString() == string.Empty)
                item["P1999_15_231"] = Guid.NewGuid();
            else if (!(item["P1999_15_231"] is Guid))
                item["P1999_15_231"] = new Guid(item["P1999_15_231"].ToString());
            // Page fields sent empty become DBNull. Values must be strings or the cast throws
            // InvalidCastException.
            if(item.ContainsKey("P1999_15_414"))
            {
               string page418 = (string)item["P1999_15_414"];
               if(string.IsNullOrEmpty(page418))
                  item["P1999_15_414"] = System.DBNull.Value;
            }
            if(item.ContainsKey("P1999_15_415"))
            {
               string page419 = (string)item["P1999_15_415"];
               if(string.IsNullOrEmpty(page419))
                  item["P1999_15_415"] = System.DBNull.Value;
            }
            if(item.ContainsKey("P1999_15_416"))
            {
               string page420 = (string)item["P1999_15_416"];
               if(string.IsNullOrEmpty(page420))
                  item["P1999_15_416"] = System.DBNull.Value;
            }
            if(item.ContainsKey("P1999_15_417"))
            {
               string page421 = (string)item["P1999_15_417"];
               if(string.IsNullOrEmpty(page421))
                  item["P1999_15_417"] = System.DBNull.Value;
            }
            this.Dal.Add(item);
            // Refreshes only when the page ID key was given, even as DBNull, and reads the new
            // record by its GUID.
            if (item.ContainsKey("P1999_15_416"))
                SmartUpdate(item["P1999_15_231"], false);
            return (Guid)item["P1999_15_231"];

        }
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            // Same DBNull conversion as Add; unlike Add, the GUID key is neither created nor
            // parsed here.
            if(changes.ContainsKey("P1999_15_414"))
            {
               string page418 = (string)changes["P1999_15_414"];
               if(string.IsNullOrEmpty(page418))
                  changes["P1999_15_414"] = System.DBNull.Value;
            }
            if(changes.ContainsKey("P1999_15_415"))
            {
               string page419 = (string)changes["P1999_15_415"];
               if(string.IsNullOrEmpty(page419))
                  changes["P1999_15_415"] = System.DBNull.Value;
            }
            if(changes.ContainsKey("P1999_15_416"))
            {
               string page420 = (string)changes["P1999_15_416"];
               if(string.IsNullOrEmpty(page420))
                  changes["P1999_15_416"] = System.DBNull.Value;
            }
            if(changes.ContainsKey("P1999_15_417"))
            {
               string page421 = (string)changes["P1999_15_417"];
               if(string.IsNullOrEmpty(page421))
                  changes["P1999_15_417"] = System.DBNull.Value;
            }
            this.Dal.Modify(id, changes);
            // Runs after the write, so the refresh sees the new values.
            SmartUpdate(id, false);
            
        }
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            // The refresh comes before the delete because SmartUpdate reads the record back.
            SmartUpdate(id, false);
            this.Dal.Delete(id);
            
        }
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
                this.ValidateRight("List", Guid.Empty);
            DataTable result = this.Dal.List(page, pageSize,condition,sort);
            return result;
        }
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }
        /// <summary>
        /// The counter goes straight to Dal, with no right check and no page refresh.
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

        /// <summary>
        /// Typed view of the base class's DalBase.
        /// </summary>
        private Dal.ITag Dal
        {
            get { return (Dal.ITag)base.DalBase; }
        }
    }
}
