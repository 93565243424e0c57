/*
 * Handles delivery records over HTTP, writing only to the local data layer. ExecuteService maps
 * posted form fields to P1900_19_* keys and calls Add, Modify, Delete or List. Add and Modify
 * normalize values before storing them. Guid keys are parsed, an empty OrderDetailID becomes
 * DBNull, Time becomes a DateTime, and an empty Memo becomes DBNull. Add also fills the record
 * Guid and, when a current user is known, that user's name and Guid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using QuanoRen.HostModule.Dal;

namespace QuanoRen.HostModule.Bll
{
    /// <summary>
    /// Persistence goes through Dal, which is the base DalBase cast to the data-layer IDelivery
    /// interface.
    /// </summary>
    public class Delivery : DbObjectBase, IDelivery
    {
        public Delivery(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string inputValue = null;
                // Number and OrderID are stored even when not posted, so both keys are always
                // present. A missing OrderID leaves null under P1900_19_313, and the Guid parse in
                // Add then throws.
                item["P1900_19_312"] = context.Request.Form["Number"];
                item["P1900_19_313"] = context.Request.Form["OrderID"];
                inputValue = context.Request.Form["OrderDetailID"];
                if (inputValue != null)
                {
                    item["P1900_19_314"] = inputValue;
                }

                inputValue = context.Request.Form["Amount"];
                if (inputValue != null)
                {
                    item["P1900_19_315"] = inputValue;
                }

                inputValue = context.Request.Form["Time"];
                if (inputValue != null)
                {
                    item["P1900_19_316"] = inputValue;
                }

                inputValue = context.Request.Form["Memo"];
                if (inputValue != null)
                {
                    item["P1900_19_317"] = inputValue;
                }

                result = Add(item);
            }
            else if (operation == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> changes = new Dictionary<string, object>();
                string inputValue = null;

                // Number is not read here, so a Modify request cannot change P1900_19_312.
                inputValue = context.Request.Form["OrderID"];
                if (inputValue != null)
                {
                    changes["P1900_19_313"] = inputValue;
                }

                inputValue = context.Request.Form["OrderDetailID"];
                if (inputValue != null)
                {
                    changes["P1900_19_314"] = inputValue;
                }

                inputValue = context.Request.Form["Amount"];
                if (inputValue != null)
                {
                    changes["P1900_19_315"] = inputValue;
                }

                inputValue = context.Request.Form["Time"];
                if (inputValue != null)
                {
                    changes["P1900_19_316"] = inputValue;
                }

                inputValue = context.Request.Form["Memo"];
                if (inputValue != null)
                {
                    changes["P1900_19_317"] = inputValue;
                }

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string idStr = context.Request.QueryString["ID"];
                // ID is a '|'-separated list. For example, "2|5" deletes 2 and then 5, with empty
                // pieces skipped. Each Delete runs separately with its own right check.
                string[] ids = idStr.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string inputValue = null;
                // -1 stands for an absent Page or PageSize and is handed to the data layer as is.
                int page = -1;
                inputValue = context.Request.QueryString["Page"];
                if (inputValue != null)
                {
                    page = Convert.ToInt32(inputValue);
                }

                int pageSize = -1;
                inputValue = context.Request.QueryString["PageSize"];
                if (inputValue != null)
                {
                    pageSize = Convert.ToInt32(inputValue);
                }

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = List(page, pageSize, condition, sort);
            }
            else
            {
                // Raised for any Operation value other than the four handled above.
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// These ID lookups and GetRecordCount call the data layer without ValidateRight.
        /// </summary>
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
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A new Guid is generated when the key is absent or empty. Otherwise a non-Guid value
            // is parsed from its string form.
            if (!item.ContainsKey("P1900_19_310") || item["P1900_19_310"].ToString() == string.Empty)
            {
                item["P1900_19_310"] = Guid.NewGuid();
            }
            else if (!(item["P1900_19_310"] is Guid))
            {
                item["P1900_19_310"] = new Guid(item["P1900_19_310"].ToString());
            }

            if (!(item["P1900_19_313"] is Guid))
            {
                item["P1900_19_313"] = new Guid(item["P1900_19_313"].ToString());
            }

            // A value equal to string.Empty or to Guid.Empty's text is stored as DBNull. Any other
            // value must parse as a Guid or this throws.
            if (item.ContainsKey("P1900_19_314"))
            {
                string value = item["P1900_19_314"].ToString();
                if (value != string.Empty && value != Guid.Empty.ToString())
                {
                    item["P1900_19_314"] = new Guid(value);
                }
                else
                {
                    item["P1900_19_314"] = DBNull.Value;
                }
            }

            // Convert.ToDateTime parses the posted string using the current culture, and an empty
            // string throws. Without a Time key, Add stamps DateTime.Now, which is server local
            // time.
            if (item.ContainsKey("P1900_19_316"))
            {
                item["P1900_19_316"] = Convert.ToDateTime(item["P1900_19_316"]);
            }
            else
            {
                item["P1900_19_316"] = DateTime.Now;
            }

            if (item.ContainsKey("P1900_19_317"))
            {
                // The direct cast expects a string value, as ExecuteService supplies. A null or
                // empty value becomes DBNull.
                string strValue = (string)item["P1900_19_317"];
                if (string.IsNullOrEmpty(strValue))
                {
                    item["P1900_19_317"] = DBNull.Value;
                }
            }

            // When Manager.User is set, its "Name" and "ID" entries are recorded, and ID must
            // parse as a Guid. With no user, P1900_19_318 and P1900_19_319 stay absent.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                item["P1900_19_318"] = user["Name"];
                item["P1900_19_319"] = new Guid(user["ID"]);
            }

            this.Dal.Add(item);

            return (Guid)item["P1900_19_310"];
        }

        /// <summary>
        /// Applies the same normalization as Add without the defaults. It creates no new Guid, has
        /// no current-time fallback for P1900_19_316, and adds no user fields.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1900_19_313") && !(changes["P1900_19_313"] is Guid))
            {
                changes["P1900_19_313"] = new Guid(changes["P1900_19_313"].ToString());
            }

            if (changes.ContainsKey("P1900_19_314"))
            {
                string value = changes["P1900_19_314"].ToString();
                if (value != string.Empty && value != Guid.Empty.ToString())
                {
                    changes["P1900_19_314"] = new Guid(value);
                }
                else
                {
                    changes["P1900_19_314"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1900_19_316"))
            {
                changes["P1900_19_316"] = Convert.ToDateTime(changes["P1900_19_316"]);
            }

            if (changes.ContainsKey("P1900_19_317"))
            {
                string strValue = (string)changes["P1900_19_317"];
                if (string.IsNullOrEmpty(strValue))
                {
                    changes["P1900_19_317"] = DBNull.Value;
                }
            }

            this.Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Deletion is local only; no remote server is contacted.
            this.Dal.Delete(id);
        }

        /// <summary>
        /// The right is checked with Guid.Empty because the query is not tied to one record.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Casts DalBase on every access and throws InvalidCastException if it holds another type.
        /// </summary>
        private QuanoRen.HostModule.Dal.IDelivery Dal
        {
            get
            {
                return (QuanoRen.HostModule.Dal.IDelivery)this.DalBase;
            }
        }
    }
}
