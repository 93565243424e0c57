/*
 * Handles video comment requests over HTTP. ExecuteService reads the Operation query value and
 * dispatches to Add, Modify, Delete, Check, UnCheck or List. When CheckRight is set, each of these
 * validates a right before calling the data layer through Dal. Form fields are copied into
 * dictionaries keyed by column names, and Add and Modify convert those strings to Guid, DateTime
 * or DBNull before passing them on. For an existing row, the right is checked against the Guid
 * that GetGuidFromInnerID resolves from its integer ID.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using QuanoRen;
using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.Bll
{
	public class VideoComment : DbObjectBase, IVideoComment 
	{
		/// <summary>
		/// Casts the inherited DalBase to the video-comment data interface; every data call below
		/// goes through it and then casts again to IDalBase.
		/// </summary>
		private QuanoRen.VideoModule.Dal.IVideoComment Dal
		{
			get
			{
				return ((QuanoRen.VideoModule.Dal.IVideoComment)this.DalBase);
			}
		}
		
		public VideoComment(int instanceID,string lang, bool checkRight, string database)
			: base(instanceID,lang, checkRight, database)
        {
			}
			

		public override object ExecuteService(HttpContext context)
		{
			object result = null;
			// Operation selects the branch; a missing or unmatched value reaches the exception at
			// the end.
			string operation = context.Request.QueryString["Operation"];
			if (operation == "Add")
			{
				System.Collections.Generic.Dictionary<string,object> item = new Dictionary<string,object>();
				string temp = null;
				// VideoID is stored even when it is null; Add later converts it to a Guid.
				item["P1989_18_253"] = context.Request.Form["VideoID"];
				temp = context.Request.Form["ToID"];
				if (temp != null)
				{
					item["P1989_18_254"] = temp;
				}
				temp = context.Request.Form["Content"];
				if (temp != null)
				{
					item["P1989_18_255"] = temp;
				}
				temp = context.Request.Form["IsChecked"];
				if (temp != null)
				{
					// An IsChecked value other than "false" (in any case), "0" or empty needs the
					// Check right. There is no row yet on Add, so Guid.Empty is passed.
					if (CheckRight && !temp.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase) && temp != "0" && temp != "")
					{
						ValidateRight("Check", Guid.Empty);
					}
					item["P1989_18_262"] = temp;
				}
				temp = context.Request.Form["Creator"];
				if (temp != null)
				{
					item["P1989_18_256"] = temp;
				}
				temp = context.Request.Form["CreatorID"];
				if (temp != null)
				{
					item["P1989_18_257"] = temp;
				}
				// When Manager.User is set, its Name and ID replace any Creator and CreatorID
				// posted in the form.
				Dictionary<string,string> creator = Manager.User;
				if (creator != null)
				{
					item["P1989_18_256"] = creator["Name"];
					item["P1989_18_257"] = creator["ID"];
				}
				// For Add, the result returned to the caller is the new row's Guid.
				result = this.Add(item);
			}
			else if (operation == "Modify")
			{
				// Modify returns nothing, so result stays null for this branch.
				int id = System.Convert.ToInt32(context.Request.QueryString["ID"]);
				System.Collections.Generic.Dictionary<string,object> item = new Dictionary<string,object>();
				string temp = null;
				temp = context.Request.Form["ToID"];
				if (temp != null)
				{
					item["P1989_18_254"] = temp;
				}
				temp = context.Request.Form["Content"];
				if (temp != null)
				{
					item["P1989_18_255"] = temp;
				}
				temp = context.Request.Form["IsChecked"];
				if (temp != null)
				{
					if (CheckRight && !temp.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase) && temp != "0" && temp != "")
					{
						// Here the Check right is validated against the Guid of the row being
						// changed.
						ValidateRight("Check", ((IDalBase)this.Dal).GetGuidFromInnerID(id));
					}
					item["P1989_18_262"] = temp;
				}
				temp = context.Request.Form["UpdateTime"];
				if (temp != null)
				{
					item["P1989_18_261"] = temp;
				}
				this.Modify(id, item );
			}
			else if (operation == "Delete")
			{
				string itemid = context.Request.QueryString["ID"];
				// ID holds pipe-separated integer IDs, so "3|7|" deletes rows 3 and 7. The empty
				// piece after the trailing pipe is skipped.
				string[] itemids = itemid.Split('|');
				for (int i = 0, l = itemids.Length; i < l; i++)
				{
					if (!string.IsNullOrEmpty(itemids[i]))
						this.Delete(System.Convert.ToInt32(itemids[i]));
				}
			}
			else if (operation == "Check")
			{
				string itemids = context.Request.QueryString["ID"];
				string[] IDGroup = itemids.Split('|');
				for (int i = 0; i < IDGroup.Length; i++)
				{
					if (!string.IsNullOrEmpty(IDGroup[i]))
						this.Check(System.Convert.ToInt32(IDGroup[i]));
				}
			}
			else if (operation == "UnCheck")
			{
				string itemids = context.Request.QueryString["ID"];
				string[] IDGroup = itemids.Split('|');
				for (int i = 0; i < IDGroup.Length; i++)
				{
					if (!string.IsNullOrEmpty(IDGroup[i]))
						this.UnCheck(System.Convert.ToInt32(IDGroup[i]));
				}
			}
			else if (operation == "List")
			{
				string temp = null;
				// When Page or PageSize is absent, -1 is passed on to List.
				int page = -1;
				temp = context.Request.QueryString["Page"];
				if (temp != null) { page = System.Convert.ToInt32(temp); }
				int pageSize = -1;
				temp = context.Request.QueryString["PageSize"];
				if (temp != null) { pageSize = System.Convert.ToInt32(temp); }
				string condition = context.Request.QueryString["Condition"];
				string sort = context.Request.QueryString["Sort"];
				result = this.List(page, pageSize, condition, sort );
			}
			else
			{
				throw new System.Exception("lang_header_param");
			}
			return result;
		}
				
				
		/// <summary>
		/// Both ID lookups go straight to the data layer with no right check.
		/// </summary>
		public System.Int32 GetInnerIDFromGuid(Guid guid)
		{
			return ((IDalBase)this.Dal).GetInnerIDFromGuid(guid);
		}

		public Guid GetGuidFromInnerID(object id)
		{
			return ((IDalBase)this.Dal).GetGuidFromInnerID(id);
		}
		
		public System.Collections.Generic.Dictionary<string,object> Get(object id)
		{
			// The row's Guid is resolved first, so the Get right is checked for that specific row.
			if (CheckRight)
			{
				Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
				ValidateRight("Get", guid);			}
			return ((IDalBase)this.Dal).Get(id);
		}

		public Guid Add(System.Collections.Generic.Dictionary<string,object> item)
		{
			if (CheckRight)
			{
				ValidateRight("Add", Guid.Empty);
			}
			// A P1989_18_251 supplied by the caller is parsed as a Guid; otherwise a new one is
			// generated. Either way, that value is what Add returns.
			if (item.ContainsKey("P1989_18_251"))
			{
				item["P1989_18_251"] = new Guid(item["P1989_18_251"].ToString());
			}
			else
			{
				item["P1989_18_251"] = Guid.NewGuid();
			}
			// P1989_18_253 must be present. A value that is already a Guid is kept, and anything
			// else is parsed from its string.
			if (!(item["P1989_18_253"] is Guid))
			{
				item["P1989_18_253"] = new Guid(item["P1989_18_253"].ToString());
			}
			if (item.ContainsKey("P1989_18_254"))
			{
				string temp = item["P1989_18_254"].ToString();
				// Empty text and the Guid.Empty string both become DBNull; any other value must
				// parse as a Guid.
				if (temp == string.Empty || temp == Guid.Empty.ToString())
					item["P1989_18_254"] = DBNull.Value;
				else
					item["P1989_18_254"] = new Guid(temp);
			}
			if (item.ContainsKey("P1989_18_257"))
			{
				item["P1989_18_257"] = new Guid(item["P1989_18_257"].ToString());
			}
			// When P1989_18_258 and P1989_18_261 are missing, they default to the current local
			// time, so a new row gets both timestamps.
			if (item.ContainsKey("P1989_18_258"))
			{
				item["P1989_18_258"] = Convert.ToDateTime(item["P1989_18_258"]);
			}
			else
			{
				item["P1989_18_258"] = DateTime.Now;
			}
			if (item.ContainsKey("P1989_18_261"))
			{
				item["P1989_18_261"] = Convert.ToDateTime(item["P1989_18_261"]);
			}
			else
			{
				item["P1989_18_261"] = DateTime.Now;
			}
			((IDalBase)this.Dal).Add(item);
			return (Guid)item["P1989_18_251"];
		}
				
		public void Modify(System.Int32 id, System.Collections.Generic.Dictionary<string,object> changes)
		{
			if (CheckRight)
			{
				Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);			}
			if (changes.ContainsKey("P1989_18_254") )
			{
				string temp = changes["P1989_18_254"].ToString();
				if (temp == String.Empty || temp == Guid.Empty.ToString())
					changes["P1989_18_254"] = DBNull.Value;
				else
					changes["P1989_18_254"] = new Guid(temp);
			}
			// Whenever a user is present, P1989_18_259 and P1989_18_260 are set from that user's
			// Name and ID, overriding caller values.
			Dictionary<string,string> user = Manager.User;
			if (user != null)
			{
				changes["P1989_18_259"] = user["Name"];
				changes["P1989_18_260"] = new Guid(user["ID"]);
			}
			if (changes.ContainsKey("P1989_18_261") )
			{
				changes["P1989_18_261"] = Convert.ToDateTime(changes["P1989_18_261"]);
			}
			((IDalBase)this.Dal).Modify(id, changes);
		}
		
		public void Delete(System.Int32 id)
		{
			if (CheckRight)
			{
				Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
				ValidateRight("Delete", guid);			}
			((IDalBase)this.Dal).Delete(id);
		}
		
		
		/// <summary>
		/// Check changes only P1989_18_262. It calls the data-layer Modify directly, so this
		/// class's user stamps are not written.
		/// </summary>
		public void Check(int id)
		{
			if (CheckRight)
			{
				Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
				ValidateRight("Check", guid);
			}
			Dictionary<string,object> changes = new Dictionary<string,object>();
			changes["P1989_18_262"] = true;
			((IDalBase)this.Dal).Modify(id, changes);
		}
		
		/// <summary>
		/// Mirrors Check, but it needs the UnCheck right and writes false.
		/// </summary>
		public void UnCheck(int id)
		{
			if (CheckRight)
			{
				Guid guid = ((IDalBase)this.Dal).GetGuidFromInnerID(id);
				ValidateRight("UnCheck", guid);
			}
			Dictionary<string,object> changes = new Dictionary<string,object>();
			changes["P1989_18_262"] = false;
			((IDalBase)this.Dal).Modify(id, changes);
		}
		
		/// <summary>
		/// Condition and sort are passed to the data layer unchanged.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{			
			if (CheckRight)
			{
				ValidateRight("List", Guid.Empty);
			}
			return ((IDalBase)this.Dal).List(page, pageSize, condition, sort );
		}
		
		/// <summary>
		/// Unlike List, this count validates no right.
		/// </summary>
		public int GetRecordCount(string condition)
		{
			return ((IDalBase)this.Dal).GetRecordCount(condition);
		}
	}
}
