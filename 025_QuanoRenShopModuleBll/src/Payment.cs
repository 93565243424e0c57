/*
 * Handles HTTP service calls for payment records tied to orders and passes them, after optional
 * right checks and value cleanup, to the payment data-access object. ExecuteService picks the
 * action from the Operation query value, gathers form fields into a dictionary keyed by
 * DataProperty constants, and calls Add, Modify, Delete or List. Add and Modify turn empty contact
 * and text fields into DBNull in place before the Dal call. Add also assigns the record Guid,
 * parses OrderID and records the creator from Manager.User. Right checks use the record's Guid,
 * looked up from the inner ID, or Guid.Empty when no single record is involved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.SessionState;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.Bll
{
    public class Payment : DbObjectBase, IPayment
    {
        /// <summary>
        /// Keeps no state of its own; all four arguments go to DbObjectBase, which supplies
        /// CheckRight, Manager and DalBase.
        /// </summary>
        public Payment(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

        /// <summary>
        /// Dispatches on the case-sensitive Operation value; only Add (a Guid) and List (a
        /// DataTable) return a value, and an unknown or missing operation throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;

            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                String temp = null;

                // Number and OrderID are copied even when not posted, so both keys always exist.
                // Add needs OrderID to parse as a Guid, while Number is passed on as received. All
                // later fields are added only when posted.
                item[DataProperty.Number] = context.Request.Form["Number"];
                item[DataProperty.OrderID] = context.Request.Form["OrderID"];
                temp = context.Request.Form["Name"];
                if (temp != null)
                    item[DataProperty.Name] = temp;
                temp = context.Request.Form["Email"];
                if (temp != null)
                    item[DataProperty.Email] = temp;
                temp = context.Request.Form["Phone"];
                if (temp != null)
                    item[DataProperty.Phone] = temp;
                temp = context.Request.Form["Mobile"];
                if (temp != null)
                    item[DataProperty.Mobile] = temp;
                temp = context.Request.Form["QQ"];
                if (temp != null)
                    item[DataProperty.QQ] = temp;
                temp = context.Request.Form["WW"];
                if (temp != null)
                    item[DataProperty.WW] = temp;
                temp = context.Request.Form["MSN"];
                if (temp != null)
                    item[DataProperty.MSN] = temp;
                temp = context.Request.Form["Currency"];
                if (temp != null)
                    item[DataProperty.Currency] = temp;
                temp = context.Request.Form["PaymentName"];
                if (temp != null)
                    item[DataProperty.PaymentName] = temp;
                // Amount is kept as the posted string; neither Add nor Modify converts it, so its
                // format is left to the Dal.
                temp = context.Request.Form["Amount"];
                if (temp != null)
                    item[DataProperty.Amount] = temp;
                // Time is also kept as posted text with no date conversion here.
                temp = context.Request.Form["Time"];
                if (temp != null)
                    item[DataProperty.Time] = temp;
                temp = context.Request.Form["Memo"];
                if (temp != null)
                    item[DataProperty.Memo] = temp;

                returnValue = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Integer inner ID from the query string; a missing ID gives 0 and non-numeric
                // text throws.
                Int32 id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> item = new Dictionary<string, object>();

                String temp = null;

                // This path has no Number or OrderID field, so those two cannot be changed through
                // the service.
                temp = context.Request.Form["Name"];
                if (temp != null)
                    item[DataProperty.Name] = temp;
                temp = context.Request.Form["Email"];
                if (temp != null)
                    item[DataProperty.Email] = temp;
                temp = context.Request.Form["Phone"];
                if (temp != null)
                    item[DataProperty.Phone] = temp;
                temp = context.Request.Form["Mobile"];
                if (temp != null)
                    item[DataProperty.Mobile] = temp;
                temp = context.Request.Form["QQ"];
                if (temp != null)
                    item[DataProperty.QQ] = temp;
                temp = context.Request.Form["WW"];
                if (temp != null)
                    item[DataProperty.WW] = temp;
                temp = context.Request.Form["MSN"];
                if (temp != null)
                    item[DataProperty.MSN] = temp;
                temp = context.Request.Form["Currency"];
                if (temp != null)
                    item[DataProperty.Currency] = temp;
                // A posted PaymentName wins; when it is absent, a PaymentMethod field fills the
                // same key. Add reads only PaymentName.
                temp = context.Request.Form["PaymentName"] ?? context.Request.Form["PaymentMethod"];
                if (temp != null)
                    item[DataProperty.PaymentName] = temp;
                temp = context.Request.Form["Amount"];
                if (temp != null)
                    item[DataProperty.Amount] = temp;
                temp = context.Request.Form["Time"];
                if (temp != null)
                    item[DataProperty.Time] = temp;
                temp = context.Request.Form["Memo"];
                if (temp != null)
                    item[DataProperty.Memo] = temp;
                this.Modify(id, item);
            }
            else if (operation == "Delete")
            {
                // ID holds inner IDs separated by '|'; empty pieces are skipped, so "4||9" deletes
                // 4 and 9. Each ID is deleted on its own with its own right check, so an exception
                // leaves earlier IDs already deleted.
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
            else if (operation == "List")
            {
                String temp = null;

                // Page and PageSize stay -1 when not given and reach the Dal's List unchanged.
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
            if (this.CheckRight)
            {
                // Rights are checked against the record's Guid, so the inner ID is translated
                // first.
                Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return ((IDalBase)this.Dal).Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // Only the 'Add' right is needed, checked against Guid.Empty because no record
                // exists yet.
                this.ValidateRight("Add", Guid.Empty);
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

            // OrderID must already be a Guid or text that parses as one; the key itself must
            // exist, which ExecuteService ensures.
            if (!(item[DataProperty.OrderID] is Guid))
            {
                item[DataProperty.OrderID] = new Guid(item[DataProperty.OrderID].ToString());
            }

            // Each optional text field is cast to string, so callers must put strings or null
            // under these keys. Null or empty becomes DBNull and any other value passes through
            // unchanged; for example Name "" is stored as DBNull.
            if (item.ContainsKey(DataProperty.Name))
            {
               String temp  = (string)item[DataProperty.Name];
               if (string.IsNullOrEmpty(temp))
               {
                   item[DataProperty.Name] = DBNull.Value;
               }
            }
            if (item.ContainsKey(DataProperty.Email))
            {
               String temp  = (string)item[DataProperty.Email];
               if (string.IsNullOrEmpty(temp))
               {
                   item[DataProperty.Email] = DBNull.Value;
               }
            }
            if (item.ContainsKey(DataProperty.Phone))
            {
               String temp  = (string)item[DataProperty.Phone];
               if (string.IsNullOrEmpty(temp))
               {
                   item[DataProperty.Phone] = DBNull.Value;
               }
            }
            if (item.ContainsKey(DataProperty.Mobile))
            {
               String temp  = (string)item[DataProperty.Mobile];
               if (string.IsNullOrEmpty(temp))
               {
                   item[DataProperty.Mobile] = DBNull.Value;
               }
            }
            // The QQ, WW and MSN contact fields follow the same empty-to-DBNull rule as the phone
            // and mail fields above.
            if (item.ContainsKey(DataProperty.QQ))
            {
               String temp  = (string)item[DataProperty.QQ];
               if (string.IsNullOrEmpty(temp))
               {
                   item[DataProperty.QQ] = DBNull.Value;
               }
            }
            if (item.ContainsKey(DataProperty.WW))
            {
               String temp  = (string)item[DataProperty.WW];
               if (string.IsNullOrEmpty(temp))
               {
                   item[DataProperty.WW] = DBNull.Value;
               }
            }
            if (item.ContainsKey(DataProperty.MSN))
            {
               String temp  = (string)item[DataProperty.MSN];
               if (string.IsNullOrEmpty(temp))
               {
                   item[DataProperty.MSN] = DBNull.Value;
               }
            }
            // Currency gets the same treatment, with no check of its code or format here.
            if (item.ContainsKey(DataProperty.Currency))
            {
               String temp  = (string)item[DataProperty.Currency];
               if (string.IsNullOrEmpty(temp))
               {
                   item[DataProperty.Currency] = DBNull.Value;
               }
            }
            // Same empty-to-DBNull rule for the payment name.
            if (item.ContainsKey(DataProperty.PaymentName))
            {
               String temp  = (string)item[DataProperty.PaymentName];
               if (string.IsNullOrEmpty(temp))
               {
                   item[DataProperty.PaymentName] = DBNull.Value;
               }
            }
            // Memo is the last text field treated this way; Number, Amount and Time are not
            // touched by this cleanup.
            if (item.ContainsKey(DataProperty.Memo))
            {
               String temp  = (string)item[DataProperty.Memo];
               if (string.IsNullOrEmpty(temp))
               {
                   item[DataProperty.Memo] = DBNull.Value;
               }
            }

            // Creator fields come only from Manager.User and the user's ID is parsed into a Guid.
            // With no user, whatever the caller put under these keys is passed on as is.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                item[DataProperty.Creator] = user["Name"];
                item[DataProperty.CreatorID] = new Guid(user["ID"]);
            }

            ((IDalBase)this.Dal).Add(item);

            // The cast is valid because the ID was set to a Guid above in every branch.
            return (Guid)item[DataProperty.ID];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
                // Only the 'Modify' right is checked; unlike Add, no creator, editor or time
                // fields are written here.
                this.ValidateRight("Modify", guid);
            }

            // Same empty-to-DBNull rule as Add, applied only to keys present in changes, so
            // omitted fields are not sent to the Dal.
            if (changes.ContainsKey(DataProperty.Name))
            {
               String temp  = (string)changes[DataProperty.Name];
               if (string.IsNullOrEmpty(temp))
               {
                   changes[DataProperty.Name] = DBNull.Value;
               }
            }
            if (changes.ContainsKey(DataProperty.Email))
            {
               String temp  = (string)changes[DataProperty.Email];
               if (string.IsNullOrEmpty(temp))
               {
                   changes[DataProperty.Email] = DBNull.Value;
               }
            }
            if (changes.ContainsKey(DataProperty.Phone))
            {
               String temp  = (string)changes[DataProperty.Phone];
               if (string.IsNullOrEmpty(temp))
               {
                   changes[DataProperty.Phone] = DBNull.Value;
               }
            }
            if (changes.ContainsKey(DataProperty.Mobile))
            {
               String temp  = (string)changes[DataProperty.Mobile];
               if (string.IsNullOrEmpty(temp))
               {
                   changes[DataProperty.Mobile] = DBNull.Value;
               }
            }
            if (changes.ContainsKey(DataProperty.QQ))
            {
               String temp  = (string)changes[DataProperty.QQ];
               if (string.IsNullOrEmpty(temp))
               {
                   changes[DataProperty.QQ] = DBNull.Value;
               }
            }
            if (changes.ContainsKey(DataProperty.WW))
            {
               String temp  = (string)changes[DataProperty.WW];
               if (string.IsNullOrEmpty(temp))
               {
                   changes[DataProperty.WW] = DBNull.Value;
               }
            }
            if (changes.ContainsKey(DataProperty.MSN))
            {
               String temp  = (string)changes[DataProperty.MSN];
               if (string.IsNullOrEmpty(temp))
               {
                   changes[DataProperty.MSN] = DBNull.Value;
               }
            }
            if (changes.ContainsKey(DataProperty.Currency))
            {
               String temp  = (string)changes[DataProperty.Currency];
               if (string.IsNullOrEmpty(temp))
               {
                   changes[DataProperty.Currency] = DBNull.Value;
               }
            }
            // This value may have come from the PaymentMethod form field through the fallback in
            // ExecuteService.
            if (changes.ContainsKey(DataProperty.PaymentName))
            {
               String temp  = (string)changes[DataProperty.PaymentName];
               if (string.IsNullOrEmpty(temp))
               {
                   changes[DataProperty.PaymentName] = DBNull.Value;
               }
            }
            // After this last field, changes go to the Dal with Amount and Time left as given.
            if (changes.ContainsKey(DataProperty.Memo))
            {
               String temp  = (string)changes[DataProperty.Memo];
               if (string.IsNullOrEmpty(temp))
               {
                   changes[DataProperty.Memo] = DBNull.Value;
               }
            }

            ((IDalBase)this.Dal).Modify(id, changes);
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
        /// Typed view of DalBase; each call above casts it again to IDalBase for the shared CRUD
        /// methods.
        /// </summary>
        private QuanoRen.ShopModule.Dal.IPayment Dal
        {
            get
            {
                return (QuanoRen.ShopModule.Dal.IPayment)this.DalBase;
            }
        }

        /// <summary>
        /// Holds the keys used in the field dictionaries exchanged with the Dal; every method here
        /// refers to fields only through these constants.
        /// </summary>
        private static class DataProperty
        {
            public const string ID = "P1896_19_307";
            public const string OrderID = "P1896_19_309";
            public const string Number = "P1896_19_310";
            public const string Name = "P1896_19_311";
            public const string Email = "P1896_19_312";
            public const string Phone = "P1896_19_313";
            public const string Mobile = "P1896_19_314";
            public const string QQ = "P1896_19_315";
            public const string WW = "P1896_19_316";
            public const string MSN = "P1896_19_317";
            public const string Currency = "P1896_19_318";
            public const string PaymentName = "P1896_19_319";
            public const string Amount = "P1896_19_320";
            public const string Time = "P1896_19_321";
            public const string Memo = "P1896_19_322";
            public const string Creator = "P1896_19_323";
            public const string CreatorID = "P1896_19_324";
        }
    }
}
