/*
 * Handles region records for the picture module: ExecuteService reads an "Operation" query value
 * and sends the request to a matching public method. Most of those methods run ValidateRight when
 * CheckRight is set, turn empty column values into DBNull or Guid values, and then hand the work
 * to the data layer reached through the Dal property. After Add, Modify, Delete and Move,
 * SmartUpdate reads the affected record and then each of its parents, passing four of their
 * columns to the base SmartUpdate. It ends with one all-null call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;


using QuanoRen;
using QuanoRen.PictureModule;
using QuanoRen.PictureModule.Dal;

namespace QuanoRen.PictureModule.Bll
{
	public class Region : DbObjectBase, IRegion
	{
		#region Constructor
		public Region(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }
		#endregion

		#region CRUD Operations
		/// <summary>
		/// Form fields are copied only when they are present, so a Modify leaves missing fields
		/// unchanged. Add returns a Guid, List a DataTable and GetInnerIDFromGuid an int; the other
		/// operations return null. Any other Operation value throws.
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object retVal = null;
			string operation = context.Request.QueryString["Operation"];

			if (operation == "Add")
			{

			    Dictionary<string, object> item = new Dictionary<string, object>();

				string tmpVal = null;
				
				tmpVal = context.Request.Form["Name"];
				// The name column key gets the language suffix; for example, a Lang of "en" gives
				// the key "P2218_10_20en".
				if (tmpVal != null) { item["P2218_10_20" + this.Lang] = tmpVal; }
				
				tmpVal = context.Request.Form["ParentID"];
				if (tmpVal != null) { item["P2218_10_19"] = tmpVal; }
				
				tmpVal = context.Request.Form["PageGenerate"];
				if (tmpVal != null) { item["P2218_10_334"] = tmpVal; }
				
				tmpVal = context.Request.Form["PageTemplate"];
				if (tmpVal != null) { item["P2218_10_335"] = tmpVal; }
				
				tmpVal = context.Request.Form["PageID"];
				if (tmpVal != null) { item["P2218_10_336"] = tmpVal; }
				
				tmpVal = context.Request.Form["PageExtension"];
				if (tmpVal != null) { item["P2218_10_337"] = tmpVal; }
			
                retVal = Add(item);

			}
			else if (operation == "Modify")
			{


                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException on text
                // that is not a number.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				Dictionary<string, object> changes = new Dictionary<string, object>();

				string tmpVal = null;
				
				tmpVal = context.Request.Form["Name"];
				if (tmpVal != null) { changes["P2218_10_20" + this.Lang] = tmpVal; }
				
				tmpVal = context.Request.Form["ParentID"];
				if (tmpVal != null) { changes["P2218_10_19"] = tmpVal; }
				
				tmpVal = context.Request.Form["PageGenerate"];
				if (tmpVal != null) { changes["P2218_10_334"] = tmpVal; }
				
				tmpVal = context.Request.Form["PageTemplate"];
				if (tmpVal != null) { changes["P2218_10_335"] = tmpVal; }
				
				tmpVal = context.Request.Form["PageID"];
				if (tmpVal != null) { changes["P2218_10_336"] = tmpVal; }
				
				tmpVal = context.Request.Form["PageExtension"];
				if (tmpVal != null) { changes["P2218_10_337"] = tmpVal; }
			
                Modify(id, changes);

			}
			else if (operation == "Delete")
			{
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				Delete(id);

			}
			else if (operation == "Move")
			{
				int from = Convert.ToInt32(context.Request.QueryString["From"]);
				int to = Convert.ToInt32(context.Request.QueryString["To"]);

				Move(from, to);
			}
			else if (operation == "List")
			{
				string tmpVal = null;

				// -1 is what Dal.List receives when Page or PageSize is not given.
				int page = -1;
				tmpVal = context.Request.QueryString["Page"];
				if (tmpVal != null) { page = Convert.ToInt32(tmpVal); }

				int pageSize = -1;
				tmpVal = context.Request.QueryString["PageSize"];
				if (tmpVal != null) { pageSize = Convert.ToInt32(tmpVal); }

				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];

				retVal = List(page, pageSize, condition, sort);
			}
			else if (operation == "GetInnerIDFromGuid")
			{
				// Throws when ID is missing or is not a valid Guid string.
				Guid id = new Guid(context.Request.QueryString["ID"]);
				retVal = GetInnerIDFromGuid(id);
			}
			else
			{
				throw new Exception("lang_header_param");
			}

			return retVal;
		}
		/// <summary>
		/// Turns off the data layer's rights check before reading, then calls the base SmartUpdate
		/// for this record and for each ancestor reached through P2218_10_19. The walk stops when
		/// that value equals Guid.Empty.
		/// </summary>
		private void SmartUpdate(object id)
		{
                        Dal.CheckRight = false; 
                        // id may be an int (from Modify, Delete and Move) or a Guid (from Add).
                        Dictionary<string, object> item = Dal.Get(id);
                        base.SmartUpdate("Region", item["P2218_10_336"], item["P2218_10_337"], item["P2218_10_334"], item["P2218_10_335"], false);
                        while (!object.Equals(item["P2218_10_19"], Guid.Empty))
                        {
                                item = Dal.Get((Guid)item["P2218_10_19"]);
                                base.SmartUpdate("Region", item["P2218_10_336"], item["P2218_10_337"], item["P2218_10_334"], item["P2218_10_335"], false);
                        }
                        
                                // Sent once, after the whole parent chain has been handled.
                                base.SmartUpdate(null, null, null, null, null, null);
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
				Guid ID = Dal.GetGuidFromInnerID(id);
				ValidateRight("Get", ID);	
			}
                         return Dal.Get(id);
			
		}
		/// <summary>
		/// Inserts the record and returns its Guid, which is either supplied in P2218_10_17 or
		/// created here.
		/// </summary>
		public Guid Add(Dictionary<string, object> item)
		{
			// The record does not exist yet, so the right is checked against Guid.Empty.
			if (CheckRight) { ValidateRight("Add", Guid.Empty); }
			
			// A missing or empty P2218_10_17 gets a new Guid, and a string value is parsed so that
			// the cast in the return statement works.
			if (!item.ContainsKey("P2218_10_17") || item["P2218_10_17"].ToString() == string.Empty)
			{
				item["P2218_10_17"] = Guid.NewGuid();
			}
			else if (!(item["P2218_10_17"] is Guid))
			{
				item["P2218_10_17"] = new Guid(item["P2218_10_17"].ToString());
			}
			
              
				string column_4; 
				// An empty string and the Guid.Empty string are both stored as DBNull. Any other
				// value is parsed, and a malformed one throws FormatException.
				if (item.ContainsKey("P2218_10_19"))
				{
				      column_4 = item["P2218_10_19"].ToString();
				      if (column_4 == string.Empty || column_4 == Guid.Empty.ToString())
				      {
				      	item["P2218_10_19"] = DBNull.Value;
				      }
				      else 
				      {
						item["P2218_10_19"] = new Guid(column_4);
				      }
				}
			
              
                          
				// The (string) cast throws InvalidCastException if the caller put in a value that
				// is not a string. A null or empty value becomes DBNull.
				if (item.ContainsKey("P2218_10_334"))
				{ 
					string column_334 = (string)item["P2218_10_334"]; 
					if (string.IsNullOrEmpty(column_334)) 
					{
						item["P2218_10_334"] = DBNull.Value;
					}
				} 
			
                          
				if (item.ContainsKey("P2218_10_335"))
				{ 
					string column_335 = (string)item["P2218_10_335"]; 
					if (string.IsNullOrEmpty(column_335)) 
					{
						item["P2218_10_335"] = DBNull.Value;
					}
				} 
			
                          
				if (item.ContainsKey("P2218_10_336"))
				{ 
					string column_336 = (string)item["P2218_10_336"]; 
					if (string.IsNullOrEmpty(column_336)) 
					{
						item["P2218_10_336"] = DBNull.Value;
					}
				} 
			
                          
				if (item.ContainsKey("P2218_10_337"))
				{ 
					string column_337 = (string)item["P2218_10_337"]; 
					if (string.IsNullOrEmpty(column_337)) 
					{
						item["P2218_10_337"] = DBNull.Value;
					}
				} 
			
			
			Dal.Add(item);

            // SmartUpdate runs only when P2218_10_336 was supplied, even when it was set to DBNull
            // above.
            if ( item.ContainsKey("P2218_10_336")){

			SmartUpdate(item["P2218_10_17"]);
			
			}
			return (Guid) item["P2218_10_17"];
		}
		/// <summary>
		/// Rights are checked against the record's Guid, which is looked up from the inner id. The
		/// values in changes are normalized the same way Add does it.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (CheckRight)
			{
				Guid ID = Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify", ID);
			}

			
			
              
                           
				if (changes.ContainsKey("P2218_10_19"))
				{
				       string column_4 = changes["P2218_10_19"].ToString();
				       if (column_4 == string.Empty || column_4 == Guid.Empty.ToString())
				       {
				      	changes["P2218_10_19"] = DBNull.Value;
				       }
				       else 
				       {
					       changes["P2218_10_19"] = new Guid(column_4);
				       }
				}
			
              
                          
				if (changes.ContainsKey("P2218_10_334"))
				{ 
					string column_334 = (string)changes["P2218_10_334"]; 
					if (string.IsNullOrEmpty(column_334)) 
					{
						changes["P2218_10_334"] = DBNull.Value;
					}
				} 
			
                          
				if (changes.ContainsKey("P2218_10_335"))
				{ 
					string column_335 = (string)changes["P2218_10_335"]; 
					if (string.IsNullOrEmpty(column_335)) 
					{
						changes["P2218_10_335"] = DBNull.Value;
					}
				} 
			
                          
				if (changes.ContainsKey("P2218_10_336"))
				{ 
					string column_336 = (string)changes["P2218_10_336"]; 
					if (string.IsNullOrEmpty(column_336)) 
					{
						changes["P2218_10_336"] = DBNull.Value;
					}
				} 
			
                          
				if (changes.ContainsKey("P2218_10_337"))
				{ 
					string column_337 = (string)changes["P2218_10_337"]; 
					if (string.IsNullOrEmpty(column_337)) 
					{
						changes["P2218_10_337"] = DBNull.Value;
					}
				} 
			
			
			Dal.Modify(id, changes);

            // This runs after the write, so SmartUpdate reads the new values.
            SmartUpdate(id);
		}

		public void Delete(int id)
		{
			if (CheckRight)
			{
				Guid ID = Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete", ID);
			}
					
			// This runs before Dal.Delete, because once the row is removed Dal.Get could no longer
			// read it or its parent chain.
			SmartUpdate(id);
			
			Dal.Delete(id);
		}

		public void Move(int from, int to)
		{
			if (CheckRight) { ValidateRight("Move", Guid.Empty); }
			
			Dal.Move(from, to);

			// Only the record at from is refreshed, after the move.
			SmartUpdate(from);
		}

		public DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (CheckRight) { ValidateRight("List", Guid.Empty); }
			
			return Dal.List(page, pageSize, condition, sort);
		}
		/// <summary>
		/// Unlike List, this does not check rights.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			return Dal.GetRecordCount(condition);
		}
		#endregion

        /// <summary>
        /// DalBase is cast on every access and throws InvalidCastException if it does not implement
        /// Dal.IRegion.
        /// </summary>
        private Dal.IRegion Dal { get { return (Dal.IRegion)DalBase; } }
	}
}
