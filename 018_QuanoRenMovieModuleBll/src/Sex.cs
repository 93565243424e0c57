/*
 * Serves HTTP requests for Sex records and provides the matching add, modify, delete, get and list
 * methods. ExecuteService reads the Operation query value, builds a column dictionary from form or
 * query fields, and hands it to one of the public methods. Most of those methods check rights when
 * CheckRight is set and then call the data layer, reached through the Dal property. Add and Modify
 * turn empty strings in the four page columns into DBNull before storing. After storing, they call
 * SmartUpdate, which rereads the row and passes its page values to the base class; Delete calls it
 * before the row is removed.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using QuanoRen;
using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.Bll
{
    public class Sex : DbObjectBase, ISex
    {
        public Sex(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #region ISex Members

        /// <summary>
        /// Returns a Guid for Add, a DataTable for List and an int for GetInnerIDFromGuid. It
        /// returns null for Modify and Delete, and any other Operation value throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object retValue = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                // The name column key carries the language suffix, so with Lang "en" the key is
                // "P1998_4_27en". The page fields are copied only when posted, which lets Add skip
                // SmartUpdate when no PageID is sent.
                item["P1998_4_27" + this.Lang] = context.Request.Form["Name"];
                string val;
                val = context.Request.Form["PageGenerate"];
                if (val != null) item["P1998_4_292"] = val;
                val = context.Request.Form["PageTemplate"];
                if (val != null) item["P1998_4_293"] = val;
                val = context.Request.Form["PageID"];
                if (val != null) item["P1998_4_294"] = val;
                val = context.Request.Form["PageExtension"];
                if (val != null) item["P1998_4_295"] = val;
                retValue = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string val;
                val = context.Request.Form["Name"];
                // Only posted fields go into changes, so omitted fields keep their stored values.
                if (val != null) changes["P1998_4_27" + this.Lang] = val;
                val = context.Request.Form["PageGenerate"];
                if (val != null) changes["P1998_4_292"] = val;
                val = context.Request.Form["PageTemplate"];
                if (val != null) changes["P1998_4_293"] = val;
                val = context.Request.Form["PageID"];
                if (val != null) changes["P1998_4_294"] = val;
                val = context.Request.Form["PageExtension"];
                if (val != null) changes["P1998_4_295"] = val;
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string id = context.Request.QueryString["ID"];
                // ID holds several ids separated by '|'; for "3|7|" the pieces are "3", "7" and
                // "", and the empty piece is skipped.
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        this.Delete(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "List")
            {
                string stringVal = null;
                // A missing Page or PageSize stays -1 and is passed to the data layer as is.
                int page = -1;
                stringVal = context.Request.QueryString["Page"];
                if (stringVal != null)
                    page = Convert.ToInt32(stringVal);
                int pageSize = -1;
                stringVal = context.Request.QueryString["PageSize"];
                if (stringVal != null)
                    pageSize = Convert.ToInt32(stringVal);

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                retValue = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                Guid id = new Guid(context.Request.QueryString["ID"]);
                retValue = this.GetInnerIDFromGuid(id);
            }
            else
                throw new Exception("lang_header_param");
            return retValue;
        }

        /// <summary>
        /// Turns off the data layer's rights check before Get, so the reread does not depend on the
        /// caller's rights. It then hands the row's P1998_4_294, P1998_4_295, P1998_4_292 and
        /// P1998_4_293 values to the base SmartUpdate under the name "Sex".
        /// </summary>
        private void SmartUpdate(object id)
        {
            this.Dal.CheckRight = false;
            Dictionary<string, object> item = this.Dal.Get(id);
            base.SmartUpdate("Sex", item["P1998_4_294"], item["P1998_4_295"], item["P1998_4_292"], item["P1998_4_293"], false);
            base.SmartUpdate(null, null, null, null, null, null);
        }

        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// When CheckRight is set, the inner id is first mapped to the row Guid so the right can be
        /// checked against that row.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid rowID = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", rowID);
            }
            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                // Adding has no existing row yet, so the right is checked against Guid.Empty.
                this.ValidateRight("Add", Guid.Empty);
            }
            // A missing or empty P1998_4_25 gets a fresh Guid, and a non-Guid value such as a Guid
            // string is parsed. Parsing throws if the string is not in a Guid format.
            if (!item.ContainsKey("P1998_4_25") || item["P1998_4_25"].ToString() == string.Empty)
                item["P1998_4_25"] = Guid.NewGuid();
            else
            {
                if (!((item["P1998_4_25"]) is Guid))
                    item["P1998_4_25"] = new Guid(item["P1998_4_25"].ToString());
            }

            if (item.ContainsKey("P1998_4_292"))
            {
                // The cast assumes a string value; another type throws InvalidCastException.
                string val = (string)item["P1998_4_292"];
                if (string.IsNullOrEmpty(val))
                    item["P1998_4_292"] = DBNull.Value;
            }
            if (item.ContainsKey("P1998_4_293"))
            {
                string val = (string)item["P1998_4_293"];
                if (string.IsNullOrEmpty(val))
                    item["P1998_4_293"] = DBNull.Value;
            }
            if (item.ContainsKey("P1998_4_294"))
            {
                string val = (string)item["P1998_4_294"];
                if (string.IsNullOrEmpty(val))
                    item["P1998_4_294"] = DBNull.Value;
            }
            if (item.ContainsKey("P1998_4_295"))
            {
                string val = (string)item["P1998_4_295"];
                if (string.IsNullOrEmpty(val))
                    item["P1998_4_295"] = DBNull.Value;
            }

            this.Dal.Add(item);
            // Passes the row's Guid key rather than an inner id, and only when P1998_4_294 was
            // supplied.
            if (item.ContainsKey("P1998_4_294"))
                this.SmartUpdate(item["P1998_4_25"]);
            return (Guid)item["P1998_4_25"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid rowID = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", rowID);
            }

            if (changes.ContainsKey("P1998_4_292"))
            {
                string val = (string)changes["P1998_4_292"];
                if (string.IsNullOrEmpty(val))
                    changes["P1998_4_292"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1998_4_293"))
            {
                string val = (string)changes["P1998_4_293"];
                if (string.IsNullOrEmpty(val))
                    changes["P1998_4_293"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1998_4_294"))
            {
                // An empty PageID is stored as DBNull rather than "".
                string val = (string)changes["P1998_4_294"];
                if (string.IsNullOrEmpty(val))
                    changes["P1998_4_294"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1998_4_295"))
            {
                string val = (string)changes["P1998_4_295"];
                if (string.IsNullOrEmpty(val))
                    changes["P1998_4_295"] = DBNull.Value;
            }

            this.Dal.Modify(id, changes);
            // Runs after every modify, even when no page column changed, so SmartUpdate reads the
            // updated row.
            this.SmartUpdate(id);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid rowID = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", rowID);
            }
            // Runs before Dal.Delete so that SmartUpdate's Get reads the page values while the row
            // still exists.
            this.SmartUpdate(id);
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Checks the right against Guid.Empty because a list covers many rows; condition and sort
        /// go to the data layer unchanged.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Unlike List, this method does no rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }
        /// <summary>
        /// Casts the base DalBase to the data-layer ISex, which throws InvalidCastException if
        /// DalBase is another type.
        /// </summary>
        private QuanoRen.MovieModule.Dal.ISex Dal
        {
            get { return (QuanoRen.MovieModule.Dal.ISex)this.DalBase; }
        }

        #endregion
    }
}
