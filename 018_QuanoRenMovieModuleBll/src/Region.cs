/*
 * Manages region records, which link into a tree through their ParentID field and carry the page
 * settings PageGenerate, PageTemplate, PageID and PageExtension. ExecuteService maps the Operation
 * query value to Add, Modify, Delete, Move, List or GetInnerIDFromGuid. It copies the form fields
 * that are present into a dictionary keyed by column name, and the Name key is suffixed with the
 * current Lang. Each method checks rights when CheckRight is set, turns empty parent and page
 * values into DBNull, and calls the data layer. The private SmartUpdate runs after Add (when
 * PageID was supplied), after Modify and Move, and before Delete. It walks from the affected
 * region up through its parents and hands each region's page settings to the base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using QuanoRen;
using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.Bll
{
    public class Region : DbObjectBase, IRegion
    {
        public Region(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Only Add, List and GetInnerIDFromGuid set a result; the other operations return null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                // The Name key is the base key with Lang appended, so a request writes the name
                // only under the current language's key.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string temp = null;

                //Field: Name[1998 2 17]
                temp = context.Request.Form["Name"];
                if (temp != null)
                {
                    item["P1998_2_17" + Lang] = temp;
                }
                //Field: ParentID[1998 2 16]
                temp = context.Request.Form["ParentID"];
                if (temp != null)
                {
                    item["P1998_2_16"] = temp;
                }
                //Field: PageGenerate[1998 2 288]
                temp = context.Request.Form["PageGenerate"];
                if (temp != null)
                {
                    item["P1998_2_288"] = temp;
                }
                //Field: PageTemplate[1998 2 289]
                temp = context.Request.Form["PageTemplate"];
                if (temp != null)
                {
                    item["P1998_2_289"] = temp;
                }
                //Field: PageID[1998 2 290]
                temp = context.Request.Form["PageID"];
                if (temp != null)
                {
                    item["P1998_2_290"] = temp;
                }
                //Field: PageExtension[1998 2 291]
                temp = context.Request.Form["PageExtension"];
                if (temp != null)
                {
                    item["P1998_2_291"] = temp;
                }
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // Fields missing from the form are left out of changes. Convert.ToInt32 turns a
                // missing ID into 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string temp = null;

                //Field: Name[1998 2 17]
                temp = context.Request.Form["Name"];
                if (temp != null)
                {
                    changes["P1998_2_17" + Lang] = temp;
                }
                //Field: ParentID[1998 2 16]
                temp = context.Request.Form["ParentID"];
                if (temp != null)
                {
                    changes["P1998_2_16"] = temp;
                }
                //Field: PageGenerate[1998 2 288]
                temp = context.Request.Form["PageGenerate"];
                if (temp != null)
                {
                    changes["P1998_2_288"] = temp;
                }
                //Field: PageTemplate[1998 2 289]
                temp = context.Request.Form["PageTemplate"];
                if (temp != null)
                {
                    changes["P1998_2_289"] = temp;
                }
                //Field: PageID[1998 2 290]
                temp = context.Request.Form["PageID"];
                if (temp != null)
                {
                    changes["P1998_2_290"] = temp;
                }
                //Field: PageExtension[1998 2 291]
                temp = context.Request.Form["PageExtension"];
                if (temp != null)
                {
                    changes["P1998_2_291"] = temp;
                }
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // Delete takes a single inner id here, not a '|'-separated list.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (operation == "Move")
            {
                // From and To are inner ids handed to Move. Afterwards SmartUpdate runs for the
                // region at From only.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (operation == "List")
            {
                string temp = null;
                // Page and PageSize default to -1 when absent. Condition and Sort pass through
                // unchanged.
                int p = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null)
                {
                    p = Convert.ToInt32(temp);
                }
                int ps = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null)
                {
                    ps = Convert.ToInt32(temp);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(p, ps, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // ID must be Guid text here, because this operation converts a Guid into the inner
                // integer id. A malformed value throws FormatException and a missing one throws
                // ArgumentNullException.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else
            {
                //should never get here
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// Starts at id and follows ParentID until a region's parent equals Guid.Empty, passing
        /// each region's page settings to base.SmartUpdate. For example, a city under a province
        /// under a root sends the city, then the province, then the root. The call with all-null
        /// arguments comes once the chain is done. Dal.CheckRight is set to false first, so reading
        /// the ancestors is not rights-checked.
        /// </summary>
        private void SmartUpdate(object id)
        {
            this.Dal.CheckRight = false;
            Dictionary<string, object> item = this.Dal.Get(id);
            base.SmartUpdate("Region", item["P1998_2_290"], item["P1998_2_291"], item["P1998_2_288"], item["P1998_2_289"], false);
            while (!Object.Equals(item["P1998_2_16"], Guid.Empty))
            {
                item = this.Dal.Get((Guid)item["P1998_2_16"]);
                base.SmartUpdate("Region", item["P1998_2_290"], item["P1998_2_291"], item["P1998_2_288"], item["P1998_2_289"], false);
            }
            base.SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// Typed view of DalBase, used for every data call here, including SmartUpdate's reads.
        /// </summary>
        private QuanoRen.MovieModule.Dal.IRegion Dal
        {
            get
            {
                return (QuanoRen.MovieModule.Dal.IRegion)this.DalBase;
            }
        }

        #region IRegion Members

        /// <summary>
        /// Id conversions go straight to the data layer without a rights check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// With CheckRight set, passes the record's Guid, looked up from id, to ValidateRight for
        /// "Get".
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid creatorID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", creatorID);
            }
            return this.Dal.Get(id);
        }

        /// <summary>
        /// Converts item in place and returns the Guid stored under P1998_2_14, generating a new
        /// one when the key is missing or empty.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            //处理ID
            if (!item.ContainsKey("P1998_2_14") || item["P1998_2_14"].ToString() == String.Empty)
            {
                item["P1998_2_14"] = Guid.NewGuid();
            }
            else if (!(item["P1998_2_14"] is Guid))
            {
                item["P1998_2_14"] = new Guid(item["P1998_2_14"].ToString());
            }
            //处理所有的ID RelationField类型为global的将视为Guid，其它为int。
            if (item.ContainsKey("P1998_2_16"))
            {
                // An empty ParentID or Guid.Empty text becomes DBNull; any other value must parse
                // as a Guid.
                string tempstring = item["P1998_2_16"].ToString();
                if (tempstring != String.Empty && tempstring != Guid.Empty.ToString())
                {
                    item["P1998_2_16"] = new Guid((string)tempstring);
                }
                else
                {
                    item["P1998_2_16"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_2_288"))
            {
                // Each page field is cast to string, so callers must supply strings. Null or empty
                // becomes DBNull, and other values are kept as given.
                string tempPageGenerate = (string)item["P1998_2_288"];
                if (string.IsNullOrEmpty(tempPageGenerate))
                {
                    item["P1998_2_288"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_2_289"))
            {
                string tempPageTemplate = (string)item["P1998_2_289"];
                if (string.IsNullOrEmpty(tempPageTemplate))
                {
                    item["P1998_2_289"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_2_290"))
            {
                string tempPageID = (string)item["P1998_2_290"];
                if (string.IsNullOrEmpty(tempPageID))
                {
                    item["P1998_2_290"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_2_291"))
            {
                string tempPageExtension = (string)item["P1998_2_291"];
                if (string.IsNullOrEmpty(tempPageExtension))
                {
                    item["P1998_2_291"] = DBNull.Value;
                }
            }
            // SmartUpdate has to follow the insert because it reads the new row back by its Guid.
            this.Dal.Add(item);
            // PageID only needs to be present as a key, even if it was just turned into DBNull.
            // Through ExecuteService, that means the form sent a PageID field.
            if (item.ContainsKey("P1998_2_290"))
            {
                SmartUpdate(item["P1998_2_14"]);
            }
            return (Guid)item["P1998_2_14"];
        }

        /// <summary>
        /// Applies the same ParentID and page-field rules as Add, but only to keys present in
        /// changes.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid creatorID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", creatorID);
            }
            //处理所有的ID RelationField类型为global的将视为Guid，其它为int。
            if (changes.ContainsKey("P1998_2_16"))
            {
                string tempstring = changes["P1998_2_16"].ToString();
                if (tempstring != String.Empty && tempstring != Guid.Empty.ToString())
                {
                    changes["P1998_2_16"] = new Guid((string)tempstring);
                }
                else
                {
                    changes["P1998_2_16"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_2_288"))
            {
                string tempPageGenerate = (string)changes["P1998_2_288"];
                if (string.IsNullOrEmpty(tempPageGenerate))
                {
                    changes["P1998_2_288"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_2_289"))
            {
                string tempPageTemplate = (string)changes["P1998_2_289"];
                if (string.IsNullOrEmpty(tempPageTemplate))
                {
                    changes["P1998_2_289"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_2_290"))
            {
                string tempPageID = (string)changes["P1998_2_290"];
                if (string.IsNullOrEmpty(tempPageID))
                {
                    changes["P1998_2_290"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_2_291"))
            {
                string tempPageExtension = (string)changes["P1998_2_291"];
                if (string.IsNullOrEmpty(tempPageExtension))
                {
                    changes["P1998_2_291"] = DBNull.Value;
                }
            }
            // SmartUpdate follows the write so that it reads the updated ParentID and page
            // settings. It runs on every Modify, whatever fields changed.
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// SmartUpdate runs before the delete because it must read the row and its ancestors while
        /// the row still exists.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid creatorID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", creatorID);
            }
            SmartUpdate(id);
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Checks the "Move" right against Guid.Empty instead of a record Guid. SmartUpdate then
        /// runs for the region at from only, not for to.
        /// </summary>
        public void Move(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }
            this.Dal.Move(from, to);
            SmartUpdate(from);
        }

        /// <summary>
        /// Validates "List" with Guid.Empty, then passes paging, condition and sort straight
        /// through.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }
        
        /// <summary>
        /// Counts rows with no rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        #endregion
    }
}
