/*
 * Serves HTTP requests for region records. It reads an Operation query value and dispatches to
 * Add, Modify, Delete, Move, List or GetInnerIDFromGuid. Each of these checks rights when
 * CheckRight is set, then calls the data-access object exposed by the Dal property. Form fields
 * are copied into a dictionary keyed by storage column names, and Add and Modify convert empty
 * strings to DBNull and parent text to a Guid before writing. After a write, SmartUpdate reads the
 * affected record and walks up its parent chain, passing each record's page values to the base
 * class's SmartUpdate.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

#endregion

namespace QuanoRen.MusicModule.Bll
{
	public class Region : DbObjectBase, IRegion
	{
		public Region(
			int instanceID,
			string lang,
			bool checkRight,
			string database
			)
			:
			base(instanceID, lang, checkRight, database)
		{ }

        /// <summary>
        /// Only the Add, List and GetInnerIDFromGuid branches set the result; Modify, Delete and
        /// Move return null. An Operation that matches none of the six names, including a missing
        /// one, throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
		{
			object result = null;

			string operation = context.Request.QueryString["Operation"];
			if (operation == "Add")
			{
				// Only form fields that are present go into the dictionary, so an absent field is
				// never written as null. The Name key carries the Lang suffix, so with Lang "en"
				// it becomes "P1999_2_17en".
				Dictionary<string, object> item = new Dictionary<string, object>();

				string value = null;

				value = context.Request.Form["Name"];
				if(value != null)
				{
				    item["P1999_2_17" + Lang] = value;
				}
				
				value = context.Request.Form["ParentID"];
				if(value != null)
				{
				    item["P1999_2_16"] = value;
				}
				
				value = context.Request.Form["PageGenerate"];
				if(value != null)
				{
				    item["P1999_2_426"] = value;
				}
				
				value = context.Request.Form["PageTemplate"];
				if(value != null)
				{
				    item["P1999_2_427"] = value;
				}
				
				value = context.Request.Form["PageID"];
				if(value != null)
				{
				    item["P1999_2_428"] = value;
				}
				
				value = context.Request.Form["PageExtension"];
				if(value != null)
				{
				    item["P1999_2_429"] = value;
				}

				result = this.Add(item);
			}
			else
			if (operation == "Modify")
			{
				// Convert.ToInt32 returns 0 for a missing ID, so the call then targets id 0
				// instead of failing here.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				
				// Same field mapping as Add: only fields present in the form are put into the
				// change set.
				Dictionary<string, object> changes = new Dictionary<string, object>();

				string value = null;

				value = context.Request.Form["Name"];
				if(value != null)
				{
				    changes["P1999_2_17" + Lang] = value;
				}
				
				value = context.Request.Form["ParentID"];
				if(value != null)
				{
				    changes["P1999_2_16"] = value;
				}
				
				value = context.Request.Form["PageGenerate"];
				if(value != null)
				{
				    changes["P1999_2_426"] = value;
				}
				
				value = context.Request.Form["PageTemplate"];
				if(value != null)
				{
				    changes["P1999_2_427"] = value;
				}
				
				value = context.Request.Form["PageID"];
				if(value != null)
				{
				    changes["P1999_2_428"] = value;
				}
				
				value = context.Request.Form["PageExtension"];
				if(value != null)
				{
				    changes["P1999_2_429"] = value;
				}

				this.Modify(id, changes);
			}
			else
			if (operation == "Delete")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				this.Delete(id);
			}
			else
			if (operation == "Move")
			{
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.Move(from, to);
			}
			else
			if (operation == "List")
			{
				string value = null;
				// -1 is passed on when Page or PageSize is absent, and non-numeric text makes
				// Convert.ToInt32 throw FormatException.
				int p = -1;
				value = context.Request.QueryString["Page"];
				if (value != null)
				{
					p = Convert.ToInt32(value);
				}
				int pz = -1;
				value = context.Request.QueryString["PageSize"];
				if (value != null)
				{
					pz = Convert.ToInt32(value);
				}
				string c = context.Request.QueryString["Condition"];
				string s = context.Request.QueryString["Sort"];

				result = this.List(p, pz, c, s);
			}
			else
			if (operation == "GetInnerIDFromGuid")
			{
				// ID is GUID text here, and new Guid throws for a missing or malformed value.
				Guid guid = new Guid(context.Request.QueryString["ID"]);
				
				result = this.GetInnerIDFromGuid(guid);
			}
			else
			{
				throw new Exception("lang_header_param");
			}

			return result;
		}

		/// <summary>
		/// Turns off the DAL's rights check, reads the record by id and hands its P1999_2_428,
		/// P1999_2_429, P1999_2_426 and P1999_2_427 values to the base SmartUpdate. It then follows
		/// P1999_2_16 from record to record, making the same call for each, and stops once that
		/// value equals Guid.Empty. A final call passes null for every argument. Example: a record
		/// whose parent's own P1999_2_16 is Guid.Empty gives two calls with values, then the null
		/// call.
		/// </summary>
		private void SmartUpdate(object id)
		{
			Dal.CheckRight = false;
			Dictionary<string, object> item = Dal.Get(id);
			base.SmartUpdate(
				"Region", 
				item["P1999_2_428"], item["P1999_2_429"], item["P1999_2_426"], item["P1999_2_427"], false);
        
			while(!object.Equals(item["P1999_2_16"], Guid.Empty))
			{	
				item = Dal.Get((Guid)item["P1999_2_16"]);
				base.SmartUpdate(
					"Region", 
					item["P1999_2_428"], item["P1999_2_429"], item["P1999_2_426"], item["P1999_2_427"], false);
			}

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

		/// <summary>
		/// With CheckRight set, the inner id is first mapped to its Guid so the rights check is
		/// made against that record.
		/// </summary>
		public Dictionary<string, object> Get(object id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Get", guid);
			}

			return Dal.Get(id);
		}

		/// <summary>
		/// Normalizes the caller's dictionary in place before storing it, so afterwards it holds
		/// the converted values and the key.
		/// </summary>
		public Guid Add(Dictionary<string, object> item)
		{
			if (CheckRight)
            {
				ValidateRight("Add", Guid.Empty);
			}

			// A missing or empty P1999_2_14 gets a fresh Guid, and any other non-Guid value is
			// parsed, which throws for malformed text. This value is also what the method returns.
			if (!item.ContainsKey("P1999_2_14") || item["P1999_2_14"].ToString() == string.Empty)
			{
				item["P1999_2_14"] = System.Guid.NewGuid();
			}
			else
			if (!(item["P1999_2_14"] is Guid))
			{
				item["P1999_2_14"] = new Guid(item["P1999_2_14"].ToString());
			}
			// A parent given as an empty string or as Guid.Empty's text is stored as DBNull.
			// Anything else must parse as a Guid.
			if (item.ContainsKey("P1999_2_16"))
			{
				string s = item["P1999_2_16"].ToString();
				if (s == string.Empty || s == Guid.Empty.ToString())
				{
					item["P1999_2_16"] = DBNull.Value;
				}
				else
				{
					item["P1999_2_16"] = new Guid(s);
				}
			}
			// The four page fields are cast to string, so a non-string value throws
			// InvalidCastException. Null or empty becomes DBNull.
			if (item.ContainsKey("P1999_2_426"))
			{
				string s = (string)item["P1999_2_426"];
				if (string.IsNullOrEmpty(s))
				{
					item["P1999_2_426"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1999_2_427"))
			{
				string s = (string)item["P1999_2_427"];
				if (string.IsNullOrEmpty(s))
				{
					item["P1999_2_427"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1999_2_428"))
			{
				string s = (string)item["P1999_2_428"];
				if (string.IsNullOrEmpty(s))
				{
					item["P1999_2_428"] = DBNull.Value;
				}
			}
			if (item.ContainsKey("P1999_2_429"))
			{
				string s = (string)item["P1999_2_429"];
				if (string.IsNullOrEmpty(s))
				{
					item["P1999_2_429"] = DBNull.Value;
				}
			}
			
			
			Dal.Add(item);
			// SmartUpdate runs only when P1999_2_428 was supplied, even if it was just set to
			// DBNull. It gets the Guid key instead of an inner id, as the parent walk does.
			if (item.ContainsKey("P1999_2_428"))
			{
				this.SmartUpdate(item["P1999_2_14"]);
			}
			return (Guid)item["P1999_2_14"];
		}

		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
			}

			// Applies the same parent and page-field conversions as Add, but generates no key.
			if (changes.ContainsKey("P1999_2_16"))
			{
				string s = changes["P1999_2_16"].ToString();
				if (s == string.Empty || s == Guid.Empty.ToString())
				{
					changes["P1999_2_16"] = DBNull.Value;
				}
				else
				{
					changes["P1999_2_16"] = new Guid(s);
				}
			}
			if (changes.ContainsKey("P1999_2_426"))
			{
				string s = (string)changes["P1999_2_426"];
				if (string.IsNullOrEmpty(s))
				{
					changes["P1999_2_426"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1999_2_427"))
			{
				string s = (string)changes["P1999_2_427"];
				if (string.IsNullOrEmpty(s))
				{
					changes["P1999_2_427"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1999_2_428"))
			{
				string s = (string)changes["P1999_2_428"];
				if (string.IsNullOrEmpty(s))
				{
					changes["P1999_2_428"] = DBNull.Value;
				}
			}
			if (changes.ContainsKey("P1999_2_429"))
			{
				string s = (string)changes["P1999_2_429"];
				if (string.IsNullOrEmpty(s))
				{
					changes["P1999_2_429"] = DBNull.Value;
				}
			}
			
			
			// SmartUpdate follows the write, so the values it reads, including a changed parent,
			// are the modified ones.
			Dal.Modify(id, changes);
			this.SmartUpdate(id);
		}

		public void Delete(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete", guid);
			}

			// SmartUpdate reads the record through Dal.Get, so it runs before Dal.Delete while the
			// record still exists.
			this.SmartUpdate(id);
			Dal.Delete(id);
		}

		public void Move(int from, int to)
		{
			// The rights check uses Guid.Empty instead of a record Guid, and afterwards only the
			// record at from is passed to SmartUpdate.
			if (CheckRight)
            {
				ValidateRight("Move", Guid.Empty);
			}

			Dal.Move(from, to);
			this.SmartUpdate(from);
		}

        public DataTable List(int page, int pageSize, string condition, string sort)
		{
			if (CheckRight)
            {
				ValidateRight("List", Guid.Empty);
			}
			
			
			
			
			return Dal.List(page, pageSize, condition, sort);
		}

		/// <summary>
		/// No rights check is made here, unlike List.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			return Dal.GetRecordCount(condition);
		}

		/// <summary>
		/// Reinterprets the base DalBase as this module's region interface; if DalBase is another
		/// type, every call through Dal throws InvalidCastException.
		/// </summary>
		private MusicModule.Dal.IRegion Dal
		{
			get
			{
				return (MusicModule.Dal.IRegion)DalBase;
			}
		}
	}
}
