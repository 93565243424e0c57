/*
 * Turns HTTP requests for discount records into calls on a data-access object, with an optional
 * rights check in front of each read or change. ExecuteService reads the Operation query value,
 * builds a field dictionary or integer arguments from the query string and form, and calls the
 * matching public method. When CheckRight is set, each of those methods runs ValidateRight first
 * and then forwards to the Dal property, which casts the inherited DalBase to the discount data
 * interface. Add also makes sure the dictionary carries a Guid under P1896_15_294 and returns that
 * Guid.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;

using QuanoRen;
using QuanoRen.ShopModule.Bll;

namespace QuanoRen.ShopModule.Bll
{
    public class Discount : DbObjectBase, IDiscount
    {
        public Discount(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

        /// <summary>
        /// Add returns the new record's Guid and List returns whatever HandleCommonList gives.
        /// Modify, Set and Delete return null. An Operation value that is missing or matches none
        /// of the five names reaches the final else and throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string valueString = null;
                // A form field that is absent is left out of the dictionary rather than stored as
                // null, so Add only receives keys the request actually sent.
                valueString = context.Request.Form["RoleInnerID"];
                if (valueString != null)
                    item["P1896_15_296"] = valueString;
                valueString = context.Request.Form["Amount"];
                if (valueString != null)
                    item["P1896_15_297"] = valueString;
                returnValue = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException on
                // non-numeric text.
                int iD = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> item = new Dictionary<string, object>();
                string valueString = null;
                valueString = context.Request.Form["Amount"];
                if (valueString != null)
                    item["P1896_15_297"] = valueString;
                this.Modify(iD, item);
            }
            else if (operation == "Set")
            {
                // Unlike Add, Set converts both form values to int before the call, so a missing
                // field becomes 0.
                int roleInnerID = Convert.ToInt32(context.Request.Form["RoleInnerID"]);
                int amount = Convert.ToInt32(context.Request.Form["Amount"]);
                this.Set(roleInnerID, amount);
            }
            else if (operation == "Delete")
            {
                int iD = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.Delete(iD);
            }
            else if (operation == "List")
            {
                // The whole context is handed over, and no paging arguments are read here.
                returnValue = HandleCommonList(context);
            }
            else throw new Exception("lang_header_param");
            return returnValue;
        }

        #region IDiscount Members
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
        /// Changes the caller's dictionary in place. If P1896_15_294 is absent or its text is
        /// empty, it gets Guid.NewGuid. A non-Guid value is parsed with new Guid, which throws on
        /// malformed text. Either way the key holds a Guid when Dal.Add is called, and that same
        /// value is returned.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

            if (!item.ContainsKey("P1896_15_294") || item["P1896_15_294"].ToString() == string.Empty)
                item["P1896_15_294"] = Guid.NewGuid();
            else if (!(item["P1896_15_294"] is Guid))
                item["P1896_15_294"] = new Guid(item["P1896_15_294"].ToString());
            this.Dal.Add(item);
            Guid newgeneratedGuid = (Guid)item["P1896_15_294"];
            return newgeneratedGuid;
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                // The int id is mapped to its Guid only so ValidateRight can be given the specific
                // record. The Dal call itself still uses the int.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            this.Dal.Modify(id, changes);
        }

        public void Set(int roleInnerID, int amount)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Set", Guid.Empty);
            }

            this.Dal.Set(roleInnerID, amount);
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
        #endregion

        /// <summary>
        /// Re-casts DalBase on every access, and an InvalidCastException follows if the base holds
        /// a different data interface.
        /// </summary>
        private QuanoRen.ShopModule.Dal.IDiscount Dal
        {
            get { return (QuanoRen.ShopModule.Dal.IDiscount)this.DalBase; }
        }
    }
}
