/*
 * Business-layer object for comments attached to music records, mapping HTTP requests onto
 * data-layer calls. ExecuteService reads the Operation query value, copies posted form fields into
 * dictionaries keyed by storage column names, and passes them to Add, Modify, Delete, Check,
 * UnCheck or List. Each of these calls ValidateRight when CheckRight is set, converts identifier
 * and date values to Guid and DateTime, and calls the Dal property. When Manager.User is present,
 * the logged-in user overrides the submitted creator values on Add and stamps the editor fields on
 * Modify. The approval flag can be set through Add and Modify or through Check and UnCheck.
 */
namespace QuanoRen.MusicModule.Bll
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Data;
    using QuanoRen;
    using QuanoRen.MusicModule.Dal;

    public class MusicComment : DbObjectBase, QuanoRen.MusicModule.IMusicComment
    {
        /// <summary>
        /// Arguments go straight to the base constructor, which supplies the Lang, CheckRight,
        /// Manager and DalBase members used below.
        /// </summary>
        public MusicComment(int instanceID, string lang, bool checkRight, string database)
            :base(instanceID, lang, checkRight, database)
        {
        }
        /// <summary>
        /// Add returns the new comment's Guid, List returns a DataTable, and every other operation
        /// returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                String value = null;

                // MusicID is assigned even when absent from the form, and Add then requires it to
                // convert to a Guid.
                item["P1999_20_291"] = context.Request.Form["MusicID"];

                value = context.Request.Form["ToID"];
                if (value != null)
                {
                    item["P1999_20_292"] = value;
                }

                value = context.Request.Form["Content"];
                if (value != null)
                {
                    item["P1999_20_293"] = value;
                }

                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    // Setting the flag to anything other than "", "0" or "false" (in any case)
                    // needs the Check right: "1" and "True" are checked, "False" is not. On Add,
                    // the right is checked against Guid.Empty because the record has no Guid yet.
                    if (CheckRight && value != "" && value != "0" && !value.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase))
                    {
                        ValidateRight("Check", Guid.Empty);
                    }
                    item["P1999_20_300"] = value;
                }

                value = context.Request.Form["Creator"];
                // When a user is logged in, that user's Name and ID replace any posted Creator and
                // CreatorID; the posted values are used only when Manager.User is null.
                Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    value = user["Name"];
                }
                if (value != null)
                {
                    item["P1999_20_294"] = value;
                }

                value = user != null ? user["ID"] : context.Request.Form["CreatorID"];
                if (value != null)
                {
                    item["P1999_20_295"] = value;
                }

                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // A missing ID converts to 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                String value = null;

                value = context.Request.Form["ToID"];
                if (value != null)
                {
                    changes["P1999_20_292"] = value;
                }

                value = context.Request.Form["Content"];
                if (value != null)
                {
                    changes["P1999_20_293"] = value;
                }

                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    if (CheckRight && value != "" && value != "0" && !value.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase))
                    {
                        // On Modify, the Check right is tested against the existing comment's
                        // Guid.
                        ValidateRight("Check", this.Dal.GetGuidFromInnerID(id));
                    }
                    changes["P1999_20_300"] = value;
                }

                // UpdateTime stays a string here; Modify converts it with Convert.ToDateTime.
                value = context.Request.Form["UpdateTime"];
                if (value != null)
                {
                    changes["P1999_20_299"] = value;
                }

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // IDs are '|'-separated and empty pieces are skipped, here and in Check and
                // UnCheck below. For "4||9", comments 4 and 9 are each processed with their own
                // rights check.
                string ids = context.Request.QueryString["ID"];
                string[] idArray = ids.Split('|');
                for (int i = 0; i < idArray.Length; i++)
                {
                    if (!String.IsNullOrEmpty(idArray[i]))
                    {
                        this.Delete(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "Check")
            {
                string ids = context.Request.QueryString["ID"];
                string[] idArray = ids.Split('|');
                for (int i = 0; i < idArray.Length; i++)
                {
                    if (!String.IsNullOrEmpty(idArray[i]))
                    {
                        this.Check(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "UnCheck")
            {
                string ids = context.Request.QueryString["ID"];
                string[] idArray = ids.Split('|');
                for (int i = 0; i < idArray.Length; i++)
                {
                    if (!String.IsNullOrEmpty(idArray[i]))
                    {
                        this.UnCheck(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;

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

        #region IMusicComment 成员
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
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // Key 289 is the comment's Guid: generated when missing or empty, and parsed when
            // given as a string.
            if (!item.ContainsKey("P1999_20_289") ||
                item["P1999_20_289"].ToString() == String.Empty)
            {
                item["P1999_20_289"] = Guid.NewGuid();
            }
            else if (!(item["P1999_20_289"] is Guid))
            {
                item["P1999_20_289"] = new Guid(item["P1999_20_289"].ToString());
            }

            // Key 291 must be present and hold a Guid or a Guid string. A missing key throws
            // KeyNotFoundException and a malformed value throws FormatException.
            if (!(item["P1999_20_291"] is Guid))
            {
                item["P1999_20_291"] = new Guid(item["P1999_20_291"].ToString());
            }

            // An empty ToID, or the string form of Guid.Empty, is stored as DBNull so that no
            // target is recorded; any other value must parse as a Guid.
            if (item.ContainsKey("P1999_20_292"))
            {
                string strID = item["P1999_20_292"].ToString();
                if (strID == string.Empty || strID == Guid.Empty.ToString())
                {
                    item["P1999_20_292"] = DBNull.Value;
                }
                else
                {
                    item["P1999_20_292"] = new Guid(strID);
                }
            }
            // CreatorID is always stored as a Guid, so a non-Guid value throws FormatException
            // here.
            if (item.ContainsKey("P1999_20_295"))
            {
                item["P1999_20_295"] = new Guid(item["P1999_20_295"].ToString());
            }
            // The creation time is taken from the item when given, otherwise the current local
            // time is used; key 299 is filled the same way below.
            if (item.ContainsKey("P1999_20_296"))
            {
                item["P1999_20_296"] = Convert.ToDateTime(item["P1999_20_296"]);
            }
            else
            {
                item["P1999_20_296"] = DateTime.Now;
            }

            if (item.ContainsKey("P1999_20_299"))
            {
                item["P1999_20_299"] = Convert.ToDateTime(item["P1999_20_299"]);
            }
            else
            {
                item["P1999_20_299"] = DateTime.Now;
            }

            this.Dal.Add(item);

            return (Guid)item["P1999_20_289"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1999_20_292"))
            {
                string strID = changes["P1999_20_292"].ToString();
                if (strID == string.Empty || strID == Guid.Empty.ToString())
                {
                    changes["P1999_20_292"] = DBNull.Value;
                }
                else
                {
                    changes["P1999_20_292"] = new Guid(strID);
                }
            }
            // When a user is logged in, their name and ID are written to 297 and 298 on every
            // modify, overwriting values supplied in changes; user["ID"] must parse as a Guid.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                changes["P1999_20_297"] = user["Name"];
                changes["P1999_20_298"] = new Guid(user["ID"]);
            }

            if (changes.ContainsKey("P1999_20_299"))
            {
                changes["P1999_20_299"] = Convert.ToDateTime(
                    changes["P1999_20_299"]);
            }

            this.Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Sets the approval flag directly through the data layer, so unlike Modify it records no
        /// editor name, editor ID or update time.
        /// </summary>
        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1999_20_300"] = true;

            this.Dal.Modify(id, item);
        }

        /// <summary>
        /// Counterpart of Check that clears the flag; it is guarded by its own UnCheck right.
        /// </summary>
        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1999_20_300"] = false;

            this.Dal.Modify(id, item);
        }


        /// <summary>
        /// Arguments pass through unchanged after the List right check.
        /// </summary>
        public DataTable List(int page, int pageSize,
              string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }
        /// <summary>
        /// Returns the data layer's count directly, without calling ValidateRight.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }


        #endregion

        /// <summary>
        /// Typed view of the base class's DalBase; the cast throws InvalidCastException if DalBase
        /// holds a different data-layer type.
        /// </summary>
        private QuanoRen.MusicModule.Dal.IMusicComment Dal
        {
            get
            {
                return (QuanoRen.MusicModule.Dal.IMusicComment)DalBase;
            }
        }
    }
}
