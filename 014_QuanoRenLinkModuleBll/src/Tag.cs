/*
 * Turns web service calls into record operations by copying form and query fields into
 * dictionaries keyed by storage column names, which it passes to a data layer object taken from
 * the base class. Add and Modify replace empty optional fields with DBNull before storing, and Add
 * also makes sure the record carries a Guid, which it returns. After Add (when the PageID key is
 * set), after Modify and before Delete, the record is read back and its page values go to the
 * inherited SmartUpdate. Get, Add, Modify, Delete and List validate rights first when CheckRight
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;

namespace QuanoRen.LinkModule.Bll
{
	public class Tag : DbObjectBase, ITag
	{
        #region Constructor
		public Tag(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID, lang, checkRight, database)
		{ }
        #endregion

        #region Execute Services
        /// <summary>
		/// Handle web service calls
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object result = null;

            // Add, List, GetHitCount and GetInnerIDFromGuid return a result. Modify, Delete and
            // IncrementHitCount return null, and an unknown or missing operation throws.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only posted form fields become keys. Name is stored under its key with the
                // current Lang appended, so Lang "en" gives "P1884_6_92en".
                Dictionary<string, object> item = new Dictionary<string, object>();
                string tempF = null;
				tempF = context.Request.Form["Name"];
				if (tempF != null)
					item["P1884_6_92" + Lang] = tempF;
				tempF = context.Request.Form["PageGenerate"];
				if (tempF != null)
					item["P1884_6_118"] = tempF;
				tempF = context.Request.Form["PageTemplate"];
				if (tempF != null)
					item["P1884_6_119"] = tempF;
				tempF = context.Request.Form["PageID"];
				if (tempF != null)
					item["P1884_6_120"] = tempF;
				tempF = context.Request.Form["PageExtension"];
				if (tempF != null)
					item["P1884_6_121"] = tempF;

                result = Add(item);
            }
            else if (operation == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Fields absent from the form are left out of changes, so only the posted fields
                // reach Modify.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string tempF = null;
				tempF = context.Request.Form["Name"];
				if (tempF != null)
					changes["P1884_6_92" + Lang] = tempF;
				tempF = context.Request.Form["PageGenerate"];
				if (tempF != null)
					changes["P1884_6_118"] = tempF;
				tempF = context.Request.Form["PageTemplate"];
				if (tempF != null)
					changes["P1884_6_119"] = tempF;
				tempF = context.Request.Form["PageID"];
				if (tempF != null)
					changes["P1884_6_120"] = tempF;
				tempF = context.Request.Form["PageExtension"];
				if (tempF != null)
					changes["P1884_6_121"] = tempF;

                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string idStr = context.Request.QueryString["ID"];
                // Empty entries between '|' separators are skipped. Each ID is deleted separately,
                // with its own right check and SmartUpdate.
                string[] ids = idStr.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                        Delete(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "List")
            {
                string str = null;
                int page = -1;
				str = context.Request.QueryString["Page"];
				if (str != null)
					page = Convert.ToInt32(str);
                int pageSize = -1;
				str = context.Request.QueryString["PageSize"];
				if (str != null)
					pageSize = Convert.ToInt32(str);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                IncrementHitCount(id);
            }
            else if (operation == "GetHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                result = GetHitCount(id);
            }
			else if (operation == "GetInnerIDFromGuid")
			{
				// new Guid throws if ID is missing or malformed.
				Guid guid = new Guid(context.Request.QueryString["ID"]);

				result = GetInnerIDFromGuid(guid);
			}
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
		}
        #endregion

        #region SmartUpdate
        void SmartUpdate(object id, bool justObject)
        {
            // Right checking is switched off on the data layer for the read below, and the flag is
            // left false when this method returns.
            Dal.CheckRight = false;
            // The page values come from storage rather than from the caller's partial changes. id
            // is an inner int ID from Modify and Delete, but the record's Guid when called from
            // Add.
            Dictionary<string, object> dal = Dal.Get(id); 
            
            // Passes the stored PageID, PageExtension, PageGenerate and PageTemplate values, in
            // that order, to the inherited six-argument overload.
            SmartUpdate("Tag", dal["P1884_6_120"], dal["P1884_6_121"], dal["P1884_6_118"], dal["P1884_6_119"], justObject);

            SmartUpdate(null, null, null, null, null, null);
        }
        #endregion

		public int GetInnerIDFromGuid(Guid guid)
		{
			return Dal.GetInnerIDFromGuid(guid);
		}

		public Guid GetGuidFromInnerID(object id)
		{
			return Dal.GetGuidFromInnerID(id);
		}

        public Dictionary<string, object> Get(object id)
        {
            // ValidateRight takes a Guid, so the inner ID is resolved to the record's Guid first.
            // Modify and Delete do the same.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
                ValidateRight("Add", Guid.Empty);

			#region Smart Guid
			// A missing or empty value gets a fresh Guid. A string is parsed, and new Guid throws
			// FormatException if it is malformed. After this block the key holds a Guid, which the
			// cast in the return statement relies on.
			if (!item.ContainsKey("P1884_6_90") || (item["P1884_6_90"].ToString() == String.Empty))
			{
				item["P1884_6_90"] = Guid.NewGuid();
			}
			else if (!(item["P1884_6_90"] is Guid))
			{
				item["P1884_6_90"] = new Guid(item["P1884_6_90"].ToString());
			}
			#endregion

            #region Check DBNull
            // Each optional field that is present but null or empty becomes DBNull.Value; for
            // example, PageTemplate posted as "" is stored as DBNull. The cast to string throws
            // InvalidCastException if a non-string value was placed in the item.
            if (item.ContainsKey("P1884_6_118"))
            {
                string tempStr = (string)item["P1884_6_118"];
                if (String.IsNullOrEmpty(tempStr))
                {
                    item["P1884_6_118"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_6_119"))
            {
                string tempStr = (string)item["P1884_6_119"];
                if (String.IsNullOrEmpty(tempStr))
                {
                    item["P1884_6_119"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_6_120"))
            {
                string tempStr = (string)item["P1884_6_120"];
                if (String.IsNullOrEmpty(tempStr))
                {
                    item["P1884_6_120"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_6_121"))
            {
                string tempStr = (string)item["P1884_6_121"];
                if (String.IsNullOrEmpty(tempStr))
                {
                    item["P1884_6_121"] = DBNull.Value;
                }
            }
            #endregion
            
			Dal.Add(item);
            // SmartUpdate runs whenever the PageID key is present, even if it was just set to
            // DBNull. It finds the new record by its Guid.
            if (item.ContainsKey("P1884_6_120"))
            {
                SmartUpdate(item["P1884_6_90"], false);
            }

			return (Guid)item["P1884_6_90"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            #region Check DBNull
            if (changes.ContainsKey("P1884_6_118"))
            {
                string tempStr = (string)changes["P1884_6_118"];
                if (String.IsNullOrEmpty(tempStr))
                {
                    changes["P1884_6_118"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_6_119"))
            {
                string tempStr = (string)changes["P1884_6_119"];
                if (String.IsNullOrEmpty(tempStr))
                {
                    changes["P1884_6_119"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_6_120"))
            {
                string tempStr = (string)changes["P1884_6_120"];
                if (String.IsNullOrEmpty(tempStr))
                {
                    changes["P1884_6_120"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_6_121"))
            {
                string tempStr = (string)changes["P1884_6_121"];
                if (String.IsNullOrEmpty(tempStr))
                {
                    changes["P1884_6_121"] = DBNull.Value;
                }
            }
            #endregion
            
			Dal.Modify(id, changes);
            // Runs after the change is stored, so SmartUpdate reads the updated values. It runs on
            // every Modify, whether or not any page field changed.
            SmartUpdate(id, false);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Runs before the delete, while the record still exists, so Dal.Get can still read its
            // page values.
            SmartUpdate(id, false);
            Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
                ValidateRight("List", Guid.Empty);

            return Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        public void IncrementHitCount(int id)
        {
            Dal.IncrementHitCount(id);
        }

        public int GetHitCount(int id)
        {
            return Dal.GetHitCount(id);
        }

        private Dal.ITag Dal
        {
            get
            {
                // Casts the inherited DalBase to the tag interface. A data layer object of another
                // type throws InvalidCastException.
                return (Dal.ITag)DalBase;
            }
        }
	}
}
