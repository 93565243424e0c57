/*
 * Serves the movie category records of one instance and language over HTTP. ExecuteService reads
 * the Operation query value and the form fields, builds a dictionary keyed by column names (some
 * with Lang appended), and passes it to Add, Modify or one of the per-record flag methods. Each
 * public method checks rights first when CheckRight is set, then calls the data layer through the
 * Dal property. After a change, the private SmartUpdate walks from the changed record up its
 * parent chain, calling the base SmartUpdate for each record. Picture files under the data path's
 * movie_category folder are named on a first upload call and stored on the final one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;

namespace QuanoRen.MovieModule.Bll
{
    /// <summary>
    /// Business layer for movie categories; instance, language, right checking and database
    /// selection are all held by DbObjectBase, and the data access object is supplied by the base
    /// as DalBase.
    /// </summary>
    public class MovieCategory : DbObjectBase, IMovieCategory
    {
        #region Constrcutor

        public MovieCategory(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Dispatches on the Operation query value; only Add, List and GetInnerIDFromGuid set a
        /// result, so every other operation returns null, and an unknown or missing Operation
        /// throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
				// Only form fields that are present are copied, so a key absent from the
				// dictionary stays untouched by Add's normalisation, while a field posted empty
				// becomes an empty string that Add later turns into DBNull for the keys it checks.
				Dictionary<string, object> changes = new Dictionary<string, object>();
                string temp = null;
				temp = context.Request.Form["ID"];if (temp != null) { changes["P1998_7_74"] = temp; }
				// Keys with Lang appended hold per-language values, so a request only writes the
				// current language's copy of that field.
				temp = context.Request.Form["Name"];if (temp != null) { changes["P1998_7_77" + Lang] = temp; }
				temp = context.Request.Form["Style"];if (temp != null) { changes["P1998_7_275"] = temp; }
				temp = context.Request.Form["ParentID"];if (temp != null) { changes["P1998_7_76"] = temp; }
				temp = context.Request.Form["Picture"];if (temp != null) { changes["P1998_7_78" + Lang] = temp; }
				temp = context.Request.Form["MetaKeywords"];if (temp != null) { changes["P1998_7_81" + Lang] = temp; }
				temp = context.Request.Form["MetaDescription"];if (temp != null) { changes["P1998_7_82" + Lang] = temp; }
				temp = context.Request.Form["IsRecommended"];if (temp != null) { changes["P1998_7_86"] = temp; }
				temp = context.Request.Form["IsHeld"];if (temp != null) { changes["P1998_7_87"] = temp; }
				temp = context.Request.Form["IsDisplay"];if (temp != null) { changes["P1998_7_274"] = temp; }
				temp = context.Request.Form["PageGenerate"];if (temp != null) { changes["P1998_7_269"] = temp; }
				temp = context.Request.Form["PageTemplate"];if (temp != null) { changes["P1998_7_270"] = temp; }
				temp = context.Request.Form["PageID"];if (temp != null) { changes["P1998_7_271"] = temp; }
				temp = context.Request.Form["PageExtension"];if (temp != null) { changes["P1998_7_272"] = temp; }
				temp = context.Request.Form["PageUrl"];if (temp != null) { changes["P1998_7_273"] = temp; }
                result = Add(changes);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 returns 0 for a missing ID and throws FormatException for
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
				Dictionary<string, object> changes = new Dictionary<string, object>();
                string temp = null;
				// Same field-to-key mapping as the Add branch; any change to one list must be
				// mirrored in the other.
				temp = context.Request.Form["ID"];if (temp != null) { changes["P1998_7_74"] = temp; }
				temp = context.Request.Form["Name"];if (temp != null) { changes["P1998_7_77" + Lang] = temp; }
				temp = context.Request.Form["Style"];if (temp != null) { changes["P1998_7_275"] = temp; }
				temp = context.Request.Form["ParentID"];if (temp != null) { changes["P1998_7_76"] = temp; }
				temp = context.Request.Form["Picture"];if (temp != null) { changes["P1998_7_78" + Lang] = temp; }
				temp = context.Request.Form["MetaKeywords"];if (temp != null) { changes["P1998_7_81" + Lang] = temp; }
				temp = context.Request.Form["MetaDescription"];if (temp != null) { changes["P1998_7_82" + Lang] = temp; }
				temp = context.Request.Form["IsRecommended"];if (temp != null) { changes["P1998_7_86"] = temp; }
				temp = context.Request.Form["IsHeld"];if (temp != null) { changes["P1998_7_87"] = temp; }
				temp = context.Request.Form["IsDisplay"];if (temp != null) { changes["P1998_7_274"] = temp; }
				temp = context.Request.Form["PageGenerate"];if (temp != null) { changes["P1998_7_269"] = temp; }
				temp = context.Request.Form["PageTemplate"];if (temp != null) { changes["P1998_7_270"] = temp; }
				temp = context.Request.Form["PageID"];if (temp != null) { changes["P1998_7_271"] = temp; }
				temp = context.Request.Form["PageExtension"];if (temp != null) { changes["P1998_7_272"] = temp; }
				temp = context.Request.Form["PageUrl"];if (temp != null) { changes["P1998_7_273"] = temp; }
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (operation == "Display")
            {
                // ID holds several inner IDs separated by '|'; for example "3||5|" splits into
                // "3", "", "5", "", the empty parts are skipped, and Display runs for 3 and then
                // 5. A missing ID makes ids null and Split throws.
                string ids = context.Request.QueryString["ID"];
                string[] iids = ids.Split('|');
                for (int i = 0; i < iids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(iids[i]))
                    {
                        // Each ID is handled on its own, so a failure part way leaves the earlier
                        // IDs already changed.
                        Display(Convert.ToInt32(iids[i]));
                    }
                }
            }
            else if (operation == "UnDisplay")
            {
                string ids = context.Request.QueryString["ID"];
                string[] iids = ids.Split('|');
                for (int i = 0; i < iids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(iids[i]))
                    {
                        UnDisplay(Convert.ToInt32(iids[i]));
                    }
                }
            }
            else if (operation == "Recommend")
            {
                string ids = context.Request.QueryString["ID"];
                string[] iids = ids.Split('|');
                for (int i = 0; i < iids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(iids[i]))
                    {
                        Recommend(Convert.ToInt32(iids[i]));
                    }
                }
            }
            else if (operation == "UnRecommend")
            {
                string ids = context.Request.QueryString["ID"];
                string[] iids = ids.Split('|');
                for (int i = 0; i < iids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(iids[i]))
                    {
                        UnRecommend(Convert.ToInt32(iids[i]));
                    }
                }
            }
            else if (operation == "Hold")
            {
                string ids = context.Request.QueryString["ID"];
                string[] iids = ids.Split('|');
                for (int i = 0; i < iids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(iids[i]))
                    {
                        Hold(Convert.ToInt32(iids[i]));
                    }
                }
            }
            else if (operation == "UnHold")
            {
                string ids = context.Request.QueryString["ID"];
                string[] iids = ids.Split('|');
                for (int i = 0; i < iids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(iids[i]))
                    {
                        UnHold(Convert.ToInt32(iids[i]));
                    }
                }
            }
            else if (operation == "Move")
            {
                // Both positions are passed unchanged to the data layer's Move; a missing From or
                // To becomes 0.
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
                string temp = null;
                // -1 stands for a value that was not supplied and is passed through to the data
                // layer's List as is.
                int page = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null)
                {
                    page = Convert.ToInt32(temp);
                }
                int pageSize = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null)
                {
                    pageSize = Convert.ToInt32(temp);
                }

                // Condition and Sort are passed straight to the data layer's List; either may be
                // null when absent from the query.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // new Guid throws on null or text that is not a GUID, so this operation requires a
                // well-formed ID.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else
            {
                // The message is a language resource key rather than readable text.
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// Upload entry point called by the base with isLast false and then true for a field; only
        /// the UploadPicture operation is accepted.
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
		/// Refreshes through the base SmartUpdate the record with this id and then each of its
		/// ancestors; id may be an inner int ID or a Guid, since the data layer's Get is called
		/// with both.
		/// </summary>
		private void SmartUpdate(object id)
        {
            ((IDalBase)Dal).CheckRight = false;
            // The data layer's CheckRight is switched off before this Get and the later parent
            // reads, so these reads run without its right check.
            Dictionary<string, object> dbModel = ((IDalBase)Dal).Get(id);

            // The arguments are the record's values under the four keys filled from the PageID,
            // PageExtension, PageGenerate and PageTemplate form fields.
            SmartUpdate("MovieCategory", dbModel["P1998_7_271"], dbModel["P1998_7_272"], dbModel["P1998_7_269"], dbModel["P1998_7_270"], false);

            // Walks up through each record's parent key, filled from ParentID, and stops once that
            // value equals Guid.Empty; a chain of depth three makes three base calls.
            while (!object.Equals(dbModel["P1998_7_76"], Guid.Empty))
            {
                dbModel = ((IDalBase)Dal).Get((object)(Guid)dbModel["P1998_7_76"]);
                SmartUpdate("MovieCategory", dbModel["P1998_7_271"], dbModel["P1998_7_272"], dbModel["P1998_7_269"], dbModel["P1998_7_270"], false);
            }
            // One last call with every argument null follows the walk.
            SmartUpdate(null, null, null, null, null, null);
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Maps a record's Guid to the integer ID used by Modify, Delete and the flag methods; no
        /// right check is done.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {return ((IDalBase)Dal).GetInnerIDFromGuid(guid);}

        public Guid GetGuidFromInnerID(object id)
        {return ((IDalBase)Dal).GetGuidFromInnerID(id);}

        /// <summary>
        /// With CheckRight set, the inner ID is first turned into the record's Guid, because
        /// ValidateRight takes a Guid.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            { ValidateRight("Get", ((IDalBase)Dal).GetGuidFromInnerID(id)); }            

            return ((IDalBase)Dal).Get(id);
        }

        /// <summary>
        /// Normalises the item in place, inserts it, and returns the record's Guid, so the caller's
        /// dictionary is altered by this call.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            { ValidateRight("Add", Guid.Empty); }

            // A missing or empty ID gets a new Guid; otherwise a value that is not already a Guid
            // is parsed from its string form and a bad string throws FormatException.
            if (!(item.ContainsKey("P1998_7_74") && item["P1998_7_74"].ToString() != string.Empty ))
            {
                item["P1998_7_74"] = Guid.NewGuid();
            }
            else
            {
                if (!(item["P1998_7_74"] is Guid))
                {
                    item["P1998_7_74"] = new Guid(item["P1998_7_74"].ToString());
                }
            }

            // Each string column checked here stores an empty or null value as DBNull; its value
            // must be a string or the cast throws InvalidCastException.
            if (item.ContainsKey("P1998_7_275"))
            {
                string temp = (string)item["P1998_7_275"];    
				if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_7_275"] = DBNull.Value;
                }
            }

            // An empty parent or the string form of Guid.Empty both become DBNull, so the record
            // is saved without a parent; any other text is parsed into a Guid.
            if (item.ContainsKey("P1998_7_76"))
            {
                string temp = item["P1998_7_76"].ToString();
                if (temp == string.Empty || temp == Guid.Empty.ToString())
                {
                    item["P1998_7_76"] = DBNull.Value;
                }
                else
                {
                    item["P1998_7_76"] = new Guid(temp);
                }
            }

            if (item.ContainsKey("P1998_7_81" + Lang))
            {
                string temp = (string)item["P1998_7_81" + Lang];    
				if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_7_81" + Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_7_82" + Lang))
            {
                string temp = (string)item["P1998_7_82" + Lang];    
				if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_7_82" + Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_7_269"))
            {
                string temp = (string)item["P1998_7_269"];    
				if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_7_269"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_7_270"))
            {
                string temp = (string)item["P1998_7_270"];    
				if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_7_270"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_7_271"))
            {
                string temp = (string)item["P1998_7_271"];    
				if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_7_271"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_7_272"))
            {
                string temp = (string)item["P1998_7_272"];    
				if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_7_272"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1998_7_273"))
            {
                string temp = (string)item["P1998_7_273"];    
				if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_7_273"] = DBNull.Value;
                }
            }

            ((IDalBase)Dal).Add(item);

            // SmartUpdate runs only when the key filled from the PageID field was supplied, and it
            // is keyed by the record's Guid rather than an inner ID.
            if (item.ContainsKey("P1998_7_271"))
            {
                SmartUpdate(item["P1998_7_74"]);
            }

            // Safe to cast, because the first normalisation step always leaves a Guid under this
            // key.
            return (Guid)item["P1998_7_74"];
        }

        /// <summary>
        /// Unlike Add, a missing ID key is left missing here, and no new Guid is created.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase)Dal).GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // Only converts an ID that was supplied; a string that is not a GUID throws.
            if (changes.ContainsKey("P1998_7_74") && !(changes["P1998_7_74"] is Guid))
            {
                changes["P1998_7_74"] = new Guid(changes["P1998_7_74"].ToString());
            }

            if (changes.ContainsKey("P1998_7_275"))
            {
                string temp = (string)changes["P1998_7_275"];    
				if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_7_275"] = DBNull.Value;
                }
            }

            // Same rule as Add: empty or Guid.Empty clears the parent to DBNull, anything else
            // must parse as a Guid.
            if (changes.ContainsKey("P1998_7_76"))
            {
                string temp = changes["P1998_7_76"].ToString();
                if (temp == string.Empty || temp == Guid.Empty.ToString())
                {
                    changes["P1998_7_76"] = DBNull.Value;
                }
                else
                {
                    changes["P1998_7_76"] = new Guid(temp);
                }
            }

            if (changes.ContainsKey("P1998_7_81" + Lang))
            {
                string temp = (string)changes["P1998_7_81" + Lang];    
				if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_7_81" + Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_7_82" + Lang))
            {
                string temp = (string)changes["P1998_7_82" + Lang];    
				if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_7_82" + Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_7_269"))
            {
                string temp = (string)changes["P1998_7_269"];    
				if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_7_269"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_7_270"))
            {
                string temp = (string)changes["P1998_7_270"];    
				if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_7_270"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_7_271"))
            {
                string temp = (string)changes["P1998_7_271"];    
				if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_7_271"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_7_272"))
            {
                string temp = (string)changes["P1998_7_272"];    
				if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_7_272"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1998_7_273"))
            {
                string temp = (string)changes["P1998_7_273"];    
				if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_7_273"] = DBNull.Value;
                }
            }

            ((IDalBase)Dal).Modify(id, changes);

            // SmartUpdate runs after every Modify, whatever fields changed, so the record and all
            // its ancestors are refreshed.
            SmartUpdate(id);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase)Dal).GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Reads through this class's Get, which repeats the right check when CheckRight is
            // set.
            Dictionary<string, object> changes = Get(id);
            string filePath = changes["P1998_7_78"].ToString();
            string pictureDir = Manager.GetDataPath(InstanceID, Lang) + "movie_category/";
            // The stored picture is deleted only if its path starts with "/" and with the data
            // path's movie_category folder (ignoring case), holds no "..", and exists on disk; any
            // other path leaves the file in place.
            if (filePath.StartsWith("/") && filePath.StartsWith(pictureDir, StringComparison.InvariantCultureIgnoreCase) && !filePath.Contains("..") && File.Exists(Manager.MapPath(filePath)))
            {
                File.Delete(Manager.MapPath(filePath));
            }

            // Runs before the row is deleted, since SmartUpdate reads the record and its parents
            // back through the data layer.
            SmartUpdate(id);

            ((IDalBase)Dal).Delete(id);
        }

        /// <summary>
        /// Display, UnDisplay, Recommend, UnRecommend, Hold and UnHold each set one boolean column
        /// to a fixed value through Modify on the data layer, then refresh the record and its
        /// ancestors.
        /// </summary>
        public void Display(int id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase)Dal).GetGuidFromInnerID(id);
                ValidateRight("Display", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // This key is filled by the IsDisplay form field; true here, false in UnDisplay.
            changes["P1998_7_274"] = true;
            ((IDalBase)Dal).Modify(id, changes);
            SmartUpdate(id);
        }

        public void UnDisplay(int id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase)Dal).GetGuidFromInnerID(id);
                ValidateRight("UnDisplay", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1998_7_274"] = false;
            ((IDalBase)Dal).Modify(id, changes);
            SmartUpdate(id);
        }

        public void Recommend(int id)
        {
            if (CheckRight)
            { ValidateRight("Recommend", ((IDalBase)Dal).GetGuidFromInnerID(id)); }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // This key is filled by the IsRecommended form field.
            changes["P1998_7_86"] = true;
            ((IDalBase)Dal).Modify(id, changes);
            SmartUpdate(id);
        }

        public void UnRecommend(int id)
        {
            if (CheckRight)
            { ValidateRight("UnRecommend", ((IDalBase)Dal).GetGuidFromInnerID(id)); }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1998_7_86"] = false;
            ((IDalBase)Dal).Modify(id, changes);
            SmartUpdate(id);
        }

        public void Hold(int id)
        {
            if (CheckRight)
            { ValidateRight("Hold", ((IDalBase)Dal).GetGuidFromInnerID(id)); }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // This key is filled by the IsHeld form field.
            changes["P1998_7_87"] = true;
            ((IDalBase)Dal).Modify(id, changes);
            SmartUpdate(id);
        }

        public void UnHold(int id)
        {
            if (CheckRight)
            { ValidateRight("UnHold", ((IDalBase)Dal).GetGuidFromInnerID(id)); }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1998_7_87"] = false;
            ((IDalBase)Dal).Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// Right is checked against Guid.Empty, not a specific record, and only the record at From
        /// is refreshed afterwards.
        /// </summary>
        public void Move(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }

            // Calls the data layer directly through the typed Dal, since Move is declared on the
            // movie category data interface.
            Dal.Move(from, to);
            SmartUpdate(from);
        }

        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            { ValidateRight("MoveRecommend", Guid.Empty);}

            Dal.MoveRecommend(from, to);
            SmartUpdate(from);
        }

        public void MoveHold(int from, int to)
        {
            if (CheckRight)
            { ValidateRight("MoveHold", Guid.Empty); }

            Dal.MoveHold(from, to);
            SmartUpdate(from);
        }

        /// <summary>
        /// Page and pageSize may be -1 when ExecuteService received none; the data layer decides
        /// what that means.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            { ValidateRight("List", Guid.Empty); }

            return ((IDalBase)Dal).List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// No right check is made here, unlike List.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return ((IDalBase)Dal).GetRecordCount(condition);
        }

        /// <summary>
        /// Called twice per upload: with isLast false it decides the target path in uploadFile,
        /// with isLast true it stores that path on the record.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            { ValidateRight("UploadPicture", ((IDalBase)Dal).GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"]))); }

            HttpRequest request = HttpContext.Current.Request;

            int id = Convert.ToInt32(request.QueryString["ID"]);

            if (!isLast)
            {
                // The folder is created before the path is returned, so the file can be written
                // there.
                string dir = Manager.GetDataPath(InstanceID, Lang) + "movie_category/";
                Manager.MakeSureFolderExist(Manager.MapPath(dir));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // With UploadFileNameBySystem true, ID 12 and a .jpg upload give dir + "12_" +
                    // a 14-digit timestamp + ".jpg"; otherwise only the client's file name is
                    // kept, so an equal name overwrites.
                    uploadFile = dir + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = dir + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                // Reads the stored picture path before it is overwritten, so the earlier file can
                // be removed.
                Dictionary<string, object> changes = ((IDalBase)Dal).Get(id);
                string filePath = changes["P1998_7_78"].ToString();
                // The earlier file is deleted only if it differs from the new path (ignoring
                // case), lies under the movie_category folder, has no "..", and exists.
                if (!filePath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && filePath.StartsWith(Manager.GetDataPath(InstanceID, Lang) + "movie_category/", StringComparison.InvariantCultureIgnoreCase) && !filePath.Contains("..") && File.Exists(Manager.MapPath(filePath)))
                {
                    File.Delete(Manager.MapPath(filePath));
                }

                // The watermark is applied to the saved file on disk before its path is recorded.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }
                changes = new Dictionary<string, object>();
                // Stores the path under the current language's picture key.
                changes["P1998_7_78" + Lang] = uploadFile;
                ((IDalBase)Dal).Modify(id, changes);
                SmartUpdate(id);
            }
        }

        #endregion

        /// <summary>
        /// Casts the base DalBase to the movie category data interface, giving access to Move,
        /// MoveRecommend and MoveHold.
        /// </summary>
        private QuanoRen.MovieModule.Dal.IMovieCategory Dal
        {
            get { return (QuanoRen.MovieModule.Dal.IMovieCategory)DalBase; }
        }
    }
}
