/*
 * Turns HTTP requests into dictionaries keyed by P1896_14_* column names, checks rights,
 * normalizes the values and passes them to a data-access object for delivery records. It does the
 * same for their line items. ExecuteService reads the Operation query value, builds the dictionary
 * from form fields and calls Add, Modify, Delete or List on the same instance. When CheckRight is
 * set, those methods call ValidateRight first. For a single record they first map its inner
 * integer ID to a Guid. They then coerce Guid fields and replace empty text with DBNull.Value
 * before the Dal call. The nested Detail class repeats this pipeline for line items, with
 * P1896_34_* keys and its own Dal interface.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using QuanoRen;
using QuanoRen.ShopModule.Dal;

namespace QuanoRen.ShopModule.Bll
{
    /// <summary>
    /// Get, Add, Modify, Delete and List call ValidateRight with their own operation name when
    /// CheckRight is true. The two ID lookups and GetRecordCount go to the Dal directly.
    /// </summary>
    public class Delivery : DbObjectBase, IDelivery
    {
        /// <summary>
        /// All four arguments go to DbObjectBase unchanged. The class declares no fields of its
        /// own, so every piece of state it reads comes from the base.
        /// </summary>
        public Delivery(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// The result depends on the operation: the new record's Guid for Add, the List DataTable
        /// for List, and null for Modify and Delete. Any other Operation value, including a missing
        /// one, reaches the final else and throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object retVal = null;

            // The comparisons below use ==, so they are case-sensitive: "add" or "ADD" matches
            // nothing and ends in the exception.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Optional fields are added only when present in the form, so an absent field
                // produces no key at all. A field sent empty adds "", which Add then turns into
                // DBNull.Value for the columns it normalizes.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;

                // Number and OrderID are stored even when null, unlike every optional field below.
                item["P1896_14_266"] = context.Request.Form["Number"];
                // Add converts this value with new Guid, so a missing OrderID or one that is not
                // Guid text makes Add throw before the Dal is reached.
                item["P1896_14_265"] = context.Request.Form["OrderID"];
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    item["P1896_14_267"] = value;
                }
                value = context.Request.Form["Email"];
                if (value != null)
                {
                    item["P1896_14_268"] = value;
                }
                value = context.Request.Form["Phone"];
                if (value != null)
                {
                    item["P1896_14_269"] = value;
                }
                value = context.Request.Form["Mobile"];
                if (value != null)
                {
                    item["P1896_14_270"] = value;
                }
                value = context.Request.Form["QQ"];
                if (value != null)
                {
                    item["P1896_14_271"] = value;
                }
                value = context.Request.Form["WW"];
                if (value != null)
                {
                    item["P1896_14_272"] = value;
                }
                value = context.Request.Form["MSN"];
                if (value != null)
                {
                    item["P1896_14_273"] = value;
                }
                value = context.Request.Form["Zip"];
                if (value != null)
                {
                    item["P1896_14_274"] = value;
                }
                value = context.Request.Form["Address"];
                if (value != null)
                {
                    item["P1896_14_275"] = value;
                }
                value = context.Request.Form["IsProtect"];
                if (value != null)
                {
                    item["P1896_14_283"] = value;
                }
                value = context.Request.Form["DeliveryName"];
                if (value != null)
                {
                    item["P1896_14_276"] = value;
                }
                value = context.Request.Form["DeliveryNumber"];
                if (value != null)
                {
                    item["P1896_14_277"] = value;
                }
                value = context.Request.Form["Company"];
                if (value != null)
                {
                    item["P1896_14_278"] = value;
                }
                value = context.Request.Form["Time"];
                if (value != null)
                {
                    item["P1896_14_279"] = value;
                }
                value = context.Request.Form["Memo"];
                if (value != null)
                {
                    item["P1896_14_280"] = value;
                }

                // The Guid that Add returns becomes the service result. The request never supplies
                // P1896_14_263, so each service Add gets a newly generated Guid.
                retVal = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 returns 0 for a missing ID and throws FormatException for text
                // that is not numeric.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Same field mapping as Add except Number and OrderID, so a Modify request cannot
                // change those two columns through this path.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;

                value = context.Request.Form["Name"];
                if (value != null)
                {
                    item["P1896_14_267"] = value;
                }
                value = context.Request.Form["Email"];
                if (value != null)
                {
                    item["P1896_14_268"] = value;
                }
                value = context.Request.Form["Phone"];
                if (value != null)
                {
                    item["P1896_14_269"] = value;
                }
                value = context.Request.Form["Mobile"];
                if (value != null)
                {
                    item["P1896_14_270"] = value;
                }
                value = context.Request.Form["QQ"];
                if (value != null)
                {
                    item["P1896_14_271"] = value;
                }
                value = context.Request.Form["WW"];
                if (value != null)
                {
                    item["P1896_14_272"] = value;
                }
                value = context.Request.Form["MSN"];
                if (value != null)
                {
                    item["P1896_14_273"] = value;
                }
                value = context.Request.Form["Zip"];
                if (value != null)
                {
                    item["P1896_14_274"] = value;
                }
                value = context.Request.Form["Address"];
                if (value != null)
                {
                    item["P1896_14_275"] = value;
                }
                value = context.Request.Form["IsProtect"];
                if (value != null)
                {
                    item["P1896_14_283"] = value;
                }
                value = context.Request.Form["DeliveryName"];
                if (value != null)
                {
                    item["P1896_14_276"] = value;
                }
                value = context.Request.Form["DeliveryNumber"];
                if (value != null)
                {
                    item["P1896_14_277"] = value;
                }
                value = context.Request.Form["Company"];
                if (value != null)
                {
                    item["P1896_14_278"] = value;
                }
                value = context.Request.Form["Time"];
                if (value != null)
                {
                    item["P1896_14_279"] = value;
                }
                value = context.Request.Form["Memo"];
                if (value != null)
                {
                    item["P1896_14_280"] = value;
                }

                // Modify returns nothing, so retVal stays null and the service returns null for
                // this operation.
                this.Modify(id, item);
            }
            else if (operation == "Delete")
            {
			    // ID carries one or more inner IDs separated by '|'.
			    string sID = context.Request.QueryString["ID"];
                string[] ids = sID.Split('|');
                // Example: "4|9||12" splits into "4", "9", "", "12". The empty piece is skipped
                // and Delete runs for 4, 9 and 12 in that order. Each ID gets its own rights
                // check. An exception on one ID stops the loop, so the IDs after it are not
                // processed.
                for (int i = 0; i < ids.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;
                // -1 is forwarded when Page is absent. This layer does not interpret the value any
                // further.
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
                // Condition and Sort go to List as raw query text, or null when absent. No parsing
                // or checking happens here.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                retVal = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return retVal;
        }

        /// <summary>
        /// Straight pass-through to the Dal with no rights check. Get, Modify and Delete use the
        /// reverse lookup, GetGuidFromInnerID, to obtain the Guid they hand to ValidateRight.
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
        /// With CheckRight set, the inner ID is first mapped to its Guid so the rights check names
        /// that specific record. The Dal read follows only once ValidateRight has returned.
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
        /// Mutates the caller's dictionary in place. Afterwards it holds a Guid under P1896_14_263
        /// and a Guid under P1896_14_265, DBNull.Value for empty text, and the current user's name
        /// and ID when a user is known. Returns the Guid under P1896_14_263.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // No record exists yet, so the check is made against Guid.Empty rather than a
                // record Guid.
                this.ValidateRight("Add", Guid.Empty);
            }

            // UUID
            if (!item.ContainsKey("P1896_14_263") || item["P1896_14_263"].ToString() == string.Empty)
            {
                // Reached when the key is missing or its value's text is empty. For example, an
                // item with P1896_14_263 = "" ends up with a fresh random Guid.
                item["P1896_14_263"] = Guid.NewGuid();
            }
            else if (!(item["P1896_14_263"] is Guid))
            {
                // Caller-supplied Guid text is parsed here so that the unboxing cast on return
                // succeeds. A value already typed as Guid is kept as it is.
                item["P1896_14_263"] = new Guid(item["P1896_14_263"].ToString());
            }
            // P1896_14_265 must be present: the indexer throws KeyNotFoundException if the key is
            // absent, and text that is not a Guid throws FormatException.
            if (!(item["P1896_14_265"] is Guid))
            {
                item["P1896_14_265"] = new Guid(item["P1896_14_265"].ToString());
            }
            // Single Text
            if (item.ContainsKey("P1896_14_267"))
			{
                // The cast requires a string. Any other non-null type stored under this key throws
                // InvalidCastException; the same holds for each text block below.
                string value = (string)item["P1896_14_267"];
                // null and "" both become DBNull.Value, the ADO.NET marker for a database NULL.
                // Any other text, including whitespace alone, is kept.
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_267"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_268"))
			{
                string value = (string)item["P1896_14_268"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_268"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_269"))
			{
                string value = (string)item["P1896_14_269"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_269"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_270"))
			{
                string value = (string)item["P1896_14_270"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_270"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_271"))
			{
                string value = (string)item["P1896_14_271"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_271"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_272"))
			{
                string value = (string)item["P1896_14_272"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_272"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_273"))
			{
                string value = (string)item["P1896_14_273"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_273"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_274"))
			{
                string value = (string)item["P1896_14_274"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_274"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_275"))
            {
                string value = (string)item["P1896_14_275"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_275"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_283"))
            {
                string value = (string)item["P1896_14_283"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_283"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_276"))
			{
                string value = (string)item["P1896_14_276"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_276"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_277"))
			{
                string value = (string)item["P1896_14_277"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_277"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_278"))
			{
                string value = (string)item["P1896_14_278"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_278"] = DBNull.Value;
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_14_280"))
			{
                string value = (string)item["P1896_14_280"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_14_280"] = DBNull.Value;
                }
            }

            // When Manager.User is available, the creator's name and ID overwrite whatever the
            // caller put under P1896_14_281 and P1896_14_282. With no user, both keys are left
            // exactly as supplied.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                item["P1896_14_281"] = user["Name"];
                // user["ID"] must be Guid text. Otherwise new Guid throws here and Dal.Add is
                // never called.
                item["P1896_14_282"] = new Guid(user["ID"]);
            }

            this.Dal.Add(item);

            // Each branch of the UUID step leaves a Guid under this key, so this unboxing cast
            // does not fail.
            return (Guid)item["P1896_14_263"];
        }

        /// <summary>
        /// Applies the same empty-to-DBNull rule as Add to whichever of these keys appear in
        /// changes. Unlike Add, it does no Guid coercion and no user stamping, and keys absent from
        /// changes are left untouched.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                // The Guid lookup and rights check run before any normalization or Dal write.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            // Single Text
            if (changes.ContainsKey("P1896_14_267"))
			{
                string value = (string)changes["P1896_14_267"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_267"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_268"))
			{
                string value = (string)changes["P1896_14_268"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_268"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_269"))
			{
                string value = (string)changes["P1896_14_269"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_269"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_270"))
			{
                string value = (string)changes["P1896_14_270"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_270"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_271"))
			{
                string value = (string)changes["P1896_14_271"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_271"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_272"))
			{
                string value = (string)changes["P1896_14_272"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_272"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_273"))
			{
                string value = (string)changes["P1896_14_273"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_273"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_274"))
			{
                string value = (string)changes["P1896_14_274"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_274"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_275"))
            {
                string value = (string)changes["P1896_14_275"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_275"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_283"))
            {
                string value = (string)changes["P1896_14_283"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_283"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_276"))
			{
                string value = (string)changes["P1896_14_276"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_276"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_277"))
			{
                string value = (string)changes["P1896_14_277"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_277"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_278"))
			{
                string value = (string)changes["P1896_14_278"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_278"] = DBNull.Value;
                }
            }
            // Single Text
            if (changes.ContainsKey("P1896_14_280"))
			{
                string value = (string)changes["P1896_14_280"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_14_280"] = DBNull.Value;
                }
            }

            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Deletes one record. The '|' batch form exists only in ExecuteService, which calls this
        /// method once per ID.
        /// </summary>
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
        /// page and pageSize arrive as -1 from ExecuteService when the query omits them. After the
        /// rights check, all four arguments reach the Dal unchanged.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                // List covers many records, so the check is made against Guid.Empty rather than a
                // record Guid.
                this.ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Takes the same condition text as List and returns the Dal's count directly.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        // Dal
        private QuanoRen.ShopModule.Dal.IDelivery Dal
        {
            // Casts the inherited DalBase to this entity's Dal interface on every access. If
            // DalBase holds another type, the cast throws InvalidCastException.
            get { return (QuanoRen.ShopModule.Dal.IDelivery)this.DalBase; }
        }
        #region InnerClass
        /// <summary>
        /// Line items. P1896_34_289 is filled from the DeliveryID form field and stored as a Guid,
        /// and P1896_34_287 is the item's own Guid.
        /// </summary>
        public class Detail : DbObjectBase, QuanoRen.ShopModule.Delivery.IDetail
        {
            /// <summary>
            /// Arguments pass to DbObjectBase unchanged, and Detail declares no fields of its own.
            /// </summary>
            public Detail(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
            {
            }

            /// <summary>
            /// Same dispatch as the outer ExecuteService, with fewer fields. Delete here takes a
            /// single numeric ID rather than a '|' list.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object retVal = null;

                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string value = null;

                    // Stored even when null. Add then requires it to be present and to be Guid
                    // text.
                    item["P1896_34_289"] = context.Request.Form["DeliveryID"];
                    // Only fields present in the form get a key, so Modify later passes just the
                    // fields the request carried.
                    value = context.Request.Form["GoodsNumber"];
                    if (value != null)
                    {
                        item["P1896_34_290"] = value;
                    }
                    value = context.Request.Form["GoodsName"];
                    if (value != null)
                    {
                        item["P1896_34_291"] = value;
                    }
                    value = context.Request.Form["Amount"];
                    if (value != null)
                    {
                        item["P1896_34_292"] = value;
                    }

                    retVal = this.Add(item);
                }
                else if (operation == "Modify")
                {
                    // A missing ID becomes 0 through Convert.ToInt32, and text that is not numeric
                    // throws FormatException.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string value = null;

                    value = context.Request.Form["GoodsNumber"];
                    if (value != null)
                    {
                        item["P1896_34_290"] = value;
                    }
                    value = context.Request.Form["GoodsName"];
                    if (value != null)
                    {
                        item["P1896_34_291"] = value;
                    }
                    value = context.Request.Form["Amount"];
                    if (value != null)
                    {
                        item["P1896_34_292"] = value;
                    }

                    this.Modify(id, item);
                }
                else if (operation == "Delete")
                {
                    // A '|'-separated value such as "4|9" makes Convert.ToInt32 throw
                    // FormatException here, and a missing ID becomes 0.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    this.Delete(id);
                }
                else if (operation == "List")
                {
                    string value = null;
                    // -1 marks an absent Page or PageSize, as in the outer class, and is forwarded
                    // without interpretation.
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

                    retVal = this.List(page, pageSize, condition, sort);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }

                return retVal;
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
            /// Maps the inner ID to a Guid only when CheckRight is set, then reads through the
            /// Detail Dal.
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
            /// Mutates item in place. P1896_34_287 ends as a Guid, new if missing or empty,
            /// P1896_34_289 as a Guid, and an empty P1896_34_291 as DBNull.Value. Unlike the outer
            /// Add, no user name or ID is stamped.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (this.CheckRight)
                {
                    // No line item exists yet, so the check uses Guid.Empty.
                    this.ValidateRight("Add", Guid.Empty);
                }

                // UUID
                if (!item.ContainsKey("P1896_34_287") || item["P1896_34_287"].ToString() == string.Empty)
                {
                    item["P1896_34_287"] = Guid.NewGuid();
                }
                else if (!(item["P1896_34_287"] is Guid))
                {
                    // Guid text supplied by the caller is parsed so that the cast on return
                    // succeeds.
                    item["P1896_34_287"] = new Guid(item["P1896_34_287"].ToString());
                }
                // Throws KeyNotFoundException when the key is absent and FormatException when the
                // text is not a Guid.
                if (!(item["P1896_34_289"] is Guid))
                {
                    item["P1896_34_289"] = new Guid(item["P1896_34_289"].ToString());
                }
                // Single Text
                if (item.ContainsKey("P1896_34_291"))
                {
                    // Only GoodsName is normalized. Empty GoodsNumber or Amount strings reach the
                    // Dal as "". The cast throws InvalidCastException for a non-string value.
                    string value = (string)item["P1896_34_291"];
                    if (string.IsNullOrEmpty(value))
                    {
                        item["P1896_34_291"] = DBNull.Value;
                    }
                }

                this.Dal.Add(item);

                // The UUID step guarantees a Guid here, so the unboxing cast does not fail.
                return (Guid)item["P1896_34_287"];
            }

            /// <summary>
            /// Runs the rights check, then normalizes GoodsName, then writes to the Dal. No Guid
            /// fields are touched.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                if (this.CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Modify", guid);
                }

                // Single Text
                if (changes.ContainsKey("P1896_34_291"))
                {
                    string value = (string)changes["P1896_34_291"];
                    if (string.IsNullOrEmpty(value))
                    {
                        changes["P1896_34_291"] = DBNull.Value;
                    }
                }

                this.Dal.Modify(id, changes);
            }

            /// <summary>
            /// Deletes one line item after a Guid-based rights check when CheckRight is set.
            /// </summary>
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
            /// Arguments pass to the Dal unchanged after a rights check against Guid.Empty.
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
            /// Returns the Dal's count for the given condition, calling the Dal directly.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                return this.Dal.GetRecordCount(condition);
            }

            // Dal
            private QuanoRen.ShopModule.Dal.Delivery.IDetail Dal
            {
                // Same cast pattern as the outer Dal property, against the nested Detail Dal
                // interface. The cast throws if DalBase holds another type.
                get { return (QuanoRen.ShopModule.Dal.Delivery.IDetail)this.DalBase; }
            }
        }
        #endregion
    }
}
