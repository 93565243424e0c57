/*
 * Manages tag records, each holding a name whose key depends on the language plus four Page*
 * fields. ExecuteService maps request fields to P1894_15_* keys and calls Add, Modify, Delete,
 * List, the hit-count methods or the Guid lookup. Add and Modify turn empty Page* values into
 * DBNull. Add, Modify and Delete call the private SmartUpdate around the data-layer write.
 * SmartUpdate reloads the record and passes its Page* values to the base class's SmartUpdate,
 * followed by a second call with all nulls. Because it reads the stored record, SmartUpdate runs
 * after an insert or update but before a delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuanoRen;
using System.Web;
using QuanoRen.DownModule.Dal;

namespace QuanoRen.DownModule.Bll {
    /// <summary>
    /// Constructor arguments go straight to DbObjectBase, which also supplies Lang, CheckRight,
    /// ValidateRight, DalBase and the base SmartUpdate used here.
    /// </summary>
    public class Tag : DbObjectBase,ITag {
        public Tag(int instanceID, string lang, bool checkRight, string database):base(instanceID,lang,checkRight,database)
        {
        }
        /// <summary>
        /// Name is stored under "P1894_15_167" plus Lang, so a Lang of "en" gives "P1894_15_167en"
        /// and each language writes its own key. The other fields are copied only when present.
        /// </summary>
        public override object ExecuteService(HttpContext context) {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add") {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string tempStr = null;
                if (null != (tempStr = context.Request.Form["Name"])) {
                    item["P1894_15_167" + Lang] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageGenerate"])) {
                    item["P1894_15_202"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageTemplate"])) {
                    item["P1894_15_203"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageID"])) {
                    item["P1894_15_204"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageExtension"])) {
                    item["P1894_15_205"] = tempStr;
                }
                result = this.Add(item);
            } else if (operation == "Modify") {
                // Modify reads ID as an integer inner id, while GetInnerIDFromGuid below reads the
                // same ID parameter as Guid text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string tempStr = null;
                if (null != (tempStr = context.Request.Form["Name"])) {
                    changes["P1894_15_167" + Lang] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageGenerate"])) {
                    changes["P1894_15_202"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageTemplate"])) {
                    changes["P1894_15_203"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageID"])) {
                    changes["P1894_15_204"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageExtension"])) {
                    changes["P1894_15_205"] = tempStr;
                }
                this.Modify(id, changes);
            } else if (operation == "Delete") {
                string idString = context.Request.QueryString["ID"];
                // IDs are joined by '|', so "4||9" deletes 4 and 9 and skips the empty piece. Each
                // Delete runs SmartUpdate for its record first.
                string[] idStrings = idString.Split('|');
                for (int i = 0; i < idStrings.Length; i++) {
                    if (!String.IsNullOrEmpty(idStrings[i])) {
                        this.Delete(Convert.ToInt32(idStrings[i]));
                    }
                }
            } else if (operation == "List") {
                string tempStr = null;
                // Page and PageSize default to -1 when absent and pass to Dal.List unchanged.
                int page = -1;
                if (null != (tempStr = context.Request.QueryString["Page"])) {
                    page = Convert.ToInt32(tempStr);
                }
                int pageSize = -1;
                if (null != (tempStr = context.Request.QueryString["PageSize"])) {
                    pageSize = Convert.ToInt32(tempStr);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, sort);
            } else if (operation == "IncrementHitCount") {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementHitCount(id);
            } else if (operation == "GetHitCount") {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = this.GetHitCount(id);
            } else if (operation == "GetInnerIDFromGuid") {
                // new Guid throws ArgumentNullException when ID is missing and FormatException
                // when it is not Guid text.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            } else {
                // Unknown or missing Operation values throw with the key "lang_header_param".
                throw new System.Exception("lang_header_param");
            }
            return result;
        }
        /// <summary>
        /// Reloads the record by id, which is an inner int from Modify and Delete and a Guid from
        /// Add. It then calls the base SmartUpdate with "Tag", the values of PageID, PageExtension,
        /// PageGenerate and PageTemplate in that order, and justObject.
        /// </summary>
        private void SmartUpdate(object id,bool justObject) {
            // The data layer's own rights check is turned off for this read. The public caller has
            // already run ValidateRight when CheckRight is on.
            this.Dal.CheckRight = false;
            Dictionary<string, object> item = this.Dal.Get(id);
            base.SmartUpdate("Tag", item["P1894_15_204"], item["P1894_15_205"], item["P1894_15_202"], item["P1894_15_203"], justObject);
            base.SmartUpdate(null, null, null, null, null, null);
        }
        /// <summary>
        /// Lookups and GetRecordCount below skip ValidateRight.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid) {
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id) {
            return this.Dal.GetGuidFromInnerID(id);
        }
        /// <summary>
        /// With CheckRight on, the record's Guid is looked up first so the Get right is checked for
        /// that record.
        /// </summary>
        public Dictionary<string, object> Get(object id) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }
        /// <summary>
        /// Converts the item in place: it assigns or parses the Guid under P1894_15_165 and turns
        /// empty Page* strings into DBNull. It then inserts the item and returns that Guid.
        /// </summary>
        public Guid Add(Dictionary<string, object> item) {
            if (this.CheckRight) {
                this.ValidateRight("Add", Guid.Empty);
            }
            // A missing or empty value gets a new Guid; other text must be a Guid or
            // FormatException is thrown.
            if (!item.ContainsKey("P1894_15_165") || item["P1894_15_165"].ToString() == String.Empty) {
                item["P1894_15_165"] = Guid.NewGuid();
            } else if (!(item["P1894_15_165"] is Guid)) {
                item["P1894_15_165"] = new Guid(item["P1894_15_165"].ToString());
            }
            if (item.ContainsKey("P1894_15_202")) {
                // Each Page* value is cast with (string), so a non-string value throws
                // InvalidCastException. A null or "" value becomes DBNull.
                string pageGenerate= (string)(item["P1894_15_202"]);
                if (String.IsNullOrEmpty(pageGenerate)) {
                    item["P1894_15_202"]=System.DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_15_203")) {
                string pageTemplate = (string)(item["P1894_15_203"]);
                if (String.IsNullOrEmpty(pageTemplate)) {
                    item["P1894_15_203"] = System.DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_15_204")) {
                string pageID = (string)(item["P1894_15_204"]);
                if (String.IsNullOrEmpty(pageID)) {
                    item["P1894_15_204"] = System.DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_15_205")) {
                string pageExtension= (string)(item["P1894_15_205"]);
                if (String.IsNullOrEmpty(pageExtension)) {
                    item["P1894_15_205"] = System.DBNull.Value;
                }
            }
            this.Dal.Add(item);
            // The test is on the key, not the value, so a PageID sent as "" still triggers
            // SmartUpdate after becoming DBNull. The new record is reloaded by its Guid, the only
            // id this method holds.
            if (item.ContainsKey("P1894_15_204")) {
                this.SmartUpdate(item["P1894_15_165"],false);
            }
            return (Guid)item["P1894_15_165"];
        }
        /// <summary>
        /// Unlike Add, Modify runs SmartUpdate after every change, whether or not any Page* key was
        /// sent.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey("P1894_15_202")) {
                string pageGenerate = (string)(changes["P1894_15_202"]);
                if (String.IsNullOrEmpty(pageGenerate)) {
                    changes["P1894_15_202"] = System.DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_15_203")) {
                string pageTemplate = (string)(changes["P1894_15_203"]);
                if (String.IsNullOrEmpty(pageTemplate)) {
                    changes["P1894_15_203"] = System.DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_15_204")) {
                string pageID = (string)(changes["P1894_15_204"]);
                if (String.IsNullOrEmpty(pageID)) {
                    changes["P1894_15_204"] = System.DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_15_205")) {
                string pageExtension = (string)(changes["P1894_15_205"]);
                if (String.IsNullOrEmpty(pageExtension)) {
                    changes["P1894_15_205"] = System.DBNull.Value;
                }
            }
            // The write comes first so SmartUpdate reloads the updated Page* values.
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id,false);
        }
        public void Delete(int id) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            // SmartUpdate reads the record through Dal.Get, so it must run while the record is
            // still stored.
            this.SmartUpdate(id,false);
            this.Dal.Delete(id);
        }
        public DataTable List(int page, int pageSize, string condition, string sort) {
            if (this.CheckRight) {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }
        public int GetRecordCount(string condition) {
            return this.Dal.GetRecordCount(condition);
        }
        /// <summary>
        /// Hit counts are read and raised with no ValidateRight call, even when CheckRight is on.
        /// </summary>
        public void IncrementHitCount(int id) {
            this.Dal.IncrementHitCount(id);
        }
        public int GetHitCount(int id) {
            return this.Dal.GetHitCount(id);
        }

        /// <summary>
        /// Typed view of DalBase; the cast throws InvalidCastException if DalBase holds a data
        /// object of another type.
        /// </summary>
        QuanoRen.DownModule.Dal.ITag Dal {
            get {
                return (QuanoRen.DownModule.Dal.ITag)this.DalBase;
            }
        }
    }
}
