/*
 * Business rules for pictures. ExecuteService turns the Operation query value and the request's
 * form and query fields into calls on the IPicture members, and NortefenUpload routes uploads to
 * UploadPicture or UploadThumbnail. The members check rights through ValidateRight when CheckRight
 * is set, normalise values (empty strings to DBNull, text to Guid or DateTime, user stamps) and
 * hand storage to the data-access object that the private Dal property casts from DalBase. After
 * most writes, SmartUpdate rereads the stored record and calls the base SmartUpdate for the
 * picture's own page, its category and parent categories, and every album, person and tag page
 * listed in its pipe-separated fields. Uploads arrive in two calls: the first picks the stored
 * path, and the last replaces old files, optionally watermarks and thumbnails, and saves the path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Web.Security;
using QuanoRen;
using QuanoRen.PictureModule.Dal;
using QuanoRen.PictureModule.Picture;
using System.Collections.Generic;

namespace QuanoRen.PictureModule.Bll
{
    public partial class Picture : DbObjectBase, IPicture
    {
        /// <summary>
        /// The constructor only forwards its arguments to DbObjectBase; the nested Album, Person
        /// and Tag classes take the same four arguments.
        /// </summary>
        public Picture(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #region ExecuteServices
        /// <summary>
        /// Only Add (new Guid), List (DataTable), GetInnerIDFromGuid and the four Get counters
        /// return a value; every other branch returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object retValue = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                //Request params: Name, Style, CategoryID, CategoryName, CategoryPageGenerate, CategoryPageTemplate, CategoryPageID, CategoryPageExtension, URL, Thumbnail, Description, MetaKeywords, MetaDescription, HitCount, Up, Down, Error, IsRecommended, IsHeld, IsChecked, IsDeleted, AlbumNames, AlbumPageGenerates, AlbumPageTemplates, AlbumPageIDs, AlbumPageExtensions, PersonNames, PersonPageGenerates, PersonPageTemplates, PersonPageIDs, PersonPageExtensions, TagNames, TagPageGenerates, TagPageTemplates, TagPageIDs, TagPageExtensions, PageGenerate, PageTemplate, PageID, PageExtension, PageUrl, CreateTime
                //Response params: ID
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // Each form field is copied only when present, so an absent field leaves its key
                // out and Add's normalisation blocks skip it. Keys built with Lang get the current
                // language appended, so if Lang were "en" the Name key would become
                // "P2218_4_149en".
                string param = null;
                param = context.Request.Form["Name"];
                if (param != null)
                    parameters["P2218_4_149" + Lang] = param;
                param = context.Request.Form["Style"];
                if (param != null)
                    parameters["P2218_4_264"] = param;
                param = context.Request.Form["CategoryID"];
                if (param != null)
                    parameters["P2218_4_150"] = param;
                param = context.Request.Form["CategoryName"];
                if (param != null)
                    parameters["P2218_4_173" + Lang] = param;
                param = context.Request.Form["CategoryPageGenerate"];
                if (param != null)
                    parameters["P2218_4_265"] = param;
                param = context.Request.Form["CategoryPageTemplate"];
                if (param != null)
                    parameters["P2218_4_266"] = param;
                param = context.Request.Form["CategoryPageID"];
                if (param != null)
                    parameters["P2218_4_267"] = param;
                param = context.Request.Form["CategoryPageExtension"];
                if (param != null)
                    parameters["P2218_4_268"] = param;
                param = context.Request.Form["URL"];
                if (param != null)
                    parameters["P2218_4_151"] = param;
                param = context.Request.Form["Thumbnail"];
                if (param != null)
                    parameters["P2218_4_152"] = param;
                param = context.Request.Form["Description"];
                if (param != null)
                    parameters["P2218_4_153" + Lang] = param;
                param = context.Request.Form["MetaKeywords"];
                if (param != null)
                    parameters["P2218_4_164" + Lang] = param;
                param = context.Request.Form["MetaDescription"];
                if (param != null)
                    parameters["P2218_4_165" + Lang] = param;
                param = context.Request.Form["HitCount"];
                if (param != null)
                    parameters["P2218_4_158"] = param;
                param = context.Request.Form["Up"];
                if (param != null)
                    parameters["P2218_4_161"] = param;
                param = context.Request.Form["Down"];
                if (param != null)
                    parameters["P2218_4_162"] = param;
                param = context.Request.Form["Error"];
                if (param != null)
                    parameters["P2218_4_163"] = param;
                param = context.Request.Form["IsRecommended"];
                if (param != null)
                    parameters["P2218_4_169"] = param;
                param = context.Request.Form["IsHeld"];
                if (param != null)
                    parameters["P2218_4_170"] = param;
                param = context.Request.Form["IsChecked"];
                if (param != null)
                    parameters["P2218_4_166"] = param;
                param = context.Request.Form["IsDeleted"];
                if (param != null)
                    parameters["P2218_4_167"] = param;
                // The album, person and tag fields are '|'-separated lists that SmartUpdate later
                // reads by position, so each group must be sent with matching lengths.
                param = context.Request.Form["AlbumNames"];
                if (param != null)
                    parameters["P2218_4_179" + Lang] = param;
                param = context.Request.Form["AlbumPageGenerates"];
                if (param != null)
                    parameters["P2218_4_269"] = param;
                param = context.Request.Form["AlbumPageTemplates"];
                if (param != null)
                    parameters["P2218_4_270"] = param;
                param = context.Request.Form["AlbumPageIDs"];
                if (param != null)
                    parameters["P2218_4_271"] = param;
                param = context.Request.Form["AlbumPageExtensions"];
                if (param != null)
                    parameters["P2218_4_272"] = param;
                param = context.Request.Form["PersonNames"];
                if (param != null)
                    parameters["P2218_4_177" + Lang] = param;
                param = context.Request.Form["PersonPageGenerates"];
                if (param != null)
                    parameters["P2218_4_273"] = param;
                param = context.Request.Form["PersonPageTemplates"];
                if (param != null)
                    parameters["P2218_4_274"] = param;
                param = context.Request.Form["PersonPageIDs"];
                if (param != null)
                    parameters["P2218_4_275"] = param;
                param = context.Request.Form["PersonPageExtensions"];
                if (param != null)
                    parameters["P2218_4_276"] = param;
                param = context.Request.Form["TagNames"];
                if (param != null)
                    parameters["P2218_4_175" + Lang] = param;
                param = context.Request.Form["TagPageGenerates"];
                if (param != null)
                    parameters["P2218_4_277"] = param;
                param = context.Request.Form["TagPageTemplates"];
                if (param != null)
                    parameters["P2218_4_278"] = param;
                param = context.Request.Form["TagPageIDs"];
                if (param != null)
                    parameters["P2218_4_279"] = param;
                param = context.Request.Form["TagPageExtensions"];
                if (param != null)
                    parameters["P2218_4_280"] = param;
                // These four values describe the picture's own page for SmartUpdate; supplying
                // PageID at all is what makes Add refresh pages after storing.
                param = context.Request.Form["PageGenerate"];
                if (param != null)
                    parameters["P2218_4_259"] = param;
                param = context.Request.Form["PageTemplate"];
                if (param != null)
                    parameters["P2218_4_260"] = param;
                param = context.Request.Form["PageID"];
                if (param != null)
                    parameters["P2218_4_261"] = param;
                param = context.Request.Form["PageExtension"];
                if (param != null)
                    parameters["P2218_4_262"] = param;
                param = context.Request.Form["PageUrl"];
                if (param != null)
                    parameters["P2218_4_263"] = param;
                // CreateTime is passed as text; Add parses it and falls back to the current time
                // when it is missing or empty.
                param = context.Request.Form["CreateTime"];
                if (param != null)
                    parameters["P2218_4_154"] = param;
                retValue = this.Add(parameters);
            }
            else if (operation == "Modify")
            {
                //Request params: ID, Name, Style, CategoryID, CategoryName, CategoryPageGenerate, CategoryPageTemplate, CategoryPageID, CategoryPageExtension, URL, Thumbnail, Description, MetaKeywords, MetaDescription, HitCount, Up, Down, Error, IsRecommended, IsHeld, IsChecked, IsDeleted, AlbumNames, AlbumPageGenerates, AlbumPageTemplates, AlbumPageIDs, AlbumPageExtensions, PersonNames, PersonPageGenerates, PersonPageTemplates, PersonPageIDs, PersonPageExtensions, TagNames, TagPageGenerates, TagPageTemplates, TagPageIDs, TagPageExtensions, PageGenerate, PageTemplate, PageID, PageExtension, PageUrl, UpdateTime
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Builds the same mapping as Add, except that UpdateTime replaces CreateTime; a
                // missing ID query value converts to 0 rather than throwing.
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                string param = null;
                param = context.Request.Form["Name"];
                if (param != null)
                    parameters["P2218_4_149" + Lang] = param;
                param = context.Request.Form["Style"];
                if (param != null)
                    parameters["P2218_4_264"] = param;
                param = context.Request.Form["CategoryID"];
                if (param != null)
                    parameters["P2218_4_150"] = param;
                param = context.Request.Form["CategoryName"];
                if (param != null)
                    parameters["P2218_4_173" + Lang] = param;
                param = context.Request.Form["CategoryPageGenerate"];
                if (param != null)
                    parameters["P2218_4_265"] = param;
                param = context.Request.Form["CategoryPageTemplate"];
                if (param != null)
                    parameters["P2218_4_266"] = param;
                param = context.Request.Form["CategoryPageID"];
                if (param != null)
                    parameters["P2218_4_267"] = param;
                param = context.Request.Form["CategoryPageExtension"];
                if (param != null)
                    parameters["P2218_4_268"] = param;
                param = context.Request.Form["URL"];
                if (param != null)
                    parameters["P2218_4_151"] = param;
                param = context.Request.Form["Thumbnail"];
                if (param != null)
                    parameters["P2218_4_152"] = param;
                param = context.Request.Form["Description"];
                if (param != null)
                    parameters["P2218_4_153" + Lang] = param;
                param = context.Request.Form["MetaKeywords"];
                if (param != null)
                    parameters["P2218_4_164" + Lang] = param;
                param = context.Request.Form["MetaDescription"];
                if (param != null)
                    parameters["P2218_4_165" + Lang] = param;
                param = context.Request.Form["HitCount"];
                if (param != null)
                    parameters["P2218_4_158"] = param;
                param = context.Request.Form["Up"];
                if (param != null)
                    parameters["P2218_4_161"] = param;
                param = context.Request.Form["Down"];
                if (param != null)
                    parameters["P2218_4_162"] = param;
                param = context.Request.Form["Error"];
                if (param != null)
                    parameters["P2218_4_163"] = param;
                param = context.Request.Form["IsRecommended"];
                if (param != null)
                    parameters["P2218_4_169"] = param;
                param = context.Request.Form["IsHeld"];
                if (param != null)
                    parameters["P2218_4_170"] = param;
                param = context.Request.Form["IsChecked"];
                if (param != null)
                    parameters["P2218_4_166"] = param;
                param = context.Request.Form["IsDeleted"];
                if (param != null)
                    parameters["P2218_4_167"] = param;
                param = context.Request.Form["AlbumNames"];
                if (param != null)
                    parameters["P2218_4_179" + Lang] = param;
                param = context.Request.Form["AlbumPageGenerates"];
                if (param != null)
                    parameters["P2218_4_269"] = param;
                param = context.Request.Form["AlbumPageTemplates"];
                if (param != null)
                    parameters["P2218_4_270"] = param;
                param = context.Request.Form["AlbumPageIDs"];
                if (param != null)
                    parameters["P2218_4_271"] = param;
                param = context.Request.Form["AlbumPageExtensions"];
                if (param != null)
                    parameters["P2218_4_272"] = param;
                param = context.Request.Form["PersonNames"];
                if (param != null)
                    parameters["P2218_4_177" + Lang] = param;
                param = context.Request.Form["PersonPageGenerates"];
                if (param != null)
                    parameters["P2218_4_273"] = param;
                param = context.Request.Form["PersonPageTemplates"];
                if (param != null)
                    parameters["P2218_4_274"] = param;
                param = context.Request.Form["PersonPageIDs"];
                if (param != null)
                    parameters["P2218_4_275"] = param;
                param = context.Request.Form["PersonPageExtensions"];
                if (param != null)
                    parameters["P2218_4_276"] = param;
                param = context.Request.Form["TagNames"];
                if (param != null)
                    parameters["P2218_4_175" + Lang] = param;
                param = context.Request.Form["TagPageGenerates"];
                if (param != null)
                    parameters["P2218_4_277"] = param;
                param = context.Request.Form["TagPageTemplates"];
                if (param != null)
                    parameters["P2218_4_278"] = param;
                param = context.Request.Form["TagPageIDs"];
                if (param != null)
                    parameters["P2218_4_279"] = param;
                param = context.Request.Form["TagPageExtensions"];
                if (param != null)
                    parameters["P2218_4_280"] = param;
                param = context.Request.Form["PageGenerate"];
                if (param != null)
                    parameters["P2218_4_259"] = param;
                param = context.Request.Form["PageTemplate"];
                if (param != null)
                    parameters["P2218_4_260"] = param;
                param = context.Request.Form["PageID"];
                if (param != null)
                    parameters["P2218_4_261"] = param;
                param = context.Request.Form["PageExtension"];
                if (param != null)
                    parameters["P2218_4_262"] = param;
                param = context.Request.Form["PageUrl"];
                if (param != null)
                    parameters["P2218_4_263"] = param;
                // UpdateTime is the only timestamp this branch forwards; the creation time is
                // never sent from here.
                param = context.Request.Form["UpdateTime"];
                if (param != null)
                    parameters["P2218_4_155"] = param;
                // Modify returns nothing, so retValue stays null for this operation.
                this.Modify(id, parameters);
            }
            else if (operation == "Delete")
            {
                // ID is required here, unlike in the nested link classes: a null ID makes Split
                // throw. IDs are handled one by one, so with "3|8" a failure on 8 leaves 3 already
                // deleted.
                string id = context.Request.QueryString["ID"];
                foreach (string item in id.Split('|'))
                    if (!string.IsNullOrEmpty(item))
                        this.Delete(Convert.ToInt32(item));
            }
            else if (operation == "Recycle")
            {
                // Recycle through UnHold share this loop: each non-empty piece of the
                // '|'-separated ID is converted and handled separately, each with its own right
                // check and SmartUpdate.
                string id = context.Request.QueryString["ID"];
                foreach (string item in id.Split('|'))
                    if (!string.IsNullOrEmpty(item))
                        this.Recycle(Convert.ToInt32(item));
            }
            else if (operation == "Recover")
            {
                string id = context.Request.QueryString["ID"];
                foreach (string item in id.Split('|'))
                    if (!string.IsNullOrEmpty(item))
                        this.Recover(Convert.ToInt32(item));
            }
            else if (operation == "Check")
            {
                // Check and UnCheck write true and false to the same column, in the order the IDs
                // are listed.
                string id = context.Request.QueryString["ID"];
                foreach (string item in id.Split('|'))
                    if (!string.IsNullOrEmpty(item))
                        this.Check(Convert.ToInt32(item));
            }
            else if (operation == "UnCheck")
            {
                string id = context.Request.QueryString["ID"];
                foreach (string item in id.Split('|'))
                    if (!string.IsNullOrEmpty(item))
                        this.UnCheck(Convert.ToInt32(item));
            }
            else if (operation == "Recommend")
            {
                // A piece that is not a number makes Convert.ToInt32 throw FormatException, which
                // stops the rest of the list.
                string id = context.Request.QueryString["ID"];
                foreach (string item in id.Split('|'))
                    if (!string.IsNullOrEmpty(item))
                        this.Recommend(Convert.ToInt32(item));
            }
            else if (operation == "UnRecommend")
            {
                string id = context.Request.QueryString["ID"];
                foreach (string item in id.Split('|'))
                    if (!string.IsNullOrEmpty(item))
                        this.UnRecommend(Convert.ToInt32(item));
            }
            else if (operation == "Hold")
            {
                string id = context.Request.QueryString["ID"];
                foreach (string item in id.Split('|'))
                    if (!string.IsNullOrEmpty(item))
                        this.Hold(Convert.ToInt32(item));
            }
            else if (operation == "UnHold")
            {
                string id = context.Request.QueryString["ID"];
                foreach (string item in id.Split('|'))
                    if (!string.IsNullOrEmpty(item))
                        this.UnHold(Convert.ToInt32(item));
            }
            else if (operation == "MoveRecommend")
            {
                //Request params: From, To
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                // From and To are integers from the query string; a missing value converts to 0
                // rather than throwing.
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveRecommend(from, to);
            }
            else if (operation == "MoveHold")
            {
                //Request params: From, To
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                // MoveHold reads the same two values as MoveRecommend and, like it, refreshes
                // pages only for From.
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveHold(from, to);
            }
            else if (operation == "List")
            {
                //Request params: Page, PageSize, Condition, Sort
                string param = null;
                // -1 is passed when Page or PageSize is absent; CreateAllThumbnail calls Dal.List
                // with -1, -1 and two nulls to read the rows it processes.
                int page = -1;
                param = context.Request.QueryString["Page"];
                if (param != null)
                    page = Convert.ToInt32(param);
                int pageSize = -1;
                param = context.Request.QueryString["PageSize"];
                if (param != null)
                    pageSize = Convert.ToInt32(param);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                retValue = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementHitCount")
            {
                //Request params: ID
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // The counter operations (Increment* and Get*) go straight to the data layer with
                // no right check.
                this.IncrementHitCount(id);
            }
            else if (operation == "IncrementUp")
            {
                //Request params: ID
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementUp(id);
            }
            else if (operation == "IncrementDown")
            {
                //Request params: ID
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementDown(id);
            }
            else if (operation == "IncrementError")
            {
                //Request params: ID
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementError(id);
            }
            else if (operation == "GetHitCount")
            {
                //Request params: ID
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                retValue = this.GetHitCount(id);
            }
            else if (operation == "GetUp")
            {
                //Request params: ID
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                retValue = this.GetUp(id);
            }
            else if (operation == "GetDown")
            {
                //Request params: ID
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                retValue = this.GetDown(id);
            }
            else if (operation == "GetError")
            {
                //Request params: ID
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                retValue = this.GetError(id);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                //Request params: ID
                Guid id = new Guid(context.Request.QueryString["ID"]);
                // The ID here is Guid text; null makes the constructor throw
                // ArgumentNullException, and malformed text throws FormatException.
                retValue = this.GetInnerIDFromGuid(id);
            }
            else if (operation == "Replace")
            {
                //Request params: Property, From, To
                string property = context.Request.Form["Property"];
                // Replace takes its three values from the posted form, not the query string, and
                // passes them to Dal.Replace unchanged; absent fields arrive as null.
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];
                this.Replace(property, from, to);
            }
            else if (operation == "CreateAllThumbnail")
            {
                // Regenerates thumbnails for the listed pictures; CreateAllThumbnail decides which
                // rows it skips.
                this.CreateAllThumbnail();
            }
            else
            {
                // Any other or missing Operation throws with this message key.
                throw new Exception("lang_header_param");
            }
            return retValue;
        }

        /// <summary>
        /// Both upload methods run in the two phases signalled by isLast and may rewrite uploadFile
        /// through the ref parameter; the operation name is read from the current request, not from
        /// a parameter.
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
            {
                throw new Exception("lang_header_param");
            }
        }
        #endregion

        /// <summary>
        /// Refreshes pages for the picture read back from storage by id, which may be an inner ID
        /// or, as Add passes it, the picture's Guid. The data layer's CheckRight is set to false
        /// before the read and is not set back in this method.
        /// </summary>
        private void SmartUpdate(object id, bool justObject)
        {
            Dal.CheckRight = false;
            Dictionary<string, object> item = Dal.Get(id);
            // The picture's own page is refreshed first from its PageID, PageExtension,
            // PageGenerate and PageTemplate columns, with justObject passed through.
            base.SmartUpdate("Picture", item["P2218_4_261"] /*PageID*/, item["P2218_4_262"] /*PageExtension*/, item["P2218_4_259"] /*PageGenerate*/, item["P2218_4_260"] /*PageTemplate*/, justObject);
            // With justObject false, every related page follows; every caller in this class passes
            // false.
            if (!justObject)
            {
                // The category branch runs only when the picture stores a category page ID; a
                // DBNull there skips the category and its parents.
                if (!Convert.IsDBNull(item["P2218_4_267"])) //CategoryPageID
                {
                    base.SmartUpdate("PictureCategory", item["P2218_4_267"] /*CategoryPageID*/, item["P2218_4_268"] /*CategoryPageExtension*/, item["P2218_4_265"] /*CategoryPageGenerate*/, item["P2218_4_266"] /*CategoryPageTemplate*/, false);
                    // The category object is created through Manager without a right check and is
                    // disposed when the using block ends, after the parent walk.
                    using (IPictureCategory binPictureCategory = (IPictureCategory)this.Manager.CreateObject("PictureCategory", InstanceID, Lang, false))
                    {
                        // The first category page uses the values stored on the picture itself;
                        // the record fetched here only starts the walk up its parents.
                        Dictionary<string, object> category = binPictureCategory.Get(item["P2218_4_267"] /*CategoryPageID*/);
                        // The loop follows P2218_3_127 from record to record and refreshes each
                        // record it fetches, stopping when that value equals Guid.Empty. If the
                        // first record points to A, A points to B, and B holds Guid.Empty, then A
                        // and B are refreshed.
                        while (!object.Equals(category["P2218_3_127"], Guid.Empty))
                        {
                            category = binPictureCategory.Get(category["P2218_3_127"]);
                            base.SmartUpdate("PictureCategory", category["P2218_3_314"] /*PageID*/, category["P2218_3_315"] /*PageExtension*/, category["P2218_3_312"] /*PageGenerate*/, category["P2218_3_313"] /*PageTemplate*/, false);
                        }
                    }
                }
                //Update albums
                if (item["P2218_4_271"].ToString().Length > 0) //AlbumPageIDs
                {
                    // The four album lists are parallel '|'-separated strings matched by position:
                    // with IDs "5|9" and extensions ".html|.htm", album 5 gets the first entry of
                    // each list and album 9 the second. A DBNull list reads as empty text and
                    // skips the loop. The loop runs over the ID list, so the other lists need at
                    // least as many entries or indexing throws IndexOutOfRangeException.
                    string[] innerIDs = item["P2218_4_271"].ToString().Split('|'); //AlbumPageIDs
                    string[] extensions = item["P2218_4_272"].ToString().Split('|'); //AlbumPageExtensions
                    string[] generates = item["P2218_4_269"].ToString().Split('|'); //AlbumPageGenerates
                    string[] templates = item["P2218_4_270"].ToString().Split('|'); //AlbumPageTemplates
                    for (int i = 0; i < innerIDs.Length; i++)
                    {
                        // Empty pieces, such as the one after a trailing '|', are skipped but
                        // still use up an index, so positions in the other lists stay aligned.
                        if (innerIDs[i] == "")
                            continue;
                        base.SmartUpdate("Album", innerIDs[i], extensions[i], generates[i], templates[i], false);
                    }
                }
                //Update persons
                if (item["P2218_4_275"].ToString().Length > 0) //PersonPageIDs
                {
                    // Persons follow the same parallel-list rule as albums, using the person
                    // columns.
                    string[] innerIDs = item["P2218_4_275"].ToString().Split('|'); //PersonPageIDs
                    string[] extensions = item["P2218_4_276"].ToString().Split('|'); //PersonPageExtensions
                    string[] generates = item["P2218_4_273"].ToString().Split('|'); //PersonPageGenerates
                    string[] templates = item["P2218_4_274"].ToString().Split('|'); //PersonPageTemplates
                    for (int i = 0; i < innerIDs.Length; i++)
                    {
                        if (innerIDs[i] == "")
                            continue;
                        base.SmartUpdate("Person", innerIDs[i], extensions[i], generates[i], templates[i], false);
                    }
                }
                //Update tags
                if (item["P2218_4_279"].ToString().Length > 0) //TagPageIDs
                {
                    // Tags follow the same parallel-list rule, using the tag columns.
                    string[] innerIDs = item["P2218_4_279"].ToString().Split('|'); //TagPageIDs
                    string[] extensions = item["P2218_4_280"].ToString().Split('|'); //TagPageExtensions
                    string[] generates = item["P2218_4_277"].ToString().Split('|'); //TagPageGenerates
                    string[] templates = item["P2218_4_278"].ToString().Split('|'); //TagPageTemplates
                    for (int i = 0; i < innerIDs.Length; i++)
                    {
                        if (innerIDs[i] == "")
                            continue;
                        base.SmartUpdate("Tag", innerIDs[i], extensions[i], generates[i], templates[i], false);
                    }
                }
            }
            // The sequence always ends with an all-null call to the base SmartUpdate, whether or
            // not justObject is set.
            base.SmartUpdate(null, null, null, null, null, null);
        }

        #region IPicture Members

        /// <summary>
        /// GetInnerIDFromGuid and GetGuidFromInnerID translate between the two ID forms without any
        /// right check.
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
        /// Get translates the inner ID to a Guid only for the right check; the data layer is still
        /// queried with the original id.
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

        public Guid Add(Dictionary<string, object> item)
        {
            // The new record has no Guid yet, so the right check uses Guid.Empty.
            if (this.CheckRight)
                this.ValidateRight("Add", Guid.Empty);
            // The ID key is settled first because SmartUpdate and the return value both read it. A
            // missing or empty value gets Guid.NewGuid(), an existing Guid is kept, and other
            // values are parsed from their text.
            if (!item.ContainsKey("P2218_4_147") || item["P2218_4_147"].ToString() == string.Empty)
                item["P2218_4_147"] = Guid.NewGuid();
            else if (!(item["P2218_4_147"] is Guid))
                item["P2218_4_147"] = new Guid(item["P2218_4_147"].ToString());

            // Each block below, except CategoryID, runs only when its key is present, casts the
            // value to string and turns null or empty into DBNull; a non-string value such as a
            // Guid makes the cast throw InvalidCastException.
            if (item.ContainsKey("P2218_4_264")) //Style
            {
                string style = (string)item["P2218_4_264"];
                if (string.IsNullOrEmpty(style))
                    item["P2218_4_264"] = DBNull.Value;
            }
            // CategoryID is read through ToString, so it accepts a Guid or text. An empty string
            // or the text of Guid.Empty stores DBNull; anything else is parsed, and malformed text
            // throws FormatException.
            if (item.ContainsKey("P2218_4_150")) //CategoryID
            {
                string categoryId = item["P2218_4_150"].ToString();
                if (categoryId == string.Empty || categoryId == Guid.Empty.ToString())
                    item["P2218_4_150"] = DBNull.Value;
                else
                    item["P2218_4_150"] = new Guid(categoryId);
            }
            // Language-dependent keys are looked up with the current Lang suffix only, so values
            // stored under another language suffix pass through untouched.
            if (item.ContainsKey("P2218_4_173" + Lang)) //CategoryName
            {
                string categoryName = (string)item["P2218_4_173" + Lang];
                if (string.IsNullOrEmpty(categoryName))
                    item["P2218_4_173" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_265")) //CategoryPageGenerate
            {
                string categoryPageGenerate = (string)item["P2218_4_265"];
                if (string.IsNullOrEmpty(categoryPageGenerate))
                    item["P2218_4_265"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_266")) //CategoryPageTemplate
            {
                string categoryPageTemplate = (string)item["P2218_4_266"];
                if (string.IsNullOrEmpty(categoryPageTemplate))
                    item["P2218_4_266"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_267")) //CategoryPageID
            {
                string categoryPageId = (string)item["P2218_4_267"];
                if (string.IsNullOrEmpty(categoryPageId))
                    item["P2218_4_267"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_268")) //CategoryPageExtension
            {
                string categoryPageExtension = (string)item["P2218_4_268"];
                if (string.IsNullOrEmpty(categoryPageExtension))
                    item["P2218_4_268"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_151")) //URL
            {
                string url = (string)item["P2218_4_151"];
                if (string.IsNullOrEmpty(url))
                    item["P2218_4_151"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_153" + Lang)) //Des
            {
                string description = (string)item["P2218_4_153" + Lang];
                if (string.IsNullOrEmpty(description))
                    item["P2218_4_153" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_164" + Lang)) //MetaKeywords
            {
                string metaKeywords = (string)item["P2218_4_164" + Lang];
                if (string.IsNullOrEmpty(metaKeywords))
                    item["P2218_4_164" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_165" + Lang)) //MetaDescription
            {
                string metaDescription = (string)item["P2218_4_165" + Lang];
                if (string.IsNullOrEmpty(metaDescription))
                    item["P2218_4_165" + Lang] = DBNull.Value;
            }
            // An empty album list stored as DBNull reads back as empty text in SmartUpdate, whose
            // Length check then skips the album loop.
            if (item.ContainsKey("P2218_4_179" + Lang)) //AlbumNames
            {
                string albumNames = (string)item["P2218_4_179" + Lang];
                if (string.IsNullOrEmpty(albumNames))
                    item["P2218_4_179" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_269")) //AlbumPageGenerates
            {
                string albumPageGenerates = (string)item["P2218_4_269"];
                if (string.IsNullOrEmpty(albumPageGenerates))
                    item["P2218_4_269"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_270")) //AlbumPageTemplates
            {
                string albumPageTemplates = (string)item["P2218_4_270"];
                if (string.IsNullOrEmpty(albumPageTemplates))
                    item["P2218_4_270"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_271")) //AlbumPageIDs
            {
                string albumPageIDs = (string)item["P2218_4_271"];
                if (string.IsNullOrEmpty(albumPageIDs))
                    item["P2218_4_271"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_272")) //AlbumPageExtensions
            {
                string albumPageExtensions = (string)item["P2218_4_272"];
                if (string.IsNullOrEmpty(albumPageExtensions))
                    item["P2218_4_272"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_177" + Lang)) //PersonNames
            {
                string personNames = (string)item["P2218_4_177" + Lang];
                if (string.IsNullOrEmpty(personNames))
                    item["P2218_4_177" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_273")) //PersonPageGenerates
            {
                string personPageGenerates = (string)item["P2218_4_273"];
                if (string.IsNullOrEmpty(personPageGenerates))
                    item["P2218_4_273"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_274")) //PersonPageTemplates
            {
                string personPageTemplates = (string)item["P2218_4_274"];
                if (string.IsNullOrEmpty(personPageTemplates))
                    item["P2218_4_274"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_275")) //PersonPageIDs
            {
                string personPageIDs = (string)item["P2218_4_275"];
                if (string.IsNullOrEmpty(personPageIDs))
                    item["P2218_4_275"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_276")) //PersonPageExtensions
            {
                string personPageExtensions = (string)item["P2218_4_276"];
                if (string.IsNullOrEmpty(personPageExtensions))
                    item["P2218_4_276"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_175" + Lang)) //TagNames
            {
                string tagNames = (string)item["P2218_4_175" + Lang];
                if (string.IsNullOrEmpty(tagNames))
                    item["P2218_4_175" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_277")) //TagPageGenerates
            {
                string tagPageGenerates = (string)item["P2218_4_277"];
                if (string.IsNullOrEmpty(tagPageGenerates))
                    item["P2218_4_277"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_278")) //TagPageTemplates
            {
                string tagPageTemplates = (string)item["P2218_4_278"];
                if (string.IsNullOrEmpty(tagPageTemplates))
                    item["P2218_4_278"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_279")) //TagPageIDs
            {
                string tagPageIDs = (string)item["P2218_4_279"];
                if (string.IsNullOrEmpty(tagPageIDs))
                    item["P2218_4_279"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_280")) //TagPageExtensions
            {
                string tagPageExtensions = (string)item["P2218_4_280"];
                if (string.IsNullOrEmpty(tagPageExtensions))
                    item["P2218_4_280"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_259")) //PageGenerate
            {
                string pageGenerate = (string)item["P2218_4_259"];
                if (string.IsNullOrEmpty(pageGenerate))
                    item["P2218_4_259"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_260")) //PageTemplate
            {
                string pageTemplate = (string)item["P2218_4_260"];
                if (string.IsNullOrEmpty(pageTemplate))
                    item["P2218_4_260"] = DBNull.Value;
            }
            // The presence of the PageID key also decides, after storage, whether Add runs
            // SmartUpdate.
            if (item.ContainsKey("P2218_4_261")) //PageID
            {
                string pageId = (string)item["P2218_4_261"];
                if (string.IsNullOrEmpty(pageId))
                    item["P2218_4_261"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_262")) //PageExtension
            {
                string pageExtension = (string)item["P2218_4_262"];
                if (string.IsNullOrEmpty(pageExtension))
                    item["P2218_4_262"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_4_263")) //PageUrl
            {
                string pageUrl = (string)item["P2218_4_263"];
                if (string.IsNullOrEmpty(pageUrl))
                    item["P2218_4_263"] = DBNull.Value;
            }
            {
                // When Manager.User returns a dictionary, keys P2218_4_180 and P2218_4_156 receive
                // that user's Name and ID, replacing anything the caller supplied. An ID that is
                // not Guid text throws.
                Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    item["P2218_4_180"] = user["Name"];
                    item["P2218_4_156"] = new Guid(user["ID"]);
                }
            }
            // CreateTime is parsed with Convert.ToDateTime when present and non-empty, and set to
            // DateTime.Now otherwise; text that does not parse throws FormatException.
            if (item.ContainsKey("P2218_4_154") && Convert.ToString(item["P2218_4_154"]) != string.Empty)
                item["P2218_4_154"] = Convert.ToDateTime(item["P2218_4_154"]);
            else
                item["P2218_4_154"] = DateTime.Now;
            // On Add the update time is always the current time, even if the caller sent one.
            item["P2218_4_155"] = DateTime.Now;
            Dal.Add(item);
            // SmartUpdate runs only when the PageID key was supplied, even if its value became
            // DBNull above, and it is given the record Guid rather than an inner ID.
            if (item.ContainsKey("P2218_4_261" /*PageID*/)) //SmartUpdate
                this.SmartUpdate(item["P2218_4_147"] /*ID*/, false);
            return (Guid)item["P2218_4_147" /*ID*/];
        }

        /// <summary>
        /// Applies the same clean-up rules as Add to whichever keys changes contains, but never
        /// touches the record Guid or the creation time.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // The right check is made against the existing record's Guid, found from the inner ID.
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P2218_4_264")) //Style
            {
                string style = (string)changes["P2218_4_264"];
                if (string.IsNullOrEmpty(style))
                    changes["P2218_4_264"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_150")) //CategoryID
            {
                string categoryId = changes["P2218_4_150"].ToString();
                if (categoryId == string.Empty || categoryId == Guid.Empty.ToString())
                    changes["P2218_4_150"] = DBNull.Value;
                else
                    changes["P2218_4_150"] = new Guid(categoryId);
            }
            if (changes.ContainsKey("P2218_4_173" + Lang)) //CategoryName
            {
                string categoryName = (string)changes["P2218_4_173" + Lang];
                if (string.IsNullOrEmpty(categoryName))
                    changes["P2218_4_173" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_265")) //CategoryPageGenerate
            {
                string categoryPageGenerate = (string)changes["P2218_4_265"];
                if (string.IsNullOrEmpty(categoryPageGenerate))
                    changes["P2218_4_265"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_266")) //CategoryPageTemplate
            {
                string categoryPageTemplate = (string)changes["P2218_4_266"];
                if (string.IsNullOrEmpty(categoryPageTemplate))
                    changes["P2218_4_266"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_267")) //CategoryPageID
            {
                string categoryPageId = (string)changes["P2218_4_267"];
                if (string.IsNullOrEmpty(categoryPageId))
                    changes["P2218_4_267"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_268")) //CategoryPageExtension
            {
                string categoryPageExtension = (string)changes["P2218_4_268"];
                if (string.IsNullOrEmpty(categoryPageExtension))
                    changes["P2218_4_268"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_151")) //URL
            {
                string url = (string)changes["P2218_4_151"];
                if (string.IsNullOrEmpty(url))
                    changes["P2218_4_151"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_153" + Lang)) //Des
            {
                string description = (string)changes["P2218_4_153" + Lang];
                if (string.IsNullOrEmpty(description))
                    changes["P2218_4_153" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_164" + Lang)) //MetaKeywords
            {
                string metaKeywords = (string)changes["P2218_4_164" + Lang];
                if (string.IsNullOrEmpty(metaKeywords))
                    changes["P2218_4_164" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_165" + Lang)) //MetaDescription
            {
                string metaDescription = (string)changes["P2218_4_165" + Lang];
                if (string.IsNullOrEmpty(metaDescription))
                    changes["P2218_4_165" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_179" + Lang)) //AlbumNames
            {
                string albumNames = (string)changes["P2218_4_179" + Lang];
                if (string.IsNullOrEmpty(albumNames))
                    changes["P2218_4_179" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_269")) //AlbumPageGenerates
            {
                string albumPageGenerates = (string)changes["P2218_4_269"];
                if (string.IsNullOrEmpty(albumPageGenerates))
                    changes["P2218_4_269"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_270")) //AlbumPageTemplates
            {
                string albumPageTemplates = (string)changes["P2218_4_270"];
                if (string.IsNullOrEmpty(albumPageTemplates))
                    changes["P2218_4_270"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_271")) //AlbumPageIDs
            {
                string albumPageIDs = (string)changes["P2218_4_271"];
                if (string.IsNullOrEmpty(albumPageIDs))
                    changes["P2218_4_271"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_272")) //AlbumPageExtensions
            {
                string albumPageExtensions = (string)changes["P2218_4_272"];
                if (string.IsNullOrEmpty(albumPageExtensions))
                    changes["P2218_4_272"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_177" + Lang)) //PersonNames
            {
                string personNames = (string)changes["P2218_4_177" + Lang];
                if (string.IsNullOrEmpty(personNames))
                    changes["P2218_4_177" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_273")) //PersonPageGenerates
            {
                string personPageGenerates = (string)changes["P2218_4_273"];
                if (string.IsNullOrEmpty(personPageGenerates))
                    changes["P2218_4_273"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_274")) //PersonPageTemplates
            {
                string personPageTemplates = (string)changes["P2218_4_274"];
                if (string.IsNullOrEmpty(personPageTemplates))
                    changes["P2218_4_274"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_275")) //PersonPageIDs
            {
                string personPageIDs = (string)changes["P2218_4_275"];
                if (string.IsNullOrEmpty(personPageIDs))
                    changes["P2218_4_275"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_276")) //PersonPageExtensions
            {
                string personPageExtensions = (string)changes["P2218_4_276"];
                if (string.IsNullOrEmpty(personPageExtensions))
                    changes["P2218_4_276"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_175" + Lang)) //TagNames
            {
                string tagNames = (string)changes["P2218_4_175" + Lang];
                if (string.IsNullOrEmpty(tagNames))
                    changes["P2218_4_175" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_277")) //TagPageGenerates
            {
                string tagPageGenerates = (string)changes["P2218_4_277"];
                if (string.IsNullOrEmpty(tagPageGenerates))
                    changes["P2218_4_277"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_278")) //TagPageTemplates
            {
                string tagPageTemplates = (string)changes["P2218_4_278"];
                if (string.IsNullOrEmpty(tagPageTemplates))
                    changes["P2218_4_278"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_279")) //TagPageIDs
            {
                string tagPageIDs = (string)changes["P2218_4_279"];
                if (string.IsNullOrEmpty(tagPageIDs))
                    changes["P2218_4_279"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_280")) //TagPageExtensions
            {
                string tagPageExtensions = (string)changes["P2218_4_280"];
                if (string.IsNullOrEmpty(tagPageExtensions))
                    changes["P2218_4_280"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_259")) //PageGenerate
            {
                string pageGenerate = (string)changes["P2218_4_259"];
                if (string.IsNullOrEmpty(pageGenerate))
                    changes["P2218_4_259"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_260")) //PageTemplate
            {
                string pageTemplate = (string)changes["P2218_4_260"];
                if (string.IsNullOrEmpty(pageTemplate))
                    changes["P2218_4_260"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_261")) //PageID
            {
                string pageId = (string)changes["P2218_4_261"];
                if (string.IsNullOrEmpty(pageId))
                    changes["P2218_4_261"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_262")) //PageExtension
            {
                string pageExtension = (string)changes["P2218_4_262"];
                if (string.IsNullOrEmpty(pageExtension))
                    changes["P2218_4_262"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_4_263")) //PageUrl
            {
                string pageUrl = (string)changes["P2218_4_263"];
                if (string.IsNullOrEmpty(pageUrl))
                    changes["P2218_4_263"] = DBNull.Value;
            }
            {
                // In Modify the user stamp goes to keys P2218_4_181 and P2218_4_157, not to the
                // keys Add fills.
                Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    changes["P2218_4_181"] = user["Name"];
                    changes["P2218_4_157"] = new Guid(user["ID"]);
                }
            }
            // The update time is converted only when supplied; otherwise this method leaves it out
            // of changes.
            if (changes.ContainsKey("P2218_4_155"))
                changes["P2218_4_155"] = Convert.ToDateTime(changes["P2218_4_155"]);
            // Unlike Add, Modify always runs SmartUpdate after storing, whatever keys changed.
            Dal.Modify(id, changes);
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// Removes the files first, then refreshes pages, then deletes the record.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            // The record is read before anything is removed, because the file paths and
            // SmartUpdate's page data both come from it.
            Dictionary<string, object> item = Dal.Get(id);
            //Delete the file(s) of the picture
            string pictureFile = item["P2218_4_151"].ToString();
            // A file is deleted only when its path starts with "/", lies inside one of the
            // configured picture or thumbnail folders, and exists on disk; a full web address does
            // not start with "/" and is left alone.
            if (pictureFile.StartsWith("/") && IsInUploadFolder(pictureFile) && File.Exists(Manager.MapPath(pictureFile)))
                File.Delete(Manager.MapPath(pictureFile));
            string thumbnailFile = item["P2218_4_152"].ToString();
            if (thumbnailFile.StartsWith("/") && IsInUploadFolder(thumbnailFile) && File.Exists(Manager.MapPath(thumbnailFile)))
                File.Delete(Manager.MapPath(thumbnailFile));
            // SmartUpdate rereads the record with Dal.Get, so it must run before Dal.Delete
            // removes it.
            SmartUpdate(id, false);
            Dal.Delete(id);
        }

        /// <summary>
        /// Recycle and the seven flag methods after it follow one pattern: a right check on the
        /// record Guid, a one-key dictionary so Dal.Modify receives only that flag, then
        /// SmartUpdate.
        /// </summary>
        public void Recycle(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recycle", guid);
            }
            Dictionary<string, object> para = new Dictionary<string, object>();
            // Recycle only sets the IsDeleted flag to true; the record and its files remain.
            para["P2218_4_167"] = true; //IsDeleted
            Dal.Modify(id, para);
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// Recover writes false to the same flag that Recycle sets.
        /// </summary>
        public void Recover(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recover", guid);
            }
            Dictionary<string, object> para = new Dictionary<string, object>();
            para["P2218_4_167"] = false; //IsDeleted
            Dal.Modify(id, para);
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// Check and UnCheck write true and false to the IsChecked column.
        /// </summary>
        public void Check(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }
            Dictionary<string, object> para = new Dictionary<string, object>();
            para["P2218_4_166"] = true; //IsChecked
            Dal.Modify(id, para);
            this.SmartUpdate(id, false);
        }

        public void UnCheck(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnCheck", guid);
            }
            Dictionary<string, object> para = new Dictionary<string, object>();
            para["P2218_4_166"] = false; //IsChecked
            Dal.Modify(id, para);
            this.SmartUpdate(id, false);
        }

        public void Recommend(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recommend", guid);
            }
            Dictionary<string, object> para = new Dictionary<string, object>();
            para["P2218_4_169"] = true; //IsRecommended
            Dal.Modify(id, para);
            this.SmartUpdate(id, false);
        }

        public void UnRecommend(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnRecommend", guid);
            }
            Dictionary<string, object> para = new Dictionary<string, object>();
            para["P2218_4_169"] = false; //IsRecommended
            Dal.Modify(id, para);
            this.SmartUpdate(id, false);
        }

        public void Hold(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Hold", guid);
            }
            Dictionary<string, object> para = new Dictionary<string, object>();
            para["P2218_4_170"] = true; //IsHeld
            Dal.Modify(id, para);
            this.SmartUpdate(id, false);
        }

        public void UnHold(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnHold", guid);
            }
            Dictionary<string, object> para = new Dictionary<string, object>();
            para["P2218_4_170"] = false; //IsHeld
            Dal.Modify(id, para);
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// Checks rights against Guid.Empty, hands both values to the data layer, then refreshes
        /// pages only for the record identified by from.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("MoveRecommend", Guid.Empty);
            }

            this.Dal.MoveRecommend(from, to);
            this.SmartUpdate(from, false);
        }

        /// <summary>
        /// MoveHold mirrors MoveRecommend for the held ordering, again refreshing only from.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("MoveHold", Guid.Empty);
            }

            this.Dal.MoveHold(from, to);
            this.SmartUpdate(from, false);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            // List requires the List right; GetRecordCount below has no right check.
            return Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// GetThumbnailImage requires an abort delegate; returning false never asks it to stop.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Loads the instance's basic settings afresh on every call, then tests the file against
        /// the two folder settings that the upload methods use as picture and thumbnail folders.
        /// </summary>
        private bool IsInUploadFolder(string filePath)
        {
            Dictionary<string, string> instanceSettings = null;
            using (InstanceConfig manager = new InstanceConfig(InstanceID, Lang, false, null))
            {
                instanceSettings = manager.GetBasicSettings();
            }
            // Path.GetFullPath resolves ".." segments after mapping, so a virtual path that climbs
            // out of a folder is judged by where it really lands.
            string full = Path.GetFullPath(Manager.MapPath(filePath));
            foreach (string key in new string[] { "P2218_9_12", "P2218_9_11" }) //PictureSettings
            {
                // Each root is mapped with one trailing "/" and then made to end in exactly one
                // separator, so a folder "/up" matches "/up/a.jpg" but not "/upload/a.jpg"; the
                // comparison ignores case.
                string root = Path.GetFullPath(Manager.MapPath(instanceSettings[key].TrimEnd('/') + "/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Called twice per file. With isLast false it only chooses the stored virtual path and
        /// writes it back through uploadFile; with isLast true the file is already at that path and
        /// the record is updated.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                // Rights are checked against the Guid of the picture named by the ID query value,
                // before either phase does any work.
                this.ValidateRight("UploadPicture", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            Dictionary<string, string> instanceSettings = null;
            using (InstanceConfig manager = new InstanceConfig(InstanceID, Lang, false, null))
            {
                instanceSettings = manager.GetBasicSettings();
            }
            if (!isLast)
            {
                // The picture folder setting is normalised to one trailing "/" and the folder is
                // created if missing.
                string directory = instanceSettings["P2218_9_12"].ToString().TrimEnd('/') + "/"; //PictureSettings
                Manager.MakeSureFolderExist(Manager.MapPath(directory));
                // With UploadFileNameBySystem true, ID 12 and a file "a.JPG", the path becomes the
                // folder plus "12_", the 14-digit yyyyMMddHHmmss time and ".JPG"; otherwise only
                // the client's file name is kept. A missing flag converts to false.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = directory + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else
                    uploadFile = directory + Path.GetFileName(uploadFile);
                // Returning here leaves the record untouched until the last call.
                return;
            }
            // In the last phase, uploadFile holds the path chosen in the first phase.
            Dictionary<string, object> data = Dal.Get(id);
            string oldFile = data["P2218_4_151"].ToString(); //URL
            // The old picture is deleted only if its path differs from the new one (ignoring case)
            // and passes the same "/", upload-folder and existence tests as Delete; an upload with
            // the same name has already replaced it and is kept.
            if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && oldFile.StartsWith("/") && IsInUploadFolder(oldFile) && File.Exists(Manager.MapPath(oldFile)))
                File.Delete(Manager.MapPath(oldFile));
            Dictionary<string, object> para = new Dictionary<string, object>();
            para["P2218_4_151"] = uploadFile; //URL
            // The mapped physical path is used both for watermarking and for reading the image.
            string file = Manager.MapPath(uploadFile);
            // The watermark is written into the saved file before any thumbnail is made, so a
            // thumbnail made in the same call shows it.
            if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
            {
                Manager.AddWaterMark(file, Lang);
            }
            if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
            {
                // GetThumbnailImage scales to exactly the configured width and height, so a
                // picture with a different aspect ratio is stretched.
                int w = Convert.ToInt32(instanceSettings["P2218_9_2"]); //ThumbnailWidth
                int h = Convert.ToInt32(instanceSettings["P2218_9_3"]); //ThumbnailHeight
                // The thumbnail keeps the picture's file name but lives in the thumbnail folder.
                string fileName = Path.GetFileName(uploadFile);
                string thumbnailDirectory = instanceSettings["P2218_9_11"].ToString().TrimEnd('/') + "/"; //PictureSettings
                Manager.MakeSureFolderExist(Manager.MapPath(thumbnailDirectory));
                oldFile = data["P2218_4_152"].ToString(); //Thumbnail
                // The old thumbnail is removed under the same rules, unless it already has the new
                // thumbnail path.
                if ((!oldFile.Equals(thumbnailDirectory + fileName, StringComparison.InvariantCultureIgnoreCase)) && oldFile.StartsWith("/") && IsInUploadFolder(oldFile) && File.Exists(Manager.MapPath(oldFile)))
                    File.Delete(Manager.MapPath(oldFile));
                // The source is opened from disk after watermarking and disposed once the
                // thumbnail is saved.
                Image img = Image.FromFile(file);
                ImageFormat imgFormat = img.RawFormat;
                Image.GetThumbnailImageAbort callBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                Image newimg = img.GetThumbnailImage(w, h, callBack, IntPtr.Zero);
                // The thumbnail is saved in the source image's format, overwriting any file of
                // that name.
                newimg.Save(Manager.MapPath(thumbnailDirectory + fileName), imgFormat);
                img.Dispose();
                para["P2218_4_152"] = thumbnailDirectory + fileName; //Thumbnail
            }
            // One Modify stores the new URL and, when one was made, the thumbnail path;
            // SmartUpdate then refreshes the pages.
            Dal.Modify(id, para);
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// Follows the same two phases as UploadPicture but uses the thumbnail folder. Settings are
        /// read only in the first phase, and the last phase stores the file as the thumbnail
        /// without resizing it.
        /// </summary>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadThumbnail", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                Dictionary<string, string> instanceSettings = null;
                using (InstanceConfig manager = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    instanceSettings = manager.GetBasicSettings();
                }
                // Thumbnails go to the thumbnail folder setting, created if it does not exist,
                // with the same naming rule as UploadPicture.
                string directory = instanceSettings["P2218_9_11"].ToString().TrimEnd('/') + "/"; //PictureSettings
                Manager.MakeSureFolderExist(Manager.MapPath(directory));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = directory + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else
                    uploadFile = directory + Path.GetFileName(uploadFile);
                return;
            }
            Dictionary<string, object> data = Dal.Get(id);
            string oldFile = data["P2218_4_152"].ToString(); //Thumbnail
            // The previous thumbnail is removed unless its path equals the new one, with the same
            // folder and existence tests.
            if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && oldFile.StartsWith("/") && IsInUploadFolder(oldFile) && File.Exists(Manager.MapPath(oldFile)))
                File.Delete(Manager.MapPath(oldFile));
            if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
            {
                // When requested, the watermark goes onto the uploaded thumbnail file itself.
                Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
            }
            Dictionary<string, object> para = new Dictionary<string, object>();
            para["P2218_4_152"] = uploadFile; //Thumbnail
            Dal.Modify(id, para);
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// The counter methods have no right check and no SmartUpdate; the data layer does the
        /// counting.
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

        public void Replace(string property, string from, string to)
        {
            if (this.CheckRight)
            {
                // Replace checks one general right, leaves the whole replacement to the data
                // layer, and does not run SmartUpdate afterwards.
                this.ValidateRight("Replace", Guid.Empty);
            }
            Dal.Replace(property, from, to);
        }

        /// <summary>
        /// Rebuilds a thumbnail for each stored picture that has a local file and a root-relative
        /// thumbnail path.
        /// </summary>
        public void CreateAllThumbnail()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("CreateAllThumbnail", Guid.Empty);
            }
            // Width and height are read while the config object is alive; the settings dictionary
            // is used again after it is disposed, to get the folder.
            int w = 0, h = 0;
            Dictionary<string, string> instanceSettings = null;
            using (InstanceConfig manager = new InstanceConfig(InstanceID, Lang, false, null))
            {
                instanceSettings = manager.GetBasicSettings();
                w = Convert.ToInt32(instanceSettings["P2218_9_2"]); //ThumbnailWidth
                h = Convert.ToInt32(instanceSettings["P2218_9_3"]); //ThumbnailHeight
            }
            // The thumbnail folder is made to end in exactly one "/" and created if needed, before
            // any row is processed.
            string thumbnailDirectory = instanceSettings["P2218_9_11"].ToString().TrimEnd('/') + "/"; //PictureSettings
            Manager.MakeSureFolderExist(Manager.MapPath(thumbnailDirectory));
            Dictionary<string, object> para = new Dictionary<string, object>();
            // All rows come from Dal.List with -1, -1 and two nulls, the same values
            // ExecuteService passes when no paging is given.
            DataTable dt = Dal.List(-1, -1, null, null);
            foreach (DataRow dr in dt.Rows)
            {
                string pictureFile = dr["P2218_4_151"].ToString(); //URL
                // Rows whose picture path is not root-relative, or whose file is missing, are
                // skipped.
                if (!pictureFile.StartsWith("/") || !File.Exists(Manager.MapPath(pictureFile)))
                    continue;
                string thumbnailFile = dr["P2218_4_152"].ToString(); //Thumbnail
                // A row with an empty or non-root-relative thumbnail path is also skipped, so only
                // thumbnails that already have a local path are rebuilt.
                if (!thumbnailFile.StartsWith("/"))
                    continue;
                // The inner ID column is unboxed straight to int, so it must hold an int.
                int id = (int)dr["P2218_4_148"]; //InnerID
                // A thumbnail outside the folder-plus-ID naming gets a new name and it is stored
                // at once through Dal.Modify; for ID 7 the name is the folder plus "7_", the
                // current timestamp and the picture's extension.
                if (!thumbnailFile.StartsWith(thumbnailDirectory + id))
                {
                    thumbnailFile = thumbnailDirectory + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(pictureFile);
                    // The dictionary is shared across rows, so it is cleared before each use and
                    // sends only the thumbnail key.
                    para.Clear();
                    para["P2218_4_152"] = thumbnailFile; //Thumbnail
                    Dal.Modify(id, para);
                }
                // The using blocks dispose both images, and any existing file at the thumbnail
                // path is overwritten; pages are not refreshed here.
                using (Image img = Image.FromFile(Manager.MapPath(pictureFile)))
                using (Image newimg = img.GetThumbnailImage(w, h, new Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero))
                    newimg.Save(Manager.MapPath(thumbnailFile), img.RawFormat);
            }
        }

        #endregion

        /// <summary>
        /// Cast from DalBase on each access to the picture data-layer interface.
        /// </summary>
        private QuanoRen.PictureModule.Dal.IPicture Dal
        {
            get { return (QuanoRen.PictureModule.Dal.IPicture)base.DalBase; }
        }
    }
}
