/*
 * Handles requests for one kind of record whose name is stored per language, routing an HTTP
 * operation to add, modify, delete or list methods. When CheckRight is set, each of those methods
 * first calls ValidateRight; for an existing record it looks up the record's Guid from its integer
 * inner ID and passes that in. It then hands the call to the data-access object obtained by
 * casting DalBase. Records are addressed by an integer ID for storage calls and by a Guid for
 * rights checks and for the value Add returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using QuanoRen.GuestBookModule.Interface;

namespace QuanoRen.GuestBookModule.Bll
{
    public class Sex : DbObjectBase, ISex
    {
        public Sex(int instanceID, string lang, bool checkRight, string database) :
            base(instanceID, lang, checkRight, database)
        {

        }

        /// <summary>
        /// Reads Operation from the query string. Add and List return a value, Modify and Delete
        /// return null, and any other value, including a missing one, throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                // The name column key is built by appending the current language, so a request
                // stores the name only under that language's column.
                item["P2401_2_20" + this.Lang] = context.Request.Form["Name"];
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string val = context.Request.Form["Name"];
                // A missing Name form field leaves changes empty, so Modify is still called,
                // rights check included, with no changes.
                if (val != null)
                {
                    changes["P2401_2_20" + this.Lang] = val;
                }
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string id = context.Request.QueryString["ID"];
                // IDs arrive pipe-separated, for example "3||7|" splits into 3, "", 7 and "", and
                // the empty entries are skipped so only 3 and 7 are deleted.
                string[] idlist = id.Split('|');
                for (int i = 0; i < idlist.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idlist[i]))
                    {
                        this.Delete(Convert.ToInt32(idlist[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string str = null;
                // Page and PageSize default to -1 when absent and reach List unchanged.
                int page = -1;
                str = context.Request.QueryString["Page"];
                if (str != null)
                {
                    page = Convert.ToInt32(str);
                }
                int pageSize = -1;
                str = context.Request.QueryString["PageSize"];
                if (str != null)
                {
                    pageSize = Convert.ToInt32(str);
                }

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }

        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                // Rights are checked against the record's Guid, so the inner ID is translated
                // first, and the data read happens only if ValidateRight returns.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // A new record has no Guid yet, so the check uses Guid.Empty.
                this.ValidateRight("Add", Guid.Empty);
            }

            // Ensures the key column holds a Guid. A missing or empty value gets a new Guid, and
            // any other non-Guid value is parsed from its text. The cast in the return statement
            // relies on this.
            if (!item.ContainsKey("P2401_2_18") || item["P2401_2_18"].ToString() == string.Empty)
            {
                item["P2401_2_18"] = Guid.NewGuid();
            }
            else if (!(item["P2401_2_18"] is Guid))
            {
                item["P2401_2_18"] = new Guid(item["P2401_2_18"].ToString());
            }

            this.Dal.Add(item);
            return (Guid)item["P2401_2_18"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            this.Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Unlike the other queries, this count does not call ValidateRight even when CheckRight is
        /// set.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Casts the base class's DalBase to the module's data-access interface. Every storage call
        /// in this class goes through it.
        /// </summary>
        private QuanoRen.GuestBookModule.Dal.ISex Dal
        {
            get
            {
                return (QuanoRen.GuestBookModule.Dal.ISex)this.DalBase;
            }
        }
    }
}
