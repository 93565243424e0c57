/*
 * Business layer for language records held through a DAL object. It checks rights when CheckRight
 * is set, turns empty page fields into DBNull, forwards each call to the DAL and refreshes pages
 * through SmartUpdate. ExecuteService maps the Operation query value onto Add, Modify, Delete,
 * List and GetInnerIDFromGuid, and throws "lang_header_param" for any other value. The name key
 * carries a Lang suffix; for example, with Lang "en" it is "P1894_10_162en". SmartUpdate runs
 * after Add and Modify but before Delete, because it has to read the stored row.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Security;
using System.Data;

namespace QuanoRen.DownModule.Bll {
    public class Language : DbObjectBase, ILanguage {
        public Language(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) {
        }

        public override object ExecuteService(HttpContext context) {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add") {
                Dictionary<string, object> value = new Dictionary<string, object>();
                string s = null;
                // Unlike the other fields, Name is always put in the dictionary, as null when the
                // form lacks it.
                value["P1894_10_162" + this.Lang] = context.Request.Form["Name"];
                s = context.Request.Form["PageGenerate"];
                if (s != null) {
                    value["P1894_10_214"] = s;
                }
                s = context.Request.Form["PageTemplate"];
                if (s != null) {
                    value["P1894_10_215"] = s;
                }
                s = context.Request.Form["PageID"];
                if (s != null) {
                    value["P1894_10_216"] = s;
                }
                s = context.Request.Form["PageExtension"];
                if (s != null) {
                    value["P1894_10_217"] = s;
                }

                result = this.Add(value);
            } else if (operation == "Modify") {
                // Convert.ToInt32 returns 0 for a missing ID and throws FormatException for a
                // non-numeric one.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string s = null;
                s = context.Request.Form["Name"];
                if (s != null) {
                    changes["P1894_10_162" + this.Lang] = s;
                }
                s = context.Request.Form["PageGenerate"];
                if (s != null) {
                    changes["P1894_10_214"] = s;
                }
                s = context.Request.Form["PageTemplate"];
                if (s != null) {
                    changes["P1894_10_215"] = s;
                }
                s = context.Request.Form["PageID"];
                if (s != null) {
                    changes["P1894_10_216"] = s;
                }
                s = context.Request.Form["PageExtension"];
                if (s != null) {
                    changes["P1894_10_217"] = s;
                }

                this.Modify(id, changes);
            } else if (operation == "Delete") {
                // ID holds one or more inner IDs joined by '|'. Empty pieces are skipped, so
                // "3|7|" deletes records 3 and 7. Each delete is a separate call, so a failure
                // partway leaves the earlier records deleted. A missing ID leaves s null, and
                // Split then throws.
                string s = context.Request.QueryString["ID"];
                string[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++) {
                    if (!string.IsNullOrEmpty(ids[i])) {
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            } else if (operation == "List") {
                string s = null;
                // -1 is passed on for Page or PageSize when that query value is absent.
                int page = -1;
                s = context.Request.QueryString["Page"];
                if (s != null) {
                    page = Convert.ToInt32(s);
                }
                int pageSize = -1;
                s = context.Request.QueryString["PageSize"];
                if (s != null) {
                    pageSize = Convert.ToInt32(s);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, sort);
            } else if (operation == "GetInnerIDFromGuid") {
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(guid);
            } else {
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// Reads the stored row and passes its P1894_10_216, 217, 214 and 215 values to the base
        /// SmartUpdate under "Language". The DAL's CheckRight is switched off first so that Get
        /// reads the row without a right check, and the flag is left off afterwards.
        /// </summary>
        private void SmartUpdate(object id) {
            this.Dal.CheckRight = false;
            Dictionary<string, object> row = this.Dal.Get(id);
            base.SmartUpdate("Language", row["P1894_10_216"], row["P1894_10_217"],
                row["P1894_10_214"], row["P1894_10_215"], false);
            base.SmartUpdate(null, null, null, null, null, null);
        }

        private DownModule.Dal.ILanguage Dal {
            get {
                return (DownModule.Dal.ILanguage)DalBase;
            }
        }

        #region ILanguage Members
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

        public Guid Add(Dictionary<string, object> item) {
            if (this.CheckRight) {
                this.ValidateRight("Add", Guid.Empty);
            }
            // The record's Guid key is generated when it is absent or empty, or parsed when it is
            // given as a string. It is therefore a Guid afterwards, and the final cast succeeds.
            // For example, an empty string becomes a fresh Guid.NewGuid().
            if ((!item.ContainsKey("P1894_10_160")) ||
                item["P1894_10_160"].ToString() == string.Empty) {
                item["P1894_10_160"] = Guid.NewGuid();
            } else if (!(item["P1894_10_160"] is Guid)) {
                item["P1894_10_160"] = new Guid(item["P1894_10_160"].ToString());
            }
            // A null or empty page field is replaced with DBNull.Value before the DAL call, so it
            // is not handed on as an empty string.
            if (item.ContainsKey("P1894_10_214")) {
                string value = (string)item["P1894_10_214"];
                if (string.IsNullOrEmpty(value)) {
                    item["P1894_10_214"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_10_215")) {
                string value = (string)item["P1894_10_215"];
                if (string.IsNullOrEmpty(value)) {
                    item["P1894_10_215"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_10_216")) {
                string value = (string)item["P1894_10_216"];
                if (string.IsNullOrEmpty(value)) {
                    item["P1894_10_216"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_10_217")) {
                string value = (string)item["P1894_10_217"];
                if (string.IsNullOrEmpty(value)) {
                    item["P1894_10_217"] = DBNull.Value;
                }
            }
            this.Dal.Add(item);
            // SmartUpdate runs after an add only when the P1894_10_216 key was supplied.
            if (item.ContainsKey("P1894_10_216")) {
                this.SmartUpdate(item["P1894_10_160"]);
            }
            return (Guid)item["P1894_10_160"];
        }

        public void Modify(int id, Dictionary<string, object> changes) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey("P1894_10_214")) {
                string value = (string)changes["P1894_10_214"];
                if (string.IsNullOrEmpty(value)) {
                    changes["P1894_10_214"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_10_215")) {
                string value = (string)changes["P1894_10_215"];
                if (string.IsNullOrEmpty(value)) {
                    changes["P1894_10_215"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_10_216")) {
                string value = (string)changes["P1894_10_216"];
                if (string.IsNullOrEmpty(value)) {
                    changes["P1894_10_216"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_10_217")) {
                string value = (string)changes["P1894_10_217"];
                if (string.IsNullOrEmpty(value)) {
                    changes["P1894_10_217"] = DBNull.Value;
                }
            }
            this.Dal.Modify(id, changes);
            // Unlike Add, Modify always runs SmartUpdate, even when no page field changed.
            this.SmartUpdate(id);
        }

        public void Delete(int id) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            // SmartUpdate has to run before the DAL delete, because it reads the row through
            // Dal.Get.
            this.SmartUpdate(id);
            this.Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize, string condition, string sort) {
            if (this.CheckRight) {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Counts records without the right check that List performs.
        /// </summary>
        public int GetRecordCount(string condition) {
            return this.Dal.GetRecordCount(condition);
        }
        #endregion
    }
}
