/*
 * Exposes person comment records over HTTP and applies rights checks and value conversion before
 * handing them to the data layer. ExecuteService reads the Operation query value, builds a
 * dictionary of form fields keyed by column name, and routes to Add, Modify, Check, UnCheck,
 * Delete or List. When CheckRight is set, those methods call ValidateRight, then convert string
 * values to Guid, DateTime or DBNull and call the matching method on the Dal property. Add and
 * Modify overwrite the creator or modifier details with Manager.User whenever it is available.
 * Setting IsChecked through Add or Modify also requires the Check right.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using QuanoRen;
using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.Bll
{
    public class PersonComment : DbObjectBase, IPersonComment
    {
        /// <summary>
        /// Passes all four arguments to DbObjectBase unchanged.
        /// </summary>
        public PersonComment(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Dispatches on the Operation query value. Add returns the new record's Guid and List
        /// returns a DataTable; Modify, Check, UnCheck and Delete leave the result null. Form
        /// fields are copied as raw strings and only typed later, in Add and Modify.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                // PersonID is stored even when the form value is null, while the optional fields
                // below are added only when present. Add then requires a non-null PersonID.
                // Creator and CreatorID sent by the client are replaced in Add whenever
                // Manager.User returns a user.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string temp = null;

                //Field: PersonID[1998 17 211]
                item["P1998_17_211"] = context.Request.Form["PersonID"];
                //Field: ToID[1998 17 212]
                temp = context.Request.Form["ToID"];
                if (temp != null)
                {
                    item["P1998_17_212"] = temp;
                }
                //Field: Content[1998 17 213]
                temp = context.Request.Form["Content"];
                if (temp != null)
                {
                    item["P1998_17_213"] = temp;
                }
                //Field: IsChecked[1998 17 223]
                temp = context.Request.Form["IsChecked"];
                if (temp != null)
                {
                    item["P1998_17_223"] = temp;
                }
                //Field: Creator[1998 17 214]
                temp = context.Request.Form["Creator"];
                if (temp != null)
                {
                    item["P1998_17_214"] = temp;
                }
                //Field: CreatorID[1998 17 215]
                temp = context.Request.Form["CreatorID"];
                if (temp != null)
                {
                    item["P1998_17_215"] = temp;
                }
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException on text
                // that is not a number.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Only fields present in the form go into changes, so fields absent from the form
                // are not part of what the data layer receives.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string temp = null;

                //Field: ToID[1998 17 212]
                temp = context.Request.Form["ToID"];
                if (temp != null)
                {
                    changes["P1998_17_212"] = temp;
                }
                //Field: Content[1998 17 213]
                temp = context.Request.Form["Content"];
                if (temp != null)
                {
                    changes["P1998_17_213"] = temp;
                }
                //Field: IsChecked[1998 17 223]
                temp = context.Request.Form["IsChecked"];
                if (temp != null)
                {
                    changes["P1998_17_223"] = temp;
                }
                //Field: UpdateTime[1998 17 219]
                temp = context.Request.Form["UpdateTime"];
                if (temp != null)
                {
                    changes["P1998_17_219"] = temp;
                }
                Modify(id, changes);
            }
            else if (operation == "Check")
            {
                string temp = context.Request.QueryString["ID"];
                // ID may hold several inner ids separated by '|', and empty pieces are skipped, so
                // "3||7|" checks 3 and then 7. Ids are handled one at a time, so an exception on
                // one stops the loop with the earlier ids already checked. ID must be present for
                // Split to run.
                string[] tempArr = temp.Split('|');
                for (int i = 0; i < tempArr.Length; i++)
                {
                    if (!string.IsNullOrEmpty(tempArr[i]))
                    {
                        Check(Convert.ToInt32(tempArr[i]));
                    }
                }
            }
            else if (operation == "UnCheck")
            {
                string temp = context.Request.QueryString["ID"];
                // Uses the same '|'-separated id list as Check, and passes each id to UnCheck.
                string[] tempArr = temp.Split('|');
                for (int i = 0; i < tempArr.Length; i++)
                {
                    if (!string.IsNullOrEmpty(tempArr[i]))
                    {
                        UnCheck(Convert.ToInt32(tempArr[i]));
                    }
                }
            }
            else if (operation == "Delete")
            {
                string temp = context.Request.QueryString["ID"];
                // Uses the same '|'-separated id list, and deletes each id separately with its own
                // rights check.
                string[] tempArr = temp.Split('|');
                for (int i = 0; i < tempArr.Length; i++)
                {
                    if (!string.IsNullOrEmpty(tempArr[i]))
                    {
                        Delete(Convert.ToInt32(tempArr[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string temp = null;
                // Page and PageSize stay -1 when absent and are passed on as -1. Condition and
                // Sort pass through as given, possibly null.
                int p = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null)
                {
                    p = Convert.ToInt32(temp);
                }
                int ps = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null)
                {
                    ps = Convert.ToInt32(temp);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(p, ps, condition, sort);
            }
            else
            {
                //should never get here
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// Typed view of DalBase. Every data call in this class goes through this cast, which
        /// throws InvalidCastException if DalBase holds a different type.
        /// </summary>
        private QuanoRen.MovieModule.Dal.IPersonComment Dal
        {
            get
            {
                return (QuanoRen.MovieModule.Dal.IPersonComment)this.DalBase;
            }
        }

        #region IPersonComment Members

        /// <summary>
        /// Both id lookups pass straight to the data layer with no rights check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// With CheckRight set, looks up the record's Guid from id and passes it to ValidateRight
        /// for "Get" before reading.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid creatorID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", creatorID);
            }
            return this.Dal.Get(id);
        }

        /// <summary>
        /// Converts the dictionary in place, so the caller's dictionary holds the typed values
        /// afterwards. Returns the Guid stored under P1998_17_209.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
                // IsChecked counts as set unless it is absent, empty, "0" or "false" in any letter
                // case. For example, "1" or "true" also requires the Check right, while "False"
                // does not.
                string isChecked = item.ContainsKey("P1998_17_223") ? Convert.ToString(item["P1998_17_223"]) : "";
                if (isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase))
                {
                    ValidateRight("Check", Guid.Empty);
                }
            }
            //重写创建人信息
            Dictionary<string, string> creator = Manager.User;
            // When Manager.User returns a dictionary, its Name and ID replace any Creator and
            // CreatorID from the client, and its ID must be Guid text. With no user, values
            // supplied by the client remain.
            if (creator != null)
            {
                item["P1998_17_214"] = creator["Name"];
                item["P1998_17_215"] = new Guid(creator["ID"]);
            }
            //处理ID
            if (!item.ContainsKey("P1998_17_209") || item["P1998_17_209"].ToString() == String.Empty)
            {
                // A missing or empty P1998_17_209 gets a fresh Guid. A string value is parsed
                // instead, so a malformed one throws FormatException.
                item["P1998_17_209"] = Guid.NewGuid();
            }
            else if (!(item["P1998_17_209"] is Guid))
            {
                item["P1998_17_209"] = new Guid(item["P1998_17_209"].ToString());
            }
            //处理所有的ID RelationField类型为global的将视为Guid，其它为int。
            if (!(item["P1998_17_211"] is Guid))
            {
                // PersonID is required. A missing key throws KeyNotFoundException and a null value
                // fails on ToString. Any non-Guid value must parse as a Guid.
                item["P1998_17_211"] = new Guid(item["P1998_17_211"].ToString());
            }
            if (item.ContainsKey("P1998_17_212"))
            {
                string tempstring = item["P1998_17_212"].ToString();
                // An empty ToID or the text of Guid.Empty is stored as DBNull, so no target is
                // recorded.
                if (tempstring != String.Empty && tempstring != Guid.Empty.ToString())
                {
                    item["P1998_17_212"] = new Guid((string)tempstring);
                }
                else
                {
                    item["P1998_17_212"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_17_215"))
            {
                // CreatorID is parsed from its string form even when it is already a Guid from
                // Manager.User; ToString round-trips it.
                item["P1998_17_215"] = new Guid(item["P1998_17_215"].ToString());
            }
            if (item.ContainsKey("P1998_17_216"))
            {
                // ExecuteService never fills P1998_17_216, so requests that come through it always
                // get DateTime.Now. Direct callers can supply their own value.
                item["P1998_17_216"] = Convert.ToDateTime(item["P1998_17_216"]);
            }
            else
            {
                item["P1998_17_216"] = DateTime.Now;
            }
            if (item.ContainsKey("P1998_17_219"))
            {
                // An UpdateTime sent by the client is parsed with Convert.ToDateTime; otherwise
                // the value is DateTime.Now.
                item["P1998_17_219"] = Convert.ToDateTime(item["P1998_17_219"]);
            }
            else
            {
                item["P1998_17_219"] = DateTime.Now;
            }
            // The returned Guid is the one placed in the dictionary before this insert.
            this.Dal.Add(item);
            return (Guid)item["P1998_17_209"];
        }

        /// <summary>
        /// Checks the "Modify" right against the record's Guid. It also checks the "Check" right
        /// when changes set IsChecked to a truthy value, using the same test as Add.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid creatorID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", creatorID);
                string isChecked = changes.ContainsKey("P1998_17_223") ? Convert.ToString(changes["P1998_17_223"]) : "";
                if (isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase))
                {
                    ValidateRight("Check", creatorID);
                }
            }
            //处理所有的ID RelationField类型为global的将视为Guid，其它为int。
            if (changes.ContainsKey("P1998_17_212"))
            {
                // Same ToID rule as Add: empty text or Guid.Empty text becomes DBNull, and
                // anything else must parse as a Guid.
                string tempstring = changes["P1998_17_212"].ToString();
                if (tempstring != String.Empty && tempstring != Guid.Empty.ToString())
                {
                    changes["P1998_17_212"] = new Guid((string)tempstring);
                }
                else
                {
                    changes["P1998_17_212"] = DBNull.Value;
                }
            }
            //重写修改人信息
            Dictionary<string, string> user = Manager.User;
            // Whenever a user is available, the modifier's name and Guid from Manager.User are
            // added to every change set, under keys the client form never fills.
            if (user != null)
            {
                changes["P1998_17_217"] = user["Name"];
                changes["P1998_17_218"] = new Guid(user["ID"]);
            }
            if (changes.ContainsKey("P1998_17_219"))
            {
                // UpdateTime is converted only when supplied. Unlike Add, no default is set here.
                changes["P1998_17_219"] = Convert.ToDateTime(changes["P1998_17_219"]);
            }
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Checks rights against the record's Guid before the row is removed.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid creatorID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", creatorID);
            }
            this.Dal.Delete(id);
        }

        #endregion

        #region IPersonComment Members


        /// <summary>
        /// Writes IsChecked = true through Dal.Modify directly, so Modify's extra checks and
        /// modifier stamping are skipped. Only the "Check" right is validated.
        /// </summary>
        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid creatorID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", creatorID);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1998_17_223"] = true;
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Mirror of Check that writes false and validates the separate "UnCheck" right.
        /// </summary>
        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid creatorID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", creatorID);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1998_17_223"] = false;
            this.Dal.Modify(id, changes);
        }

        #endregion


        #region IPersonComment Members


        /// <summary>
        /// Validates the "List" right with Guid.Empty rather than a record Guid. Then it passes
        /// paging, condition and sort to the data layer.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        #endregion

        #region IPersonComment Members


        /// <summary>
        /// Counts matching rows with no rights check, unlike List.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        #endregion
    }
}
