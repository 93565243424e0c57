/*
 * Manages person records and the pages generated from them. ExecuteService maps the Operation
 * query value and the request fields to the public methods, and NortefenUpload does the same for
 * the two upload flows. Most state-changing methods optionally run ValidateRight and normalize
 * their field dictionary (GUID text to Guid, empty strings to DBNull, user and time stamps). They
 * then write through the Dal data object and call SmartUpdate. SmartUpdate reads the record back
 * and passes its page fields, and those of its region chain, language and tags, to the base
 * SmartUpdate. Picture and thumbnail files live in two configured folders, and a file is removed
 * only after IsInUploadFolder places it inside one of them.
 */
using System;
using System.Collections.Generic;
using QuanoRen;
using QuanoRen.MusicModule.Dal;
using System.Data;
using System.Web;

namespace QuanoRen.MusicModule.Bll
{    
    public partial class Person : DbObjectBase, IPerson
    {
        public Person(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {        
        }
        /// <summary>
        /// Dispatches on the Operation query value. Single-record operations read one inner integer
        /// ID from the ID query value, and batch operations read a '|'-separated list of them. Only
        /// Add, List, the three Get counters and GetInnerIDFromGuid set a result; every other
        /// branch returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only form fields that are present are copied. A field sent empty still lands in
                // the dictionary, and Add turns most such values into DBNull.
                Dictionary<string, object> item = new Dictionary<string, object>();
				string par = null;
				// An absent or empty ID makes Add create a new GUID; otherwise the value must be
				// GUID text.
				par = context.Request.Form["ID"];
				if (par != null)
					item["P1999_5_29"] = par;
				par = context.Request.Form["Name"];
				// Text keys such as the one for Name get Lang appended, so the same field has a
				// separate key for each Lang value.
				if (par != null)
					item["P1999_5_34"+Lang] = par;
				par = context.Request.Form["Style"];
				if (par != null)
					item["P1999_5_437"] = par;
				par = context.Request.Form["FirstLetter"];
				if (par != null)
					item["P1999_5_35"+Lang] = par;
				par = context.Request.Form["SexID"];
				if (par != null)
					item["P1999_5_33"] = par;
				par = context.Request.Form["SexName"];
				if (par != null)
					item["P1999_5_61"+Lang] = par;
				par = context.Request.Form["SexPageGenerate"];
				if (par != null)
					item["P1999_5_364"] = par;
				par = context.Request.Form["SexPageTemplate"];
				if (par != null)
					item["P1999_5_365"] = par;
				par = context.Request.Form["SexPageID"];
				if (par != null)
					item["P1999_5_366"] = par;
				par = context.Request.Form["SexPageExtension"];
				if (par != null)
					item["P1999_5_367"] = par;
				par = context.Request.Form["RegionID"];
				if (par != null)
					item["P1999_5_31"] = par;
				par = context.Request.Form["RegionName"];
				if (par != null)
					item["P1999_5_57"+Lang] = par;
				par = context.Request.Form["RegionPageGenerate"];
				if (par != null)
					item["P1999_5_360"] = par;
				par = context.Request.Form["RegionPageTemplate"];
				if (par != null)
					item["P1999_5_361"] = par;
				par = context.Request.Form["RegionPageID"];
				if (par != null)
					item["P1999_5_362"] = par;
				par = context.Request.Form["RegionPageExtension"];
				if (par != null)
					item["P1999_5_363"] = par;
				par = context.Request.Form["LanguageID"];
				if (par != null)
					item["P1999_5_32"] = par;
				par = context.Request.Form["LanguageName"];
				if (par != null)
					item["P1999_5_59"+Lang] = par;
				par = context.Request.Form["LanguagePageGenerate"];
				if (par != null)
					item["P1999_5_368"] = par;
				par = context.Request.Form["LanguagePageTemplate"];
				if (par != null)
					item["P1999_5_369"] = par;
				par = context.Request.Form["LanguagePageID"];
				if (par != null)
					item["P1999_5_370"] = par;
				par = context.Request.Form["LanguagePageExtension"];
				if (par != null)
					item["P1999_5_371"] = par;
				par = context.Request.Form["Picture"];
				if (par != null)
					item["P1999_5_36"] = par;
				par = context.Request.Form["Thumbnail"];
				if (par != null)
					item["P1999_5_37"] = par;
				par = context.Request.Form["Description"];
				if (par != null)
					item["P1999_5_47"+Lang] = par;
				par = context.Request.Form["MetaKeywords"];
				if (par != null)
					item["P1999_5_48"+Lang] = par;
				par = context.Request.Form["MetaDescription"];
				if (par != null)
					item["P1999_5_49"+Lang] = par;
				par = context.Request.Form["HitCount"];
				if (par != null)
					item["P1999_5_42"] = par;
				par = context.Request.Form["Up"];
				if (par != null)
					item["P1999_5_45"] = par;
				par = context.Request.Form["Down"];
				if (par != null)
					item["P1999_5_46"] = par;
				par = context.Request.Form["IsRecommended"];
				if (par != null)
					item["P1999_5_53"] = par;
				par = context.Request.Form["IsHeld"];
				if (par != null)
					item["P1999_5_54"] = par;
				par = context.Request.Form["IsChecked"];
				if (par != null)
					item["P1999_5_50"] = par;
				par = context.Request.Form["IsDeleted"];
				if (par != null)
					item["P1999_5_51"] = par;
				par = context.Request.Form["TagNames"];
				if (par != null)
					item["P1999_5_63"+Lang] = par;
				par = context.Request.Form["TagPageGenerates"];
				if (par != null)
					item["P1999_5_372"] = par;
				par = context.Request.Form["TagPageTemplates"];
				if (par != null)
					item["P1999_5_373"] = par;
				par = context.Request.Form["TagPageIDs"];
				if (par != null)
					item["P1999_5_374"] = par;
				par = context.Request.Form["TagPageExtensions"];
				if (par != null)
					item["P1999_5_375"] = par;
				par = context.Request.Form["PageGenerate"];
				if (par != null)
					item["P1999_5_355"] = par;
				par = context.Request.Form["PageTemplate"];
				if (par != null)
					item["P1999_5_356"] = par;
				par = context.Request.Form["PageID"];
				if (par != null)
					item["P1999_5_357"] = par;
				par = context.Request.Form["PageExtension"];
				if (par != null)
					item["P1999_5_358"] = par;
				par = context.Request.Form["PageUrl"];
				if (par != null)
					item["P1999_5_359"] = par;
				par = context.Request.Form["CreateTime"];
				// CreateTime is optional: Add converts it with Convert.ToDateTime or falls back to
				// the current time.
				if (par != null)
					item["P1999_5_38"] = par;

                // The service result is the new record's GUID.
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // The record to change comes from the query string and the new values come from
                // the form. Only fields present in the form end up in the change set.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Dictionary<string, object> changes = new Dictionary<string, object>();

				string par = null;
				par = context.Request.Form["ID"];
				if (par != null)
					changes["P1999_5_29"] = par;
				par = context.Request.Form["Name"];
				if (par != null)
					changes["P1999_5_34"+Lang] = par;
				par = context.Request.Form["Style"];
				if (par != null)
					changes["P1999_5_437"] = par;
				par = context.Request.Form["FirstLetter"];
				if (par != null)
					changes["P1999_5_35"+Lang] = par;
				par = context.Request.Form["SexID"];
				if (par != null)
					changes["P1999_5_33"] = par;
				par = context.Request.Form["SexName"];
				if (par != null)
					changes["P1999_5_61"+Lang] = par;
				par = context.Request.Form["SexPageGenerate"];
				if (par != null)
					changes["P1999_5_364"] = par;
				par = context.Request.Form["SexPageTemplate"];
				if (par != null)
					changes["P1999_5_365"] = par;
				par = context.Request.Form["SexPageID"];
				if (par != null)
					changes["P1999_5_366"] = par;
				par = context.Request.Form["SexPageExtension"];
				if (par != null)
					changes["P1999_5_367"] = par;
				par = context.Request.Form["RegionID"];
				if (par != null)
					changes["P1999_5_31"] = par;
				par = context.Request.Form["RegionName"];
				if (par != null)
					changes["P1999_5_57"+Lang] = par;
				par = context.Request.Form["RegionPageGenerate"];
				if (par != null)
					changes["P1999_5_360"] = par;
				par = context.Request.Form["RegionPageTemplate"];
				if (par != null)
					changes["P1999_5_361"] = par;
				par = context.Request.Form["RegionPageID"];
				if (par != null)
					changes["P1999_5_362"] = par;
				par = context.Request.Form["RegionPageExtension"];
				if (par != null)
					changes["P1999_5_363"] = par;
				par = context.Request.Form["LanguageID"];
				if (par != null)
					changes["P1999_5_32"] = par;
				par = context.Request.Form["LanguageName"];
				if (par != null)
					changes["P1999_5_59"+Lang] = par;
				par = context.Request.Form["LanguagePageGenerate"];
				if (par != null)
					changes["P1999_5_368"] = par;
				par = context.Request.Form["LanguagePageTemplate"];
				if (par != null)
					changes["P1999_5_369"] = par;
				par = context.Request.Form["LanguagePageID"];
				if (par != null)
					changes["P1999_5_370"] = par;
				par = context.Request.Form["LanguagePageExtension"];
				if (par != null)
					changes["P1999_5_371"] = par;
				par = context.Request.Form["Picture"];
				if (par != null)
					changes["P1999_5_36"] = par;
				par = context.Request.Form["Thumbnail"];
				if (par != null)
					changes["P1999_5_37"] = par;
				par = context.Request.Form["Description"];
				if (par != null)
					changes["P1999_5_47"+Lang] = par;
				par = context.Request.Form["MetaKeywords"];
				if (par != null)
					changes["P1999_5_48"+Lang] = par;
				par = context.Request.Form["MetaDescription"];
				if (par != null)
					changes["P1999_5_49"+Lang] = par;
				par = context.Request.Form["HitCount"];
				if (par != null)
					changes["P1999_5_42"] = par;
				par = context.Request.Form["Up"];
				if (par != null)
					changes["P1999_5_45"] = par;
				par = context.Request.Form["Down"];
				if (par != null)
					changes["P1999_5_46"] = par;
				par = context.Request.Form["IsRecommended"];
				if (par != null)
					changes["P1999_5_53"] = par;
				par = context.Request.Form["IsHeld"];
				if (par != null)
					changes["P1999_5_54"] = par;
				par = context.Request.Form["IsChecked"];
				if (par != null)
					changes["P1999_5_50"] = par;
				par = context.Request.Form["IsDeleted"];
				if (par != null)
					changes["P1999_5_51"] = par;
				par = context.Request.Form["TagNames"];
				if (par != null)
					changes["P1999_5_63"+Lang] = par;
				par = context.Request.Form["TagPageGenerates"];
				if (par != null)
					changes["P1999_5_372"] = par;
				par = context.Request.Form["TagPageTemplates"];
				if (par != null)
					changes["P1999_5_373"] = par;
				par = context.Request.Form["TagPageIDs"];
				if (par != null)
					changes["P1999_5_374"] = par;
				par = context.Request.Form["TagPageExtensions"];
				if (par != null)
					changes["P1999_5_375"] = par;
				par = context.Request.Form["PageGenerate"];
				if (par != null)
					changes["P1999_5_355"] = par;
				par = context.Request.Form["PageTemplate"];
				if (par != null)
					changes["P1999_5_356"] = par;
				par = context.Request.Form["PageID"];
				if (par != null)
					changes["P1999_5_357"] = par;
				par = context.Request.Form["PageExtension"];
				if (par != null)
					changes["P1999_5_358"] = par;
				par = context.Request.Form["PageUrl"];
				if (par != null)
					changes["P1999_5_359"] = par;
				par = context.Request.Form["UpdateTime"];
				// UpdateTime takes the place of CreateTime here. Modify converts it but does not
				// default it.
				if (par != null)
					changes["P1999_5_39"] = par;

                // Modify returns nothing, so the result stays null.
                Modify(id, changes);                
            }
			else if (operation == "Delete")
			{
				// Batch form: ID=3|7| runs Delete(3) and Delete(7) and skips the empty entry after
				// the last '|'. Each call does its own right check and page refresh. An exception
				// stops the loop with the earlier records already changed.
				string par = context.Request.QueryString["ID"];

				string[] ids = par.Split('|');

				for(int i=0; i<ids.Length; i++)
				{
					if (!string.IsNullOrEmpty(ids[i]))
						Delete(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "Recycle")
			{
				// The Recycle through UnHold branches all follow the same loop as Delete, each
				// calling its matching single-record method.
				string par = context.Request.QueryString["ID"];

				string[] ids = par.Split('|');

				for(int i=0; i<ids.Length; i++)
				{
					if (!string.IsNullOrEmpty(ids[i]))
						Recycle(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "Recover")
			{
				string par = context.Request.QueryString["ID"];

				string[] ids = par.Split('|');

				for(int i=0; i<ids.Length; i++)
				{
					if (!string.IsNullOrEmpty(ids[i]))
						Recover(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "Check")
			{
				string par = context.Request.QueryString["ID"];

				string[] ids = par.Split('|');

				for(int i=0; i<ids.Length; i++)
				{
					if (!string.IsNullOrEmpty(ids[i]))
						Check(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "UnCheck")
			{
				string par = context.Request.QueryString["ID"];

				string[] ids = par.Split('|');

				for(int i=0; i<ids.Length; i++)
				{
					if (!string.IsNullOrEmpty(ids[i]))
						UnCheck(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "Recommend")
			{
				string par = context.Request.QueryString["ID"];

				string[] ids = par.Split('|');

				for(int i=0; i<ids.Length; i++)
				{
					if (!string.IsNullOrEmpty(ids[i]))
						Recommend(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "UnRecommend")
			{
				string par = context.Request.QueryString["ID"];

				string[] ids = par.Split('|');

				for(int i=0; i<ids.Length; i++)
				{
					if (!string.IsNullOrEmpty(ids[i]))
						UnRecommend(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "Hold")
			{
				string par = context.Request.QueryString["ID"];

				string[] ids = par.Split('|');

				for(int i=0; i<ids.Length; i++)
				{
					if (!string.IsNullOrEmpty(ids[i]))
						Hold(Convert.ToInt32(ids[i]));
				}
			}
			else if (operation == "UnHold")
			{
				string par = context.Request.QueryString["ID"];

				string[] ids = par.Split('|');

				for(int i=0; i<ids.Length; i++)
				{
					if (!string.IsNullOrEmpty(ids[i]))
						UnHold(Convert.ToInt32(ids[i]));
				}
			}
            else if (operation == "MoveRecommend")
            {
                // From and To are inner IDs handed straight to the data layer; afterwards only the
                // From record's pages are refreshed.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
				int to = Convert.ToInt32(context.Request.QueryString["To"]);

                MoveRecommend(from, to);
            }
			else if (operation == "MoveHold")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
				int to = Convert.ToInt32(context.Request.QueryString["To"]);

                MoveHold(from, to);
            }
            else if (operation == "List")
            {
				string par = null;
                // -1 marks a Page or PageSize left out of the query and is passed on as is.
                int page = -1;
                par = context.Request.QueryString["Page"];
                if (par != null)
                    page = Convert.ToInt32(par);

                int pageSize = -1;
                par = context.Request.QueryString["PageSize"];
                if (par != null)
                    pageSize = Convert.ToInt32(par);

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = List(page, pageSize, condition, sort);
            }
			else if (operation == "IncrementHitCount")
			{
				// Takes a single inner ID; a '|' list is not split here.
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				IncrementHitCount(id);
			}
			else if (operation == "IncrementUp")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				IncrementUp(id);
			}
			else if (operation == "IncrementDown")
			{
				int id = Convert.ToInt32(context.Request.QueryString["ID"]);

				IncrementDown(id);
			}
            else if (operation == "GetHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                result = GetHitCount(id);
            }
            else if (operation == "GetUp")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                result = GetUp(id);
            }
            else if (operation == "GetDown")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                result = GetDown(id);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // Here ID is GUID text, not an inner ID, and the result is the matching inner
                // integer ID.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);				
            }
			else if (operation == "Replace")
			{
                // Property, From and To come from the form, not the query string, and go to
                // Replace as sent.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];

                Replace(property, from, to);
			}		
			else if (operation == "CreateAllThumbnail")
			{
                // Takes no parameters and rebuilds thumbnails for all listed records.
                CreateAllThumbnail();
			}
            else
            {
                // Unknown or missing Operation values end here with the text lang_header_param.
                throw new Exception("lang_header_param");
            }

            return result;
        }
		
		/// <summary>
		/// Upload entry point: the Operation query value picks the picture or thumbnail flow.
		/// uploadFile is passed by ref so the path chosen in the first phase reaches the caller.
		/// </summary>
		public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
		{			
			string operation = HttpContext.Current.Request.QueryString["Operation"];
			if (operation == "UploadPicture")
			{
				UploadPicture(fieldName, ref uploadFile, isLast);
			}
			else if (operation == "UploadThumbnail")
			{
				UploadThumbnail(fieldName, ref uploadFile, isLast);
			}
			else
				throw new Exception("lang_header_param");
		}

	/// <summary>
	/// Refreshes generated pages for one record. It reads the record back from Dal, by inner ID or
	/// GUID, and hands the person's own page fields to the base method. Unless justObject is set,
	/// it also hands over those of its region and each region above it, its language and each
	/// listed tag. The base SmartUpdate takes the type name and then the page ID, page extension,
	/// page generate and page template values, matching the form fields these keys are filled from.
	/// </summary>
	void SmartUpdate(object id, bool justObject)
	{
		// The flag is set on the data object before the read and is not set back here.
		Dal.CheckRight = false;
		Dictionary<string, object> item = Dal.Get(id);
		
		// The person's own pages are refreshed in every case; justObject only decides whether
		// related records follow.
		base.SmartUpdate("Person", item["P1999_5_357"], item["P1999_5_358"], item["P1999_5_355"], item["P1999_5_356"], justObject);
		
		if (!justObject)
		{
			
			// A region is followed only when the stored region page ID is not DBNull, which Add
			// and Modify write for an empty value.
			if (!Convert.IsDBNull(item["P1999_5_362"]))
			{			
				base.SmartUpdate("Region", item["P1999_5_362"], item["P1999_5_363"], item["P1999_5_360"], item["P1999_5_361"], false);

				// The region object is created through Manager and disposed when the walk ends.
				using (IRegion region = (IRegion) Manager.CreateObject("Region", InstanceID, Lang, false))
				{
					Dictionary<string, object> parent = region.Get(item["P1999_5_362"]);
					// Walks up through key P1999_2_16 until it equals Guid.Empty, and the loop
					// refreshes only the ancestors. For region R with parent P whose own link is
					// empty, R's link is P, so P is fetched and refreshed; then P's empty link
					// ends the loop. R itself was refreshed just above from the person's copy of
					// its fields.
					while(!Guid.Empty.Equals(parent["P1999_2_16"]))
					{
						parent = region.Get(parent["P1999_2_16"]);
						base.SmartUpdate("Region", parent["P1999_2_428"], parent["P1999_2_429"], parent["P1999_2_426"], parent["P1999_2_427"], false);
					}
				}
			}
			
			if (!Convert.IsDBNull(item["P1999_5_370"]))
			{			
				base.SmartUpdate("Language", item["P1999_5_370"], item["P1999_5_371"], item["P1999_5_368"], item["P1999_5_369"], false);
			}
			

			// A DBNull tag list gives empty text, so a person without tags skips this block.
			if (item["P1999_5_374"].ToString().Length > 0)
			{

				// The tag lists are '|'-joined strings, and entry i of the IDs, extensions,
				// generates and templates belongs to the same tag. Empty IDs, such as the one
				// after a trailing '|', are skipped.
				string[] ids = item["P1999_5_374"].ToString().Split('|');			

				string[] extensions = item["P1999_5_375"].ToString().Split('|');
				string[] generates = item["P1999_5_372"].ToString().Split('|');
				string[] templates = item["P1999_5_373"].ToString().Split('|');

				for(int i=0; i<ids.Length; i++)
				{
					if (ids[i] != "")
					{
						base.SmartUpdate("Tag", ids[i], extensions[i], generates[i], templates[i], false);
					}
				}
			}
		}
		
		
		// Closing call with all arguments null; every path through this method ends with it.
		base.SmartUpdate(null, null, null, null, null, null);
	}

        #region"--- Methods ---"
	public int GetInnerIDFromGuid(Guid guid)
	{
		return Dal.GetInnerIDFromGuid(guid);
	}

	public Guid GetGuidFromInnerID(object id)
	{
		return Dal.GetGuidFromInnerID(id);
	}

        /// <summary>
        /// With rights on, the inner ID is mapped to the record GUID for ValidateRight before the
        /// read.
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
		/// Normalizes a new record in place in the caller's dictionary, stores it and returns its
		/// GUID.
		/// </summary>
		public Guid Add(Dictionary<string, object> item)
		{
			if (CheckRight)
			{
				ValidateRight("Add", Guid.Empty);
			}

			// A missing or empty key, DBNull included, gets a new GUID, and other text is parsed.
			// The key therefore holds a Guid afterwards, and the return cast relies on that.
			if (!item.ContainsKey("P1999_5_29") || item["P1999_5_29"].ToString() == String.Empty)
				item["P1999_5_29"] = Guid.NewGuid();
			else if (!(item["P1999_5_29"] is Guid))
				item["P1999_5_29"] = new Guid(item["P1999_5_29"].ToString());
			
			

				// Optional text fields: a present key whose value is null or empty becomes
				// DBNull.Value before the data layer sees it. Values must be strings; any other
				// type fails the cast with InvalidCastException.
				if (item.ContainsKey("P1999_5_437"))
				{
					string s = (string)item["P1999_5_437"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_437"] = DBNull.Value;
				}			

				// GUID selection fields: empty text or the text of Guid.Empty become DBNull, and
				// anything else must parse as a GUID. The same rule is used for the keys filled
				// from RegionID and LanguageID below.
				if (item.ContainsKey("P1999_5_33"))
				{
					if (item["P1999_5_33"].ToString() != string.Empty && item["P1999_5_33"].ToString() != Guid.Empty.ToString())
					{
						item["P1999_5_33"] = new Guid(item["P1999_5_33"].ToString());
					}
                    else
                    {
                        item["P1999_5_33"] = DBNull.Value;
                    }
				}

				if (item.ContainsKey("P1999_5_61"+Lang))
				{
					string s = (string)item["P1999_5_61"+Lang];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_61"+Lang] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_364"))
				{
					string s = (string)item["P1999_5_364"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_364"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_365"))
				{
					string s = (string)item["P1999_5_365"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_365"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_366"))
				{
					string s = (string)item["P1999_5_366"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_366"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_367"))
				{
					string s = (string)item["P1999_5_367"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_367"] = DBNull.Value;
				}

				if (item.ContainsKey("P1999_5_31"))
				{
					if (item["P1999_5_31"].ToString() != string.Empty && item["P1999_5_31"].ToString() != Guid.Empty.ToString())
					{
						item["P1999_5_31"] = new Guid(item["P1999_5_31"].ToString());
					}
                    else
                    {
                        item["P1999_5_31"] = DBNull.Value;
                    }
				}

				if (item.ContainsKey("P1999_5_57"+Lang))
				{
					string s = (string)item["P1999_5_57"+Lang];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_57"+Lang] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_360"))
				{
					string s = (string)item["P1999_5_360"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_360"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_361"))
				{
					string s = (string)item["P1999_5_361"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_361"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_362"))
				{
					string s = (string)item["P1999_5_362"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_362"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_363"))
				{
					string s = (string)item["P1999_5_363"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_363"] = DBNull.Value;
				}

				if (item.ContainsKey("P1999_5_32"))
				{
					if (item["P1999_5_32"].ToString() != string.Empty && item["P1999_5_32"].ToString() != Guid.Empty.ToString())
					{
						item["P1999_5_32"] = new Guid(item["P1999_5_32"].ToString());
					}
                    else
                    {
                        item["P1999_5_32"] = DBNull.Value;
                    }
				}

				if (item.ContainsKey("P1999_5_59"+Lang))
				{
					string s = (string)item["P1999_5_59"+Lang];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_59"+Lang] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_368"))
				{
					string s = (string)item["P1999_5_368"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_368"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_369"))
				{
					string s = (string)item["P1999_5_369"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_369"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_370"))
				{
					string s = (string)item["P1999_5_370"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_370"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_371"))
				{
					string s = (string)item["P1999_5_371"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_371"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_47"+Lang))
				{
					string s = (string)item["P1999_5_47"+Lang];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_47"+Lang] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_48"+Lang))
				{
					string s = (string)item["P1999_5_48"+Lang];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_48"+Lang] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_49"+Lang))
				{
					string s = (string)item["P1999_5_49"+Lang];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_49"+Lang] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_63"+Lang))
				{
					string s = (string)item["P1999_5_63"+Lang];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_63"+Lang] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_372"))
				{
					string s = (string)item["P1999_5_372"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_372"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_373"))
				{
					string s = (string)item["P1999_5_373"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_373"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_374"))
				{
					string s = (string)item["P1999_5_374"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_374"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_375"))
				{
					string s = (string)item["P1999_5_375"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_375"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_355"))
				{
					string s = (string)item["P1999_5_355"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_355"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_356"))
				{
					string s = (string)item["P1999_5_356"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_356"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_357"))
				{
					string s = (string)item["P1999_5_357"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_357"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_358"))
				{
					string s = (string)item["P1999_5_358"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_358"] = DBNull.Value;
				}
				
				if (item.ContainsKey("P1999_5_359"))
				{
					string s = (string)item["P1999_5_359"];
                    if (String.IsNullOrEmpty(s)) item["P1999_5_359"] = DBNull.Value;
				}			

			// When Manager.User is set, its Name and ID entries are written into the record, and
			// the ID must be GUID text. Modify writes the same stamp under two other keys.
			Dictionary<string,string> user = Manager.User;
			if (user != null)
			{
				item["P1999_5_64"] = user["Name"];
				item["P1999_5_40"] = new Guid(user["ID"]);
			}
			
				
			// A supplied creation time is converted, and a missing or empty one falls back to now.
			// The key below is set to now on every insert.
			if (item.ContainsKey("P1999_5_38") && item["P1999_5_38"].ToString() != string.Empty)
				item["P1999_5_38"] = Convert.ToDateTime(item["P1999_5_38"]);
			else
				item["P1999_5_38"] = DateTime.Now;
				

			item["P1999_5_39"] = DateTime.Now;			

			
			// Every value is normalized before this write; SmartUpdate below reads the stored
			// record, so it must come after.
			Dal.Add(item);

			// The key is present whenever the PageID form field was sent, even if it is DBNull
			// after the step above. SmartUpdate then reads the record by its GUID.
			if (item.ContainsKey("P1999_5_357"))
				SmartUpdate(item["P1999_5_29"], false);

			return (Guid)item["P1999_5_29"];
		}

		/// <summary>
		/// Applies a partial change set to one record by inner ID. Only keys in changes are
		/// touched, with the same conversions as Add, and then the record's pages are refreshed.
		/// </summary>
		public void Modify(int id, Dictionary<string, object> changes)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
			}

				// Unlike Add, no GUID is generated; a supplied ID key is only parsed.
				if (changes.ContainsKey("P1999_5_29") && !(changes["P1999_5_29"] is Guid))
					changes["P1999_5_29"] = new Guid(changes["P1999_5_29"].ToString());				

				if (changes.ContainsKey("P1999_5_437"))
				{
					string s = (string)changes["P1999_5_437"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_437"] = DBNull.Value;
				}
				if (changes.ContainsKey("P1999_5_33"))
				{
					if (changes["P1999_5_33"].ToString() != string.Empty && changes["P1999_5_33"].ToString() != Guid.Empty.ToString())
					{
						changes["P1999_5_33"] = new Guid(changes["P1999_5_33"].ToString());
					}
                    else
                    {
                        changes["P1999_5_33"] = DBNull.Value;
                    }
				}


				if (changes.ContainsKey("P1999_5_61"+Lang))
				{
					string s = (string)changes["P1999_5_61"+Lang];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_61"+Lang] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_364"))
				{
					string s = (string)changes["P1999_5_364"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_364"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_365"))
				{
					string s = (string)changes["P1999_5_365"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_365"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_366"))
				{
					string s = (string)changes["P1999_5_366"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_366"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_367"))
				{
					string s = (string)changes["P1999_5_367"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_367"] = DBNull.Value;
				}
				if (changes.ContainsKey("P1999_5_31"))
				{
					if (changes["P1999_5_31"].ToString() != string.Empty && changes["P1999_5_31"].ToString() != Guid.Empty.ToString())
					{
						changes["P1999_5_31"] = new Guid(changes["P1999_5_31"].ToString());
					}
                    else
                    {
                        changes["P1999_5_31"] = DBNull.Value;
                    }
				}


				if (changes.ContainsKey("P1999_5_57"+Lang))
				{
					string s = (string)changes["P1999_5_57"+Lang];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_57"+Lang] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_360"))
				{
					string s = (string)changes["P1999_5_360"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_360"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_361"))
				{
					string s = (string)changes["P1999_5_361"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_361"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_362"))
				{
					string s = (string)changes["P1999_5_362"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_362"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_363"))
				{
					string s = (string)changes["P1999_5_363"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_363"] = DBNull.Value;
				}
				if (changes.ContainsKey("P1999_5_32"))
				{
					if (changes["P1999_5_32"].ToString() != string.Empty && changes["P1999_5_32"].ToString() != Guid.Empty.ToString())
					{
						changes["P1999_5_32"] = new Guid(changes["P1999_5_32"].ToString());
					}
                    else
                    {
                        changes["P1999_5_32"] = DBNull.Value;
                    }
				}


				if (changes.ContainsKey("P1999_5_59"+Lang))
				{
					string s = (string)changes["P1999_5_59"+Lang];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_59"+Lang] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_368"))
				{
					string s = (string)changes["P1999_5_368"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_368"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_369"))
				{
					string s = (string)changes["P1999_5_369"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_369"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_370"))
				{
					string s = (string)changes["P1999_5_370"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_370"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_371"))
				{
					string s = (string)changes["P1999_5_371"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_371"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_47"+Lang))
				{
					string s = (string)changes["P1999_5_47"+Lang];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_47"+Lang] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_48"+Lang))
				{
					string s = (string)changes["P1999_5_48"+Lang];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_48"+Lang] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_49"+Lang))
				{
					string s = (string)changes["P1999_5_49"+Lang];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_49"+Lang] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_63"+Lang))
				{
					string s = (string)changes["P1999_5_63"+Lang];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_63"+Lang] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_372"))
				{
					string s = (string)changes["P1999_5_372"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_372"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_373"))
				{
					string s = (string)changes["P1999_5_373"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_373"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_374"))
				{
					string s = (string)changes["P1999_5_374"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_374"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_375"))
				{
					string s = (string)changes["P1999_5_375"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_375"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_355"))
				{
					string s = (string)changes["P1999_5_355"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_355"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_356"))
				{
					string s = (string)changes["P1999_5_356"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_356"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_357"))
				{
					string s = (string)changes["P1999_5_357"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_357"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_358"))
				{
					string s = (string)changes["P1999_5_358"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_358"] = DBNull.Value;
				}
				
				if (changes.ContainsKey("P1999_5_359"))
				{
					string s = (string)changes["P1999_5_359"];
                    if (String.IsNullOrEmpty(s)) changes["P1999_5_359"] = DBNull.Value;
				}			

			// The update stamp goes under keys other than Add's, so the insert stamp is kept.
			Dictionary<string,string> user = Manager.User;			
			if (user != null)
			{
				changes["P1999_5_65"] = user["Name"];
				changes["P1999_5_41"]  = new Guid(user["ID"]);
			}
			// Converted only when present, so a Modify without UpdateTime leaves that key out of
			// the change set.
			if (changes.ContainsKey("P1999_5_39"))
				changes["P1999_5_39"] = Convert.ToDateTime(changes["P1999_5_39"]);			

			Dal.Modify(id, changes);
			
			// Runs after Dal.Modify so the refresh reads the changed values.
			SmartUpdate(id, false);
		}

		public void Delete(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete", guid);
			}

			// Reads through the public Get, so with rights on a Get right is checked as well.
			Dictionary<string,object> item = Get(id);
			Dictionary<string, string> basicSettings = null;
			// Settings are read once and the config object is disposed right away; only the
			// returned dictionary is used.
			using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
			{
				basicSettings = config.GetBasicSettings();
			}
			string uploadFile;
			// DBNull gives empty text, which fails the StartsWith check, so a record without a
			// thumbnail skips the delete.
			uploadFile = item["P1999_5_37"].ToString();
			// A file is removed only if its stored path is site-rooted, resolves inside one of the
			// two upload folders and exists. Other paths, such as external URLs, are left alone.
			if(uploadFile.StartsWith("/") && IsInUploadFolder(uploadFile, basicSettings) && System.IO.File.Exists(Manager.MapPath(uploadFile)))
				System.IO.File.Delete(Manager.MapPath(uploadFile));
			uploadFile = item["P1999_5_36"].ToString();
			if(uploadFile.StartsWith("/") && IsInUploadFolder(uploadFile, basicSettings) && System.IO.File.Exists(Manager.MapPath(uploadFile)))
				System.IO.File.Delete(Manager.MapPath(uploadFile));

			// Must come before Dal.Delete, because SmartUpdate reads the record back and would not
			// find it afterwards.
			SmartUpdate(id, false);
			Dal.Delete(id);
		}

		/// <summary>
		/// Recycle through UnHold each write one flag key and then refresh pages; the record stays
		/// in place. The keys are those filled from the IsDeleted, IsChecked, IsRecommended and
		/// IsHeld form fields.
		/// </summary>
		public void Recycle(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recycle", guid);
			}

			Dictionary<string,object> item = new Dictionary<string, object>();
			// Only this key is sent, so unlike Modify no user or time stamp is written.
			item["P1999_5_51"] = true;
			Dal.Modify(id, item);
			
			SmartUpdate(id, false);
		}

		public void Recover(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recover", guid);
			}

			Dictionary<string,object> item = new Dictionary<string, object>();
			item["P1999_5_51"] = false;
			Dal.Modify(id, item);
			
			SmartUpdate(id, false);
		}

		public void Check(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Check", guid);
			}

			Dictionary<string,object> item = new Dictionary<string, object>();
			item["P1999_5_50"] = true;
			Dal.Modify(id, item);
			
			SmartUpdate(id, false);
		}

		public void UnCheck(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("UnCheck", guid);
			}

			Dictionary<string,object> item = new Dictionary<string, object>();
			item["P1999_5_50"] = false;
			Dal.Modify(id, item);
			
			SmartUpdate(id, false);
		}

		public void Recommend(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recommend", guid);
			}

			Dictionary<string,object> item = new Dictionary<string, object>();
			item["P1999_5_53"] = true;
			Dal.Modify(id, item);
			
			SmartUpdate(id, false);
		}

		public void UnRecommend(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("UnRecommend", guid);
			}

			Dictionary<string,object> item = new Dictionary<string, object>();
			item["P1999_5_53"] = false;
			Dal.Modify(id, item);
			
			SmartUpdate(id, false);
		}

		public void Hold(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Hold", guid);
			}

			Dictionary<string,object> item = new Dictionary<string, object>();
			item["P1999_5_54"] = true;
			Dal.Modify(id, item);
			
			SmartUpdate(id, false);
		}

		public void UnHold(int id)
		{
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("UnHold", guid);
			}

			Dictionary<string,object> item = new Dictionary<string, object>();
			item["P1999_5_54"] = false;
			Dal.Modify(id, item);
			
			SmartUpdate(id, false);
		}

		/// <summary>
		/// The right is checked against Guid.Empty because two records are involved, and only from
		/// is refreshed afterwards.
		/// </summary>
		public void MoveRecommend(int from, int to)
		{
			if (CheckRight)
			{
				ValidateRight("MoveRecommend", Guid.Empty);
			}

			// Dal.MoveRecommend does the reordering; this class only checks the right and
			// refreshes.
			Dal.MoveRecommend(from, to);

            SmartUpdate(from, false);
		}

		public void MoveHold(int from, int to)
		{
			if (CheckRight)
			{
				ValidateRight("MoveHold", Guid.Empty);
			}

			Dal.MoveHold(from, to);				

            SmartUpdate(from, false);
		}

		/// <summary>
		/// Only List checks a right; GetRecordCount below goes straight to Dal.
		/// </summary>
		public DataTable List(int page, int pageSize, string condition, string sort)
		{            
			if (CheckRight)
			{
				ValidateRight("List", Guid.Empty);
			}

			DataTable dt = Dal.List(page, pageSize, condition, sort);

			return dt;
		}

		public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

		/// <summary>
		/// GetThumbnailImage requires an abort delegate, and this one never asks to stop.
		/// </summary>
		private bool ThumbnailCallback()
		{
			return false;
		}

		/// <summary>
		/// Tells whether a site path lies inside the thumbnail folder (P1999_1_12) or the picture
		/// folder (P1999_1_13) from the basic settings. It compares full file-system paths without
		/// regard to case.
		/// </summary>
		private bool IsInUploadFolder(string uploadFile, Dictionary<string, string> basicSettings)
		{
			// GetFullPath resolves '..' segments first, so a path like /pictures/../other.jpg
			// counts as outside /pictures.
			string path = System.IO.Path.GetFullPath(Manager.MapPath(uploadFile));
			foreach (string key in new string[] { "P1999_1_12", "P1999_1_13" })
			{
				// Each folder is normalized to end with exactly one separator. Without it, a
				// folder /pic would also match /pictures/a.jpg; with it, the prefix ends in a
				// separator after pic and that file does not match.
				string folder = System.IO.Path.GetFullPath(Manager.MapPath(basicSettings[key].TrimEnd('/') + "/")).TrimEnd(System.IO.Path.DirectorySeparatorChar, '/') + System.IO.Path.DirectorySeparatorChar;
				if (path.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Two-phase handler. With isLast false it only picks the target path in uploadFile. With
		/// isLast true the file is in place, and the record, old files, watermark and thumbnail are
		/// updated.
		/// </summary>
		public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
		{
			if (CheckRight)
			{
				// The record comes from the ID query value, which is read here and again below.
				ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
			}

			HttpRequest request = HttpContext.Current.Request;
			int id = Convert.ToInt32(request.QueryString["ID"]);
			Dictionary<string, string> basicSettings = null;
			using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
			{
				basicSettings = config.GetBasicSettings();
			}
			
			// First phase: makes sure the picture folder exists and sets the target path in
			// uploadFile.
			if (!isLast)
			{
				
				// The folder gets exactly one trailing '/', so /pics and /pics/ both give /pics/.
				string pictureFolder = basicSettings["P1999_1_13"].ToString().TrimEnd('/') + "/";
				Manager.MakeSureFolderExist(Manager.MapPath(pictureFolder));
				
				// System naming joins the inner ID, an underscore, a yyyyMMddHHmmss timestamp and
				// the original extension; ID 42 and photo.jpg give 42_ plus 14 digits plus .jpg.
				// Otherwise only the client's file name is kept, without its directory.
				if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
				{
					uploadFile = pictureFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
				}
				else
				{
					uploadFile = pictureFolder + System.IO.Path.GetFileName(uploadFile);
				}
			}
			else
			{			

				// The second phase reads the record straight from Dal, not through Get, so no
				// extra Get right is checked.
				Dictionary<string, object> item = Dal.Get(id);
				string saveAsPath = item["P1999_5_36"].ToString();
				// The old picture is deleted only when its path differs from the new one (ignoring
				// case), is site-rooted, lies in an upload folder and exists. Re-uploading to the
				// same name therefore keeps the new file.
				if (!saveAsPath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && saveAsPath.StartsWith("/") && IsInUploadFolder(saveAsPath, basicSettings) && System.IO.File.Exists(Manager.MapPath(saveAsPath)))
					System.IO.File.Delete(Manager.MapPath(saveAsPath));
				Dictionary<string, object> changes = new Dictionary<string, object>();
				changes["P1999_5_36"] = uploadFile;
				
				string sourceFile = Manager.MapPath(uploadFile);
				// Watermarking runs before the thumbnail step, which reads the same file, so the
				// thumbnail shows the watermark too.
				if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
				{
					Manager.AddWaterMark(sourceFile, Lang);
				}
				
				
				if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
				{
					// generate thumnail
					int pictureWidth = Convert.ToInt32(basicSettings["P1999_1_6"]);
					// Width and height come from the basic settings and are used as given, so the
					// thumbnail is scaled to exactly that size, not by aspect ratio.
					int pictureHeight = Convert.ToInt32(basicSettings["P1999_1_7"]);
					string fileName = System.IO.Path.GetFileName(uploadFile);
					string thumbnailFolder = basicSettings["P1999_1_12"].ToString().TrimEnd('/') + "/";
					Manager.MakeSureFolderExist(Manager.MapPath(thumbnailFolder));
					string oldThumbnailFile = item["P1999_5_37"].ToString();
					// The thumbnail reuses the picture's file name inside the thumbnail folder. An
					// older thumbnail under another path is removed under the same checks as the
					// picture.
					if (!oldThumbnailFile.Equals(thumbnailFolder + fileName, StringComparison.InvariantCultureIgnoreCase) && oldThumbnailFile.StartsWith("/") && IsInUploadFolder(oldThumbnailFile, basicSettings) && System.IO.File.Exists(Manager.MapPath(oldThumbnailFile)))
						System.IO.File.Delete(Manager.MapPath(oldThumbnailFile));
					using (System.Drawing.Image sourceImage = System.Drawing.Image.FromFile(sourceFile))
					{
						// RawFormat is read from the source so the thumbnail is saved in the
						// picture's own file format.
						System.Drawing.Imaging.ImageFormat imageFormat = sourceImage.RawFormat;
						System.Drawing.Image.GetThumbnailImageAbort callback = new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback);
						using (System.Drawing.Image targetImage = sourceImage.GetThumbnailImage(pictureWidth, pictureHeight, callback, IntPtr.Zero))
							targetImage.Save(Manager.MapPath(thumbnailFolder + fileName), imageFormat);
						sourceImage.Dispose();
						changes["P1999_5_37"] = thumbnailFolder + fileName;
					}
				}
				// The picture path and, when one was made, the thumbnail path go in one Modify,
				// followed by a page refresh.
				Dal.Modify(id, changes);
			
				SmartUpdate(id, false);
			}
		}

		/// <summary>
		/// Same two-phase flow as UploadPicture, but for the thumbnail file alone and with no
		/// resizing.
		/// </summary>
		public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
		{
			if (CheckRight)
			{
				ValidateRight("UploadThumbnail", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
			}

			HttpRequest request = HttpContext.Current.Request;
			int id = Convert.ToInt32(request.QueryString["ID"]);
			
			// Unlike UploadPicture, the settings are loaded separately inside each phase.
			if (!isLast)
			{
				Dictionary<string, string> basicSettings = null;
				using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
				{
					basicSettings = config.GetBasicSettings();			
				}
				// This is the folder from P1999_1_12, the same one UploadPicture and
				// CreateAllThumbnail write thumbnails to.
				string thumbnailFolder = basicSettings["P1999_1_12"].ToString().TrimEnd('/') + "/";
				Manager.MakeSureFolderExist(Manager.MapPath(thumbnailFolder));
				if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
				{
					// Same naming as for pictures: inner ID, underscore, timestamp and original
					// extension.
					uploadFile = thumbnailFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
				}
				else
				{
					uploadFile = thumbnailFolder + System.IO.Path.GetFileName(uploadFile);
				}
			}
			else
			{			

				Dictionary<string, object> item = Dal.Get(id);
				Dictionary<string, string> basicSettings = null;
				using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
				{
					basicSettings = config.GetBasicSettings();
				}
				string saveAsPath = item["P1999_5_37"].ToString();
				// The old thumbnail is removed under the same four checks as the picture in
				// UploadPicture.
				if (!saveAsPath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && saveAsPath.StartsWith("/") && IsInUploadFolder(saveAsPath, basicSettings) && System.IO.File.Exists(Manager.MapPath(saveAsPath)))
					System.IO.File.Delete(Manager.MapPath(saveAsPath));
				Dictionary<string, object> changes = new Dictionary<string, object>();
				changes["P1999_5_37"] = uploadFile;
				
				// The watermark goes on the uploaded thumbnail itself.
				if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
				{
					Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
				}
				
				Dal.Modify(id, changes);
			
				SmartUpdate(id, false);
			}
		}

		/// <summary>
		/// The counter methods go straight to Dal, with no right check and no page refresh.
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

		/// <summary>
		/// Passes property, from and to straight to Dal.Replace after the optional right check;
		/// pages are not refreshed.
		/// </summary>
		public void Replace(string property, string from, string to)
		{
			if (CheckRight)
			{
				ValidateRight("Replace", Guid.Empty);
			}

			Dal.Replace(property, from, to);
		}

		/// <summary>
		/// Rebuilds thumbnails for every listed record from its picture; no page refresh follows.
		/// </summary>
		public void CreateAllThumbnail()
		{
			if (CheckRight)
			{
				ValidateRight("CreateAllThumbnail", Guid.Empty);
			}

			// The size is read once from the settings and used for all rows.
			int pictureWidth;
            int pictureHeight;
			Dictionary<string, string> basicSettings = null;
			using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
			{
				basicSettings = config.GetBasicSettings();
                pictureWidth = Convert.ToInt32(basicSettings["P1999_1_6"]);
                pictureHeight = Convert.ToInt32(basicSettings["P1999_1_7"]);
			}
			// One trailing '/' is enforced, so /thumbs and /thumbs/ both give /thumbs/.
			string thumbnailFolder = basicSettings["P1999_1_12"].ToString().TrimEnd('/') + "/";
			Manager.MakeSureFolderExist(Manager.MapPath(thumbnailFolder));
			Dictionary<string, object> changes = new Dictionary<string, object>();
			// The -1 page values are the same ones List receives when Page and PageSize are
			// absent.
			DataTable dt = Dal.List(-1, -1, null, null);

			foreach (DataRow row in dt.Rows)
			{
				string sourceFile = row["P1999_5_36"].ToString();
				// A row is skipped unless its picture is a site-rooted path to an existing file
				// and its thumbnail path is site-rooted. Records with no thumbnail path therefore
				// get none.
				if (sourceFile.StartsWith("/") && System.IO.File.Exists(Manager.MapPath(sourceFile)))
				{
					string targetFile = row["P1999_5_37"].ToString();
					if (targetFile.StartsWith("/"))
					{
						// Inner integer ID of the row; the column must hold an int or the cast
						// throws InvalidCastException.
						int id = (int)row["P1999_5_30"];
						// A thumbnail not already named after the record's inner ID gets a new
						// system name, written to the record before the image is made. For ID 42
						// the new path is the thumbnail folder plus 42_, a timestamp and the
						// picture's extension.
						if (!targetFile.StartsWith(thumbnailFolder + id))
						{
							targetFile = thumbnailFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(sourceFile);
							// One changes dictionary is reused for all rows, so it is cleared
							// before each write.
							changes.Clear();
							changes["P1999_5_37"] = targetFile;
							Dal.Modify(id, changes);
						}
						using (System.Drawing.Image sourceImage = System.Drawing.Image.FromFile(Manager.MapPath(sourceFile)))
						{
							System.Drawing.Imaging.ImageFormat imageFormat = sourceImage.RawFormat;
							System.Drawing.Image.GetThumbnailImageAbort callback = new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback);
							using (System.Drawing.Image targetImage = sourceImage.GetThumbnailImage(pictureWidth, pictureHeight, callback, IntPtr.Zero))
								targetImage.Save(Manager.MapPath(targetFile), imageFormat);
							sourceImage.Dispose();
						}
					}
				}
			}

		}		
        #endregion

        /// <summary>
        /// Typed view of the base class's DalBase, used by SmartUpdate and by the public methods.
        /// </summary>
        private QuanoRen.MusicModule.Dal.IPerson Dal
        {
            get { return (QuanoRen.MusicModule.Dal.IPerson)DalBase; }
        }
	}
}
