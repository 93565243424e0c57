/*
 * Serves HTTP requests for title records. An Operation query value picks one of many actions: add,
 * modify, delete, flag toggles, reordering, listing and counter updates. Form values are copied
 * into dictionaries keyed by storage column names and passed to Add or Modify, which convert Guid
 * and date fields and stamp creator, updater and times from Manager.User and the clock. Batch
 * actions take a pipe-separated ID list and handle each id in turn. Get, List and the add, modify,
 * delete, flag and move methods check rights when CheckRight is set, but the counter methods go
 * straight to the DAL through the Dal property.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

#endregion

namespace QuanoRen.MusicModule.Bll
{
	/// <summary>
	/// Business object for title records. All storage goes through the Dal property, which
	/// reinterprets the base class's DalBase.
	/// </summary>
	public class Title : DbObjectBase, ITitle
	{
		public Title(
			int instanceID,
			string lang,
			bool checkRight,
			string database
			)
			:
			base(instanceID, lang, checkRight, database)
		{ }

        /// <summary>
        /// Only Add, List and the four Get counter operations set the result, and every other
        /// branch returns null. An unknown or missing Operation throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
		{
			object result = null;

			string operation = context.Request.QueryString["Operation"];
			if (operation == "Add")
			{
				DateTime now = System.DateTime.Now;

				// Only form fields that are present are copied. CreatorID, CreateTime, UpdatorID
				// and UpdateTime may be left out: Add fills the times from the clock, and the ids
				// from Manager.User when there is a user.
				Dictionary<string, object> item = new Dictionary<string, object>();

				string value = null;

				value = context.Request.Form["MusicID"];
				if(value != null)
				{
				    item["P1999_17_261"] = value;
				}
				
				value = context.Request.Form["Name"];
				if(value != null)
				{
				    item["P1999_17_260" + Lang] = value;
				}
				
				value = context.Request.Form["Content"];
				if(value != null)
				{
				    item["P1999_17_266"] = value;
				}
				
				value = context.Request.Form["CreatorID"];
				if(value != null)
				{
				    item["P1999_17_262"] = value;
				}
				
				value = context.Request.Form["CreateTime"];
				if(value != null)
				{
				    item["P1999_17_264"] = value;
				}
				
				value = context.Request.Form["UpdatorID"];
				if(value != null)
				{
				    item["P1999_17_263"] = value;
				}
				
				value = context.Request.Form["UpdateTime"];
				if(value != null)
				{
				    item["P1999_17_265"] = value;
				}
				
				value = context.Request.Form["HitCount"];
				if(value != null)
				{
				    item["P1999_17_267"] = value;
				}
				
				value = context.Request.Form["IsRecommended"];
				if(value != null)
				{
				    item["P1999_17_276"] = value;
				}
				
				value = context.Request.Form["IsHeld"];
				if(value != null)
				{
				    item["P1999_17_277"] = value;
				}
				
				value = context.Request.Form["IsChecked"];
				if(value != null)
				{
				    item["P1999_17_273"] = value;
				}
				
				value = context.Request.Form["IsDeleted"];
				if(value != null)
				{
				    item["P1999_17_274"] = value;
				}

				

				result = this.Add(item);
			}
			else
			if (operation == "Modify")
			{
				// Convert.ToInt32 returns 0 for a missing ID, so the change is then aimed at id 0.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				
				// Unlike Add, this change set never takes CreatorID, CreateTime, IsChecked or
				// IsDeleted from the form. The two flags are set instead by Check, UnCheck,
				// Recycle and Recover.
				Dictionary<string, object> changes = new Dictionary<string, object>();

				string value = null;

				value = context.Request.Form["MusicID"];
				if(value != null)
				{
				    changes["P1999_17_261"] = value;
				}
				
				value = context.Request.Form["Name"];
				if(value != null)
				{
				    changes["P1999_17_260" + Lang] = value;
				}
				
				value = context.Request.Form["Content"];
				if(value != null)
				{
				    changes["P1999_17_266"] = value;
				}
				
				value = context.Request.Form["UpdatorID"];
				if(value != null)
				{
				    changes["P1999_17_263"] = value;
				}
				
				value = context.Request.Form["UpdateTime"];
				if(value != null)
				{
				    changes["P1999_17_265"] = value;
				}
				
				value = context.Request.Form["HitCount"];
				if(value != null)
				{
				    changes["P1999_17_267"] = value;
				}
				
				value = context.Request.Form["IsRecommended"];
				if(value != null)
				{
				    changes["P1999_17_276"] = value;
				}
				
				value = context.Request.Form["IsHeld"];
				if(value != null)
				{
				    changes["P1999_17_277"] = value;
				}

				

				this.Modify(id, changes);
			}
			else
			if (operation == "Delete")
			{
				// ID holds one or more inner ids separated by '|', and empty pieces are skipped,
				// so "3|7|" deletes 3 and then 7. A missing ID makes Split throw, and an exception
				// on one id ends the loop before the later ones.
				string idstring = context.Request.QueryString["ID"];
				foreach (string idEach in idstring.Split('|'))
				{
					if (!string.IsNullOrEmpty(idEach))
					{
						this.Delete(Convert.ToInt32(idEach));
					}
				}
			}
			else
			if (operation == "Recycle")
			{
				// This and the batch actions below parse the ID list the same way and call their
				// method once per id, in list order.
				string idstring = context.Request.QueryString["ID"];
				foreach (string idEach in idstring.Split('|'))
				{
					if (!string.IsNullOrEmpty(idEach))
					{
						this.Recycle(Convert.ToInt32(idEach));
					}
				}
			}
			else
			if (operation == "Recover")
			{
				string idstring = context.Request.QueryString["ID"];
				foreach (string idEach in idstring.Split('|'))
				{
					if (!string.IsNullOrEmpty(idEach))
					{
						this.Recover(Convert.ToInt32(idEach));
					}
				}
			}
			else
			if (operation == "Check")
			{
				string idstring = context.Request.QueryString["ID"];
				foreach (string idEach in idstring.Split('|'))
				{
					if (!string.IsNullOrEmpty(idEach))
					{
						this.Check(Convert.ToInt32(idEach));
					}
				}
			}
			else
			if (operation == "UnCheck")
			{
				string idstring = context.Request.QueryString["ID"];
				foreach (string idEach in idstring.Split('|'))
				{
					if (!string.IsNullOrEmpty(idEach))
					{
						this.UnCheck(Convert.ToInt32(idEach));
					}
				}
			}
			else
			if (operation == "Recommend")
			{
				string idstring = context.Request.QueryString["ID"];
				foreach (string idEach in idstring.Split('|'))
				{
					if (!string.IsNullOrEmpty(idEach))
					{
						this.Recommend(Convert.ToInt32(idEach));
					}
				}
			}
			else
			if (operation == "UnRecommend")
			{
				string idstring = context.Request.QueryString["ID"];
				foreach (string idEach in idstring.Split('|'))
				{
					if (!string.IsNullOrEmpty(idEach))
					{
						this.UnRecommend(Convert.ToInt32(idEach));
					}
				}
			}
			else
			if (operation == "Hold")
			{
				string idstring = context.Request.QueryString["ID"];
				foreach (string idEach in idstring.Split('|'))
				{
					if (!string.IsNullOrEmpty(idEach))
					{
						this.Hold(Convert.ToInt32(idEach));
					}
				}
			}
			else
			if (operation == "UnHold")
			{
				string idstring = context.Request.QueryString["ID"];
				foreach (string idEach in idstring.Split('|'))
				{
					if (!string.IsNullOrEmpty(idEach))
					{
						this.UnHold(Convert.ToInt32(idEach));
					}
				}
			}
			else
			if (operation == "MoveRecommend")
			{
                // From and To go to Dal.MoveRecommend as given, and a missing value becomes 0.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveRecommend(from, to);
			}
			else
			if (operation == "MoveHold")
			{
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveHold(from, to);
			}
			else
			if (operation == "List")
			{
				// -1 is passed on when Page or PageSize is absent; non-numeric text throws
				// FormatException.
				string value = null;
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
			if (operation == "IncrementHitCount")
			{
				// The counter operations take ID as a single inner id, not as a '|' list.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				IncrementHitCount(id);
			}
			else
			if (operation == "IncrementUp")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				IncrementUp(id);
			}
			else
			if (operation == "IncrementDown")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				IncrementDown(id);
			}
			else
			if (operation == "IncrementError")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				IncrementError(id);
			}
			else
			if (operation == "GetHitCount")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				result = GetHitCount(id);
			}
			else
			if (operation == "GetUp")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				result = GetUp(id);
			}
			else
			if (operation == "GetDown")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				result = GetDown(id);
			}
			else
			if (operation == "GetError")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				result = GetError(id);
			}
			else
			{
				throw new Exception("lang_header_param");
			}

			return result;
		}

		public int GetInnerIDFromGuid(Guid guid)
		{
			
			
			return Dal.GetInnerIDFromGuid(guid);
		}

		/// <summary>
		/// Maps an inner id to its Guid with no rights check. The rights-checked methods below use
		/// this mapping to validate against a specific record.
		/// </summary>
		public Guid GetGuidFromInnerID(object id)
		{
			
			
			return Dal.GetGuidFromInnerID(id);
		}

		/// <summary>
		/// With CheckRight set, the id is mapped to its Guid first so the rights check applies to
		/// that record.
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
		/// Fills in and converts fields in place on the caller's dictionary, stores it, and returns
		/// the record's Guid from P1999_17_258.
		/// </summary>
		public Guid Add(Dictionary<string, object> item)
		{
			if (CheckRight)
            {
				ValidateRight("Add", Guid.Empty);
			}

			// A missing or empty key gets a fresh Guid, and other non-Guid values are parsed,
			// which throws for malformed text.
			if (!item.ContainsKey("P1999_17_258") || item["P1999_17_258"].ToString() == string.Empty)
			{
				item["P1999_17_258"] = System.Guid.NewGuid();
			}
			else
			if (!(item["P1999_17_258"] is Guid))
			{
				item["P1999_17_258"] = new Guid(item["P1999_17_258"].ToString());
			}
			// A MusicID given as empty text or as Guid.Empty's text is stored as DBNull; any other
			// value must parse as a Guid.
			if (item.ContainsKey("P1999_17_261"))
			{
				string s = item["P1999_17_261"].ToString();
				if (s == string.Empty || s == Guid.Empty.ToString())
				{
					item["P1999_17_261"] = DBNull.Value;
				}
				else
				{
					item["P1999_17_261"] = new Guid(s);
				}
			}

			// A supplied creator or updater must parse as a Guid. Otherwise the current user's ID
			// is used, and with no user the key stays absent.
			Dictionary<string, string> user = Manager.User;
			if (item.ContainsKey("P1999_17_262"))
			{
				item["P1999_17_262"] = new Guid(item["P1999_17_262"].ToString());
			}
			else
			if(user != null)
			{
				item["P1999_17_262"] = new Guid(user["ID"]);
			}

			// A missing or empty CreateTime becomes DateTime.Now, which is local time. A supplied
			// value goes through Convert.ToDateTime, which parses text with the current culture.
			if (item.ContainsKey("P1999_17_264") && item["P1999_17_264"].ToString() != string.Empty)
			{
				item["P1999_17_264"] = Convert.ToDateTime(item["P1999_17_264"]);
			}
			else
			{
				item["P1999_17_264"] = System.DateTime.Now;
			}

			if (item.ContainsKey("P1999_17_263"))
			{
				item["P1999_17_263"] = new Guid(item["P1999_17_263"].ToString());
			}
			else
			if(user != null)
			{
				item["P1999_17_263"] = new Guid(user["ID"]);
			}

			// UpdateTime is converted whenever present and set to the current time otherwise, so a
			// new record always gets both times.
			if (item.ContainsKey("P1999_17_265"))
			{
				item["P1999_17_265"] = Convert.ToDateTime(item["P1999_17_265"]);
			}
			else
			{
				item["P1999_17_265"] = System.DateTime.Now;
			}
			
			
			Dal.Add(item);
			return (Guid)item["P1999_17_258"];
		}

		/// <summary>
		/// Every call restamps the updater and update time, using a supplied value or else the
		/// current user and DateTime.Now. With neither a supplied updater nor a user, the updater
		/// is written as DBNull, where Add would leave it out.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
			}

			if (changes.ContainsKey("P1999_17_261"))
			{
				string s = changes["P1999_17_261"].ToString();
				if (s == string.Empty || s == Guid.Empty.ToString())
				{
					changes["P1999_17_261"] = DBNull.Value;
				}
				else
				{
					changes["P1999_17_261"] = new Guid(s);
				}
			}

			Dictionary<string, string> user = Manager.User;
			if (changes.ContainsKey("P1999_17_263"))
			{
				changes["P1999_17_263"] = new Guid(changes["P1999_17_263"].ToString());
			}
			else
			if (user != null)
			{
				changes["P1999_17_263"] = new Guid(user["ID"]);
			}
			else
			{
				changes["P1999_17_263"] = DBNull.Value;
			}

			if (changes.ContainsKey("P1999_17_265"))
			{
				changes["P1999_17_265"] = Convert.ToDateTime(changes["P1999_17_265"]);
			}
			else
			{
				changes["P1999_17_265"] = System.DateTime.Now;
			}
			
			Dal.Modify(id, changes);
		}

		public void Delete(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete", guid);
			}

			Dal.Delete(id);
		}

		/// <summary>
		/// Writes only the P1999_17_274 flag, and calls Dal.Modify directly, so unlike Modify it
		/// does not restamp the updater or update time. Recover, Check, UnCheck, Recommend,
		/// UnRecommend, Hold and UnHold each follow the same pattern with their own column and
		/// value.
		/// </summary>
		public void Recycle(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recycle", guid);
			}

			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1999_17_274"] = true;
			Dal.Modify(id, changes);
		}

		/// <summary>
		/// Sets P1999_17_274 back to false, undoing Recycle.
		/// </summary>
		public void Recover(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recover", guid);
			}

			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1999_17_274"] = false;
			Dal.Modify(id, changes);
		}

		/// <summary>
		/// P1999_17_273 is the column ExecuteService fills from IsChecked.
		/// </summary>
		public void Check(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Check", guid);
			}

			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1999_17_273"] = true;
			Dal.Modify(id, changes);
		}

		public void UnCheck(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("UnCheck", guid);
			}

			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1999_17_273"] = false;
			Dal.Modify(id, changes);
		}

		/// <summary>
		/// P1999_17_276 is the column ExecuteService fills from IsRecommended.
		/// </summary>
		public void Recommend(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recommend", guid);
			}

			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1999_17_276"] = true;
			Dal.Modify(id, changes);
		}

		public void UnRecommend(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("UnRecommend", guid);
			}

			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1999_17_276"] = false;
			Dal.Modify(id, changes);
		}

		/// <summary>
		/// P1999_17_277 is the column ExecuteService fills from IsHeld.
		/// </summary>
		public void Hold(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Hold", guid);
			}

			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1999_17_277"] = true;
			Dal.Modify(id, changes);
		}

		public void UnHold(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("UnHold", guid);
			}

			Dictionary<string, object> changes = new Dictionary<string, object>();
			changes["P1999_17_277"] = false;
			Dal.Modify(id, changes);
		}

		/// <summary>
		/// Rights are checked against Guid.Empty, not against either record being moved.
		/// </summary>
		public void MoveRecommend(int from, int to)
		{
			if (CheckRight)
            {
				ValidateRight("MoveRecommend", Guid.Empty);
			}

			Dal.MoveRecommend(from, to);
		}
        /// <summary>
        /// Same rights pattern as MoveRecommend, but the ordering change goes to Dal.MoveHold.
        /// </summary>
        public void MoveHold(int from, int to)
		{
			if (CheckRight)
            {
				ValidateRight("MoveHold", Guid.Empty);
			}

			Dal.MoveHold(from, to);
		}

        /// <summary>
        /// When ExecuteService found no Page or PageSize, the -1 values pass through unchanged to
        /// the DAL.
        /// </summary>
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
        /// Counter updates and reads go straight to the DAL, with no rights check even when
        /// CheckRight is set.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Dal.IncrementHitCount(id);
        }

        public void IncrementUp(int id)
        {
            Dal.IncrementUp(id);
        }

        public void IncrementDown(int id)
        {
            Dal.IncrementDown(id);
        }

        public void IncrementError(int id)
        {
            Dal.IncrementError(id);
        }

        /// <summary>
        /// Returns the DAL's value as given; ExecuteService puts it in the response as the result.
        /// </summary>
        public int GetHitCount(int id)
        {
            return Dal.GetHitCount(id);
        }

        public int GetUp(int id)
        {
            return Dal.GetUp(id);
        }

        public int GetDown(int id)
        {
            return Dal.GetDown(id);
        }

        public int GetError(int id)
        {
            return Dal.GetError(id);
        }

		/// <summary>
		/// Reinterprets DalBase as this module's title interface; if DalBase is another type, every
		/// call through Dal throws InvalidCastException.
		/// </summary>
		private MusicModule.Dal.ITitle Dal
		{
			get
			{
				return (MusicModule.Dal.ITitle)DalBase;
			}
		}
	}
}
