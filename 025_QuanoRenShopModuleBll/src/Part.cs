/*
 * Turns part requests into dictionaries keyed by P1896_18_* column names and dispatches on the
 * Operation query value to Add, Modify, Delete or List. When CheckRight is set, these methods call
 * ValidateRight first, mapping an inner integer ID to its Guid for single-record operations. Add
 * coerces P1896_18_400, P1896_18_402, P1896_18_409 and P1896_18_403 to Guid or DBNull.Value and
 * turns an empty P1896_18_411 into DBNull.Value before the Dal call. Modify applies only that last
 * rule.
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
    /// Declares no fields. The Dal property casts the inherited DalBase on each access.
    /// </summary>
    public class Part : DbObjectBase, IPart
    {
        public Part(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Returns the new Guid for Add, a DataTable for List, and null for Modify and Delete. Any
        /// other Operation value throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object retVal = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;

                // GoodsID and SourceID are stored even when null, and Add then requires both as
                // Guid text. Number is stored as given and is not converted.
                item["P1896_18_402"] = context.Request.Form["GoodsID"];
                item["P1896_18_409"] = context.Request.Form["SourceID"];
                item["P1896_18_410"] = context.Request.Form["Number"];
                value = context.Request.Form["SourceSpecID"];
                if (value != null)
                {
                    item["P1896_18_403"] = value;
                }
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    // The key carries Lang as a suffix, so with Lang "en" the name goes under
                    // "P1896_18_411en", and each language has its own key.
                    item["P1896_18_411" + this.Lang] = value;
                }
                value = context.Request.Form["Price"];
                if (value != null)
                {
                    item["P1896_18_412"] = value;
                }
                value = context.Request.Form["Min"];
                if (value != null)
                {
                    item["P1896_18_404"] = value;
                }
                value = context.Request.Form["Max"];
                if (value != null)
                {
                    item["P1896_18_405"] = value;
                }
                value = context.Request.Form["IsDiscount"];
                if (value != null)
                {
                    item["P1896_18_406"] = value;
                }
                value = context.Request.Form["Amount"];
                if (value != null)
                {
                    item["P1896_18_407"] = value;
                }

                retVal = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Modify reads only Name, Min, Max, IsDiscount and Amount. Goods, source, Number,
                // Price and SourceSpecID cannot change through this path.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;

                value = context.Request.Form["Name"];
                if (value != null)
                {
                    item["P1896_18_411" + this.Lang] = value;
                }
                value = context.Request.Form["Min"];
                if (value != null)
                {
                    item["P1896_18_404"] = value;
                }
                value = context.Request.Form["Max"];
                if (value != null)
                {
                    item["P1896_18_405"] = value;
                }
                value = context.Request.Form["IsDiscount"];
                if (value != null)
                {
                    item["P1896_18_406"] = value;
                }
                value = context.Request.Form["Amount"];
                if (value != null)
                {
                    item["P1896_18_407"] = value;
                }

                this.Modify(id, item);
            }
            else if (operation == "Delete")
            {
			    string sID = context.Request.QueryString["ID"];
                // Example: ID "5|8|" deletes 5 and then 8. Empty pieces from a doubled or trailing
                // '|' are skipped, and an exception on one ID stops the rest.
                string[] ids = sID.Split('|');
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
                // -1 is used when Page or PageSize is absent and is passed on unchanged.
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
        /// Maps the inner ID to a Guid for ValidateRight only when CheckRight is set.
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
        /// Mutates item in place and returns the Guid left under P1896_18_400.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

            // UUID
            if (!item.ContainsKey("P1896_18_400") || item["P1896_18_400"].ToString() == string.Empty)
            {
                // A missing key or empty text gets a fresh Guid. Guid text is parsed below, and an
                // existing Guid is kept.
                item["P1896_18_400"] = Guid.NewGuid();
            }
            else if (!(item["P1896_18_400"] is Guid))
            {
                item["P1896_18_400"] = new Guid(item["P1896_18_400"].ToString());
            }
            // P1896_18_402 and P1896_18_409 must both be present as a Guid or Guid text. An absent
            // key throws KeyNotFoundException, and other text throws FormatException.
            if (!(item["P1896_18_402"] is Guid))
            {
                item["P1896_18_402"] = new Guid(item["P1896_18_402"].ToString());
            }
            if (!(item["P1896_18_409"] is Guid))
            {
                item["P1896_18_409"] = new Guid(item["P1896_18_409"].ToString());
            }
            if (item.ContainsKey("P1896_18_403"))
            {
			    // Optional reference. "" and the text form of Guid.Empty both become DBNull.Value,
			    // and any other value must parse as a Guid. For example, "" becomes DBNull.Value
			    // and a valid Guid string becomes that Guid.
			    string s = item["P1896_18_403"].ToString();
                if (s == string.Empty || s == Guid.Empty.ToString())
                {
                    item["P1896_18_403"] = DBNull.Value;
                }
                else
                {
                    item["P1896_18_403"] = new Guid(s);
                }
            }
            // Single Text
            if (item.ContainsKey("P1896_18_411"))
			{
                // The cast requires a string. null or "" becomes DBNull.Value.
                string value = (string)item["P1896_18_411"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_18_411"] = DBNull.Value;
                }
            }

            this.Dal.Add(item);

            return (Guid)item["P1896_18_400"];
        }

        /// <summary>
        /// After the rights check, only P1896_18_411 is normalized. Min, Max, IsDiscount and Amount
        /// go to the Dal as received.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            // Single Text
            if (changes.ContainsKey("P1896_18_411"))
			{
                string value = (string)changes["P1896_18_411"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_18_411"] = DBNull.Value;
                }
            }

            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Deletes one record. ExecuteService calls it once per '|'-separated ID.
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
        /// Arguments reach the Dal unchanged after a rights check against Guid.Empty.
        /// </summary>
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

        // Dal
        private QuanoRen.ShopModule.Dal.IPart Dal
        {
            // If DalBase is not an IPart Dal, the cast throws InvalidCastException.
            get { return (QuanoRen.ShopModule.Dal.IPart)this.DalBase; }
        }
    }
}
