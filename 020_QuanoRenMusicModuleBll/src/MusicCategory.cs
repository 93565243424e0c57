/*
 * Serves HTTP requests for music categories. ExecuteService reads the "Operation" query value and
 * dispatches to typed methods. Each of these methods runs a rights check when CheckRight is set,
 * normalizes input values and calls the data layer through DalBase or Dal; most write methods then
 * call SmartUpdate on the affected record. Form fields are stored under P1999_9_ keys, and some
 * keys get the Lang suffix so each language keeps its own value. SmartUpdate walks from a record
 * up through its parents via P1999_9_135. Picture uploads enter through NortefenUpload and are
 * handled by UploadPicture over two calls told apart by isLast, while IsInUploadFolder limits
 * which files may be deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.IO;

using QuanoRen;
using QuanoRen.MusicModule;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.Bll
{
    /// <summary>
    /// Business layer for music categories: it maps request data to P1999_9_ keyed dictionaries and
    /// keeps linked page settings refreshed after writes.
    /// </summary>
    public class MusicCategory : DbObjectBase,IMusicCategory
    {
        public MusicCategory(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) { }
        /// <summary>
        /// Typed view of DalBase for the calls missing from the base type (GUID lookups and the
        /// Move variants); the cast throws InvalidCastException if DalBase holds another type.
        /// </summary>
        private QuanoRen.MusicModule.Dal.IMusicCategory Dal { get { return (QuanoRen.MusicModule.Dal.IMusicCategory)DalBase; } }
        /// <summary>
        /// Returns a value only for Add (the new Guid), List (a DataTable) and GetInnerIDFromGuid
        /// (an int); every other operation leaves result null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            // The comparisons below are exact and case-sensitive, so "add" falls through to the
            // final exception.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string tmp = null;
                // A key is added only when the form field is present, so an absent field is left
                // out of the insert, while a present but empty field reaches Add and is normalized
                // there.
                if ((tmp = context.Request.Form["ID"]) != null) { item.Add("P1999_9_133", tmp); }
				// Keys built with this.Lang hold per-language values; with Lang "en", Name is
				// stored under "P1999_9_136en".
				if ((tmp = context.Request.Form["Name"]) != null) { item.Add("P1999_9_136" + this.Lang, tmp); }
				if ((tmp = context.Request.Form["Style"]) != null) { item.Add("P1999_9_406", tmp); }
				if ((tmp = context.Request.Form["ParentID"]) != null) { item.Add("P1999_9_135", tmp); }
				if ((tmp = context.Request.Form["Picture"]) != null) { item.Add("P1999_9_137" + this.Lang, tmp); }
				if ((tmp = context.Request.Form["MetaKeywords"]) != null) { item.Add("P1999_9_140" + this.Lang, tmp); }
				if ((tmp = context.Request.Form["MetaDescription"]) != null) { item.Add("P1999_9_141" + this.Lang, tmp); }
				if ((tmp = context.Request.Form["IsRecommended"]) != null) { item.Add("P1999_9_145", tmp); }
				if ((tmp = context.Request.Form["IsHeld"]) != null) { item.Add("P1999_9_146", tmp); }
				if ((tmp = context.Request.Form["IsDisplay"]) != null) { item.Add("P1999_9_405", tmp); }
				if ((tmp = context.Request.Form["PageGenerate"]) != null) { item.Add("P1999_9_400", tmp); }
				if ((tmp = context.Request.Form["PageTemplate"]) != null) { item.Add("P1999_9_401", tmp); }
				if ((tmp = context.Request.Form["PageID"]) != null) { item.Add("P1999_9_402", tmp); }
				if ((tmp = context.Request.Form["PageExtension"]) != null) { item.Add("P1999_9_403", tmp); }
				if ((tmp = context.Request.Form["PageUrl"]) != null) { item.Add("P1999_9_404", tmp); }
				result = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 returns 0 for a missing ID and throws FormatException for text
                // that is not a number.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string tmp = null;
                // Same field-to-key mapping as Add, but only the fields present in the form are
                // changed; everything else on the record stays as it is.
                if ((tmp = context.Request.Form["ID"]) != null) { changes.Add("P1999_9_133", tmp); }
				if ((tmp = context.Request.Form["Name"]) != null) { changes.Add("P1999_9_136" + this.Lang, tmp); }
				if ((tmp = context.Request.Form["Style"]) != null) { changes.Add("P1999_9_406", tmp); }
				if ((tmp = context.Request.Form["ParentID"]) != null) { changes.Add("P1999_9_135", tmp); }
				if ((tmp = context.Request.Form["Picture"]) != null) { changes.Add("P1999_9_137" + this.Lang, tmp); }
				if ((tmp = context.Request.Form["MetaKeywords"]) != null) { changes.Add("P1999_9_140" + this.Lang, tmp); }
				if ((tmp = context.Request.Form["MetaDescription"]) != null) { changes.Add("P1999_9_141" + this.Lang, tmp); }
				if ((tmp = context.Request.Form["IsRecommended"]) != null) { changes.Add("P1999_9_145", tmp); }
				if ((tmp = context.Request.Form["IsHeld"]) != null) { changes.Add("P1999_9_146", tmp); }
				if ((tmp = context.Request.Form["IsDisplay"]) != null) { changes.Add("P1999_9_405", tmp); }
				if ((tmp = context.Request.Form["PageGenerate"]) != null) { changes.Add("P1999_9_400", tmp); }
				if ((tmp = context.Request.Form["PageTemplate"]) != null) { changes.Add("P1999_9_401", tmp); }
				if ((tmp = context.Request.Form["PageID"]) != null) { changes.Add("P1999_9_402", tmp); }
				if ((tmp = context.Request.Form["PageExtension"]) != null) { changes.Add("P1999_9_403", tmp); }
				if ((tmp = context.Request.Form["PageUrl"]) != null) { changes.Add("P1999_9_404", tmp); }
				
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (operation == "Display")
            {
                // IDs are pipe-separated and empty segments are skipped, so "3||7|" calls
                // Display(3) and then Display(7); a missing ID makes Split throw
                // NullReferenceException.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        Display(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "UnDisplay")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        UnDisplay(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "Recommend")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        Recommend(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "UnRecommend")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        UnRecommend(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "Hold")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        Hold(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "UnHold")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        UnHold(Convert.ToInt32(ids[i]));
                }
              
            }
            else if (operation == "Move")
            {
                // From and To are passed to the data layer unchanged; afterwards only the record
                // at From is refreshed by SmartUpdate.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (operation == "MoveRecommend")
            {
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
                string tmp = null;
                // -1 marks a paging value that was not supplied and is passed as is; Condition and
                // Sort may be null.
                int page = -1;
                if ((tmp = context.Request.QueryString["Page"]) != null)
                    page = Convert.ToInt32(tmp);
                int pageSize = -1;
                if ((tmp = context.Request.QueryString["PageSize"]) != null)
                    pageSize = Convert.ToInt32(tmp);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on a missing or malformed ID instead of returning a
                // default.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else
            {
                // Any unrecognized or missing Operation ends here; the message is a key string,
                // not readable text.
                throw new Exception("lang_header_param");
            }
            return result;
        }
        /// <summary>
        /// Upload entry point, called with fieldName, a by-ref upload path and isLast; it accepts
        /// only Operation "UploadPicture" and otherwise throws the same exception as
        /// ExecuteService.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
            {
                UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }
       	/// <summary>
       	/// Refreshes page settings for a record and each of its ancestors, then makes a closing
       	/// base call with every argument null.
       	/// </summary>
       	private void SmartUpdate(object id)
		{
            // Clears the data layer's rights flag so that the ancestor reads below are not
            // refused.
            DalBase.CheckRight = false;
            Dictionary<string, object> item = DalBase.Get(id);
            // Passes the record's P1999_9_402, 403, 400 and 401 values to the base method, in the
            // same order used for every ancestor.
            base.SmartUpdate("MusicCategory", item["P1999_9_402"], item["P1999_9_403"], item["P1999_9_400"], item["P1999_9_401"], false);
            // Follows P1999_9_135 upward one Get per level, stopping once the value equals
            // Guid.Empty; for a record whose parent's parent is empty, this makes three base calls
            // before the closing one.
            while (!object.Equals(item["P1999_9_135"], Guid.Empty))
            {
                item = DalBase.Get((Guid)item["P1999_9_135"]);
                base.SmartUpdate("MusicCategory", item["P1999_9_402"], item["P1999_9_403"], item["P1999_9_400"], item["P1999_9_401"], false);
            }
            base.SmartUpdate(null, null, null, null, null,null);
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
        /// When CheckRight is set, the inner id is first turned into the record's Guid, because
        /// ValidateRight takes a Guid.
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
        /// Fills in a Guid ID when none is given, turns blank optional values into DBNull, inserts
        /// the row and returns the ID as a Guid.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            
            // A missing or empty ID gets a fresh Guid, and a string ID is parsed, so the (Guid)
            // cast in the return statement always finds a Guid.
            if (!item.ContainsKey("P1999_9_133") || item["P1999_9_133"].ToString()==string.Empty)
                item["P1999_9_133"] = Guid.NewGuid();
            else if (!(item["P1999_9_133"] is Guid))
                item["P1999_9_133"] = new Guid(item["P1999_9_133"].ToString());            if (item.ContainsKey("P1999_9_406"))
            {
                // The (string) cast throws InvalidCastException if a caller put a non-string value
                // under this key; the same holds for the other blank-to-DBNull blocks.
                string tmp = (string)item["P1999_9_406"];
                if (string.IsNullOrEmpty(tmp))
                    item["P1999_9_406"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_9_135"))
            {
                string tmp = item["P1999_9_135"].ToString();
                // The parent is compared as text, so both "" and
                // "00000000-0000-0000-0000-000000000000" are stored as DBNull, and any other value
                // is parsed into a Guid.
                if (tmp == string.Empty || tmp == Guid.Empty.ToString())
                    item["P1999_9_135"] = DBNull.Value;
                else
                    item["P1999_9_135"] = new Guid(tmp);
            }            if (item.ContainsKey("P1999_9_140" + this.Lang))
            {
                // Blank meta values for the current language become DBNull instead of empty
                // strings.
                string tmp = (string)item["P1999_9_140" + this.Lang];
                if (string.IsNullOrEmpty(tmp))
                    item["P1999_9_140" + this.Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_9_141" + this.Lang))
            {
                string tmp = (string)item["P1999_9_141" + this.Lang];
                if (string.IsNullOrEmpty(tmp))
                    item["P1999_9_141" + this.Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_9_400"))
            {
                string tmp = (string)item["P1999_9_400"];
                if (string.IsNullOrEmpty(tmp))
                    item["P1999_9_400"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_9_401"))
            {
                string tmp = (string)item["P1999_9_401"];
                if (string.IsNullOrEmpty(tmp))
                    item["P1999_9_401"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_9_402"))
            {
                string tmp = (string)item["P1999_9_402"];
                if (string.IsNullOrEmpty(tmp))
                    item["P1999_9_402"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_9_403"))
            {
                string tmp = (string)item["P1999_9_403"];
                if (string.IsNullOrEmpty(tmp))
                    item["P1999_9_403"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_9_404"))
            {
                string tmp = (string)item["P1999_9_404"];
                if (string.IsNullOrEmpty(tmp))
                    item["P1999_9_404"] = DBNull.Value;
            }
            
            // Inserts the row only after all conversions are done, so the data layer receives
            // Guids and DBNull rather than raw form text.
            DalBase.Add(item);
            // SmartUpdate runs only when P1999_9_402 was supplied, and it looks the record up by
            // its new Guid.
            if (item.ContainsKey("P1999_9_402")) { SmartUpdate(item["P1999_9_133"]); }
            return (Guid)item["P1999_9_133"];
        }
        /// <summary>
        /// Unlike Add, no Guid is generated here: an ID is converted only when present, and
        /// SmartUpdate runs after every change.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Modify", guid);
			}
			
            // Converts a string ID to a Guid; a value that is already a Guid is kept, and
            // malformed text throws FormatException.
            if (changes.ContainsKey("P1999_9_133") && !(changes["P1999_9_133"] is Guid))
                changes["P1999_9_133"] = new Guid(changes["P1999_9_133"].ToString());            if (changes.ContainsKey("P1999_9_406"))
            {
                string tmp = (string)changes["P1999_9_406"];
                if (string.IsNullOrEmpty(tmp))
                    changes["P1999_9_406"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_9_135"))
            {
                string tmp = changes["P1999_9_135"].ToString();
                if (tmp == string.Empty || tmp == Guid.Empty.ToString())
                    changes["P1999_9_135"] = DBNull.Value;
                else
                    changes["P1999_9_135"] = new Guid(tmp);
            }            if (changes.ContainsKey("P1999_9_140" + this.Lang))
            {
                string tmp = (string)changes["P1999_9_140" + this.Lang];
                if (string.IsNullOrEmpty(tmp))
                    changes["P1999_9_140" + this.Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_9_141" + this.Lang))
            {
                string tmp = (string)changes["P1999_9_141" + this.Lang];
                if (string.IsNullOrEmpty(tmp))
                    changes["P1999_9_141" + this.Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_9_400"))
            {
                string tmp = (string)changes["P1999_9_400"];
                if (string.IsNullOrEmpty(tmp))
                    changes["P1999_9_400"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_9_401"))
            {
                string tmp = (string)changes["P1999_9_401"];
                if (string.IsNullOrEmpty(tmp))
                    changes["P1999_9_401"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_9_402"))
            {
                string tmp = (string)changes["P1999_9_402"];
                if (string.IsNullOrEmpty(tmp))
                    changes["P1999_9_402"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_9_403"))
            {
                string tmp = (string)changes["P1999_9_403"];
                if (string.IsNullOrEmpty(tmp))
                    changes["P1999_9_403"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_9_404"))
            {
                string tmp = (string)changes["P1999_9_404"];
                if (string.IsNullOrEmpty(tmp))
                    changes["P1999_9_404"] = DBNull.Value;
            }
            
            // Writes only the keys present in changes, then refreshes the record and its
            // ancestors.
            DalBase.Modify(id, changes);
            SmartUpdate(id);
        }
        /// <summary>
        /// Deletes the category's uploaded picture file, refreshes related pages, then removes the
        /// row.
        /// </summary>
        public void Delete(int id)
        {
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Delete", guid);
			}
			
			// Get repeats the rights check when CheckRight is set, and it returns the row that is
			// read for its picture path.
			Dictionary<string, object> item = Get(id);
			string fileName = item["P1999_9_137"].ToString();
			// A file is deleted only when the path is rooted with "/" and resolves inside the
			// category upload folder; other stored values, such as external URLs, leave the disk
			// untouched.
			if (fileName.StartsWith("/") && IsInUploadFolder(fileName))
			{
				if (File.Exists(Manager.MapPath(fileName)))
					File.Delete(Manager.MapPath(fileName));
			}						
            // SmartUpdate reads the record through DalBase.Get, so it must run while the row still
            // exists, before DalBase.Delete.
            SmartUpdate(id);
            DalBase.Delete(id);
        }
        /// <summary>
        /// Display, UnDisplay, Recommend, UnRecommend, Hold and UnHold all follow one pattern: they
        /// set a single boolean key (405, 145 or 146) to true or false, modify the row, then
        /// refresh it.
        /// </summary>
        public void Display(int id)
        {
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Display", guid);
			}
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_9_405"] = true;
            DalBase.Modify(id, changes);
            SmartUpdate(id);
        }
        public void UnDisplay(int id)
        {
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("UnDisplay", guid);
			}
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_9_405"] = false;
            DalBase.Modify(id, changes);
            SmartUpdate(id);
        }
        public void Recommend(int id)
        {
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Recommend", guid);
			}
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_9_145"] = true;
            DalBase.Modify(id, changes);
            SmartUpdate(id);
        }
        public void UnRecommend(int id)
        {
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("UnRecommend", guid);
			}
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_9_145"] = false;
            DalBase.Modify(id, changes);
            SmartUpdate(id);
        }
        public void Hold(int id)
        {
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("Hold", guid);
			}
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_9_146"] = true;
            DalBase.Modify(id, changes);
            SmartUpdate(id);
        }
        public void UnHold(int id)
        {
			if (CheckRight)
			{
				Guid guid = Dal.GetGuidFromInnerID(id);
				ValidateRight("UnHold", guid);
			}
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_9_146"] = false;
            DalBase.Modify(id, changes);
            SmartUpdate(id);
        }
        /// <summary>
        /// The rights check uses Guid.Empty because the move concerns an ordering rather than one
        /// record.
        /// </summary>
        public void Move(int from, int to)
		{
			if (CheckRight)
			{
				ValidateRight("Move", Guid.Empty);
            }
            Dal.Move(from, to);
            // Only the record at from is refreshed; the record at to gets no SmartUpdate call of
            // its own.
            SmartUpdate(from);
        }
        public void MoveRecommend(int from, int to)
		{
			if (CheckRight)
			{
				ValidateRight("MoveRecommend", Guid.Empty);
            }
            Dal.MoveRecommend(from, to);
            SmartUpdate(from);
        }
        public void MoveHold(int from, int to)
		{
			if (CheckRight)
			{
				ValidateRight("MoveHold", Guid.Empty);
            }
            Dal.MoveHold(from, to);
            SmartUpdate(from);
        }
        /// <summary>
        /// The rights check runs against Guid.Empty, and the paging and filter values are passed on
        /// unchanged.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
			if (CheckRight)
			{
				ValidateRight("List", Guid.Empty);
			}
			
            return DalBase.List(page, pageSize, condition, sort);
        }
        public int GetRecordCount(string condition)
        {
            return DalBase.GetRecordCount(condition);
        }
		

        /// <summary>
        /// When CheckRight is set, the ID query value is read and converted before the branch
        /// below, so a missing or invalid ID fails during the rights check.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
			if (CheckRight)
			{
				ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
			}
			
            HttpRequest Request = HttpContext.Current.Request;
            int id = Convert.ToInt32(Request.QueryString["ID"]);

            // When isLast is false, the method only rewrites uploadFile to a target path inside
            // the category folder and creates that folder when it is missing.
            if (!isLast)
            {
                string folder = Manager.GetDataPath(InstanceID,Lang) + "music_category/";
                Manager.MakeSureFolderExist(Manager.MapPath(folder));
                // A system-made name for ID 12 and "a.JPG" becomes folder + "12_" + a 14-digit
                // timestamp + ".JPG"; otherwise the uploaded file name is kept. A missing flag
                // converts to false.
                if (Convert.ToBoolean(Request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = folder  + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile) ;
                else
                    uploadFile = folder + Path.GetFileName(uploadFile);
            }
            else
            {
                // When isLast is true, uploadFile is taken as the final stored path, and the old
                // picture is read from the record before being replaced.
                Dictionary<string, object> item = DalBase.Get(id);
                string oldFileName = item["P1999_9_137"].ToString();
                // The old file is removed only when it differs from the new path, ignoring case,
                // and lies inside the upload folder, so uploading a file under the same name does
                // not delete the new one.
                if (!oldFileName.Equals(uploadFile,StringComparison.InvariantCultureIgnoreCase) && oldFileName.StartsWith("/") && IsInUploadFolder(oldFileName))
                {
                    if (File.Exists(Manager.MapPath(oldFileName)))
                        File.Delete(Manager.MapPath(oldFileName));
                }
                
                // Watermarking works on the physical file that MapPath resolves, before its path
                // is saved to the record.
                if (Convert.ToBoolean(Request.QueryString["AddWaterMark"]))
                    Manager.AddWaterMark(Manager.MapPath(uploadFile),this.Lang);
                
                // The new path is stored under the per-language picture key, and then the record
                // and its ancestors are refreshed.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1999_9_137" + this.Lang] = uploadFile; 
                DalBase.Modify(id, changes);
                SmartUpdate(id);
            }
        }

        /// <summary>
        /// Checks whether a virtual path resolves to a location under this instance's
        /// music_category data folder.
        /// </summary>
        private bool IsInUploadFolder(string fileName)
        {
			// A single trailing separator is added after trimming, so a sibling folder such as
			// "music_category2" does not pass the prefix test.
			string pictureFolder = Path.GetFullPath(Manager.MapPath(Manager.GetDataPath(InstanceID, Lang) + "music_category/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// GetFullPath resolves any ".." segments first, so a path that climbs out of the
			// folder gives a full path outside the prefix and returns false.
			return Path.GetFullPath(Manager.MapPath(fileName)).StartsWith(pictureFolder, StringComparison.OrdinalIgnoreCase);
        }
    }
}
