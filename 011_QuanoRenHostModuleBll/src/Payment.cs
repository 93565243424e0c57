/*
 * Dispatches an HTTP request, selected by its "Operation" query value, to add, modify, delete or
 * list records, and exposes the same operations plus lookups as public methods. Form fields are
 * copied into a dictionary keyed by the P1900_17_* codes, and then Add or Modify converts the
 * values to Guid, DateTime or DBNull before handing the dictionary to the data-access object. When
 * CheckRight is set, each operation except the ID lookups and GetRecordCount first calls
 * ValidateRight with its operation name. Get, Modify and Delete resolve the record's Guid for that
 * call, while Add and List pass Guid.Empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuanoRen.HostModule.Dal;

namespace QuanoRen.HostModule.Bll
{
    public class Payment : DbObjectBase, IPayment
    {
        public Payment(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Typed view of the base class's DalBase; the cast throws InvalidCastException if DalBase
        /// is not the Dal IPayment.
        /// </summary>
        private QuanoRen.HostModule.Dal.IPayment Dal
        {
            get { return (QuanoRen.HostModule.Dal.IPayment)this.DalBase; }
        }

        public override object ExecuteService(System.Web.HttpContext context)
        {
            object retValue = null;
            // A missing or unrecognised Operation falls through to the final else, which throws
            // with the message key "lang_header_param".
            string operation = context.Request.QueryString["Operation"];
            
            if (operation == "Add")
            {
                Dictionary<string, Object> item = new Dictionary<string, object>();
                string value = null;
                // Number and OrderID are always stored, even when null; Add needs key P1900_17_285
                // to hold a non-null value or its ToString call throws.
                item["P1900_17_284"] = context.Request.Form["Number"];
                item["P1900_17_285"] = context.Request.Form["OrderID"];
						
				// Optional fields are stored only when posted, so Add can tell an absent Time,
				// which defaults to now, from one that was sent.
				value = context.Request.Form["OrderDetailID"];
                if (value != null)
                    item["P1900_17_286"] = value;
						
				value = context.Request.Form["Amount"];
                if (value != null)
                    item["P1900_17_287"] = value;
						
				value = context.Request.Form["Time"];
                if (value != null)
                    item["P1900_17_288"] = value;
						
				value = context.Request.Form["Memo"];
                if (value != null)
                    item["P1900_17_289"] = value;
						

                retValue = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 rather than throwing.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, Object> item = new Dictionary<string, object>();
                string value = null;
                
                // Only posted fields become changes, so absent fields are not in the dictionary;
                // Number is never taken here.
                value = context.Request.Form["OrderID"];
                if (value != null)
                    item["P1900_17_285"] = value;
						
				value = context.Request.Form["OrderDetailID"];
                if (value != null)
                    item["P1900_17_286"] = value;
						
				value = context.Request.Form["Amount"];
                if (value != null)
                    item["P1900_17_287"] = value;
						
				value = context.Request.Form["Time"];
                if (value != null)
                    item["P1900_17_288"] = value;
						
				value = context.Request.Form["Memo"];
                if (value != null)
                    item["P1900_17_289"] = value;
						

                this.Modify(id, item);
            }
            else if(operation=="Delete")
            {
                // ID holds ids joined by '|', so "3|7|" deletes 3 and then 7 and skips the
                // trailing empty piece; a missing ID makes Split throw.
                string idStr = context.Request.QueryString["ID"];
                string[] idAry = idStr.Split('|');
                for(int i = 0;i<idAry.Length;i++)
                {
                    if (!string.IsNullOrEmpty(idAry[i]))
                    {
                        this.Delete(Convert.ToInt32(idAry[i]));
                    }
                }
            }
            else if(operation=="List")
            {
                string value = null;
                // Page and PageSize stay -1 when absent, and that value goes to the data layer
                // unchanged.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                    page = Convert.ToInt32(value);

                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                    pageSize = Convert.ToInt32(value);
                
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                retValue = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return retValue;
        }


        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        public Dictionary<string, Object> Get(object id)
        {
            // The inner id is first mapped to its Guid because ValidateRight takes the record's
            // Guid.
            if (this.CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", g);
            }
            return this.Dal.Get(id);
        }

        public Guid Add(Dictionary<string, Object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

	        // A missing or empty P1900_17_282 gets a new Guid, and any other non-Guid value is
	        // parsed, so the final cast in the return statement gets a Guid.
	        if (!item.ContainsKey("P1900_17_282") || item["P1900_17_282"].ToString() == String.Empty)
            {
                item["P1900_17_282"] = Guid.NewGuid();
            }
			else if(!(item["P1900_17_282"] is Guid))
			{
				item["P1900_17_282"] = new Guid(item["P1900_17_282"].ToString());
			}
			
	
			// P1900_17_285 is read without a ContainsKey check, so a missing key throws
			// KeyNotFoundException and text that is not a Guid throws FormatException.
			if(!(item["P1900_17_285"] is Guid)){
				item["P1900_17_285"] = new Guid(item["P1900_17_285"].ToString());
			}
				if (item.ContainsKey("P1900_17_286"))
                {
                    string value = item["P1900_17_286"].ToString();
                    // Empty text or the text of Guid.Empty is stored as DBNull; any other value
                    // must parse as a Guid.
                    if (value != String.Empty && value != Guid.Empty.ToString())
                    {
                        item["P1900_17_286"] = new Guid(value);
                    }
                    else{
                        item["P1900_17_286"] = DBNull.Value;
                    }
                }
			if(item.ContainsKey("P1900_17_288"))
            {
                item["P1900_17_288"] = Convert.ToDateTime(item["P1900_17_288"]);
            }
			else{
                // Without a posted Time, the record gets the current local time.
                item["P1900_17_288"] = DateTime.Now;
            }
			if(item.ContainsKey("P1900_17_289"))
            {
                // The direct cast needs a string, so any other non-null type throws
                // InvalidCastException; empty text becomes DBNull.
                string value = (string)item["P1900_17_289"];
                if (String.IsNullOrEmpty(value))
                {
                    item["P1900_17_289"] = DBNull.Value;
                }
            }
								

            // If the manager has a user, its "Name" and "ID" are written to P1900_17_290 and
            // P1900_17_291, and an ID that is not a Guid string throws FormatException.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                item["P1900_17_290"] = user["Name"];
                item["P1900_17_291"] = new Guid(user["ID"]);
            }
            
            this.Dal.Add(item);
            return (Guid)item["P1900_17_282"];
        }

        public void Modify(int id, Dictionary<string, Object> changes)
        {
            if (this.CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", g);
            }

	
			// Changes get the conversions Add uses, but only for keys that are present, and Time
			// gets no default because leaving it out keeps the stored value out of the change set.
			if(changes.ContainsKey("P1900_17_285") && !(changes["P1900_17_285"] is Guid)){
				changes["P1900_17_285"] = new Guid(changes["P1900_17_285"].ToString());
			}
				if (changes.ContainsKey("P1900_17_286"))
                {
                    string value = changes["P1900_17_286"].ToString();
                    if (value != String.Empty && value != Guid.Empty.ToString())
                    {
                        changes["P1900_17_286"] = new Guid(value);
                    }
                    else{
                        changes["P1900_17_286"] = DBNull.Value;
                    }
                }
			if(changes.ContainsKey("P1900_17_288"))
            {
                changes["P1900_17_288"] = Convert.ToDateTime(changes["P1900_17_288"]);
            }
			if(changes.ContainsKey("P1900_17_289"))
            {
                string value = (string)changes["P1900_17_289"];
                if (String.IsNullOrEmpty(value))
                {
                    changes["P1900_17_289"] = DBNull.Value;
                }
            }
								

            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// With CheckRight set, the id is resolved to a Guid for the rights check before the
        /// delete.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid g = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", g);
            }
            
            this.Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                // Listing has no single record, so the check uses Guid.Empty.
                this.ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Unlike List, this count runs without a rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }
    }
}
