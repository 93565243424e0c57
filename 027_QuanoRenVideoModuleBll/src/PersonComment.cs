/*
 * Serves a comment record tied to the PersonID form value, through one HTTP entry point and a set
 * of typed methods. ExecuteService picks a branch from the Operation query value and collects form
 * or query values into a dictionary keyed by P1989_20_* names. Add, Modify, Delete, Check, UnCheck
 * and List each test the caller's right through ValidateRight when CheckRight is true. They then
 * normalise values into Guid, DateTime or DBNull.Value and pass them to the Dal, which is the
 * inherited DalBase cast to its typed interface.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

using QuanoRen;

using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.Bll
{
    public class PersonComment : DbObjectBase, IPersonComment
    {
        public PersonComment(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Operation is compared case-sensitively. Add returns the new Guid, List returns a
        /// DataTable, and the remaining branches return null. An unknown or missing Operation
        /// throws an Exception with the message lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnObj = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string val = null;

// PersonID is copied even when null, and in that case Add fails on the ToString call before
// reaching the Dal.
item["P1989_20_283"] = context.Request.Form["PersonID"];
val = context.Request.Form["ToID"];
if(val != null)
{
    item["P1989_20_284"] = val;
}
val = context.Request.Form["Content"];
if(val != null)
{
    item["P1989_20_285"] = val;
}
val = context.Request.Form["IsChecked"];
if(val != null)
{
    // The extra Check right is required only when IsChecked is truthy. For example, "1" or "yes"
    // demand it, while "false" or "FALSE", "0" and "" do not. Guid.Empty stands for the record
    // because it does not exist yet.
    if (this.CheckRight == true && !val.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase) && val != "0" && val != "")
    {
        this.ValidateRight("Check", Guid.Empty);
    }
    item["P1989_20_292"] = val;
}
val = context.Request.Form["Creator"];
if(val != null)
{
    item["P1989_20_286"] = val;
}
val = context.Request.Form["CreatorID"];
if(val != null)
{
    item["P1989_20_287"] = val;
}
// The signed-in user takes precedence, because writing after the Creator and CreatorID reads
// replaces the posted values. The posted values are used only without a user.
Dictionary<string, string> user = this.Manager.User;
if(user != null)
{
    item["P1989_20_286"] = user["Name"];
    item["P1989_20_287"] = user["ID"];
}

                returnObj = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // A missing ID converts to 0, and malformed text throws.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
                string val = null;

val = context.Request.Form["ToID"];
if(val != null)
{
    item["P1989_20_284"] = val;
}
val = context.Request.Form["Content"];
if(val != null)
{
    item["P1989_20_285"] = val;
}
val = context.Request.Form["IsChecked"];
if(val != null)
{
    if (this.CheckRight == true && !val.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase) && val != "0" && val != "")
    {
        // The Check right is tested against this record's Guid, resolved from the numeric id.
        this.ValidateRight("Check", this.Dal.GetGuidFromInnerID(id));
    }
    item["P1989_20_292"] = val;
}
// UpdateTime stays a string here, and Modify turns it into a DateTime.
val = context.Request.Form["UpdateTime"];
if(val != null)
{
    item["P1989_20_291"] = val;
}

                this.Modify(id, item);
            }
            else if (operation == "Delete")
            {
                // ID is a '|'-separated list of numeric ids. For example, "12||15" deletes 12 and
                // 15 and skips the empty entry between them. A null ID throws at Split, and ids
                // processed before a failing one stay deleted.
                string ID = context.Request.QueryString["ID"];
                string[] arrId = ID.Split('|');
                for (int i = 0; i < arrId.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrId[i]))
                    {
                        this.Delete(Convert.ToInt32(arrId[i]));
                    }
                }
            }
            else if (operation == "Check")
            {
                // Check and UnCheck walk the same id list format as Delete.
                string ID = context.Request.QueryString["ID"];
                string[] arrId = ID.Split('|');
                for (int i = 0; i < arrId.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrId[i]))
                    {
                        this.Check(Convert.ToInt32(arrId[i]));
                    }
                }
            }
            else if (operation == "UnCheck")
            {
                string ID = context.Request.QueryString["ID"];
                string[] arrId = ID.Split('|');
                for (int i = 0; i < arrId.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrId[i]))
                    {
                        this.UnCheck(Convert.ToInt32(arrId[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string val = null;

                // Both Page and PageSize stay -1 when the query value is absent, and that -1 is
                // what reaches the Dal.
                int Page = -1;
val = context.Request.QueryString["Page"];
if(val != null)
{
    Page = Convert.ToInt32(val);
}

                int PageSize = -1;
val = context.Request.QueryString["PageSize"];
if(val != null)
{
    PageSize = Convert.ToInt32(val);
}

                // Condition and Sort go to the Dal exactly as received, possibly null.
                string Condition = context.Request.QueryString["Condition"];

                string Sort = context.Request.QueryString["Sort"];

                returnObj = this.List(Page, PageSize, Condition, Sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return returnObj;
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
            // When rights are checked, the id is resolved to its Guid so that Get is validated per
            // record.
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight == true)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

            // The key P1989_20_281 is parsed from supplied text or newly generated, and it becomes
            // the return value of Add.
            if (item.ContainsKey("P1989_20_281"))
            {
                item["P1989_20_281"] = new Guid(item["P1989_20_281"].ToString());
            }
            else
            {
                item["P1989_20_281"] = Guid.NewGuid();
            }

            // A value that is already a Guid is kept as is, and anything else goes through Guid
            // parsing, which throws on bad text.
            if (!(item["P1989_20_283"] is Guid))
            {
                item["P1989_20_283"] = new Guid(item["P1989_20_283"].ToString());
            }

            if (item.ContainsKey("P1989_20_284"))
            {
                // Blank text or the string form of Guid.Empty is stored as DBNull.Value, and other
                // text must parse as a Guid.
                string val = item["P1989_20_284"].ToString();
                if ((val == string.Empty) || (val == Guid.Empty.ToString()))
                {
                    item["P1989_20_284"] = DBNull.Value;
                }
                else
                {
                    item["P1989_20_284"] = new Guid(val);
                }
            }

            if (item.ContainsKey("P1989_20_287"))
            {
                item["P1989_20_287"] = new Guid(item["P1989_20_287"].ToString());
            }

            // Missing P1989_20_288 and P1989_20_291 values are set to the local DateTime.Now, and
            // supplied ones go through Convert.ToDateTime.
            if (item.ContainsKey("P1989_20_288"))
            {
                item["P1989_20_288"] = Convert.ToDateTime(item["P1989_20_288"]);
            }
            else
            {
                item["P1989_20_288"] = DateTime.Now;
            }

            if (item.ContainsKey("P1989_20_291"))
            {
                item["P1989_20_291"] = Convert.ToDateTime(item["P1989_20_291"]);
            }
            else
            {
                item["P1989_20_291"] = DateTime.Now;
            }

            this.Dal.Add(item);

            // The caller gets back the Guid, not the inner int id.
            return (Guid)item["P1989_20_281"];
        }

        /// <summary>
        /// Apart from the user keys below, the Dal receives only the keys the caller put in
        /// changes.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight == true)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1989_20_284"))
            {
                string val = changes["P1989_20_284"].ToString();
                if ((val == string.Empty) || (val == Guid.Empty.ToString()))
                {
                    changes["P1989_20_284"] = DBNull.Value;
                }
                else
                {
                    changes["P1989_20_284"] = new Guid(val);
                }
            }

            // With a signed-in user, P1989_20_289 and P1989_20_290 are overwritten on every Modify
            // with the user's Name and ID parsed as a Guid.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                changes["P1989_20_289"] = user["Name"];
                changes["P1989_20_290"] = new Guid(user["ID"]);
            }

            // Unlike Add, a missing P1989_20_291 is left out of changes instead of being set to
            // the current time.
            if (changes.ContainsKey("P1989_20_291"))
            {
                changes["P1989_20_291"] = Convert.ToDateTime(changes["P1989_20_291"]);
            }

            this.Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (this.CheckRight == true)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }

        public void Check(int id)
        {
            if (this.CheckRight == true)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }

            // Because this calls the Dal directly instead of Modify, the user keys that Modify
            // adds are not set.
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_20_292"] = true;

            this.Dal.Modify(id, item);
        }

        public void UnCheck(int id)
        {
            if (this.CheckRight == true)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_20_292"] = false;

            this.Dal.Modify(id, item);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight == true)
            {
                this.ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

         /// <summary>
         /// The cast of DalBase to the typed interface throws InvalidCastException if the instance
         /// does not implement it.
         /// </summary>
         private QuanoRen.VideoModule.Dal.IPersonComment Dal
        {
            get
            {
                return (QuanoRen.VideoModule.Dal.IPersonComment)this.DalBase;   
            }
        }
   }
}
