/*
 * Turns form and query-string requests into operations on language records and passes them to the
 * data layer behind DalBase. ExecuteService reads the Operation query value and dispatches to Add,
 * Modify, Delete, List or GetInnerIDFromGuid. Each public method checks rights only while
 * CheckRight is set. Add and Modify replace empty page fields with DBNull.Value before storing.
 * After a write, the private SmartUpdate reads the stored record back and passes its page fields
 * to the base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuanoRen;
using System.Web;
using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.Bll
{
	public class Language:DbObjectBase,ILanguage
	{
		#region private properties
		
		/// <summary>
		/// Casts DalBase to the module's language data interface; if DalBase holds another type,
		/// the cast throws InvalidCastException.
		/// </summary>
		private QuanoRen.VideoModule.Dal.ILanguage Dal
		{
			get
			{
				return (QuanoRen.VideoModule.Dal.ILanguage)DalBase;
			}
		}
		
		#endregion
		
		#region constructor
		public Language(int instanceID,string lang,bool checkRight,string database):base(instanceID,lang,checkRight,database)
		{}
		#endregion
		
		#region public methods
		/// <summary>
		/// Any Operation value other than the five handled names, including a missing one, throws.
		/// Only Add, List and GetInnerIDFromGuid return a value; the other operations return null.
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object returnValue=null;
		
			string operation=context.Request.QueryString["Operation"];
			if(operation=="Add")
			{
			
				Dictionary<string,object> item=new Dictionary<string,object>();
				string value=null;
				
				// The name key gets the current Lang appended, and it is set even when the Name
				// form field is absent. The four page fields below are added only when they were
				// posted.
				item["P1989_3_28"+Lang]=context.Request.Form["Name"];
				value=context.Request.Form["PageGenerate"];
				if(value!=null)
				{
					item["P1989_3_383"]=value;
				}
				value=context.Request.Form["PageTemplate"];
				if(value!=null)
				{
					item["P1989_3_384"]=value;
				}
				value=context.Request.Form["PageID"];
				if(value!=null)
				{
					item["P1989_3_385"]=value;
				}
				value=context.Request.Form["PageExtension"];
				if(value!=null)
				{
					item["P1989_3_386"]=value;
				}
				returnValue=Add(item);
			}
			else if(operation=="Modify")
			{
				// Convert.ToInt32 of a missing ID gives 0, and a non-numeric ID throws
				// FormatException.
				int id=Convert.ToInt32(context.Request.QueryString["ID"]);
				Dictionary<string,object> changes=new Dictionary<string,object>();
				string value=null;
				value=context.Request.Form["Name"];
				if(value!=null)
				{
					changes["P1989_3_28"+Lang]=value;
				}
				value=context.Request.Form["PageGenerate"];
				if(value!=null)
				{
					changes["P1989_3_383"]=value;
				}
				value=context.Request.Form["PageTemplate"];
				if(value!=null)
				{
					changes["P1989_3_384"]=value;
				}
				value=context.Request.Form["PageID"];
				if(value!=null)
				{
					changes["P1989_3_385"]=value;
				}
				value=context.Request.Form["PageExtension"];
				if(value!=null)
				{
					changes["P1989_3_386"]=value;
				}
				Modify(id,changes);
			}
		
			else if(operation=="Delete")
			{
				string ID=context.Request.QueryString["ID"];
				// ID may hold several inner IDs joined by '|'. For example, "3||7|" splits into
				// "3", "", "7", "" and deletes only 3 and 7.
				string[] arr=ID.Split('|');
				for(int i=0;i<arr.Length;i++)
				{
					if(!string.IsNullOrEmpty(arr[i]))
					{
						Delete(Convert.ToInt32(arr[i]));
					}
				}
			}
						
			else if(operation=="List")
			{
				string value=null;
				// Page and PageSize stay -1 when they are absent, and that value is passed through
				// to the data layer unchanged.
				int page=-1;
				value=context.Request.QueryString["Page"];
				if(value!=null)
				{
					page=Convert.ToInt32(value);
				}
				int pageSize=-1;
				value=context.Request.QueryString["PageSize"];
				if(value!=null)
				{
					pageSize=Convert.ToInt32(value);
				}
				string condition=context.Request.QueryString["Condition"];
				string sort=context.Request.QueryString["Sort"];
				returnValue=List(page,pageSize,condition,sort);
			}
			
			else if(operation=="GetInnerIDFromGuid")
			{
				// The Guid constructor throws FormatException when ID is not a valid GUID string.
				Guid guid=new Guid(context.Request.QueryString["ID"]);
				returnValue=GetInnerIDFromGuid(guid);
			}
			
			else
			{
				throw new Exception("lang_header_param");
			}
			return returnValue;
		}
		/// <summary>
		/// Dal.CheckRight is set to false so the read-back is not blocked by rights checks; the
		/// flag is not restored afterwards. The record's page fields and the type name are passed
		/// to the base six-argument SmartUpdate, followed by a second call with all nulls.
		/// </summary>
		private void SmartUpdate(object id)
		{
			
			//get original info of the currect item
			Dal.CheckRight=false;
			Dictionary<string,object> item=Dal.Get(id);
			
			SmartUpdate("Language",item["P1989_3_385"],item["P1989_3_386"],item["P1989_3_383"],item["P1989_3_384"],false);
			
			//execute smart update
			SmartUpdate(null,null,null,null,null,null);
		
		}
				
		public int GetInnerIDFromGuid(Guid guid)
		{
			return Dal.GetInnerIDFromGuid(guid);
		}
		
		public Guid GetGuidFromInnerID(object id)
		{
			return Dal.GetGuidFromInnerID(id);
		}
		/// <summary>
		/// When rights are checked, the inner ID is first mapped to its Guid, because ValidateRight
		/// takes a Guid.
		/// </summary>
		public Dictionary<string,object> Get(object id)
		{
			if(CheckRight)
			{
				Guid guid=Dal.GetGuidFromInnerID(id);
				ValidateRight("Get",guid);
			}
			
			return Dal.Get(id);
		}
		
		/// <summary>
		/// Add is checked against Guid.Empty because no record exists yet.
		/// </summary>
		public Guid Add(Dictionary<string,object> item)
		{
			if(CheckRight)
			{
				ValidateRight("Add",Guid.Empty);
			}
		
			// A Guid is generated when the key is missing or empty. A non-Guid value, such as a
			// posted string, is parsed instead.
			if(!item.ContainsKey("P1989_3_26") || item["P1989_3_26"].ToString()==string.Empty)
			{
				item["P1989_3_26"]=Guid.NewGuid();
			}
			else if(!(item["P1989_3_26"] is Guid))
			{
				item["P1989_3_26"]=new Guid(item["P1989_3_26"].ToString());
			}
			// Each page field that is present as an empty string is stored as DBNull.Value rather
			// than as "".
			if(item.ContainsKey("P1989_3_383"))
			{
				string val=(string)item["P1989_3_383"];
				if(string.IsNullOrEmpty(val))
				{
					item["P1989_3_383"]=DBNull.Value;
				}
			}
			if(item.ContainsKey("P1989_3_384"))
			{
				string val=(string)item["P1989_3_384"];
				if(string.IsNullOrEmpty(val))
				{
					item["P1989_3_384"]=DBNull.Value;
				}
			}
			if(item.ContainsKey("P1989_3_385"))
			{
				string val=(string)item["P1989_3_385"];
				if(string.IsNullOrEmpty(val))
				{
					item["P1989_3_385"]=DBNull.Value;
				}
			}
			if(item.ContainsKey("P1989_3_386"))
			{
				string val=(string)item["P1989_3_386"];
				if(string.IsNullOrEmpty(val))
				{
					item["P1989_3_386"]=DBNull.Value;
				}
			}
			Dal.Add(item);
			// SmartUpdate runs whenever the key was supplied, even if it was just set to DBNull.
			if(item.ContainsKey("P1989_3_385"))
			{
				SmartUpdate(item["P1989_3_26"]);
			}
			return (Guid)item["P1989_3_26"];
		}
		/// <summary>
		/// SmartUpdate runs after Dal.Modify, so it reads the updated values.
		/// </summary>
		public void Modify(int id,Dictionary<string,object> changes)
		{		
			//validate right
			if(CheckRight)
			{
				Guid guid=Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify",guid);
			}
		
			if(changes.ContainsKey("P1989_3_383"))
			{
				string val=(string)changes["P1989_3_383"];
				if(string.IsNullOrEmpty(val))
				{
					changes["P1989_3_383"]=DBNull.Value;
				}
			}
			if(changes.ContainsKey("P1989_3_384"))
			{
				string val=(string)changes["P1989_3_384"];
				if(string.IsNullOrEmpty(val))
				{
					changes["P1989_3_384"]=DBNull.Value;
				}
			}
			if(changes.ContainsKey("P1989_3_385"))
			{
				string val=(string)changes["P1989_3_385"];
				if(string.IsNullOrEmpty(val))
				{
					changes["P1989_3_385"]=DBNull.Value;
				}
			}
			if(changes.ContainsKey("P1989_3_386"))
			{
				string val=(string)changes["P1989_3_386"];
				if(string.IsNullOrEmpty(val))
				{
					changes["P1989_3_386"]=DBNull.Value;
				}
			}
			Dal.Modify(id,changes);
			SmartUpdate(id);
		}
		
		public void Delete(int id)
		{
			//validate right
			if(CheckRight)
			{
				Guid guid=Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete",guid);
			}
			
			// SmartUpdate runs before Dal.Delete while the record can still be read; reversing the
			// order would leave nothing for Dal.Get to return.
			SmartUpdate(id);
			Dal.Delete(id);
		}
		
		public DataTable List(int page,int pageSize,string condition,string sort)
		{
					
			//validate right
			if(CheckRight)
			{
				ValidateRight("List",Guid.Empty);
			}
			return Dal.List(page,pageSize,condition,sort);
		}

		/// <summary>
		/// Unlike List, this method does not consult CheckRight.
		/// </summary>
		public int GetRecordCount(string condition)
		{	
			return Dal.GetRecordCount(condition);
		}
		
		#endregion
	}
}
