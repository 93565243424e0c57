/*
 * Serves web requests against language records. ExecuteService reads the Operation query value,
 * copies the Name and Page form fields into a dictionary keyed by column names, and dispatches to
 * Add, Modify, Delete, List or GetInnerIDFromGuid. When CheckRight is set, those methods call
 * ValidateRight first. They turn empty Page strings into DBNull and hand the work to the data
 * layer reached through DalBase. Add and Modify run SmartUpdate after saving and Delete runs it
 * before removal, because SmartUpdate rereads the record's stored values.
 */
using System;
using System.Collections.Generic;
using QuanoRen;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace QuanoRen.PictureModule.Bll
{
    public class Language: DbObjectBase,ILanguage
    {
        public Language(int instanceID, string lang, bool checkRight, string database)
            : base( instanceID,  lang,  checkRight, database)
        {
        }

        /// <summary>
        /// Returns the new record's Guid for Add, a DataTable for List, an int for
        /// GetInnerIDFromGuid, and null for Modify and Delete.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnObj = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string tmp = null;
                // The name key carries the current Lang as a suffix. Name is always stored by Add,
                // as null if the form lacks it.
                item["P2218_11_26" + Lang] = context.Request.Form["Name"];
                tmp = context.Request.Form["PageGenerate"];
                // Page fields are set only when posted, so Add's empty-to-DBNull step and its
                // SmartUpdate check see just the fields the client sent.
                if( tmp != null)
                    item["P2218_11_330"] = tmp;
                tmp = context.Request.Form["PageTemplate"];
                if( tmp != null)
                    item["P2218_11_331"] = tmp;
                tmp = context.Request.Form["PageID"];
                if( tmp != null)
                    item["P2218_11_332"] = tmp;
                tmp = context.Request.Form["PageExtension"];
                if( tmp != null)
                    item["P2218_11_333"] = tmp;
                returnObj = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException on
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string tmp = null;
				tmp = context.Request.Form["Name"];
				// Fields absent from the form are left out of changes, so their stored values stay
				// as they are.
				if( tmp != null)
					changes["P2218_11_26" + Lang] = tmp;
                tmp = context.Request.Form["PageGenerate"];
                if( tmp != null)
                    changes["P2218_11_330"] = tmp;
                tmp = context.Request.Form["PageTemplate"];
                if( tmp != null)
                    changes["P2218_11_331"] = tmp;
                tmp = context.Request.Form["PageID"];
                if( tmp != null)
                    changes["P2218_11_332"] = tmp;
                tmp = context.Request.Form["PageExtension"];
                if( tmp != null)
                    changes["P2218_11_333"] = tmp;
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string ids = context.Request.QueryString["ID"];
                // IDs are separated by '|' and empty pieces are skipped, so "3||7|" deletes
                // records 3 and 7 in that order, each with its own rights check.
                string []idArray = ids.Split('|') ;
                for( int i = 0; i < idArray.Length; ++i)
                    if( !string.IsNullOrEmpty(idArray[i]))
                        Delete(Convert.ToInt32(idArray[i]));
            }
            else if (operation == "List")
            {
                string str = null;
                // -1 marks a missing Page or PageSize and is passed on to List unchanged.
                int page = -1;
                str = context.Request.QueryString["Page"];
                if (str != null)
                    page = Convert.ToInt32(str);
                int pageSize = -1;
                str = context.Request.QueryString["PageSize"];
                if( str != null)
                    pageSize = Convert.ToInt32(str);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                returnObj = List(page, pageSize, condition, sort);
            }
            else if(operation == "GetInnerIDFromGuid")
            {
                // new Guid throws when ID is missing or not in a Guid format.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                returnObj = GetInnerIDFromGuid(guid);
            }
            else
                throw new Exception("lang_header_param");
            return returnObj;
        }

    
       		/// <summary>
       		/// Reads the stored record with the data layer's CheckRight switched off. It passes the
       		/// P2218_11_332, P2218_11_333, P2218_11_330 and P2218_11_331 values to the base
       		/// SmartUpdate, then makes a second call with all nulls.
       		/// </summary>
       		private void SmartUpdate(object id)
		{
			Dal.CheckRight = false;
		    Dictionary<string, object> orgItem =  Dal.Get(id);
			SmartUpdate("Language",
			    orgItem["P2218_11_332"],  orgItem["P2218_11_333"], 
			    orgItem["P2218_11_330"], orgItem["P2218_11_331"],
			    false);
			SmartUpdate(null, null, null, null, null, null);
		}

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
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }

        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight) ValidateRight("Add", Guid.Empty);
            // A missing or empty value gets a fresh Guid, and other non-Guid values are parsed
            // from text, which throws on a bad format. This Guid is what Add returns.
            if (!item.ContainsKey("P2218_11_24") || item["P2218_11_24"].ToString() == string.Empty)
                item["P2218_11_24"] = Guid.NewGuid();
            else if (!(item["P2218_11_24"] is Guid))
                item["P2218_11_24"] = new Guid(item["P2218_11_24"].ToString());
            if (item.ContainsKey("P2218_11_330"))
            {
                // The cast throws InvalidCastException for a non-string value; null or empty text
                // is stored as DBNull.
                string value = (string)item["P2218_11_330"];
                if (value == null || value.Length == 0)
                    item["P2218_11_330"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_11_331"))
            {
                string value = (string)item["P2218_11_331"];
                if (value == null || value.Length == 0)
                    item["P2218_11_331"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_11_332"))
            {
                string value = (string)item["P2218_11_332"];
                if (value == null || value.Length == 0)
                    item["P2218_11_332"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_11_333"))
            {
                string value = (string)item["P2218_11_333"];
                if (value == null || value.Length == 0)
                    item["P2218_11_333"] = DBNull.Value;
            }
            Dal.Add(item);
            // SmartUpdate runs whenever the P2218_11_332 key is present, even if its value became
            // DBNull, and it gets the record's Guid as id.
            if (item.ContainsKey("P2218_11_332"))
            {
                SmartUpdate(item["P2218_11_24"]);
            }
            return (Guid)item["P2218_11_24"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey("P2218_11_330"))
            {
                string value = (string)changes["P2218_11_330"];
                if (value == null || value.Length == 0)
                    changes["P2218_11_330"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_11_331"))
            {
                string value = (string)changes["P2218_11_331"];
                if (value == null || value.Length == 0)
                    changes["P2218_11_331"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_11_332"))
            {
                string value = (string)changes["P2218_11_332"];
                if (value == null || value.Length == 0)
                    changes["P2218_11_332"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_11_333"))
            {
                string value = (string)changes["P2218_11_333"];
                if (value == null || value.Length == 0)
                    changes["P2218_11_333"] = DBNull.Value;
            }
            Dal.Modify(id, changes);
            // Runs after Dal.Modify so SmartUpdate reads the new values.
            SmartUpdate(id);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            // Must come before Dal.Delete, because SmartUpdate reads the record through Dal.Get.
            SmartUpdate(id);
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

        /// <summary>
        /// Casts DalBase to the language data-access interface on each use; an object of another
        /// type makes the cast throw.
        /// </summary>
        private Dal.ILanguage Dal
        {
            get { return (Dal.ILanguage)DalBase; }
        }
    }
}
