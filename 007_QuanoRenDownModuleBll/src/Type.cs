/*
 * Manages type records: a name keyed by language plus four Page* fields stored under P1894_9_*
 * keys. ExecuteService maps request fields to those keys and calls Add, Modify, Delete, List or
 * the Guid lookup. Add and Modify turn empty Page* values into DBNull before the data-layer write.
 * After an insert or update, and before a delete, the private SmartUpdate reloads the record and
 * passes its Page* values to the base class's SmartUpdate, then makes a second call with all
 * nulls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuanoRen;
using System.Web;
using QuanoRen.DownModule.Dal;

namespace QuanoRen.DownModule.Bll {
    /// <summary>
    /// DbObjectBase receives the constructor arguments and supplies Lang, CheckRight,
    /// ValidateRight, DalBase and the base SmartUpdate.
    /// </summary>
    public class Type : DbObjectBase,IType {
        public Type(int instanceID, string lang, bool checkRight, string database):base(instanceID,lang,checkRight,database)
        {
        }
        /// <summary>
        /// Form fields other than Name in Add are copied only when present. Add returns the new
        /// Guid, List a DataTable and GetInnerIDFromGuid an int; Modify and Delete leave the result
        /// null.
        /// </summary>
        public override object ExecuteService(HttpContext context) {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add") {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string tempStr = null;
                // Name is copied even when the form lacks it, so Add always gets the Lang-suffixed
                // key, possibly with a null value. Modify copies it only when present.
                item["P1894_9_157" + Lang] = context.Request.Form["Name"];
                if (null != (tempStr = context.Request.Form["PageGenerate"])) {
                    item["P1894_9_210"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageTemplate"])) {
                    item["P1894_9_211"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageID"])) {
                    item["P1894_9_212"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageExtension"])) {
                    item["P1894_9_213"] = tempStr;
                }
                result = this.Add(item);
            } else if (operation == "Modify") {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException for
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string tempStr = null;
                if (null != (tempStr = context.Request.Form["Name"])) {
                    changes["P1894_9_157" + Lang] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageGenerate"])) {
                    changes["P1894_9_210"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageTemplate"])) {
                    changes["P1894_9_211"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageID"])) {
                    changes["P1894_9_212"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["PageExtension"])) {
                    changes["P1894_9_213"] = tempStr;
                }
                this.Modify(id, changes);
            } else if (operation == "Delete") {
                string idString = context.Request.QueryString["ID"];
                // IDs are joined by '|', for example "2|5". Empty pieces are skipped, and an
                // exception stops the loop after earlier deletes have run.
                string[] idStrings = idString.Split('|');
                for (int i = 0; i < idStrings.Length; i++) {
                    if (!String.IsNullOrEmpty(idStrings[i])) {
                        this.Delete(Convert.ToInt32(idStrings[i]));
                    }
                }
            } else if (operation == "List") {
                string tempStr = null;
                // -1 is passed when Page or PageSize is absent.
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
            } else if (operation == "GetInnerIDFromGuid") {
                // Here ID must be Guid text; new Guid throws ArgumentNullException when it is
                // missing.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            } else {
                // Any unlisted or missing Operation value ends with the key "lang_header_param".
                throw new System.Exception("lang_header_param");
            }
            return result;
        }
        /// <summary>
        /// Reloads the record by inner id or Guid with the data layer's CheckRight off. It then
        /// calls the base SmartUpdate with "Type", then PageID, PageExtension, PageGenerate and
        /// PageTemplate in that order, and always false as the last flag.
        /// </summary>
        private void SmartUpdate(object id) {
            this.Dal.CheckRight = false;
            Dictionary<string, object> item = this.Dal.Get(id);
            base.SmartUpdate("Type", item["P1894_9_212"], item["P1894_9_213"], item["P1894_9_210"], item["P1894_9_211"], false);
            base.SmartUpdate(null, null, null, null, null, null);
        }
        /// <summary>
        /// The id lookups and GetRecordCount make no ValidateRight call.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid) {
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id) {
            return this.Dal.GetGuidFromInnerID(id);
        }
        public Dictionary<string, object> Get(object id) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }
        /// <summary>
        /// Converts the item in place, inserts it, and returns the Guid stored under P1894_9_155.
        /// </summary>
        public Guid Add(Dictionary<string, object> item) {
            if (this.CheckRight) {
                this.ValidateRight("Add", Guid.Empty);
            }
            // A missing or empty value gets a new Guid; other non-Guid text is parsed and must be
            // valid.
            if (!item.ContainsKey("P1894_9_155") || item["P1894_9_155"].ToString() == String.Empty) {
                item["P1894_9_155"] = Guid.NewGuid();
            } else if (!(item["P1894_9_155"] is Guid)) {
                item["P1894_9_155"] = new Guid(item["P1894_9_155"].ToString());
            }
            if (item.ContainsKey("P1894_9_210")) {
                // Page* values must be strings because of the cast; a null or "" value becomes
                // DBNull.
                string pageGenerate= (string)(item["P1894_9_210"]);
                if (String.IsNullOrEmpty(pageGenerate)) {
                    item["P1894_9_210"]=System.DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_9_211")) {
                string pageTemplate = (string)(item["P1894_9_211"]);
                if (String.IsNullOrEmpty(pageTemplate)) {
                    item["P1894_9_211"] = System.DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_9_212")) {
                string pageID = (string)(item["P1894_9_212"]);
                if (String.IsNullOrEmpty(pageID)) {
                    item["P1894_9_212"] = System.DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_9_213")) {
                string pageExtension= (string)(item["P1894_9_213"]);
                if (String.IsNullOrEmpty(pageExtension)) {
                    item["P1894_9_213"] = System.DBNull.Value;
                }
            }
            this.Dal.Add(item);
            // The test is on the key alone, so a PageID turned into DBNull above still triggers
            // SmartUpdate. The reload uses the new Guid.
            if (item.ContainsKey("P1894_9_212")) {
                this.SmartUpdate(item["P1894_9_155"]);
            }
            return (Guid)item["P1894_9_155"];
        }
        /// <summary>
        /// SmartUpdate always runs after the write, even when no Page* key changed.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey("P1894_9_210")) {
                string pageGenerate = (string)(changes["P1894_9_210"]);
                if (String.IsNullOrEmpty(pageGenerate)) {
                    changes["P1894_9_210"] = System.DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_9_211")) {
                string pageTemplate = (string)(changes["P1894_9_211"]);
                if (String.IsNullOrEmpty(pageTemplate)) {
                    changes["P1894_9_211"] = System.DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_9_212")) {
                string pageID = (string)(changes["P1894_9_212"]);
                if (String.IsNullOrEmpty(pageID)) {
                    changes["P1894_9_212"] = System.DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_9_213")) {
                string pageExtension = (string)(changes["P1894_9_213"]);
                if (String.IsNullOrEmpty(pageExtension)) {
                    changes["P1894_9_213"] = System.DBNull.Value;
                }
            }
            // The write must come before SmartUpdate so the reload sees the new values.
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }
        public void Delete(int id) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            // SmartUpdate reads the record, so it runs before the delete removes it.
            this.SmartUpdate(id);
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
        /// Typed view of DalBase; the cast throws InvalidCastException if DalBase holds a data
        /// object of another type.
        /// </summary>
        QuanoRen.DownModule.Dal.IType Dal {
            get {
                return (QuanoRen.DownModule.Dal.IType)this.DalBase;
            }
        }
    }
}
