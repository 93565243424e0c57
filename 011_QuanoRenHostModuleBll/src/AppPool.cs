/*
 * Exposes application-pool records over HTTP and keeps a remote host server in step with the local
 * database. ExecuteService reads the Operation query value, copies posted form fields into
 * dictionaries keyed by P1900_3_* names, and dispatches to Add, Modify, Delete or List. Add,
 * Modify and Delete each find the target server's address through a Server object, post the change
 * to that server with InstanceConfig.SendToServer, and only then write to the data layer. Get,
 * Add, Modify, Delete and List call ValidateRight first when CheckRight is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using QuanoRen.HostModule.Dal;

namespace QuanoRen.HostModule.Bll
{
    /// <summary>
    /// Business-layer object for one record type. All persistence goes through the Dal property,
    /// which is the base class's DalBase cast to the data-layer IAppPool interface.
    /// </summary>
    public class AppPool : DbObjectBase, IAppPool
    {
        /// <summary>
        /// All four values go straight to DbObjectBase. The data methods later read InstanceID,
        /// Lang and CheckRight from there.
        /// </summary>
        public AppPool(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Returns the new record's Guid for Add and a DataTable for List. Modify and Delete return
        /// null, and an unknown or missing Operation throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            // The comparison below is exact and case-sensitive, so "add" falls through to the
            // exception branch.
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                // Only fields that were actually posted are added. An absent form field leaves its
                // key out entirely, while a posted empty string is kept as an empty value. Each
                // form name maps to one fixed key, from P1900_3_48 to P1900_3_70.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string inputValue = null;
                // ServerID must be posted. Add later reads P1900_3_48 unconditionally and parses
                // it as a Guid, so a missing key or a malformed value throws there.
                inputValue = context.Request.Form["ServerID"];
                if (inputValue != null)
                {
                    item["P1900_3_48"] = inputValue;
                }

                inputValue = context.Request.Form["Name"];
                if (inputValue != null)
                {
                    item["P1900_3_49"] = inputValue;
                }

                inputValue = context.Request.Form["CPUResetInterval"];
                if (inputValue != null)
                {
                    item["P1900_3_50"] = inputValue;
                }

                inputValue = context.Request.Form["CPULimit"];
                if (inputValue != null)
                {
                    item["P1900_3_51"] = inputValue;
                }

                inputValue = context.Request.Form["CPUAction"];
                if (inputValue != null)
                {
                    item["P1900_3_52"] = inputValue;
                }

                inputValue = context.Request.Form["PeriodicRestartTime"];
                if (inputValue != null)
                {
                    item["P1900_3_53"] = inputValue;
                }

                inputValue = context.Request.Form["PeriodicRestartRequests"];
                if (inputValue != null)
                {
                    item["P1900_3_54"] = inputValue;
                }

                inputValue = context.Request.Form["PeriodicRestartPrivateMemory"];
                if (inputValue != null)
                {
                    item["P1900_3_55"] = inputValue;
                }

                inputValue = context.Request.Form["PeriodicRestartMemory"];
                if (inputValue != null)
                {
                    item["P1900_3_56"] = inputValue;
                }

                inputValue = context.Request.Form["IdleTimeout"];
                if (inputValue != null)
                {
                    item["P1900_3_57"] = inputValue;
                }

                inputValue = context.Request.Form["AppPoolQueueLength"];
                if (inputValue != null)
                {
                    item["P1900_3_58"] = inputValue;
                }

                inputValue = context.Request.Form["PingingEnabled"];
                if (inputValue != null)
                {
                    item["P1900_3_59"] = inputValue;
                }

                inputValue = context.Request.Form["PingInterval"];
                if (inputValue != null)
                {
                    item["P1900_3_60"] = inputValue;
                }

                inputValue = context.Request.Form["RapidFailProtection"];
                if (inputValue != null)
                {
                    item["P1900_3_61"] = inputValue;
                }

                inputValue = context.Request.Form["RapidFailProtectionMaxCrashes"];
                if (inputValue != null)
                {
                    item["P1900_3_62"] = inputValue;
                }

                inputValue = context.Request.Form["RapidFailProtectionInterval"];
                if (inputValue != null)
                {
                    item["P1900_3_63"] = inputValue;
                }

                inputValue = context.Request.Form["StartupTimeLimit"];
                if (inputValue != null)
                {
                    item["P1900_3_64"] = inputValue;
                }

                inputValue = context.Request.Form["ShutdownTimeLimit"];
                if (inputValue != null)
                {
                    item["P1900_3_65"] = inputValue;
                }

                inputValue = context.Request.Form["AppPoolIdentityType"];
                if (inputValue != null)
                {
                    item["P1900_3_66"] = inputValue;
                }

                inputValue = context.Request.Form["WAMUserName"];
                if (inputValue != null)
                {
                    item["P1900_3_67"] = inputValue;
                }

                inputValue = context.Request.Form["WAMUserPass"];
                if (inputValue != null)
                {
                    item["P1900_3_68"] = inputValue;
                }

                inputValue = context.Request.Form["MaxHostCount"];
                if (inputValue != null)
                {
                    item["P1900_3_69"] = inputValue;
                }

                inputValue = context.Request.Form["IsClosed"];
                if (inputValue != null)
                {
                    item["P1900_3_70"] = inputValue;
                }

                // ExecuteService never puts P1900_3_46 into the item, so Add always generates a
                // fresh record Guid for requests coming through this path.
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // ID is the integer inner ID, not the Guid. A missing ID converts to 0, and a
                // non-numeric one throws.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                // This uses the same form-to-key mapping as Add, so a Modify request only touches
                // the columns it posts.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string inputValue = null;
                inputValue = context.Request.Form["ServerID"];
                if (inputValue != null)
                {
                    changes["P1900_3_48"] = inputValue;
                }

                inputValue = context.Request.Form["Name"];
                if (inputValue != null)
                {
                    changes["P1900_3_49"] = inputValue;
                }

                inputValue = context.Request.Form["CPUResetInterval"];
                if (inputValue != null)
                {
                    changes["P1900_3_50"] = inputValue;
                }

                inputValue = context.Request.Form["CPULimit"];
                if (inputValue != null)
                {
                    changes["P1900_3_51"] = inputValue;
                }

                inputValue = context.Request.Form["CPUAction"];
                if (inputValue != null)
                {
                    changes["P1900_3_52"] = inputValue;
                }

                inputValue = context.Request.Form["PeriodicRestartTime"];
                if (inputValue != null)
                {
                    changes["P1900_3_53"] = inputValue;
                }

                inputValue = context.Request.Form["PeriodicRestartRequests"];
                if (inputValue != null)
                {
                    changes["P1900_3_54"] = inputValue;
                }

                inputValue = context.Request.Form["PeriodicRestartPrivateMemory"];
                if (inputValue != null)
                {
                    changes["P1900_3_55"] = inputValue;
                }

                inputValue = context.Request.Form["PeriodicRestartMemory"];
                if (inputValue != null)
                {
                    changes["P1900_3_56"] = inputValue;
                }

                inputValue = context.Request.Form["IdleTimeout"];
                if (inputValue != null)
                {
                    changes["P1900_3_57"] = inputValue;
                }

                inputValue = context.Request.Form["AppPoolQueueLength"];
                if (inputValue != null)
                {
                    changes["P1900_3_58"] = inputValue;
                }

                inputValue = context.Request.Form["PingingEnabled"];
                if (inputValue != null)
                {
                    changes["P1900_3_59"] = inputValue;
                }

                inputValue = context.Request.Form["PingInterval"];
                if (inputValue != null)
                {
                    changes["P1900_3_60"] = inputValue;
                }

                inputValue = context.Request.Form["RapidFailProtection"];
                if (inputValue != null)
                {
                    changes["P1900_3_61"] = inputValue;
                }

                inputValue = context.Request.Form["RapidFailProtectionMaxCrashes"];
                if (inputValue != null)
                {
                    changes["P1900_3_62"] = inputValue;
                }

                inputValue = context.Request.Form["RapidFailProtectionInterval"];
                if (inputValue != null)
                {
                    changes["P1900_3_63"] = inputValue;
                }

                inputValue = context.Request.Form["StartupTimeLimit"];
                if (inputValue != null)
                {
                    changes["P1900_3_64"] = inputValue;
                }

                inputValue = context.Request.Form["ShutdownTimeLimit"];
                if (inputValue != null)
                {
                    changes["P1900_3_65"] = inputValue;
                }

                inputValue = context.Request.Form["AppPoolIdentityType"];
                if (inputValue != null)
                {
                    changes["P1900_3_66"] = inputValue;
                }

                inputValue = context.Request.Form["WAMUserName"];
                if (inputValue != null)
                {
                    changes["P1900_3_67"] = inputValue;
                }

                inputValue = context.Request.Form["WAMUserPass"];
                if (inputValue != null)
                {
                    changes["P1900_3_68"] = inputValue;
                }

                inputValue = context.Request.Form["MaxHostCount"];
                if (inputValue != null)
                {
                    changes["P1900_3_69"] = inputValue;
                }

                inputValue = context.Request.Form["IsClosed"];
                if (inputValue != null)
                {
                    changes["P1900_3_70"] = inputValue;
                }

                // No result is set here, so a successful Modify returns null to the caller.
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string idStr = context.Request.QueryString["ID"];
                // ID holds one or more inner IDs separated by '|'. For example, "4|9|" deletes 4
                // and then 9, skipping the trailing empty piece. Each Delete is a separate call
                // with its own right check and remote post, so if one fails, the earlier ones stay
                // done.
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
                // -1 marks Page or PageSize as not supplied. The values pass unchanged to List,
                // and the data layer decides what -1 means.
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

                // Condition and Sort reach the data layer as raw strings and may be null.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = List(page, pageSize, condition, sort);
            }
            else
            {
                // The message is a key string rather than display text. It is raised for any
                // Operation other than the four handled above.
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// The two ID lookups translate between the integer inner ID and the record Guid. Like
        /// GetRecordCount, they go straight to the data layer without a ValidateRight call.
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
            // The right check needs the record's Guid, so the inner ID is resolved first. The read
            // below happens only if ValidateRight returns without throwing.
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        /// <summary>
        /// Normalizes the item, posts it to the host server found through P1900_3_48, then stores
        /// it locally and returns the Guid in P1900_3_46. The caller's dictionary is changed in
        /// place.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // Guid.Empty is passed because no record exists yet to check against.
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty P1900_3_46 gets a new Guid. A value that is present but not
            // already a Guid is parsed from its string form, and a malformed string throws.
            if (!item.ContainsKey("P1900_3_46") || item["P1900_3_46"].ToString() == string.Empty)
            {
                item["P1900_3_46"] = Guid.NewGuid();
            }
            else if (!(item["P1900_3_46"] is Guid))
            {
                item["P1900_3_46"] = new Guid(item["P1900_3_46"].ToString());
            }

            // P1900_3_48 is required here. It becomes a Guid both for storage and for the server
            // lookup below.
            if (!(item["P1900_3_48"] is Guid))
            {
                item["P1900_3_48"] = new Guid(item["P1900_3_48"].ToString());
            }

            // The config object is disposed at the end of this block, after SendToServer has run.
            using (InstanceConfig conf = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                string host = string.Empty;
                // Only the P1900_1_11 entry of these settings is read here. It fills the port
                // position of the URL built below.
                Dictionary<string, string> config = conf.GetHostServerSettings();

                using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                {
                    // Requests page 1 with size 1, filtered by the server's Guid, and takes row 0.
                    // If no server matches, indexing Rows[0] throws before anything is sent or
                    // stored.
                    DataTable dt = server.List(1, 1, "P1900_2_32=" + item["P1900_3_48"], null);
                    host = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + config["P1900_1_11"] + "/?Object=AppPool&Operation=Add";
                }

                // Builds a body of key=value pairs joined by '&', using the P1900_3_* keys rather
                // than the form names. For two entries K1="a" and K2="b", the result is
                // "K1=a&K2=b".
                StringBuilder formFields = new StringBuilder();
                foreach (var field in item)
                {
                    if (formFields.Length > 0)
                    {
                        formFields.Append("&");
                    }

                    // Values go through ToString before encoding, so Guids such as P1900_3_46 and
                    // P1900_3_48 are sent in their text form.
                    formFields.Append(field.Key + "=" + HttpUtility.UrlEncodeUnicode(field.Value.ToString()));
                }

                // The local insert below runs only after this call returns, so an exception from
                // SendToServer leaves the database unchanged.
                conf.SendToServer(host, formFields);
            }

            this.Dal.Add(item);
            // Returns the Guid set or parsed above, which the remote server also received in the
            // posted body.
            return (Guid)item["P1900_3_46"];
        }

        /// <summary>
        /// Posts the changes to the server that currently holds the pool, then applies them
        /// locally. Unlike Add, it never creates or parses P1900_3_46.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // P1900_3_48 is converted only when present, since a Modify may leave the server
            // unchanged.
            if (changes.ContainsKey("P1900_3_48") && !(changes["P1900_3_48"] is Guid))
            {
                changes["P1900_3_48"] = new Guid(changes["P1900_3_48"].ToString());
            }

            using (InstanceConfig conf = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                // The stored record is read before any change, so the target server and the Name
                // in the URL come from the old P1900_3_48 and P1900_3_49. A change that moves or
                // renames the pool is therefore posted to the old server under the old name.
                var oldAppSite = this.Dal.Get(id);
                Dictionary<string, string> config = conf.GetHostServerSettings();
                string host = string.Empty;
                using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                {
                    DataTable dt = server.List(1, 1, "P1900_2_32=" + oldAppSite["P1900_3_48"], null);
                    host = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + config["P1900_1_11"] + "/?Object=AppPool&Operation=Modify&Name=" + oldAppSite["P1900_3_49"];
                }

                StringBuilder formFields = new StringBuilder();
                // Uses the same encoding as Add. Only the changed keys are sent, and an empty
                // changes dictionary posts an empty body.
                foreach (var item in changes)
                {
                    if (formFields.Length > 0)
                    {
                        formFields.Append("&");
                    }

                    formFields.Append(item.Key + "=" + HttpUtility.UrlEncodeUnicode(item.Value.ToString()));
                }

                conf.SendToServer(host, formFields);
            }

            // This runs after the remote post, so an exception there skips the local update.
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Tells the host server to drop the pool, addressed by its stored Name, then deletes the
        /// local row.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            using (InstanceConfig conf = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                var oldAppSite = this.Dal.Get(id);
                Dictionary<string, string> config = conf.GetHostServerSettings();
                string host = string.Empty;
                using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                {
                    // As in Add, a missing server row makes Rows[0] throw, so neither the remote
                    // post nor the local delete happens.
                    DataTable dt = server.List(1, 1, "P1900_2_32=" + oldAppSite["P1900_3_48"], null);
                    host = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + config["P1900_1_11"] + "/?Object=AppPool&Operation=Delete&Name=" + oldAppSite["P1900_3_49"];
                }

                // A null body is passed because the operation and Name travel entirely in the URL.
                conf.SendToServer(host, null);
            }

            this.Dal.Delete(id);
        }

        /// <summary>
        /// Checks the List right with Guid.Empty, since the query spans many records, then passes
        /// all four arguments through unchanged.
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
        /// Casts DalBase on every access. If the base holds a different data-layer type, the cast
        /// throws InvalidCastException.
        /// </summary>
        private QuanoRen.HostModule.Dal.IAppPool Dal
        {
            get
            {
                return (QuanoRen.HostModule.Dal.IAppPool)this.DalBase;
            }
        }
    }
}
