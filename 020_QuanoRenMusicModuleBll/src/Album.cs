/*
 * Handles album records for web requests. ExecuteService reads the Operation query value and the
 * posted form, turns form fields into a dictionary keyed by stored column names, and calls the
 * matching public method. NortefenUpload routes file uploads to UploadPicture or UploadThumbnail.
 * Methods that change data check rights when CheckRight is set, normalize their dictionary (empty
 * text to DBNull, Guid text to Guid), write through the Dal property and then call SmartUpdate,
 * which rereads the album and passes the page fields of the album and its linked category chain,
 * region chain, language, persons and tags to the base class. Picture files live in two folders
 * named in the instance's basic settings, and old files are deleted only when they lie inside
 * those folders.
 */
using System;
using System.Web;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using QuanoRen.MusicModule.Dal;
using QuanoRen.MusicModule.Album;

namespace QuanoRen.MusicModule.Bll
{
    public partial class Album : DbObjectBase, IAlbum
    {
        public Album(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Dispatches on the Operation query value. Query values carry IDs, paging and flags, and
        /// the form carries field values. Only Add, List, the Get counters and GetInnerIDFromGuid
        /// set a result; every other branch returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;

            string op = context.Request.QueryString["Operation"];

            if (op == "Add")
            {
                // Only posted form fields become keys. An absent field is left out of the
                // dictionary entirely, while a posted empty field is kept and later turned into
                // DBNull by Add.
                Dictionary<string, object> item = new Dictionary<string, object>();

                string value = null;

                value = context.Request.Form["Name"];
                // Keys built with Lang appended hold per-language text, so the same form field
                // lands under a different key for each Lang this object was created with; a Lang
                // of "en" gives the base key followed by "en".
                if (value != null)
                    item["P1999_6_76" + Lang] = value;

                value = context.Request.Form["Style"];
                if (value != null)
                    item["P1999_6_436"] = value;

                value = context.Request.Form["CategoryID"];
                // Reference IDs stay text here, and Add turns each into a Guid or DBNull.
                if (value != null)
                    item["P1999_6_92"] = value;

                value = context.Request.Form["CategoryName"];
                if (value != null)
                    item["P1999_6_104" + Lang] = value;

                value = context.Request.Form["CategoryPageGenerate"];
                // Each linked entity has four page values (generate, template, ID and extension),
                // which SmartUpdate later reads back.
                if (value != null)
                    item["P1999_6_375"] = value;

                value = context.Request.Form["CategoryPageTemplate"];
                if (value != null)
                    item["P1999_6_376"] = value;

                value = context.Request.Form["CategoryPageID"];
                if (value != null)
                    item["P1999_6_377"] = value;

                value = context.Request.Form["CategoryPageExtension"];
                if (value != null)
                    item["P1999_6_378"] = value;

                value = context.Request.Form["RegionID"];
                if (value != null)
                    item["P1999_6_77"] = value;

                value = context.Request.Form["RegionName"];
                if (value != null)
                    item["P1999_6_106" + Lang] = value;

                value = context.Request.Form["RegionPageGenerate"];
                if (value != null)
                    item["P1999_6_379"] = value;

                value = context.Request.Form["RegionPageTemplate"];
                if (value != null)
                    item["P1999_6_380"] = value;

                value = context.Request.Form["RegionPageID"];
                if (value != null)
                    item["P1999_6_381"] = value;

                value = context.Request.Form["RegionPageExtension"];
                if (value != null)
                    item["P1999_6_382"] = value;

                value = context.Request.Form["LanguageID"];
                if (value != null)
                    item["P1999_6_78"] = value;

                value = context.Request.Form["LanguageName"];
                if (value != null)
                    item["P1999_6_108" + Lang] = value;

                value = context.Request.Form["LanguagePageGenerate"];
                if (value != null)
                    item["P1999_6_383"] = value;

                value = context.Request.Form["LanguagePageTemplate"];
                if (value != null)
                    item["P1999_6_384"] = value;

                value = context.Request.Form["LanguagePageID"];
                if (value != null)
                    item["P1999_6_385"] = value;

                value = context.Request.Form["LanguagePageExtension"];
                if (value != null)
                    item["P1999_6_386"] = value;

                value = context.Request.Form["CompanyID"];
                if (value != null)
                    item["P1999_6_93"] = value;

                value = context.Request.Form["CompanyName"];
                if (value != null)
                    item["P1999_6_110" + Lang] = value;

                value = context.Request.Form["CompanyPageGenerate"];
                if (value != null)
                    item["P1999_6_387"] = value;

                value = context.Request.Form["CompanyPageTemplate"];
                if (value != null)
                    item["P1999_6_388"] = value;

                value = context.Request.Form["CompanyPageID"];
                if (value != null)
                    item["P1999_6_389"] = value;

                value = context.Request.Form["CompanyPageExtension"];
                if (value != null)
                    item["P1999_6_390"] = value;

                value = context.Request.Form["ReleaseDate"];
                if (value != null)
                    item["P1999_6_79"] = value;

                value = context.Request.Form["Description"];
                if (value != null)
                    item["P1999_6_80" + Lang] = value;

                value = context.Request.Form["Picture"];
                if (value != null)
                    item["P1999_6_81"] = value;

                value = context.Request.Form["Thumbnail"];
                if (value != null)
                    item["P1999_6_82"] = value;

                value = context.Request.Form["MetaKeywords"];
                if (value != null)
                    item["P1999_6_94" + Lang] = value;

                value = context.Request.Form["MetaDescription"];
                if (value != null)
                    item["P1999_6_95" + Lang] = value;

                value = context.Request.Form["HitCount"];
                // Counter and flag fields are passed on as posted text, and no conversion happens
                // in Add.
                if (value != null)
                    item["P1999_6_87"] = value;

                value = context.Request.Form["Up"];
                if (value != null)
                    item["P1999_6_90"] = value;

                value = context.Request.Form["Down"];
                if (value != null)
                    item["P1999_6_91"] = value;

                value = context.Request.Form["IsRecommended"];
                if (value != null)
                    item["P1999_6_99"] = value;

                value = context.Request.Form["IsHeld"];
                if (value != null)
                    item["P1999_6_100"] = value;

                value = context.Request.Form["IsChecked"];
                if (value != null)
                    item["P1999_6_96"] = value;

                value = context.Request.Form["IsDeleted"];
                if (value != null)
                    item["P1999_6_97"] = value;

                value = context.Request.Form["TagNames"];
                // Only the name list gets the Lang suffix. The tag page lists that follow are
                // shared across languages and are split on '|' by SmartUpdate.
                if (value != null)
                    item["P1999_6_112" + Lang] = value;

                value = context.Request.Form["TagPageGenerates"];
                if (value != null)
                    item["P1999_6_396"] = value;

                value = context.Request.Form["TagPageTemplates"];
                if (value != null)
                    item["P1999_6_397"] = value;

                value = context.Request.Form["TagPageIDs"];
                if (value != null)
                    item["P1999_6_398"] = value;

                value = context.Request.Form["TagPageExtensions"];
                if (value != null)
                    item["P1999_6_399"] = value;

                value = context.Request.Form["PersonNames"];
                // The person lists follow the same scheme as the tag lists, and SmartUpdate reads
                // their entries by matching index.
                if (value != null)
                    item["P1999_6_114" + Lang] = value;

                value = context.Request.Form["PersonPageGenerates"];
                if (value != null)
                    item["P1999_6_391"] = value;

                value = context.Request.Form["PersonPageTemplates"];
                if (value != null)
                    item["P1999_6_392"] = value;

                value = context.Request.Form["PersonPageIDs"];
                if (value != null)
                    item["P1999_6_393"] = value;

                value = context.Request.Form["PersonPageExtensions"];
                if (value != null)
                    item["P1999_6_394"] = value;

                value = context.Request.Form["PageGenerate"];
                // The album's own page fields. Add triggers SmartUpdate only when the PageID key
                // is present.
                if (value != null)
                    item["P1999_6_370"] = value;

                value = context.Request.Form["PageTemplate"];
                if (value != null)
                    item["P1999_6_371"] = value;

                value = context.Request.Form["PageID"];
                if (value != null)
                    item["P1999_6_372"] = value;

                value = context.Request.Form["PageExtension"];
                if (value != null)
                    item["P1999_6_373"] = value;

                value = context.Request.Form["PageUrl"];
                if (value != null)
                    item["P1999_6_374"] = value;

                value = context.Request.Form["CreateTime"];
                // A posted CreateTime is parsed by Add, and without one Add stamps the current
                // time.
                if (value != null)
                    item["P1999_6_83"] = value;

                result = Add(item);
            }
            else if (op == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 instead of throwing, so Modify then
                // targets inner ID 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Uses the same field mapping as Add, except that the last field is UpdateTime
                // instead of CreateTime.
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string value = null;

                value = context.Request.Form["Name"];
                if (value != null)
                    changes["P1999_6_76" + Lang] = value;

                value = context.Request.Form["Style"];
                if (value != null)
                    changes["P1999_6_436"] = value;

                value = context.Request.Form["CategoryID"];
                if (value != null)
                    changes["P1999_6_92"] = value;

                value = context.Request.Form["CategoryName"];
                if (value != null)
                    changes["P1999_6_104" + Lang] = value;

                value = context.Request.Form["CategoryPageGenerate"];
                if (value != null)
                    changes["P1999_6_375"] = value;

                value = context.Request.Form["CategoryPageTemplate"];
                if (value != null)
                    changes["P1999_6_376"] = value;

                value = context.Request.Form["CategoryPageID"];
                if (value != null)
                    changes["P1999_6_377"] = value;

                value = context.Request.Form["CategoryPageExtension"];
                if (value != null)
                    changes["P1999_6_378"] = value;

                value = context.Request.Form["RegionID"];
                if (value != null)
                    changes["P1999_6_77"] = value;

                value = context.Request.Form["RegionName"];
                if (value != null)
                    changes["P1999_6_106" + Lang] = value;

                value = context.Request.Form["RegionPageGenerate"];
                if (value != null)
                    changes["P1999_6_379"] = value;

                value = context.Request.Form["RegionPageTemplate"];
                if (value != null)
                    changes["P1999_6_380"] = value;

                value = context.Request.Form["RegionPageID"];
                if (value != null)
                    changes["P1999_6_381"] = value;

                value = context.Request.Form["RegionPageExtension"];
                if (value != null)
                    changes["P1999_6_382"] = value;

                value = context.Request.Form["LanguageID"];
                if (value != null)
                    changes["P1999_6_78"] = value;

                value = context.Request.Form["LanguageName"];
                if (value != null)
                    changes["P1999_6_108" + Lang] = value;

                value = context.Request.Form["LanguagePageGenerate"];
                if (value != null)
                    changes["P1999_6_383"] = value;

                value = context.Request.Form["LanguagePageTemplate"];
                if (value != null)
                    changes["P1999_6_384"] = value;

                value = context.Request.Form["LanguagePageID"];
                if (value != null)
                    changes["P1999_6_385"] = value;

                value = context.Request.Form["LanguagePageExtension"];
                if (value != null)
                    changes["P1999_6_386"] = value;

                value = context.Request.Form["CompanyID"];
                if (value != null)
                    changes["P1999_6_93"] = value;

                value = context.Request.Form["CompanyName"];
                if (value != null)
                    changes["P1999_6_110" + Lang] = value;

                value = context.Request.Form["CompanyPageGenerate"];
                if (value != null)
                    changes["P1999_6_387"] = value;

                value = context.Request.Form["CompanyPageTemplate"];
                if (value != null)
                    changes["P1999_6_388"] = value;

                value = context.Request.Form["CompanyPageID"];
                if (value != null)
                    changes["P1999_6_389"] = value;

                value = context.Request.Form["CompanyPageExtension"];
                if (value != null)
                    changes["P1999_6_390"] = value;

                value = context.Request.Form["ReleaseDate"];
                if (value != null)
                    changes["P1999_6_79"] = value;

                value = context.Request.Form["Description"];
                if (value != null)
                    changes["P1999_6_80" + Lang] = value;

                value = context.Request.Form["Picture"];
                if (value != null)
                    changes["P1999_6_81"] = value;

                value = context.Request.Form["Thumbnail"];
                if (value != null)
                    changes["P1999_6_82"] = value;

                value = context.Request.Form["MetaKeywords"];
                if (value != null)
                    changes["P1999_6_94" + Lang] = value;

                value = context.Request.Form["MetaDescription"];
                if (value != null)
                    changes["P1999_6_95" + Lang] = value;

                value = context.Request.Form["HitCount"];
                if (value != null)
                    changes["P1999_6_87"] = value;

                value = context.Request.Form["Up"];
                if (value != null)
                    changes["P1999_6_90"] = value;

                value = context.Request.Form["Down"];
                if (value != null)
                    changes["P1999_6_91"] = value;

                value = context.Request.Form["IsRecommended"];
                if (value != null)
                    changes["P1999_6_99"] = value;

                value = context.Request.Form["IsHeld"];
                if (value != null)
                    changes["P1999_6_100"] = value;

                value = context.Request.Form["IsChecked"];
                if (value != null)
                    changes["P1999_6_96"] = value;

                value = context.Request.Form["IsDeleted"];
                if (value != null)
                    changes["P1999_6_97"] = value;

                value = context.Request.Form["TagNames"];
                if (value != null)
                    changes["P1999_6_112" + Lang] = value;

                value = context.Request.Form["TagPageGenerates"];
                if (value != null)
                    changes["P1999_6_396"] = value;

                value = context.Request.Form["TagPageTemplates"];
                if (value != null)
                    changes["P1999_6_397"] = value;

                value = context.Request.Form["TagPageIDs"];
                if (value != null)
                    changes["P1999_6_398"] = value;

                value = context.Request.Form["TagPageExtensions"];
                if (value != null)
                    changes["P1999_6_399"] = value;

                value = context.Request.Form["PersonNames"];
                if (value != null)
                    changes["P1999_6_114" + Lang] = value;

                value = context.Request.Form["PersonPageGenerates"];
                if (value != null)
                    changes["P1999_6_391"] = value;

                value = context.Request.Form["PersonPageTemplates"];
                if (value != null)
                    changes["P1999_6_392"] = value;

                value = context.Request.Form["PersonPageIDs"];
                if (value != null)
                    changes["P1999_6_393"] = value;

                value = context.Request.Form["PersonPageExtensions"];
                if (value != null)
                    changes["P1999_6_394"] = value;

                value = context.Request.Form["PageGenerate"];
                if (value != null)
                    changes["P1999_6_370"] = value;

                value = context.Request.Form["PageTemplate"];
                if (value != null)
                    changes["P1999_6_371"] = value;

                value = context.Request.Form["PageID"];
                if (value != null)
                    changes["P1999_6_372"] = value;

                value = context.Request.Form["PageExtension"];
                if (value != null)
                    changes["P1999_6_373"] = value;

                value = context.Request.Form["PageUrl"];
                if (value != null)
                    changes["P1999_6_374"] = value;

                // Unlike CreateTime in Add, a missing UpdateTime gets no default from Modify.
                value = context.Request.Form["UpdateTime"];
                if (value != null)
                    changes["P1999_6_84"] = value;

                Modify(id, changes);
            }
            else if (op == "Delete")
            {
                // ID holds inner IDs joined by '|' and must be present, since Split on null throws
                // NullReferenceException. For "4|9|" Delete runs for 4 and then 9, and the empty
                // tail is skipped. A non-numeric piece throws FormatException after the earlier
                // IDs are already done.
                string ids = context.Request.QueryString["ID"];
                foreach (string id in ids.Split('|'))
                {
                    if (!string.IsNullOrEmpty(id))
                        Delete(Convert.ToInt32(id));
                }
            }
            else if (op == "Recycle")
            {
                // Recycle, Recover and the flag operations below take the same '|' separated ID
                // list as Delete and process it in the same order.
                string ids = context.Request.QueryString["ID"];
                foreach (string id in ids.Split('|'))
                {
                    if (!string.IsNullOrEmpty(id))
                        Recycle(Convert.ToInt32(id));
                }
            }
            else if (op == "Recover")
            {
                string ids = context.Request.QueryString["ID"];
                foreach (string id in ids.Split('|'))
                {
                    if (!string.IsNullOrEmpty(id))
                        Recover(Convert.ToInt32(id));
                }
            }
            else if (op == "Check")
            {
                string ids = context.Request.QueryString["ID"];
                foreach (string id in ids.Split('|'))
                {
                    if (!string.IsNullOrEmpty(id))
                        Check(Convert.ToInt32(id));
                }
            }
            else if (op == "UnCheck")
            {
                string ids = context.Request.QueryString["ID"];
                foreach (string id in ids.Split('|'))
                {
                    if (!string.IsNullOrEmpty(id))
                        UnCheck(Convert.ToInt32(id));
                }
            }
            else if (op == "Recommend")
            {
                string ids = context.Request.QueryString["ID"];
                foreach (string id in ids.Split('|'))
                {
                    if (!string.IsNullOrEmpty(id))
                        Recommend(Convert.ToInt32(id));
                }
            }
            else if (op == "UnRecommend")
            {
                string ids = context.Request.QueryString["ID"];
                foreach (string id in ids.Split('|'))
                {
                    if (!string.IsNullOrEmpty(id))
                        UnRecommend(Convert.ToInt32(id));
                }
            }
            else if (op == "Hold")
            {
                string ids = context.Request.QueryString["ID"];
                foreach (string id in ids.Split('|'))
                {
                    if (!string.IsNullOrEmpty(id))
                        Hold(Convert.ToInt32(id));
                }
            }
            else if (op == "UnHold")
            {
                string ids = context.Request.QueryString["ID"];
                foreach (string id in ids.Split('|'))
                {
                    if (!string.IsNullOrEmpty(id))
                        UnHold(Convert.ToInt32(id));
                }
            }
            else if (op == "MoveRecommend")
            {
                // From and To go to the data layer as integers, and a missing one converts to 0.
                // From is also the album that gets refreshed.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveRecommend(from, to);
            }
            else if (op == "MoveHold")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveHold(from, to);
            }
            else if (op == "List")
            {
                string value = null;

                // Page and PageSize default to -1. CreateAllThumbnail passes the same -1 pair with
                // null condition and sort to get the albums it walks.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                    page = Convert.ToInt32(value);

                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                    pageSize = Convert.ToInt32(value);

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = List(page, pageSize, condition, sort);
            }
            else if (op == "IncrementHitCount")
            {
                // The counter operations run without a right check, because the methods they call
                // go straight to the data layer.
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
            else if (op == "GetHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetHitCount(id);
            }
            else if (op == "GetUp")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetUp(id);
            }
            else if (op == "GetDown")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetDown(id);
            }
            else if (op == "GetInnerIDFromGuid")
            {
                // new Guid throws ArgumentNullException for a missing ID and FormatException for
                // text that is not a Guid.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(id);
            }
            else if (op == "Replace")
            {
                // Unlike the other operations, Replace reads its arguments from the form and
                // passes them unchanged.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];
                Replace(property, from, to);
            }
            else if (op == "CreateAllThumbnail")
            {
                CreateAllThumbnail();
            }
            else
            {
                // An unknown or missing Operation throws with the text lang_header_param.
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// The Operation query value picks the upload handler. uploadFile is passed by reference,
        /// so a path rewritten by the handler reaches the caller, and isLast selects which half of
        /// the handler runs.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string op = HttpContext.Current.Request.QueryString["Operation"];

            if (op == "UploadPicture")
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
        /// Refreshes generated pages for the album with the given ID, which is either an inner ID
        /// or the Guid from Add. It rereads the stored record and passes page fields to
        /// base.SmartUpdate. With justObject false it also walks the linked category and region
        /// chains, the language, and the '|' separated person and tag lists. Delete calls it before
        /// removing the row, because the reread needs the row.
        /// </summary>
        private void SmartUpdate(object id, bool justObject)
        {
            // Turns off the data layer's own right check before the read.
            Dal.CheckRight = false;
            Dictionary<string, object> item = Dal.Get(id);
            // The album's own page is passed as the values posted under PageID, PageExtension,
            // PageGenerate and PageTemplate, and each linked entity below is passed in the same
            // argument order.
            base.SmartUpdate("Album", item["P1999_6_372"], item["P1999_6_373"], item["P1999_6_370"], item["P1999_6_371"], justObject);
            if (!justObject)
            {
                // A linked entity is skipped when its page ID column holds DBNull, which Add and
                // Modify store for an empty value.
                if (!Convert.IsDBNull(item["P1999_6_377"]))
                {
                    base.SmartUpdate("AlbumCategory", item["P1999_6_377"], item["P1999_6_378"], item["P1999_6_375"], item["P1999_6_376"], false);
                    // A separate category object is created with right checking off and disposed
                    // by the using block. It starts from the record whose key is the album's
                    // category page ID value. The starting category's own page is refreshed from
                    // the album's stored copy of its page fields, not from the category record.
                    using (IAlbumCategory categoryManager = (IAlbumCategory)Manager.CreateObject("AlbumCategory", InstanceID, Lang, false))
                    {
                        Dictionary<string, object> category = categoryManager.Get(item["P1999_6_377"]);
                        // The loop follows parent key P1999_14_219 until it equals Guid.Empty. For
                        // a chain of start, then parent, then root, it runs twice and refreshes
                        // the parent and the root from their own page columns.
                        while (!object.Equals(category["P1999_14_219"], Guid.Empty))
                        {
                            category = categoryManager.Get(category["P1999_14_219"]);
                            base.SmartUpdate("AlbumCategory", category["P1999_14_409"], category["P1999_14_410"], category["P1999_14_407"], category["P1999_14_408"], false);
                        }
                    }
                }
                if (!Convert.IsDBNull(item["P1999_6_381"]))
                {
                    // The region follows the same pattern, with parent key P1999_2_16 and the
                    // region's own page columns for each ancestor.
                    base.SmartUpdate("Region", item["P1999_6_381"], item["P1999_6_382"], item["P1999_6_379"], item["P1999_6_380"], false);
                    using (IRegion regionManager = ((IRegion)Manager.CreateObject("Region", InstanceID, Lang, false)))
                    {
                        Dictionary<string, object> region = regionManager.Get(item["P1999_6_381"]);
                        while (!object.Equals(region["P1999_2_16"], Guid.Empty))
                        {
                            region = regionManager.Get(region["P1999_2_16"]);
                            base.SmartUpdate("Region", region["P1999_2_428"], region["P1999_2_429"], region["P1999_2_426"], region["P1999_2_427"], false);
                        }
                    }
                }
                if (!Convert.IsDBNull(item["P1999_6_385"]))
                {
                    // The language has no parent chain here, so only its own page is refreshed.
                    base.SmartUpdate("Language", item["P1999_6_385"], item["P1999_6_386"], item["P1999_6_383"], item["P1999_6_384"], false);
                }
                // DBNull.ToString() is empty, so a cleared person list skips the block. The four
                // person columns are parallel '|' lists read by one index, so each of them needs
                // at least as many entries as the ID list, or indexing throws
                // IndexOutOfRangeException.
                if (item["P1999_6_393"].ToString().Length > 0)
                {
                    string[] idList = item["P1999_6_393"].ToString().Split('|');
                    string[] pageIDs = item["P1999_6_394"].ToString().Split('|');
                    string[] pageGenerates = item["P1999_6_391"].ToString().Split('|');
                    string[] pageTemplates = item["P1999_6_392"].ToString().Split('|');
                    for (int i = 0; i < idList.Length; i++)
                    {
                        // For IDs "a||b" the empty middle entry is skipped, and a and b are
                        // refreshed with entries 0 and 2 of the other lists.
                        if (idList[i] == "")
                            continue;
                        base.SmartUpdate("Person", idList[i], pageIDs[i], pageGenerates[i], pageTemplates[i], false);
                    }
                }
                if (item["P1999_6_398"].ToString().Length > 0)
                {
                    // Tags use the same parallel-list scheme over the tag columns, with the same
                    // length rule.
                    string[] idList = item["P1999_6_398"].ToString().Split('|');
                    string[] pageIDs = item["P1999_6_399"].ToString().Split('|');
                    string[] pageGenerates = item["P1999_6_396"].ToString().Split('|');
                    string[] pageTemplates = item["P1999_6_397"].ToString().Split('|');
                    for (int i = 0; i < idList.Length; i++)
                    {
                        if (idList[i] == "")
                            continue;
                        base.SmartUpdate("Tag", idList[i], pageIDs[i], pageGenerates[i], pageTemplates[i], false);
                    }
                }
            }
            // This call with all null arguments comes after every per-entity call, so any new
            // entity refresh belongs above it.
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

        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                // The inner ID is mapped to the record Guid, so the right check is made against
                // that album.
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return Dal.Get(id);
        }

        /// <summary>
        /// Normalizes a new album, stores it and returns its Guid. The dictionary is changed in
        /// place, so the caller afterwards sees the generated Guid, the DBNull conversions and the
        /// stamped user and time values.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
                ValidateRight("Add", Guid.Empty);

            // A missing or empty P1999_6_74 gets a fresh Guid. A text value is parsed, so
            // malformed text throws FormatException before anything is stored.
            if (!item.ContainsKey("P1999_6_74") || item["P1999_6_74"].ToString() == string.Empty)
                item["P1999_6_74"] = Guid.NewGuid();
            else if (!(item["P1999_6_74"] is Guid))
                item["P1999_6_74"] = new Guid(item["P1999_6_74"].ToString());

            string style;
            // Text fields use this pattern: a present null or empty string becomes DBNull, and
            // anything else is kept. The cast needs a string or null, and any other type throws
            // InvalidCastException.
            if (item.ContainsKey("P1999_6_436"))
            {
                style = (string)item["P1999_6_436"];
                if (string.IsNullOrEmpty(style))
                    item["P1999_6_436"] = DBNull.Value;
            }

            string tempGuid;
            // Reference fields (category here, then region, language and company) become DBNull
            // when empty or equal to the empty Guid's text, and a Guid otherwise. A null value
            // throws NullReferenceException at ToString, and bad text throws FormatException.
            if (item.ContainsKey("P1999_6_92"))
            {
                tempGuid = item["P1999_6_92"].ToString();
                if (tempGuid == string.Empty || tempGuid == Guid.Empty.ToString())
                    item["P1999_6_92"] = DBNull.Value;
                else
                    item["P1999_6_92"] = new Guid(tempGuid);
            }

            string categoryName;
            // Language-specific keys are looked up with the same Lang suffix that ExecuteService
            // used, so a key carrying another suffix passes through unchanged.
            if (item.ContainsKey("P1999_6_104" + this.Lang))
            {
                categoryName = (string)item["P1999_6_104" + this.Lang];
                if (string.IsNullOrEmpty(categoryName))
                    item["P1999_6_104" + this.Lang] = DBNull.Value;
            }

            string categoryPageGenerate;
            if (item.ContainsKey("P1999_6_375"))
            {
                categoryPageGenerate = (string)item["P1999_6_375"];
                if (string.IsNullOrEmpty(categoryPageGenerate))
                    item["P1999_6_375"] = DBNull.Value;
            }

            string categoryPageTemplate;
            if (item.ContainsKey("P1999_6_376"))
            {
                categoryPageTemplate = (string)item["P1999_6_376"];
                if (string.IsNullOrEmpty(categoryPageTemplate))
                    item["P1999_6_376"] = DBNull.Value;
            }

            string categoryPageID;
            if (item.ContainsKey("P1999_6_377"))
            {
                categoryPageID = (string)item["P1999_6_377"];
                if (string.IsNullOrEmpty(categoryPageID))
                    item["P1999_6_377"] = DBNull.Value;
            }

            string categoryPageExtension;
            if (item.ContainsKey("P1999_6_378"))
            {
                categoryPageExtension = (string)item["P1999_6_378"];
                if (string.IsNullOrEmpty(categoryPageExtension))
                    item["P1999_6_378"] = DBNull.Value;
            }

            // The region reference follows the category rule above.
            if (item.ContainsKey("P1999_6_77"))
            {
                tempGuid = item["P1999_6_77"].ToString();
                if (tempGuid == string.Empty || tempGuid == Guid.Empty.ToString())
                    item["P1999_6_77"] = DBNull.Value;
                else
                    item["P1999_6_77"] = new Guid(tempGuid);
            }

            string regionName;
            if (item.ContainsKey("P1999_6_106" + this.Lang))
            {
                regionName = (string)item["P1999_6_106" + this.Lang];
                if (string.IsNullOrEmpty(regionName))
                    item["P1999_6_106" + this.Lang] = DBNull.Value;
            }

            string regionPageGenerate;
            if (item.ContainsKey("P1999_6_379"))
            {
                regionPageGenerate = (string)item["P1999_6_379"];
                if (string.IsNullOrEmpty(regionPageGenerate))
                    item["P1999_6_379"] = DBNull.Value;
            }

            string regionPageTemplate;
            if (item.ContainsKey("P1999_6_380"))
            {
                regionPageTemplate = (string)item["P1999_6_380"];
                if (string.IsNullOrEmpty(regionPageTemplate))
                    item["P1999_6_380"] = DBNull.Value;
            }

            string regionPageID;
            if (item.ContainsKey("P1999_6_381"))
            {
                regionPageID = (string)item["P1999_6_381"];
                if (string.IsNullOrEmpty(regionPageID))
                    item["P1999_6_381"] = DBNull.Value;
            }

            string regionPageExtension;
            if (item.ContainsKey("P1999_6_382"))
            {
                regionPageExtension = (string)item["P1999_6_382"];
                if (string.IsNullOrEmpty(regionPageExtension))
                    item["P1999_6_382"] = DBNull.Value;
            }

            // The language reference follows the same Guid rule.
            if (item.ContainsKey("P1999_6_78"))
            {
                tempGuid = item["P1999_6_78"].ToString();
                if (tempGuid == string.Empty || tempGuid == Guid.Empty.ToString())
                    item["P1999_6_78"] = DBNull.Value;
                else
                    item["P1999_6_78"] = new Guid(tempGuid);
            }

            string languageName;
            if (item.ContainsKey("P1999_6_108" + this.Lang))
            {
                languageName = (string)item["P1999_6_108" + this.Lang];
                if (string.IsNullOrEmpty(languageName))
                    item["P1999_6_108" + this.Lang] = DBNull.Value;
            }

            string languagePageGenerate;
            if (item.ContainsKey("P1999_6_383"))
            {
                languagePageGenerate = (string)item["P1999_6_383"];
                if (string.IsNullOrEmpty(languagePageGenerate))
                    item["P1999_6_383"] = DBNull.Value;
            }

            string languagePageTemplate;
            if (item.ContainsKey("P1999_6_384"))
            {
                languagePageTemplate = (string)item["P1999_6_384"];
                if (string.IsNullOrEmpty(languagePageTemplate))
                    item["P1999_6_384"] = DBNull.Value;
            }

            string languagePageID;
            if (item.ContainsKey("P1999_6_385"))
            {
                languagePageID = (string)item["P1999_6_385"];
                if (string.IsNullOrEmpty(languagePageID))
                    item["P1999_6_385"] = DBNull.Value;
            }

            string languagePageExtension;
            if (item.ContainsKey("P1999_6_386"))
            {
                languagePageExtension = (string)item["P1999_6_386"];
                if (string.IsNullOrEmpty(languagePageExtension))
                    item["P1999_6_386"] = DBNull.Value;
            }

            // The company reference follows the same Guid rule.
            if (item.ContainsKey("P1999_6_93"))
            {
                tempGuid = item["P1999_6_93"].ToString();
                if (tempGuid == string.Empty || tempGuid == Guid.Empty.ToString())
                    item["P1999_6_93"] = DBNull.Value;
                else
                    item["P1999_6_93"] = new Guid(tempGuid);
            }

            string companyName;
            if (item.ContainsKey("P1999_6_110" + this.Lang))
            {
                companyName = (string)item["P1999_6_110" + this.Lang];
                if (string.IsNullOrEmpty(companyName))
                    item["P1999_6_110" + this.Lang] = DBNull.Value;
            }

            string companyPageGenerate;
            if (item.ContainsKey("P1999_6_387"))
            {
                companyPageGenerate = (string)item["P1999_6_387"];
                if (string.IsNullOrEmpty(companyPageGenerate))
                    item["P1999_6_387"] = DBNull.Value;
            }

            string companyPageTemplate;
            if (item.ContainsKey("P1999_6_388"))
            {
                companyPageTemplate = (string)item["P1999_6_388"];
                if (string.IsNullOrEmpty(companyPageTemplate))
                    item["P1999_6_388"] = DBNull.Value;
            }

            string companyPageID;
            if (item.ContainsKey("P1999_6_389"))
            {
                companyPageID = (string)item["P1999_6_389"];
                if (string.IsNullOrEmpty(companyPageID))
                    item["P1999_6_389"] = DBNull.Value;
            }

            string companyPageExtension;
            if (item.ContainsKey("P1999_6_390"))
            {
                companyPageExtension = (string)item["P1999_6_390"];
                if (string.IsNullOrEmpty(companyPageExtension))
                    item["P1999_6_390"] = DBNull.Value;
            }

            // Release date and description use a compact form of the text check. A non-empty
            // release date is passed on as text, not converted here.
            if (item.ContainsKey("P1999_6_79") && string.IsNullOrEmpty((string)item["P1999_6_79"]))
                item["P1999_6_79"] = DBNull.Value;

            if (item.ContainsKey("P1999_6_80" + Lang) && string.IsNullOrEmpty((string)item["P1999_6_80" + Lang]))
                item["P1999_6_80" + Lang] = DBNull.Value;

            string metaKeywords;
            if (item.ContainsKey("P1999_6_94" + Lang))
            {
                metaKeywords = (string)item["P1999_6_94" + Lang];
                if (string.IsNullOrEmpty(metaKeywords))
                    item["P1999_6_94" + Lang] = DBNull.Value;
            }

            string metaDescription;
            if (item.ContainsKey("P1999_6_95" + Lang))
            {
                metaDescription = (string)item["P1999_6_95" + Lang];
                if (string.IsNullOrEmpty(metaDescription))
                    item["P1999_6_95" + Lang] = DBNull.Value;
            }

            string tagNames;
            // The tag and person list fields are normalized only as whole strings. Their '|'
            // entries are not checked for matching counts here, although SmartUpdate relies on
            // that.
            if (item.ContainsKey("P1999_6_112" + Lang))
            {
                tagNames = (string)item["P1999_6_112" + Lang];
                if (string.IsNullOrEmpty(tagNames))
                    item["P1999_6_112" + Lang] = DBNull.Value;
            }

            string tagPageGenerates;
            if (item.ContainsKey("P1999_6_396"))
            {
                tagPageGenerates = (string)item["P1999_6_396"];
                if (string.IsNullOrEmpty(tagPageGenerates))
                    item["P1999_6_396"] = DBNull.Value;
            }

            string tagPageTemplates;
            if (item.ContainsKey("P1999_6_397"))
            {
                tagPageTemplates = (string)item["P1999_6_397"];
                if (string.IsNullOrEmpty(tagPageTemplates))
                    item["P1999_6_397"] = DBNull.Value;
            }

            string tagPageIDs;
            if (item.ContainsKey("P1999_6_398"))
            {
                tagPageIDs = (string)item["P1999_6_398"];
                if (string.IsNullOrEmpty(tagPageIDs))
                    item["P1999_6_398"] = DBNull.Value;
            }

            string tagPageExtensions;
            if (item.ContainsKey("P1999_6_399"))
            {
                tagPageExtensions = (string)item["P1999_6_399"];
                if (string.IsNullOrEmpty(tagPageExtensions))
                    item["P1999_6_399"] = DBNull.Value;
            }

            string personNames;
            if (item.ContainsKey("P1999_6_114" + Lang))
            {
                personNames = (string)item["P1999_6_114" + Lang];
                if (string.IsNullOrEmpty(personNames))
                    item["P1999_6_114" + Lang] = DBNull.Value;
            }

            string personPageGenerates;
            if (item.ContainsKey("P1999_6_391"))
            {
                personPageGenerates = (string)item["P1999_6_391"];
                if (string.IsNullOrEmpty(personPageGenerates))
                    item["P1999_6_391"] = DBNull.Value;
            }

            string personPageTemplates;
            if (item.ContainsKey("P1999_6_392"))
            {
                personPageTemplates = (string)item["P1999_6_392"];
                if (string.IsNullOrEmpty(personPageTemplates))
                    item["P1999_6_392"] = DBNull.Value;
            }

            string personPageIDs;
            if (item.ContainsKey("P1999_6_393"))
            {
                personPageIDs = (string)item["P1999_6_393"];
                if (string.IsNullOrEmpty(personPageIDs))
                    item["P1999_6_393"] = DBNull.Value;
            }

            string personPageExtensions;
            if (item.ContainsKey("P1999_6_394"))
            {
                personPageExtensions = (string)item["P1999_6_394"];
                if (string.IsNullOrEmpty(personPageExtensions))
                    item["P1999_6_394"] = DBNull.Value;
            }

            string pageGenerate;
            // The album's own page fields. An empty PageID becomes DBNull but stays a key, which
            // still triggers SmartUpdate after the store.
            if (item.ContainsKey("P1999_6_370"))
            {
                pageGenerate = (string)item["P1999_6_370"];
                if (string.IsNullOrEmpty(pageGenerate))
                    item["P1999_6_370"] = DBNull.Value;
            }

            string pageTemplate;
            if (item.ContainsKey("P1999_6_371"))
            {
                pageTemplate = (string)item["P1999_6_371"];
                if (string.IsNullOrEmpty(pageTemplate))
                    item["P1999_6_371"] = DBNull.Value;
            }

            string pageID;
            if (item.ContainsKey("P1999_6_372"))
            {
                pageID = (string)item["P1999_6_372"];
                if (string.IsNullOrEmpty(pageID))
                    item["P1999_6_372"] = DBNull.Value;
            }

            string pageExtension;
            if (item.ContainsKey("P1999_6_373"))
            {
                pageExtension = (string)item["P1999_6_373"];
                if (string.IsNullOrEmpty(pageExtension))
                    item["P1999_6_373"] = DBNull.Value;
            }

            string pageUrl;
            if (item.ContainsKey("P1999_6_374"))
            {
                pageUrl = (string)item["P1999_6_374"];
                if (string.IsNullOrEmpty(pageUrl))
                    item["P1999_6_374"] = DBNull.Value;
            }

            // Set "CreateUserName" and "CreateUser"
            Dictionary<string, string> user = Manager.User;
            // When Manager.User is set, its Name and ID are written over anything the caller
            // supplied. ID must be Guid text, or new Guid throws FormatException.
            if (user != null)
            {
                item["P1999_6_115"] = user["Name"];
                item["P1999_6_85"] = new Guid(user["ID"]);
            }

            // A posted creation time is parsed with Convert.ToDateTime under the current culture.
            // An absent or empty one becomes DateTime.Now.
            if (item.ContainsKey("P1999_6_83") && item["P1999_6_83"].ToString() != string.Empty)
                item["P1999_6_83"] = Convert.ToDateTime(item["P1999_6_83"]);
            else
                item["P1999_6_83"] = DateTime.Now;

            // Set "UpdateTime"
            item["P1999_6_84"] = DateTime.Now;

            // The row is stored first, so SmartUpdate can reread it by its new Guid.
            Dal.Add(item);

            // SmartUpdate runs whenever the PageID key exists, even if it was set to DBNull, and
            // it receives the Guid rather than an inner ID.
            if (item.ContainsKey("P1999_6_372"))
                SmartUpdate(item["P1999_6_74"], false);

            return (Guid)item["P1999_6_74"];
        }

        /// <summary>
        /// Applies a partial change set to the album with inner ID id. Only keys present in changes
        /// are normalized, using the same rules as Add, and no Guid or creation time is generated.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            string style;
            if (changes.ContainsKey("P1999_6_436"))
            {
                style = (string)changes["P1999_6_436"];
                if (string.IsNullOrEmpty(style))
                    changes["P1999_6_436"] = DBNull.Value;
            }

            string tempGuid;
            // The same Guid rule as in Add applies, so the empty Guid's text clears the reference
            // to DBNull.
            if (changes.ContainsKey("P1999_6_92"))
            {
                tempGuid = changes["P1999_6_92"].ToString();
                if (tempGuid == string.Empty || tempGuid == Guid.Empty.ToString())
                    changes["P1999_6_92"] = DBNull.Value;
                else
                    changes["P1999_6_92"] = new Guid(tempGuid);
            }

            string categoryName;
            if (changes.ContainsKey("P1999_6_104" + this.Lang))
            {
                categoryName = (string)changes["P1999_6_104" + this.Lang];
                if (string.IsNullOrEmpty(categoryName))
                    changes["P1999_6_104" + this.Lang] = DBNull.Value;
            }

            string categoryPageGenerate;
            if (changes.ContainsKey("P1999_6_375"))
            {
                categoryPageGenerate = (string)changes["P1999_6_375"];
                if (string.IsNullOrEmpty(categoryPageGenerate))
                    changes["P1999_6_375"] = DBNull.Value;
            }

            string categoryPageTemplate;
            if (changes.ContainsKey("P1999_6_376"))
            {
                categoryPageTemplate = (string)changes["P1999_6_376"];
                if (string.IsNullOrEmpty(categoryPageTemplate))
                    changes["P1999_6_376"] = DBNull.Value;
            }

            string categoryPageID;
            if (changes.ContainsKey("P1999_6_377"))
            {
                categoryPageID = (string)changes["P1999_6_377"];
                if (string.IsNullOrEmpty(categoryPageID))
                    changes["P1999_6_377"] = DBNull.Value;
            }

            string categoryPageExtension;
            if (changes.ContainsKey("P1999_6_378"))
            {
                categoryPageExtension = (string)changes["P1999_6_378"];
                if (string.IsNullOrEmpty(categoryPageExtension))
                    changes["P1999_6_378"] = DBNull.Value;
            }

            if (changes.ContainsKey("P1999_6_77"))
            {
                tempGuid = changes["P1999_6_77"].ToString();
                if (tempGuid == string.Empty || tempGuid == Guid.Empty.ToString())
                    changes["P1999_6_77"] = DBNull.Value;
                else
                    changes["P1999_6_77"] = new Guid(tempGuid);
            }

            string regionName;
            if (changes.ContainsKey("P1999_6_106" + this.Lang))
            {
                regionName = (string)changes["P1999_6_106" + this.Lang];
                if (string.IsNullOrEmpty(regionName))
                    changes["P1999_6_106" + this.Lang] = DBNull.Value;
            }

            string regionPageGenerate;
            if (changes.ContainsKey("P1999_6_379"))
            {
                regionPageGenerate = (string)changes["P1999_6_379"];
                if (string.IsNullOrEmpty(regionPageGenerate))
                    changes["P1999_6_379"] = DBNull.Value;
            }

            string regionPageTemplate;
            if (changes.ContainsKey("P1999_6_380"))
            {
                regionPageTemplate = (string)changes["P1999_6_380"];
                if (string.IsNullOrEmpty(regionPageTemplate))
                    changes["P1999_6_380"] = DBNull.Value;
            }

            string regionPageID;
            if (changes.ContainsKey("P1999_6_381"))
            {
                regionPageID = (string)changes["P1999_6_381"];
                if (string.IsNullOrEmpty(regionPageID))
                    changes["P1999_6_381"] = DBNull.Value;
            }

            string regionPageExtension;
            if (changes.ContainsKey("P1999_6_382"))
            {
                regionPageExtension = (string)changes["P1999_6_382"];
                if (string.IsNullOrEmpty(regionPageExtension))
                    changes["P1999_6_382"] = DBNull.Value;
            }

            if (changes.ContainsKey("P1999_6_78"))
            {
                tempGuid = changes["P1999_6_78"].ToString();
                if (tempGuid == string.Empty || tempGuid == Guid.Empty.ToString())
                    changes["P1999_6_78"] = DBNull.Value;
                else
                    changes["P1999_6_78"] = new Guid(tempGuid);
            }

            string languageName;
            if (changes.ContainsKey("P1999_6_108" + this.Lang))
            {
                languageName = (string)changes["P1999_6_108" + this.Lang];
                if (string.IsNullOrEmpty(languageName))
                    changes["P1999_6_108" + this.Lang] = DBNull.Value;
            }

            string languagePageGenerate;
            if (changes.ContainsKey("P1999_6_383"))
            {
                languagePageGenerate = (string)changes["P1999_6_383"];
                if (string.IsNullOrEmpty(languagePageGenerate))
                    changes["P1999_6_383"] = DBNull.Value;
            }

            string languagePageTemplate;
            if (changes.ContainsKey("P1999_6_384"))
            {
                languagePageTemplate = (string)changes["P1999_6_384"];
                if (string.IsNullOrEmpty(languagePageTemplate))
                    changes["P1999_6_384"] = DBNull.Value;
            }

            string languagePageID;
            if (changes.ContainsKey("P1999_6_385"))
            {
                languagePageID = (string)changes["P1999_6_385"];
                if (string.IsNullOrEmpty(languagePageID))
                    changes["P1999_6_385"] = DBNull.Value;
            }

            string languagePageExtension;
            if (changes.ContainsKey("P1999_6_386"))
            {
                languagePageExtension = (string)changes["P1999_6_386"];
                if (string.IsNullOrEmpty(languagePageExtension))
                    changes["P1999_6_386"] = DBNull.Value;
            }

            if (changes.ContainsKey("P1999_6_93"))
            {
                tempGuid = changes["P1999_6_93"].ToString();
                if (tempGuid == string.Empty || tempGuid == Guid.Empty.ToString())
                    changes["P1999_6_93"] = DBNull.Value;
                else
                    changes["P1999_6_93"] = new Guid(tempGuid);
            }

            string companyName;
            if (changes.ContainsKey("P1999_6_110" + this.Lang))
            {
                companyName = (string)changes["P1999_6_110" + this.Lang];
                if (string.IsNullOrEmpty(companyName))
                    changes["P1999_6_110" + this.Lang] = DBNull.Value;
            }

            string companyPageGenerate;
            if (changes.ContainsKey("P1999_6_387"))
            {
                companyPageGenerate = (string)changes["P1999_6_387"];
                if (string.IsNullOrEmpty(companyPageGenerate))
                    changes["P1999_6_387"] = DBNull.Value;
            }

            string companyPageTemplate;
            if (changes.ContainsKey("P1999_6_388"))
            {
                companyPageTemplate = (string)changes["P1999_6_388"];
                if (string.IsNullOrEmpty(companyPageTemplate))
                    changes["P1999_6_388"] = DBNull.Value;
            }

            string companyPageID;
            if (changes.ContainsKey("P1999_6_389"))
            {
                companyPageID = (string)changes["P1999_6_389"];
                if (string.IsNullOrEmpty(companyPageID))
                    changes["P1999_6_389"] = DBNull.Value;
            }

            string companyPageExtension;
            if (changes.ContainsKey("P1999_6_390"))
            {
                companyPageExtension = (string)changes["P1999_6_390"];
                if (string.IsNullOrEmpty(companyPageExtension))
                    changes["P1999_6_390"] = DBNull.Value;
            }

            if (changes.ContainsKey("P1999_6_79") && string.IsNullOrEmpty((string)changes["P1999_6_79"]))
                changes["P1999_6_79"] = DBNull.Value;

            if (changes.ContainsKey("P1999_6_80" + Lang) && string.IsNullOrEmpty((string)changes["P1999_6_80" + Lang]))
                changes["P1999_6_80" + Lang] = DBNull.Value;

            string metaKeywords;
            if (changes.ContainsKey("P1999_6_94" + Lang))
            {
                metaKeywords = (string)changes["P1999_6_94" + Lang];
                if (string.IsNullOrEmpty(metaKeywords))
                    changes["P1999_6_94" + Lang] = DBNull.Value;
            }

            string metaDescription;
            if (changes.ContainsKey("P1999_6_95" + Lang))
            {
                metaDescription = (string)changes["P1999_6_95" + Lang];
                if (string.IsNullOrEmpty(metaDescription))
                    changes["P1999_6_95" + Lang] = DBNull.Value;
            }

            string tagNames;
            if (changes.ContainsKey("P1999_6_112" + Lang))
            {
                tagNames = (string)changes["P1999_6_112" + Lang];
                if (string.IsNullOrEmpty(tagNames))
                    changes["P1999_6_112" + Lang] = DBNull.Value;
            }

            string tagPageGenerates;
            if (changes.ContainsKey("P1999_6_396"))
            {
                tagPageGenerates = (string)changes["P1999_6_396"];
                if (string.IsNullOrEmpty(tagPageGenerates))
                    changes["P1999_6_396"] = DBNull.Value;
            }

            string tagPageTemplates;
            if (changes.ContainsKey("P1999_6_397"))
            {
                tagPageTemplates = (string)changes["P1999_6_397"];
                if (string.IsNullOrEmpty(tagPageTemplates))
                    changes["P1999_6_397"] = DBNull.Value;
            }

            string tagPageIDs;
            if (changes.ContainsKey("P1999_6_398"))
            {
                tagPageIDs = (string)changes["P1999_6_398"];
                if (string.IsNullOrEmpty(tagPageIDs))
                    changes["P1999_6_398"] = DBNull.Value;
            }

            string tagPageExtensions;
            if (changes.ContainsKey("P1999_6_399"))
            {
                tagPageExtensions = (string)changes["P1999_6_399"];
                if (string.IsNullOrEmpty(tagPageExtensions))
                    changes["P1999_6_399"] = DBNull.Value;
            }

            string personNames;
            if (changes.ContainsKey("P1999_6_114" + Lang))
            {
                personNames = (string)changes["P1999_6_114" + Lang];
                if (string.IsNullOrEmpty(personNames))
                    changes["P1999_6_114" + Lang] = DBNull.Value;
            }

            string personPageGenerates;
            if (changes.ContainsKey("P1999_6_391"))
            {
                personPageGenerates = (string)changes["P1999_6_391"];
                if (string.IsNullOrEmpty(personPageGenerates))
                    changes["P1999_6_391"] = DBNull.Value;
            }

            string personPageTemplates;
            if (changes.ContainsKey("P1999_6_392"))
            {
                personPageTemplates = (string)changes["P1999_6_392"];
                if (string.IsNullOrEmpty(personPageTemplates))
                    changes["P1999_6_392"] = DBNull.Value;
            }

            string personPageIDs;
            if (changes.ContainsKey("P1999_6_393"))
            {
                personPageIDs = (string)changes["P1999_6_393"];
                if (string.IsNullOrEmpty(personPageIDs))
                    changes["P1999_6_393"] = DBNull.Value;
            }

            string personPageExtensions;
            if (changes.ContainsKey("P1999_6_394"))
            {
                personPageExtensions = (string)changes["P1999_6_394"];
                if (string.IsNullOrEmpty(personPageExtensions))
                    changes["P1999_6_394"] = DBNull.Value;
            }

            string pageGenerate;
            if (changes.ContainsKey("P1999_6_370"))
            {
                pageGenerate = (string)changes["P1999_6_370"];
                if (string.IsNullOrEmpty(pageGenerate))
                    changes["P1999_6_370"] = DBNull.Value;
            }

            string pageTemplate;
            if (changes.ContainsKey("P1999_6_371"))
            {
                pageTemplate = (string)changes["P1999_6_371"];
                if (string.IsNullOrEmpty(pageTemplate))
                    changes["P1999_6_371"] = DBNull.Value;
            }

            string pageID;
            // Clearing PageID stores DBNull, and SmartUpdate then passes DBNull as the album's
            // page ID.
            if (changes.ContainsKey("P1999_6_372"))
            {
                pageID = (string)changes["P1999_6_372"];
                if (string.IsNullOrEmpty(pageID))
                    changes["P1999_6_372"] = DBNull.Value;
            }

            string pageExtension;
            if (changes.ContainsKey("P1999_6_373"))
            {
                pageExtension = (string)changes["P1999_6_373"];
                if (string.IsNullOrEmpty(pageExtension))
                    changes["P1999_6_373"] = DBNull.Value;
            }

            string pageUrl;
            if (changes.ContainsKey("P1999_6_374"))
            {
                pageUrl = (string)changes["P1999_6_374"];
                if (string.IsNullOrEmpty(pageUrl))
                    changes["P1999_6_374"] = DBNull.Value;
            }

            // Set "UpdateUserName" and "UpdateUser"
            Dictionary<string, string> user = Manager.User;
            // With a known user, its Name and ID replace any values the caller put in changes.
            if (user != null)
            {
                changes["P1999_6_116"] = user["Name"];
                changes["P1999_6_86"] = new Guid(user["ID"]);
            }

            // Set "UpdateTime" if it's set.
            if (changes.ContainsKey("P1999_6_84"))
                changes["P1999_6_84"] = Convert.ToDateTime(changes["P1999_6_84"]);

            // Unlike Add, this has no DateTime.Now fallback for the update time.
            Dal.Modify(id, changes);
            // The refresh runs after the write, so SmartUpdate reads the new field values.
            SmartUpdate(id, false);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Get repeats the right check when CheckRight is set. The record is needed here for
            // its file paths.
            Dictionary<string, object> item = Get(id);
            // The basic settings supply the two folders that IsInUploadFolder accepts.
            Dictionary<string, string> basicSettings = null;
            using (InstanceConfig instanceConfigBll = new InstanceConfig(InstanceID, Lang, false, null))
            {
                basicSettings = instanceConfigBll.GetBasicSettings();
            }
            // Delete the picture and thumbnail files.
            string thumbnail = item["P1999_6_82"].ToString();
            // A file is removed only when its stored path starts with '/', resolves inside one of
            // the two settings folders, and exists. Values such as full URLs or paths outside
            // those folders are left alone.
            if (thumbnail.StartsWith("/") && IsInUploadFolder(thumbnail, basicSettings) && System.IO.File.Exists(Manager.MapPath(thumbnail)))
                System.IO.File.Delete(Manager.MapPath(thumbnail));
            string picture = item["P1999_6_81"].ToString();
            if (picture.StartsWith("/") && IsInUploadFolder(picture, basicSettings) && System.IO.File.Exists(Manager.MapPath(picture)))
                System.IO.File.Delete(Manager.MapPath(picture));

            // Pages are refreshed before the row is deleted, because SmartUpdate rereads the album
            // through the data layer.
            SmartUpdate(id, false);
            Dal.Delete(id);
        }

        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }

            // Recycle only sets the P1999_6_97 flag (the IsDeleted form field), so the row and its
            // files stay, and Recover clears the flag again.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_6_97"] = true;

            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_6_97"] = false;

            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Check, Recommend, Hold and their Un counterparts share this shape: a right check
            // against the row, one boolean column set, a write, then a refresh.
            changes["P1999_6_96"] = true;

            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_6_96"] = false;

            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_6_99"] = true;

            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_6_99"] = false;

            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_6_100"] = true;

            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_6_100"] = false;

            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        public void MoveRecommend(int from, int to)
        {
            // The right check uses Guid.Empty rather than a row Guid, and only the album at from
            // is refreshed after the data layer call.
            if (CheckRight)
                ValidateRight("MoveRecommend", Guid.Empty);

            Dal.MoveRecommend(from, to);
            SmartUpdate(from, false);
        }

        public void MoveHold(int from, int to)
        {
            if (CheckRight)
                ValidateRight("MoveHold", Guid.Empty);

            Dal.MoveHold(from, to);
            SmartUpdate(from, false);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
                ValidateRight("List", Guid.Empty);

            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Unlike List, this makes no right check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// GetThumbnailImage requires an abort callback, and returning false lets generation run to
        /// the end.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Tests whether a site-relative path lies under either folder named by settings keys
        /// P1999_1_10 and P1999_1_11, which the upload methods use as the thumbnail and picture
        /// folders. Both sides are resolved to full physical paths, which collapses '..' segments,
        /// and are compared ignoring case.
        /// </summary>
        private bool IsInUploadFolder(string uploadFile, Dictionary<string, string> basicSettings)
        {
            string path = System.IO.Path.GetFullPath(Manager.MapPath(uploadFile));
            foreach (string key in new string[] { "P1999_1_10", "P1999_1_11" })
            {
                // Each folder gets exactly one trailing separator, so the prefix test matches
                // whole folder names. With folder /up, /up/a.jpg matches, but /upload/a.jpg does
                // not, because the prefix ends in the separator after up. A missing settings key
                // throws KeyNotFoundException.
                string folder = System.IO.Path.GetFullPath(Manager.MapPath(basicSettings[key].TrimEnd('/') + "/")).TrimEnd(System.IO.Path.DirectorySeparatorChar, '/') + System.IO.Path.DirectorySeparatorChar;
                if (path.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// With isLast false it only chooses the stored path by rewriting uploadFile. With isLast
        /// true it reads the file at that path, removes the old picture, optionally watermarks it
        /// and makes a thumbnail, then writes the record and refreshes pages.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            // The right check parses ID from the query itself, so a missing ID is checked against
            // the Guid for inner ID 0.
            if (CheckRight)
                ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            Dictionary<string, string> basicSettings = null;
            using (InstanceConfig instanceConfigBll = new InstanceConfig(InstanceID, Lang, false, null))
            {
                basicSettings = instanceConfigBll.GetBasicSettings();
            }

            if (isLast)
            {
                // Other tasks
                Dictionary<string, object> item = Dal.Get(id);
                string currentPicture = item["P1999_6_81"].ToString();
                // The old picture is deleted only when its path differs from the new one, compared
                // without case, so an upload that reuses the same name keeps its file.
                if (!currentPicture.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && currentPicture.StartsWith("/") && IsInUploadFolder(currentPicture, basicSettings) && System.IO.File.Exists(Manager.MapPath(currentPicture)))
                    System.IO.File.Delete(Manager.MapPath(currentPicture));
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1999_6_81"] = uploadFile;
                string physicalPath = Manager.MapPath(uploadFile);
                // Watermarking comes before the thumbnail is made, so a generated thumbnail shows
                // the watermark too. A missing flag converts to false.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                    Manager.AddWaterMark(physicalPath, Lang);
                if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
                {
                    // GetThumbnailImage scales to exactly these two settings values and does not
                    // keep the aspect ratio. An 800x600 picture with settings 100 and 100 gives a
                    // 100x100 thumbnail.
                    int thumbnailWidth = Convert.ToInt32(basicSettings["P1999_1_4"]);
                    int thumbnailHeight = Convert.ToInt32(basicSettings["P1999_1_5"]);

                    // The thumbnail reuses the picture's file name inside the thumbnail folder.
                    // For /up/42_x.jpg and a thumbnail setting of /thumbs, the result is
                    // /thumbs/42_x.jpg.
                    string picName = System.IO.Path.GetFileName(uploadFile);
                    string thumbnailsDir = basicSettings["P1999_1_10"].ToString().TrimEnd('/') + "/";
                    Manager.MakeSureFolderExist(Manager.MapPath(thumbnailsDir));

                    currentPicture = item["P1999_6_82"].ToString();
                    // The old thumbnail is deleted under the same conditions as the old picture,
                    // measured against the new thumbnail path.
                    if (!currentPicture.Equals(thumbnailsDir + picName, StringComparison.InvariantCultureIgnoreCase) && currentPicture.StartsWith("/") && IsInUploadFolder(currentPicture, basicSettings) && System.IO.File.Exists(Manager.MapPath(currentPicture)))
                        System.IO.File.Delete(Manager.MapPath(currentPicture));
                    // The thumbnail is saved in the picture's own raw format, and both images are
                    // disposed before the record is written.
                    using (Image image = Image.FromFile(physicalPath))
                    {
                        ImageFormat format = image.RawFormat;
                        Image.GetThumbnailImageAbort imageCallBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                        using (Image thumbnail = image.GetThumbnailImage(thumbnailWidth, thumbnailHeight, imageCallBack, System.IntPtr.Zero))
                        {
                            thumbnail.Save(Manager.MapPath(thumbnailsDir + picName), format);
                        }
                    }
                    changes["P1999_6_82"] = thumbnailsDir + picName;
                }
                Dal.Modify(id, changes);
                SmartUpdate(id, false);
            }
            else
            {
                // Change upload path.
                string uploadDir = basicSettings["P1999_1_11"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(uploadDir));
                // System naming gives the ID, an underscore, a yyyyMMddHHmmss stamp of local time,
                // and the original extension; ID 42 with a .jpg upload gives 42_ followed by the
                // stamp and .jpg. Otherwise only the uploaded file name is kept, without any
                // folder part.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = uploadDir + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                else
                    uploadFile = uploadDir + System.IO.Path.GetFileName(uploadFile);
            }
        }

        /// <summary>
        /// Uses the same isLast split as UploadPicture, but the file goes to the thumbnail folder
        /// and is stored as the thumbnail exactly as uploaded, with no resizing.
        /// </summary>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
                ValidateRight("UploadThumbnail", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);

            if (isLast)
            {
                Dictionary<string, object> item = Dal.Get(id);
                Dictionary<string, string> basicSettings = null;
                using (InstanceConfig instanceConfigBll = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    basicSettings = instanceConfigBll.GetBasicSettings();
                }

                // Other tasks
                string currentPicture = item["P1999_6_82"].ToString();
                // The previous thumbnail is removed only if it differs from the new path, starts
                // with '/', lies in a settings folder and exists.
                if (!currentPicture.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && currentPicture.StartsWith("/") && IsInUploadFolder(currentPicture, basicSettings) && System.IO.File.Exists(Manager.MapPath(currentPicture)))
                    System.IO.File.Delete(Manager.MapPath(currentPicture));

                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);

                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1999_6_82"] = uploadFile;
                Dal.Modify(id, changes);
                SmartUpdate(id, false);
            }
            else
            {
                Dictionary<string, string> basicSettings = null;
                using (InstanceConfig instanceConfigBll = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    basicSettings = instanceConfigBll.GetBasicSettings();
                }

                // Change upload path.
                string uploadDir = basicSettings["P1999_1_10"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(uploadDir));
                // Naming follows the same rule as in UploadPicture, but under the P1999_1_10
                // folder.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = uploadDir + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                else
                    uploadFile = uploadDir + System.IO.Path.GetFileName(uploadFile);
            }
        }

        /// <summary>
        /// The counter methods call the data layer directly, without any right check.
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

        public void Replace(string property, string from, string to)
        {
            if (CheckRight)
                ValidateRight("Replace", Guid.Empty);

            // No SmartUpdate follows, so this method does not refresh generated pages.
            Dal.Replace(property, from, to);
        }

        /// <summary>
        /// Rebuilds thumbnails for each listed album whose picture path starts with '/' and exists
        /// on disk, and whose thumbnail path also starts with '/'; other albums are skipped. A
        /// record is written only when a new thumbnail name is needed, and no SmartUpdate is
        /// called.
        /// </summary>
        public void CreateAllThumbnail()
        {
            if (CheckRight)
                ValidateRight("CreateAllThumbnail", Guid.Empty);

            int thumbnailWidth, thumbnailHeight;
            Dictionary<string, string> basicSettings = null;
            using (InstanceConfig instanceConfigBll = new InstanceConfig(InstanceID, Lang, false, null))
            {
                basicSettings = instanceConfigBll.GetBasicSettings();
                thumbnailWidth = Convert.ToInt32(basicSettings["P1999_1_4"]);
                thumbnailHeight = Convert.ToInt32(basicSettings["P1999_1_5"]);
            }

            // The thumbnail folder ends in exactly one '/' here, so joining it with an ID gives a
            // path like /thumbs/7.
            string thumbnailsDir = basicSettings["P1999_1_10"].ToString().TrimEnd('/') + "/";
            Manager.MakeSureFolderExist(Manager.MapPath(thumbnailsDir));

            // One change set is reused across rows and cleared before each write, so only the
            // thumbnail key is ever sent.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            DataTable dtAlbum = Dal.List(-1, -1, null, null);
            foreach (DataRow rAlbum in dtAlbum.Rows)
            {
                string currentPicture = rAlbum["P1999_6_81"].ToString();
                if (currentPicture.StartsWith("/"))
                {
                    if (System.IO.File.Exists(Manager.MapPath(currentPicture)))
                    {
                        string currentThumbnail = rAlbum["P1999_6_82"].ToString();
                        if (currentThumbnail.StartsWith("/"))
                        {
                            // The inner ID in P1999_6_75 must be a boxed int, or the unboxing cast
                            // throws InvalidCastException.
                            int ID = (int)rAlbum["P1999_6_75"];
                            // A thumbnail not starting with the folder plus the ID gets a new name
                            // written to the record before the file exists. Folder /thumbs/, ID 7
                            // and picture a.png give /thumbs/7_ followed by the timestamp and
                            // .png.
                            if (!currentThumbnail.StartsWith(thumbnailsDir + ID))
                            {
                                currentThumbnail = thumbnailsDir + ID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(currentPicture);
                                changes.Clear();
                                changes["P1999_6_82"] = currentThumbnail;
                                Dal.Modify(ID, changes);
                            }

                            // The image is always rebuilt, and it overwrites any existing file at
                            // the thumbnail path.
                            using (Image image = Image.FromFile(Manager.MapPath(currentPicture)))
                            {
                                ImageFormat format = image.RawFormat;
                                Image.GetThumbnailImageAbort imageCallBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                                using (Image thumbnail = image.GetThumbnailImage(thumbnailWidth, thumbnailHeight, imageCallBack, System.IntPtr.Zero))
                                {
                                    thumbnail.Save(Manager.MapPath(currentThumbnail), format);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every data call goes through this cast of DalBase, and an object of another type throws
        /// InvalidCastException on use.
        /// </summary>
        private QuanoRen.MusicModule.Dal.IAlbum Dal
        {
            get { return (QuanoRen.MusicModule.Dal.IAlbum)DalBase; }
        }
    }
}
