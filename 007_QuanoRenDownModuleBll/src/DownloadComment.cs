/*
 * Manages download comment records in the business layer. ExecuteService reads the Operation query
 * value and the form fields from an HTTP request, puts them in dictionaries keyed by P1894_16_*
 * names, and calls Add, Modify, Delete, Check, UnCheck or List. When CheckRight is on, each of
 * those calls ValidateRight before it does anything else. Add and Modify then convert the values
 * (Guids, DBNull, DateTimes, creator and modifier stamps) and pass the dictionary to the data
 * layer through the Dal property. Setting the check flag to a true-like value through Add or
 * Modify also needs the Check right.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuanoRen;
using System.Web;
using QuanoRen.DownModule.Dal;

namespace QuanoRen.DownModule.Bll {
    /// <summary>
    /// CheckRight, ValidateRight, Manager and DalBase are used below but not declared here, so they
    /// come from DbObjectBase; the constructor passes all four arguments to it unchanged.
    /// </summary>
    public class DownloadComment : DbObjectBase,IDownloadComment {
        public DownloadComment(int instanceID, string lang, bool checkRight, string database):base(instanceID,lang,checkRight,database)
        {
        }
        /// <summary>
        /// Form fields are copied only when present, so a missing field leaves its key out of the
        /// dictionary instead of storing null. Add returns the new record's Guid, List returns a
        /// DataTable, and Modify, Delete, Check and UnCheck leave the result null.
        /// </summary>
        public override object ExecuteService(HttpContext context) {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add") {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string tempStr = null;
                // DownloadID is the one field copied without a null test. Add parses it as a Guid,
                // so the request must carry it.
                item["P1894_16_172"] = context.Request.Form["DownloadID"];
                if (null != (tempStr = context.Request.Form["ToID"])) {
                    item["P1894_16_173"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["Content"])) {
                    item["P1894_16_174"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["IsChecked"])) {
                    item["P1894_16_182"] = tempStr;
                }
                // Creator and CreatorID from the form survive only when Manager.User is null;
                // otherwise Add replaces them.
                if (null != (tempStr = context.Request.Form["Creator"])) {
                    item["P1894_16_175"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["CreatorID"])) {
                    item["P1894_16_176"] = tempStr;
                }
                result = this.Add(item);
            } else if (operation == "Modify") {
                // Convert.ToInt32 returns 0 for a missing ID and throws FormatException for
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string tempStr = null;
                if (null != (tempStr = context.Request.Form["ToID"])) {
                    changes["P1894_16_173"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["Content"])) {
                    changes["P1894_16_174"] = tempStr;
                }
                if (null != (tempStr = context.Request.Form["IsChecked"])) {
                    changes["P1894_16_182"] = tempStr;
                }
                // Only Modify takes UpdateTime from the form; Modify converts it to a DateTime.
                if (null != (tempStr = context.Request.Form["UpdateTime"])) {
                    changes["P1894_16_180"] = tempStr;
                }
                this.Modify(id, changes);
            } else if (operation == "Delete") {
                string idString = context.Request.QueryString["ID"];
                // ID holds inner IDs joined by '|'. For example, "3|7|" deletes 3 and 7 and skips
                // the empty piece after the last bar. The ids are handled one at a time, so an
                // exception stops the loop after the earlier ids are already deleted.
                string[] idStrings = idString.Split('|');
                for (int i = 0; i < idStrings.Length; i++) {
                    if (!String.IsNullOrEmpty(idStrings[i])) {
                        this.Delete(Convert.ToInt32(idStrings[i]));
                    }
                }
            } else if (operation == "Check") {
                // Takes the same '|'-separated id list as Delete, and sends each id through Check,
                // which tests rights per record.
                string idString = context.Request.QueryString["ID"];
                string[] idStrings = idString.Split('|');
                for (int i = 0; i < idStrings.Length; i++) {
                    if (!String.IsNullOrEmpty(idStrings[i])) {
                        this.Check(Convert.ToInt32(idStrings[i]));
                    }
                }
            } else if (operation == "UnCheck") {
                string idString = context.Request.QueryString["ID"];
                string[] idStrings = idString.Split('|');
                for (int i = 0; i < idStrings.Length; i++) {
                    if (!String.IsNullOrEmpty(idStrings[i])) {
                        this.UnCheck(Convert.ToInt32(idStrings[i]));
                    }
                }
            } else if (operation == "List") {
                string tempStr = null;
                // Page and PageSize default to -1 when absent and reach Dal.List unchanged.
                int page = -1;
                if (null != (tempStr = context.Request.QueryString["Page"])) {
                    page = Convert.ToInt32(tempStr);
                }
                int pageSize = -1;
                if (null != (tempStr = context.Request.QueryString["PageSize"])) {
                    pageSize = Convert.ToInt32(tempStr);
                }
                // Condition and Sort are passed to the data layer as raw query text, or as null
                // when absent.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, sort);
            } else {
                // Any other Operation value, including a missing one, ends here with the message
                // key "lang_header_param".
                throw new System.Exception("lang_header_param");
            }
            return result;
        }
        /// <summary>
        /// The two id lookups go straight to the data layer with no ValidateRight call.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid) {
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id) {
            return this.Dal.GetGuidFromInnerID(id);
        }
        /// <summary>
        /// With CheckRight on, the inner id is first mapped to the record Guid so ValidateRight can
        /// be called for that record before the read.
        /// </summary>
        public Dictionary<string, object> Get(object id) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }
        /// <summary>
        /// Converts the item in place, so the caller's dictionary holds the converted values
        /// afterward. It then inserts the item and returns the Guid under P1894_16_170.
        /// </summary>
        public Guid Add(Dictionary<string, object> item) {
            if (this.CheckRight) {
                this.ValidateRight("Add", Guid.Empty);
                //审核状态由有审核权限者设定
                string isChecked = item.ContainsKey("P1894_16_182") ? Convert.ToString(item["P1894_16_182"]) : "";
                if (isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase)) {
                    this.ValidateRight("Check", Guid.Empty);
                }
            }
            //创建者取自登录用户
            IDictionary<string, string> creator = this.Manager.User;
            if (creator != null) {
                item["P1894_16_175"] = creator["Name"];
                item["P1894_16_176"] = creator["ID"];
            }
            // A missing or empty P1894_16_170 gets a new Guid. Any other non-Guid value is parsed,
            // and text that is not a Guid throws FormatException.
            if (!item.ContainsKey("P1894_16_170") || item["P1894_16_170"].ToString() == String.Empty) {
                item["P1894_16_170"] = Guid.NewGuid();
            } else if (!(item["P1894_16_170"] is Guid)) {
                item["P1894_16_170"] = new Guid(item["P1894_16_170"].ToString());
            }
            // P1894_16_172 must be present and hold a Guid or Guid text; the indexer throws
            // KeyNotFoundException if the key is missing.
            if (!(item["P1894_16_172"] is Guid)) {
                item["P1894_16_172"] = new Guid(item["P1894_16_172"].ToString());
            }

            // Empty text or the text of Guid.Empty is stored as DBNull; any other value is parsed
            // as a Guid.
            if (item.ContainsKey("P1894_16_173")) {
                string str = item["P1894_16_173"].ToString();
                if (str == string.Empty || str==Guid.Empty.ToString()) {
                    item["P1894_16_173"] = System.DBNull.Value;
                }
                else
                    item["P1894_16_173"] = new Guid(str);
            }
            // CreatorID, from Manager.User or from the form, must be Guid text at this point.
            if (item.ContainsKey("P1894_16_176")) {
                item["P1894_16_176"] = new Guid(item["P1894_16_176"].ToString());
            }
            
            // Both time keys default to DateTime.Now when absent. A supplied value goes through
            // Convert.ToDateTime, which parses strings with the current culture.
            if (item.ContainsKey("P1894_16_177")) {
                item["P1894_16_177"] = Convert.ToDateTime(item["P1894_16_177"]);
            }
            else
            {
                item["P1894_16_177"] = DateTime.Now;
            }
            if (item.ContainsKey("P1894_16_180")) {
                item["P1894_16_180"] = Convert.ToDateTime(item["P1894_16_180"]);
            }
            else
            {
                item["P1894_16_180"] = DateTime.Now;
            }

            // The Guid returned below is read back from this same dictionary after the insert.
            this.Dal.Add(item);
            
            return (Guid)item["P1894_16_170"];
        }
        /// <summary>
        /// Unlike Add, Modify stamps P1894_16_178 and P1894_16_179 from Manager.User and fills in
        /// no default time. Only keys already in changes, plus those stamps, are sent.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes) {
            Guid guid;
            if (this.CheckRight) {
                guid = this.Dal.GetGuidFromInnerID(id);
                // Here the Check right is validated against this record's Guid, whereas Add uses
                // Guid.Empty.
                this.ValidateRight("Modify", guid);
                //审核状态由有审核权限者设定
                string isChecked = changes.ContainsKey("P1894_16_182") ? Convert.ToString(changes["P1894_16_182"]) : "";
                if (isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase)) {
                    this.ValidateRight("Check", guid);
                }
            }
            // Uses the same P1894_16_173 rule as Add: empty or Guid.Empty text becomes DBNull, and
            // anything else is parsed.
            if (changes.ContainsKey("P1894_16_173")) {
                string str = changes["P1894_16_173"].ToString();
                if (str == string.Empty || str==Guid.Empty.ToString()) {
                    changes["P1894_16_173"] = System.DBNull.Value;
                }
                else
                    changes["P1894_16_173"] = new Guid(str);
            }
            IDictionary<string, string> user = this.Manager.User;
            if (user != null) {
                changes["P1894_16_178"] = user["Name"];
                // The user's ID is parsed with new Guid, so Manager.User must hold Guid text under
                // "ID".
                changes["P1894_16_179"] = new Guid(user["ID"]);
            }
            if (changes.ContainsKey("P1894_16_180")) {
                changes["P1894_16_180"] = Convert.ToDateTime(changes["P1894_16_180"]);
            }
            
            this.Dal.Modify(id, changes);
        }
        public void Delete(int id) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            this.Dal.Delete(id);
        }
        /// <summary>
        /// Check and UnCheck write the flag as a bool straight through Dal.Modify and skip Modify.
        /// So no modifier stamp is added, and only the Check or UnCheck right is tested.
        /// </summary>
        public void Check(int id) {
            Guid guid;
            if (this.CheckRight) {
                guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1894_16_182"] = true;
            this.Dal.Modify(id, changes);
        }
        public void UnCheck(int id) {
            Guid guid;
            if (this.CheckRight) {
                guid = this.Dal.GetGuidFromInnerID(id);
                // UnCheck is validated under its own right name, "UnCheck", not "Check".
                this.ValidateRight("UnCheck", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1894_16_182"] = false;
            this.Dal.Modify(id, changes);
        }
        /// <summary>
        /// Rights are validated once against Guid.Empty, not for each row returned.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort) {
            if (this.CheckRight) {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }
        /// <summary>
        /// Takes the same condition text as List but makes no ValidateRight call.
        /// </summary>
        public int GetRecordCount(string condition) {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Typed view of DalBase; the cast throws InvalidCastException if DalBase holds a data
        /// object of another type.
        /// </summary>
        QuanoRen.DownModule.Dal.IDownloadComment Dal {
            get {
                return (QuanoRen.DownModule.Dal.IDownloadComment)this.DalBase;
            }
        }
    }
}
