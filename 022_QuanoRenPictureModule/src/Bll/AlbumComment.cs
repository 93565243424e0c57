/*
 * Serves album comment records over HTTP and as a business layer on top of a data-access object.
 * ExecuteService reads the Operation query value and builds key/value dictionaries from form and
 * query fields. It then routes to Add, Modify, Delete, Check, UnCheck or List, each of which runs
 * ValidateRight when CheckRight is set and then hands off to the DAL. Records are addressed by an
 * integer inner ID, but rights are checked against the record's Guid, so most methods first
 * translate the ID through GetGuidFromInnerID. Add and Modify convert incoming strings into Guid,
 * DateTime or DBNull values before the DAL sees them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace QuanoRen.PictureModule.Bll
{
    public class AlbumComment : DbObjectBase, IAlbumComment
    {
        public AlbumComment(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

       
        /// <summary>
        /// Dispatches on the Operation query value. Add returns the new record's Guid and List
        /// returns a DataTable, while Modify, Delete, Check and UnCheck leave the result null. A
        /// missing or unrecognized Operation throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value;
                // The form value is stored as received; Add later converts it into a Guid.
                item["P2218_18_234"] = context.Request.Form["AlbumID"];
                value = context.Request.Form["ToID"];
                if (value != null)
                {
                    item["P2218_18_235"] = value;
                }
                value = context.Request.Form["Content"];
                if (value != null)
                {
                    item["P2218_18_236"] = value;
                }
                
                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    // A Check right is demanded only when the request would mark the comment as
                    // checked, meaning any value other than "", "0" or a case-insensitive "false".
                    // For example "1" or "true" triggers the check, while "False" does not.
                    // Guid.Empty is passed because the record does not exist yet.
                    if (this.CheckRight && value != "" && value != "0" && !"false".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        this.ValidateRight("Check", Guid.Empty);
                    }
                    item["P2218_18_243"] = value;
                }
                
                value = context.Request.Form["Creator"];
                if (value != null)
                {
                    item["P2218_18_237"] = value;
                }
                value = context.Request.Form["CreatorID"];
                if (value != null)
                {
                    item["P2218_18_238"] = value;
                }
                // When the Manager has a current user, that user's name and ID overwrite any
                // Creator and CreatorID sent in the form, so the form values only apply when User
                // is null.
                Dictionary<string, string> user = this.Manager.User;
                if (user != null)
                {
                    item["P2218_18_237"] = user["Name"];
                    item["P2218_18_238"] = user["ID"];
                }
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // ID here is a single integer inner ID; the Modify right itself is checked later,
                // inside Modify.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value;
                value = context.Request.Form["ToID"];
                if (value != null)
                {
                    changes["P2218_18_235"] = value;
                }
                value = context.Request.Form["Content"];
                if (value != null)
                {
                    changes["P2218_18_236"] = value;
                }
                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    if (this.CheckRight && value != "" && value != "0" && !"false".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        // Setting the flag on an existing record checks the Check right against
                        // that record's Guid, in addition to the Modify right that Modify
                        // validates afterwards.
                        this.ValidateRight("Check", this.Dal.GetGuidFromInnerID(id));
                    }
                    changes["P2218_18_243"] = value;
                }
                
                value = context.Request.Form["UpdateTime"];
                if (value != null)
                {
                    changes["P2218_18_242"] = value;
                }
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID holds inner IDs separated by '|'; for example "3|7||9" deletes 3, 7 and 9,
                // and empty segments are skipped. Records are removed one at a time, so a
                // non-numeric segment makes Convert.ToInt32 throw after earlier IDs have already
                // been deleted.
                string ids = context.Request.QueryString["ID"];
                string[] idArray = ids.Split(new char[] { '|' });
                for (int i = 0; i < idArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idArray[i]))
                    {
                        this.Delete(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "Check")
            {
                // Uses the same '|' separated ID format as Delete, passing each entry to Check.
                string ids = context.Request.QueryString["ID"];
                string[] idArray = ids.Split(new char[] { '|' });
                for (int i = 0; i < idArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idArray[i]))
                    {
                        this.Check(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "UnCheck")
            {
                string ids = context.Request.QueryString["ID"];
                string[] idArray = ids.Split(new char[] { '|' });
                for (int i = 0; i < idArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idArray[i]))
                    {
                        this.UnCheck(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;
                // -1 stands for a missing Page or PageSize, and the values are forwarded to the
                // DAL unchanged.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                {
                    page = Convert.ToInt32(value);
                }
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                {
                    pageSize = Convert.ToInt32(value);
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

        /// <summary>
        /// Resolves the record's Guid only when rights are checked, because ValidateRight works on
        /// Guids, then returns the DAL's field dictionary.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }
        /// <summary>
        /// Fills in defaults and converts string values to the types the DAL receives, then returns
        /// the Guid stored under P2218_18_232.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            // A missing or empty P2218_18_232 gets a fresh Guid. Any other non-Guid value is
            // parsed with new Guid, which throws on malformed text.
            if (!item.ContainsKey("P2218_18_232") || item["P2218_18_232"].ToString() == string.Empty)
            {
                item["P2218_18_232"] = Guid.NewGuid();
            }
            else if (!(item["P2218_18_232"] is Guid))
            {
                item["P2218_18_232"] = new Guid(item["P2218_18_232"].ToString());
            }
            
            // P2218_18_234 is read without a ContainsKey test, so callers must always supply it.
            if (!(item["P2218_18_234"] is Guid))
            {
                item["P2218_18_234"] = new Guid(item["P2218_18_234"].ToString());
            }
            if (item.ContainsKey("P2218_18_235"))
            {
                string value = item["P2218_18_235"].ToString();
                // An empty string and the text of Guid.Empty are both stored as DBNull; any other
                // text is parsed into a Guid.
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    item["P2218_18_235"] = DBNull.Value;
                }
                else
                {
                    item["P2218_18_235"] = new Guid(value);
                }
            }
            
            if (item.ContainsKey("P2218_18_238"))
            {
                item["P2218_18_238"] = new Guid(item["P2218_18_238"].ToString());
            }
            // Caller-supplied times are converted with Convert.ToDateTime, and missing ones
            // default to DateTime.Now. A record added through ExecuteService therefore gets the
            // current local time under both P2218_18_239 and P2218_18_242.
            if (item.ContainsKey("P2218_18_239"))
            {
                item["P2218_18_239"] = Convert.ToDateTime(item["P2218_18_239"]);
            }
            else
            {
                item["P2218_18_239"] = DateTime.Now;
            }
            if (item.ContainsKey("P2218_18_242"))
            {
                item["P2218_18_242"] = Convert.ToDateTime(item["P2218_18_242"]);
            }
            else
            {
                item["P2218_18_242"] = DateTime.Now;
            }
            this.Dal.Add(item);
            return (Guid)item["P2218_18_232"];
        }

        /// <summary>
        /// Checks the Modify right against the record's Guid and normalizes P2218_18_235 the same
        /// way Add does. It then stamps the current user's name and ID under P2218_18_240 and
        /// P2218_18_241 and passes only the supplied keys to the DAL.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey("P2218_18_235"))
            {
                string value = changes["P2218_18_235"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    changes["P2218_18_235"] = DBNull.Value;
                }
                else
                {
                    changes["P2218_18_235"] = new Guid(value);
                }
            }
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                changes["P2218_18_240"] = user["Name"];
                // user["ID"] must be Guid text; otherwise new Guid throws before anything is
                // written.
                changes["P2218_18_241"] = new Guid(user["ID"]);
            }
            if (changes.ContainsKey("P2218_18_242"))
            {
                changes["P2218_18_242"] = Convert.ToDateTime(changes["P2218_18_242"]);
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

        /// <summary>
        /// Writes true under P2218_18_243 through Dal.Modify directly, so unlike Modify it adds no
        /// user stamp under P2218_18_240 or P2218_18_241.
        /// </summary>
        public void Check(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2218_18_243"] = true;
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Mirrors Check but writes false, and is guarded by the separate UnCheck right.
        /// </summary>
        public void UnCheck(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnCheck", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2218_18_243"] = false;
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// The List right is checked with Guid.Empty because it covers no single record; the
        /// condition and sort strings reach the DAL as given.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Unlike List, makes no ValidateRight call before counting.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Casts the base DalBase to the album-comment DAL interface; an InvalidCastException
        /// results if the base holds another type.
        /// </summary>
        private QuanoRen.PictureModule.Dal.IAlbumComment Dal
        {
            get
            {
                return (QuanoRen.PictureModule.Dal.IAlbumComment)base.DalBase;
            }
        }
    }
 
}
