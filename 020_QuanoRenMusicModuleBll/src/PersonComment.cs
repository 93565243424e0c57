/*
 * Handles comment records that belong to a person, turning HTTP requests into rights-checked calls
 * on the data-access layer. ExecuteService routes the Add, Modify, Delete, Check, UnCheck and List
 * operations, building field dictionaries from form and query values and taking creator details
 * from Manager.User when it is set. The public methods call ValidateRight when CheckRight is set,
 * and SetsChecked decides whether a write also needs the Check right. Add and Modify convert IDs
 * to Guid, times to DateTime and empty ToID values to DBNull before calling Dal. Check and UnCheck
 * write only the checked flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.Bll
{
    public partial class PersonComment : DbObjectBase, IPersonComment
    {
        /// <summary>
        /// Forwards the instance ID, language, rights flag and database name unchanged to
        /// DbObjectBase.
        /// </summary>
        public PersonComment(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        public override object ExecuteService(HttpContext context)
        {
            object o = null;
            string op = context.Request.QueryString["Operation"];

            if (op == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                // PersonID is always put in the dictionary, even when the form lacks it. Add
                // converts it to a Guid, so it must hold GUID text.
                item["P1999_22_321"] = context.Request.Form["PersonID"];
                string str = null;

                str = context.Request.Form["ToID"];

                if (str != null) item["P1999_22_322"] = str;
                str = context.Request.Form["Content"];

                if (str != null) item["P1999_22_323"] = str;
                str = context.Request.Form["IsChecked"];

                if (str != null) item["P1999_22_330"] = str;

                // Creator fields from the form are only a fallback. When Manager.User is set, its
                // Name and ID overwrite them below.
                str = context.Request.Form["Creator"];

                if(str != null) item["P1999_22_324"] = str;
                str = context.Request.Form["CreatorID"];

                if(str != null) item["P1999_22_325"] = str;
                Dictionary<string, string> user = Manager.User;

                if (user != null)
                {
                    item["P1999_22_324"] = user["Name"];
                    item["P1999_22_325"] = user["ID"];
                }

                o = Add(item);
            }
            else if (op == "Modify")
            {
                // ID must be numeric text: Convert.ToInt32 returns 0 when it is missing and throws
                // on other text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();

                string str = context.Request.Form["ToID"];

                if (str != null) item["P1999_22_322"] = str;

                str = context.Request.Form["Content"];

                if (str != null) item["P1999_22_323"] = str;

                str = context.Request.Form["IsChecked"];

                if (str != null) item["P1999_22_330"] = str;

                // UpdateTime is taken from the form only when it is sent. Modify does not fill it
                // in otherwise.
                str = context.Request.Form["UpdateTime"];

                if (str != null) item["P1999_22_329"] = str;

                Modify(id, item);
            }
            else if (op == "Delete")
            {
                string idstr = context.Request.QueryString["ID"];

                // ID is a '|'-separated list. For "5||9", Delete runs for 5 and 9, and the empty
                // middle part is skipped.
                string[] ids = idstr.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (op == "Check")
            {
                string idstr = context.Request.QueryString["ID"];

                // Uses the same '|'-separated ID list as Delete, marking each entry checked one
                // call at a time.
                string[] ids = idstr.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Check(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (op == "UnCheck")
            {
                string idstr = context.Request.QueryString["ID"];

                string[] ids = idstr.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        UnCheck(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (op == "List")
            {
                string str = null;

                // -1 reaches Dal.List whenever Page or PageSize is missing from the query.
                int page = -1;

                str = context.Request.QueryString["Page"];

                if (str != null) page = Convert.ToInt32(str);
                int pageSize = -1;

                str = context.Request.QueryString["PageSize"];

                if (str != null) pageSize = Convert.ToInt32(str);
                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                o = List(page, pageSize, condition, sort);
            }
            else
            {
                // Any other Operation value, or none at all, ends the request with this exception.
                throw new Exception("lang_header_param");
            }

            return o;
        }

        #region IPersonComment interface

        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        public Dictionary<string, object> Get(object id)
        {
            // The inner ID is turned into the record's GUID because ValidateRight works on GUIDs.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                ValidateRight("Get", guid);
            }

            return Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                // A new comment is checked against Guid.Empty. If it already arrives marked as
                // checked, the caller also needs the Check right.
                ValidateRight("Add", Guid.Empty);

                if (SetsChecked(item)) ValidateRight("Check", Guid.Empty);
            }

            //GUID
            if (!item.ContainsKey("P1999_22_319") || item["P1999_22_319"].ToString() == string.Empty)
            {
                // A missing or empty GUID is generated and GUID text is parsed, so the stored and
                // returned value is a Guid, or the constructor throws.
                item["P1999_22_319"] = Guid.NewGuid();
            }
            else if (!(item["P1999_22_319"] is Guid))
            {
                item["P1999_22_319"] = new Guid(item["P1999_22_319"].ToString());
            }
            
            {
                //PersonID
                if (!(item["P1999_22_321"] is Guid))
                {
                    // PersonID must exist in item. Any value that is not already a Guid is parsed
                    // from its text.
                    item["P1999_22_321"] = new Guid(item["P1999_22_321"].ToString());
                }

                //ToID
                if (item.ContainsKey("P1999_22_322"))
                {
                    string str = item["P1999_22_322"].ToString();
                    
                    // An empty ToID, or one equal to Guid.Empty's text, is stored as DBNull. Any
                    // other text must parse as a Guid.
                    if (string.IsNullOrEmpty(str) || str == Guid.Empty.ToString())
                    {
                        item["P1999_22_322"] = System.DBNull.Value;
                    }
                    else
                    {
                        item["P1999_22_322"] = new Guid(str);
                    }
                }

                //CreatorID
                if (item.ContainsKey("P1999_22_325"))
                {
                    // CreatorID goes through ToString and is parsed back, so both a Guid and GUID
                    // text are accepted.
                    item["P1999_22_325"] = new Guid(item["P1999_22_325"].ToString());
                }

                //CreateTime
                if (item.ContainsKey("P1999_22_326"))
                {
                    // A given creation time is converted with Convert.ToDateTime. A missing one
                    // defaults to the server's current local time.
                    item["P1999_22_326"] = Convert.ToDateTime(item["P1999_22_326"]);
                }
                else
                {
                    item["P1999_22_326"] = System.DateTime.Now;
                }

                //UpdateTime
                if (item.ContainsKey("P1999_22_329"))
                {
                    // UpdateTime follows the same rule, so a brand-new comment gets the same kind
                    // of default for both times.
                    item["P1999_22_329"] = Convert.ToDateTime(item["P1999_22_329"]);
                }
                else
                {
                    item["P1999_22_329"] = System.DateTime.Now;
                }
            }

            Dal.Add(item);

            return (Guid)item["P1999_22_319"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                // Rights are checked on the record's GUID, so the inner ID is resolved first.
                Guid guid = Dal.GetGuidFromInnerID(id);

                ValidateRight("Modify", guid);

                // Setting the flag to a checked value also needs the Check right. Clearing it
                // needs only the Modify right.
                if (SetsChecked(changes)) ValidateRight("Check", guid);
            }

            {
                //ToID
                if (changes.ContainsKey("P1999_22_322"))
                {
                    // Applies the same ToID rule as Add: empty or Guid.Empty text becomes DBNull,
                    // and other text becomes a Guid.
                    string str = changes["P1999_22_322"].ToString();
                    
                    if (string.IsNullOrEmpty(str) || str == Guid.Empty.ToString())
                    {
                        changes["P1999_22_322"] = System.DBNull.Value;
                    }
                    else
                    {
                        changes["P1999_22_322"] = new Guid(str);
                    }
                }

                //变更处理
                Dictionary<string, string> userItem = Manager.User;

                // When a user is signed in, the updater name and ID always come from Manager.User,
                // and the ID must be GUID text. Without a user, any updater values in changes are
                // kept as given.
                if (userItem != null)
                {
                    //Updater
                    changes["P1999_22_327"] = userItem["Name"];

                    //UpdaterID
                    changes["P1999_22_328"] = new Guid(userItem["ID"]);
                }

                //UpdateTime
                if (changes.ContainsKey("P1999_22_329"))
                {
                    // Unlike Add, a missing UpdateTime is not defaulted, so the stored time
                    // changes only when the caller sends one.
                    changes["P1999_22_329"] = Convert.ToDateTime(changes["P1999_22_329"]);
                }
            }

            Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                ValidateRight("Delete", guid);
            }

            Dal.Delete(id);
        }

        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                ValidateRight("Check", guid);
            }

            // Check writes only the flag through Dal.Modify and skips Modify above, so no updater
            // fields or UpdateTime are set.
            Dictionary<string, object> changes = new Dictionary<string, object>();

            changes["P1999_22_330"] = true;

            Dal.Modify(id, changes);
        }

        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                // UnCheck is guarded by its own UnCheck right rather than Check.
                ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();

            // Like Check, this writes only the flag and leaves updater fields and times untouched.
            changes["P1999_22_330"] = false;

            Dal.Modify(id, changes);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                // A listing is not tied to one record, so Guid.Empty is checked.
                ValidateRight("List", Guid.Empty);
            }

            return Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            // Counting calls no ValidateRight, whatever CheckRight is set to.
            return Dal.GetRecordCount(condition);
        }

        #endregion

        /// <summary>
        /// Tells whether item would set the checked flag. The value becomes trimmed text. A missing
        /// key, null, "", "0" or text that bool.TryParse reads as false, such as "False", gives
        /// false. Anything else, such as true, "1", "yes" or "on", gives true.
        /// </summary>
        private bool SetsChecked(Dictionary<string, object> item)
        {
            if (!item.ContainsKey("P1999_22_330")) return false;

            string s = Convert.ToString(item["P1999_22_330"]).Trim();
            bool b;

            return !(s.Length == 0 || s == "0" || (bool.TryParse(s, out b) && !b));
        }

        /// <summary>
        /// Treats DalBase as the comment data-access interface. A DalBase of another type makes the
        /// cast throw InvalidCastException.
        /// </summary>
        private QuanoRen.MusicModule.Dal.IPersonComment Dal
        {
            get { return (QuanoRen.MusicModule.Dal.IPersonComment)DalBase; }
        }
    }
}
