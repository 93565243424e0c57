/*
 * Implements the business layer for orders and their service items. Each class turns a request's
 * Operation query value into calls on its own methods; when CheckRight is set, those methods
 * validate rights, then normalize field values and write through a data-access object taken from
 * DalBase. The nested Detail class handles an order's items. Order.Delete and Order.Cancel cascade
 * to top-level items, and Detail's Deliver and Return recompute the order's delivery status and
 * write it back through an Order object. Payment methods move money through a member module's
 * deposit ledger, then recompute the order's paid total and status. Delivering, trying, returning,
 * modifying or deleting hosting items sends form-encoded commands to a remote server through
 * InstanceConfig.SendToServer, choosing or reusing a server and application pool and storing the
 * chosen ones on the item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;
using System.Net;
using System.Web.SessionState;

namespace QuanoRen.HostModule.Bll
{
    /// <summary>
    /// 【续费与升级-业务逻辑类】
    /// </summary>
    public class Order : DbObjectBase, IOrder
    {
        /// <summary>
        /// Passes the instance, language, right-check flag and database to DbObjectBase; the
        /// methods below read the flag set here as CheckRight when deciding whether to call
        /// ValidateRight.
        /// </summary>
        public Order(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        /// <summary>
        /// Dispatches on the Operation query value. Record IDs come from the query string and field
        /// values from the posted form. Only the Add and List branches set a result; every other
        /// branch returns null. A missing or unknown Operation throws an Exception whose message is
        /// the key lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Form names are mapped onto storage keys. Optional fields are added only when
                // posted, so Add sees an absent key rather than a null value for them.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string s = null;
                s = context.Request.Form["Number"];
                if (s != null) item.Add("P1900_9_165", s);
                // Member and MemberID are added even when not posted. Add always parses
                // P1900_9_167 with new Guid(ToString()), so a request without MemberID fails there
                // before anything is stored.
                item.Add("P1900_9_166", context.Request.Form["Member"]);
                item.Add("P1900_9_167", context.Request.Form["MemberID"]);
                s = context.Request.Form["Discount"];
                if (s != null) item.Add("P1900_9_187", s);
                s = context.Request.Form["NeedInvoice"];
                if (s != null) item.Add("P1900_9_168", s);
                s = context.Request.Form["TaxRate"];
                if (s != null) item.Add("P1900_9_169", s);
                s = context.Request.Form["PriceAdjustment"];
                if (s != null) item.Add("P1900_9_170", s);
                s = context.Request.Form["Memo"];
                if (s != null) item.Add("P1900_9_171", s);
                s = context.Request.Form["Price"];
                if (s != null) item.Add("P1900_9_172", s);
                s = context.Request.Form["Sum"];
                if (s != null) item.Add("P1900_9_173", s);
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Every field, Member and MemberID included, is added only when posted, so the
                // changes handed to Modify hold just the submitted fields. A non-numeric ID makes
                // Convert.ToInt32 throw before anything is written.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> changes = new Dictionary<string, object>();
                string s = null;
                s = context.Request.Form["Number"];
                if (s != null) changes.Add("P1900_9_165", s);
                s = context.Request.Form["Member"];
                if (s != null) changes.Add("P1900_9_166", s);
                s = context.Request.Form["MemberID"];
                if (s != null) changes.Add("P1900_9_167", s);
                s = context.Request.Form["Discount"];
                if (s != null) changes.Add("P1900_9_187", s);
                s = context.Request.Form["NeedInvoice"];
                if (s != null) changes.Add("P1900_9_168", s);
                s = context.Request.Form["TaxRate"];
                if (s != null) changes.Add("P1900_9_169", s);
                s = context.Request.Form["PriceAdjustment"];
                if (s != null) changes.Add("P1900_9_170", s);
                s = context.Request.Form["Memo"];
                if (s != null) changes.Add("P1900_9_171", s);
                s = context.Request.Form["Price"];
                if (s != null) changes.Add("P1900_9_172", s);
                s = context.Request.Form["Sum"];
                if (s != null) changes.Add("P1900_9_173", s);
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID holds one or more numeric IDs joined by '|'. Empty segments are skipped, so
                // "3|7|" deletes 3 and then 7. If a later delete throws, the earlier ones stay
                // deleted.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i])) this.Delete(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "List")
            {
                string s = null;

                // Page and PageSize default to -1 when absent, the same pair the cascades in this
                // class pass to List when they read every matching row. Condition and Sort go to
                // the data layer unchanged and may be null.
                int page = -1;
                s = context.Request.QueryString["Page"];
                if (s != null) page = Convert.ToInt32(s);

                int pageSize = -1;
                s = context.Request.QueryString["PageSize"];
                if (s != null) pageSize = Convert.ToInt32(s);

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "Confirm")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                this.Confirm(id);
            }
            else if (operation == "Cancel")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                this.Cancel(id);
            }
            else if (operation == "Archive")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                this.Archive(id);
            }
            else if (operation == "Pay")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Convert.ToDecimal parses with the current culture. A missing Amount converts to
                // 0, which Pay treats as no deposit deduction.
                decimal amount = Convert.ToDecimal(context.Request.Form["Amount"]);
                string paymentNumber = context.Request.Form["PaymentNumber"];

                this.Pay(id, amount, paymentNumber);
            }
            else if (operation == "Refund")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Refund has no positive-amount guard, so an absent Amount (0) still posts a zero
                // ledger entry and re-derives the status.
                decimal amount = Convert.ToDecimal(context.Request.Form["Amount"]);
                string refundNumber = context.Request.Form["RefundNumber"];

                this.Refund(id, amount, refundNumber);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// The two ID conversions go straight to the data layer without any rights check.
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
        /// With CheckRight on, the inner ID is first turned into the record's Guid so ValidateRight
        /// can judge that specific record; with it off, only Dal.Get runs.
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
        /// Normalizes the item dictionary in place, writes it, and returns the Guid stored under
        /// P1900_9_163. A caller can turn that Guid into an inner ID with GetInnerIDFromGuid.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty P1900_9_163 gets a fresh Guid. A value supplied as text is
            // parsed, so malformed text throws FormatException before anything is stored.
            if (!item.ContainsKey("P1900_9_163") || item["P1900_9_163"].ToString() == String.Empty)
            {
                item["P1900_9_163"] = Guid.NewGuid();
            }
            else if (!(item["P1900_9_163"] is Guid)) item["P1900_9_163"] = new Guid(item["P1900_9_163"].ToString());
            // An explicitly empty P1900_9_165 (the Number form field) is replaced by the local
            // time as 14 digits in yyyyMMddHHmmss order. An absent key stays absent, so no number
            // is generated for it.
            if (item.ContainsKey("P1900_9_165") && String.IsNullOrEmpty((string)item["P1900_9_165"]))
            {
                item["P1900_9_165"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            }
            // P1900_9_167 is required: it is always converted to a Guid here, and Pay later casts
            // it straight to Guid to find the member's deposit.
            if (!(item["P1900_9_167"] is Guid)) item["P1900_9_167"] = new Guid(item["P1900_9_167"].ToString());
            // An empty memo is stored as DBNull rather than an empty string.
            if (item.ContainsKey("P1900_9_171"))
            {
                string s = (string)item["P1900_9_171"];
                if (String.IsNullOrEmpty(s)) item["P1900_9_171"] = System.DBNull.Value;
            }
            // When the manager has a current user, that user's Name and ID are stamped as
            // P1900_9_180 and P1900_9_181, and ID must parse as a Guid. With no user, these keys
            // keep whatever the caller supplied.
            Dictionary<String, String> user = this.Manager.User;
            if (user != null)
            {
                item["P1900_9_180"] = user["Name"];
                item["P1900_9_181"] = new Guid(user["ID"]);
            }
            // Both time fields are set at creation. Modify later refreshes only P1900_9_186, so
            // P1900_9_185 keeps the creation time.
            item["P1900_9_185"] = DateTime.Now;
            item["P1900_9_186"] = DateTime.Now;
            // The config object is created with rights off and disposed by the using block. When
            // basic setting P1900_1_30 converts to true, the new order gets P1900_9_175, the same
            // flag Confirm writes, so it starts in the state Confirm would leave it in. A missing
            // key throws KeyNotFoundException, and non-boolean text throws FormatException.
            using (IInstanceConfig instanceConfig = (IInstanceConfig)this.Manager.CreateObject("InstanceConfig", this.InstanceID, this.Lang, false))
            {
                Dictionary<string, string> basicSettings = instanceConfig.GetBasicSettings();
                if (Convert.ToBoolean(basicSettings["P1900_1_30"])) item["P1900_9_175"] = true;
            }

            this.Dal.Add(item);

            // The returned Guid is the one normalized above, so it matches the value written by
            // Dal.Add.
            return (Guid)item["P1900_9_163"];
        }

        /// <summary>
        /// Applies Add's normalization to the fields that can change, stamps the modifier and
        /// modification time, and writes only the keys present in changes. With rights off, the
        /// Guid lookup is skipped.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            Guid guid;
            if(this.CheckRight)
            {
                guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            // Same rule as Add: an explicitly empty number becomes the 14-digit local timestamp.
            if (changes.ContainsKey("P1900_9_165") && String.IsNullOrEmpty((string)changes["P1900_9_165"]))
            {
                changes["P1900_9_165"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            }
            string s;
            // Member and MemberID can be cleared: empty text becomes DBNull, and a non-empty
            // MemberID must parse as a Guid. The values are cast to string, so callers must pass
            // these keys as text; a Guid object here throws InvalidCastException.
            if (changes.ContainsKey("P1900_9_166"))
            {
                s = (string)changes["P1900_9_166"];
                if (String.IsNullOrEmpty(s)) changes["P1900_9_166"] = System.DBNull.Value;
            }
            if (changes.ContainsKey("P1900_9_167"))
            {
                s = (string)changes["P1900_9_167"];
                if (String.IsNullOrEmpty(s)) changes["P1900_9_167"] = System.DBNull.Value;
                else changes["P1900_9_167"] = new Guid(s);
            }
            if (changes.ContainsKey("P1900_9_171"))
            {
                s = (string)changes["P1900_9_171"];
                if (String.IsNullOrEmpty(s)) changes["P1900_9_171"] = System.DBNull.Value;
            }
            // The modifier goes into P1900_9_182 and P1900_9_183 and the time into P1900_9_186.
            // These assignments override any value a caller put under those keys, including when
            // Deliver and Return route the delivery status through here.
            Dictionary<String, String> user = this.Manager.User;
            if (user != null)
            {
                changes["P1900_9_182"] = user["Name"];
                changes["P1900_9_183"] = new Guid(user["ID"]);
            }
            changes["P1900_9_186"] = DateTime.Now;

            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// The Guid is fetched even when rights are off, because it also keys the item query below.
        /// </summary>
        public void Delete(int id)
        {
            Guid guid = this.Dal.GetGuidFromInnerID(id);
            if (this.CheckRight)
            {
                this.ValidateRight("Delete", guid);
            }

            // Only this order's top-level items (P1900_10_191 IS NULL) are deleted directly;
            // Detail.Delete removes each item's children itself, so descendants are reached
            // through that recursion. The Detail object is created with rights off, so the item
            // deletions run no checks of their own once the order's check has passed.
            using (HostModule.Order.IDetail order_detail = (HostModule.Order.IDetail)this.Manager.CreateObject("Order.Detail", this.InstanceID, this.Lang, false))
            {
                // The Guid is written into the condition text unquoted, giving P1900_10_190=<guid>
                // AND P1900_10_191 IS NULL.
                DataTable dtDetail = order_detail.List(-1, -1, "P1900_10_190=" + guid + " AND P1900_10_191 IS NULL", null);
                for (int i = 0; i < dtDetail.Rows.Count; i++)
                {
                    order_detail.Delete(Convert.ToInt32(dtDetail.Rows[i]["P1900_10_189"]));
                }
            }

            // The order row is deleted last, after its items, so an exception in the cascade
            // leaves the order row in place.
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Rights are checked against Guid.Empty because the query spans many records. The
        /// condition and sort text pass through untouched.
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
        /// Counting runs no rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Writes only P1900_9_175 = true through the data layer, so unlike Modify it does not
        /// stamp the modifier or time. Repeating it rewrites the same value.
        /// </summary>
        public void Confirm(int id)
        {
            Guid guid;
            if (this.CheckRight)
            {
                guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Confirm", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1900_9_175"] = true;
            this.Dal.Modify(id, item);
        }

        /// <summary>
        /// Cancels the top-level items first, each of which cancels its own children, and then
        /// marks the order with P1900_9_179. Like Delete, it needs the Guid for the item query even
        /// when rights are off.
        /// </summary>
        public void Cancel(int id)
        {
            Guid guid = this.Dal.GetGuidFromInnerID(id);
            if (this.CheckRight)
            {
                this.ValidateRight("Cancel", guid);
            }

            using (HostModule.Order.IDetail order_detail = (HostModule.Order.IDetail)this.Manager.CreateObject("Order.Detail", this.InstanceID, this.Lang, false))
            {
                DataTable dtDetail = order_detail.List(-1, -1, "P1900_10_190=" + guid + " AND P1900_10_191 IS NULL", null);
                for (int i = 0; i < dtDetail.Rows.Count; i++)
                {
                    order_detail.Cancel(Convert.ToInt32(dtDetail.Rows[i]["P1900_10_189"]));
                }
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1900_9_179"] = true;
            this.Dal.Modify(id, item);
        }

        /// <summary>
        /// Sets only P1900_9_178 and leaves items, payments and delivery state unchanged.
        /// </summary>
        public void Archive(int id)
        {
            Guid guid;
            if (this.CheckRight)
            {
                guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Archive", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1900_9_178"] = true;
            this.Dal.Modify(id, item);
        }

        /// <summary>
        /// Adds amount to the recorded paid total and re-derives the payment status; a positive
        /// amount is first drawn from the member's deposit. The order row is read once before any
        /// change, so the new total builds on that snapshot.
        /// </summary>
        public void Pay(int id, decimal amount, string paymentNumber)
        {
            Guid guid;
            if (this.CheckRight)
            {
                guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Pay", guid);
            }

            Dictionary<string, object> order = this.Dal.Get(id);

            // A zero or negative amount skips the deposit step but still updates the paid total
            // below, so a negative amount lowers the total without touching the deposit.
            if (amount > 0)
            {
                //判断用户预存款是否足够，如足够则扣款
                DataRow[] drs = this.Manager.Channels.Select("P2131_5_116='QuanoRen.MemberModule'");
                // The member module is found through the manager's channel table by P2131_5_116.
                // With no matching row, the deposit cannot be used, and the thrown exception
                // carries a Namespace entry in its Data.
                if (drs.Length <= 0)
                {
                    Exception ex = new Exception("lang_member_instance_not_exist_cant_use_deposit");
                    ex.Data.Add("Namespace", "QuanoRen.HostModule");
                    throw ex;
                }
                // Only the first matching channel row is used; its P2131_3_56 value, cast to int,
                // is the instance under which the Member.Money object is created.
                int member_instance = (int)drs[0]["P2131_3_56"];
                using (MemberModule.Member.IMoney money = (MemberModule.Member.IMoney)this.Manager.CreateObject("Member.Money", member_instance, this.Lang, false))
                {
                    // The balance is read for the member Guid stored on the order, and an amount
                    // above it throws before anything is written. Example: with a balance of 80,
                    // an amount of 100 throws lang_deposit_not_enough, while an amount of 80
                    // passes.
                    decimal balance = money.GetBalance((Guid)order["P1900_9_167"]);
                    if (amount > balance)
                    {
                        Exception ex = new Exception("lang_deposit_not_enough");
                        ex.Data.Add("Namespace", "QuanoRen.HostModule");
                        throw ex;
                    }
                    // The memo text comes from the system dictionary entry lang_pay_by_deposit
                    // under QuanoRen.HostModule (dictionary instance 0). If the entry is missing,
                    // the ledger line gets an empty memo.
                    string memo = "";
                    using (SystemModule.Module.IDictionary dictionary = (SystemModule.Module.IDictionary)this.Manager.CreateObject("Module.Dictionary", 0, this.Lang, false))
                    {
                        Dictionary<string, object> dict = dictionary.Get("QuanoRen.HostModule", "lang_pay_by_deposit");
                        if (dict != null)
                        {
                            memo = dict["P2131_40_339"].ToString();
                        }
                    }
                    // The ledger entry records the member, the memo and the negated amount, so
                    // paying 100 adds a -100 line.
                    Dictionary<string, object> parameter = new Dictionary<string, object>();
                    parameter["P2086_9_83"] = order["P1900_9_167"];
                    parameter["P2086_9_84"] = memo;
                    parameter["P2086_9_85"] = -1 * amount;
                    money.Add(parameter);
                }
            }

            //计算已付金额
            decimal sum = Convert.ToDecimal(order["P1900_9_173"]);
            // paid is the stored P1900_9_174 plus this amount. Convert.ToDecimal throws on DBNull,
            // so the stored paid total must hold a number.
            decimal paid = Convert.ToDecimal(order["P1900_9_174"]) + amount;

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1900_9_174"] = paid;
            // Equality with the order sum is tested first, so an order whose sum is 0 and paid
            // total is 0 gets 3, not 1. Example: sum 100, already paid 40 and amount 60 give paid
            // 100 and status 3; amount 20 gives 60 and status 2; anything above the sum also lands
            // in 2.
            if (paid == sum)
            {
                //全额到账
                changes["P1900_9_176"] = 3;
            }
            else if (paid == 0)
            {
                //账期中
                changes["P1900_9_176"] = 1;
            }
            else
            {
                //部分到账
                changes["P1900_9_176"] = 2;
            }

            // Only the paid total and status are written, directly through the data layer, so the
            // modifier stamp stays as it was. The deposit entry above is a separate call and stays
            // in place if this write throws.
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Credits amount back to the member's deposit and subtracts it from the paid total. Unlike
        /// Pay, the member module must exist even for a zero amount, because the ledger step is not
        /// guarded.
        /// </summary>
        public void Refund(int id, decimal amount, string refundNumber)
        {
            Guid guid;
            if (this.CheckRight)
            {
                guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Refund", guid);
            }

            Dictionary<string, object> order = this.Dal.Get(id);

            // Same channel lookup as Pay, but the entry added below is positive: refunding 30 adds
            // a +30 line with the lang_refund_to_deposit memo.
            DataRow[] drs = this.Manager.Channels.Select("P2131_5_116='QuanoRen.MemberModule'");
            if (drs.Length <= 0)
            {
                Exception ex = new Exception("lang_member_instance_not_exist_cant_use_deposit");
                ex.Data.Add("Namespace", "QuanoRen.HostModule");
                throw ex;
            }
            int member_instance = (int)drs[0]["P2131_3_56"];
            using (MemberModule.Member.IMoney money = (MemberModule.Member.IMoney)this.Manager.CreateObject("Member.Money", member_instance, this.Lang, false))
            {
                string memo = "";
                using (SystemModule.Module.IDictionary dictionary = (SystemModule.Module.IDictionary)this.Manager.CreateObject("Module.Dictionary", 0, this.Lang, false))
                {
                    Dictionary<string, object> dict = dictionary.Get("QuanoRen.HostModule", "lang_refund_to_deposit");
                    if (dict != null)
                    {
                        memo = dict["P2131_40_339"].ToString();
                    }
                }
                Dictionary<string, object> parameter = new Dictionary<string, object>();
                parameter["P2086_9_83"] = order["P1900_9_167"];
                parameter["P2086_9_84"] = memo;
                parameter["P2086_9_85"] = amount;
                money.Add(parameter);
            }

            //计算已付金额
            decimal sum = Convert.ToDecimal(order["P1900_9_173"]);
            // Example: with sum 100 and paid 100, refunding 30 leaves 70 and status 4, and
            // refunding 100 leaves 0 and status 5. Zero is tested before the sum here, the reverse
            // of Pay, so a zero-sum order refunded to 0 gets 5.
            decimal paid = Convert.ToDecimal(order["P1900_9_174"]) - amount;

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1900_9_174"] = paid;
            if (paid == 0)
            {
                //无实付金额
                changes["P1900_9_176"] = 5;
            }
            else if (paid == sum)
            {
                //全额到账
                changes["P1900_9_176"] = 3;
            }
            else
            {
                //部分到账
                changes["P1900_9_176"] = 4;
            }

            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Casts DalBase to the order data interface on every access; a DalBase of another type
        /// throws InvalidCastException at first use.
        /// </summary>
        private Dal.IOrder Dal
        {
            get { return (Dal.IOrder)this.DalBase; }
        }

        /// <summary>
        /// 【服务项目】
        /// </summary>
        public class Detail : DbObjectBase, HostModule.Order.IDetail
        {
            /// <summary>
            /// Each item row links to its order through P1900_10_190 and to a parent item through
            /// P1900_10_191. The Kind field P1900_10_195 is compared with Host, WebSite, AutoSite
            /// and Set to select the extra handling below.
            /// </summary>
            public Detail(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {

            }

            /// <summary>
            /// Follows the same dispatch pattern as Order's, adding routes for delivery, return,
            /// trial, renewal, package file and install operations. Only Add and List return a
            /// value.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string s = null;
                    // OrderID, ProductID and ProductNumber are always added, and Add parses the
                    // first two as Guids, so both must be posted.
                    item.Add("P1900_10_190", context.Request.Form["OrderID"]);
                    item.Add("P1900_10_192", context.Request.Form["ProductID"]);
                    item.Add("P1900_10_193", context.Request.Form["ProductNumber"]);
                    s = context.Request.Form["ParentID"];
                    if (s != null) item.Add("P1900_10_191", s);
                    s = context.Request.Form["Name"];
                    if (s != null) item.Add("P1900_10_194", s);
                    s = context.Request.Form["Kind"];
                    if (s != null) item.Add("P1900_10_195", s);
                    // CreateTime and UpdateTime are accepted here, but Add overwrites both with
                    // the current time.
                    s = context.Request.Form["CreateTime"];
                    if (s != null) item.Add("P1900_10_196", s);
                    s = context.Request.Form["UpdateTime"];
                    if (s != null) item.Add("P1900_10_197", s);
                    s = context.Request.Form["ExpiredTime"];
                    if (s != null) item.Add("P1900_10_198", s);
                    s = context.Request.Form["OnTrial"];
                    if (s != null) item.Add("P1900_10_199", s);
                    s = context.Request.Form["UnitAmount"];
                    if (s != null) item.Add("P1900_10_225", s);
                    s = context.Request.Form["Amount"];
                    if (s != null) item.Add("P1900_10_201", s);
                    s = context.Request.Form["DeliveredAmount"];
                    if (s != null) item.Add("P1900_10_202", s);
                    s = context.Request.Form["UnitID"];
                    if (s != null) item.Add("P1900_10_222", s);
                    s = context.Request.Form["Discount"];
                    if (s != null) item.Add("P1900_10_223", s);
                    s = context.Request.Form["NeedInvoice"];
                    if (s != null) item.Add("P1900_10_203", s);
                    s = context.Request.Form["TaxRate"];
                    if (s != null) item.Add("P1900_10_204", s);
                    s = context.Request.Form["PriceAdjustment"];
                    if (s != null) item.Add("P1900_10_205", s);
                    s = context.Request.Form["Price"];
                    if (s != null) item.Add("P1900_10_206", s);
                    s = context.Request.Form["Sum"];
                    if (s != null) item.Add("P1900_10_207", s);
                    s = context.Request.Form["IsBinding"];
                    if (s != null) item.Add("P1900_10_208", s);
                    s = context.Request.Form["IsPresent"];
                    if (s != null) item.Add("P1900_10_209", s);
                    s = context.Request.Form["File"];
                    if (s != null) item.Add("P1900_10_200", s);
                    s = context.Request.Form["ServerID"];
                    if (s != null) item.Add("P1900_10_211", s);
                    s = context.Request.Form["AppPoolID"];
                    if (s != null) item.Add("P1900_10_212", s);
                    s = context.Request.Form["SpaceSize"];
                    if (s != null) item.Add("P1900_10_226", s);
                    s = context.Request.Form["ServerBindings"];
                    if (s != null) item.Add("P1900_10_213", s);
                    s = context.Request.Form["LogEnabled"];
                    if (s != null) item.Add("P1900_10_214", s);
                    s = context.Request.Form["MaxConnections"];
                    if (s != null) item.Add("P1900_10_215", s);
                    s = context.Request.Form["MaxBandwidth"];
                    if (s != null) item.Add("P1900_10_216", s);
                    s = context.Request.Form["DefaultDoc"];
                    if (s != null) item.Add("P1900_10_217", s);
                    s = context.Request.Form["Script"];
                    if (s != null) item.Add("P1900_10_221", s);
                    s = context.Request.Form["ScriptMaps"];
                    if (s != null) item.Add("P1900_10_218", s);
                    s = context.Request.Form["Error404"];
                    if (s != null) item.Add("P1900_10_219", s);
                    result = this.Add(item);
                }
                else if (operation == "Modify")
                {
                    // Every posted field except OrderID, ProductID and ProductNumber is collected,
                    // so those three cannot be changed through this operation.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string s = null;
                    s = context.Request.Form["ParentID"];
                    if (s != null) changes.Add("P1900_10_191", s);
                    s = context.Request.Form["Name"];
                    if (s != null) changes.Add("P1900_10_194", s);
                    s = context.Request.Form["Kind"];
                    if (s != null) changes.Add("P1900_10_195", s);
                    s = context.Request.Form["CreateTime"];
                    if (s != null) changes.Add("P1900_10_196", s);
                    s = context.Request.Form["UpdateTime"];
                    if (s != null) changes.Add("P1900_10_197", s);
                    s = context.Request.Form["ExpiredTime"];
                    if (s != null) changes.Add("P1900_10_198", s);
                    s = context.Request.Form["OnTrial"];
                    if (s != null) changes.Add("P1900_10_199", s);
                    s = context.Request.Form["UnitAmount"];
                    if (s != null) changes.Add("P1900_10_225", s);
                    s = context.Request.Form["Amount"];
                    if (s != null) changes.Add("P1900_10_201", s);
                    s = context.Request.Form["DeliveredAmount"];
                    if (s != null) changes.Add("P1900_10_202", s);
                    s = context.Request.Form["UnitID"];
                    if (s != null) changes.Add("P1900_10_222", s);
                    s = context.Request.Form["Discount"];
                    if (s != null) changes.Add("P1900_10_223", s);
                    s = context.Request.Form["NeedInvoice"];
                    if (s != null) changes.Add("P1900_10_203", s);
                    s = context.Request.Form["TaxRate"];
                    if (s != null) changes.Add("P1900_10_204", s);
                    s = context.Request.Form["PriceAdjustment"];
                    if (s != null) changes.Add("P1900_10_205", s);
                    s = context.Request.Form["Price"];
                    if (s != null) changes.Add("P1900_10_206", s);
                    s = context.Request.Form["Sum"];
                    if (s != null) changes.Add("P1900_10_207", s);
                    s = context.Request.Form["IsBinding"];
                    if (s != null) changes.Add("P1900_10_208", s);
                    s = context.Request.Form["IsPresent"];
                    if (s != null) changes.Add("P1900_10_209", s);
                    s = context.Request.Form["File"];
                    if (s != null) changes.Add("P1900_10_200", s);
                    s = context.Request.Form["ServerID"];
                    if (s != null) changes.Add("P1900_10_211", s);
                    s = context.Request.Form["AppPoolID"];
                    if (s != null) changes.Add("P1900_10_212", s);
                    s = context.Request.Form["SpaceSize"];
                    if (s != null) changes.Add("P1900_10_226", s);
                    s = context.Request.Form["ServerBindings"];
                    if (s != null) changes.Add("P1900_10_213", s);
                    s = context.Request.Form["LogEnabled"];
                    if (s != null) changes.Add("P1900_10_214", s);
                    s = context.Request.Form["MaxConnections"];
                    if (s != null) changes.Add("P1900_10_215", s);
                    s = context.Request.Form["MaxBandwidth"];
                    if (s != null) changes.Add("P1900_10_216", s);
                    s = context.Request.Form["DefaultDoc"];
                    if (s != null) changes.Add("P1900_10_217", s);
                    s = context.Request.Form["Script"];
                    if (s != null) changes.Add("P1900_10_221", s);
                    s = context.Request.Form["ScriptMaps"];
                    if (s != null) changes.Add("P1900_10_218", s);
                    s = context.Request.Form["Error404"];
                    if (s != null) changes.Add("P1900_10_219", s);
                    this.Modify(id, changes);
                }
                else if (operation == "Delete")
                {
                    // Same '|'-separated ID list as Order's Delete; each entry cascades to its own
                    // children.
                    string[] ids = context.Request.QueryString["ID"].Split('|');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(ids[i])) this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
                else if (operation == "List")
                {
                    string s = null;

                    int page = -1;
                    s = context.Request.QueryString["Page"];
                    if (s != null) page = Convert.ToInt32(s);

                    int pageSize = -1;
                    s = context.Request.QueryString["PageSize"];
                    if (s != null) pageSize = Convert.ToInt32(s);

                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];

                    result = this.List(page, pageSize, condition, sort);
                }
                else if (operation == "Cancel")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    this.Cancel(id);
                }
                else if (operation == "Deliver")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    // The delivered count is parsed as an int and the start time with
                    // Convert.ToDateTime under the current culture. A missing Time converts to
                    // DateTime.MinValue.
                    int amount = Convert.ToInt32(context.Request.Form["Amount"]);
                    DateTime time = Convert.ToDateTime(context.Request.Form["Time"]);
                    string file = context.Request.Form["File"];

                    this.Deliver(id, amount, time, file);
                }
                else if (operation == "Return")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    int amount = Convert.ToInt32(context.Request.Form["Amount"]);

                    this.Return(id, amount);
                }
                else if (operation == "Try")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    this.Try(id);
                }
                else if (operation == "Update")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    string paymentNumber = context.Request.Form["PaymentNumber"];
                    this.Update(id, paymentNumber);
                }
                else if (operation == "SetFile")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    // Convert.ToBoolean accepts only True or False text, in any case, and a
                    // missing Auto value reads as false.
                    bool auto = Convert.ToBoolean(context.Request.Form["Auto"]);
                    string file = context.Request.Form["File"];
                    this.SetFile(id, auto, file);
                }
                else if (operation == "InstallWebSite")
                {
                    // Unlike the other operations, both IDs for InstallWebSite come from the form,
                    // not the query string.
                    int webSiteID = Convert.ToInt32(context.Request.Form["WebSiteID"]);
                    int hostID = Convert.ToInt32(context.Request.Form["HostID"]);

                    this.InstallWebSite(webSiteID, hostID);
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
            /// Normalizes the Guid-valued fields, turns blank optional links into DBNull, stamps
            /// both time fields, and returns the item's Guid.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("Add", Guid.Empty);
                }

                // P1900_10_188 is the item's Guid: generated when absent or empty, parsed when
                // supplied as text.
                if (!item.ContainsKey("P1900_10_188") || item["P1900_10_188"].ToString() == String.Empty)
                {
                    item["P1900_10_188"] = Guid.NewGuid();
                }
                else if (!(item["P1900_10_188"] is Guid)) item["P1900_10_188"] = new Guid(item["P1900_10_188"].ToString());
                // The order link P1900_10_190 and product link P1900_10_192 are required. A
                // missing key throws KeyNotFoundException, and malformed text throws
                // FormatException.
                if (!(item["P1900_10_190"] is Guid)) item["P1900_10_190"] = new Guid(item["P1900_10_190"].ToString());
                if (!(item["P1900_10_192"] is Guid)) item["P1900_10_192"] = new Guid(item["P1900_10_192"].ToString());
                // The optional links (posted as ParentID, UnitID, ServerID and AppPoolID) treat
                // both an empty string and the text of Guid.Empty as no link and store DBNull.
                // Values are compared through ToString, so a Guid object equal to Guid.Empty also
                // becomes DBNull.
                if (item.ContainsKey("P1900_10_191"))
                {
                    string s = item["P1900_10_191"].ToString();
                    if (s == String.Empty || s == Guid.Empty.ToString()) item["P1900_10_191"] = System.DBNull.Value;
                    else item["P1900_10_191"] = new Guid(s);
                }
                if (item.ContainsKey("P1900_10_222"))
                {
                    string s = item["P1900_10_222"].ToString();
                    if (s == String.Empty || s == Guid.Empty.ToString()) item["P1900_10_222"] = System.DBNull.Value;
                    else item["P1900_10_222"] = new Guid(s);
                }
                // The package path is cast to string, so it must arrive as text; an empty path
                // becomes DBNull.
                if (item.ContainsKey("P1900_10_200"))
                {
                    string s = (string)item["P1900_10_200"];
                    if (String.IsNullOrEmpty(s)) item["P1900_10_200"] = System.DBNull.Value;
                }
                if (item.ContainsKey("P1900_10_211"))
                {
                    string s = item["P1900_10_211"].ToString();
                    if (s == String.Empty || s == Guid.Empty.ToString()) item["P1900_10_211"] = System.DBNull.Value;
                    else item["P1900_10_211"] = new Guid(s);
                }
                if (item.ContainsKey("P1900_10_212"))
                {
                    string s = item["P1900_10_212"].ToString();
                    if (s == String.Empty || s == Guid.Empty.ToString()) item["P1900_10_212"] = System.DBNull.Value;
                    else item["P1900_10_212"] = new Guid(s);
                }
                // Creation and update times always come from the server clock.
                item["P1900_10_196"] = DateTime.Now;
                item["P1900_10_197"] = DateTime.Now;

                this.Dal.Add(item);

                return (Guid)item["P1900_10_188"];
            }

            /// <summary>
            /// Normalizes the changed links and writes them. Then, for a Host item that already has
            /// a server, it forwards the hosting-related changes to that server so the server's
            /// configuration follows the database.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                Guid guid;
                if(this.CheckRight)
                {
                    guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Modify", guid);
                }

                if (changes.ContainsKey("P1900_10_222"))
                {
                    string s = changes["P1900_10_222"].ToString();
                    if (s == String.Empty || s == Guid.Empty.ToString()) changes["P1900_10_222"] = System.DBNull.Value;
                    else changes["P1900_10_222"] = new Guid(s);
                }
                if (changes.ContainsKey("P1900_10_200"))
                {
                    string s = (string)changes["P1900_10_200"];
                    if (String.IsNullOrEmpty(s)) changes["P1900_10_200"] = System.DBNull.Value;
                }
                if (changes.ContainsKey("P1900_10_211"))
                {
                    string s = changes["P1900_10_211"].ToString();
                    if (s == String.Empty || s == Guid.Empty.ToString()) changes["P1900_10_211"] = System.DBNull.Value;
                    else changes["P1900_10_211"] = new Guid(s);
                }
                if (changes.ContainsKey("P1900_10_212"))
                {
                    string s = changes["P1900_10_212"].ToString();
                    if (s == String.Empty || s == Guid.Empty.ToString()) changes["P1900_10_212"] = System.DBNull.Value;
                    else changes["P1900_10_212"] = new Guid(s);
                }

                // The local write happens before the remote call, so if SendToServer throws, the
                // database already holds the new values.
                this.Dal.Modify(id, changes);

                //若服务项为主机，且已分配了空间，则修改配置
                Dictionary<string, object> order_detail = this.Dal.Get(id);
                
                // The row is re-read after the write, so Kind and the server link reflect the
                // merged state, not just the changes. Other kinds, and Host items whose server
                // equals Guid.Empty, stop here.
                if(object.Equals(order_detail["P1900_10_195"],"Host") && !object.Equals(order_detail["P1900_10_211"],Guid.Empty))
                {
                    
                    StringBuilder strParams = new StringBuilder();

                    DataTable dt = null;
                    // An app-pool change is sent as that pool's P1900_3_49 value, found by the
                    // pool key P1900_3_46. The lookup expects a row, so an unknown pool throws
                    // IndexOutOfRangeException after the local write.
                    if (changes.ContainsKey("P1900_10_212"))
                    {
                        using (IAppPool apppool = (IAppPool)this.Manager.CreateObject("AppPool", this.InstanceID, this.Lang, false))
                        {
                            dt = apppool.List(1, 1, "P1900_3_46=" + changes["P1900_10_212"], null);
                            strParams.Append("&P1900_3_49=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_3_49"].ToString()));
                        }
                    }
                    // Each forwarded field is URL-encoded with UrlEncodeUnicode and prefixed with
                    // '&'.
                    if (changes.ContainsKey("P1900_10_213"))
                    {
                        strParams.Append("&P1900_10_213=" + HttpUtility.UrlEncodeUnicode(changes["P1900_10_213"].ToString()));
                    }
                    if (changes.ContainsKey("P1900_10_214"))
                    {
                        strParams.Append("&P1900_10_214=" + HttpUtility.UrlEncodeUnicode(changes["P1900_10_214"].ToString()));
                    }
                    if (changes.ContainsKey("P1900_10_215"))
                    {
                        strParams.Append("&P1900_10_215=" + HttpUtility.UrlEncodeUnicode(changes["P1900_10_215"].ToString()));
                    }
                    if (changes.ContainsKey("P1900_10_216"))
                    {
                        strParams.Append("&P1900_10_216=" + HttpUtility.UrlEncodeUnicode(changes["P1900_10_216"].ToString()));
                    }
                    if (changes.ContainsKey("P1900_10_217"))
                    {
                        strParams.Append("&P1900_10_217=" + HttpUtility.UrlEncodeUnicode(changes["P1900_10_217"].ToString()));
                    }
                    if (changes.ContainsKey("P1900_10_219"))
                    {
                        strParams.Append("&P1900_10_219=" + HttpUtility.UrlEncodeUnicode(changes["P1900_10_219"].ToString()));
                    }
                    if (changes.ContainsKey("P1900_10_218"))
                    {
                        strParams.Append("&P1900_10_218=" + HttpUtility.UrlEncodeUnicode(changes["P1900_10_218"].ToString()));
                    }
                    // If none of the forwarded keys changed, no request is made. Otherwise the
                    // leading '&' is dropped: changing only P1900_10_213 and P1900_10_215 yields
                    // P1900_10_213=...&P1900_10_215=....
                    if (strParams.Length == 0) return;
                    strParams.Remove(0, 1);

                    // InstanceConfig is constructed directly rather than through the manager. Its
                    // host-server settings provide the remote port under P1900_1_11.
                    using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
                    {
                        Dictionary<String, String> dict = config.GetHostServerSettings();

                        string uri = String.Empty;
                        using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                        {
                            // The server row is found by its key P1900_2_32. The URL is built from
                            // that row's P1900_2_35 as the host, the port setting, Object=Host,
                            // Operation=Modify and the item's inner ID; the forwarded fields
                            // travel separately as the parameter text.
                            dt = server.List(1, 1, "P1900_2_32=" + order_detail["P1900_10_211"], null);
                            uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] + "/?Object=Host&Operation=Modify" +
                                "&P1900_10_189=" + id;
                        }

                        config.SendToServer(uri, strParams);
                    }
                }
            }

            /// <summary>
            /// Removes an item together with all its descendants. Before the local changes it tells
            /// the remote server to drop a provisioned host and deletes a website's package file;
            /// afterwards it recalculates the server and pool counters for hosts.
            /// </summary>
            public void Delete(int id)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                if (this.CheckRight)
                {
                    this.ValidateRight("Delete", guid);
                }

                DataTable dt = null;

                Dictionary<string, object> order_detail = this.Dal.Get(id);

                // A Host item whose server is set is deleted remotely before anything local
                // changes, so if that call throws, the row stays.
                if (object.Equals(order_detail["P1900_10_195"], "Host") && !object.Equals(order_detail["P1900_10_211"], Guid.Empty))
                {
                    //产品类别为主机，且目标服务器已指定

                    using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
                    {
                        Dictionary<String, String> dict = config.GetHostServerSettings();

                        string uri = String.Empty;
                        using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                        {
                            dt = server.List(1, 1, "P1900_2_32=" + order_detail["P1900_10_211"], null);
                            uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] + "/?Object=Host&Operation=Delete" +
                                "&P1900_10_189=" + id;
                        }

                        // The item ID is already in the URL, so no parameter text is passed.
                        config.SendToServer(uri, null);
                    }
                }

                if (object.Equals(order_detail["P1900_10_195"], "WebSite"))
                {
                    //产品类别为网站

                    //删除文件包
                    string file = order_detail["P1900_10_200"].ToString();
                    // The package is removed only when its path starts with '/', resolves inside
                    // the configured package folder through IsInFolder, and exists, so no file
                    // outside that folder is deleted here. A DBNull path becomes an empty string
                    // and fails the first test.
                    if (file.StartsWith("/") && this.IsInFolder(file) && System.IO.File.Exists(this.Manager.MapPath(file))) System.IO.File.Delete(this.Manager.MapPath(file));
                }

                // Children are the rows whose parent link holds this item's Guid. Each is deleted
                // recursively with rights checks off for the nested call, and the caller's setting
                // is restored after each; grandchildren are handled by the child's own call.
                dt = this.Dal.List(-1, -1, "P1900_10_191=" + guid, null);
                for(int i=0; i<dt.Rows.Count; i++)
                {
                    bool bak = this.CheckRight;
                    this.CheckRight = false;
                    this.Delete(Convert.ToInt32(dt.Rows[i]["P1900_10_189"]));
                    this.CheckRight = bak;
                }

                // The row itself goes after its children.
                this.Dal.Delete(id);

                //如果删除的项目类别为主机，重新核算服务器已使用和应付金额
                if (object.Equals(order_detail["P1900_10_195"], "Host"))
                {
                    // The counters are recalculated after the delete, so the removed host is no
                    // longer included; both link fields are cast to Guid for the calls.
                    this.Dal.CalcServerHostCount((Guid)order_detail["P1900_10_211"]);
                    this.Dal.CalcAppPoolHostCount((Guid)order_detail["P1900_10_212"]);
                }
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (this.CheckRight)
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
            /// Marks this item and all its descendants with P1900_10_224, children first, recursing
            /// the same way Delete does. Nothing is sent to a remote server.
            /// </summary>
            public void Cancel(int id)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                if (this.CheckRight)
                {
                    this.ValidateRight("Cancel", guid);
                }

                DataTable dt = this.Dal.List(-1, -1, "P1900_10_191=" + guid, null);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    bool bak = this.CheckRight;
                    this.CheckRight = false;
                    this.Cancel(Convert.ToInt32(dt.Rows[i]["P1900_10_189"]));
                    this.CheckRight = bak;
                }

                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1900_10_224"] = true;
                this.Dal.Modify(id, changes);
            }

            /// <summary>
            /// Records delivery of amount more periods of an item starting at time and sets the new
            /// expiry, also on the Host and WebSite children of an AutoSite item. It then
            /// recomputes the order's delivery status and provisions or restarts the hosted site
            /// remotely. The delivered count and the order status are written before any remote
            /// call, so a failing server call leaves them recorded.
            /// </summary>
            public void Deliver(int id, int amount, DateTime time, string file)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                if (this.CheckRight)
                {
                    this.ValidateRight("Deliver", guid);
                }

                Dictionary<string, object> item = this.Dal.Get(id);

                int ta = Convert.ToInt32(item["P1900_10_201"]);
                // tda is the new delivered count: the stored count plus amount. The expiry below
                // is measured from time over the whole count, not from the old expiry. Example: 2
                // delivered plus an amount of 1 on the month branch gives time.AddMonths(3).
                int tda = Convert.ToInt32(item["P1900_10_202"]) + amount;

                Dictionary<string, object> changes = new Dictionary<string, object>();
                DataTable dt = null;
                DataRow drHost = null;
                DataRow drWebSite = null;
                
                // The config is used by several later branches, so it sits outside a using block
                // and is disposed after the last send.
                InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null);
                Dictionary<String, String> basicSettings = config.GetBasicSettings();
                Dictionary<String, String> dict = config.GetHostServerSettings();

                // An AutoSite item must have both a Host child and a WebSite child, otherwise
                // delivery throws before any write. If several children share a kind, the last one
                // listed is used.
                if (object.Equals(item["P1900_10_195"], "AutoSite"))
                {
                    dt = this.Dal.List(-1, -1, "P1900_10_191=" + guid, null);
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (object.Equals(dt.Rows[i]["P1900_10_195"], "Host")) drHost = dt.Rows[i];
                        else if (object.Equals(dt.Rows[i]["P1900_10_195"], "WebSite")) drWebSite = dt.Rows[i];
                    }
                    if (drHost == null || drWebSite == null) throw new Exception("智能建站的子产品不完整！");
                }

                changes["P1900_10_202"] = tda;

                // The unit field P1900_10_222 is compared with six fixed Guids, and each branch
                // scales tda by its own rule: days, 7-day steps, months, 3- or 6-month steps, or
                // years. A DBNull unit throws on the Guid cast, and an unmatched unit leaves the
                // expiry out of changes.
                if (new Guid("586716EC-8BA7-4105-913A-039FB5918719") == (Guid)item["P1900_10_222"])
                {
                    //周期计数单位为天
                    changes["P1900_10_198"] = time.AddDays(tda);
                }
                else if (new Guid("39F612F1-482B-42E2-8914-33ACCEAE60DE") == (Guid)item["P1900_10_222"])
                {
                    //周期计数单位为周
                    changes["P1900_10_198"] = time.AddDays(7 * tda);
                }
                else if (new Guid("59A2E817-95D2-499C-A149-49F91376BD21") == (Guid)item["P1900_10_222"])
                {
                    //周期计数单位为月
                    changes["P1900_10_198"] = time.AddMonths(tda);
                }
                else if (new Guid("4D544026-8DCD-4973-8416-71B0C0CF12D5") == (Guid)item["P1900_10_222"])
                {
                    //周期计数单位为季度
                    changes["P1900_10_198"] = time.AddMonths(3 * tda);
                }
                else if (new Guid("DF6F21BA-225A-4ED7-B09B-DF4E098F75AB") == (Guid)item["P1900_10_222"])
                {
                    //周期计数单位为半年
                    changes["P1900_10_198"] = time.AddMonths(6 * tda);
                }
                else if (new Guid("14A1F368-FD5A-4DC8-975B-4B53054A8B57") == (Guid)item["P1900_10_222"])
                {
                    //周期计数单位为年
                    changes["P1900_10_198"] = time.AddYears(tda);
                }

                // The update time is stamped only when an expiry was computed, so an item with an
                // unrecognized unit keeps both old values.
                if (changes.ContainsKey("P1900_10_198")) changes["P1900_10_197"] = time;

                // For a WebSite item without a posted file, a new package path is generated from
                // basic setting P1900_1_7 and the current time: "/pkg/" gives "/pkg/<14
                // digits>.zip". file stays set, so the package is requested from the server
                // further down. A posted file is stored as it is, and file is nulled so no build
                // request is made.
                if (object.Equals(item["P1900_10_195"], "WebSite"))
                {
                    //如果输入了文件，则修改服务项中的文件路径
                    if (String.IsNullOrEmpty(file))
                    {
                        file = basicSettings["P1900_1_7"].TrimEnd('/') + "/" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
                        changes["P1900_10_200"] = file;
                    }
                    else
                    {
                        changes["P1900_10_200"] = file;

                        //如果由于交付了文件，那么不需要再给产品线服务器发送文件了。
                        file = null;
                    }
                }

                // All of this item's changes are written in one call, before the children and the
                // order.
                this.Dal.Modify(id, changes);

                // For AutoSite, the Host child's delivered count rises by the same amount, and its
                // expiry is computed from time and its own count and unit, so a child can use a
                // unit different from the parent's. The WebSite child gets only its new delivered
                // count.
                if (drHost != null && drWebSite != null)
                {
                    //修改主机子服务项
                    int ta1 = 0;

                    changes.Clear();
                    ta1 = Convert.ToInt32(drHost["P1900_10_201"]);
                    ta1 = Convert.ToInt32(drHost["P1900_10_202"]) + amount;
                    changes["P1900_10_202"] = ta1;
                    changes["P1900_10_197"] = time;

                    if (new Guid("586716EC-8BA7-4105-913A-039FB5918719") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为天
                        changes["P1900_10_198"] = time.AddDays(ta1);
                    }
                    else if (new Guid("39F612F1-482B-42E2-8914-33ACCEAE60DE") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为周
                        changes["P1900_10_198"] = time.AddDays(7 * ta1);
                    }
                    else if (new Guid("59A2E817-95D2-499C-A149-49F91376BD21") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为月
                        changes["P1900_10_198"] = time.AddMonths(ta1);
                    }
                    else if (new Guid("4D544026-8DCD-4973-8416-71B0C0CF12D5") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为季度
                        changes["P1900_10_198"] = time.AddMonths(3 * ta1);
                    }
                    else if (new Guid("DF6F21BA-225A-4ED7-B09B-DF4E098F75AB") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为半年
                        changes["P1900_10_198"] = time.AddMonths(6 * ta1);
                    }
                    else if (new Guid("14A1F368-FD5A-4DC8-975B-4B53054A8B57") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为年
                        changes["P1900_10_198"] = time.AddYears(ta1);
                    }

                    // Child IDs are read with an (int) cast from the DataRow, so P1900_10_189 must
                    // hold an int.
                    this.Dal.Modify((int)drHost["P1900_10_189"], changes);

                    //修改网站子服务项
                    changes.Clear();
                    ta1 = Convert.ToInt32(drWebSite["P1900_10_201"]);
                    ta1 = Convert.ToInt32(drWebSite["P1900_10_202"]) + amount;
                    changes["P1900_10_202"] = ta1;
                    this.Dal.Modify((int)drWebSite["P1900_10_189"], changes);
                }

                // The status is rebuilt from every item row carrying this order's Guid, listed
                // again after the writes above so it includes this delivery. Example: items with
                // amounts 12 and 1 and delivered counts 12 and 0 give a = 13 and ad = 12, hence
                // status 2; once the second is delivered, ad equals a and the status becomes 3.
                changes.Clear();
                int a = 0;
                int ad = 0;
                dt = this.Dal.List(-1, -1, "P1900_10_190=" + item["P1900_10_190"], null);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    a += (int)dt.Rows[i]["P1900_10_201"];
                    ad += (int)dt.Rows[i]["P1900_10_202"];
                }

                if (ad == 0)
                {
                    //未交付
                    changes["P1900_9_177"] = 1;
                }
                else if(ad == a)
                {
                    //已全部交付
                    changes["P1900_9_177"] = 3;
                }
                else
                {
                    //部分交付
                    changes["P1900_9_177"] = 2;
                }

                //修改对应的订单
                using (IOrder order = (IOrder)this.Manager.CreateObject("Order", this.InstanceID, this.Lang, false))
                {
                    // The status goes through Order.Modify on an Order created with rights off, so
                    // the order's modifier and modification time are stamped as well.
                    order.Modify(order.GetInnerIDFromGuid((Guid)item["P1900_10_190"]), changes);
                }

                string uri = string.Empty;
                StringBuilder strParams = new StringBuilder();

                // typeID selects the product whose settings are sent. For AutoSite it is taken
                // from the Host child in the hosting step and then replaced by the WebSite child's
                // product in the content step. serverID always comes from the row that owns the
                // hosting space.
                object typeID = null;
                object serverID = null;
                if (object.Equals(item["P1900_10_195"], "AutoSite"))
                {
                    serverID = drHost["P1900_10_211"];
                }
                else
                {
                    typeID = item["P1900_10_192"];
                    serverID = item["P1900_10_211"];
                }

                // Only Host and AutoSite items touch a hosting server here; WebSite items go
                // straight to the content step.
                if(object.Equals(item["P1900_10_195"], "Host") || object.Equals(item["P1900_10_195"], "AutoSite"))
                {
                    string hostBindings = null;
                    object logEnabled = null;
                    if (object.Equals(item["P1900_10_195"], "Host"))
                    {
                        hostBindings = item["P1900_10_213"].ToString();
                        logEnabled = item["P1900_10_214"];
                    }
                    else
                    {
                        hostBindings = drHost["P1900_10_213"].ToString();
                        logEnabled = drHost["P1900_10_214"];
                        typeID = drHost["P1900_10_192"];
                    }
                    
                    // A server equal to Guid.Empty means no space has been assigned yet, so one is
                    // chosen and a create request is built. Otherwise the existing site is
                    // started.
                    if (object.Equals(serverID, Guid.Empty))
                    {
                        //如果服务器未指定，则将交付的服务项自动分配到某个服务器上去

                        int id2 = object.Equals(item["P1900_10_195"], "Host") ? id : (int)drHost["P1900_10_189"];
                        // id2 is the row that owns the space: the item itself for Host, or the
                        // Host child for AutoSite. It names the space on the server and seeds the
                        // default bindings.
                        changes.Clear();

                        // The request opens with host-server setting P1900_1_14, the owning row's
                        // ID and its log flag, each URL-encoded.
                        strParams.Append("P1900_1_14=" + HttpUtility.UrlEncodeUnicode(dict["P1900_1_14"]));
                        strParams.Append("&P1900_10_189=" + id2);
                        strParams.Append("&P1900_10_214=" + HttpUtility.UrlEncodeUnicode(logEnabled.ToString()));

                        using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                        {
                            // The server is the first row whose P1900_2_40 exceeds P1900_2_45 and
                            // whose P1900_2_38 is true, ordered by P1900_2_45 ascending, so the
                            // lowest P1900_2_45 wins. With no such row, delivery throws after the
                            // item and order were already updated.
                            dt = server.List(1, 1, "P1900_2_40>P1900_2_45 AND P1900_2_38=true", "P1900_2_45 ASC");

                            if (dt.Rows.Count == 0) throw new Exception("没有任何可选服务器！");
                            // A Host item asks the server to add a space. An AutoSite item asks it
                            // to create the whole site, and that request is sent only after the
                            // content parameters are appended further down.
                            if (object.Equals(item["P1900_10_195"], "Host"))
                            {
                                //通知产品线分配空间
                                uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] + "/?Object=Host&Operation=Add";
                            }
                            else
                            {
                                //通知产品线分配网站
                                uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] + "/?Object=Host&Operation=CreateAutoSite";
                            }
                            
                            strParams.Append("&P1900_2_36=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_36"].ToString()));
                            strParams.Append("&P1900_2_39=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_39"].ToString()));
                            strParams.Append("&P1900_2_37=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_37"].ToString()));
                            // Only an AutoSite request carries the server's P1900_2_41, P1900_2_42
                            // and P1900_2_43 at this point; a WebSite delivery adds the same three
                            // later for its own request.
                            if (object.Equals(item["P1900_10_195"], "AutoSite"))
                            {
                                strParams.Append("&P1900_2_41=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_41"].ToString()));
                                strParams.Append("&P1900_2_42=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_42"].ToString()));
                                strParams.Append("&P1900_2_43=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_43"].ToString()));
                            }

                            // Without stored bindings, a default is derived from the owning row's
                            // ID. Example: id2 25 gives H1000025, which replaces '*' in the
                            // server's P1900_2_36 pattern; if the server's P1900_2_37 is 0 the
                            // port is 80, otherwise it is P1900_2_37 plus id2, so 8000 gives 8025.
                            if (String.IsNullOrEmpty(hostBindings))
                            {
                                string domain = "H" + (1000000 + id2).ToString();
                                int port = (int)dt.Rows[0]["P1900_2_37"];
                                hostBindings = dt.Rows[0]["P1900_2_36"].ToString().Replace("*", domain) + ":" + (port == 0 ? 80 : port + id2);
                            }
                            strParams.Append("&P1900_10_213=" + HttpUtility.UrlEncodeUnicode(hostBindings));

                            // The chosen server's key and the bindings are kept in changes and
                            // written after the request is built.
                            changes["P1900_10_211"] = dt.Rows[0]["P1900_2_32"];
                            changes["P1900_10_213"] = hostBindings;

                        }

                        //选择应用程序池
                        using (IAppPool apppool = (IAppPool)this.Manager.CreateObject("AppPool", this.InstanceID, this.Lang, false))
                        {
                            // The pool is the first one on the chosen server whose P1900_3_69
                            // exceeds P1900_3_71 and whose P1900_3_70 is false, lowest P1900_3_71
                            // first. The pool is optional: with no match, nothing about it is sent
                            // or stored.
                            dt = apppool.List(1, 1, "P1900_3_48=" + changes["P1900_10_211"] + " AND P1900_3_69>P1900_3_71 AND P1900_3_70=false", "P1900_3_71 ASC");
                            if (dt.Rows.Count > 0)
                            {
                                strParams.Append("&P1900_3_49=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_3_49"].ToString()));
                                changes["P1900_10_212"] = dt.Rows[0]["P1900_3_46"];
                            }
                        }

                        // The product row supplies the values sent as P1900_10_226, P1900_10_215
                        // and P1900_10_216. An unknown product throws IndexOutOfRangeException.
                        using (IProduct product = (IProduct)this.Manager.CreateObject("Product", this.InstanceID, this.Lang, false))
                        {
                            //读取产品分类
                            dt = product.List(1, 1, "P1900_8_96=" + typeID, null);

                            //读取产品配置（决定是否支持asp、aspnet、QuanoRen）
                            
                            strParams.Append("&P1900_10_226=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_8_108"].ToString()));
                            
                            strParams.Append("&P1900_10_215=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_8_109"].ToString()));
                            strParams.Append("&P1900_10_216=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_8_110"].ToString()));
                            
                            
                            // P1900_8_112 is read as a token list in which a name matches only
                            // when enclosed in '|' on both sides. Example: "|asp|aspnet2.0|"
                            // yields
                            // index.htm,default.htm,index.asp,default.asp,index.aspx,default.aspx.
                            string script = dt.Rows[0]["P1900_8_112"].ToString();
                            //处理页配置
                            string defaultDoc = "index.htm,default.htm";
                            if (script.Contains("|asp|")) defaultDoc += ",index.asp,default.asp";
                            if (script.Contains("|aspnet2.0|")) defaultDoc += ",index.aspx,default.aspx";
                            if (script.Contains("|QuanoRen|")) defaultDoc += ",nortefen.aspx";
                            strParams.Append("&P1900_10_217=" + HttpUtility.UrlEncodeUnicode(defaultDoc));

                            //处理程序脚本映射与筛选
                            StringBuilder scriptMaps = new StringBuilder();
                            // Script maps are joined by '|', each entry being extension;handler
                            // path;number;verbs. A '|' goes before the .NET entries only when ASP
                            // entries came first, so the list never starts with a separator. A
                            // product with neither token sends an empty map.
                            if (script.Contains("|asp|"))
                            {
                                scriptMaps.Append(".asp;C:\\Windows\\system32\\inetsrv\\asp.dll;5;GET,HEAD,POST,TRACE");
                                scriptMaps.Append("|.asa;C:\\Windows\\system32\\inetsrv\\asp.dll;5;GET,HEAD,POST,TRACE");
                            }
                            if (script.Contains("|aspnet2.0|") || script.Contains("|QuanoRen|"))
                            {
                                if (scriptMaps.Length > 0) scriptMaps.Append("|");
                                scriptMaps.Append(".asax;C:\\Windows\\Microsoft.NET\\Framework\\v2.0.50727\\aspnet_isapi.dll;5;GET,HEAD,POST,DEBUG");
                                scriptMaps.Append("|.ascx;C:\\Windows\\Microsoft.NET\\Framework\\v2.0.50727\\aspnet_isapi.dll;5;GET,HEAD,POST,DEBUG");
                                scriptMaps.Append("|.config;C:\\Windows\\Microsoft.NET\\Framework\\v2.0.50727\\aspnet_isapi.dll;5;GET,HEAD,POST,DEBUG");
                                // The .aspx entry differs only in its third field: 5 when the
                                // QuanoRen token is present, 1 otherwise.
                                if (script.Contains("|QuanoRen|"))
                                {
                                    scriptMaps.Append("|.aspx;C:\\Windows\\Microsoft.NET\\Framework\\v2.0.50727\\aspnet_isapi.dll;5;GET,HEAD,POST,DEBUG");
                                }
                                else
                                {
                                    scriptMaps.Append("|.aspx;C:\\Windows\\Microsoft.NET\\Framework\\v2.0.50727\\aspnet_isapi.dll;1;GET,HEAD,POST,DEBUG");
                                }
                            }
                            strParams.Append("&P1900_10_218=" + HttpUtility.UrlEncodeUnicode(scriptMaps.ToString()));


                            //处理404重定向错误页
                            if (script.Contains("|QuanoRen|"))
                            {
                                // The error page is put in changes and sent from there, so the
                                // request and the stored row carry the same value.
                                changes["P1900_10_219"] = "/nortefen.aspx";
                                strParams.Append("&P1900_10_219=" + HttpUtility.UrlEncodeUnicode(changes["P1900_10_219"].ToString()));
                            }

                            // Every hosting setting sent is also stored on the owning row, plus
                            // P1900_10_220 and P1900_10_221, which are stored but not sent.
                            changes["P1900_10_226"] = dt.Rows[0]["P1900_8_108"];
                            changes["P1900_10_220"] = dt.Rows[0]["P1900_8_111"];
                            changes["P1900_10_215"] = dt.Rows[0]["P1900_8_109"];
                            changes["P1900_10_216"] = dt.Rows[0]["P1900_8_110"];
                            changes["P1900_10_217"] = defaultDoc;
                            changes["P1900_10_221"] = dt.Rows[0]["P1900_8_112"];
                            changes["P1900_10_218"] = scriptMaps.ToString();
                        }

                        // For Host, the add request goes out before the row gets its server and
                        // pool, so a failed send leaves the item without them. For AutoSite, the
                        // settings are written to the Host child now, and the request waits for
                        // the content step.
                        if (object.Equals(item["P1900_10_195"], "Host"))
                        {
                            //立即发送到产品线产品线保存
                            config.SendToServer(uri, strParams);
                            this.Dal.Modify(id, changes);
                        }
                        else
                        {
                            //修改同组的主机子服务项
                            this.Dal.Modify((int)drHost["P1900_10_189"], changes);
                        }
                    }
                    else
                    {
                        //通知产品线启动站点
                        using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                        {
                            // With a server already assigned, only a start request is sent,
                            // carrying the item's own ID for Host or the Host child's ID for
                            // AutoSite and no settings.
                            dt = server.List(1, 1, "P1900_2_32=" + serverID, null);
                            uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] + "/?Object=Host&Operation=Start" +
                                "&P1900_10_189=" + (object.Equals(item["P1900_10_195"], "Host") ? id : drHost["P1900_10_189"]);
                        }
                        config.SendToServer(uri, null);
                    }

                }

                // && binds tighter than ||, so this block runs for a WebSite item that still needs
                // a package built (file was not nulled above) or for any AutoSite item.
                if (object.Equals(item["P1900_10_195"], "WebSite") && file != null || object.Equals(item["P1900_10_195"], "AutoSite"))
                {
                    if (object.Equals(item["P1900_10_195"], "AutoSite"))
                    {
                        typeID = drWebSite["P1900_10_192"];
                        // The AutoSite request already holds hosting parameters, so a separator
                        // goes before the package key.
                        strParams.Append("&");
                    }

                    // A WebSite request sends the package's physical path from MapPath; an
                    // AutoSite request sends an empty value.
                    strParams.Append("P1900_10_200=" + (drWebSite == null ? HttpUtility.UrlEncodeUnicode(this.Manager.MapPath(file)) : ""));

                    if (object.Equals(item["P1900_10_195"], "WebSite"))
                    {
                        using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                        {

                            string where = null;
                            // The build server is chosen by resolving the current request's host
                            // name, with the port removed, through DNS and matching any of its
                            // addresses against P1900_2_35. Two addresses give
                            // P1900_2_35='<first>' OR P1900_2_35='<second>'. Because this reads
                            // HttpContext.Current, it needs a live request.
                            IPAddress[] addresses = Dns.GetHostAddresses(HttpContext.Current.Request.ServerVariables["HTTP_HOST"].Split(':')[0]);
                            foreach (IPAddress address in addresses)
                            {
                                if (where != null) where += " OR ";
                                where += "P1900_2_35='" + address.ToString() + "'";
                            }
                            dt = server.List(1, 1, where, null);

                            // With no matching server row, delivery throws after the database
                            // updates above.
                            if (dt.Rows.Count == 0) throw new Exception("没有任何可选服务器！");
                            uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] + 
                                "/?Object=Host&Operation=CreateWebSite";

                            strParams.Append("&P1900_2_41=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_41"].ToString()));
                            strParams.Append("&P1900_2_42=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_42"].ToString()));
                            strParams.Append("&P1900_2_43=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_43"].ToString()));

                        }
                    }

                    using (IProduct product = (IProduct)this.Manager.CreateObject("Product", this.InstanceID, this.Lang, false))
                    {
                        //读取产品分类
                        DataRow drTypeWebSite = product.List(1, 1, "P1900_8_96=" + typeID, null).Rows[0];
                        strParams.Append("&P1900_8_98=" + HttpUtility.UrlEncodeUnicode(drTypeWebSite["P1900_8_98"].ToString()));
                        if (!object.Equals(drTypeWebSite["P1900_8_124"], Guid.Empty))
                        {
                            using (ICMS cms = (ICMS)this.Manager.CreateObject("CMS", this.InstanceID, this.Lang, false))
                            {
                                DataRow drTypeCMS = cms.List(1, 1, "P1900_12_230=" + drTypeWebSite["P1900_8_124"], null).Rows[0];
                                strParams.Append("&P1900_12_232=" + HttpUtility.UrlEncodeUnicode(drTypeCMS["P1900_12_232"].ToString()));
                            }
                            if (!object.Equals(drTypeWebSite["P1900_8_125"], Guid.Empty))
                            {
                                using (IData data = (IData)this.Manager.CreateObject("Data", this.InstanceID, this.Lang, false))
                                {
                                    DataRow drTypeData = data.List(1, 1, "P1900_13_238=" + drTypeWebSite["P1900_8_125"], null).Rows[0];
                                    strParams.Append("&P1900_13_240=" + HttpUtility.UrlEncodeUnicode(drTypeData["P1900_13_240"].ToString()));
                                }
                            }
                        }
                    }

                    // Only a WebSite build is sent here; the AutoSite parameters are sent by the
                    // next block.
                    if (object.Equals(item["P1900_10_195"], "WebSite")) config.SendToServer(uri, strParams);
                }

                // The combined AutoSite request is sent only when a server was allocated above;
                // for a site that was started, the parameters built for it are not sent.
                if (object.Equals(item["P1900_10_195"], "AutoSite") && object.Equals(serverID, Guid.Empty))
                {
                    //所有数据已通过外键传输
                    config.SendToServer(uri, strParams);
                }

                // Closes the config used by the sends above.
                config.Dispose();

                //如果修改的项目类别为主机，重新核算服务器已使用和应付金额（服务器与应用程序池在上面才分配，须重新读取）
                if (object.Equals(item["P1900_10_195"], "Host"))
                {
                    // The row is re-read because the server and pool may have been assigned during
                    // this call. Both fields are cast to Guid, so they must be set by now.
                    this.Dal.CalcServerHostCount((Guid)this.Dal.Get(id)["P1900_10_211"]);
                    this.Dal.CalcAppPoolHostCount((Guid)this.Dal.Get(id)["P1900_10_212"]);
                }
                else if (object.Equals(item["P1900_10_195"], "AutoSite"))
                {
                    this.Dal.CalcServerHostCount((Guid)this.Dal.Get((int)drHost["P1900_10_189"])["P1900_10_211"]);
                    this.Dal.CalcAppPoolHostCount((Guid)this.Dal.Get((int)drHost["P1900_10_189"])["P1900_10_212"]);
                }
            }

            /// <summary>
            /// Takes back amount delivered periods of an item. It lowers the delivered counts,
            /// pulls the expiry back, deletes a website's package, recomputes the order's delivery
            /// status, and stops the hosted site on its server.
            /// </summary>
            public void Return(int id, int amount)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                if (this.CheckRight)
                {
                    this.ValidateRight("Return", guid);
                }

                Dictionary<string, object> item = this.Dal.Get(id);

                int ta = Convert.ToInt32(item["P1900_10_201"]);
                // Example: 12 delivered and 3 returned leaves tda at 9.
                int tda = Convert.ToInt32(item["P1900_10_202"]) - amount;

                Dictionary<string, object> changes = new Dictionary<string, object>();
                DataTable dt = null;
                DataRow drHost = null;
                DataRow drWebSite = null;

                // Same AutoSite child requirement as Deliver, checked before any write.
                if (object.Equals(item["P1900_10_195"], "AutoSite"))
                {
                    dt = this.Dal.List(-1, -1, "P1900_10_191=" + guid, null);
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (object.Equals(dt.Rows[i]["P1900_10_195"], "Host")) drHost = dt.Rows[i];
                        else if (object.Equals(dt.Rows[i]["P1900_10_195"], "WebSite")) drWebSite = dt.Rows[i];
                    }
                    if (drHost == null || drWebSite == null) throw new Exception("智能建站的子产品不完整！");
                }

                changes["P1900_10_202"] = tda;

                //到期时间计算逻辑
                if (!System.Convert.IsDBNull(item["P1900_10_198"]))
                {
                    // Only an item that already has an expiry gets a new one, measured from its
                    // update time P1900_10_197 (the start that Deliver stamps) over the remaining
                    // count. Example: month unit, start T and 9 remaining gives T.AddMonths(9).
                    DateTime time = (DateTime)item["P1900_10_197"];
                    if (new Guid("586716EC-8BA7-4105-913A-039FB5918719") == (Guid)item["P1900_10_222"])
                    {
                        //交易计数单位为天
                        changes["P1900_10_198"] = time.AddDays(tda);
                    }
                    else if (new Guid("39F612F1-482B-42E2-8914-33ACCEAE60DE") == (Guid)item["P1900_10_222"])
                    {
                        //交易计数单位为周
                        changes["P1900_10_198"] = time.AddDays(7 * tda);
                    }
                    else if (new Guid("59A2E817-95D2-499C-A149-49F91376BD21") == (Guid)item["P1900_10_222"])
                    {
                        //交易计数单位为月
                        changes["P1900_10_198"] = time.AddMonths(tda);
                    }
                    else if (new Guid("4D544026-8DCD-4973-8416-71B0C0CF12D5") == (Guid)item["P1900_10_222"])
                    {
                        //交易计数单位为季度
                        changes["P1900_10_198"] = time.AddMonths(3 * tda);
                    }
                    else if (new Guid("DF6F21BA-225A-4ED7-B09B-DF4E098F75AB") == (Guid)item["P1900_10_222"])
                    {
                        //交易计数单位为半年
                        changes["P1900_10_198"] = time.AddMonths(6 * tda);
                    }
                    else if (new Guid("14A1F368-FD5A-4DC8-975B-4B53054A8B57") == (Guid)item["P1900_10_222"])
                    {
                        //交易计数单位为年
                        changes["P1900_10_198"] = time.AddYears(tda);
                    }
                }

                if (object.Equals(item["P1900_10_195"], "WebSite"))
                {
                    //删除文件包
                    string file = item["P1900_10_200"].ToString();
                    // Same guarded file delete as Delete. The stored path is then cleared to
                    // DBNull even if the file lay outside the folder or was already gone.
                    if (file.StartsWith("/") && this.IsInFolder(file) && System.IO.File.Exists(this.Manager.MapPath(file))) System.IO.File.Delete(this.Manager.MapPath(file));
                    changes["P1900_10_200"] = System.DBNull.Value;
                }

                this.Dal.Modify(id, changes);

                // AutoSite children are reduced by the same amount. The Host child's expiry is
                // recomputed from its own update time, which is cast to DateTime directly and so
                // must be set. The WebSite child only gets its count.
                if (drHost != null && drWebSite != null)
                {
                    //修改主机子服务项
                    int ta1 = 0;

                    changes.Clear();
                    ta1 = Convert.ToInt32(drHost["P1900_10_201"]);
                    ta1 = Convert.ToInt32(drHost["P1900_10_202"]) - amount;
                    changes["P1900_10_202"] = ta1;

                    //到期时间计算逻辑
                    DateTime time = (DateTime)drHost["P1900_10_197"];
                    // The braced Guid literal in one branch below parses to the same value as the
                    // unbraced form used in Deliver.
                    if (new Guid("586716EC-8BA7-4105-913A-039FB5918719") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为天
                        changes["P1900_10_198"] = time.AddDays(ta1);
                    }
                    else if (new Guid("39F612F1-482B-42E2-8914-33ACCEAE60DE") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为周
                        changes["P1900_10_198"] = time.AddDays(7 * ta1);
                    }
                    else if (new Guid("59A2E817-95D2-499C-A149-49F91376BD21") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为月
                        changes["P1900_10_198"] = time.AddMonths(ta1);
                    }
                    else if (new Guid("4D544026-8DCD-4973-8416-71B0C0CF12D5") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为季度
                        changes["P1900_10_198"] = time.AddMonths(3 * ta1);
                    }
                    else if (new Guid("{DF6F21BA-225A-4ED7-B09B-DF4E098F75AB}") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为半年
                        changes["P1900_10_198"] = time.AddMonths(6 * ta1);
                    }
                    else if (new Guid("14A1F368-FD5A-4DC8-975B-4B53054A8B57") == (Guid)drHost["P1900_10_222"])
                    {
                        //周期计数单位为年
                        changes["P1900_10_198"] = time.AddYears(ta1);
                    }

                    this.Dal.Modify((int)drHost["P1900_10_189"], changes);

                    //修改网站子服务项
                    changes.Clear();
                    ta1 = Convert.ToInt32(drWebSite["P1900_10_201"]);
                    ta1 = Convert.ToInt32(drWebSite["P1900_10_202"]) - amount;
                    changes["P1900_10_202"] = ta1;
                    this.Dal.Modify((int)drWebSite["P1900_10_189"], changes);
                }

                // Return writes 5, 3 or 4 where Deliver writes 1, 3 or 2 for the same comparison
                // of sums, so the order's status records which kind of change came last.
                changes.Clear();
                int a = 0;
                int ad = 0;
                dt = this.Dal.List(-1, -1, "P1900_10_190=" + item["P1900_10_190"], null);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    a += (int)dt.Rows[i]["P1900_10_201"];
                    ad += (int)dt.Rows[i]["P1900_10_202"];
                }

                if (ad == 0)
                {
                    //无交付信息
                    changes["P1900_9_177"] = 5;
                }
                else if (ad == a)
                {
                    //已全部交付
                    changes["P1900_9_177"] = 3;
                }
                else
                {
                    //部分交付
                    changes["P1900_9_177"] = 4;
                }

                //修改对应的订单
                using (IOrder order = (IOrder)this.Manager.CreateObject("Order", this.InstanceID, this.Lang, false))
                {
                    order.Modify(order.GetInnerIDFromGuid((Guid)item["P1900_10_190"]), changes);
                }

                // Host and AutoSite sites are stopped on their stored server after all database
                // changes. The stop request carries only the owning row's ID in the URL. A WebSite
                // item sends nothing.
                if (object.Equals(item["P1900_10_195"], "Host") || object.Equals(item["P1900_10_195"], "AutoSite"))
                {
                    //暂停服务器上的站点
                    using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
                    {
                        Dictionary<String, String> dict = config.GetHostServerSettings();

                        object serverID = null;
                        int host_id = 0;
                        if (object.Equals(item["P1900_10_195"], "Host"))
                        {
                            serverID = item["P1900_10_211"];
                            host_id = id;
                        }
                        else
                        {
                            serverID = drHost["P1900_10_211"];
                            host_id = (int)drHost["P1900_10_189"];
                        }

                        string uri = String.Empty;

                        using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                        {
                            dt = server.List(1, 1, "P1900_2_32=" + serverID, null);
                            uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] + "/?Object=Host&Operation=Stop" +
                                "&P1900_10_189=" + host_id;
                        }

                        config.SendToServer(uri, null);
                    }
                }
            }

            /// <summary>
            /// Starts a trial: it checks that the product allows one, stamps the start time, sets
            /// the trial flag P1900_10_199 and an expiry a product-defined number of days ahead,
            /// then provisions or starts the host the way Deliver does. The rights check uses
            /// Guid.Empty rather than the item's Guid.
            /// </summary>
            public void Try(int id)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("Try", Guid.Empty);
                }

                Dictionary<string, object> item = this.Dal.Get(id);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                DateTime now = DateTime.Now;

                DataTable dt = null;
                DataRow drHost = null;
                DataRow drWebSite = null;
                DataRow drTypeHost = null;
                DataRow drTypeWebSite = null;
                DataRow drType = null;

                //读取产品分类
                using (IProduct product = (IProduct)this.Manager.CreateObject("Product", this.InstanceID, this.Lang, false))
                {
                    // The product row is the item's product. P1900_8_113 must convert to true or
                    // the trial is refused, and P1900_8_114 is cast to int as the trial length in
                    // days: 15 gives an expiry 15 days after now.
                    drType = product.List(1, 1, "P1900_8_96=" + item["P1900_10_192"], null).Rows[0];

                    if (!Convert.ToBoolean(drType["P1900_8_113"])) throw new Exception("该产品不能试用！");

                    if (object.Equals(item["P1900_10_195"], "AutoSite"))
                    {
                        // AutoSite children are found with the same rule as Deliver, and both
                        // child products are loaded for the hosting and content steps.
                        dt = this.Dal.List(-1, -1, "P1900_10_191=" + item["P1900_10_188"], null);
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (object.Equals(dt.Rows[i]["P1900_10_195"], "Host")) drHost = dt.Rows[i];
                            else if (object.Equals(dt.Rows[i]["P1900_10_195"], "WebSite")) drWebSite = dt.Rows[i];
                        }
                        if (drHost == null || drWebSite == null) throw new Exception("智能建站的子产品不完整！");

                        drTypeHost = product.List(1, 1, "P1900_8_96=" + drHost["P1900_10_192"], null).Rows[0];
                        drTypeWebSite = product.List(1, 1, "P1900_8_96=" + drWebSite["P1900_10_192"], null).Rows[0];

                        // The Host child gets the same trial window, using the parent product's
                        // day count; the WebSite child is not updated.
                        changes.Clear();
                        changes["P1900_10_197"] = now;
                        changes["P1900_10_199"] = true;
                        changes["P1900_10_198"] = now.AddDays((int)drType["P1900_8_114"]);

                        this.Dal.Modify((int)drHost["P1900_10_189"], changes);
                    }
                }

                // All dates come from one captured now, so the parent and the Host child share the
                // same start and expiry.
                changes.Clear();
                changes["P1900_10_197"] = now;
                changes["P1900_10_199"] = true;
                changes["P1900_10_198"] = now.AddDays((int)drType["P1900_8_114"]);

                this.Dal.Modify(id, changes);

                using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
                {
                    Dictionary<String, String> basicSettings = config.GetBasicSettings();
                    Dictionary<String, String> dict = config.GetHostServerSettings();

                    string uri = String.Empty;

                    StringBuilder strParams = new StringBuilder();

                    object serverID = null;
                    if (object.Equals(item["P1900_10_195"], "AutoSite"))
                    {
                        serverID = drHost["P1900_10_211"];
                    }
                    else
                    {
                        // For a plain item, its own product row doubles as the hosting product.
                        drTypeHost = drType;
                        serverID = item["P1900_10_211"];
                    }

                    if (object.Equals(item["P1900_10_195"], "Host") || object.Equals(item["P1900_10_195"], "AutoSite"))
                    {
                        string hostBindings = null;
                        object logEnabled = null;
                        if (object.Equals(item["P1900_10_195"], "Host"))
                        {
                            hostBindings = item["P1900_10_213"].ToString();
                            logEnabled = item["P1900_10_214"];
                        }
                        else
                        {
                            hostBindings = drHost["P1900_10_213"].ToString();
                            logEnabled = drHost["P1900_10_214"];
                        }

                        // From here the allocation mirrors Deliver: choose a server and pool,
                        // derive default bindings from the owning row's ID, send the product's
                        // hosting settings, and store them on the owning row. A site that already
                        // has a server is started instead.
                        if (object.Equals(serverID, Guid.Empty))
                        {
                            //如果服务器未指定，则将交付的服务项自动分配到某个服务器上去

                            int id2 = object.Equals(item["P1900_10_195"], "Host") ? id : (int)drHost["P1900_10_189"];
                            changes.Clear();

                            strParams.Append("P1900_1_14=" + HttpUtility.UrlEncodeUnicode(dict["P1900_1_14"]));
                            strParams.Append("&P1900_10_189=" + id2);
                            strParams.Append("&P1900_10_214=" + HttpUtility.UrlEncodeUnicode(logEnabled.ToString()));

                            using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                            {
                                dt = server.List(1, 1, "P1900_2_40>P1900_2_45 AND P1900_2_38=true", "P1900_2_45 ASC");

                                if (dt.Rows.Count == 0) throw new Exception("没有任何可选服务器！");
                                if (object.Equals(item["P1900_10_195"], "Host"))
                                {
                                    //通知产品线分配空间
                                    uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] + "/?Object=Host&Operation=Add";
                                }
                                else
                                {
                                    //通知产品线分配网站
                                    uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] + "/?Object=Host&Operation=CreateAutoSite";
                                }

                                strParams.Append("&P1900_2_36=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_36"].ToString()));
                                strParams.Append("&P1900_2_39=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_39"].ToString()));
                                strParams.Append("&P1900_2_37=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_37"].ToString()));
                                if (object.Equals(item["P1900_10_195"], "AutoSite"))
                                {
                                    strParams.Append("&P1900_2_41=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_41"].ToString()));
                                    strParams.Append("&P1900_2_42=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_42"].ToString()));
                                    strParams.Append("&P1900_2_43=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_43"].ToString()));
                                }

                                if (String.IsNullOrEmpty(hostBindings))
                                {
                                    string domain = "H" + (1000000 + id2).ToString();
                                    int port = (int)dt.Rows[0]["P1900_2_37"];
                                    hostBindings = dt.Rows[0]["P1900_2_36"].ToString().Replace("*", domain) + ":" + (port == 0 ? 80 : port + id2);
                                }
                                strParams.Append("&P1900_10_213=" + HttpUtility.UrlEncodeUnicode(hostBindings));

                                changes["P1900_10_211"] = dt.Rows[0]["P1900_2_32"];
                                changes["P1900_10_213"] = hostBindings;

                            }

                            //选择应用程序池
                            using (IAppPool apppool = (IAppPool)this.Manager.CreateObject("AppPool", this.InstanceID, this.Lang, false))
                            {
                                dt = apppool.List(1, 1, "P1900_3_48=" + changes["P1900_10_211"] + " AND P1900_3_69>P1900_3_71 AND P1900_3_70=false", "P1900_3_71 ASC");
                                if (dt.Rows.Count > 0)
                                {
                                    strParams.Append("&P1900_3_49=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_3_49"].ToString()));
                                    changes["P1900_10_212"] = dt.Rows[0]["P1900_3_46"];
                                }
                            }
                            
                            //读取产品配置（决定是否支持asp、aspnet、QuanoRen）

                            strParams.Append("&P1900_10_226=" + HttpUtility.UrlEncodeUnicode(drTypeHost["P1900_8_108"].ToString()));

                            strParams.Append("&P1900_10_215=" + HttpUtility.UrlEncodeUnicode(drTypeHost["P1900_8_109"].ToString()));
                            strParams.Append("&P1900_10_216=" + HttpUtility.UrlEncodeUnicode(drTypeHost["P1900_8_110"].ToString()));


                            string script = drTypeHost["P1900_8_112"].ToString();
                            //处理页配置
                            string defaultDoc = "index.htm,default.htm";
                            if (script.Contains("|asp|")) defaultDoc += ",index.asp,default.asp";
                            if (script.Contains("|aspnet2.0|")) defaultDoc += ",index.aspx,default.aspx";
                            if (script.Contains("|QuanoRen|")) defaultDoc += ",nortefen.aspx";
                            strParams.Append("&P1900_10_217=" + HttpUtility.UrlEncodeUnicode(defaultDoc));

                            //处理程序脚本映射与筛选
                            StringBuilder scriptMaps = new StringBuilder();
                            if (script.Contains("|asp|"))
                            {
                                scriptMaps.Append(".asp;C:\\Windows\\system32\\inetsrv\\asp.dll;5;GET,HEAD,POST,TRACE");
                                scriptMaps.Append("|.asa;C:\\Windows\\system32\\inetsrv\\asp.dll;5;GET,HEAD,POST,TRACE");
                            }
                            if (script.Contains("|aspnet2.0|") || script.Contains("|QuanoRen|"))
                            {
                                if (scriptMaps.Length > 0) scriptMaps.Append("|");
                                scriptMaps.Append(".asax;C:\\Windows\\Microsoft.NET\\Framework\\v2.0.50727\\aspnet_isapi.dll;5;GET,HEAD,POST,DEBUG");
                                scriptMaps.Append("|.ascx;C:\\Windows\\Microsoft.NET\\Framework\\v2.0.50727\\aspnet_isapi.dll;5;GET,HEAD,POST,DEBUG");
                                if (script.Contains("|QuanoRen|"))
                                {
                                    scriptMaps.Append("|.aspx;C:\\Windows\\Microsoft.NET\\Framework\\v2.0.50727\\aspnet_isapi.dll;5;GET,HEAD,POST,DEBUG");
                                }
                                else
                                {
                                    scriptMaps.Append("|.aspx;C:\\Windows\\Microsoft.NET\\Framework\\v2.0.50727\\aspnet_isapi.dll;1;GET,HEAD,POST,DEBUG");
                                }
                            }
                            strParams.Append("&P1900_10_218=" + HttpUtility.UrlEncodeUnicode(scriptMaps.ToString()));


                            //处理404重定向错误页
                            if (script.Contains("|QuanoRen|"))
                            {
                                changes["P1900_10_219"] = "/nortefen.aspx";
                                strParams.Append("&P1900_10_219=" + HttpUtility.UrlEncodeUnicode(changes["P1900_10_219"].ToString()));
                            }

                            changes["P1900_10_226"] = drTypeHost["P1900_8_108"];
                            changes["P1900_10_220"] = drTypeHost["P1900_8_111"];
                            changes["P1900_10_215"] = drTypeHost["P1900_8_109"];
                            changes["P1900_10_216"] = drTypeHost["P1900_8_110"];
                            changes["P1900_10_217"] = defaultDoc;
                            changes["P1900_10_221"] = drTypeHost["P1900_8_112"];
                            changes["P1900_10_218"] = scriptMaps.ToString();

                            if (object.Equals(item["P1900_10_195"], "Host"))
                            {
                                //立即发送到产品线产品线保存
                                config.SendToServer(uri, strParams);
                                this.Dal.Modify(id, changes);
                            }
                            else
                            {
                                //修改同组的主机子服务项
                                this.Dal.Modify((int)drHost["P1900_10_189"], changes);
                            }
                        }
                        else
                        {
                            //通知产品线启动站点
                            using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                            {
                                dt = server.List(1, 1, "P1900_2_32=" + serverID, null);
                                uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] + "/?Object=Host&Operation=Start" +
                                    "&P1900_10_189=" + (object.Equals(item["P1900_10_195"], "Host") ? id : drHost["P1900_10_189"]);
                            }
                            config.SendToServer(uri, null);
                        }

                    }

                    // The AutoSite content is appended from the WebSite child's product, and
                    // everything goes out in one CreateAutoSite request. This happens only when a
                    // server was allocated above.
                    if (object.Equals(item["P1900_10_195"], "AutoSite") && object.Equals(serverID, Guid.Empty))
                    {
                        //数据内容
                        strParams.Append("&P1900_8_98=" + HttpUtility.UrlEncodeUnicode(drTypeWebSite["P1900_8_98"].ToString()));

                        if (!object.Equals(drTypeWebSite["P1900_8_124"], Guid.Empty))
                        {
                            using (ICMS cms = (ICMS)this.Manager.CreateObject("CMS", this.InstanceID, this.Lang, false))
                            {
                                DataRow drTypeCMS = cms.List(1, 1, "P1900_12_230=" + drTypeWebSite["P1900_8_124"], null).Rows[0];
                                strParams.Append("&P1900_12_232=" + HttpUtility.UrlEncodeUnicode(drTypeCMS["P1900_12_232"].ToString()));
                            }
                            if (!object.Equals(drTypeWebSite["P1900_8_125"], Guid.Empty))
                            {
                                using (IData data = (IData)this.Manager.CreateObject("Data", this.InstanceID, this.Lang, false))
                                {
                                    DataRow drTypeData = data.List(1, 1, "P1900_13_238=" + drTypeWebSite["P1900_8_125"], null).Rows[0];
                                    strParams.Append("&P1900_13_240=" + HttpUtility.UrlEncodeUnicode(drTypeData["P1900_13_240"].ToString()));
                                }
                            }
                        }

                        //所有数据已通过外键传输
                        config.SendToServer(uri, strParams);
                    }
                }
            }

            /// <summary>
            /// Renews an item: it charges the item's Sum (P1900_10_207) to the member's deposit,
            /// sets the delivered count to the full amount, and extends the expiry from the current
            /// expiry rather than from now. For a Set item, each child not flagged in P1900_10_209
            /// that has an expiry is extended the same way.
            /// </summary>
            public void Update(int id, string paymentNumber)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("Update", Guid.Empty);
                }

                Dictionary<string, object> item = this.Dal.Get(id);

                DataRow drOrder = null;
                using (IOrder order = (IOrder)this.Manager.CreateObject("Order", this.InstanceID, this.Lang, false))
                {
                    // The order is found by its Guid (P1900_9_163) to get the member Guid; a
                    // missing order row throws IndexOutOfRangeException before any charge.
                    drOrder = order.List(1, 1, "P1900_9_163=" + item["P1900_10_190"], null).Rows[0];
                }

                //判断用户预存款是否足够，如足够则扣款
                DataRow[] drs = this.Manager.Channels.Select("P2131_5_116='QuanoRen.MemberModule'");
                // Same member-module lookup and balance check as Order.Pay, but the charge is the
                // item's Sum and the memo key is looked up under QuanoRen.ShopModule.
                if (drs.Length <= 0)
                {
                    Exception ex = new Exception("lang_member_instance_not_exist_cant_use_deposit");
                    ex.Data.Add("Namespace", "QuanoRen.HostModule");
                    throw ex;
                }
                int member_instance = (int)drs[0]["P2131_3_56"];
                using (MemberModule.Member.IMoney money = (MemberModule.Member.IMoney)this.Manager.CreateObject("Member.Money", member_instance, this.Lang, false))
                {
                    decimal balance = money.GetBalance((Guid)drOrder["P1900_9_167"]);
                    if (Convert.ToDecimal(item["P1900_10_207"]) > balance)
                    {
                        Exception ex = new Exception("lang_deposit_not_enough");
                        ex.Data.Add("Namespace", "QuanoRen.HostModule");
                        throw ex;
                    }
                    string memo = "";
                    using (SystemModule.Module.IDictionary dictionary = (SystemModule.Module.IDictionary)this.Manager.CreateObject("Module.Dictionary", 0, this.Lang, false))
                    {
                        Dictionary<string, object> dict = dictionary.Get("QuanoRen.ShopModule", "lang_pay_by_deposit");
                        if (dict != null)
                        {
                            memo = dict["P2131_40_339"].ToString();
                        }
                    }
                    Dictionary<string, object> parameter = new Dictionary<string, object>();
                    parameter["P2086_9_83"] = drOrder["P1900_9_167"];
                    parameter["P2086_9_84"] = memo;
                    // The charge is recorded as a negative entry: a Sum of 120 adds -120.
                    parameter["P2086_9_85"] = -1 * Convert.ToDecimal(item["P1900_10_207"]);
                    money.Add(parameter);
                }

                Dictionary<string, object> changes = new Dictionary<string, object>();

                DateTime now = DateTime.Now;

                // The delivered count becomes equal to the amount, so later status sums in Deliver
                // and Return count this item as fully delivered; the order's own status is not
                // rewritten here.
                changes["P1900_10_202"] = item["P1900_10_201"];
                changes["P1900_10_197"] = now;

                //到期时间计算逻辑
                DateTime time = (DateTime)item["P1900_10_198"];
                // The current expiry is cast to DateTime, so the item must already have one from
                // Deliver or Try. Example: year unit, expiry E and amount 1 give E.AddYears(1).
                // Braced and unbraced Guid literals below parse to the same values.
                int ta = (int)item["P1900_10_201"];
                if (new Guid("586716EC-8BA7-4105-913A-039FB5918719") == (Guid)item["P1900_10_222"])
                {
                    //交易计数单位为天
                    changes["P1900_10_198"] = time.AddDays(ta);
                }
                else if (new Guid("{39F612F1-482B-42E2-8914-33ACCEAE60DE}") == (Guid)item["P1900_10_222"])
                {
                    //交易计数单位为周
                    changes["P1900_10_198"] = time.AddDays(7 * ta);
                }
                else if (new Guid("{59A2E817-95D2-499C-A149-49F91376BD21}") == (Guid)item["P1900_10_222"])
                {
                    //交易计数单位为月
                    changes["P1900_10_198"] = time.AddMonths(ta);
                }
                else if (new Guid("{4D544026-8DCD-4973-8416-71B0C0CF12D5}") == (Guid)item["P1900_10_222"])
                {
                    //交易计数单位为季度
                    changes["P1900_10_198"] = time.AddMonths(3 * ta);
                }
                else if (new Guid("{DF6F21BA-225A-4ED7-B09B-DF4E098F75AB}") == (Guid)item["P1900_10_222"])
                {
                    //交易计数单位为半年
                    changes["P1900_10_198"] = time.AddMonths(6 * ta);
                }
                else if (new Guid("14A1F368-FD5A-4DC8-975B-4B53054A8B57") == (Guid)item["P1900_10_222"])
                {
                    //交易计数单位为年
                    changes["P1900_10_198"] = time.AddYears(ta);
                }

                this.Dal.Modify(id, changes);

                // For a Set, children whose P1900_10_209 (posted as IsPresent) is false and that
                // have an expiry are renewed with their own amount and unit; no further charge is
                // taken for them.
                if (object.Equals(item["P1900_10_195"], "Set"))
                {
                    //如果是套装
                    DataTable dt = this.Dal.List(-1, -1, "P1900_10_191=" + item["P1900_10_188"] + " AND P1900_10_209=false AND P1900_10_198 IS NOT NULL", null);
                    foreach (DataRow dr in dt.Rows)
                    {
                        changes.Clear();
                        changes["P1900_10_202"] = dr["P1900_10_201"];
                        changes["P1900_10_197"] = now;

                        //到期时间计算逻辑
                        time = (DateTime)dr["P1900_10_198"];
                        ta = (int)dr["P1900_10_201"];
                        if (new Guid("586716EC-8BA7-4105-913A-039FB5918719") == (Guid)dr["P1900_10_222"])
                        {
                            //交易计数单位为天
                            changes["P1900_10_198"] = time.AddDays(ta);
                        }
                        else if (new Guid("{39F612F1-482B-42E2-8914-33ACCEAE60DE}") == (Guid)dr["P1900_10_222"])
                        {
                            //交易计数单位为周
                            changes["P1900_10_198"] = time.AddDays(7 * ta);
                        }
                        else if (new Guid("{59A2E817-95D2-499C-A149-49F91376BD21}") == (Guid)dr["P1900_10_222"])
                        {
                            //交易计数单位为月
                            changes["P1900_10_198"] = time.AddMonths(ta);
                        }
                        else if (new Guid("{4D544026-8DCD-4973-8416-71B0C0CF12D5}") == (Guid)dr["P1900_10_222"])
                        {
                            //交易计数单位为季度
                            changes["P1900_10_198"] = time.AddMonths(3 * ta);
                        }
                        else if (new Guid("{DF6F21BA-225A-4ED7-B09B-DF4E098F75AB}") == (Guid)dr["P1900_10_222"])
                        {
                            //交易计数单位为半年
                            changes["P1900_10_198"] = time.AddMonths(6 * ta);
                        }
                        else if (new Guid("14A1F368-FD5A-4DC8-975B-4B53054A8B57") == (Guid)dr["P1900_10_222"])
                        {
                            //交易计数单位为年
                            changes["P1900_10_198"] = time.AddYears(ta);
                        }

                        this.Dal.Modify((int)dr["P1900_10_189"], changes);
                    }
                }
            }

            /// <summary>
            /// Replaces an item's package path. The old package is deleted if it lies inside the
            /// package folder; then either a new path is generated and the server asked to build it
            /// (auto on a WebSite item), or the given path is stored.
            /// </summary>
            public void SetFile(int id, bool auto, string file)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("SetFile", Guid.Empty);
                }

                Dictionary<string, object> item = this.Dal.Get(id);

                //删除文件包
                string file2 = item["P1900_10_200"].ToString();
                // The old package is deleted under the same guard as Delete, whether or not a new
                // one is produced.
                if (file2.StartsWith("/") && this.IsInFolder(file2) && System.IO.File.Exists(this.Manager.MapPath(file2))) System.IO.File.Delete(this.Manager.MapPath(file2));

                Dictionary<string, object> changes;
                if (auto && object.Equals(item["P1900_10_195"], "WebSite"))
                {
                    using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
                    {

                        Dictionary<String, String> basicSettings = config.GetBasicSettings();
                        Dictionary<String, String> dict = config.GetHostServerSettings();

                        StringBuilder strParams = new StringBuilder();

                        DataTable dt = null;

                        string uri = null;

                        // The new path follows Deliver's scheme: setting P1900_1_7 with trailing
                        // slashes trimmed, '/', a 14-digit timestamp and .zip. It replaces the
                        // file argument and is stored below.
                        file = (String)basicSettings["P1900_1_7"].TrimEnd('/') + "/" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
                        strParams.Append("P1900_10_200=" + HttpUtility.UrlEncodeUnicode(this.Manager.MapPath(file)));

                        using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                        {
                            string where = null;
                            // As in Deliver, the build server is matched against the DNS addresses
                            // of the request's host name.
                            IPAddress[] addresses = Dns.GetHostAddresses(HttpContext.Current.Request.ServerVariables["HTTP_HOST"].Split(':')[0]);
                            foreach (IPAddress address in addresses)
                            {
                                if (where != null) where += " OR ";
                                where += "P1900_2_35='" + address.ToString() + "'";
                            }
                            dt = server.List(1, 1, where, null);

                            if (dt.Rows.Count == 0) throw new Exception("没有任何可选服务器！");
                            uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] +
                                "/?Object=Host&Operation=CreateWebSite";

                            strParams.Append("&P1900_2_41=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_41"].ToString()));
                            strParams.Append("&P1900_2_42=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_42"].ToString()));
                            strParams.Append("&P1900_2_43=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_43"].ToString()));
                        }

                        using (IProduct product = (IProduct)this.Manager.CreateObject("Product", this.InstanceID, this.Lang, false))
                        {
                            //读取产品分类
                            DataRow drTypeWebSite = product.List(1, 1, "P1900_8_96=" + item["P1900_10_192"], null).Rows[0];
                            strParams.Append("&P1900_8_98=" + HttpUtility.UrlEncodeUnicode(drTypeWebSite["P1900_8_98"].ToString()));
                            if (!object.Equals(drTypeWebSite["P1900_8_124"], Guid.Empty))
                            {
                                using (ICMS cms = (ICMS)this.Manager.CreateObject("CMS", this.InstanceID, this.Lang, false))
                                {
                                    DataRow drTypeCMS = cms.List(1, 1, "P1900_12_230=" + drTypeWebSite["P1900_8_124"], null).Rows[0];
                                    strParams.Append("&P1900_12_232=" + HttpUtility.UrlEncodeUnicode(drTypeCMS["P1900_12_232"].ToString()));
                                }
                                if (!object.Equals(drTypeWebSite["P1900_8_125"], Guid.Empty))
                                {
                                    using (IData data = (IData)this.Manager.CreateObject("Data", this.InstanceID, this.Lang, false))
                                    {
                                        DataRow drTypeData = data.List(1, 1, "P1900_13_238=" + drTypeWebSite["P1900_8_125"], null).Rows[0];
                                        strParams.Append("&P1900_13_240=" + HttpUtility.UrlEncodeUnicode(drTypeData["P1900_13_240"].ToString()));
                                    }
                                }
                            }
                        }

                        config.SendToServer(uri, strParams);
                    }
                }

                // When auto is false or the item is not a WebSite, the file argument is stored
                // unchanged, null included.
                changes = new Dictionary<string, object>();
                changes["P1900_10_200"] = file;

                this.Dal.Modify(id, changes);
            }

            /// <summary>
            /// 往网站空间中安装网站
            /// </summary>
            public void InstallWebSite(int webSiteID, int hostID)
            {
                // Rights are checked with Guid.Empty, not against either item.
                if (this.CheckRight)
                {
                    this.ValidateRight("InstallWebSite", Guid.Empty);
                }

                // Neither row is changed. The method only tells the host's server to install the
                // website item's P1900_10_193 value (posted as ProductNumber) into the space named
                // by hostID.
                Dictionary<string, object> webSite = this.Dal.Get(webSiteID);
                Dictionary<string, object> host = this.Dal.Get(hostID);

                using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
                {
                    Dictionary<String, String> basicSettings = config.GetBasicSettings();
                    Dictionary<String, String> dict = config.GetHostServerSettings();

                    StringBuilder strParams = new StringBuilder();
                    strParams.Append("P1900_10_193=" + HttpUtility.UrlEncodeUnicode(webSite["P1900_10_193"].ToString()));
                    strParams.Append("&P1900_10_189=" + hostID);

                    string uri = string.Empty;

                    using (IServer server = (IServer)this.Manager.CreateObject("Server", this.InstanceID, this.Lang, false))
                    {
                        // The host's server link must point to an existing server row, whose
                        // P1900_2_43 value travels with the request.
                        DataTable dt = server.List(1, 1, "P1900_2_32=" + host["P1900_10_211"], null);
                        uri = "http://" + dt.Rows[0]["P1900_2_35"] + ":" + dict["P1900_1_11"] + "/?Object=Host&Operation=InstallWebSite";
                        strParams.Append("&P1900_2_43=" + HttpUtility.UrlEncodeUnicode(dt.Rows[0]["P1900_2_43"].ToString()));
                    }

                    config.SendToServer(uri, strParams);
                }
            }

            /// <summary>
            /// Tests whether a site-relative path resolves inside the package folder from basic
            /// setting P1900_1_7. Both sides go through MapPath and GetFullPath, which resolves
            /// '..' segments, and the folder gets exactly one trailing separator, so a sibling
            /// folder ending in pkg2 does not match one ending in pkg. The comparison ignores case,
            /// and each call opens its own InstanceConfig.
            /// </summary>
            private bool IsInFolder(string file)
            {
                using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
                {
                    string folder = System.IO.Path.GetFullPath(this.Manager.MapPath(config.GetBasicSettings()["P1900_1_7"].TrimEnd('/') + "/")).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                    return System.IO.Path.GetFullPath(this.Manager.MapPath(file)).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
                }
            }

            /// <summary>
            /// Casts DalBase to the item data interface on every access.
            /// </summary>
            private Dal.Order.IDetail Dal
            {
                get { return (Dal.Order.IDetail)this.DalBase; }
            }
        }
    }
}
