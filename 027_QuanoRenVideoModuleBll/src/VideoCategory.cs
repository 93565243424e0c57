/*
 * Handles creating, editing, deleting, flag toggling, reordering, listing and picture uploads for
 * video category records, between HTTP requests and a data object reached through the Dal
 * property. ExecuteService reads the Operation query value, copies form or query fields into
 * dictionaries keyed by storage names such as P1989_9_138, and calls the matching public method.
 * When CheckRight is set, public methods first call ValidateRight, then normalize input and write
 * through Dal. Most writes then call the private SmartUpdate, which walks from the changed
 * category up its parent chain. Picture uploads arrive through NortefenUpload in two phases marked
 * by isLast: one chooses the target path, the other stores it and removes the replaced file.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Data;
namespace QuanoRen.VideoModule.Bll
{
    /// <summary>
    /// Name, Picture, MetaKeywords and MetaDescription are stored under a key with Lang appended,
    /// so each language has its own value; the other fields use one key shared by every language.
    /// </summary>
    public class VideoCategory : DbObjectBase, QuanoRen.VideoModule.Interface.IVideoCategory
    {
        public VideoCategory(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) { }
        /// <summary>
        /// Only Add, List and GetInnerIDFromGuid set a return value, so every other operation
        /// returns null. Any Operation not matched here, including a missing one, throws an
        /// Exception whose message is lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only fields present in the posted form are copied, so an absent field leaves its
                // key out entirely. A field that is present but empty is passed on as an empty
                // string, and Add turns it into DBNull for the style, parent, meta and page keys.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string temp = null;
                temp = context.Request.Form["ID"];
                if (temp != null) item["P1989_9_138"] = temp;
                temp = context.Request.Form["Name"];
                if (temp != null) item["P1989_9_141" + Lang] = temp;
                temp = context.Request.Form["Style"];
                if (temp != null) item["P1989_9_367"] = temp;
                temp = context.Request.Form["ParentID"];
                if (temp != null) item["P1989_9_140"] = temp;
                temp = context.Request.Form["Picture"];
                if (temp != null) item["P1989_9_142" + Lang] = temp;
                temp = context.Request.Form["MetaKeywords"];
                if (temp != null) item["P1989_9_145" + Lang] = temp;
                temp = context.Request.Form["MetaDescription"];
                if (temp != null) item["P1989_9_146" + Lang] = temp;
                temp = context.Request.Form["IsRecommended"];
                if (temp != null) item["P1989_9_150"] = temp;
                temp = context.Request.Form["IsHeld"];
                if (temp != null) item["P1989_9_151"] = temp;
                temp = context.Request.Form["IsDisplay"];
                if (temp != null) item["P1989_9_366"] = temp;
                temp = context.Request.Form["PageGenerate"];
                if (temp != null) item["P1989_9_361"] = temp;
                temp = context.Request.Form["PageTemplate"];
                if (temp != null) item["P1989_9_362"] = temp;
                temp = context.Request.Form["PageID"];
                if (temp != null) item["P1989_9_363"] = temp;
                temp = context.Request.Form["PageExtension"];
                if (temp != null) item["P1989_9_364"] = temp;
                temp = context.Request.Form["PageUrl"];
                if (temp != null) item["P1989_9_365"] = temp;
                returnValue = Add(item);
            }
            else if (operation == "Modify")
            {
                // A missing ID query value reaches Convert.ToInt32 as null and becomes 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string temp = null;
                // The form ID is the record's Guid text, separate from the integer query ID that
                // selects the row; Modify parses it to a Guid when it is sent.
                temp = context.Request.Form["ID"];
                if (temp != null) changes["P1989_9_138"] = temp;
                temp = context.Request.Form["Name"];
                if (temp != null) changes["P1989_9_141" + Lang] = temp;
                temp = context.Request.Form["Style"];
                if (temp != null) changes["P1989_9_367"] = temp;
                temp = context.Request.Form["ParentID"];
                if (temp != null) changes["P1989_9_140"] = temp;
                temp = context.Request.Form["Picture"];
                if (temp != null) changes["P1989_9_142" + Lang] = temp;
                temp = context.Request.Form["MetaKeywords"];
                if (temp != null) changes["P1989_9_145" + Lang] = temp;
                temp = context.Request.Form["MetaDescription"];
                if (temp != null) changes["P1989_9_146" + Lang] = temp;
                temp = context.Request.Form["IsRecommended"];
                if (temp != null) changes["P1989_9_150"] = temp;
                temp = context.Request.Form["IsHeld"];
                if (temp != null) changes["P1989_9_151"] = temp;
                temp = context.Request.Form["IsDisplay"];
                if (temp != null) changes["P1989_9_366"] = temp;
                temp = context.Request.Form["PageGenerate"];
                if (temp != null) changes["P1989_9_361"] = temp;
                temp = context.Request.Form["PageTemplate"];
                if (temp != null) changes["P1989_9_362"] = temp;
                temp = context.Request.Form["PageID"];
                if (temp != null) changes["P1989_9_363"] = temp;
                temp = context.Request.Form["PageExtension"];
                if (temp != null) changes["P1989_9_364"] = temp;
                temp = context.Request.Form["PageUrl"];
                if (temp != null) changes["P1989_9_365"] = temp;
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (operation == "Display")
            {
                // ID holds several inner IDs separated by '|'. Empty pieces are skipped, so 3||7|
                // calls Display(3) and then Display(7). Each ID gets its own call, so if one
                // throws, the earlier calls have already run. A missing ID leaves ids null, and
                // Split then throws.
                string ids = context.Request.QueryString["ID"];
                string[] itemIDs = ids.Split('|');
                for (int i = 0; i < itemIDs.Length; i++)
                    if (!string.IsNullOrEmpty(itemIDs[i])) Display(Convert.ToInt32(itemIDs[i]));
            }
            else if (operation == "UnDisplay")
            {
                // Same '|'-separated handling as Display, with one UnDisplay call per non-empty
                // piece.
                string ids = context.Request.QueryString["ID"];
                string[] itemIDs = ids.Split('|');
                for (int i = 0; i < itemIDs.Length; i++)
                    if (!string.IsNullOrEmpty(itemIDs[i])) UnDisplay(Convert.ToInt32(itemIDs[i]));
            }
            else if (operation == "Recommend")
            {
                string ids = context.Request.QueryString["ID"];
                string[] itemIDs = ids.Split('|');
                for (int i = 0; i < itemIDs.Length; i++)
                    if (!string.IsNullOrEmpty(itemIDs[i])) Recommend(Convert.ToInt32(itemIDs[i]));
            }
            else if (operation == "UnRecommend")
            {
                string ids = context.Request.QueryString["ID"];
                string[] itemIDs = ids.Split('|');
                for (int i = 0; i < itemIDs.Length; i++)
                    if (!string.IsNullOrEmpty(itemIDs[i])) UnRecommend(Convert.ToInt32(itemIDs[i]));
            }
            else if (operation == "Hold")
            {
                string ids = context.Request.QueryString["ID"];
                string[] itemIDs = ids.Split('|');
                for (int i = 0; i < itemIDs.Length; i++)
                    if (!string.IsNullOrEmpty(itemIDs[i])) Hold(Convert.ToInt32(itemIDs[i]));
            }
            else if (operation == "UnHold")
            {
                string ids = context.Request.QueryString["ID"];
                string[] itemIDs = ids.Split('|');
                for (int i = 0; i < itemIDs.Length; i++)
                    if (!string.IsNullOrEmpty(itemIDs[i])) UnHold(Convert.ToInt32(itemIDs[i]));
            }
            else if (operation == "Move")
            {
                // From and To go straight to Move. Missing values become 0, and SmartUpdate later
                // reads From as a record ID.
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
                // Page and PageSize stay -1 when they are absent and are passed to List in that
                // form.
                int page = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null) page = Convert.ToInt32(temp);
                int pageSize = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null) pageSize = Convert.ToInt32(temp);
                // Condition and Sort are forwarded as raw query text, and either may be null;
                // nothing here inspects them.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                returnValue = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws FormatException for text that is not a Guid, and
                // ArgumentNullException when ID is missing.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                returnValue = GetInnerIDFromGuid(guid);
            }
            else throw new Exception("lang_header_param");
            return returnValue;
        }
        /// <summary>
        /// Only the UploadPicture operation is accepted. The ref path is forwarded so that
        /// UploadPicture can rewrite it during the first phase.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
            {
                UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else throw new Exception("lang_header_param");
        }
        /// <summary>
        /// Reads the record by id, which may be an int or a Guid because Dal.Get takes object. It
        /// passes the values mapped from PageID, PageExtension, PageGenerate and PageTemplate to
        /// the base SmartUpdate, then repeats this for the record named by P1989_9_140 while that
        /// value is not Guid.Empty. For example, for category C with parent B, whose own parent
        /// value is Guid.Empty, the base is called for C, then for B, and the loop stops. The final
        /// call passes null for every argument.
        /// </summary>
        private void SmartUpdate(object id)
        {
            Dictionary<string, object> category = Dal.Get(id);
            base.SmartUpdate("VideoCategory", category["P1989_9_363"], category["P1989_9_364"], category["P1989_9_361"], category["P1989_9_362"], false);
            while (!object.Equals(category["P1989_9_140"], Guid.Empty))
            {
                category = Dal.Get((Guid)category["P1989_9_140"]);
                base.SmartUpdate("VideoCategory", category["P1989_9_363"], category["P1989_9_364"], category["P1989_9_361"], category["P1989_9_362"], false);
            }
            base.SmartUpdate(null, null, null, null, null, null);
        }
        /// <summary>
        /// Both ID conversions skip the CheckRight test and go straight to Dal. The other methods
        /// use GetGuidFromInnerID to get the Guid that ValidateRight takes.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }
        /// <summary>
        /// The inner ID is turned into a Guid only for the rights check; the record itself is read
        /// with the original id.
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
        /// Returns the record's Guid, which is generated here when needed. The item dictionary is
        /// normalized in place, so after the call the caller's dictionary holds Guid and DBNull
        /// values.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            // A missing or empty ID gets Guid.NewGuid(). Any other value that is not already a
            // Guid is parsed from its string form, which throws FormatException if the text is not
            // a Guid.
            if (!item.ContainsKey("P1989_9_138") || item["P1989_9_138"].ToString() == string.Empty) item["P1989_9_138"] = Guid.NewGuid();
            else if(!(item["P1989_9_138"] is Guid)) item["P1989_9_138"] = new Guid(item["P1989_9_138"].ToString());
            // The string casts below throw InvalidCastException if a direct caller stores a
            // non-string under these keys. ExecuteService supplies only strings.
            if (item.ContainsKey("P1989_9_367"))
            {
                string style = (string)item["P1989_9_367"];
                if (string.IsNullOrEmpty(style)) item["P1989_9_367"] = DBNull.Value;
            }
            // The parent value becomes DBNull for an empty string or the text of Guid.Empty; any
            // other value is parsed into a Guid.
            if (item.ContainsKey("P1989_9_140"))
            {
                string temp = item["P1989_9_140"].ToString();
                if (temp == string.Empty || temp == Guid.Empty.ToString()) item["P1989_9_140"] = DBNull.Value;
                else item["P1989_9_140"] = new Guid(temp);
            }
            // The Lang suffix here must match the one ExecuteService appends, otherwise the key is
            // not found and an empty value is stored as-is.
            if (item.ContainsKey("P1989_9_145" + Lang))
            {
                string metaKeywords = (string)item["P1989_9_145" + Lang];
                if (string.IsNullOrEmpty(metaKeywords)) item["P1989_9_145" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1989_9_146" + Lang))
            {
                string metaDescription = (string)item["P1989_9_146" + Lang];
                if (string.IsNullOrEmpty(metaDescription)) item["P1989_9_146" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1989_9_361"))
            {
                string pageGenerate = (string)item["P1989_9_361"];
                if (string.IsNullOrEmpty(pageGenerate)) item["P1989_9_361"] = DBNull.Value;
            }
            if (item.ContainsKey("P1989_9_362"))
            {
                string pageTemplate = (string)item["P1989_9_362"];
                if (string.IsNullOrEmpty(pageTemplate)) item["P1989_9_362"] = DBNull.Value;
            }
            if (item.ContainsKey("P1989_9_363"))
            {
                string pageID = (string)item["P1989_9_363"];
                if (string.IsNullOrEmpty(pageID)) item["P1989_9_363"] = DBNull.Value;
            }
            if (item.ContainsKey("P1989_9_364"))
            {
                string pageExtension = (string)item["P1989_9_364"];
                if (string.IsNullOrEmpty(pageExtension)) item["P1989_9_364"] = DBNull.Value;
            }
            if (item.ContainsKey("P1989_9_365"))
            {
                string pageUrl = (string)item["P1989_9_365"];
                if (string.IsNullOrEmpty(pageUrl)) item["P1989_9_365"] = DBNull.Value;
            }
            // Dal.Add must come first because SmartUpdate reads the new row back through Dal.Get
            // using its Guid.
            Dal.Add(item);
            // SmartUpdate runs only when the P1989_9_363 key (mapped from PageID) was supplied,
            // even if its value became DBNull; otherwise it is skipped for a new record.
            if (item.ContainsKey("P1989_9_363")) SmartUpdate(item["P1989_9_138"]);
            return (Guid)item["P1989_9_138"];
        }
        /// <summary>
        /// Unlike Add, a missing ID key is left alone here, and SmartUpdate runs after every modify
        /// regardless of which keys changed.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            // A supplied ID string is parsed to a Guid; invalid text throws FormatException before
            // anything is written.
            if (changes.ContainsKey("P1989_9_138") && !(changes["P1989_9_138"] is Guid)) changes["P1989_9_138"] = new Guid(changes["P1989_9_138"].ToString());
            if (changes.ContainsKey("P1989_9_367"))
            {
                string style = (string)changes["P1989_9_367"];
                if (string.IsNullOrEmpty(style)) changes["P1989_9_367"] = DBNull.Value;
            }
            // The same parent rule as Add: an empty string or Guid.Empty text becomes DBNull, and
            // anything else is parsed as a Guid.
            if (changes.ContainsKey("P1989_9_140"))
            {
                string temp = changes["P1989_9_140"].ToString();
                if (temp == string.Empty || temp == Guid.Empty.ToString()) changes["P1989_9_140"] = DBNull.Value;
                else changes["P1989_9_140"] = new Guid(temp);
            }
            if (changes.ContainsKey("P1989_9_145" + Lang))
            {
                string metaKeywords = (string)changes["P1989_9_145" + Lang];
                if (string.IsNullOrEmpty(metaKeywords)) changes["P1989_9_145" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1989_9_146" + Lang))
            {
                string metaDescription = (string)changes["P1989_9_146" + Lang];
                if (string.IsNullOrEmpty(metaDescription)) changes["P1989_9_146" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1989_9_361"))
            {
                string pageGenerate = (string)changes["P1989_9_361"];
                if (string.IsNullOrEmpty(pageGenerate)) changes["P1989_9_361"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1989_9_362"))
            {
                string pageTemplate = (string)changes["P1989_9_362"];
                if (string.IsNullOrEmpty(pageTemplate)) changes["P1989_9_362"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1989_9_363"))
            {
                string pageID = (string)changes["P1989_9_363"];
                if (string.IsNullOrEmpty(pageID)) changes["P1989_9_363"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1989_9_364"))
            {
                string pageExtension = (string)changes["P1989_9_364"];
                if (string.IsNullOrEmpty(pageExtension)) changes["P1989_9_364"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1989_9_365"))
            {
                string pageUrl = (string)changes["P1989_9_365"];
                if (string.IsNullOrEmpty(pageUrl)) changes["P1989_9_365"] = DBNull.Value;
            }
            // The changes dictionary has been normalized in place, so the caller sees the Guid and
            // DBNull values afterwards.
            Dal.Modify(id, changes);
            SmartUpdate(id);
        }
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            // Get runs its own rights check under "Get" when CheckRight is set, so that check
            // applies to a delete as well.
            Dictionary<string, object> category = Get(id);
            // The file is removed from disk only when the value starts with / and resolves inside
            // the category picture folder. Other values, such as full URLs, leave any file in
            // place.
            string uploadFile = category["P1989_9_142"].ToString();
            if (uploadFile.StartsWith("/") && IsInPictureFolder(uploadFile) && File.Exists(Manager.MapPath(uploadFile))) File.Delete(Manager.MapPath(uploadFile));
            // SmartUpdate must run before Dal.Delete, because it reads this record and its parents
            // back through Dal.Get.
            SmartUpdate(id);
            Dal.Delete(id);
        }
        /// <summary>
        /// Each flag setter writes one boolean key and then runs SmartUpdate for the record's
        /// chain. Display and UnDisplay use P1989_9_366, Recommend and UnRecommend use P1989_9_150,
        /// and Hold and UnHold use P1989_9_151.
        /// </summary>
        public void Display(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Display", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1989_9_366"] = true;
            Dal.Modify(id, changes);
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
            changes["P1989_9_366"] = false;
            Dal.Modify(id, changes);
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
            changes["P1989_9_150"] = true;
            Dal.Modify(id, changes);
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
            changes["P1989_9_150"] = false;
            Dal.Modify(id, changes);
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
            changes["P1989_9_151"] = true;
            Dal.Modify(id, changes);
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
            changes["P1989_9_151"] = false;
            Dal.Modify(id, changes);
            SmartUpdate(id);
        }
        /// <summary>
        /// The rights check uses Guid.Empty rather than a per-record Guid. SmartUpdate follows only
        /// the from record's parent chain, not the one for to.
        /// </summary>
        public void Move(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }
            Dal.Move(from, to);
            SmartUpdate(from);
        }
        /// <summary>
        /// Same rights and SmartUpdate handling as Move, with the reordering done by
        /// Dal.MoveRecommend.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }
            Dal.MoveRecommend(from, to);
            SmartUpdate(from);
        }
        /// <summary>
        /// Same handling again, with the reordering done by Dal.MoveHold.
        /// </summary>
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
        /// page, pageSize, condition and sort pass to Dal.List unchanged; this method does not
        /// inspect them.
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
        /// Unlike List, this count is made without any rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }
        /// <summary>
        /// Runs in two phases chosen by isLast. When isLast is false, it only picks the
        /// destination: the category folder under the instance data path, created if needed, with a
        /// file name either generated or taken from the upload. When isLast is true, uploadFile is
        /// treated as the saved file's site path: an older picture at a different path is removed,
        /// a watermark may be added, and the path is stored under the Lang-suffixed picture key.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // The rights check reads ID from the query string itself; a missing ID becomes 0
                // before the Guid lookup.
                ValidateRight("UploadPicture", GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                string dir = Manager.GetDataPath(InstanceID, Lang) + "video_category/";
                Manager.MakeSureFolderExist(Manager.MapPath(dir));
                // With UploadFileNameBySystem true, ID 12 and an upload named a.JPG give the
                // folder path plus 12_, the 14-digit yyyyMMddHHmmss local time and .JPG. Otherwise
                // Path.GetFileName keeps only the name and drops any folder part sent by the
                // client. A missing value converts to false, and non-boolean text throws
                // FormatException.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = dir + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else
                    uploadFile = dir + Path.GetFileName(uploadFile);
            }
            else
            {
                // The stored value under P1989_9_142 is compared with the new path ignoring case,
                // so an upload that lands on the same path is not deleted. A different old path is
                // removed only under the same / and folder checks that Delete uses.
                Dictionary<string, object> movieCate = Dal.Get(id);
                string currentUploadFile = movieCate["P1989_9_142"].ToString();
                if (!currentUploadFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && currentUploadFile.StartsWith("/") && IsInPictureFolder(currentUploadFile) && File.Exists(Manager.MapPath(currentUploadFile))) File.Delete(Manager.MapPath(currentUploadFile));
                // AddWaterMark receives the physical path from MapPath and runs before the new
                // path is saved.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1989_9_142" + Lang] = uploadFile;
                Dal.Modify(id, changes);
                // SmartUpdate then covers this category and its parents.
                SmartUpdate(id);
            }
        }
        private bool IsInPictureFolder(string path)
        {
            // GetFullPath resolves . and .. segments, and the added trailing separator stops a
            // sibling folder such as video_category2 from matching the prefix. For example,
            // video_category/../x.jpg resolves outside the folder and returns false. The
            // comparison ignores case.
            string dir = Path.GetFullPath(Manager.MapPath(Manager.GetDataPath(InstanceID, Lang) + "video_category/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(Manager.MapPath(path)).StartsWith(dir, StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Casts the base DalBase on every access; if DalBase is not a
        /// VideoModule.Dal.IVideoCategory, the cast throws InvalidCastException.
        /// </summary>
        private VideoModule.Dal.IVideoCategory Dal
        {
            get { return (VideoModule.Dal.IVideoCategory)base.DalBase; }
        }
    }
}
