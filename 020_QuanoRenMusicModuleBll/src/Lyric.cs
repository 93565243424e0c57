/*
 * Exposes lyric records over HTTP and applies business rules before handing work to a data-access
 * object. ExecuteService reads the Operation query-string value, collects fields from the form or
 * query string, and calls the matching public method. When CheckRight is set, record-level methods
 * first turn the numeric inner ID into its Guid and pass it to ValidateRight. Add and Modify also
 * convert and default values before they delegate. Form field names are translated into the
 * storage keys the data layer expects, and the name key carries the Lang suffix. Flag operations
 * such as Recycle or Hold write one boolean key through Dal.Modify, and the counter methods call
 * the Dal property directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.Bll
{
	public partial class Lyric:DbObjectBase,ILyric
	{
		/// <summary>
		/// All four arguments go unchanged to DbObjectBase, which supplies Lang, CheckRight,
		/// Manager and DalBase to the methods below.
		/// </summary>
		public Lyric(int instanceID, string lang, bool checkRight, string database)
			: base(instanceID, lang, checkRight, database)
		{
		}

		/// <summary>
		/// Dispatches one request to one operation and returns its result, or null for operations
		/// that produce none. IDs, From and To go through Convert.ToInt32: a missing value becomes
		/// 0 and a non-numeric value throws FormatException.
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object retValue = null;

			// The comparisons below are exact and case-sensitive, so "add" falls through to the
			// final exception just like an unknown value.
			string op = context.Request.QueryString["Operation"];
			if (op == "Add")
			{
				// Only form fields that are actually posted become entries, so Add can tell an
				// absent field from an empty one and apply its own defaults.
				Dictionary<string, object> items = new Dictionary<string, object>();
				string formItem = null;
				formItem = context.Request.Form["MusicID"];
				if (formItem != null)
				{
					items["P1999_16_242"] = formItem;
				}
				formItem = context.Request.Form["Name"];
				if (formItem != null)
				{
					// The name is stored per language: the key is the base key followed by the
					// current Lang, so each language writes its own column key.
					items["P1999_16_244"+this.Lang] = formItem;
				}
				formItem = context.Request.Form["Content"];
				if (formItem != null)
				{
					items["P1999_16_243"] = formItem;
				}
				formItem = context.Request.Form["CreatorID"];
				if (formItem != null)
				{
					items["P1999_16_238"] = formItem;
				}
				formItem = context.Request.Form["CreateTime"];
				if (formItem != null)
				{
					items["P1999_16_240"] = formItem;
				}
				formItem = context.Request.Form["UpdatorID"];
				if (formItem != null)
				{
					items["P1999_16_239"] = formItem;
				}
				formItem = context.Request.Form["UpdateTime"];
				if (formItem != null)
				{
					items["P1999_16_241"] = formItem;
				}
				formItem = context.Request.Form["HitCount"];
				if (formItem != null)
				{
					items["P1999_16_245"] = formItem;
				}
				formItem = context.Request.Form["IsRecommended"];
				if (formItem != null)
				{
					items["P1999_16_253"] = formItem;
				}
				formItem = context.Request.Form["IsHeld"];
				if (formItem != null)
				{
					items["P1999_16_254"] = formItem;
				}
				formItem = context.Request.Form["IsChecked"];
				if (formItem != null)
				{
					items["P1999_16_251"] = formItem;
				}
				formItem = context.Request.Form["IsDeleted"];
				if (formItem != null)
				{
					items["P1999_16_252"] = formItem;
				}
				// Add returns the new record's Guid, which becomes the response value.
				retValue = this.Add(items);
			}
			else if (op == "Modify")
			{
				// The ID here is the numeric inner ID, not the Guid that Add returns.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				// This set is narrower than Add's. CreatorID, CreateTime, IsChecked and IsDeleted
				// are not read, so those values change only through Add or the flag operations.
				Dictionary<string, object> changes = new Dictionary<string, object>();
				string formItem = null;
				formItem = context.Request.Form["MusicID"];
				if (formItem != null)
				{
					changes["P1999_16_242"] = formItem;
				}
				formItem = context.Request.Form["Name"];
				if (formItem != null)
				{
					changes["P1999_16_244"+this.Lang] = formItem;
				}
				formItem = context.Request.Form["Content"];
				if (formItem != null)
				{
					changes["P1999_16_243"] = formItem;
				}
				formItem = context.Request.Form["UpdatorID"];
				if (formItem != null)
				{
					changes["P1999_16_239"] = formItem;
				}
				formItem = context.Request.Form["UpdateTime"];
				if (formItem != null)
				{
					changes["P1999_16_241"] = formItem;
				}
				formItem = context.Request.Form["HitCount"];
				if (formItem != null)
				{
					changes["P1999_16_245"] = formItem;
				}
				formItem = context.Request.Form["IsRecommended"];
				if (formItem != null)
				{
					changes["P1999_16_253"] = formItem;
				}
				formItem = context.Request.Form["IsHeld"];
				if (formItem != null)
				{
					changes["P1999_16_254"] = formItem;
				}
				// Modify returns nothing, so retValue stays null for this operation.
				this.Modify(id, changes);
			}
			else if (op == "Delete")
			{
				string ids = context.Request.QueryString["ID"];
				// IDs arrive as one pipe-separated list such as "3|7|", giving "3", "7" and "". If
				// the ID parameter is absent, ids is null and Split throws NullReferenceException.
				string[] idArray = ids.Split('|');
				for (int i = 0; i < idArray.Length; i++)
				{
					// Empty segments from a leading, trailing or doubled pipe are skipped. Each
					// remaining ID is handled in its own call, so a failure part-way leaves the
					// earlier IDs already processed.
					if (!string.IsNullOrEmpty(idArray[i])) this.Delete(Convert.ToInt32(idArray[i]));
				}
			}
			else if (op == "Recycle")
			{
				string ids = context.Request.QueryString["ID"];
				string[] idArray = ids.Split('|');
				for (int i = 0; i < idArray.Length; i++)
				{
					if (!string.IsNullOrEmpty(idArray[i])) this.Recycle(Convert.ToInt32(idArray[i]));
				}
			}
			else if (op == "Recover")
			{
				string ids = context.Request.QueryString["ID"];
				string[] idArray = ids.Split('|');
				for (int i = 0; i < idArray.Length; i++)
				{
					if (!string.IsNullOrEmpty(idArray[i])) this.Recover(Convert.ToInt32(idArray[i]));
				}
			}
			else if (op == "Check")
			{
				string ids = context.Request.QueryString["ID"];
				string[] idArray = ids.Split('|');
				for (int i = 0; i < idArray.Length; i++)
				{
					if (!string.IsNullOrEmpty(idArray[i])) this.Check(Convert.ToInt32(idArray[i]));
				}
			}
			else if (op == "UnCheck")
			{
				string ids = context.Request.QueryString["ID"];
				string[] idArray = ids.Split('|');
				for (int i = 0; i < idArray.Length; i++)
				{
					if (!string.IsNullOrEmpty(idArray[i])) this.UnCheck(Convert.ToInt32(idArray[i]));
				}
			}
			else if (op == "Recommend")
			{
				string ids = context.Request.QueryString["ID"];
				string[] idArray = ids.Split('|');
				for (int i = 0; i < idArray.Length; i++)
				{
					if (!string.IsNullOrEmpty(idArray[i])) this.Recommend(Convert.ToInt32(idArray[i]));
				}
			}
			else if (op == "UnRecommend")
			{
				string ids = context.Request.QueryString["ID"];
				string[] idArray = ids.Split('|');
				for (int i = 0; i < idArray.Length; i++)
				{
					if (!string.IsNullOrEmpty(idArray[i])) this.UnRecommend(Convert.ToInt32(idArray[i]));
				}
			}
			else if (op == "Hold")
			{
				string ids = context.Request.QueryString["ID"];
				string[] idArray = ids.Split('|');
				for (int i = 0; i < idArray.Length; i++)
				{
					if (!string.IsNullOrEmpty(idArray[i])) this.Hold(Convert.ToInt32(idArray[i]));
				}
			}
			else if (op == "UnHold")
			{
				string ids = context.Request.QueryString["ID"];
				string[] idArray = ids.Split('|');
				for (int i = 0; i < idArray.Length; i++)
				{
					if (!string.IsNullOrEmpty(idArray[i])) this.UnHold(Convert.ToInt32(idArray[i]));
				}
			}
			else if (op == "MoveRecommend")
			{
			// From and To are passed as integers to the data layer's reordering of recommended
			// records.
			int from = Convert.ToInt32(context.Request.QueryString["From"]);
			int to = Convert.ToInt32(context.Request.QueryString["To"]);
			this.MoveRecommend(from, to);
			}
			else if (op == "MoveHold")
			{
			int from = Convert.ToInt32(context.Request.QueryString["From"]);
			int to = Convert.ToInt32(context.Request.QueryString["To"]);
			this.MoveHold(from, to);
			}
			else if (op == "List")
			{
				string param = null;
				// -1 marks a Page or PageSize that was not supplied, and it is passed on as-is.
				int page = -1;
				param = context.Request.QueryString["Page"];
				if (param != null)
				{
					page = Convert.ToInt32(param);
				}
				int pageSize = -1;
				param = context.Request.QueryString["PageSize"];
				if (param != null)
				{
					pageSize = Convert.ToInt32(param);
				}
				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];

				// Condition and Sort are raw query-string text, null when absent, and go unchanged
				// through List to the data layer.
				retValue = this.List(page, pageSize, condition, sort);
			}
			else if (op == "IncrementHitCount")
			{
			// The counter and getter branches below use one numeric ID each and call methods that
			// do no right check.
			int id = Convert.ToInt32(context.Request.QueryString["ID"]);
			this.IncrementHitCount(id);
			}
			else if (op == "IncrementUp")
			{
			int id = Convert.ToInt32(context.Request.QueryString["ID"]);
			this.IncrementUp(id);
			}
			else if (op == "IncrementDown")
			{
			int id = Convert.ToInt32(context.Request.QueryString["ID"]);
			this.IncrementDown(id);
			}
			else if (op == "IncrementError")
			{
			int id = Convert.ToInt32(context.Request.QueryString["ID"]);
			this.IncrementError(id);
			}
			else if (op == "GetHitCount")
			{
			int id = Convert.ToInt32(context.Request.QueryString["ID"]);
			retValue = this.GetHitCount(id);
			}
			else if (op == "GetUp")
			{
			int id = Convert.ToInt32(context.Request.QueryString["ID"]);
			retValue = this.GetUp(id);
			}
			else if (op == "GetDown")
			{
			int id = Convert.ToInt32(context.Request.QueryString["ID"]);
			retValue = this.GetDown(id);
			}
			else if (op == "GetError")
			{
			int id = Convert.ToInt32(context.Request.QueryString["ID"]);
			retValue = this.GetError(id);
			}
			else
			{
				// Unknown operations end here. The message is a fixed key string, not readable
				// text.
				throw new Exception("lang_header_param");
			}

			// Null for every operation except Add, List and the four getters.
			return retValue;
		}
		#region Common Methods

		/// <summary>
		/// Converts between the two identities a record has: the numeric inner ID used by most
		/// methods and the Guid used for rights checks and returned by Add.
		/// </summary>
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
			// Record-level checks need the record's Guid, so the inner ID is looked up first. That
			// adds one data-layer call before the real work.
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Get", guid);
			}
			return this.Dal.Get(id);
		}

		/// <summary>
		/// Fills defaults into the caller's dictionary in place, so the caller sees the converted
		/// values afterwards, then inserts the record and returns its Guid key. The rights check
		/// uses Guid.Empty because no record exists yet.
		/// </summary>
		public Guid Add(Dictionary<string, object> item)
		{
			if (this.CheckRight)
			{
				this.ValidateRight("Add", Guid.Empty);
			}
			// A missing or empty Guid key gets a fresh Guid. A string value is parsed, and an
			// unparsable one throws FormatException before anything is written.
			if (!item.ContainsKey("P1999_16_236") || (item["P1999_16_236"].ToString() == string.Empty))
			{
				item["P1999_16_236"] = Guid.NewGuid();
			}
			else if (!(item["P1999_16_236"] is Guid))
			{
				item["P1999_16_236"] = new Guid(item["P1999_16_236"].ToString());
			}
			if (item.ContainsKey("P1999_16_242"))
			{
				string param = item["P1999_16_242"].ToString();
				// An empty string or the empty Guid's text both mean "no music", stored as DBNull.
				// Any other text must parse as a Guid.
				if ((param == string.Empty) || (param == Guid.Empty.ToString()))
				{
					item["P1999_16_242"] = DBNull.Value;
				}
				else
				{
					item["P1999_16_242"] = new Guid(param);
				}
			}
			// Manager.User is read once and used for both creator and updater. If it is null and
			// no ID was supplied, those keys stay unset.
			Dictionary<string, string> user = this.Manager.User;
			// A supplied creator always wins over the signed-in user and must be Guid text.
			if (item.ContainsKey("P1999_16_238")) 
			{
				item["P1999_16_238"] = new Guid(item["P1999_16_238"].ToString()); 
			}
			else if (user != null)
			{
				item["P1999_16_238"] = new Guid(user["ID"]); 
			}
			// An empty creation time is treated like a missing one and replaced with the current
			// local time.
			if (item.ContainsKey("P1999_16_240") && item["P1999_16_240"].ToString() != string.Empty)
			{
				item["P1999_16_240"] = Convert.ToDateTime(item["P1999_16_240"]);
			}
			else
			{
				item["P1999_16_240"] = DateTime.Now;
			}
			if (item.ContainsKey("P1999_16_239")) 
			{
				item["P1999_16_239"] = new Guid(item["P1999_16_239"].ToString()); 
			}
			else if (user != null)
			{
				item["P1999_16_239"] = new Guid(user["ID"]); 
			}
			// Unlike the creation time, an empty string is not replaced here. It goes straight to
			// Convert.ToDateTime.
			if (item.ContainsKey("P1999_16_241"))
			{
				item["P1999_16_241"] = Convert.ToDateTime(item["P1999_16_241"]);
			}
			else
			{
				item["P1999_16_241"] = DateTime.Now;
			}
			this.Dal.Add(item);
			// The cast holds because every branch above leaves a Guid under this key.
			return (Guid)item["P1999_16_236"];
		}

		/// <summary>
		/// Converts and stamps the changes in place before updating. Every call sets an updater key
		/// and an update time, so even a change with one field refreshes them.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Modify", guid);
			}
			if (changes.ContainsKey("P1999_16_242"))
			{
				string param = changes["P1999_16_242"].ToString();
				if ((param == string.Empty) || (param == Guid.Empty.ToString()))
				{
					changes["P1999_16_242"] = DBNull.Value;
				}
				else
				{
					changes["P1999_16_242"] = new Guid(param);
				}
			}
			Dictionary<string, string> user = this.Manager.User;
			if (changes.ContainsKey("P1999_16_239")) 
			{
				changes["P1999_16_239"] = new Guid(changes["P1999_16_239"].ToString()); 
			}
			else if (user != null) 
			{ 
				changes["P1999_16_239"] = new Guid(user["ID"]); 
			} 
			else 
			{
				// With no supplied updater and no signed-in user, the updater is explicitly
				// cleared to DBNull rather than left untouched.
				changes["P1999_16_239"] = DBNull.Value; 
			}
			// An absent update time becomes now. A supplied one must parse as a date.
			if (changes.ContainsKey("P1999_16_241")) 
			{ 
				changes["P1999_16_241"] = Convert.ToDateTime(changes["P1999_16_241"]); 
			} 
			else 
			{ 
				changes["P1999_16_241"] = DateTime.Now;
			}
			this.Dal.Modify(id, changes);
		}

		/// <summary>
		/// Removes the record through the data layer. Recycle, by contrast, only sets the deleted
		/// flag and keeps the row.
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

		public void Recycle(int id)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Recycle", guid);
			}
			// This flag methods call Dal.Modify directly, not this.Modify, so they set only the
			// one flag and leave the updater and update time unchanged. The same holds for
			// Recover, Check, UnCheck, Recommend, UnRecommend, Hold and UnHold.
			Dictionary<string, object> item = new Dictionary<string, object>();
			item["P1999_16_252"] = true;
			this.Dal.Modify(id, item);
		}

		public void Recover(int id)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Recover", guid);
			}
			Dictionary<string, object> item = new Dictionary<string, object>();
			item["P1999_16_252"] = false;
			this.Dal.Modify(id, item);
		}

		public void Check(int id)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Check", guid);
			}
			Dictionary<string, object> item = new Dictionary<string, object>();
			item["P1999_16_251"] = true;
			this.Dal.Modify(id, item);
		}

		public void UnCheck(int id)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("UnCheck", guid);
			}
			Dictionary<string, object> item = new Dictionary<string, object>();
			item["P1999_16_251"] = false;
			this.Dal.Modify(id, item);
		}

		public void Recommend(int id)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Recommend", guid);
			}
			Dictionary<string, object> item = new Dictionary<string, object>();
			item["P1999_16_253"] = true;
			this.Dal.Modify(id, item);
		}

		public void UnRecommend(int id)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("UnRecommend", guid);
			}
			Dictionary<string, object> item = new Dictionary<string, object>();
			item["P1999_16_253"] = false;
			this.Dal.Modify(id, item);
		}

		public void Hold(int id)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("Hold", guid);
			}
			Dictionary<string, object> item = new Dictionary<string, object>();
			item["P1999_16_254"] = true;
			this.Dal.Modify(id, item);
		}

		public void UnHold(int id)
		{
			if (this.CheckRight)
			{
				Guid guid = this.Dal.GetGuidFromInnerID(id);
				this.ValidateRight("UnHold", guid);
			}
			Dictionary<string, object> item = new Dictionary<string, object>();
			item["P1999_16_254"] = false;
			this.Dal.Modify(id, item);
		}

		public void MoveRecommend(int from, int to)
		{
			if (this.CheckRight)
			{
				// Reordering spans several records, so the right is checked against Guid.Empty
				// rather than a single record's Guid.
				this.ValidateRight("MoveRecommend", Guid.Empty);
			}
			this.Dal.MoveRecommend(from, to);
		}

		public void MoveHold(int from, int to)
		{
			if (this.CheckRight)
			{
				this.ValidateRight("MoveHold", Guid.Empty);
			}
			this.Dal.MoveHold(from, to);
		}

		/// <summary>
		/// Returns one page as a DataTable. The arguments pass unchanged to the data layer after an
		/// optional collection-level rights check.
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
		/// Counts matching records with no rights check, even when CheckRight is set.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			return this.Dal.GetRecordCount(condition);
		}
		#endregion
		#region Extends Methods

		/// <summary>
		/// The counter methods below delegate straight to the data layer and never consult
		/// CheckRight.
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
		#endregion
		private QuanoRen.MusicModule.Dal.ILyric Dal
		{
		
			// DalBase comes from the base class. This cast throws InvalidCastException on every
			// access if the object it holds does not implement the lyric data interface.
			get { return (QuanoRen.MusicModule.Dal.ILyric)this.DalBase; }
		}
	}
}
