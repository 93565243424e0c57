/*
 * Business layer for URL categories. Each public method checks rights when CheckRight is set,
 * converts the parent reference and then forwards to the DAL. ExecuteService maps the Operation
 * query value to Add, Modify, Delete, Move or List and throws "lang_header_param" for any other
 * value. Records use P1894_5_* keys, and the name key carries the Lang suffix. Before any add or
 * modify, the parent key is turned into a Guid or DBNull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Security;
using System.Data;

namespace QuanoRen.DownModule.Bll {
    public class UrlCategory : DbObjectBase, IUrlCategory {
        public UrlCategory(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) {
        }
        public override object ExecuteService(HttpContext context) {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add") {
                Dictionary<string, object> value = new Dictionary<string, object>();
                string s = null;
                // Form fields that are missing are left out of the dictionary. Add therefore
                // passes only what was sent, and Modify changes only what was sent.
                s = context.Request.Form["ParentID"];
                if (s != null) {
                    value["P1894_5_139"] = s;
                }
                s = context.Request.Form["Name"];
                if (s != null) {
                    value["P1894_5_140" + this.Lang] = s;
                }
                s = context.Request.Form["UrlPrefix"];
                if (s != null) {
                    value["P1894_5_144"] = s;
                }

                result = this.Add(value);
            } else if (operation == "Modify") {
                // A missing ID converts to 0, and a non-numeric one throws FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string s = null;
                s = context.Request.Form["ParentID"];
                if (s != null) {
                    changes["P1894_5_139"] = s;
                }
                s = context.Request.Form["Name"];
                if (s != null) {
                    changes["P1894_5_140" + this.Lang] = s;
                }
                s = context.Request.Form["UrlPrefix"];
                if (s != null) {
                    changes["P1894_5_144"] = s;
                }

                this.Modify(id, changes);
            } else if (operation == "Delete") {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.Delete(id);
            } else if (operation == "Move") {
                // From and To are inner IDs that are passed straight to the DAL. The right check
                // uses Guid.Empty rather than either record's Guid.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.Move(from, to);
            } else if (operation == "List") {
                string s = null;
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
            } else {
                throw new Exception("lang_header_param");
            }
            return result;
        }

        private DownModule.Dal.IUrlCategory Dal {
            get {
                return (DownModule.Dal.IUrlCategory)DalBase;
            }
        }

        #region IUrlCategory Members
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
            // The record's Guid key is generated when it is absent or empty, or parsed from its
            // string form, so the cast on return succeeds.
            if ((!item.ContainsKey("P1894_5_137")) ||
                item["P1894_5_137"].ToString() == string.Empty) {
                item["P1894_5_137"] = Guid.NewGuid();
            } else if (!(item["P1894_5_137"] is Guid)) {
                item["P1894_5_137"] = new Guid(item["P1894_5_137"].ToString());
            }
            // An empty string, or the string form of Guid.Empty, becomes DBNull.Value. Any other
            // value must parse as a Guid, or the Guid constructor throws FormatException before
            // the DAL is called.
            if (item.ContainsKey("P1894_5_139")) {
                string value = item["P1894_5_139"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString()) {
                    item["P1894_5_139"] = DBNull.Value;
                } else {
                    item["P1894_5_139"] = new Guid(value);
                }
            }
            this.Dal.Add(item);
            return (Guid)item["P1894_5_137"];
        }

        public void Modify(int id, Dictionary<string, object> changes) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            // Uses the same parent rule as Add, so sending an empty ParentID stores DBNull for the
            // parent.
            if (changes.ContainsKey("P1894_5_139")) {
                string value = changes["P1894_5_139"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString()) {
                    changes["P1894_5_139"] = DBNull.Value;
                } else {
                    changes["P1894_5_139"] = new Guid(value);
                }
            }
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Looks up the record's Guid first so the right check is made against that record, then
        /// deletes it by inner ID.
        /// </summary>
        public void Delete(int id) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);

            }
            this.Dal.Delete(id);
        }

        public void Move(int from, int to) {
            if (this.CheckRight) {
                this.ValidateRight("Move", Guid.Empty);
            }
            this.Dal.Move(from, to);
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
