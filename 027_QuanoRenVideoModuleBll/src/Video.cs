/*
 * Turns HTTP service calls and uploads into operations on video records and on link rows tying
 * videos to tags, people and albums, with storage delegated to a data layer. Video writes check
 * rights, normalise posted values (empty text to DBNull, id text to Guid), write through Dal, then
 * keep disk files in step, deleting replaced pictures, thumbnails, play, download and pack files
 * and building pack files from a player template. Most writes end in SmartUpdate, which rereads
 * the record and regenerates pages for the video and what it is filed under. Uploads arrive in two
 * calls: one picks the path, one records it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using QuanoRen.VideoModule.Interface;

namespace QuanoRen.VideoModule.Bll
{
    /// <summary>
    /// Business object for video records. The Dal property below gives it the typed data layer,
    /// while CheckRight, ValidateRight, Manager, InstanceID and Lang come from DbObjectBase, since
    /// none of them is declared in this class.
    /// </summary>
    public class Video : DbObjectBase, IVideo
    {
        public Video(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Reads the Operation query value and runs the matching public method. Only the Add, List,
        /// Get* and GetInnerIDFromGuid branches set results, so every other branch returns null to
        /// the caller. Comparisons are exact and case-sensitive, so "add" falls through to the
        /// final exception.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            Object results = null;
            string op = context.Request.QueryString["Operation"];
            if (op == "Add")
            {
                //Prepare item
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                // Each form field is copied only when present, so an absent field leaves no key at
                // all, and Add later neither normalises nor writes it. Keys for text that varies
                // by language get Lang appended; with Lang "en" the Name field lands under
                // "P1989_10_178en". Add and Modify look up the same suffixed keys, so the
                // suffixing here and there must stay in step.
                value = context.Request.Form["Name"]; if (value != null) { item["P1989_10_178" + Lang] = value; }
                value = context.Request.Form["Style"]; if (value != null) { item["P1989_10_296"] = value; }
                value = context.Request.Form["CategoryID"]; if (value != null) { item["P1989_10_179"] = value; }
                value = context.Request.Form["CategoryName"]; if (value != null) { item["P1989_10_205" + Lang] = value; }
                value = context.Request.Form["CategoryPageGenerate"]; if (value != null) { item["P1989_10_297"] = value; }
                value = context.Request.Form["CategoryPageTemplate"]; if (value != null) { item["P1989_10_298"] = value; }
                value = context.Request.Form["CategoryPageID"]; if (value != null) { item["P1989_10_299"] = value; }
                value = context.Request.Form["CategoryPageExtension"]; if (value != null) { item["P1989_10_300"] = value; }
                value = context.Request.Form["RegionID"]; if (value != null) { item["P1989_10_180"] = value; }
                value = context.Request.Form["RegionName"]; if (value != null) { item["P1989_10_207" + Lang] = value; }
                value = context.Request.Form["RegionPageGenerate"]; if (value != null) { item["P1989_10_301"] = value; }
                value = context.Request.Form["RegionPageTemplate"]; if (value != null) { item["P1989_10_302"] = value; }
                value = context.Request.Form["RegionPageID"]; if (value != null) { item["P1989_10_303"] = value; }
                value = context.Request.Form["RegionPageExtension"]; if (value != null) { item["P1989_10_304"] = value; }
                value = context.Request.Form["LanguageID"]; if (value != null) { item["P1989_10_181"] = value; }
                value = context.Request.Form["LanguageName"]; if (value != null) { item["P1989_10_209" + Lang] = value; }
                value = context.Request.Form["LanguagePageGenerate"]; if (value != null) { item["P1989_10_305"] = value; }
                value = context.Request.Form["LanguagePageTemplate"]; if (value != null) { item["P1989_10_306"] = value; }
                value = context.Request.Form["LanguagePageID"]; if (value != null) { item["P1989_10_307"] = value; }
                value = context.Request.Form["LanguagePageExtension"]; if (value != null) { item["P1989_10_308"] = value; }
                value = context.Request.Form["URL"]; if (value != null) { item["P1989_10_185"] = value; }
                value = context.Request.Form["Download"]; if (value != null) { item["P1989_10_186"] = value; }
                value = context.Request.Form["NeedPack"]; if (value != null) { item["P1989_10_188"] = value; }
                value = context.Request.Form["PlayerID"]; if (value != null) { item["P1989_10_182"] = value; }
                value = context.Request.Form["Picture"]; if (value != null) { item["P1989_10_183"] = value; }
                value = context.Request.Form["Thumbnail"]; if (value != null) { item["P1989_10_184"] = value; }
                value = context.Request.Form["Description"]; if (value != null) { item["P1989_10_222" + Lang] = value; }
                value = context.Request.Form["MetaKeywords"]; if (value != null) { item["P1989_10_195" + Lang] = value; }
                value = context.Request.Form["MetaDescription"]; if (value != null) { item["P1989_10_196" + Lang] = value; }
                value = context.Request.Form["HitCount"]; if (value != null) { item["P1989_10_189"] = value; }
                value = context.Request.Form["Up"]; if (value != null) { item["P1989_10_192"] = value; }
                value = context.Request.Form["Down"]; if (value != null) { item["P1989_10_193"] = value; }
                value = context.Request.Form["Error"]; if (value != null) { item["P1989_10_194"] = value; }
                value = context.Request.Form["IsRecommended"]; if (value != null) { item["P1989_10_200"] = value; }
                value = context.Request.Form["IsHeld"]; if (value != null) { item["P1989_10_201"] = value; }
                value = context.Request.Form["IsChecked"]; if (value != null) { item["P1989_10_197"] = value; }
                value = context.Request.Form["IsDeleted"]; if (value != null) { item["P1989_10_198"] = value; }
                value = context.Request.Form["AlbumNames"]; if (value != null) { item["P1989_10_221" + Lang] = value; }
                value = context.Request.Form["AlbumPageGenerates"]; if (value != null) { item["P1989_10_309"] = value; }
                value = context.Request.Form["AlbumPageTemplates"]; if (value != null) { item["P1989_10_310"] = value; }
                value = context.Request.Form["AlbumPageIDs"]; if (value != null) { item["P1989_10_311"] = value; }
                value = context.Request.Form["AlbumPageExtensions"]; if (value != null) { item["P1989_10_312"] = value; }
                value = context.Request.Form["PersonNames"]; if (value != null) { item["P1989_10_219" + Lang] = value; }
                value = context.Request.Form["PersonPageGenerates"]; if (value != null) { item["P1989_10_313"] = value; }
                value = context.Request.Form["PersonPageTemplates"]; if (value != null) { item["P1989_10_314"] = value; }
                value = context.Request.Form["PersonPageIDs"]; if (value != null) { item["P1989_10_315"] = value; }
                value = context.Request.Form["PersonPageExtensions"]; if (value != null) { item["P1989_10_316"] = value; }
                value = context.Request.Form["TagNames"]; if (value != null) { item["P1989_10_211" + Lang] = value; }
                value = context.Request.Form["TagPageGenerates"]; if (value != null) { item["P1989_10_317"] = value; }
                value = context.Request.Form["TagPageTemplates"]; if (value != null) { item["P1989_10_318"] = value; }
                value = context.Request.Form["TagPageIDs"]; if (value != null) { item["P1989_10_319"] = value; }
                value = context.Request.Form["TagPageExtensions"]; if (value != null) { item["P1989_10_320"] = value; }
                value = context.Request.Form["PageGenerate"]; if (value != null) { item["P1989_10_291"] = value; }
                value = context.Request.Form["PageTemplate"]; if (value != null) { item["P1989_10_292"] = value; }
                value = context.Request.Form["PageID"]; if (value != null) { item["P1989_10_293"] = value; }
                value = context.Request.Form["PageExtension"]; if (value != null) { item["P1989_10_294"] = value; }
                value = context.Request.Form["PageUrl"]; if (value != null) { item["P1989_10_295"] = value; }
                // CreateTime is read only for Add, which parses it or falls back to the current
                // time; the Modify branch reads UpdateTime in its place.
                value = context.Request.Form["CreateTime"]; if (value != null) { item["P1989_10_213"] = value; }
                //do
                results = Add(item);
            }
            else if (op == "Modify")
            {
                //Prepare identifier and changes
                int identifier = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Modify receives only the fields actually posted, so a partial form changes just
                // those columns. ID is parsed with Convert.ToInt32, which yields 0 for a missing
                // value instead of throwing.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["Name"]; if (value != null) { changes["P1989_10_178" + Lang] = value; }
                value = context.Request.Form["Style"]; if (value != null) { changes["P1989_10_296"] = value; }
                value = context.Request.Form["CategoryID"]; if (value != null) { changes["P1989_10_179"] = value; }
                value = context.Request.Form["CategoryName"]; if (value != null) { changes["P1989_10_205" + Lang] = value; }
                value = context.Request.Form["CategoryPageGenerate"]; if (value != null) { changes["P1989_10_297"] = value; }
                value = context.Request.Form["CategoryPageTemplate"]; if (value != null) { changes["P1989_10_298"] = value; }
                value = context.Request.Form["CategoryPageID"]; if (value != null) { changes["P1989_10_299"] = value; }
                value = context.Request.Form["CategoryPageExtension"]; if (value != null) { changes["P1989_10_300"] = value; }
                value = context.Request.Form["RegionID"]; if (value != null) { changes["P1989_10_180"] = value; }
                value = context.Request.Form["RegionName"]; if (value != null) { changes["P1989_10_207" + Lang] = value; }
                value = context.Request.Form["RegionPageGenerate"]; if (value != null) { changes["P1989_10_301"] = value; }
                value = context.Request.Form["RegionPageTemplate"]; if (value != null) { changes["P1989_10_302"] = value; }
                value = context.Request.Form["RegionPageID"]; if (value != null) { changes["P1989_10_303"] = value; }
                value = context.Request.Form["RegionPageExtension"]; if (value != null) { changes["P1989_10_304"] = value; }
                value = context.Request.Form["LanguageID"]; if (value != null) { changes["P1989_10_181"] = value; }
                value = context.Request.Form["LanguageName"]; if (value != null) { changes["P1989_10_209" + Lang] = value; }
                value = context.Request.Form["LanguagePageGenerate"]; if (value != null) { changes["P1989_10_305"] = value; }
                value = context.Request.Form["LanguagePageTemplate"]; if (value != null) { changes["P1989_10_306"] = value; }
                value = context.Request.Form["LanguagePageID"]; if (value != null) { changes["P1989_10_307"] = value; }
                value = context.Request.Form["LanguagePageExtension"]; if (value != null) { changes["P1989_10_308"] = value; }
                value = context.Request.Form["URL"]; if (value != null) { changes["P1989_10_185"] = value; }
                value = context.Request.Form["Download"]; if (value != null) { changes["P1989_10_186"] = value; }
                value = context.Request.Form["NeedPack"]; if (value != null) { changes["P1989_10_188"] = value; }
                value = context.Request.Form["PlayerID"]; if (value != null) { changes["P1989_10_182"] = value; }
                value = context.Request.Form["Picture"]; if (value != null) { changes["P1989_10_183"] = value; }
                value = context.Request.Form["Thumbnail"]; if (value != null) { changes["P1989_10_184"] = value; }
                value = context.Request.Form["Description"]; if (value != null) { changes["P1989_10_222" + Lang] = value; }
                value = context.Request.Form["MetaKeywords"]; if (value != null) { changes["P1989_10_195" + Lang] = value; }
                value = context.Request.Form["MetaDescription"]; if (value != null) { changes["P1989_10_196" + Lang] = value; }
                value = context.Request.Form["HitCount"]; if (value != null) { changes["P1989_10_189"] = value; }
                value = context.Request.Form["Up"]; if (value != null) { changes["P1989_10_192"] = value; }
                value = context.Request.Form["Down"]; if (value != null) { changes["P1989_10_193"] = value; }
                value = context.Request.Form["Error"]; if (value != null) { changes["P1989_10_194"] = value; }
                value = context.Request.Form["IsRecommended"]; if (value != null) { changes["P1989_10_200"] = value; }
                value = context.Request.Form["IsHeld"]; if (value != null) { changes["P1989_10_201"] = value; }
                value = context.Request.Form["IsChecked"]; if (value != null) { changes["P1989_10_197"] = value; }
                value = context.Request.Form["IsDeleted"]; if (value != null) { changes["P1989_10_198"] = value; }
                value = context.Request.Form["AlbumNames"]; if (value != null) { changes["P1989_10_221" + Lang] = value; }
                value = context.Request.Form["AlbumPageGenerates"]; if (value != null) { changes["P1989_10_309"] = value; }
                value = context.Request.Form["AlbumPageTemplates"]; if (value != null) { changes["P1989_10_310"] = value; }
                value = context.Request.Form["AlbumPageIDs"]; if (value != null) { changes["P1989_10_311"] = value; }
                value = context.Request.Form["AlbumPageExtensions"]; if (value != null) { changes["P1989_10_312"] = value; }
                value = context.Request.Form["PersonNames"]; if (value != null) { changes["P1989_10_219" + Lang] = value; }
                value = context.Request.Form["PersonPageGenerates"]; if (value != null) { changes["P1989_10_313"] = value; }
                value = context.Request.Form["PersonPageTemplates"]; if (value != null) { changes["P1989_10_314"] = value; }
                value = context.Request.Form["PersonPageIDs"]; if (value != null) { changes["P1989_10_315"] = value; }
                value = context.Request.Form["PersonPageExtensions"]; if (value != null) { changes["P1989_10_316"] = value; }
                value = context.Request.Form["TagNames"]; if (value != null) { changes["P1989_10_211" + Lang] = value; }
                value = context.Request.Form["TagPageGenerates"]; if (value != null) { changes["P1989_10_317"] = value; }
                value = context.Request.Form["TagPageTemplates"]; if (value != null) { changes["P1989_10_318"] = value; }
                value = context.Request.Form["TagPageIDs"]; if (value != null) { changes["P1989_10_319"] = value; }
                value = context.Request.Form["TagPageExtensions"]; if (value != null) { changes["P1989_10_320"] = value; }
                value = context.Request.Form["PageGenerate"]; if (value != null) { changes["P1989_10_291"] = value; }
                value = context.Request.Form["PageTemplate"]; if (value != null) { changes["P1989_10_292"] = value; }
                value = context.Request.Form["PageID"]; if (value != null) { changes["P1989_10_293"] = value; }
                value = context.Request.Form["PageExtension"]; if (value != null) { changes["P1989_10_294"] = value; }
                value = context.Request.Form["PageUrl"]; if (value != null) { changes["P1989_10_295"] = value; }
                // UpdateTime is optional; when it is omitted, Modify leaves the update-time key
                // out instead of stamping the current time.
                value = context.Request.Form["UpdateTime"]; if (value != null) { changes["P1989_10_214"] = value; }
                //do
                Modify(identifier, changes);
            }
            else if (op == "Delete")
            {
                // ID holds inner integer ids joined by '|', and empty segments are skipped, so
                // "3|7|" runs Delete(3) and then Delete(7). Each id is handled by its own call, so
                // if one throws, the ids before it stay processed. A missing ID leaves ids null,
                // and Split then throws. The Recycle through UnHold branches below repeat this
                // pattern with their own method.
                string ids = context.Request.QueryString["ID"];
                string[] value = ids.Split(new char[] { '|' });
                for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { Delete(Convert.ToInt32(value[i])); } }
            }
            else if (op == "Recycle")
            {
                string ids = context.Request.QueryString["ID"];
                string[] value = ids.Split(new char[] { '|' });
                for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { Recycle(Convert.ToInt32(value[i])); } }
            }
            else if (op == "Recover")
            {
                string ids = context.Request.QueryString["ID"];
                string[] value = ids.Split(new char[] { '|' });
                for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { Recover(Convert.ToInt32(value[i])); } }
            }
            else if (op == "Check")
            {
                string ids = context.Request.QueryString["ID"];
                string[] value = ids.Split(new char[] { '|' });
                for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { Check(Convert.ToInt32(value[i])); } }
            }
            else if (op == "UnCheck")
            {
                string ids = context.Request.QueryString["ID"];
                string[] value = ids.Split(new char[] { '|' });
                for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { UnCheck(Convert.ToInt32(value[i])); } }
            }
            else if (op == "Recommend")
            {
                string ids = context.Request.QueryString["ID"];
                string[] value = ids.Split(new char[] { '|' });
                for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { Recommend(Convert.ToInt32(value[i])); } }
            }
            else if (op == "UnRecommend")
            {
                string ids = context.Request.QueryString["ID"];
                string[] value = ids.Split(new char[] { '|' });
                for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { UnRecommend(Convert.ToInt32(value[i])); } }
            }
            else if (op == "Hold")
            {
                string ids = context.Request.QueryString["ID"];
                string[] value = ids.Split(new char[] { '|' });
                for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { Hold(Convert.ToInt32(value[i])); } }
            }
            else if (op == "UnHold")
            {
                string ids = context.Request.QueryString["ID"];
                string[] value = ids.Split(new char[] { '|' });
                for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { UnHold(Convert.ToInt32(value[i])); } }
            }
            else if (op == "MoveRecommend")
            {
                // From and To are inner ids handed unchanged to the reorder method; missing values
                // become 0 through Convert.ToInt32.
                int _from = Convert.ToInt32(context.Request.QueryString["From"]);
                int _to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveRecommend(_from, _to);
            }
            else if (op == "MoveHold")
            {
                int _from = Convert.ToInt32(context.Request.QueryString["From"]);
                int _to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveHold(_from, _to);
            }
            else if (op == "List")
            {

                string value = null;

                //  pager
                int page = -1;
                // Page and PageSize stay -1 when absent, the same value CreateAllThumbnail passes
                // when it walks every row. A non-numeric value makes Convert.ToInt32 throw.
                value = context.Request.QueryString["Page"]; if (value != null) { page = Convert.ToInt32(value); }
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"]; if (value != null) { pageSize = Convert.ToInt32(value); }
                //  condition
                string condition = context.Request.QueryString["Condition"];
                // Condition and Sort reach Dal.List as raw strings, with no parsing or checking on
                // this side.
                string sort = context.Request.QueryString["Sort"];
                results = List(page, pageSize, condition, sort);
            }
            else if (op == "IncrementHitCount")
            {
                // The counter operations call methods that never call ValidateRight, so they run
                // whatever CheckRight holds.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementHitCount(id);
            }
            else if (op == "IncrementUp")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementUp(id);
            }
            else if (op == "IncrementDown")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementDown(id);
            }
            else if (op == "IncrementError")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementError(id);
            }
            else if (op == "GetHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                results = GetHitCount(id);
            }
            else if (op == "GetUp")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                results = GetUp(id);
            }
            else if (op == "GetDown")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                results = GetDown(id);
            }
            else if (op == "GetError")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                results = GetError(id);
            }
            else if (op == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws FormatException on a malformed ID and
                // ArgumentNullException when ID is missing.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                results = GetInnerIDFromGuid(id);
            }
            else if (op == "Replace")
            {
                // Replace takes its three arguments from the posted form, not the query string,
                // and returns nothing.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];
                Replace(property, from, to);
            }
            else if (op == "CreateAllThumbnail")
            {
                // Regenerates thumbnails across all rows; CreateAllThumbnail decides which rows
                // are skipped.
                CreateAllThumbnail();
            }
            else if (op == "CreateAllPackFile")
            {
                // Clears the cached pack files of this instance; Get rebuilds each one the next
                // time its record is read with packing on.
                CreateAllPackFile();
            }
            else
            {
                // Any other Operation, including a missing one, ends here with an exception whose
                // message is the text lang_header_param.
                throw new Exception("lang_header_param");
            }
            return results;
        }

        /// <summary>
        /// Routes an upload by the Operation query value to one of four upload handlers, forwarding
        /// uploadFile by reference so the handler can rewrite the target path. Each handler treats
        /// isLast false as the call that picks the target path, and isLast true as the call that
        /// records the stored file, deletes the replaced one and refreshes pages.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // Reads Operation from the current request, since no context is passed in.
            string op = HttpContext.Current.Request.QueryString["Operation"];
            if (op == "UploadForPlay")
            {
                UploadForPlay(fieldName, ref uploadFile, isLast);
            }
            else if (op == "UploadForDownload")
            {
                UploadForDownload(fieldName, ref uploadFile, isLast);
            }
            else if (op == "UploadPicture")
            {
                UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else if (op == "UploadThumbnail")
            {
                UploadThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// Regenerates pages tied to one video record. The video's own page always goes through the
        /// base overload as (type name, page ID, page extension, page generate, page template,
        /// justObject), using the values stored under the PageID, PageExtension, PageGenerate and
        /// PageTemplate keys. When justObject is false, it does the same for the category and its
        /// ancestors, the region and its ancestors, the language, and each linked album, person and
        /// tag. The id may be an inner int or the record Guid, because Add passes the Guid; both go
        /// straight to Dal.Get.
        /// </summary>
        private void SmartUpdate(object id, bool justObject)
        {
            // Sets the data layer's CheckRight to false before reading the record, and this method
            // never sets it back.
            Dal.CheckRight = false;
            Dictionary<string, object> meta = Dal.Get(id);

            SmartUpdate("Video", meta["P1989_10_293"], meta["P1989_10_294"], meta["P1989_10_291"], meta["P1989_10_292"], justObject);

            if (justObject == false)
            {
                if (!Convert.IsDBNull(meta["P1989_10_299"]))
                {
                    // Skipped when the record holds no category page ID (DBNull). The category
                    // named on the video is refreshed from the page values copied onto the video
                    // record. Each ancestor is refreshed from its own category record, read
                    // through a VideoCategory object that is created with right checks off and
                    // disposed by the using block.
                    SmartUpdate("VideoCategory", meta["P1989_10_299"], meta["P1989_10_300"], meta["P1989_10_297"], meta["P1989_10_298"], false); using (IVideoCategory category = Manager.CreateObject("VideoCategory", InstanceID, Lang, false) as IVideoCategory)
                    {
                        Dictionary<string, object> parent = category.Get(meta["P1989_10_299"]);
                        // Walks up by the parent key until it reaches the empty Guid. For category
                        // C under B under A, where A has no parent: Get(C) points to B, so B is
                        // read and refreshed; B points to A, so A is read and refreshed; A's
                        // parent is empty and the loop stops. C itself was refreshed just above.
                        while (!object.Equals(parent["P1989_9_140"], Guid.Empty))
                        {
                            parent = category.Get(parent["P1989_9_140"]);
                            SmartUpdate("VideoCategory", parent["P1989_9_363"], parent["P1989_9_364"], parent["P1989_9_361"], parent["P1989_9_362"], false);
                        }
                    }
                }

                if (!Convert.IsDBNull(meta["P1989_10_303"]))
                {
                    // Same upward walk for regions. The Region object is the variable named parent
                    // and the record dictionary is named region; the parent pointer and page
                    // values come from each region record's own keys.
                    SmartUpdate("Region", meta["P1989_10_303"], meta["P1989_10_304"], meta["P1989_10_301"], meta["P1989_10_302"], false); using (IRegion parent = Manager.CreateObject("Region", InstanceID, Lang, false) as IRegion)
                    {
                        Dictionary<string, object> region = parent.Get(meta["P1989_10_303"]);
                        while (!object.Equals(region["P1989_2_21"], Guid.Empty))
                        {
                            region = parent.Get(region["P1989_2_21"]);
                            SmartUpdate("Region", region["P1989_2_389"], region["P1989_2_390"], region["P1989_2_387"], region["P1989_2_388"], false);
                        }
                    }
                }

                if (!Convert.IsDBNull(meta["P1989_10_307"]))
                {
                    // Languages are refreshed one level only, with no parent walk.
                    SmartUpdate("Language", meta["P1989_10_307"], meta["P1989_10_308"], meta["P1989_10_305"], meta["P1989_10_306"], false);
                }

                // Album links are stored as four '|'-joined lists kept in step by index: ids,
                // extensions, generate flags and templates. ToString on DBNull gives an empty
                // string, so a record with no albums skips the block.
                if (meta["P1989_10_311"].ToString().Length > 0)
                {
                    string[] ids = meta["P1989_10_311"].ToString().Split(new char[] { '|' });
                    string[] exts = meta["P1989_10_312"].ToString().Split(new char[] { '|' });
                    string[] generates = meta["P1989_10_309"].ToString().Split(new char[] { '|' });
                    string[] templates = meta["P1989_10_310"].ToString().Split(new char[] { '|' });
                    // Empty id segments, such as the one after a trailing '|', are skipped. The
                    // other three lists must have at least as many segments as ids, or the index
                    // lookup throws; for ids "a|b" and extensions "x", the second pass fails. The
                    // person and tag blocks below follow the same rule.
                    for (int i = 0; i < ids.Length; i++) { if (ids[i] != "") { SmartUpdate("Album", ids[i], exts[i], generates[i], templates[i], false); } }
                }

                if (meta["P1989_10_315"].ToString().Length > 0)
                {
                    string[] ids = meta["P1989_10_315"].ToString().Split(new char[] { '|' });
                    string[] exts = meta["P1989_10_316"].ToString().Split(new char[] { '|' });
                    string[] generates = meta["P1989_10_313"].ToString().Split(new char[] { '|' });
                    string[] templates = meta["P1989_10_314"].ToString().Split(new char[] { '|' });
                    for (int i = 0; i < ids.Length; i++) { if (ids[i] != "") { SmartUpdate("Person", ids[i], exts[i], generates[i], templates[i], false); } }
                }

                if (meta["P1989_10_319"].ToString().Length > 0)
                {
                    string[] ids = meta["P1989_10_319"].ToString().Split(new char[] { '|' });
                    string[] exts = meta["P1989_10_320"].ToString().Split(new char[] { '|' });
                    string[] generates = meta["P1989_10_317"].ToString().Split(new char[] { '|' });
                    string[] templates = meta["P1989_10_318"].ToString().Split(new char[] { '|' });
                    for (int i = 0; i < ids.Length; i++) { if (ids[i] != "") { SmartUpdate("Tag", ids[i], exts[i], generates[i], templates[i], false); } }
                }
            }

            // Each run ends with one more call to the base overload, passing null for every
            // argument, after all the page-specific calls above.
            SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// Maps a record Guid to the inner integer id that the other methods take; no right check
        /// is made.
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
        /// Checks rights against the record Guid and reads the record. When the record asks for a
        /// pack file that has gone missing from disk, it rebuilds that file before returning. This
        /// rebuild is what lets CreateAllPackFile simply delete the cache folder.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                var guid = GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            Dictionary<string, object> results = Dal.Get(id);
            // All three must hold: the NeedPack flag is true, the stored pack path is site-rooted
            // (starts with '/'), and no file exists at its mapped location. An empty stored path
            // fails the '/' test, so records never given a pack file are not rebuilt here. The
            // returned dictionary is the one read before the rebuild.
            if (Convert.ToBoolean(results["P1989_10_188"]) && results["P1989_10_187"].ToString().StartsWith("/") && !File.Exists(Manager.MapPath(results["P1989_10_187"].ToString())))
            {
                // Uses the inner id, name, play URL and player Guid from the record. The cast
                // requires the player column to hold a Guid.
                string diskFile = CreatePackFile((int)results["P1989_10_177"], results["P1989_10_178"].ToString(), results["P1989_10_185"].ToString(), (Guid)results["P1989_10_182"]);
                if (diskFile != null)
                {
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    changes["P1989_10_187" + Lang] = diskFile;
                    Dal.Modify((int)results["P1989_10_177"], changes);
                }
            }
            return results;
        }

        /// <summary>
        /// Creates a video record from a key/value dictionary and returns its Guid. Steps run in
        /// this order: a right check against the empty Guid (no record exists yet), key
        /// normalisation, creator and time stamps, Dal.Add, an optional pack file and an optional
        /// page refresh. The dictionary is changed in place, so the caller sees the converted
        /// values afterwards.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A supplied Guid key is parsed from its string form, and a Guid value also works
            // through ToString; without one, a fresh Guid is made. Add returns this key, and
            // GetInnerIDFromGuid later resolves it.
            if (item.ContainsKey("P1989_10_176")) { item["P1989_10_176"] = new Guid(item["P1989_10_176"].ToString()); }
            else { item["P1989_10_176"] = Guid.NewGuid(); }
            // Text keys are cast straight to string, so a value of any other type throws
            // InvalidCastException. A null or empty string becomes DBNull. The lines below repeat
            // this for each text key.
            if (item.ContainsKey("P1989_10_296")) { string value = (string)(item["P1989_10_296"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_296"] = DBNull.Value; } }
            // The category, region, language and player id keys go through ToString instead, so
            // they accept strings or Guids. An empty string or the empty Guid's text becomes
            // DBNull. Anything else is parsed, and a malformed value throws FormatException. The
            // same shape repeats for the region, language and player keys.
            if (item.ContainsKey("P1989_10_179")) { string value = item["P1989_10_179"].ToString(); if (value == String.Empty || value == Guid.Empty.ToString()) { item["P1989_10_179"] = DBNull.Value; } else { item["P1989_10_179"] = new Guid(value); } }
            if (item.ContainsKey("P1989_10_205" + Lang)) { string value = (string)(item["P1989_10_205" + Lang]); if (String.IsNullOrEmpty(value)) { item["P1989_10_205" + Lang] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_297")) { string value = (string)(item["P1989_10_297"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_297"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_298")) { string value = (string)(item["P1989_10_298"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_298"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_299")) { string value = (string)(item["P1989_10_299"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_299"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_300")) { string value = (string)(item["P1989_10_300"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_300"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_180")) { string value = item["P1989_10_180"].ToString(); if (value == String.Empty || value == Guid.Empty.ToString()) { item["P1989_10_180"] = DBNull.Value; } else { item["P1989_10_180"] = new Guid(value); } }
            if (item.ContainsKey("P1989_10_207" + Lang)) { string value = (string)(item["P1989_10_207" + Lang]); if (String.IsNullOrEmpty(value)) { item["P1989_10_207" + Lang] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_301")) { string value = (string)(item["P1989_10_301"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_301"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_302")) { string value = (string)(item["P1989_10_302"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_302"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_303")) { string value = (string)(item["P1989_10_303"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_303"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_304")) { string value = (string)(item["P1989_10_304"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_304"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_181")) { string value = item["P1989_10_181"].ToString(); if (value == String.Empty || value == Guid.Empty.ToString()) { item["P1989_10_181"] = DBNull.Value; } else { item["P1989_10_181"] = new Guid(value); } }
            if (item.ContainsKey("P1989_10_209" + Lang)) { string value = (string)(item["P1989_10_209" + Lang]); if (String.IsNullOrEmpty(value)) { item["P1989_10_209" + Lang] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_305")) { string value = (string)(item["P1989_10_305"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_305"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_306")) { string value = (string)(item["P1989_10_306"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_306"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_307")) { string value = (string)(item["P1989_10_307"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_307"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_308")) { string value = (string)(item["P1989_10_308"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_308"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_182")) { string value = item["P1989_10_182"].ToString(); if (value == String.Empty || value == Guid.Empty.ToString()) { item["P1989_10_182"] = DBNull.Value; } else { item["P1989_10_182"] = new Guid(value); } }
            if (item.ContainsKey("P1989_10_185")) { string value = (string)(item["P1989_10_185"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_185"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_186")) { string value = (string)(item["P1989_10_186"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_186"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_222" + Lang) && String.IsNullOrEmpty((string)(item["P1989_10_222" + Lang]))) { item["P1989_10_222" + Lang] = DBNull.Value; }
            if (item.ContainsKey("P1989_10_195" + Lang)) { string value = (string)(item["P1989_10_195" + Lang]); if (String.IsNullOrEmpty(value)) { item["P1989_10_195" + Lang] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_196" + Lang)) { string value = (string)(item["P1989_10_196" + Lang]); if (String.IsNullOrEmpty(value)) { item["P1989_10_196" + Lang] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_221" + Lang)) { string value = (string)(item["P1989_10_221" + Lang]); if (String.IsNullOrEmpty(value)) { item["P1989_10_221" + Lang] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_309")) { string value = (string)(item["P1989_10_309"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_309"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_310")) { string value = (string)(item["P1989_10_310"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_310"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_311")) { string value = (string)(item["P1989_10_311"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_311"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_312")) { string value = (string)(item["P1989_10_312"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_312"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_219" + Lang)) { string value = (string)(item["P1989_10_219" + Lang]); if (String.IsNullOrEmpty(value)) { item["P1989_10_219" + Lang] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_313")) { string value = (string)(item["P1989_10_313"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_313"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_314")) { string value = (string)(item["P1989_10_314"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_314"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_315")) { string value = (string)(item["P1989_10_315"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_315"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_316")) { string value = (string)(item["P1989_10_316"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_316"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_211" + Lang)) { string value = (string)(item["P1989_10_211" + Lang]); if (String.IsNullOrEmpty(value)) { item["P1989_10_211" + Lang] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_317")) { string value = (string)(item["P1989_10_317"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_317"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_318")) { string value = (string)(item["P1989_10_318"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_318"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_319")) { string value = (string)(item["P1989_10_319"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_319"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_320")) { string value = (string)(item["P1989_10_320"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_320"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_291")) { string value = (string)(item["P1989_10_291"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_291"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_292")) { string value = (string)(item["P1989_10_292"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_292"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_293")) { string value = (string)(item["P1989_10_293"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_293"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_294")) { string value = (string)(item["P1989_10_294"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_294"] = DBNull.Value; } }
            if (item.ContainsKey("P1989_10_295")) { string value = (string)(item["P1989_10_295"]); if (String.IsNullOrEmpty(value)) { item["P1989_10_295"] = DBNull.Value; } }


            // Keys with no normalisation line above, such as Name, Picture, Thumbnail, the
            // counters and the Is* flags, reach Dal.Add as given. When a user is known, the
            // creator name and id come from its Name and ID entries, and ID must be Guid text.
            Dictionary<string, string> user = Manager.User;
            if (user != null) { item["P1989_10_212"] = user["Name"]; item["P1989_10_215"] = new Guid(user["ID"]); }

            // CreateTime is parsed with Convert.ToDateTime under the current culture, so the
            // accepted formats follow the server's settings; a missing or empty value means now.
            // The update-time key is always set to now on creation, overwriting any supplied
            // value.
            if (item.ContainsKey("P1989_10_213") && Convert.ToString(item["P1989_10_213"]) != string.Empty)
            {
                item["P1989_10_213"] = Convert.ToDateTime(item["P1989_10_213"]);
            }
            else
            {
                item["P1989_10_213"] = DateTime.Now;
            }
            item["P1989_10_214"] = DateTime.Now;

            // The row must exist before the pack step. The pack file is named by the inner id, and
            // that id can only be looked up through the Guid once the row is written.
            Dal.Add(item);

            int rID = 0;
            // A pack file is made only when NeedPack is present and true and a player key was
            // supplied. Convert.ToBoolean on a string accepts only "true" or "false" in any case,
            // so "1" or "on" throws. Name and URL fall back to empty strings when absent.
            if (item.ContainsKey("P1989_10_188") && Convert.ToBoolean(item["P1989_10_188"]) && item.ContainsKey("P1989_10_182"))
            {
                string name = string.Empty;
                if (item.ContainsKey("P1989_10_178" + Lang)) name = item["P1989_10_178" + Lang].ToString();
                string url = string.Empty;
                if (item.ContainsKey("P1989_10_185")) url = item["P1989_10_185"].ToString();
                rID = GetInnerIDFromGuid((Guid)item["P1989_10_176"]);
                string diskFile = CreatePackFile(rID, name, url, (Guid)item["P1989_10_182"]);
                // CreatePackFile returns null when the player is unknown or has no template, and
                // then no path is stored.
                if (diskFile != null)
                {
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    changes["P1989_10_187" + Lang] = diskFile;
                    Dal.Modify(rID, changes);
                }
            }

            // Pages are refreshed only when the item carries a page ID key, even one normalised to
            // DBNull. SmartUpdate receives the Guid and rereads the saved row.
            if (item.ContainsKey("P1989_10_293")) { SmartUpdate(item["P1989_10_176"], false); }

            return (Guid)(item["P1989_10_176"]);
        }

        /// <summary>
        /// Applies a partial update to the record with the given inner id. It normalises keys as
        /// Add does but never touches the Guid key, then does an optional pack rebuild, modifier
        /// stamps, Dal.Modify and a full page refresh, which runs every time.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                var guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1989_10_296")) { string value = (string)(changes["P1989_10_296"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_296"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_179")) { string value = changes["P1989_10_179"].ToString(); if (value == String.Empty || value == Guid.Empty.ToString()) { changes["P1989_10_179"] = DBNull.Value; } else { changes["P1989_10_179"] = new Guid(value); } }
            if (changes.ContainsKey("P1989_10_205" + Lang)) { string value = (string)(changes["P1989_10_205" + Lang]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_205" + Lang] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_297")) { string value = (string)(changes["P1989_10_297"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_297"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_298")) { string value = (string)(changes["P1989_10_298"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_298"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_299")) { string value = (string)(changes["P1989_10_299"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_299"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_300")) { string value = (string)(changes["P1989_10_300"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_300"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_180")) { string value = changes["P1989_10_180"].ToString(); if (value == String.Empty || value == Guid.Empty.ToString()) { changes["P1989_10_180"] = DBNull.Value; } else { changes["P1989_10_180"] = new Guid(value); } }
            if (changes.ContainsKey("P1989_10_207" + Lang)) { string value = (string)(changes["P1989_10_207" + Lang]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_207" + Lang] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_301")) { string value = (string)(changes["P1989_10_301"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_301"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_302")) { string value = (string)(changes["P1989_10_302"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_302"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_303")) { string value = (string)(changes["P1989_10_303"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_303"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_304")) { string value = (string)(changes["P1989_10_304"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_304"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_181")) { string value = changes["P1989_10_181"].ToString(); if (value == String.Empty || value == Guid.Empty.ToString()) { changes["P1989_10_181"] = DBNull.Value; } else { changes["P1989_10_181"] = new Guid(value); } }
            if (changes.ContainsKey("P1989_10_209" + Lang)) { string value = (string)(changes["P1989_10_209" + Lang]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_209" + Lang] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_305")) { string value = (string)(changes["P1989_10_305"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_305"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_306")) { string value = (string)(changes["P1989_10_306"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_306"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_307")) { string value = (string)(changes["P1989_10_307"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_307"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_308")) { string value = (string)(changes["P1989_10_308"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_308"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_182")) { string value = changes["P1989_10_182"].ToString(); if (value == String.Empty || value == Guid.Empty.ToString()) { changes["P1989_10_182"] = DBNull.Value; } else { changes["P1989_10_182"] = new Guid(value); } }
            if (changes.ContainsKey("P1989_10_185")) { string value = (string)(changes["P1989_10_185"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_185"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_186")) { string value = (string)(changes["P1989_10_186"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_186"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_222" + Lang) && String.IsNullOrEmpty((string)(changes["P1989_10_222" + Lang]))) { changes["P1989_10_222" + Lang] = DBNull.Value; }
            if (changes.ContainsKey("P1989_10_195" + Lang)) { string value = (string)(changes["P1989_10_195" + Lang]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_195" + Lang] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_196" + Lang)) { string value = (string)(changes["P1989_10_196" + Lang]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_196" + Lang] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_221" + Lang)) { string value = (string)(changes["P1989_10_221" + Lang]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_221" + Lang] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_309")) { string value = (string)(changes["P1989_10_309"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_309"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_310")) { string value = (string)(changes["P1989_10_310"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_310"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_311")) { string value = (string)(changes["P1989_10_311"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_311"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_312")) { string value = (string)(changes["P1989_10_312"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_312"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_219" + Lang)) { string value = (string)(changes["P1989_10_219" + Lang]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_219" + Lang] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_313")) { string value = (string)(changes["P1989_10_313"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_313"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_314")) { string value = (string)(changes["P1989_10_314"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_314"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_315")) { string value = (string)(changes["P1989_10_315"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_315"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_316")) { string value = (string)(changes["P1989_10_316"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_316"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_211" + Lang)) { string value = (string)(changes["P1989_10_211" + Lang]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_211" + Lang] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_317")) { string value = (string)(changes["P1989_10_317"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_317"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_318")) { string value = (string)(changes["P1989_10_318"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_318"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_319")) { string value = (string)(changes["P1989_10_319"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_319"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_320")) { string value = (string)(changes["P1989_10_320"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_320"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_291")) { string value = (string)(changes["P1989_10_291"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_291"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_292")) { string value = (string)(changes["P1989_10_292"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_292"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_293")) { string value = (string)(changes["P1989_10_293"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_293"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_294")) { string value = (string)(changes["P1989_10_294"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_294"] = DBNull.Value; } }
            if (changes.ContainsKey("P1989_10_295")) { string value = (string)(changes["P1989_10_295"]); if (String.IsNullOrEmpty(value)) { changes["P1989_10_295"] = DBNull.Value; } }

            if (changes.ContainsKey("P1989_10_188") && Convert.ToBoolean(changes["P1989_10_188"]) && changes.ContainsKey("P1989_10_182"))
            {
                // Runs only when the change itself carries NeedPack true and a player key; edits
                // without those keys leave the pack file as it is. Name and URL come from the
                // change when present, else from the stored row read here, so the file matches the
                // record as it will be after this update.
                Dictionary<string, object> current = Dal.Get(id);
                string name = null;
                if (changes.ContainsKey("P1989_10_178" + Lang)) name = changes["P1989_10_178" + Lang].ToString();
                else name = current["P1989_10_178"].ToString();
                string url = null;
                if (changes.ContainsKey("P1989_10_185")) url = changes["P1989_10_185"].ToString();
                else url = current["P1989_10_185"].ToString();

                // The player key was normalised above, and the direct cast needs a Guid, so the
                // player value must be non-empty here.
                string diskFile = CreatePackFile(id, name, url, (Guid)changes["P1989_10_182"]);
                if (diskFile != null) { changes["P1989_10_187" + Lang] = diskFile; }
            }

            // The modifier name and id keys are separate from the creator keys that Add sets, so
            // creation data survives later edits.
            Dictionary<string, string> user = Manager.User;
            if (user != null) { changes["P1989_10_217"] = user["Name"]; changes["P1989_10_216"] = new Guid(user["ID"]); }

            // Converted only when supplied; without it, the update-time column is not written.
            if (changes.ContainsKey("P1989_10_214"))
            {
                changes["P1989_10_214"] = Convert.ToDateTime(changes["P1989_10_214"]);
            }

            // SmartUpdate runs after the write so it reads the new values.
            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Deletes the record's picture, thumbnail and pack files, refreshes pages, then deletes
        /// the row.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                var guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            Dictionary<string, object> item = Dal.Get(id);
            string path = string.Empty;
            Dictionary<string, string> instanceConfig = null;
            // Basic settings supply the picture and thumbnail folders that limit which files may
            // be removed.
            using (InstanceConfig c = new InstanceConfig(InstanceID, Lang, false, null))
            {
                instanceConfig = c.GetBasicSettings();
            }

            // A thumbnail is removed only when its path is site-rooted, resolves inside the
            // thumbnail folder setting (the one UploadThumbnail writes to) and exists. A thumbnail
            // path pointing elsewhere, such as a full external URL, is left alone. The picture
            // check below works the same way with the picture folder setting.
            path = item["P1989_10_184"].ToString();
            if (path.StartsWith("/") && IsInFolder(path, instanceConfig["P1989_1_13"]) && File.Exists(Manager.MapPath(path)))
            {
                File.Delete(Manager.MapPath(path));
            }

            path = item["P1989_10_183"].ToString();
            if (path.StartsWith("/") && IsInFolder(path, instanceConfig["P1989_1_14"]) && File.Exists(Manager.MapPath(path)))
            {
                File.Delete(Manager.MapPath(path));
            }

            // The pack path is only checked for being rooted and existing, with no folder test.
            path = item["P1989_10_187"].ToString();
            if (path.StartsWith("/") && File.Exists(Manager.MapPath(path)))
            {
                File.Delete(Manager.MapPath(path));
            }

            // SmartUpdate must run while the row still exists, because it rereads the record with
            // Dal.Get to find which pages to refresh.
            SmartUpdate(id, false);
            Dal.Delete(id);
        }

        /// <summary>
        /// Sets the IsDeleted key to true and keeps the row, then refreshes pages; Recover sets the
        /// key back to false.
        /// </summary>
        public void Recycle(int id)
        {
            if (CheckRight)
            {
                var guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1989_10_198"] = true;
            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void Recover(int id)
        {
            if (CheckRight)
            {
                var guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1989_10_198"] = false;
            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Check and UnCheck set the IsChecked key to true or false and then refresh pages.
        /// </summary>
        public void Check(int id)
        {
            if (CheckRight)
            {
                var guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1989_10_197"] = true;
            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                var guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1989_10_197"] = false;
            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Recommend and UnRecommend switch the IsRecommended key the same way.
        /// </summary>
        public void Recommend(int id)
        {
            if (CheckRight)
            {
                var guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1989_10_200"] = true;
            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                var guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1989_10_200"] = false;
            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Hold and UnHold switch the IsHeld key the same way.
        /// </summary>
        public void Hold(int id)
        {
            if (CheckRight)
            {
                var guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1989_10_201"] = true;
            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void UnHold(int id)
        {
            if (CheckRight)
            {
                var guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1989_10_201"] = false;
            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Rights are checked against the empty Guid instead of a record. Dal.MoveRecommend does
        /// the reorder, and afterwards only the From record's pages are refreshed, not the To
        /// record's.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }

            Dal.MoveRecommend(from, to);
            SmartUpdate(from, false);
        }

        /// <summary>
        /// Same shape as MoveRecommend, calling Dal.MoveHold.
        /// </summary>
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
        /// Rights are checked once for the whole list, not per row, and the table comes straight
        /// from Dal.List.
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
        /// Counts rows for a condition with no right check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Handles a play-file upload in two calls. With isLast false, it only sets uploadFile to
        /// the site-rooted target path under the play folder setting. With isLast true, uploadFile
        /// holds that stored path. The method then replaces the record's URL key with it; when the
        /// path changed, it also removes the old play and pack files and rebuilds the pack file for
        /// the new URL.
        /// </summary>
        public void UploadForPlay(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // The right check reads ID from the query string itself, so it runs on both calls.
                ValidateRight("UploadForPlay", GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);

            if (!isLast)
            {
                Dictionary<string, string> instanceConfig = null;
                using (InstanceConfig c = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    instanceConfig = c.GetBasicSettings();
                }
                // Trailing slashes are trimmed and one is added back, so settings "/v" and "/v/"
                // both give "/v/". The folder is created on disk if absent.
                string folder = instanceConfig["P1989_1_2"].ToString().TrimEnd(new char[] { '/' }) + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(folder));
                // With UploadFileNameBySystem true, an upload "clip.mp4" for ID 42 becomes folder
                // + "42_" + a fourteen-digit yyyyMMddHHmmss stamp + ".mp4". Otherwise only the
                // client file name is kept and any client directory part is dropped, so two
                // uploads with the same name map to the same path. A missing flag counts as false.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                }
                else { uploadFile = folder + System.IO.Path.GetFileName(uploadFile); }
            }
            else
            {
                // diskFile stays null unless a new pack file is built below, and only a non-null
                // value is written back.
                string diskFile = null;

                Dictionary<string, object> record = Dal.Get(id);
                string path = string.Empty;
                path = record["P1989_10_185"].ToString();
                // Everything inside runs only when the new path differs from the stored URL,
                // compared without case. Re-uploading to the same path keeps the pack file as it
                // is.
                if (!path.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The old play file is deleted only if it sits in the folder of the new
                    // upload, taken as everything up to and including the last '/'; for
                    // "/v/42_x.mp4" that is "/v/".
                    if (path.StartsWith("/") && IsInFolder(path, uploadFile.Substring(0, uploadFile.LastIndexOf('/') + 1)) && File.Exists(Manager.MapPath(path)))
                    {
                        File.Delete(Manager.MapPath(path));
                    }
                    path = record["P1989_10_187"].ToString();
                    if (path.StartsWith("/") && File.Exists(Manager.MapPath(path)))
                    {
                        File.Delete(Manager.MapPath(path));
                    }
                    // A new pack file is built only when packing is on and a player is set.
                    // Otherwise diskFile stays null and the stored pack path is not changed.
                    if (Convert.ToBoolean(record["P1989_10_188"]) && !object.Equals(record["P1989_10_182"], Guid.Empty))
                    {
                        diskFile = CreatePackFile(id, record["P1989_10_178"].ToString(), uploadFile, (Guid)record["P1989_10_182"]);
                    }
                }
                // The URL key is always rewritten and pages are always refreshed, even when the
                // path did not change.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1989_10_185"] = uploadFile;
                if (diskFile != null) { changes["P1989_10_187" + Lang] = diskFile; }
                Dal.Modify(id, changes);
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// Same two-call pattern as UploadForPlay, for the download file and its folder setting; no
        /// pack file is involved.
        /// </summary>
        public void UploadForDownload(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadForDownload", GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);

            if (!isLast)
            {
                Dictionary<string, string> instanceConfig = null;
                using (InstanceConfig c = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    instanceConfig = c.GetBasicSettings();
                }
                string folder = instanceConfig["P1989_1_3"].ToString().TrimEnd(new char[] { '/' }) + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(folder));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                }
                else { uploadFile = folder + System.IO.Path.GetFileName(uploadFile); }
            }
            else
            {
                Dictionary<string, object> record = Dal.Get(id);
                string path = string.Empty;
                path = record["P1989_10_186"].ToString();
                // The old download file is removed only when its path changed, is rooted, lies in
                // the new file's folder and exists.
                if (!path.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && path.StartsWith("/") && IsInFolder(path, uploadFile.Substring(0, uploadFile.LastIndexOf('/') + 1)) && File.Exists(Manager.MapPath(path)))
                {
                    File.Delete(Manager.MapPath(path));
                }
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1989_10_186"] = uploadFile;
                Dal.Modify(id, changes);
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// Abort callback handed to GetThumbnailImage; returning false means thumbnail creation is
        /// never aborted.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Tells whether a site-rooted path lies inside a folder by comparing full physical paths
        /// without case.
        /// </summary>
        private bool IsInFolder(string path, string folder)
        {
            // Both sides go through MapPath and GetFullPath, so '..' segments are resolved before
            // the comparison. The folder always ends with exactly one separator, so folder "/up"
            // matches "/up/a.jpg" but not "/upload/a.jpg".
            folder = Path.GetFullPath(Manager.MapPath(folder.TrimEnd('/') + "/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(Manager.MapPath(path)).StartsWith(folder, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Handles a picture upload in the same two calls. On the final call it replaces the old
        /// picture, can watermark the new file in place, and can build a thumbnail from it into the
        /// thumbnail folder.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadPicture", GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);

            // Settings are loaded before the branch because the final call also needs the picture
            // folder, the thumbnail folder and the thumbnail size.
            Dictionary<string, string> instanceConfig = null;
            using (InstanceConfig c = new InstanceConfig(InstanceID, Lang, false, null))
            {
                instanceConfig = c.GetBasicSettings();
            }

            if (!isLast)
            {
                string folder = instanceConfig["P1989_1_14"].ToString().TrimEnd(new char[] { '/' }) + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(folder));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                }
                else { uploadFile = folder + System.IO.Path.GetFileName(uploadFile); }
            }
            else
            {
                // The record is read before the change so the old picture and thumbnail paths are
                // known.
                Dictionary<string, object> record = Dal.Get(id);
                string path = string.Empty;
                path = record["P1989_10_183"].ToString();
                // The old picture is removed only if its path differs, is rooted, lies in the
                // picture folder setting and exists. Unlike UploadForPlay, the folder comes from
                // the setting, not from the new path.
                if (!path.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && path.StartsWith("/") && IsInFolder(path, instanceConfig["P1989_1_14"]) && File.Exists(Manager.MapPath(path)))
                {
                    File.Delete(Manager.MapPath(path));
                }
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1989_10_183"] = uploadFile;
                string sourceFile = Manager.MapPath(uploadFile);
                // The watermark is applied before the thumbnail is made, so the thumbnail includes
                // it. Both options are off when their query flags are absent.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"])) { Manager.AddWaterMark(sourceFile, Lang); }
                if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
                {
                    // Width and height come from two size settings and are used as exact
                    // dimensions.
                    int thumbWidth = Convert.ToInt32(instanceConfig["P1989_1_4"]);
                    int thumbHeight = Convert.ToInt32(instanceConfig["P1989_1_5"]);
                    string fileName = Path.GetFileName(uploadFile);
                    // The thumbnail keeps the picture's file name but lives in the thumbnail
                    // folder. A previous thumbnail at a different path in that folder is deleted
                    // first.
                    string folder = instanceConfig["P1989_1_13"].ToString().TrimEnd(new char[] { '/' }) + "/";
                    Manager.MakeSureFolderExist(Manager.MapPath(folder));
                    path = record["P1989_10_184"].ToString();
                    if (!path.Equals(folder + fileName, StringComparison.InvariantCultureIgnoreCase) && path.StartsWith("/") && IsInFolder(path, folder) && File.Exists(Manager.MapPath(path)))
                    {
                        File.Delete(Manager.MapPath(path));
                    }

                    // GetThumbnailImage scales to exactly thumbWidth by thumbHeight, so a picture
                    // with another aspect ratio is stretched. Saving with RawFormat keeps the
                    // source image format.
                    Image image = Image.FromFile(sourceFile);
                    ImageFormat format = image.RawFormat;
                    Image.GetThumbnailImageAbort abortCallBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                    Image thumbImage = image.GetThumbnailImage(thumbWidth, thumbHeight, abortCallBack, System.IntPtr.Zero);
                    thumbImage.Save(Manager.MapPath(folder + fileName), format);
                    image.Dispose();

                    // The new thumbnail path is stored with the picture path in a single
                    // Dal.Modify.
                    changes["P1989_10_184"] = folder + fileName;
                }
                Dal.Modify(id, changes);
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// Two-call upload of a thumbnail file directly into the thumbnail folder setting. When the
        /// path changed, the final call removes the previous thumbnail from the same folder. It can
        /// also watermark the new file, and it stores the file's path.
        /// </summary>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadThumbnail", GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);

            if (!isLast)
            {
                Dictionary<string, string> instanceConfig = null;
                using (InstanceConfig c = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    instanceConfig = c.GetBasicSettings();
                }
                string folder = instanceConfig["P1989_1_13"].ToString().TrimEnd(new char[] { '/' }) + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(folder));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                }
                else { uploadFile = folder + System.IO.Path.GetFileName(uploadFile); }
            }
            else
            {
                Dictionary<string, object> record = Dal.Get(id);
                string path = string.Empty;
                path = record["P1989_10_184"].ToString();
                if (!path.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && path.StartsWith("/") && IsInFolder(path, uploadFile.Substring(0, uploadFile.LastIndexOf('/') + 1)) && File.Exists(Manager.MapPath(path)))
                {
                    File.Delete(Manager.MapPath(path));
                }
                // The watermark is drawn into the uploaded file itself.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"])) { Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang); }
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1989_10_184"] = uploadFile;
                Dal.Modify(id, changes);
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// The counter methods pass straight to the data layer, with no right check and no page
        /// refresh.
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

        /// <summary>
        /// Passes a bulk replacement to Dal.Replace after a right check against the empty Guid; no
        /// page refresh follows.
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
        /// Rebuilds the thumbnail of each qualifying record from its picture, using the current
        /// size settings and overwriting existing thumbnail files.
        /// </summary>
        public void CreateAllThumbnail()
        {
            if (CheckRight)
            {
                ValidateRight("CreateAllThumbnail", Guid.Empty);
            }

            int thumbWidth;
            int thumbHeight;
            Dictionary<string, string> instanceConfig = null;
            using (InstanceConfig c = new InstanceConfig(InstanceID, Lang, false, null))
            {
                instanceConfig = c.GetBasicSettings();
                thumbWidth = Convert.ToInt32(instanceConfig["P1989_1_4"]);
                thumbHeight = Convert.ToInt32(instanceConfig["P1989_1_5"]);
            }

            string folder = instanceConfig["P1989_1_13"].ToString().TrimEnd(new char[] { '/' }) + "/";
            Manager.MakeSureFolderExist(Manager.MapPath(folder));
            // One dictionary is reused across rows and cleared before each write, so each Modify
            // carries only the thumbnail key.
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // Passes page and page size of -1, with no condition or sort, to read the rows to
            // walk.
            DataTable table = Dal.List(-1, -1, null, null);
            foreach (DataRow row in table.Rows)
            {
                string sourceFile = row["P1989_10_183"].ToString();
                // Rows are skipped when the picture path is not rooted or the file is missing.
                // They are also skipped when the stored thumbnail path is not rooted, so a record
                // that never had a thumbnail gets none here.
                if (sourceFile.StartsWith("/") && File.Exists(Manager.MapPath(sourceFile)))
                {
                    string targetFile = row["P1989_10_184"].ToString();
                    if (targetFile.StartsWith("/"))
                    {
                        int id = (int)row["P1989_10_177"];
                        // A thumbnail whose path does not begin with folder + id gets a fresh
                        // name, and the row is updated first. With folder "/t/" and id 42,
                        // "/t/42_a.jpg" is kept, while "/t/old.jpg" becomes "/t/42_" + a timestamp
                        // + the picture's extension. The old file is not deleted.
                        if (!targetFile.StartsWith(folder + id)) { targetFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(sourceFile); changes.Clear(); changes["P1989_10_184"] = targetFile; Dal.Modify(id, changes); }

                        // Both images are disposed by using blocks, and the thumbnail is saved in
                        // the source image's format.
                        using (Image image = Image.FromFile(Manager.MapPath(sourceFile)))
                        {
                            ImageFormat format = image.RawFormat;
                            Image.GetThumbnailImageAbort abortCallBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                            using (Image thumbImage = image.GetThumbnailImage(thumbWidth, thumbHeight, abortCallBack, System.IntPtr.Zero))
                            {
                                thumbImage.Save(Manager.MapPath(targetFile), format);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the whole pack cache folder for this instance, covering every language. No files
        /// are written here; Get rebuilds each one the next time its record is read with packing
        /// on.
        /// </summary>
        public void CreateAllPackFile()
        {
            if (CheckRight)
            {
                ValidateRight("CreateAllPackFile", Guid.Empty);
            }

            string physicalFolder = Manager.MapPath(Manager.GetCachePath() + "pack/" + InstanceID);
            if (Directory.Exists(physicalFolder)) { Manager.DeleteFolder(physicalFolder, true); }
        }

        /// <summary>
        /// Builds the pack file for one video from a player template and returns its site path, or
        /// null when the player cannot supply one.
        /// </summary>
        public string CreatePackFile(int id, string name, string url, Guid playerID)
        {
            // The Player object is created with instance 0 and right checks off, and is disposed
            // at the end.
            using (SystemModule.IPlayer schema = Manager.CreateObject("Player", 0, Lang, false) as SystemModule.IPlayer)
            {
                // Asks for page 1 with page size 1 and the player's Guid in the condition, so only
                // the first matching player is used.
                DataTable table = schema.List(1, 1, "P2131_35_327=" + playerID, null);
                if (table.Rows.Count == 0) { return null; }
                // The suffix column becomes the file extension, and the template column is the
                // text to fill.
                string filename = table.Rows[0]["P2131_35_332"].ToString();
                StringBuilder buffers = new StringBuilder(table.Rows[0]["P2131_35_331"].ToString());
                // Returns null when the player's file suffix or template text is empty; no file is
                // written then.
                if (string.IsNullOrEmpty(filename) || buffers.Length == 0) { return null; }

                // Every occurrence of {#Name#} and {#URL#} in the template is replaced with the
                // given name and url.
                buffers.Replace("{#Name#}", name);
                buffers.Replace("{#URL#}", url);
                // The folder is the cache path + "pack/" + InstanceID + "/" + Lang + "/", created
                // if absent. For InstanceID 3, Lang "en", id 42 and suffix "asx", the file is that
                // folder + "42.asx".
                string physicalFolder = Manager.GetCachePath() + "pack/" + InstanceID + "/" + Lang + "/"; Manager.MakeSureFolderExist(Manager.MapPath(physicalFolder));
                physicalFolder = physicalFolder + id + "." + filename;
                StreamWriter writer;
                // The file is overwritten, not appended, and written as UTF-8 without a byte order
                // mark. The returned value is the site path, not the mapped physical one, which is
                // what callers store in the record.
                writer = new StreamWriter(Manager.MapPath(physicalFolder), false, new UTF8Encoding(false));
                writer.Write(buffers);
                writer.Close();
                writer = null;
                return physicalFolder;
            }
        }

        /// <summary>
        /// Typed view of DalBase; the as cast yields null if DalBase is of another type.
        /// </summary>
        private QuanoRen.VideoModule.Dal.IVideo Dal
        {
            get
            {
                return DalBase as QuanoRen.VideoModule.Dal.IVideo;
            }
        }

        /// <summary>
        /// Manages link rows that attach a tag to a video. Each row holds its own Guid plus the
        /// video and tag Guids. It follows the outer class's service pattern but does no page
        /// refresh or file handling.
        /// </summary>
        public class Tag : DbObjectBase, VideoModule.Video.ITag
        {
            public Tag(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            public override object ExecuteService(HttpContext context)
            {
                Object results = null;
                string op = context.Request.QueryString["Operation"];
                if (op == "Add")
                {
                    //Prepare item
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // Both form values are stored as strings here and turned into Guids by Add. A
                    // missing field leaves null, which Add cannot convert.
                    item["P1989_11_154"] = context.Request.Form["VideoID"];
                    item["P1989_11_155"] = context.Request.Form["TagID"];
                    //do
                    results = Add(item);
                }
                else if (op == "Delete")
                {
                    string ids = context.Request.QueryString["ID"];
                    // Deletes by inner ids when ID is given; otherwise it deletes by the video and
                    // tag Guid pair from the query string, both of which must then be valid Guid
                    // text.
                    if (ids != null)
                    {
                        string[] value = ids.Split(new char[] { '|' });
                        for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { Delete(Convert.ToInt32(value[i])); } }
                    }
                    else
                    {
                        Guid _v = new Guid(context.Request.QueryString["VideoID"]);
                        Guid _t = new Guid(context.Request.QueryString["TagID"]);
                        Delete(_v, _t);
                    }
                }
                else if (op == "List")
                {

                    string value = null;

                    //  pager
                    int page = -1;
                    value = context.Request.QueryString["Page"]; if (value != null) { page = Convert.ToInt32(value); }
                    int pageSize = -1;
                    value = context.Request.QueryString["PageSize"]; if (value != null) { pageSize = Convert.ToInt32(value); }
                    //  condition
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    results = List(page, pageSize, condition, sort);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
                return results;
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
                    var guid = GetGuidFromInnerID(id);
                    ValidateRight("Get", guid);
                }
                Dictionary<string, object> results = Dal.Get(id);
                return results;
            }

            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                // The link's own Guid is parsed if supplied, else generated, and it is the value
                // returned.
                if (item.ContainsKey("P1989_11_152")) { item["P1989_11_152"] = new Guid(item["P1989_11_152"].ToString()); }
                else { item["P1989_11_152"] = Guid.NewGuid(); }
                // Video and tag ids may arrive as Guids or as Guid text. Both keys must be present
                // with non-null values, because the lookup and ToString run on them without
                // checks.
                if (!(item["P1989_11_154"] is Guid)) { item["P1989_11_154"] = new Guid(item["P1989_11_154"].ToString()); }
                if (!(item["P1989_11_155"] is Guid)) { item["P1989_11_155"] = new Guid(item["P1989_11_155"].ToString()); }
                Dal.Add(item);
                return (Guid)(item["P1989_11_152"]);
            }

            public void Delete(int id)
            {
                if (CheckRight)
                {
                    var guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                Dal.Delete(id);
            }

            /// <summary>
            /// The pair delete checks rights against the empty Guid, since no single link id is
            /// known.
            /// </summary>
            public void Delete(Guid videoID, Guid tagID)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                Dal.Delete(videoID, tagID);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }

                return Dal.List(page, pageSize, condition, sort);
            }

            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// FilterList and GetFilterRecordCount pass through to the data layer with no right
            /// check.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return Dal.GetFilterRecordCount();
            }

            private QuanoRen.VideoModule.Dal.Video.ITag Dal
            {
                get
                {
                    return DalBase as QuanoRen.VideoModule.Dal.Video.ITag;
                }
            }
        }

        /// <summary>
        /// Same pattern as Tag, for link rows that attach a person to a video, with its own key
        /// set.
        /// </summary>
        public class Person : DbObjectBase, VideoModule.Video.IPerson
        {
            public Person(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            public override object ExecuteService(HttpContext context)
            {
                Object results = null;
                string op = context.Request.QueryString["Operation"];
                if (op == "Add")
                {
                    //Prepare item
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // VideoID and PersonID are required for Add; they stay strings until Add
                    // converts them to Guids.
                    item["P1989_12_162"] = context.Request.Form["VideoID"];
                    item["P1989_12_163"] = context.Request.Form["PersonID"];
                    //do
                    results = Add(item);
                }
                else if (op == "Delete")
                {
                    string ids = context.Request.QueryString["ID"];
                    // Inner ids take priority, and the VideoID and PersonID pair is used only when
                    // ID is absent.
                    if (ids != null)
                    {
                        string[] value = ids.Split(new char[] { '|' });
                        for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { Delete(Convert.ToInt32(value[i])); } }
                    }
                    else
                    {
                        Guid _v = new Guid(context.Request.QueryString["VideoID"]);
                        Guid _p = new Guid(context.Request.QueryString["PersonID"]);
                        Delete(_v, _p);
                    }
                }
                else if (op == "List")
                {

                    string value = null;

                    //  pager
                    int page = -1;
                    value = context.Request.QueryString["Page"]; if (value != null) { page = Convert.ToInt32(value); }
                    int pageSize = -1;
                    value = context.Request.QueryString["PageSize"]; if (value != null) { pageSize = Convert.ToInt32(value); }
                    //  condition
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    results = List(page, pageSize, condition, sort);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
                return results;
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
                    var guid = GetGuidFromInnerID(id);
                    ValidateRight("Get", guid);
                }
                Dictionary<string, object> results = Dal.Get(id);
                return results;
            }

            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                // The link Guid is parsed or generated; the video and person ids must be present
                // and convertible, as in Tag.Add.
                if (item.ContainsKey("P1989_12_160")) { item["P1989_12_160"] = new Guid(item["P1989_12_160"].ToString()); }
                else { item["P1989_12_160"] = Guid.NewGuid(); }
                if (!(item["P1989_12_162"] is Guid)) { item["P1989_12_162"] = new Guid(item["P1989_12_162"].ToString()); }
                if (!(item["P1989_12_163"] is Guid)) { item["P1989_12_163"] = new Guid(item["P1989_12_163"].ToString()); }
                Dal.Add(item);
                return (Guid)(item["P1989_12_160"]);
            }

            public void Delete(int id)
            {
                if (CheckRight)
                {
                    var guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                Dal.Delete(id);
            }

            /// <summary>
            /// Checks rights against the empty Guid, since the pair does not name one link row.
            /// </summary>
            public void Delete(Guid videoID, Guid personID)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                Dal.Delete(videoID, personID);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }

                return Dal.List(page, pageSize, condition, sort);
            }

            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return Dal.GetFilterRecordCount();
            }

            private QuanoRen.VideoModule.Dal.Video.IPerson Dal
            {
                get
                {
                    return DalBase as QuanoRen.VideoModule.Dal.Video.IPerson;
                }
            }
        }

        /// <summary>
        /// Same pattern as Tag, for link rows that attach an album to a video, with its own key
        /// set.
        /// </summary>
        public class Album : DbObjectBase, VideoModule.Video.IAlbum
        {
            public Album(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            public override object ExecuteService(HttpContext context)
            {
                Object results = null;
                string op = context.Request.QueryString["Operation"];
                if (op == "Add")
                {
                    //Prepare item
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // VideoID and AlbumID are required for Add; they stay strings until Add
                    // converts them to Guids.
                    item["P1989_13_170"] = context.Request.Form["VideoID"];
                    item["P1989_13_171"] = context.Request.Form["AlbumID"];
                    //do
                    results = Add(item);
                }
                else if (op == "Delete")
                {
                    string ids = context.Request.QueryString["ID"];
                    if (ids != null)
                    {
                        // Inner ids take priority, and the VideoID and AlbumID pair is used only
                        // when ID is absent.
                        string[] value = ids.Split(new char[] { '|' });
                        for (int i = 0; i < value.Length; i++) { if (!string.IsNullOrEmpty(value[i])) { Delete(Convert.ToInt32(value[i])); } }
                    }
                    else
                    {
                        Guid _v = new Guid(context.Request.QueryString["VideoID"]);
                        Guid _a = new Guid(context.Request.QueryString["AlbumID"]);
                        Delete(_v, _a);
                    }
                }
                else if (op == "List")
                {

                    string value = null;

                    //  pager
                    int page = -1;
                    value = context.Request.QueryString["Page"]; if (value != null) { page = Convert.ToInt32(value); }
                    int pageSize = -1;
                    value = context.Request.QueryString["PageSize"]; if (value != null) { pageSize = Convert.ToInt32(value); }
                    //  condition
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    results = List(page, pageSize, condition, sort);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
                return results;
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
                    var guid = GetGuidFromInnerID(id);
                    ValidateRight("Get", guid);
                }
                Dictionary<string, object> results = Dal.Get(id);
                return results;
            }

            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                // The link Guid is parsed or generated; the video and album ids must be present
                // and convertible, as in Tag.Add.
                if (item.ContainsKey("P1989_13_168")) { item["P1989_13_168"] = new Guid(item["P1989_13_168"].ToString()); }
                else { item["P1989_13_168"] = Guid.NewGuid(); }
                if (!(item["P1989_13_170"] is Guid)) { item["P1989_13_170"] = new Guid(item["P1989_13_170"].ToString()); }
                if (!(item["P1989_13_171"] is Guid)) { item["P1989_13_171"] = new Guid(item["P1989_13_171"].ToString()); }
                Dal.Add(item);
                return (Guid)(item["P1989_13_168"]);
            }

            public void Delete(int id)
            {
                if (CheckRight)
                {
                    var guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                Dal.Delete(id);
            }

            /// <summary>
            /// Checks rights against the empty Guid, since the pair does not name one link row.
            /// </summary>
            public void Delete(Guid videoID, Guid albumID)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                Dal.Delete(videoID, albumID);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }

                return Dal.List(page, pageSize, condition, sort);
            }

            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return Dal.GetFilterRecordCount();
            }

            /// <summary>
            /// Typed view of DalBase for album links; the as cast yields null if DalBase is of
            /// another type.
            /// </summary>
            private QuanoRen.VideoModule.Dal.Video.IAlbum Dal
            {
                get
                {
                    return DalBase as QuanoRen.VideoModule.Dal.Video.IAlbum;
                }
            }
        }
    }
}
