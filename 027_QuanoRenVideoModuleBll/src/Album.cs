/*
 * Handles album records: ExecuteService picks an operation from the Operation query value, copies
 * posted form fields into a dictionary under P1989_6_ keys and calls the matching public method.
 * Add and Modify turn empty strings into DBNull and ID text into Guid values, stamp user and time
 * columns, and write through the Dal property. Modify, Delete, the flag setters, the moves and the
 * final upload phase then call SmartUpdate. SmartUpdate reads the record back and passes its page
 * settings, and those of its linked category, region, language, persons and tags, to the base
 * class. Nested Person and Tag classes handle album link rows.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;

using QuanoRen;
using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.Bll
{
    /// <summary>
    /// Guarded operations test CheckRight first and, when it is set, call ValidateRight with the
    /// operation name and either the record's Guid or Guid.Empty when no single record applies. The
    /// counter methods, the record count and the Guid lookups skip this check.
    /// </summary>
    public class Album : DbObjectBase, IAlbum
    {
        /// <summary>
        /// Passes all four values unchanged to DbObjectBase; Lang, InstanceID and CheckRight used
        /// below are not declared in this class and come from the base chain.
        /// </summary>
        public Album(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        { }

        /// <summary>
        /// Returns the Guid from Add, the DataTable from List, an int from the counter getters and
        /// GetInnerIDFromGuid, and null for every other operation that does not throw.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;

            // Matching below is exact and case-sensitive through ==, so 'add' falls through to the
            // final else and throws; a missing Operation gives null, which reaches that else too.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only posted fields are copied: Request.Form gives null for a field that was not
                // sent, so its key stays out of the dictionary. An empty field is copied as an
                // empty string, which Add later turns into DBNull.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string tmp = null;
                // Keys built with + Lang carry the current language suffix; with Lang 'en' the
                // name goes under P1989_6_97en. Add must run under the same Lang, because it looks
                // these keys up with the suffix again.
                tmp = context.Request.Form["Name"];
                if(tmp != null)
                    item["P1989_6_97" + Lang] = tmp;
                tmp = context.Request.Form["Style"];
                if(tmp != null)
                    item["P1989_6_397"] = tmp;
                tmp = context.Request.Form["CategoryID"];
                if(tmp != null)
                    item["P1989_6_98"] = tmp;
                tmp = context.Request.Form["CategoryName"];
                if(tmp != null)
                    item["P1989_6_125" + Lang] = tmp;
                tmp = context.Request.Form["CategoryPageGenerate"];
                if(tmp != null)
                    item["P1989_6_337"] = tmp;
                tmp = context.Request.Form["CategoryPageTemplate"];
                if(tmp != null)
                    item["P1989_6_338"] = tmp;
                tmp = context.Request.Form["CategoryPageID"];
                if(tmp != null)
                    item["P1989_6_339"] = tmp;
                tmp = context.Request.Form["CategoryPageExtension"];
                if(tmp != null)
                    item["P1989_6_340"] = tmp;
                tmp = context.Request.Form["RegionID"];
                if(tmp != null)
                    item["P1989_6_99"] = tmp;
                tmp = context.Request.Form["RegionName"];
                if(tmp != null)
                    item["P1989_6_127" + Lang] = tmp;
                tmp = context.Request.Form["RegionPageGenerate"];
                if(tmp != null)
                    item["P1989_6_341"] = tmp;
                tmp = context.Request.Form["RegionPageTemplate"];
                if(tmp != null)
                    item["P1989_6_342"] = tmp;
                tmp = context.Request.Form["RegionPageID"];
                if(tmp != null)
                    item["P1989_6_343"] = tmp;
                tmp = context.Request.Form["RegionPageExtension"];
                if(tmp != null)
                    item["P1989_6_344"] = tmp;
                tmp = context.Request.Form["LanguageID"];
                if(tmp != null)
                    item["P1989_6_100"] = tmp;
                tmp = context.Request.Form["LanguageName"];
                if(tmp != null)
                    item["P1989_6_129" + Lang] = tmp;
                tmp = context.Request.Form["LanguagePageGenerate"];
                if(tmp != null)
                    item["P1989_6_345"] = tmp;
                tmp = context.Request.Form["LanguagePageTemplate"];
                if(tmp != null)
                    item["P1989_6_346"] = tmp;
                tmp = context.Request.Form["LanguagePageID"];
                if(tmp != null)
                    item["P1989_6_347"] = tmp;
                tmp = context.Request.Form["LanguagePageExtension"];
                if(tmp != null)
                    item["P1989_6_348"] = tmp;
                tmp = context.Request.Form["CompanyID"];
                if(tmp != null)
                    item["P1989_6_101"] = tmp;
                tmp = context.Request.Form["CompanyName"];
                if(tmp != null)
                    item["P1989_6_131" + Lang] = tmp;
                tmp = context.Request.Form["CompanyPageGenerate"];
                if(tmp != null)
                    item["P1989_6_349"] = tmp;
                tmp = context.Request.Form["CompanyPageTemplate"];
                if(tmp != null)
                    item["P1989_6_350"] = tmp;
                tmp = context.Request.Form["CompanyPageID"];
                if(tmp != null)
                    item["P1989_6_351"] = tmp;
                tmp = context.Request.Form["CompanyPageExtension"];
                if(tmp != null)
                    item["P1989_6_352"] = tmp;
                // ReleaseDate stays a string here; Add only swaps an empty value for DBNull and
                // hands any other text to the Dal as is.
                tmp = context.Request.Form["ReleaseDate"];
                if(tmp != null)
                    item["P1989_6_102"] = tmp;
                tmp = context.Request.Form["Description"];
                if(tmp != null)
                    item["P1989_6_103" + Lang] = tmp;
                // Picture and Thumbnail paths can also be set directly from the form. This route
                // skips the file handling of UploadPicture and UploadThumbnail, so no old file is
                // removed and no thumbnail is generated.
                tmp = context.Request.Form["Picture"];
                if(tmp != null)
                    item["P1989_6_104"] = tmp;
                tmp = context.Request.Form["Thumbnail"];
                if(tmp != null)
                    item["P1989_6_105"] = tmp;
                tmp = context.Request.Form["MetaKeywords"];
                if(tmp != null)
                    item["P1989_6_115" + Lang] = tmp;
                tmp = context.Request.Form["MetaDescription"];
                if(tmp != null)
                    item["P1989_6_116" + Lang] = tmp;
                // HitCount, Up, Down and the Is… flags arrive as raw form strings, and Add does
                // not convert them; their text goes to Dal.Add unchanged.
                tmp = context.Request.Form["HitCount"];
                if(tmp != null)
                    item["P1989_6_110"] = tmp;
                tmp = context.Request.Form["Up"];
                if(tmp != null)
                    item["P1989_6_113"] = tmp;
                tmp = context.Request.Form["Down"];
                if(tmp != null)
                    item["P1989_6_114"] = tmp;
                tmp = context.Request.Form["IsRecommended"];
                if(tmp != null)
                    item["P1989_6_120"] = tmp;
                tmp = context.Request.Form["IsHeld"];
                if(tmp != null)
                    item["P1989_6_121"] = tmp;
                tmp = context.Request.Form["IsChecked"];
                if(tmp != null)
                    item["P1989_6_117"] = tmp;
                tmp = context.Request.Form["IsDeleted"];
                if(tmp != null)
                    item["P1989_6_118"] = tmp;
                tmp = context.Request.Form["TagNames"];
                if(tmp != null)
                    item["P1989_6_133" + Lang] = tmp;
                tmp = context.Request.Form["TagPageGenerates"];
                if(tmp != null)
                    item["P1989_6_357"] = tmp;
                tmp = context.Request.Form["TagPageTemplates"];
                if(tmp != null)
                    item["P1989_6_358"] = tmp;
                tmp = context.Request.Form["TagPageIDs"];
                if(tmp != null)
                    item["P1989_6_359"] = tmp;
                tmp = context.Request.Form["TagPageExtensions"];
                if(tmp != null)
                    item["P1989_6_360"] = tmp;
                tmp = context.Request.Form["PersonNames"];
                if(tmp != null)
                    item["P1989_6_135" + Lang] = tmp;
                tmp = context.Request.Form["PersonPageGenerates"];
                if(tmp != null)
                    item["P1989_6_353"] = tmp;
                tmp = context.Request.Form["PersonPageTemplates"];
                if(tmp != null)
                    item["P1989_6_354"] = tmp;
                tmp = context.Request.Form["PersonPageIDs"];
                if(tmp != null)
                    item["P1989_6_355"] = tmp;
                tmp = context.Request.Form["PersonPageExtensions"];
                if(tmp != null)
                    item["P1989_6_356"] = tmp;
                tmp = context.Request.Form["PageGenerate"];
                if(tmp != null)
                    item["P1989_6_332"] = tmp;
                tmp = context.Request.Form["PageTemplate"];
                if(tmp != null)
                    item["P1989_6_333"] = tmp;
                tmp = context.Request.Form["PageID"];
                if(tmp != null)
                    item["P1989_6_334"] = tmp;
                tmp = context.Request.Form["PageExtension"];
                if(tmp != null)
                    item["P1989_6_335"] = tmp;
                tmp = context.Request.Form["PageUrl"];
                if(tmp != null)
                    item["P1989_6_336"] = tmp;
                // CreateTime is read only for Add; when it is absent or empty, Add uses the
                // current time instead.
                tmp = context.Request.Form["CreateTime"];
                if(tmp != null)
                    item["P1989_6_106"] = tmp;

                // Add returns the new record's Guid, which becomes the service result.
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 returns 0 for a missing ID string, so an absent ID passes 0 on
                // instead of failing here; non-numeric text throws FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
                string tmp = null;
                // This uses the same field-to-key mapping as the Add branch, so only keys for
                // fields that were actually posted are handed to Modify, and a partial form
                // touches just those keys.
                tmp = context.Request.Form["Name"];
                if(tmp != null)
                    item["P1989_6_97" + Lang] = tmp;
                tmp = context.Request.Form["Style"];
                if(tmp != null)
                    item["P1989_6_397"] = tmp;
                tmp = context.Request.Form["CategoryID"];
                if(tmp != null)
                    item["P1989_6_98"] = tmp;
                tmp = context.Request.Form["CategoryName"];
                if(tmp != null)
                    item["P1989_6_125" + Lang] = tmp;
                tmp = context.Request.Form["CategoryPageGenerate"];
                if(tmp != null)
                    item["P1989_6_337"] = tmp;
                tmp = context.Request.Form["CategoryPageTemplate"];
                if(tmp != null)
                    item["P1989_6_338"] = tmp;
                tmp = context.Request.Form["CategoryPageID"];
                if(tmp != null)
                    item["P1989_6_339"] = tmp;
                tmp = context.Request.Form["CategoryPageExtension"];
                if(tmp != null)
                    item["P1989_6_340"] = tmp;
                tmp = context.Request.Form["RegionID"];
                if(tmp != null)
                    item["P1989_6_99"] = tmp;
                tmp = context.Request.Form["RegionName"];
                if(tmp != null)
                    item["P1989_6_127" + Lang] = tmp;
                tmp = context.Request.Form["RegionPageGenerate"];
                if(tmp != null)
                    item["P1989_6_341"] = tmp;
                tmp = context.Request.Form["RegionPageTemplate"];
                if(tmp != null)
                    item["P1989_6_342"] = tmp;
                tmp = context.Request.Form["RegionPageID"];
                if(tmp != null)
                    item["P1989_6_343"] = tmp;
                tmp = context.Request.Form["RegionPageExtension"];
                if(tmp != null)
                    item["P1989_6_344"] = tmp;
                tmp = context.Request.Form["LanguageID"];
                if(tmp != null)
                    item["P1989_6_100"] = tmp;
                tmp = context.Request.Form["LanguageName"];
                if(tmp != null)
                    item["P1989_6_129" + Lang] = tmp;
                tmp = context.Request.Form["LanguagePageGenerate"];
                if(tmp != null)
                    item["P1989_6_345"] = tmp;
                tmp = context.Request.Form["LanguagePageTemplate"];
                if(tmp != null)
                    item["P1989_6_346"] = tmp;
                tmp = context.Request.Form["LanguagePageID"];
                if(tmp != null)
                    item["P1989_6_347"] = tmp;
                tmp = context.Request.Form["LanguagePageExtension"];
                if(tmp != null)
                    item["P1989_6_348"] = tmp;
                tmp = context.Request.Form["CompanyID"];
                if(tmp != null)
                    item["P1989_6_101"] = tmp;
                tmp = context.Request.Form["CompanyName"];
                if(tmp != null)
                    item["P1989_6_131" + Lang] = tmp;
                tmp = context.Request.Form["CompanyPageGenerate"];
                if(tmp != null)
                    item["P1989_6_349"] = tmp;
                tmp = context.Request.Form["CompanyPageTemplate"];
                if(tmp != null)
                    item["P1989_6_350"] = tmp;
                tmp = context.Request.Form["CompanyPageID"];
                if(tmp != null)
                    item["P1989_6_351"] = tmp;
                tmp = context.Request.Form["CompanyPageExtension"];
                if(tmp != null)
                    item["P1989_6_352"] = tmp;
                tmp = context.Request.Form["ReleaseDate"];
                if(tmp != null)
                    item["P1989_6_102"] = tmp;
                tmp = context.Request.Form["Description"];
                if(tmp != null)
                    item["P1989_6_103" + Lang] = tmp;
                tmp = context.Request.Form["Picture"];
                if(tmp != null)
                    item["P1989_6_104"] = tmp;
                tmp = context.Request.Form["Thumbnail"];
                if(tmp != null)
                    item["P1989_6_105"] = tmp;
                tmp = context.Request.Form["MetaKeywords"];
                if(tmp != null)
                    item["P1989_6_115" + Lang] = tmp;
                tmp = context.Request.Form["MetaDescription"];
                if(tmp != null)
                    item["P1989_6_116" + Lang] = tmp;
                tmp = context.Request.Form["HitCount"];
                if(tmp != null)
                    item["P1989_6_110"] = tmp;
                tmp = context.Request.Form["Up"];
                if(tmp != null)
                    item["P1989_6_113"] = tmp;
                tmp = context.Request.Form["Down"];
                if(tmp != null)
                    item["P1989_6_114"] = tmp;
                tmp = context.Request.Form["IsRecommended"];
                if(tmp != null)
                    item["P1989_6_120"] = tmp;
                tmp = context.Request.Form["IsHeld"];
                if(tmp != null)
                    item["P1989_6_121"] = tmp;
                tmp = context.Request.Form["IsChecked"];
                if(tmp != null)
                    item["P1989_6_117"] = tmp;
                tmp = context.Request.Form["IsDeleted"];
                if(tmp != null)
                    item["P1989_6_118"] = tmp;
                tmp = context.Request.Form["TagNames"];
                if(tmp != null)
                    item["P1989_6_133" + Lang] = tmp;
                tmp = context.Request.Form["TagPageGenerates"];
                if(tmp != null)
                    item["P1989_6_357"] = tmp;
                tmp = context.Request.Form["TagPageTemplates"];
                if(tmp != null)
                    item["P1989_6_358"] = tmp;
                tmp = context.Request.Form["TagPageIDs"];
                if(tmp != null)
                    item["P1989_6_359"] = tmp;
                tmp = context.Request.Form["TagPageExtensions"];
                if(tmp != null)
                    item["P1989_6_360"] = tmp;
                tmp = context.Request.Form["PersonNames"];
                if(tmp != null)
                    item["P1989_6_135" + Lang] = tmp;
                tmp = context.Request.Form["PersonPageGenerates"];
                if(tmp != null)
                    item["P1989_6_353"] = tmp;
                tmp = context.Request.Form["PersonPageTemplates"];
                if(tmp != null)
                    item["P1989_6_354"] = tmp;
                tmp = context.Request.Form["PersonPageIDs"];
                if(tmp != null)
                    item["P1989_6_355"] = tmp;
                tmp = context.Request.Form["PersonPageExtensions"];
                if(tmp != null)
                    item["P1989_6_356"] = tmp;
                tmp = context.Request.Form["PageGenerate"];
                if(tmp != null)
                    item["P1989_6_332"] = tmp;
                tmp = context.Request.Form["PageTemplate"];
                if(tmp != null)
                    item["P1989_6_333"] = tmp;
                tmp = context.Request.Form["PageID"];
                if(tmp != null)
                    item["P1989_6_334"] = tmp;
                tmp = context.Request.Form["PageExtension"];
                if(tmp != null)
                    item["P1989_6_335"] = tmp;
                tmp = context.Request.Form["PageUrl"];
                if(tmp != null)
                    item["P1989_6_336"] = tmp;
                // Modify reads UpdateTime in place of CreateTime; when the form omits it, the
                // changes carry no UpdateTime key.
                tmp = context.Request.Form["UpdateTime"];
                if(tmp != null)
                    item["P1989_6_107"] = tmp;

                // result stays null for Modify.
                Modify(id, item);
            }
            else if (operation == "Delete")
            {
                // Batch operations take a pipe-separated list of inner IDs. The value must be
                // present, because Split is called on it directly and a null throws
                // NullReferenceException.
                string ids = context.Request.QueryString["ID"];
                // For ID '3||7|', Split yields '3', '', '7', ''; the empty entries are skipped, so
                // records 3 and 7 are deleted in that order. An exception on one ID stops the
                // loop, and the IDs already handled stay done.
                string[] item = ids.Split('|');
                for (int i = 0; i < item.Length; i++)
                {
                    if (!string.IsNullOrEmpty(item[i]))
                    {
                        Delete(Convert.ToInt32(item[i]));
                    }
                }
            }
            else if (operation == "Recycle")
            {
                // Recycle and the flag operations below parse IDs the same way as Delete. Each ID
                // gets its own call, so the rights check and SmartUpdate run once per ID.
                string ids = context.Request.QueryString["ID"];
                string[] item = ids.Split('|');
                for (int i = 0; i < item.Length; i++)
                {
                    if (!string.IsNullOrEmpty(item[i]))
                    {
                        Recycle(Convert.ToInt32(item[i]));
                    }
                }
            }
            else if (operation == "Recover")
            {
                string ids = context.Request.QueryString["ID"];
                string[] item = ids.Split('|');
                for (int i = 0; i < item.Length; i++)
                {
                    if (!string.IsNullOrEmpty(item[i]))
                    {
                        Recover(Convert.ToInt32(item[i]));
                    }
                }
            }
            else if (operation == "Check")
            {
                string ids = context.Request.QueryString["ID"];
                string[] item = ids.Split('|');
                for (int i = 0; i < item.Length; i++)
                {
                    if (!string.IsNullOrEmpty(item[i]))
                    {
                        Check(Convert.ToInt32(item[i]));
                    }
                }
            }
            else if (operation == "UnCheck")
            {
                string ids = context.Request.QueryString["ID"];
                string[] item = ids.Split('|');
                for (int i = 0; i < item.Length; i++)
                {
                    if (!string.IsNullOrEmpty(item[i]))
                    {
                        UnCheck(Convert.ToInt32(item[i]));
                    }
                }
            }
            else if (operation == "Recommend")
            {
                string ids = context.Request.QueryString["ID"];
                string[] item = ids.Split('|');
                for (int i = 0; i < item.Length; i++)
                {
                    if (!string.IsNullOrEmpty(item[i]))
                    {
                        Recommend(Convert.ToInt32(item[i]));
                    }
                }
            }
            else if (operation == "UnRecommend")
            {
                string ids = context.Request.QueryString["ID"];
                string[] item = ids.Split('|');
                for (int i = 0; i < item.Length; i++)
                {
                    if (!string.IsNullOrEmpty(item[i]))
                    {
                        UnRecommend(Convert.ToInt32(item[i]));
                    }
                }
            }
            else if (operation == "Hold")
            {
                string ids = context.Request.QueryString["ID"];
                string[] item = ids.Split('|');
                for (int i = 0; i < item.Length; i++)
                {
                    if (!string.IsNullOrEmpty(item[i]))
                    {
                        Hold(Convert.ToInt32(item[i]));
                    }
                }
            }
            else if (operation == "UnHold")
            {
                string ids = context.Request.QueryString["ID"];
                string[] item = ids.Split('|');
                for (int i = 0; i < item.Length; i++)
                {
                    if (!string.IsNullOrEmpty(item[i]))
                    {
                        UnHold(Convert.ToInt32(item[i]));
                    }
                }
            }
            else if (operation == "MoveRecommend")
            {
                // From and To are inner IDs passed straight to MoveRecommend; a missing value
                // becomes 0 through Convert.ToInt32.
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
                // -1 stands for an absent Page or PageSize; CreateAllThumbnail passes the same -1
                // values to Dal.List.
                int page = -1;
                tmp = context.Request.QueryString["Page"];
                if (tmp != null) 
                { 
                    page = Convert.ToInt32(tmp); 
                }
                int pageSize = -1;
                tmp = context.Request.QueryString["PageSize"];
                if (tmp != null) 
                { 
                    pageSize = Convert.ToInt32(tmp); 
                }
                // Condition and Sort go to Dal.List unchanged, as null when absent.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementHitCount")
            {
                // The counter operations reach the Dal with no CheckRight validation.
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
                // new Guid throws ArgumentNullException when ID is absent and FormatException when
                // it is not GUID text.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(id);
            }
            else if (operation == "Replace")
            {
                // Replace reads its three values from the posted form, not the query string, and
                // passes them to the Dal untouched.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];
                Replace(property, from, to);
            }
            else if (operation == "CreateAllThumbnail")
            {
                // CreateAllThumbnail takes no request values; its sizes and folder come from the
                // instance settings.
                CreateAllThumbnail();
            }
            else
            {
                // An unrecognised or missing operation throws an Exception with the message
                // lang_header_param. NortefenUpload and the nested classes throw the same message.
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// Upload entry point: the operation comes from the current request's Operation query
        /// value. fieldName, uploadFile and isLast are forwarded untouched, so the chosen method
        /// can rewrite uploadFile through ref.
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

        #region "Common"

        /// <summary>
        /// Reads the stored album and hands page settings to base.SmartUpdate in a fixed order:
        /// first the album itself, then, unless justObject is true, its category with each
        /// ancestor, its region with each ancestor, its language, each linked person and each
        /// linked tag. id is the inner integer from most callers and the Guid when called from Add;
        /// Dal.Get takes both as object.
        /// </summary>
        private void SmartUpdate(object id, bool justObject)
        {
            // The Dal's CheckRight is set to false before the read, so the read is not subject to
            // that setting; the value stays false after this method returns.
            this.Dal.CheckRight = false;
            Dictionary<string, object> item = this.Dal.Get(id);
            // The album's own four page values go first, with justObject forwarded. Every
            // related-object call below passes false.
            base.SmartUpdate("Album", item["P1989_6_334"], item["P1989_6_335"], item["P1989_6_332"], item["P1989_6_333"], justObject);

            if (!justObject)
            {
                // Convert.IsDBNull on the album's P1989_6_339 value decides whether the category
                // block runs. Add and Modify store an empty value there as DBNull, so an album
                // without it skips the whole block.
                if (!Convert.IsDBNull(item["P1989_6_339"]))
                {
                    base.SmartUpdate("AlbumCategory", item["P1989_6_339"], item["P1989_6_340"], item["P1989_6_337"], item["P1989_6_338"], false);
                    // The category object is created through Manager and disposed by using once
                    // the ancestor walk ends.
                    using (IAlbumCategory parent = (IAlbumCategory)Manager.CreateObject("AlbumCategory", InstanceID, Lang, false))
                    {
                        // The first lookup uses the album's P1989_6_339 value; each later lookup
                        // uses the P1989_14_225 value of the record just read.
                        Dictionary<string, object> t = parent.Get(item["P1989_6_339"]);
                        // Climbs until a record's P1989_14_225 equals Guid.Empty; object.Equals
                        // compares the boxed Guid by value. For a chain child, parent, root, the
                        // loop reads and updates parent and then root, and stops at root whose
                        // P1989_14_225 is Guid.Empty.
                        while (!object.Equals(t["P1989_14_225"], Guid.Empty))
                        {
                            t = parent.Get(t["P1989_14_225"]);
                            // Ancestors send the category record's own P1989_14_370, 371, 368 and
                            // 369 values, whereas the first category used the copies held on the
                            // album.
                            base.SmartUpdate("AlbumCategory", t["P1989_14_370"], t["P1989_14_371"], t["P1989_14_368"], t["P1989_14_369"], false);
                        }
                    }
                }
                if (!Convert.IsDBNull(item["P1989_6_343"]))
                {
                    // Region follows the category pattern. P1989_2_21 links to the next record up,
                    // and P1989_2_389, 390, 387 and 388 are that record's page values.
                    base.SmartUpdate("Region", item["P1989_6_343"], item["P1989_6_344"], item["P1989_6_341"], item["P1989_6_342"], false);
                    using (IRegion parent = (IRegion)Manager.CreateObject("Region", InstanceID, Lang, false))
                    {
                        Dictionary<string, object> t = parent.Get(item["P1989_6_343"]);
                        while (!object.Equals(t["P1989_2_21"], Guid.Empty))
                        {
                            t = parent.Get(t["P1989_2_21"]);
                            base.SmartUpdate("Region", t["P1989_2_389"], t["P1989_2_390"], t["P1989_2_387"], t["P1989_2_388"], false);
                        }
                    }
                }
                // Language has no ancestor walk; only the page values stored on the album are
                // sent.
                if (!Convert.IsDBNull(item["P1989_6_347"]))
                {
                    base.SmartUpdate("Language", item["P1989_6_347"], item["P1989_6_348"], item["P1989_6_345"], item["P1989_6_346"], false);
                }
                // Person page values are pipe-separated lists stored on the album. DBNull becomes
                // an empty string through ToString, so an album without persons skips this block.
                if (!string.IsNullOrEmpty(item["P1989_6_355"].ToString()))
                {
                    string[] personID = item["P1989_6_355"].ToString().Split('|');
                    string[] personPageExtension = item["P1989_6_356"].ToString().Split('|');
                    string[] personPageGenerate = item["P1989_6_353"].ToString().Split('|');
                    string[] personPageTemplate = item["P1989_6_354"].ToString().Split('|');
                    // The four lists are indexed in step by position, so each must have at least
                    // as many entries as the ID list. For IDs 'a|b|' with extensions 'htm|html|',
                    // the loop sends (a, htm) and (b, html) and skips the trailing empty ID.
                    for (int i = 0; i < personID.Length; i++)
                    {
                        if (personID[i] == "")
                            continue;
                        base.SmartUpdate("Person", personID[i], personPageExtension[i], personPageGenerate[i], personPageTemplate[i], false);
                    }
                }
                // Tags are handled like persons: the P1989_6_359 ID list is walked, with the 360,
                // 357 and 358 lists indexed in step.
                if (!string.IsNullOrEmpty(item["P1989_6_359"].ToString()))
                {
                    string[] tagID = item["P1989_6_359"].ToString().Split('|');
                    string[] tagPageExtension = item["P1989_6_360"].ToString().Split('|');
                    string[] tagPageGenerate = item["P1989_6_357"].ToString().Split('|');
                    string[] tagPageTemplate = item["P1989_6_358"].ToString().Split('|');
                    for (int i = 0; i < tagID.Length; i++)
                    {
                        if (tagID[i] == "")
                            continue;
                        base.SmartUpdate("Tag", tagID[i], tagPageExtension[i], tagPageGenerate[i], tagPageTemplate[i], false);
                    }
                }
            }

            // Ends with a call whose six arguments are all null, made whether or not justObject is
            // true.
            base.SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// Inner-ID and Guid lookups go straight to the Dal with no rights check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// With CheckRight set, the record's Guid is looked up first so ValidateRight can judge
        /// that specific record; Modify, Delete and the flag setters use the same pattern.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        /// <summary>
        /// Validates Add rights against Guid.Empty, since no record exists yet, then normalizes
        /// item in place, sets creator and timestamps, stores it and returns its Guid. The caller's
        /// dictionary is changed, so reading it afterwards shows DBNull, Guid and DateTime values
        /// instead of the posted strings.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            #region "Common Deal"
            //Guid
            if (!(item.ContainsKey("P1989_6_95") && item["P1989_6_95"].ToString() != string.Empty))
            {
                // A missing key, or one whose text is empty, gets a fresh Guid. ExecuteService
                // never sends this key, so service calls always get a new one.
                item["P1989_6_95"] = Guid.NewGuid();
            }
            else if (!(item["P1989_6_95"] is Guid))
            {
                // Any other non-Guid value is parsed from its text; GUID text becomes a Guid, and
                // other text throws FormatException.
                item["P1989_6_95"] = new Guid(item["P1989_6_95"].ToString());
            }

            //Style
            if (item.ContainsKey("P1989_6_397")) // Style
            {
                // The cast needs a string or null, and any other type throws InvalidCastException.
                // Null and empty both end up as DBNull; the same rule holds for every string key
                // below.
                string s = (string)item["P1989_6_397"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_397"] = DBNull.Value;
                }
            }

            //Category
            if (item.ContainsKey("P1989_6_98")) // CategoryID
            {
                // ID keys go through ToString, so a Guid value is accepted as well as text. An
                // empty string and the text of Guid.Empty both become DBNull; any other text is
                // parsed, and non-GUID text throws FormatException.
                string s = item["P1989_6_98"].ToString();
                if (s == string.Empty || s == Guid.Empty.ToString())
                    item["P1989_6_98"] = DBNull.Value;
                else
                    item["P1989_6_98"] = new Guid(s);
            }
            // Language-suffixed keys are looked up with the current Lang, so a key built under a
            // different Lang value is left as posted.
            if (item.ContainsKey("P1989_6_125" + Lang)) // CategoryName
            {
                string s = (string)item["P1989_6_125" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_125" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_337")) // CategoryPageGenerate
            {
                string s = (string)item["P1989_6_337"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_337"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_338")) // CategoryPageTemplate
            {
                string s = (string)item["P1989_6_338"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_338"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_339")) // CategoryPageID
            {
                string s = (string)item["P1989_6_339"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_339"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_340")) // CategoryPageExtension
            {
                string s = (string)item["P1989_6_340"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_340"] = DBNull.Value;
                }
            }

            //Region
            if (item.ContainsKey("P1989_6_99")) // RegionID
            {
                // Region, language and company IDs below follow the same rule as the category ID.
                string s = item["P1989_6_99"].ToString();
                if (s == string.Empty || s == Guid.Empty.ToString())
                    item["P1989_6_99"] = DBNull.Value;
                else
                    item["P1989_6_99"] = new Guid(s);
            }
            if (item.ContainsKey("P1989_6_127" + Lang)) // RegionName
            {
                string s = (string)item["P1989_6_127" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_127" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_341")) // RegionPageGenerate
            {
                string s = (string)item["P1989_6_341"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_341"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_342")) // RegionPageTemplate
            {
                string s = (string)item["P1989_6_342"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_342"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_343")) // RegionPageID
            {
                string s = (string)item["P1989_6_343"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_343"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_344")) // RegionPageExtension
            {
                string s = (string)item["P1989_6_344"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_344"] = DBNull.Value;
                }
            }

            //Language
            if (item.ContainsKey("P1989_6_100")) // LanguageID
            {
                string s = item["P1989_6_100"].ToString();
                if (s == string.Empty || s == Guid.Empty.ToString())
                    item["P1989_6_100"] = DBNull.Value;
                else
                    item["P1989_6_100"] = new Guid(s);
            }
            if (item.ContainsKey("P1989_6_129" + Lang)) // LanguageName
            {
                string s = (string)item["P1989_6_129" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_129" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_345")) // LanguagePageGenerate
            {
                string s = (string)item["P1989_6_345"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_345"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_346")) // LanguagePageTemplate
            {
                string s = (string)item["P1989_6_346"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_346"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_347")) // LanguagePageID
            {
                string s = (string)item["P1989_6_347"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_347"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_348")) // LanguagePageExtension
            {
                string s = (string)item["P1989_6_348"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_348"] = DBNull.Value;
                }
            }

            //Company
            if (item.ContainsKey("P1989_6_101")) // CompanyID
            {
                string s = item["P1989_6_101"].ToString();
                if (s == string.Empty || s == Guid.Empty.ToString())
                    item["P1989_6_101"] = DBNull.Value;
                else
                    item["P1989_6_101"] = new Guid(s);
            }
            if (item.ContainsKey("P1989_6_131" + Lang)) // CompanyName
            {
                string s = (string)item["P1989_6_131" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_131" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_349")) // CompanyPageGenerate
            {
                string s = (string)item["P1989_6_349"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_349"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_350")) // CompanyPageTemplate
            {
                string s = (string)item["P1989_6_350"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_350"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_351")) // CompanyPageID
            {
                string s = (string)item["P1989_6_351"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_351"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_352")) // CompanyPageExtension
            {
                string s = (string)item["P1989_6_352"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_352"] = DBNull.Value;
                }
            }

            //Date
            if (item.ContainsKey("P1989_6_102") && string.IsNullOrEmpty((string)item["P1989_6_102"]))
            {
                // ReleaseDate is nulled only when empty. Other text goes to the Dal unconverted,
                // unlike CreateTime, which is passed through Convert.ToDateTime.
                item["P1989_6_102"] = DBNull.Value;
            }

            //String
            if (item.ContainsKey("P1989_6_103" + Lang) && string.IsNullOrEmpty((string)item["P1989_6_103" + Lang]))
            {
                // Description is tested in one combined condition, but the outcome is the same as
                // for the other string keys: null or empty text becomes DBNull.
                item["P1989_6_103" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1989_6_115" + Lang)) // MetaKeywords
            {
                string s = (string)item["P1989_6_115" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_115" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_116" + Lang)) // MetaDescription
            {
                string s = (string)item["P1989_6_116" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_116" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_133" + Lang)) // TagNames
            {
                string s = (string)item["P1989_6_133" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_133" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_357")) // TagPageGenerates
            {
                string s = (string)item["P1989_6_357"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_357"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_358")) // TagPageTemplates
            {
                string s = (string)item["P1989_6_358"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_358"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_359")) // TagPageIDs
            {
                string s = (string)item["P1989_6_359"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_359"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_360")) // TagPageExtensions
            {
                string s = (string)item["P1989_6_360"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_360"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_135" + Lang)) // PersonNames
            {
                string s = (string)item["P1989_6_135" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_135" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_353")) // PersonPageGenerates
            {
                string s = (string)item["P1989_6_353"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_353"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_354")) // PersonPageTemplates
            {
                string s = (string)item["P1989_6_354"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_354"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_355")) // PersonPageIDs
            {
                string s = (string)item["P1989_6_355"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_355"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_356")) // PersonPageExtensions
            {
                string s = (string)item["P1989_6_356"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_356"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_332")) // PageGenerate
            {
                string s = (string)item["P1989_6_332"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_332"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_333")) // PageTemplate
            {
                string s = (string)item["P1989_6_333"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_333"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_334")) // PageID
            {
                string s = (string)item["P1989_6_334"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_334"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_335")) // PageExtension
            {
                string s = (string)item["P1989_6_335"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_335"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_6_336")) // PageUrl
            {
                string s = (string)item["P1989_6_336"];
                if (string.IsNullOrEmpty(s))
                {
                    item["P1989_6_336"] = DBNull.Value;
                }
            }

            // Manager.User supplies the creator; when it is not null, it must hold Name and ID
            // entries, and ID must be GUID text. With no user, this method does not set the
            // creator keys P1989_6_136 and P1989_6_108.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            { //Creator
                item["P1989_6_136"] = user["Name"];
                item["P1989_6_108"] = new Guid(user["ID"]);
            }
            #endregion

            // A supplied CreateTime is parsed with Convert.ToDateTime and kept. An absent key or
            // empty text falls back to DateTime.Now, and so does null, because
            // Convert.ToString(null) gives an empty string.
            if (item.ContainsKey("P1989_6_106") && Convert.ToString(item["P1989_6_106"]) != string.Empty) // CreateTime
            {
                item["P1989_6_106"] = Convert.ToDateTime(item["P1989_6_106"]);
            }
            else
            {
                item["P1989_6_106"] = DateTime.Now;
            }
            // UpdateTime is always set to the current time on Add, replacing anything the caller
            // supplied.
            item["P1989_6_107"] = DateTime.Now; // UpdateTime

            // Dal.Add receives the fully normalized dictionary; its result, if any, is not used.
            this.Dal.Add(item);
            // SmartUpdate runs only when a PageID key was posted, even if it was empty and is now
            // DBNull. The new record is identified by its Guid here because this method does not
            // hold its inner ID.
            if (item.ContainsKey("P1989_6_334")) // PageID
            {
                SmartUpdate(item["P1989_6_95"], false);
            }
            // The cast holds because the Guid step above always leaves a Guid under this key.
            return (Guid)item["P1989_6_95"];
        }

        /// <summary>
        /// Applies only the keys present in changes. Normalization matches Add, except that the
        /// Guid key is not touched and no creator or CreateTime is set; editor columns and an
        /// optional UpdateTime take their place, and SmartUpdate follows the write.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            #region "Common Deal"
            //Style
            if (changes.ContainsKey("P1989_6_397")) // Style
            {
                // Same rule as in Add: the value must be a string or null, and null or empty
                // becomes DBNull, which is what the Dal then receives for this key.
                string s = (string)changes["P1989_6_397"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_397"] = DBNull.Value;
                }
            }

            //Category
            if (changes.ContainsKey("P1989_6_98")) // CategoryID
            {
                // ID changes are converted as in Add: Guid values or GUID text are accepted, and
                // empty or Guid.Empty text becomes DBNull.
                string s = changes["P1989_6_98"].ToString();
                if (s == string.Empty || s == Guid.Empty.ToString())
                    changes["P1989_6_98"] = DBNull.Value;
                else
                    changes["P1989_6_98"] = new Guid(s);
            }
            if (changes.ContainsKey("P1989_6_125" + Lang)) // CategoryName
            {
                string s = (string)changes["P1989_6_125" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_125" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_337")) // CategoryPageGenerate
            {
                string s = (string)changes["P1989_6_337"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_337"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_338")) // CategoryPageTemplate
            {
                string s = (string)changes["P1989_6_338"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_338"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_339")) // CategoryPageID
            {
                string s = (string)changes["P1989_6_339"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_339"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_340")) // CategoryPageExtension
            {
                string s = (string)changes["P1989_6_340"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_340"] = DBNull.Value;
                }
            }

            //Region
            if (changes.ContainsKey("P1989_6_99")) // RegionID
            {
                string s = changes["P1989_6_99"].ToString();
                if (s == string.Empty || s == Guid.Empty.ToString())
                    changes["P1989_6_99"] = DBNull.Value;
                else
                    changes["P1989_6_99"] = new Guid(s);
            }
            if (changes.ContainsKey("P1989_6_127" + Lang)) // RegionName
            {
                string s = (string)changes["P1989_6_127" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_127" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_341")) // RegionPageGenerate
            {
                string s = (string)changes["P1989_6_341"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_341"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_342")) // RegionPageTemplate
            {
                string s = (string)changes["P1989_6_342"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_342"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_343")) // RegionPageID
            {
                string s = (string)changes["P1989_6_343"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_343"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_344")) // RegionPageExtension
            {
                string s = (string)changes["P1989_6_344"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_344"] = DBNull.Value;
                }
            }

            //Language
            if (changes.ContainsKey("P1989_6_100")) // LanguageID
            {
                string s = changes["P1989_6_100"].ToString();
                if (s == string.Empty || s == Guid.Empty.ToString())
                    changes["P1989_6_100"] = DBNull.Value;
                else
                    changes["P1989_6_100"] = new Guid(s);
            }
            if (changes.ContainsKey("P1989_6_129" + Lang)) // LanguageName
            {
                string s = (string)changes["P1989_6_129" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_129" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_345")) // LanguagePageGenerate
            {
                string s = (string)changes["P1989_6_345"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_345"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_346")) // LanguagePageTemplate
            {
                string s = (string)changes["P1989_6_346"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_346"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_347")) // LanguagePageID
            {
                string s = (string)changes["P1989_6_347"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_347"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_348")) // LanguagePageExtension
            {
                string s = (string)changes["P1989_6_348"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_348"] = DBNull.Value;
                }
            }

            //Company
            if (changes.ContainsKey("P1989_6_101")) // CompanyID
            {
                string s = changes["P1989_6_101"].ToString();
                if (s == string.Empty || s == Guid.Empty.ToString())
                    changes["P1989_6_101"] = DBNull.Value;
                else
                    changes["P1989_6_101"] = new Guid(s);
            }
            if (changes.ContainsKey("P1989_6_131" + Lang)) // CompanyName
            {
                string s = (string)changes["P1989_6_131" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_131" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_349")) // CompanyPageGenerate
            {
                string s = (string)changes["P1989_6_349"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_349"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_350")) // CompanyPageTemplate
            {
                string s = (string)changes["P1989_6_350"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_350"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_351")) // CompanyPageID
            {
                string s = (string)changes["P1989_6_351"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_351"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_352")) // CompanyPageExtension
            {
                string s = (string)changes["P1989_6_352"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_352"] = DBNull.Value;
                }
            }

            //Date
            if (changes.ContainsKey("P1989_6_102") && string.IsNullOrEmpty((string)changes["P1989_6_102"]))
            {
                changes["P1989_6_102"] = DBNull.Value;
            }

            //String
            if (changes.ContainsKey("P1989_6_103" + Lang) && string.IsNullOrEmpty((string)changes["P1989_6_103" + Lang]))
            {
                changes["P1989_6_103" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1989_6_115" + Lang)) // MetaKeywords
            {
                string s = (string)changes["P1989_6_115" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_115" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_116" + Lang)) // MetaDescription
            {
                string s = (string)changes["P1989_6_116" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_116" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_133" + Lang)) // TagNames
            {
                string s = (string)changes["P1989_6_133" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_133" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_357")) // TagPageGenerates
            {
                string s = (string)changes["P1989_6_357"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_357"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_358")) // TagPageTemplates
            {
                string s = (string)changes["P1989_6_358"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_358"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_359")) // TagPageIDs
            {
                string s = (string)changes["P1989_6_359"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_359"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_360")) // TagPageExtensions
            {
                string s = (string)changes["P1989_6_360"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_360"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_135" + Lang)) // PersonNames
            {
                string s = (string)changes["P1989_6_135" + Lang];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_135" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_353")) // PersonPageGenerates
            {
                string s = (string)changes["P1989_6_353"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_353"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_354")) // PersonPageTemplates
            {
                string s = (string)changes["P1989_6_354"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_354"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_355")) // PersonPageIDs
            {
                string s = (string)changes["P1989_6_355"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_355"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_356")) // PersonPageExtensions
            {
                string s = (string)changes["P1989_6_356"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_356"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_332")) // PageGenerate
            {
                string s = (string)changes["P1989_6_332"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_332"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_333")) // PageTemplate
            {
                string s = (string)changes["P1989_6_333"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_333"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_334")) // PageID
            {
                string s = (string)changes["P1989_6_334"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_334"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_335")) // PageExtension
            {
                string s = (string)changes["P1989_6_335"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_335"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_6_336")) // PageUrl
            {
                string s = (string)changes["P1989_6_336"];
                if (string.IsNullOrEmpty(s))
                {
                    changes["P1989_6_336"] = DBNull.Value;
                }
            }

            //Editor
            Dictionary<string, string> user = Manager.User;
            // With a current user, Editor and EditorID are set on every Modify; without one, they
            // are sent only if the caller included them.
            if (user != null)
            {
                changes["P1989_6_137"] = user["Name"]; // Editor
                changes["P1989_6_109"] = new Guid(user["ID"]); // EditorID
            }
            #endregion

            // UpdateTime is converted only when supplied; otherwise changes carry no such key. An
            // empty string here reaches Convert.ToDateTime and throws FormatException, unlike
            // CreateTime in Add.
            if (changes.ContainsKey("P1989_6_107")) // UpdateTime
            {
                changes["P1989_6_107"] = Convert.ToDateTime(changes["P1989_6_107"]);
            }

            // The changes are written before SmartUpdate so that it reads the new values back
            // through Dal.Get.
            this.Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Validates the record, loads it through Get, removes its picture and thumbnail files,
        /// runs SmartUpdate, and deletes the row last.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // this.Get repeats the rights step when CheckRight is set, so ValidateRight is also
            // called with Get for the same record.
            Dictionary<string, object> item = this.Get(id);
            Dictionary<string, string> config = null;
            // InstanceConfig is created for this lookup and disposed at once; only the settings
            // dictionary is kept. P1989_1_15 is the folder UploadPicture writes thumbnails to, and
            // P1989_1_16 the folder it writes pictures to.
            using (InstanceConfig c = new InstanceConfig(InstanceID, Lang, false, null))
            {
                config = c.GetBasicSettings();
            }

            //Release the thumbnail's resource
            string thumbnail = item["P1989_6_105"].ToString();
            // A file is removed only when the stored path starts with '/', resolves inside the
            // configured folder according to IsInFolder, and exists on disk. Empty values and full
            // URLs fail the first test and are left alone.
            if (thumbnail.StartsWith("/") && IsInFolder(thumbnail, config["P1989_1_15"]) && File.Exists(Manager.MapPath(thumbnail)))
            {
                File.Delete(Manager.MapPath(thumbnail));
            }

            //Release the picture's resource
            string picture = item["P1989_6_104"].ToString();
            if (picture.StartsWith("/") && IsInFolder(picture, config["P1989_1_16"]) && File.Exists(Manager.MapPath(picture)))
            {
                File.Delete(Manager.MapPath(picture));
            }

            // SmartUpdate reads the record through Dal.Get, so it must run while the row still
            // exists, before Dal.Delete.
            SmartUpdate(id, false);

            this.Dal.Delete(id);
        }

        /// <summary>
        /// Sets only P1989_6_118, the key ExecuteService fills from the IsDeleted field, to true
        /// and keeps the row; Recover sets it back to false.
        /// </summary>
        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            // A one-key dictionary means only this column is sent to Dal.Modify; the other columns
            // are not included.
            item["P1989_6_118"] = true;
            this.Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_6_118"] = false;
            this.Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Check and UnCheck write P1989_6_117, the key filled from the IsChecked field, through
        /// the same single-key Modify followed by SmartUpdate.
        /// </summary>
        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_6_117"] = true;
            this.Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_6_117"] = false;
            this.Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Recommend and UnRecommend write P1989_6_120, filled from IsRecommended, the same way.
        /// </summary>
        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_6_120"] = true;
            this.Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_6_120"] = false;
            this.Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Hold and UnHold write P1989_6_121, filled from IsHeld, the same way.
        /// </summary>
        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_6_121"] = true;
            this.Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_6_121"] = false;
            this.Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Rights are checked against Guid.Empty, not the moved record. Only the from record gets a
        /// SmartUpdate afterwards; the to value is passed to the Dal alone.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }
            this.Dal.MoveRecommend(from, to);
            SmartUpdate(from, false);
        }

        public void MoveHold(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveHold", Guid.Empty);
            }
            this.Dal.MoveHold(from, to);
            SmartUpdate(from, false);
        }

        /// <summary>
        /// Checks rights once for the whole query and returns whatever DataTable the Dal builds
        /// from the paging, condition and sort values.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// GetRecordCount has no rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Passed as the abort delegate that GetThumbnailImage requires; returning false means
        /// generation is never asked to stop.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Maps both paths to disk, normalizes them with Path.GetFullPath and compares them
        /// ignoring case. The folder gets exactly one trailing separator, so with folder '/pics'
        /// the path '/pics/a.jpg' matches, '/pics2/a.jpg' does not, and '/pics/../x.jpg' resolves
        /// outside the folder and fails.
        /// </summary>
        private bool IsInFolder(string path, string folder)
        {
            folder = Path.GetFullPath(Manager.MapPath(folder.TrimEnd('/') + "/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(Manager.MapPath(path)).StartsWith(folder, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Two-phase upload handler. With isLast false, it picks the target path under the picture
        /// folder and writes it back through uploadFile. With isLast true, it expects the file at
        /// uploadFile, removes the previous picture, optionally watermarks it and builds a
        /// thumbnail, then stores the paths and runs SmartUpdate.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // The record comes from the ID query value; a missing ID becomes 0 through
                // Convert.ToInt32 before the Guid lookup.
                ValidateRight("UploadPicture", GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest Request = HttpContext.Current.Request;

            int id = Convert.ToInt32(Request.QueryString["ID"]);

            Dictionary<string, string> config = null;
            using (InstanceConfig c = new InstanceConfig(InstanceID, Lang, false, null))
            {
                config = c.GetBasicSettings();
            }

            // Settings are loaded before the phase split because the final phase also needs the
            // folders and the thumbnail size.
            if (!isLast)
            {
                // The folder setting is trimmed of trailing slashes and given exactly one, so
                // '/pics' and '/pics/' both give '/pics/'; MakeSureFolderExist is called with the
                // mapped disk path.
                string uploadFolder = config["P1989_1_16"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(uploadFolder));
                if (Convert.ToBoolean(Request.QueryString["UploadFileNameBySystem"]))
                {
                    // With UploadFileNameBySystem true, the name is the record ID, an underscore,
                    // the current time as yyyyMMddHHmmss and the uploaded extension, so record 42
                    // with 'photo.png' gives '/pics/42_<timestamp>.png'. A missing flag counts as
                    // false, because Convert.ToBoolean returns false for a null string.
                    uploadFile = uploadFolder + id.ToString() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Otherwise only the file name part of the client's name is kept, so
                    // directories it carries are dropped, and any existing file of that name in
                    // the folder has the same path.
                    uploadFile = uploadFolder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                // The record is read before the update to find the previous picture and thumbnail
                // paths.
                Dictionary<string, object> item = this.Dal.Get(id);
                string old = item["P1989_6_104"].ToString();

                //Release old resource
                if (!old.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && old.StartsWith("/") && IsInFolder(old, config["P1989_1_16"]) && File.Exists(Manager.MapPath(old)))
                {
                    // The old picture is deleted only if it differs from the new path ignoring
                    // case, so uploading again under the same name keeps it. It must also start
                    // with '/', lie in the picture folder and exist.
                    File.Delete(Manager.MapPath(old));
                }

                Dictionary<string, object> temp = new Dictionary<string, object>();
                temp["P1989_6_104"] = uploadFile;

                #region "Gen Thumbnail"
                // The watermark is applied to the stored file before the thumbnail is made, so the
                // thumbnail is taken from the watermarked image.
                string realPath = Manager.MapPath(uploadFile);
                if (Convert.ToBoolean(Request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(realPath, Lang);
                }                

                // Thumbnails are made only when MakeThumbnail is true; otherwise temp has no
                // thumbnail key and that column is not sent.
                if (Convert.ToBoolean(Request.QueryString["MakeThumbnail"]))
                {
                    // P1989_1_6 and P1989_1_7 give the thumbnail width and height.
                    // GetThumbnailImage produces exactly these dimensions, so a picture of another
                    // shape is stretched.
                    int maxWidth = Convert.ToInt32(config["P1989_1_6"]);
                    int maxHeight = Convert.ToInt32(config["P1989_1_7"]);
                    string fileName = Path.GetFileName(uploadFile);
                    // The thumbnail folder is normalized to one trailing slash and created through
                    // MakeSureFolderExist before the thumbnail is saved.
                    string thumbnailFolder = config["P1989_1_15"].ToString().TrimEnd('/') + "/";
                    Manager.MakeSureFolderExist(Manager.MapPath(thumbnailFolder));

                    //Release old resource
                    old = item["P1989_6_105"].ToString();
                    // The old thumbnail is removed under the same rules as the old picture,
                    // checked against the thumbnail folder and the new thumbnail path.
                    if (!old.Equals(thumbnailFolder + fileName, StringComparison.InvariantCultureIgnoreCase) && old.StartsWith("/") && IsInFolder(old, thumbnailFolder) && File.Exists(Manager.MapPath(old)))
                    {
                        File.Delete(Manager.MapPath(old));
                    }

                    // The thumbnail keeps the picture's file name and RawFormat, so a PNG picture
                    // yields a PNG thumbnail of the same name in the thumbnail folder.
                    Image image = Image.FromFile(realPath);
                    ImageFormat format = image.RawFormat;
                    Image.GetThumbnailImageAbort call = new Image.GetThumbnailImageAbort(this.ThumbnailCallback);
                    Image result = image.GetThumbnailImage(maxWidth, maxHeight, call, IntPtr.Zero);
                    result.Save(Manager.MapPath(thumbnailFolder + fileName), format);
                    image.Dispose();

                    // The stored value is the site path, not the mapped disk path, so the '/' and
                    // IsInFolder tests in Delete and in later uploads apply to it.
                    temp["P1989_6_105"] = thumbnailFolder + fileName;
                }
                #endregion

                // temp holds only the changed paths, so no other column is sent to Dal.Modify.
                this.Dal.Modify(id, temp);
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// Same two phases as UploadPicture, for the thumbnail alone. The first phase picks a path
        /// in the thumbnail folder; the final phase removes the old thumbnail, optionally
        /// watermarks the new one and stores its path. No image is generated here.
        /// </summary>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadThumbnail", GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest Request = HttpContext.Current.Request;
            int id = Convert.ToInt32(Request.QueryString["ID"]);
            if (!isLast)
            {
                // Settings are read only in the first phase; the final phase works from uploadFile
                // alone.
                Dictionary<string, string> config = null;
                using (InstanceConfig c = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    config = c.GetBasicSettings();
                }
                string uploadFolder = config["P1989_1_15"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(uploadFolder));
                if (Convert.ToBoolean(Request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = uploadFolder + id.ToString() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = uploadFolder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                Dictionary<string, object> item = this.Dal.Get(id);
                // The previous thumbnail path is read before the update. DBNull becomes an empty
                // string, which fails the '/' test below, so nothing is deleted in that case.
                string old = item["P1989_6_105"].ToString();

                //Release old resource
                if (!old.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && old.StartsWith("/") && IsInFolder(old, uploadFile.Substring(0, uploadFile.LastIndexOf('/') + 1)) && File.Exists(Manager.MapPath(old)))
                {
                    // The allowed folder for the old file is the directory part of the new path:
                    // for '/thumbs/42_x.jpg', the Substring up to the last '/' gives '/thumbs/'.
                    // The old thumbnail is deleted only if it lies there, differs from the new
                    // path ignoring case and exists.
                    File.Delete(Manager.MapPath(old));
                }

                if (Convert.ToBoolean(Request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }

                Dictionary<string, object> temp = new Dictionary<string, object>();
                // Only the thumbnail key is written, followed by SmartUpdate.
                temp["P1989_6_105"] = uploadFile;
                this.Dal.Modify(id, temp);
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// The increment methods update counters through the Dal with no rights check and no
        /// SmartUpdate.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            this.Dal.IncrementHitCount(id);
        }

        public void IncrementUp(int id)
        {
            this.Dal.IncrementUp(id);
        }

        public void IncrementDown(int id)
        {
            this.Dal.IncrementDown(id);
        }

        /// <summary>
        /// GetHitCount, GetUp and GetDown read the counters through the Dal with no rights check.
        /// </summary>
        public int GetHitCount(int id)
        {
            return this.Dal.GetHitCount(id);
        }

        public int GetUp(int id)
        {
            return this.Dal.GetUp(id);
        }

        public int GetDown(int id)
        {
            return this.Dal.GetDown(id);
        }

        /// <summary>
        /// Rights are checked once against Guid.Empty; the replacement itself runs in the Dal, and
        /// no SmartUpdate follows.
        /// </summary>
        public void Replace(string property, string from, string to)
        {
            if (CheckRight)
            {
                ValidateRight("Replace", Guid.Empty);
            }
            this.Dal.Replace(property, from, to);
        }

        /// <summary>
        /// Regenerates a thumbnail for each listed album whose picture path starts with '/' and
        /// exists on disk, and whose current thumbnail path also starts with '/'. Rows with an
        /// empty thumbnail are skipped. When the thumbnail name already starts with the thumbnail
        /// folder plus the record ID, the file is written to that path; otherwise a new name is
        /// stored first.
        /// </summary>
        public void CreateAllThumbnail()
        {
            if (CheckRight)
            {
                ValidateRight("CreateAllThumbnail", Guid.Empty);
            }

            int maxWidth, maxHeight;
            Dictionary<string, string> config = null;
            // Width and height are parsed while the config object is open; Convert.ToInt32 throws
            // if either setting is not numeric.
            using (InstanceConfig c = new InstanceConfig(InstanceID, Lang, false, null))
            {
                config = c.GetBasicSettings();
                maxWidth = Convert.ToInt32(config["P1989_1_6"]);
                maxHeight = Convert.ToInt32(config["P1989_1_7"]);
            }
            // The thumbnail folder is normalized to one trailing slash, so the prefix test below
            // compares paths built the same way as UploadPicture builds them.
            string thumbnailFolder = config["P1989_1_15"].ToString().TrimEnd('/') + "/";
            
            Manager.MakeSureFolderExist(Manager.MapPath(thumbnailFolder));

            // temp is reused for every row and cleared before each write, so only the thumbnail
            // key is sent.
            Dictionary<string, object> temp = new Dictionary<string, object>();
            // -1, -1, null, null are the same values List receives when the query omits paging,
            // condition and sort.
            DataTable dt = this.Dal.List(-1, -1, null, null);
            foreach (DataRow dr in dt.Rows)
            {
                string picture = dr["P1989_6_104"].ToString();
                // Pictures stored as empty values or as anything not starting with '/' are
                // skipped, as are paths whose file is missing on disk.
                if (picture.StartsWith("/") && File.Exists(Manager.MapPath(picture)))
                {
                    string thumbnail = dr["P1989_6_105"].ToString();
                    if (thumbnail.StartsWith("/"))
                    {
                        // P1989_6_96 is read as the integer inner ID that Dal.Modify takes; the
                        // cast requires an Int32 column value.
                        int id = (int)dr["P1989_6_96"];

                        //Create thumbnail file's name
                        if (!thumbnail.StartsWith(thumbnailFolder + id))
                        {
                            // The new name is the folder, the record ID, an underscore, the
                            // current time as yyyyMMddHHmmss and the picture's extension, e.g.
                            // '/thumbs/7_<timestamp>.jpg' for record 7 with a .jpg picture. The
                            // path is saved to the record before the file is created.
                            thumbnail = thumbnailFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(picture);
                            temp.Clear();
                            temp["P1989_6_105"] = thumbnail;
                            this.Dal.Modify(id, temp);
                        }

                        // using disposes both the source image and the thumbnail after each row,
                        // releasing the picture file before the next row is read.
                        using (Image image = Image.FromFile(Manager.MapPath(picture)))
                        {
                            ImageFormat format = image.RawFormat;
                            Image.GetThumbnailImageAbort call = new Image.GetThumbnailImageAbort(this.ThumbnailCallback);
                            using (Image result = image.GetThumbnailImage(maxWidth, maxHeight, call, IntPtr.Zero))
                            {
                                result.Save(Manager.MapPath(thumbnail), format);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Casts base.DalBase to the album data interface on every access; this cast gives the
        /// methods above their album-specific Dal calls.
        /// </summary>
        private QuanoRen.VideoModule.Dal.IAlbum Dal
        {
            get
            {
                return (QuanoRen.VideoModule.Dal.IAlbum)base.DalBase;
            }
        }

        #endregion

        /// <summary>
        /// Manages link rows between an album and a person. Add parses the album and person keys to
        /// Guid, Delete works either by inner ID or by the album and person Guid pair, and Modify
        /// is not supported. No SmartUpdate runs for these rows.
        /// </summary>
        public class Person : DbObjectBase, QuanoRen.VideoModule.Album.IPerson
        {
            public Person(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            { }

            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                string operation = context.Request.QueryString["Operation"];
                // Add stores AlbumID and PersonID from the form even when they are null; Add then
                // throws NullReferenceException when it calls ToString on a missing one.
                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["P1989_8_89"] = context.Request.Form["AlbumID"];
                    item["P1989_8_90"] = context.Request.Form["PersonID"];

                    result = Add(item);
                }
                else if (operation == "Delete")
                {
                    // When an ID list is present, it is split on '|' and each non-empty inner ID
                    // is deleted; when ID is absent, the link is deleted by the AlbumID and
                    // PersonID query values instead.
                    string ids = context.Request.QueryString["ID"];
                    if (ids != null)
                    {
                        string[] item = ids.Split('|');
                        for (int i = 0; i < item.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(item[i]))
                            {
                                Delete(Convert.ToInt32(item[i]));
                            }
                        }
                    }
                    else
                    {
                        // Both Guids must be present and well-formed in the query string; new Guid
                        // throws on null or malformed text.
                        Guid albumID = new Guid(context.Request.QueryString["AlbumID"]);
                        Guid personID = new Guid(context.Request.QueryString["PersonID"]);
                        this.Delete(albumID, personID);
                    }
                }
                else if (operation == "List")
                {
                    // Paging follows the album List: -1 when Page or PageSize is absent.
                    string tmp = null;
                    int page = -1;
                    tmp = context.Request.QueryString["Page"];
                    if (tmp != null)
                    {
                        page = Convert.ToInt32(tmp);
                    }
                    int pageSize = -1;
                    tmp = context.Request.QueryString["PageSize"];
                    if (tmp != null)
                    {
                        pageSize = Convert.ToInt32(tmp);
                    }
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];

                    result = List(page, pageSize, condition, sort);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            #region "Common"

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
                if (CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    ValidateRight("Get", guid);
                }
                return this.Dal.Get(id);
            }

            /// <summary>
            /// A supplied ID key is reparsed from its text, even when it is already a Guid, and a
            /// missing one gets a new Guid. The album and person keys are read without ContainsKey,
            /// so a dictionary lacking either throws KeyNotFoundException.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                //Guid
                if (item.ContainsKey("P1989_8_87")) // ID
                {
                    // Goes through ToString and then new Guid, so both Guid values and GUID text
                    // are accepted; other text throws FormatException.
                    item["P1989_8_87"] = new Guid(item["P1989_8_87"].ToString());
                }
                else
                {
                    item["P1989_8_87"] = Guid.NewGuid();
                }

                if (!(item["P1989_8_89"] is Guid))
                {
                    item["P1989_8_89"] = new Guid(item["P1989_8_89"].ToString());
                }
                if (!(item["P1989_8_90"] is Guid))
                {
                    item["P1989_8_90"] = new Guid(item["P1989_8_90"].ToString());
                }

                this.Dal.Add(item);
                return (Guid)item["P1989_8_87"]; // ID
            }

            /// <summary>
            /// Always throws NotSupportedException; links are added and deleted, not edited in
            /// place.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }
                
                this.Dal.Delete(id);
            }

            /// <summary>
            /// Rights are checked against Guid.Empty because the target link is named by the two
            /// Guids, not by an inner ID.
            /// </summary>
            public void Delete(Guid albumID, Guid personID)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                this.Dal.Delete(albumID, personID);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }
                return this.Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// GetRecordCount, FilterList and GetFilterRecordCount call the Dal with no rights
            /// check.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                return this.Dal.GetRecordCount(condition);
            }


            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return this.Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return this.Dal.GetFilterRecordCount();
            }
            
            /// <summary>
            /// Same cast pattern as the album Dal property, using the person link interface.
            /// </summary>
            private QuanoRen.VideoModule.Dal.Album.IPerson Dal
            {
                get
                {
                    return (QuanoRen.VideoModule.Dal.Album.IPerson)base.DalBase;
                }
            }

            #endregion

        }

        /// <summary>
        /// Mirrors Person for album-tag links: P1989_7_81 is filled from AlbumID, P1989_7_82 from
        /// TagID, and P1989_7_79 holds the row's Guid.
        /// </summary>
        public class Tag : DbObjectBase, QuanoRen.VideoModule.Album.ITag
        {
            public Tag(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            { }

            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    // Missing AlbumID or TagID fields are stored as null, and Add then throws
                    // NullReferenceException when it calls ToString on them.
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["P1989_7_81"] = context.Request.Form["AlbumID"];
                    item["P1989_7_82"] = context.Request.Form["TagID"];

                    result = Add(item);
                }
                else if (operation == "Delete")
                {
                    // The ID list is tried first; without it, the tag link is removed by the
                    // AlbumID and TagID query Guids.
                    string ids = context.Request.QueryString["ID"];
                    if (ids != null)
                    {
                        string[] item = ids.Split('|');
                        for (int i = 0; i < item.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(item[i]))
                            {
                                Delete(Convert.ToInt32(item[i]));
                            }
                        }
                    }
                    else
                    {
                        Guid albumID = new Guid(context.Request.QueryString["AlbumID"]);
                        Guid tagID = new Guid(context.Request.QueryString["TagID"]);
                        this.Delete(albumID, tagID);
                    }
                }
                else if (operation == "List")
                {
                    string tmp = null;
                    int page = -1;
                    tmp = context.Request.QueryString["Page"];
                    if (tmp != null)
                    {
                        page = Convert.ToInt32(tmp);
                    }
                    int pageSize = -1;
                    tmp = context.Request.QueryString["PageSize"];
                    if (tmp != null)
                    {
                        pageSize = Convert.ToInt32(tmp);
                    }
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];

                    result = List(page, pageSize, condition, sort);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
                
                return result;
            }

            #region "Common"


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
                if (CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    ValidateRight("Get", guid);
                }
                return this.Dal.Get(id);
            }

            /// <summary>
            /// Same ID handling as Person.Add: a supplied P1989_7_79 is reparsed from text, a
            /// missing one becomes a new Guid, and both link keys are converted to Guid unless they
            /// already are one.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                //Guid
                if (item.ContainsKey("P1989_7_79")) // ID
                {
                    item["P1989_7_79"] = new Guid(item["P1989_7_79"].ToString());
                }
                else
                {
                    item["P1989_7_79"] = Guid.NewGuid();
                }

                if (!(item["P1989_7_81"] is Guid))
                {
                    item["P1989_7_81"] = new Guid(item["P1989_7_81"].ToString());
                }
                if (!(item["P1989_7_82"] is Guid))
                {
                    item["P1989_7_82"] = new Guid(item["P1989_7_82"].ToString());
                }

                this.Dal.Add(item);
                return (Guid)item["P1989_7_79"]; // ID
            }

            /// <summary>
            /// Always throws NotSupportedException, as in Person.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }
                
                this.Dal.Delete(id);
            }

            /// <summary>
            /// Checked against Guid.Empty, like Person's pair delete, since no inner ID names the
            /// link.
            /// </summary>
            public void Delete(Guid albumID, Guid tagID)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                this.Dal.Delete(albumID, tagID);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }
                return this.Dal.List(page, pageSize, condition, sort);
            }

            public int GetRecordCount(string condition)
            {
                return this.Dal.GetRecordCount(condition);
            }


            /// <summary>
            /// FilterList and GetFilterRecordCount take no condition and call the Dal with no
            /// rights check.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return this.Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return this.Dal.GetFilterRecordCount();
            }
            
            /// <summary>
            /// Casts base.DalBase to the tag link interface on each access.
            /// </summary>
            private QuanoRen.VideoModule.Dal.Album.ITag Dal
            {
                get
                {
                    return (QuanoRen.VideoModule.Dal.Album.ITag)base.DalBase;
                }
            }

            #endregion
        }
    }
}
