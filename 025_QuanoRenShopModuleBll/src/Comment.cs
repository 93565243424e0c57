/*
 * Handles HTTP service calls for comments on goods and passes them, after optional right checks
 * and value normalization, to the comment data-access object. ExecuteService reads the Operation
 * query value, builds a field dictionary from the request form or query string, and calls Add,
 * Modify, Delete, Check, UnCheck or List. Each of those calls ValidateRight when CheckRight is set
 * and then reaches the Dal by casting DalBase. Fields travel in a Dictionary<string, object> keyed
 * by the DataProperty constants. Add and Modify rewrite entries in place into Guid, DateTime or
 * DBNull before the Dal sees them, while Check and UnCheck write only the approval flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.SessionState;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.Bll
{
    public class Comment : DbObjectBase, IComment
    {
        /// <summary>
        /// Keeps no state of its own; all four arguments go to DbObjectBase, which supplies
        /// CheckRight, Manager and DalBase used below.
        /// </summary>
        public Comment(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

        /// <summary>
        /// Dispatches on the exact, case-sensitive Operation value, and any other value, including
        /// a missing one, throws. Only Add and List produce a result (the new Guid and a
        /// DataTable); every other branch returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;

            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                String temp = null;

                // GoodsID is copied even when not posted, so the key always exists for Add, which
                // converts it to a Guid. Optional fields are added only when posted, so a missing
                // field leaves its key out rather than storing null.
                item[DataProperty.GoodsID] = context.Request.Form["GoodsID"];
                temp = context.Request.Form["ToID"];
                if (temp != null)
                    item[DataProperty.ToID] = temp;
                temp = context.Request.Form["Content"];
                if (temp != null)
                    item[DataProperty.Content] = temp;
                 temp = context.Request.Form["IsChecked"];
                if (temp != null)
                    item[DataProperty.IsChecked] = temp;
                temp = context.Request.Form["Creator"];
                if (temp != null)
                    item[DataProperty.Creator] = temp;
                temp = context.Request.Form["CreatorID"];
                if (temp != null)
                    item[DataProperty.CreatorID] = temp;
                // A signed-in user from Manager.User overwrites any posted Creator and CreatorID,
                // so posted values are kept only when Manager.User is null.
                Dictionary<string, string> user = this.Manager.User;
                if (user != null)
                {
                    item[DataProperty.Creator] = user["Name"];
                    item[DataProperty.CreatorID] = user["ID"];
                }

                returnValue = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // The record is addressed by its integer inner ID; Convert.ToInt32 gives 0 for a
                // missing ID and throws on non-numeric text.
                Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> item = new Dictionary<string, object>();

                String temp = null;

                temp = context.Request.Form["ToID"];
                if (temp != null)
                    item[DataProperty.ToID] = temp;
                temp = context.Request.Form["Content"];
                if (temp != null)
                    item[DataProperty.Content] = temp;
                 temp = context.Request.Form["IsChecked"];
                if (temp != null)
                    item[DataProperty.IsChecked] = temp;
                // Unlike Add, this path takes UpdateTime only from the form and Modify does not
                // stamp the current time when it is absent.
                temp = context.Request.Form["UpdateTime"];
                if (temp != null)
                    item[DataProperty.UpdateTime] = temp;

                this.Modify(id, item);
            }
            else if (operation == "Delete")
            {
                // ID holds inner IDs separated by '|', and empty pieces are skipped, so "3||7|"
                // deletes 3 and 7. Each ID goes through Delete on its own with its own right
                // check, so an exception stops the loop after earlier IDs were already deleted.
                string idString = context.Request.QueryString["ID"];
                string[] idArray = idString.Split('|');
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
                // Same '|' list handling as Delete, approving each listed ID in turn through
                // Check.
                string idString = context.Request.QueryString["ID"];
                string[] idArray = idString.Split('|');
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
                // Same '|' list handling, clearing approval on each ID through UnCheck.
                string idString = context.Request.QueryString["ID"];
                string[] idArray = idString.Split('|');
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
                String temp = null;

                // Page and PageSize stay -1 when not given, and that value reaches the Dal's List
                // unchanged.
                int page = -1;

                temp = context.Request.QueryString["Page"];

                if (temp != null)
                    page = Convert.ToInt32(temp);

                int pageSize = -1;

                temp = context.Request.QueryString["PageSize"];

                if (temp != null)
                    pageSize = Convert.ToInt32(temp);

                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                returnValue = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return returnValue;
        }
        #region CRUD
        /// <summary>
        /// Translates between the Guid key and the integer inner ID with no right check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return ((IDalBase)this.Dal).GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return ((IDalBase)this.Dal).GetGuidFromInnerID(id);
        }

        public Dictionary<string, object> Get(object id)
        {
            // Rights are checked against the record's Guid, so the inner ID is translated first.
            if (this.CheckRight)
            {
                Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return ((IDalBase)this.Dal).Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            // Both checks use Guid.Empty because no record exists yet; the extra 'Check' right is
            // needed only when the new comment arrives already approved according to Approves.
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
                if (Approves(item))
                    this.ValidateRight("Check", Guid.Empty);
            }

            // A missing or empty ID gets a fresh Guid and a string ID is parsed, so the returned
            // value is the Guid actually stored.
            if ((!item.ContainsKey(DataProperty.ID)) || item[DataProperty.ID].ToString() == string.Empty)
            {
                item[DataProperty.ID] = Guid.NewGuid();
            }
            else
            {
                if (!(item[DataProperty.ID] is Guid))
                {
                    item[DataProperty.ID] = new Guid(item[DataProperty.ID].ToString());
                }
            }

            // GoodsID must already be a Guid or text that parses as one.
            if (!(item[DataProperty.GoodsID] is Guid))
            {
                item[DataProperty.GoodsID] = new Guid(item[DataProperty.GoodsID].ToString());
            }


            // ToID is optional; an empty string or the text of Guid.Empty becomes DBNull, and any
            // other value must parse as a Guid.
            if (item.ContainsKey(DataProperty.ToID))
            {
                String idString = item[DataProperty.ToID].ToString();

                if (idString == String.Empty || idString == Guid.Empty.ToString())
                {
                    item[DataProperty.ToID] = DBNull.Value;
                }
                else
                {
                    item[DataProperty.ToID] = new Guid(idString);
                }
            }

            // CreatorID is parsed from text here, which also covers the string ID copied from
            // Manager.User in ExecuteService.
            if (item.ContainsKey(DataProperty.CreatorID))
            {
                item[DataProperty.CreatorID] = new Guid(item[DataProperty.CreatorID].ToString());
            }
            // Supplied timestamps go through Convert.ToDateTime; missing ones default to
            // DateTime.Now, the server's local time, for both CreateTime and UpdateTime.
            if (item.ContainsKey(DataProperty.CreateTime))
            {
                item[DataProperty.CreateTime] = Convert.ToDateTime(item[DataProperty.CreateTime]);
            }
            else
            {
                item[DataProperty.CreateTime] = DateTime.Now;
            }
            if (item.ContainsKey(DataProperty.UpdateTime))
            {
                item[DataProperty.UpdateTime] = Convert.ToDateTime(item[DataProperty.UpdateTime]);
            }
            else
            {
                item[DataProperty.UpdateTime] = DateTime.Now;
            }
            ((IDalBase)this.Dal).Add(item);

            return (Guid)item[DataProperty.ID];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
                // Besides 'Modify', the 'Check' right is required when the changes set an
                // approving IsChecked value, checked against the record's own Guid.
                if (Approves(changes))
                    this.ValidateRight("Check", guid);
            }

            // Same ToID rule as Add: empty text or the Guid.Empty text is stored as DBNull.
            if (changes.ContainsKey(DataProperty.ToID))
            {
                String idString = changes[DataProperty.ToID].ToString();

                if (idString == String.Empty || idString == Guid.Empty.ToString())
                {
                    changes[DataProperty.ToID] = DBNull.Value;
                }
                else
                {
                    changes[DataProperty.ToID] = new Guid(idString);
                }
            }

            // When there is a current user, the editor fields always come from that user and
            // overwrite any supplied in changes; with no user, whatever the caller put under these
            // keys is passed on.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                changes[DataProperty.Editor] = user["Name"];
                changes[DataProperty.EditorID] = new Guid(user["ID"]);
            }

            // UpdateTime is converted only when present and is not defaulted here.
            if (changes.ContainsKey(DataProperty.UpdateTime))
            {
                changes[DataProperty.UpdateTime] = Convert.ToDateTime(changes[DataProperty.UpdateTime]);
            }

            ((IDalBase)this.Dal).Modify(id, changes);
        }

        /// <summary>
        /// An IsChecked value approves unless the key is missing or its text is "", "0" or "false"
        /// in any letter case. For example "1", "True" and "yes" approve, while "FALSE" does not.
        /// The raw value is read before any conversion, so a bool true becomes "True" and approves.
        /// </summary>
        private static bool Approves(Dictionary<string, object> item)
        {
            string value = item.ContainsKey(DataProperty.IsChecked) ? Convert.ToString(item[DataProperty.IsChecked]) : "";
            return value != "" && value != "0" && !"false".Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks the 'Delete' right against the record's Guid before the Dal removes the row.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            ((IDalBase)this.Dal).Delete(id);
        }

        public void Check(int id)
        {
            if (this.CheckRight)
            {
                // Needs only the 'Check' right; the flag is written straight through the Dal
                // rather than through Modify, so no editor fields or 'Modify' right are involved.
                Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes[DataProperty.IsChecked] = true;
            ((IDalBase)this.Dal).Modify(id, changes);
        }

        public void UnCheck(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
                // Uses the separate 'UnCheck' right and, like Check, bypasses Modify to write only
                // IsChecked = false.
                this.ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes[DataProperty.IsChecked] = false;
            ((IDalBase)this.Dal).Modify(id, changes);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                // The 'List' right is checked once against Guid.Empty, not per returned row.
                this.ValidateRight("List", Guid.Empty);
            }
            return ((IDalBase)this.Dal).List(page, pageSize, condition, sort);
        }
        /// <summary>
        /// Counts records with no right check.
        /// </summary>
        public Int32 GetRecordCount(String condition)
        {
            return ((IDalBase)this.Dal).GetRecordCount(condition);
        }
        #endregion
        /// <summary>
        /// Typed view of DalBase; the calls above cast it again to IDalBase for the shared CRUD
        /// methods.
        /// </summary>
        private QuanoRen.ShopModule.Dal.IComment Dal
        {
            get
            {
                return (QuanoRen.ShopModule.Dal.IComment)this.DalBase;
            }
        }

        /// <summary>
        /// Holds the keys used in the field dictionaries exchanged with the Dal; every method here
        /// reads and writes fields only through these constants.
        /// </summary>
        private static class DataProperty
        {
            public const string ID = "P1896_22_376";
            public const string GoodsID = "P1896_22_378";
            public const string ToID = "P1896_22_379";
            public const string Content = "P1896_22_380";
            public const string Creator = "P1896_22_381";
            public const string CreatorID = "P1896_22_382";
            public const string CreateTime = "P1896_22_383";
            public const string Editor = "P1896_22_384";
            public const string EditorID = "P1896_22_385";
            public const string UpdateTime = "P1896_22_386";
            public const string IsChecked = "P1896_22_387";
        }
    }
}
