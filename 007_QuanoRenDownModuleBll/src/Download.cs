/*
 * Handles HTTP requests for download records and for their child URL, platform-link and tag-link
 * records. Each class reads "Operation" from the query string in ExecuteService, copies form or
 * query values into a dictionary of column keys, and calls its own Add, Modify, Delete, flag or
 * counter methods. Those methods check rights when CheckRight is set, turn empty text into DBNull
 * and GUID text into Guid, stamp the current user and times, and hand the dictionary to the data
 * layer through the Dal property. After most writes to a download or URL, a private SmartUpdate
 * re-reads the record and calls the six-argument SmartUpdate for its own page and for related
 * pages. Uploads run in two passes: the first picks a target path under a configured folder, and
 * the second removes the replaced file, may watermark or thumbnail the image, and stores the new
 * path.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using QuanoRen.DownModule.Dal;
using QuanoRen.DownModule.Download;

namespace QuanoRen.DownModule.Bll
{
    /// <summary>
    /// Business object for download records. It inherits the instance ID, language, rights flag,
    /// Manager and DalBase from DbObjectBase, and reaches the data layer only through the private
    /// Dal property. Most public writes check a named right first and end with SmartUpdate on the
    /// affected record. Counter reads and increments skip both of those steps.
    /// </summary>
    public class Download : DbObjectBase, IDownload
    {
        #region Constructors
        /// <summary>
        /// Passes all four arguments unchanged to DbObjectBase. The class declares no fields of its
        /// own, so everything it later reads (InstanceID, Lang, CheckRight, Manager, DalBase) comes
        /// from the base.
        /// </summary>
        public Download(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) { }
        #endregion

        #region Service

        /// <summary>
        /// Dispatches one request by its Operation query value. Record data for Add and Modify
        /// comes from the form body, while IDs, paging, From/To and filter values come from the
        /// query string. Add returns a Guid, List returns a DataTable, and the counter getters and
        /// GetInnerIDFromGuid return ints. Every other operation returns null. An Operation that
        /// matches no branch, including a missing one, ends in the final exception.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            // Stays null for operations that only change data, so callers receive null for those.
            object result = null;
            // Matched with ==, so the comparison is exact and case-sensitive: "add" or "Add "
            // falls through to the exception at the end.
            string operation = context.Request.QueryString["Operation"];

            #region Download

            if (operation == "Add")
            {
                // A form field is copied only when the request carries it. Form[...] yields null
                // for an absent field, so that key never reaches Add. A field sent empty is kept
                // as an empty string, and Add later turns it into DBNull.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string strVal = null;
                
                // Keys built with + Lang get the current Lang text appended to the base key. With
                // a Lang of "en", for example, Name lands under "P1894_1_20en". Keys without the
                // suffix are the same whatever Lang is.
                strVal = context.Request.Form["Name"];
                if (strVal != null)
                    item["P1894_1_20" + Lang] = strVal;

                strVal = context.Request.Form["Style"];
                if (strVal != null)
                    item["P1894_1_164"] = strVal;
                
                // The category group carries the category ID, the name under the Lang suffix, and
                // four page values: generate 165, template 166, page ID 167 and extension 168.
                // SmartUpdate later passes 167, 168, 165 and 166, in that order, to refresh the
                // category page.
                strVal = context.Request.Form["CategoryID"];
                if (strVal != null)
                    item["P1894_1_19"] = strVal;
                
                strVal = context.Request.Form["CategoryName"];
                if (strVal != null)
                    item["P1894_1_43" + Lang] = strVal;

                strVal = context.Request.Form["CategoryPageGenerate"];
                if (strVal != null)
                    item["P1894_1_165"] = strVal;
                
                strVal = context.Request.Form["CategoryPageTemplate"];
                if (strVal != null)
                    item["P1894_1_166"] = strVal;
                
                strVal = context.Request.Form["CategoryPageID"];
                if (strVal != null)
                    item["P1894_1_167"] = strVal;
                
                strVal = context.Request.Form["CategoryPageExtension"];
                if (strVal != null)
                    item["P1894_1_168"] = strVal;
                
                // The special, license, type and language groups below use the same layout as the
                // category group (ID, name with Lang suffix, generate, template, page ID,
                // extension), each with its own key numbers.
                strVal = context.Request.Form["SpecialID"];
                if (strVal != null)
                    item["P1894_1_181"] = strVal;
                
                strVal = context.Request.Form["SpecialName"];
                if (strVal != null)
                    item["P1894_1_182" + Lang] = strVal;

                strVal = context.Request.Form["SpecialPageGenerate"];
                if (strVal != null)
                    item["P1894_1_183"] = strVal;
                
                strVal = context.Request.Form["SpecialPageTemplate"];
                if (strVal != null)
                    item["P1894_1_184"] = strVal;
                
                strVal = context.Request.Form["SpecialPageID"];
                if (strVal != null)
                    item["P1894_1_185"] = strVal;
                
                strVal = context.Request.Form["SpecialPageExtension"];
                if (strVal != null)
                    item["P1894_1_186"] = strVal;
                
                strVal = context.Request.Form["Version"];
                if (strVal != null)
                    item["P1894_1_21"] = strVal;
                
                // Size (P1894_1_22) is not among the keys Add normalises, so an empty Size reaches
                // Dal.Add as an empty string rather than DBNull.
                strVal = context.Request.Form["Size"];
                if (strVal != null)
                    item["P1894_1_22"] = strVal;
                
                strVal = context.Request.Form["LicenseID"];
                if (strVal != null)
                    item["P1894_1_23"] = strVal;
                
                strVal = context.Request.Form["LicenseName"];
                if (strVal != null)
                    item["P1894_1_45" + Lang] = strVal;

                strVal = context.Request.Form["LicensePageGenerate"];
                if (strVal != null)
                    item["P1894_1_169"] = strVal;
                
                strVal = context.Request.Form["LicensePageTemplate"];
                if (strVal != null)
                    item["P1894_1_170"] = strVal;
                
                strVal = context.Request.Form["LicensePageID"];
                if (strVal != null)
                    item["P1894_1_171"] = strVal;
                
                strVal = context.Request.Form["LicensePageExtension"];
                if (strVal != null)
                    item["P1894_1_172"] = strVal;
                
                strVal = context.Request.Form["TypeID"];
                if (strVal != null)
                    item["P1894_1_24"] = strVal;
                
                strVal = context.Request.Form["TypeName"];
                if (strVal != null)
                    item["P1894_1_60" + Lang] = strVal;

                strVal = context.Request.Form["TypePageGenerate"];
                if (strVal != null)
                    item["P1894_1_173"] = strVal;
                
                strVal = context.Request.Form["TypePageTemplate"];
                if (strVal != null)
                    item["P1894_1_174"] = strVal;
                
                strVal = context.Request.Form["TypePageID"];
                if (strVal != null)
                    item["P1894_1_175"] = strVal;
                
                strVal = context.Request.Form["TypePageExtension"];
                if (strVal != null)
                    item["P1894_1_176"] = strVal;
                
                strVal = context.Request.Form["LanguageID"];
                if (strVal != null)
                    item["P1894_1_25"] = strVal;
                
                strVal = context.Request.Form["LanguageName"];
                if (strVal != null)
                    item["P1894_1_62" + Lang] = strVal;

                strVal = context.Request.Form["LanguagePageGenerate"];
                if (strVal != null)
                    item["P1894_1_177"] = strVal;
                
                strVal = context.Request.Form["LanguagePageTemplate"];
                if (strVal != null)
                    item["P1894_1_178"] = strVal;
                
                strVal = context.Request.Form["LanguagePageID"];
                if (strVal != null)
                    item["P1894_1_179"] = strVal;
                
                strVal = context.Request.Form["LanguagePageExtension"];
                if (strVal != null)
                    item["P1894_1_180"] = strVal;
                
                // Developer, Introduction, Description, MetaKeywords and MetaDescription take the
                // Lang suffix like Name. Website, Demo, QQ, Email and Phone do not.
                strVal = context.Request.Form["Developer"];
                if (strVal != null)
                    item["P1894_1_26" + Lang] = strVal;

                strVal = context.Request.Form["Website"];
                if (strVal != null)
                    item["P1894_1_27"] = strVal;
                
                strVal = context.Request.Form["Demo"];
                if (strVal != null)
                    item["P1894_1_28"] = strVal;
                
                strVal = context.Request.Form["QQ"];
                if (strVal != null)
                    item["P1894_1_29"] = strVal;
                
                strVal = context.Request.Form["Email"];
                if (strVal != null)
                    item["P1894_1_30"] = strVal;
                
                strVal = context.Request.Form["Phone"];
                if (strVal != null)
                    item["P1894_1_31"] = strVal;
                
                strVal = context.Request.Form["Introduction"];
                if (strVal != null)
                    item["P1894_1_32" + Lang] = strVal;

                strVal = context.Request.Form["Description"];
                if (strVal != null)
                    item["P1894_1_33" + Lang] = strVal;

                // Picture and Thumbnail arrive as path text. Delete and the upload handlers later
                // remove the files these keys name, but only when the path lies inside the
                // matching configured upload folder.
                strVal = context.Request.Form["Picture"];
                if (strVal != null)
                    item["P1894_1_34"] = strVal;
                
                strVal = context.Request.Form["Thumbnail"];
                if (strVal != null)
                    item["P1894_1_35"] = strVal;
                
                strVal = context.Request.Form["MetaKeywords"];
                if (strVal != null)
                    item["P1894_1_40" + Lang] = strVal;

                strVal = context.Request.Form["MetaDescription"];
                if (strVal != null)
                    item["P1894_1_41" + Lang] = strVal;

                // Counters are passed on as the form's raw text. Add neither converts nor
                // normalises them, so they reach Dal.Add as strings.
                strVal = context.Request.Form["DownCount"];
                if (strVal != null)
                    item["P1894_1_46"] = strVal;
                
                strVal = context.Request.Form["HitCount"];
                if (strVal != null)
                    item["P1894_1_47"] = strVal;
                
                strVal = context.Request.Form["Up"];
                if (strVal != null)
                    item["P1894_1_50"] = strVal;
                
                strVal = context.Request.Form["Down"];
                if (strVal != null)
                    item["P1894_1_51"] = strVal;
                
                strVal = context.Request.Form["Error"];
                if (strVal != null)
                    item["P1894_1_52"] = strVal;
                
                // These four flags fill the same columns (56, 57, 53, 54) that Recommend, Hold,
                // Check and Recycle later set one at a time.
                strVal = context.Request.Form["IsRecommended"];
                if (strVal != null)
                    item["P1894_1_56"] = strVal;
                
                strVal = context.Request.Form["IsHeld"];
                if (strVal != null)
                    item["P1894_1_57"] = strVal;
                
                strVal = context.Request.Form["IsChecked"];
                if (strVal != null)
                    item["P1894_1_53"] = strVal;
                
                strVal = context.Request.Form["IsDeleted"];
                if (strVal != null)
                    item["P1894_1_54"] = strVal;
                
                // PlatformNames and the four platform page fields each hold several entries in one
                // string. SmartUpdate splits the page fields on '|' and pairs them by position, so
                // entries must keep the same order in all four.
                strVal = context.Request.Form["PlatformNames"];
                if (strVal != null)
                    item["P1894_1_64" + Lang] = strVal;

                strVal = context.Request.Form["PlatformPageGenerates"];
                if (strVal != null)
                    item["P1894_1_187"] = strVal;
                
                strVal = context.Request.Form["PlatformPageTemplates"];
                if (strVal != null)
                    item["P1894_1_188"] = strVal;
                
                strVal = context.Request.Form["PlatformPageIDs"];
                if (strVal != null)
                    item["P1894_1_189"] = strVal;
                
                strVal = context.Request.Form["PlatformPageExtensions"];
                if (strVal != null)
                    item["P1894_1_190"] = strVal;
                
                // Tag fields use the same '|'-joined, position-paired layout as the platform
                // fields.
                strVal = context.Request.Form["TagNames"];
                if (strVal != null)
                    item["P1894_1_68" + Lang] = strVal;

                strVal = context.Request.Form["TagPageGenerates"];
                if (strVal != null)
                    item["P1894_1_191"] = strVal;
                
                strVal = context.Request.Form["TagPageTemplates"];
                if (strVal != null)
                    item["P1894_1_192"] = strVal;
                
                strVal = context.Request.Form["TagPageIDs"];
                if (strVal != null)
                    item["P1894_1_193"] = strVal;
                
                strVal = context.Request.Form["TagPageExtensions"];
                if (strVal != null)
                    item["P1894_1_194"] = strVal;
                
                // These five are the download's own page fields. SmartUpdate passes 161, 162, 159
                // and 160 for the download page, while PageUrl (163) is stored but not read there.
                strVal = context.Request.Form["PageGenerate"];
                if (strVal != null)
                    item["P1894_1_159"] = strVal;
                
                strVal = context.Request.Form["PageTemplate"];
                if (strVal != null)
                    item["P1894_1_160"] = strVal;
                
                strVal = context.Request.Form["PageID"];
                if (strVal != null)
                    item["P1894_1_161"] = strVal;
                
                strVal = context.Request.Form["PageExtension"];
                if (strVal != null)
                    item["P1894_1_162"] = strVal;
                
                strVal = context.Request.Form["PageUrl"];
                if (strVal != null)
                    item["P1894_1_163"] = strVal;
                
                // CreateTime is optional. When it is absent or empty, Add stamps the current time;
                // when it is present, it must convert with Convert.ToDateTime or Add throws.
                strVal = context.Request.Form["CreateTime"];
                if (strVal != null)
                    item["P1894_1_37"] = strVal;

                // Add fills in the record Guid if needed and returns it, and that Guid becomes the
                // service result.
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID value (null) into 0 instead of throwing, but
                // it throws FormatException on non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Only fields present in the form become changes, so this is a partial update. A
                // form that sends just Name changes that one key, plus the user keys Modify adds
                // when Manager.User is set.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string strVal = null;
                
                strVal = context.Request.Form["Name"];
                if (strVal != null)
                    changes["P1894_1_20" + Lang] = strVal;

                strVal = context.Request.Form["Style"];
                if (strVal != null)
                    changes["P1894_1_164"] = strVal;
                
                strVal = context.Request.Form["CategoryID"];
                if (strVal != null)
                    changes["P1894_1_19"] = strVal;
                
                strVal = context.Request.Form["CategoryName"];
                if (strVal != null)
                    changes["P1894_1_43" + Lang] = strVal;

                strVal = context.Request.Form["CategoryPageGenerate"];
                if (strVal != null)
                    changes["P1894_1_165"] = strVal;
                
                strVal = context.Request.Form["CategoryPageTemplate"];
                if (strVal != null)
                    changes["P1894_1_166"] = strVal;
                
                strVal = context.Request.Form["CategoryPageID"];
                if (strVal != null)
                    changes["P1894_1_167"] = strVal;
                
                strVal = context.Request.Form["CategoryPageExtension"];
                if (strVal != null)
                    changes["P1894_1_168"] = strVal;
                
                strVal = context.Request.Form["SpecialID"];
                if (strVal != null)
                    changes["P1894_1_181"] = strVal;
                
                strVal = context.Request.Form["SpecialName"];
                if (strVal != null)
                    changes["P1894_1_182" + Lang] = strVal;

                strVal = context.Request.Form["SpecialPageGenerate"];
                if (strVal != null)
                    changes["P1894_1_183"] = strVal;
                
                strVal = context.Request.Form["SpecialPageTemplate"];
                if (strVal != null)
                    changes["P1894_1_184"] = strVal;
                
                strVal = context.Request.Form["SpecialPageID"];
                if (strVal != null)
                    changes["P1894_1_185"] = strVal;
                
                strVal = context.Request.Form["SpecialPageExtension"];
                if (strVal != null)
                    changes["P1894_1_186"] = strVal;
                
                strVal = context.Request.Form["Version"];
                if (strVal != null)
                    changes["P1894_1_21"] = strVal;
                
                strVal = context.Request.Form["Size"];
                if (strVal != null)
                    changes["P1894_1_22"] = strVal;
                
                strVal = context.Request.Form["LicenseID"];
                if (strVal != null)
                    changes["P1894_1_23"] = strVal;
                
                strVal = context.Request.Form["LicenseName"];
                if (strVal != null)
                    changes["P1894_1_45" + Lang] = strVal;

                strVal = context.Request.Form["LicensePageGenerate"];
                if (strVal != null)
                    changes["P1894_1_169"] = strVal;
                
                strVal = context.Request.Form["LicensePageTemplate"];
                if (strVal != null)
                    changes["P1894_1_170"] = strVal;
                
                strVal = context.Request.Form["LicensePageID"];
                if (strVal != null)
                    changes["P1894_1_171"] = strVal;
                
                strVal = context.Request.Form["LicensePageExtension"];
                if (strVal != null)
                    changes["P1894_1_172"] = strVal;
                
                strVal = context.Request.Form["TypeID"];
                if (strVal != null)
                    changes["P1894_1_24"] = strVal;
                
                strVal = context.Request.Form["TypeName"];
                if (strVal != null)
                    changes["P1894_1_60" + Lang] = strVal;

                strVal = context.Request.Form["TypePageGenerate"];
                if (strVal != null)
                    changes["P1894_1_173"] = strVal;
                
                strVal = context.Request.Form["TypePageTemplate"];
                if (strVal != null)
                    changes["P1894_1_174"] = strVal;
                
                strVal = context.Request.Form["TypePageID"];
                if (strVal != null)
                    changes["P1894_1_175"] = strVal;
                
                strVal = context.Request.Form["TypePageExtension"];
                if (strVal != null)
                    changes["P1894_1_176"] = strVal;
                
                strVal = context.Request.Form["LanguageID"];
                if (strVal != null)
                    changes["P1894_1_25"] = strVal;
                
                strVal = context.Request.Form["LanguageName"];
                if (strVal != null)
                    changes["P1894_1_62" + Lang] = strVal;

                strVal = context.Request.Form["LanguagePageGenerate"];
                if (strVal != null)
                    changes["P1894_1_177"] = strVal;
                
                strVal = context.Request.Form["LanguagePageTemplate"];
                if (strVal != null)
                    changes["P1894_1_178"] = strVal;
                
                strVal = context.Request.Form["LanguagePageID"];
                if (strVal != null)
                    changes["P1894_1_179"] = strVal;
                
                strVal = context.Request.Form["LanguagePageExtension"];
                if (strVal != null)
                    changes["P1894_1_180"] = strVal;
                
                strVal = context.Request.Form["Developer"];
                if (strVal != null)
                    changes["P1894_1_26" + Lang] = strVal;

                strVal = context.Request.Form["Website"];
                if (strVal != null)
                    changes["P1894_1_27"] = strVal;
                
                strVal = context.Request.Form["Demo"];
                if (strVal != null)
                    changes["P1894_1_28"] = strVal;
                
                strVal = context.Request.Form["QQ"];
                if (strVal != null)
                    changes["P1894_1_29"] = strVal;
                
                strVal = context.Request.Form["Email"];
                if (strVal != null)
                    changes["P1894_1_30"] = strVal;
                
                strVal = context.Request.Form["Phone"];
                if (strVal != null)
                    changes["P1894_1_31"] = strVal;
                
                strVal = context.Request.Form["Introduction"];
                if (strVal != null)
                    changes["P1894_1_32" + Lang] = strVal;

                strVal = context.Request.Form["Description"];
                if (strVal != null)
                    changes["P1894_1_33" + Lang] = strVal;

                strVal = context.Request.Form["Picture"];
                if (strVal != null)
                    changes["P1894_1_34"] = strVal;
                
                strVal = context.Request.Form["Thumbnail"];
                if (strVal != null)
                    changes["P1894_1_35"] = strVal;
                
                strVal = context.Request.Form["MetaKeywords"];
                if (strVal != null)
                    changes["P1894_1_40" + Lang] = strVal;

                strVal = context.Request.Form["MetaDescription"];
                if (strVal != null)
                    changes["P1894_1_41" + Lang] = strVal;

                strVal = context.Request.Form["DownCount"];
                if (strVal != null)
                    changes["P1894_1_46"] = strVal;
                
                strVal = context.Request.Form["HitCount"];
                if (strVal != null)
                    changes["P1894_1_47"] = strVal;
                
                strVal = context.Request.Form["Up"];
                if (strVal != null)
                    changes["P1894_1_50"] = strVal;
                
                strVal = context.Request.Form["Down"];
                if (strVal != null)
                    changes["P1894_1_51"] = strVal;
                
                strVal = context.Request.Form["Error"];
                if (strVal != null)
                    changes["P1894_1_52"] = strVal;
                
                strVal = context.Request.Form["IsRecommended"];
                if (strVal != null)
                    changes["P1894_1_56"] = strVal;
                
                strVal = context.Request.Form["IsHeld"];
                if (strVal != null)
                    changes["P1894_1_57"] = strVal;
                
                strVal = context.Request.Form["IsChecked"];
                if (strVal != null)
                    changes["P1894_1_53"] = strVal;
                
                strVal = context.Request.Form["IsDeleted"];
                if (strVal != null)
                    changes["P1894_1_54"] = strVal;
                
                // The '|'-joined platform and tag strings are replaced whole. Sending
                // PlatformPageIDs replaces the entire list, not a single entry.
                strVal = context.Request.Form["PlatformNames"];
                if (strVal != null)
                    changes["P1894_1_64" + Lang] = strVal;

                strVal = context.Request.Form["PlatformPageGenerates"];
                if (strVal != null)
                    changes["P1894_1_187"] = strVal;
                
                strVal = context.Request.Form["PlatformPageTemplates"];
                if (strVal != null)
                    changes["P1894_1_188"] = strVal;
                
                strVal = context.Request.Form["PlatformPageIDs"];
                if (strVal != null)
                    changes["P1894_1_189"] = strVal;
                
                strVal = context.Request.Form["PlatformPageExtensions"];
                if (strVal != null)
                    changes["P1894_1_190"] = strVal;
                
                strVal = context.Request.Form["TagNames"];
                if (strVal != null)
                    changes["P1894_1_68" + Lang] = strVal;

                strVal = context.Request.Form["TagPageGenerates"];
                if (strVal != null)
                    changes["P1894_1_191"] = strVal;
                
                strVal = context.Request.Form["TagPageTemplates"];
                if (strVal != null)
                    changes["P1894_1_192"] = strVal;
                
                strVal = context.Request.Form["TagPageIDs"];
                if (strVal != null)
                    changes["P1894_1_193"] = strVal;
                
                strVal = context.Request.Form["TagPageExtensions"];
                if (strVal != null)
                    changes["P1894_1_194"] = strVal;
                
                strVal = context.Request.Form["PageGenerate"];
                if (strVal != null)
                    changes["P1894_1_159"] = strVal;
                
                strVal = context.Request.Form["PageTemplate"];
                if (strVal != null)
                    changes["P1894_1_160"] = strVal;
                
                strVal = context.Request.Form["PageID"];
                if (strVal != null)
                    changes["P1894_1_161"] = strVal;
                
                strVal = context.Request.Form["PageExtension"];
                if (strVal != null)
                    changes["P1894_1_162"] = strVal;
                
                strVal = context.Request.Form["PageUrl"];
                if (strVal != null)
                    changes["P1894_1_163"] = strVal;
                
                // Add always stamps P1894_1_39 with the current time, but this branch sets it only
                // when the form sends UpdateTime. No CreateTime field is read here.
                strVal = context.Request.Form["UpdateTime"];
                if (strVal != null)
                    changes["P1894_1_39"] = strVal;
                
                // Modify returns nothing, so result stays null for this operation.
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID holds one or more inner IDs separated by '|', and empty pieces are skipped:
                // "3||5|" deletes 3 and then 5. A missing ID makes Split run on null and throw
                // NullReferenceException.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        // Every piece after the first ends the Dal's current work and begins new
                        // work with the same instance, language and rights flag, so each later
                        // deletion runs in fresh work. The test is on the index, not on how many
                        // records were deleted. For "|5", the first piece is empty, yet 5 sits at
                        // index 1 and still triggers the restart.
                        if (i > 0)
                        {
                            Dal.EndWork();
                            Dal.BeginWork(InstanceID, Lang, CheckRight, String.Empty);
                        }
                        Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Recycle")
            {
                // Recycle and the other bulk flag operations below take the same '|'-separated
                // list and skip empty pieces. Unlike Delete, they do not restart the Dal's work
                // between items.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                        Recycle(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "Recover")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                        Recover(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "Check")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                        Check(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "UnCheck")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                        UnCheck(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "Recommend")
            {
                // Each ID gets its own call, so an exception on one ID stops the loop there. IDs
                // earlier in the list have already been passed to their method.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                        Recommend(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "UnRecommend")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                        UnRecommend(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "Hold")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                        Hold(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "UnHold")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                        UnHold(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "MoveRecommend")
            {
                // From and To are converted to ints, and a missing value becomes 0. Only From is
                // refreshed afterwards, inside MoveRecommend.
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
                // Page and PageSize stay -1 when absent and reach List unchanged. Delete and
                // CreateAllThumbnail pass the same -1, -1 pair when they list records.
                string strVal = null;
                int page = -1;
                strVal = context.Request.QueryString["Page"];
                if (strVal != null)
                    page = Convert.ToInt32(strVal);

                int pageSize = -1;
                strVal = context.Request.QueryString["PageSize"];
                if (strVal != null)
                    pageSize = Convert.ToInt32(strVal);

                // Condition and Sort go to the data layer as given and may be null.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementHitCount")
            {
                // The counter operations below take one inner ID. The Increment and Get methods
                // call the Dal directly, so they make no rights check.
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
            else if (operation == "GetDownCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetDownCount(id);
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
                // Returns at once instead of setting result. The effect is the same, because only
                // "return result" follows the if-chain.
                return GetDown(id);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // This ID is Guid text, not an inner int. Malformed text makes the Guid
                // constructor throw.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            #endregion

            #region Custom
            else if (operation == "Replace")
            {
                // Replace reads its three values from the form body rather than the query string
                // and passes them on unchanged.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];
                Replace(property, from, to);
            }
            else if (operation == "CreateAllThumbnail")
            {
                // Regenerates thumbnails for all records and takes nothing from the request.
                CreateAllThumbnail();
            }
            #endregion

            else
            {
                // Reached by any unmatched or missing Operation. The fixed text lang_header_param
                // is all the exception carries.
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// Upload entry point, chosen by Operation like ExecuteService but reading the request from
        /// HttpContext.Current. uploadFile is passed by reference so a handler can replace the
        /// client's file name with the server path to save under. The isLast branch of each handler
        /// reads or records the file at that path, so the file must already be written there by the
        /// time isLast is true.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            HttpRequest request = HttpContext.Current.Request;
            string operation = request.QueryString["Operation"];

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

        #region SmartUpdate
        /// <summary>
        /// Re-reads the download and calls the six-argument SmartUpdate for its own page, passing
        /// page ID, extension, generate and template, then justObject. Callers pass either an inner
        /// int or the record Guid, and both go straight to Dal.Get. When justObject is false, the
        /// method also refreshes the category and its ancestors, then the special, license, type
        /// and language pages, then every platform and tag entry.
        /// </summary>
        private void SmartUpdate(object id, bool justObject)
        {
            // Turns off the Dal's rights check before the read, so the refresh runs even for a
            // user who may not call Get. The flag is left false after this method returns.
            Dal.CheckRight = false;
            Dictionary<string, object> item = Dal.Get(id);

            // The argument order is page ID (161), extension (162), generate (159), template
            // (160). Each related-page call below keeps that order with its own keys.
            SmartUpdate("Download", item["P1894_1_161"], item["P1894_1_162"],
                item["P1894_1_159"], item["P1894_1_160"], justObject);

            if (!justObject)
            {
                // A related page is refreshed only when its page ID is not DBNull. Add and Modify
                // turn an empty page ID into DBNull, so a relation without a page ID is skipped
                // here.
                if (!Convert.IsDBNull(item["P1894_1_167"]))
                {
                    SmartUpdate("Category", item["P1894_1_167"], item["P1894_1_168"],
                        item["P1894_1_165"], item["P1894_1_166"], false);

                    // The Category object is created with false in the position where Delete
                    // passes CheckRight, and it is disposed when the parent walk ends.
                    using (ICategory categoryObject = (ICategory)Manager.CreateObject(
                        "Category", InstanceID, Lang, false))
                    {
                        // Looks up the category record by the value stored in P1894_1_167, the
                        // same value passed as the page ID just above.
                        Dictionary<string, object> category = categoryObject.Get(item["P1894_1_167"]);
                        // Climbs the parent chain: P1894_2_89 holds the parent key, and Guid.Empty
                        // marks the top. For a chain A → B → top, A's page is refreshed by the
                        // call above, then B is fetched and refreshed here. The loop stops once
                        // B's P1894_2_89 equals Guid.Empty.
                        while (!Object.Equals(category["P1894_2_89"], Guid.Empty))
                        {
                            category = categoryObject.Get(category["P1894_2_89"]);
                            // A category's page values sit under P1894_2_197, 198, 195 and 196.
                            // They are passed in the same positions as the download's page ID,
                            // extension, generate and template.
                            SmartUpdate("Category", category["P1894_2_197"], category["P1894_2_198"],
                                category["P1894_2_195"], category["P1894_2_196"], false);
                        }
                    }
                }

                // Special, license, type and language each have one related page, refreshed with
                // no parent walk.
                if (!Convert.IsDBNull(item["P1894_1_185"]))
                {
                    SmartUpdate("Special", item["P1894_1_185"], item["P1894_1_186"],
                        item["P1894_1_183"], item["P1894_1_184"], false);
                }

                if (!Convert.IsDBNull(item["P1894_1_171"]))
                {
                    SmartUpdate("License", item["P1894_1_171"], item["P1894_1_172"],
                        item["P1894_1_169"], item["P1894_1_170"], false);
                }

                if (!Convert.IsDBNull(item["P1894_1_175"]))
                {
                    SmartUpdate("Type", item["P1894_1_175"], item["P1894_1_176"],
                        item["P1894_1_173"], item["P1894_1_174"], false);
                }

                if (!Convert.IsDBNull(item["P1894_1_179"]))
                {
                    SmartUpdate("Language", item["P1894_1_179"], item["P1894_1_180"],
                        item["P1894_1_177"], item["P1894_1_178"], false);
                }

                // DBNull.ToString() returns an empty string, so a DBNull or empty platform ID list
                // skips this whole block.
                if (item["P1894_1_189"].ToString().Length > 0)
                {
                    // The four platform columns are split into parallel arrays and matched by
                    // index. If the IDs are "a|b" but the extensions only "html", entry a gets
                    // "html" and b gets "", because index 1 is past the shorter array. Shorter
                    // lists therefore never throw here.
                    string[] ids = item["P1894_1_189"].ToString().Split('|');
                    string[] properties = item["P1894_1_190"].ToString().Split('|');
                    string[] folders = item["P1894_1_187"].ToString().Split('|');
                    string[] fileTemplates = item["P1894_1_188"].ToString().Split('|');

                    for (int i = 0; i < ids.Length; i++)
                    {
                        // An empty ID piece, as in "a||b" or after a trailing '|', is skipped. The
                        // index still advances, so the other arrays stay aligned with ID
                        // positions.
                        if (ids[i] != "")
                        {
                            SmartUpdate("Platform", ids[i], i < properties.Length ? properties[i] : "", i < folders.Length ? folders[i] : "",
                                i < fileTemplates.Length ? fileTemplates[i] : "", false);
                        }
                    }
                }

                // Tags follow the same index-matched layout as platforms, with keys 193 (IDs),
                // 194, 191 and 192.
                if (item["P1894_1_193"].ToString().Length > 0)
                {
                    string[] ids = item["P1894_1_193"].ToString().Split('|');
                    string[] properties = item["P1894_1_194"].ToString().Split('|');
                    string[] folders = item["P1894_1_191"].ToString().Split('|');
                    string[] fileTemplates = item["P1894_1_192"].ToString().Split('|');

                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (ids[i] != "")
                        {
                            SmartUpdate("Tag", ids[i], i < properties.Length ? properties[i] : "", i < folders.Length ? folders[i] : "",
                                i < fileTemplates.Length ? fileTemplates[i] : "", false);
                        }
                    }
                }
            }

            // A closing call with every argument null follows the per-page calls. It runs once per
            // SmartUpdate, whatever justObject is.
            SmartUpdate(null, null, null, null, null, null);
        }
        #endregion

        #region Overrided

        /// <summary>
        /// Maps a record Guid to its inner int ID through the Dal, with no rights check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Maps an inner ID back to the record Guid, again with no rights check. Get, Modify and
        /// the flag methods use the Dal's version of this to feed ValidateRight.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// When CheckRight is set, id is first turned into its Guid because ValidateRight takes a
        /// Guid, and the "Get" right is checked for that record. The record comes back from Dal.Get
        /// as a dictionary of column keys.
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
        /// Normalises the caller's dictionary in place and inserts it, so the caller's object holds
        /// the final stored values afterwards. The "Add" right is checked with Guid.Empty because
        /// the record has no Guid yet.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // Fills the record Guid (P1894_1_17). A missing or empty value gets Guid.NewGuid(),
            // other non-Guid values are parsed from their text (malformed text throws), and an
            // existing Guid is kept. The final return casts this key, so it must hold a Guid by
            // then.
            if (!item.ContainsKey("P1894_1_17") || item["P1894_1_17"].ToString() == String.Empty)
                item["P1894_1_17"] = Guid.NewGuid();
            else if (!(item["P1894_1_17"] is Guid))
                item["P1894_1_17"] = new Guid(item["P1894_1_17"].ToString());


            // For each text key, an empty string becomes DBNull and any other text is kept. The
            // (string) cast throws InvalidCastException if a caller put a non-string under one of
            // these keys; ExecuteService only ever stores strings.
            if (item.ContainsKey("P1894_1_164"))
            {
                string strVal = (string)item["P1894_1_164"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_164"] = DBNull.Value;
            }
            // The GUID keys (19, 181, 23, 24, 25) are converted, not cast. ToString() accepts
            // either a string or a Guid. Empty text, or text equal to Guid.Empty.ToString(),
            // becomes DBNull; any other text must parse as a Guid or the constructor throws.
            if (item.ContainsKey("P1894_1_19"))
            {
                string guidStr = item["P1894_1_19"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                    item["P1894_1_19"] = DBNull.Value;
                else
                    item["P1894_1_19"] = new Guid(guidStr);
            }
            // The lookup uses the current Lang suffix. A key built with a different suffix is not
            // normalised and passes through as given.
            if (item.ContainsKey("P1894_1_43" + Lang))
            {
                string strVal = (string)item["P1894_1_43" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_43" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_165"))
            {
                string strVal = (string)item["P1894_1_165"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_165"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_166"))
            {
                string strVal = (string)item["P1894_1_166"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_166"] = DBNull.Value;
            }
            // Page ID 167 is checked as text. When it is empty it becomes DBNull, and that DBNull
            // is what makes SmartUpdate skip the category refresh for this record.
            if (item.ContainsKey("P1894_1_167"))
            {
                string strVal = (string)item["P1894_1_167"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_167"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_168"))
            {
                string strVal = (string)item["P1894_1_168"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_168"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_181"))
            {
                string guidStr = item["P1894_1_181"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                    item["P1894_1_181"] = DBNull.Value;
                else
                    item["P1894_1_181"] = new Guid(guidStr);
            }
            if (item.ContainsKey("P1894_1_182" + Lang))
            {
                string strVal = (string)item["P1894_1_182" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_182" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_183"))
            {
                string strVal = (string)item["P1894_1_183"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_183"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_184"))
            {
                string strVal = (string)item["P1894_1_184"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_184"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_185"))
            {
                string strVal = (string)item["P1894_1_185"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_185"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_186"))
            {
                string strVal = (string)item["P1894_1_186"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_186"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_23"))
            {
                string guidStr = item["P1894_1_23"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                    item["P1894_1_23"] = DBNull.Value;
                else
                    item["P1894_1_23"] = new Guid(guidStr);
            }
            if (item.ContainsKey("P1894_1_45" + Lang))
            {
                string strVal = (string)item["P1894_1_45" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_45" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_169"))
            {
                string strVal = (string)item["P1894_1_169"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_169"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_170"))
            {
                string strVal = (string)item["P1894_1_170"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_170"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_171"))
            {
                string strVal = (string)item["P1894_1_171"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_171"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_172"))
            {
                string strVal = (string)item["P1894_1_172"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_172"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_24"))
            {
                string guidStr = item["P1894_1_24"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                    item["P1894_1_24"] = DBNull.Value;
                else
                    item["P1894_1_24"] = new Guid(guidStr);
            }
            if (item.ContainsKey("P1894_1_60" + Lang))
            {
                string strVal = (string)item["P1894_1_60" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_60" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_173"))
            {
                string strVal = (string)item["P1894_1_173"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_173"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_174"))
            {
                string strVal = (string)item["P1894_1_174"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_174"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_175"))
            {
                string strVal = (string)item["P1894_1_175"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_175"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_176"))
            {
                string strVal = (string)item["P1894_1_176"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_176"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_25"))
            {
                string guidStr = item["P1894_1_25"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                    item["P1894_1_25"] = DBNull.Value;
                else
                    item["P1894_1_25"] = new Guid(guidStr);
            }
            if (item.ContainsKey("P1894_1_62" + Lang))
            {
                string strVal = (string)item["P1894_1_62" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_62" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_177"))
            {
                string strVal = (string)item["P1894_1_177"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_177"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_178"))
            {
                string strVal = (string)item["P1894_1_178"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_178"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_179"))
            {
                string strVal = (string)item["P1894_1_179"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_179"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_180"))
            {
                string strVal = (string)item["P1894_1_180"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_180"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_21"))
            {
                string strVal = (string)item["P1894_1_21"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_21"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_26" + Lang))
            {
                string strVal = (string)item["P1894_1_26" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_26" + Lang] = DBNull.Value;
            }
            // The shared contact keys 27 to 31 follow the same empty-to-DBNull rule as the other
            // text keys.
            if (item.ContainsKey("P1894_1_27"))
            {
                string strVal = (string)item["P1894_1_27"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_27"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_28"))
            {
                string strVal = (string)item["P1894_1_28"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_28"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_29"))
            {
                string strVal = (string)item["P1894_1_29"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_29"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_30"))
            {
                string strVal = (string)item["P1894_1_30"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_30"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_31"))
            {
                string strVal = (string)item["P1894_1_31"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_31"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_32" + Lang))
            {
                string strVal = (string)item["P1894_1_32" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_32" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_33" + Lang))
            {
                string strVal = (string)item["P1894_1_33" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_33" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_34"))
            {
                string strVal = (string)item["P1894_1_34"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_34"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_35"))
            {
                string strVal = (string)item["P1894_1_35"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_35"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_40" + Lang))
            {
                string strVal = (string)item["P1894_1_40" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_40" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_41" + Lang))
            {
                string strVal = (string)item["P1894_1_41" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_41" + Lang] = DBNull.Value;
            }
            // The '|'-joined platform and tag strings are normalised as a whole. An empty list
            // becomes DBNull, and SmartUpdate reads DBNull back as "", so both mean no entries.
            if (item.ContainsKey("P1894_1_64" + Lang))
            {
                string strVal = (string)item["P1894_1_64" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_64" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_187"))
            {
                string strVal = (string)item["P1894_1_187"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_187"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_188"))
            {
                string strVal = (string)item["P1894_1_188"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_188"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_189"))
            {
                string strVal = (string)item["P1894_1_189"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_189"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_190"))
            {
                string strVal = (string)item["P1894_1_190"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_190"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_68" + Lang))
            {
                string strVal = (string)item["P1894_1_68" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_68" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_191"))
            {
                string strVal = (string)item["P1894_1_191"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_191"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_192"))
            {
                string strVal = (string)item["P1894_1_192"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_192"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_193"))
            {
                string strVal = (string)item["P1894_1_193"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_193"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_194"))
            {
                string strVal = (string)item["P1894_1_194"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_194"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_159"))
            {
                string strVal = (string)item["P1894_1_159"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_159"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_160"))
            {
                string strVal = (string)item["P1894_1_160"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_160"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_161"))
            {
                string strVal = (string)item["P1894_1_161"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_161"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_162"))
            {
                string strVal = (string)item["P1894_1_162"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_162"] = DBNull.Value;
            }
            if (item.ContainsKey("P1894_1_163"))
            {
                string strVal = (string)item["P1894_1_163"];
                if (String.IsNullOrEmpty(strVal))
                    item["P1894_1_163"] = DBNull.Value;
            }
            
            // When Manager.User is set, the creator's name and ID are written under P1894_1_65 and
            // P1894_1_36, overwriting any values the caller supplied. The user's "ID" text must
            // parse as a Guid. With no user, these keys keep whatever the caller put there.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                item["P1894_1_65"] = user["Name"];
                item["P1894_1_36"] = new Guid(user["ID"]);
            }

            // Convert.ToString turns both null and DBNull into an empty string, so either one
            // falls through to DateTime.Now. Other text is parsed by Convert.ToDateTime using the
            // current culture.
            if (item.ContainsKey("P1894_1_37") && Convert.ToString(item["P1894_1_37"]) != string.Empty)
                item["P1894_1_37"] = Convert.ToDateTime(item["P1894_1_37"]);
            else
                item["P1894_1_37"] = DateTime.Now;

            // On insert P1894_1_39 always gets the current time, replacing any value passed in.
            item["P1894_1_39"] = DateTime.Now;

            // From here on, the dictionary holds only normalised values for Dal.Add to write.
            Dal.Add(item);

            // The page refresh runs only when key P1894_1_161 is present, even if its value became
            // DBNull above. The new Guid is passed as the id because the inner int ID is not known
            // here.
            if (item.ContainsKey("P1894_1_161"))
            {
                SmartUpdate(item["P1894_1_17"], false);
            }
            
            // This cast cannot fail, because the first normalisation step always leaves a Guid
            // under this key.
            return (Guid)item["P1894_1_17"];
        }

        /// <summary>
        /// Partial update of the record with inner ID id. It normalises the same keys as Add, but
        /// only those present in changes. It then adds the modifying user's keys, writes, and
        /// refreshes pages. Unlike Add, it never sets the record Guid or the creation time.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // The text keys follow the same rule as in Add: empty becomes DBNull, and the (string)
            // cast requires a string value.
            if (changes.ContainsKey("P1894_1_164"))
            {
                string strVal = (string)changes["P1894_1_164"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_164"] = DBNull.Value;
            }
            // Sending an empty CategoryID clears the relation to DBNull rather than leaving it
            // unchanged; only a key absent from changes leaves the column untouched.
            if (changes.ContainsKey("P1894_1_19"))
            {
                string guidStr = changes["P1894_1_19"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                    changes["P1894_1_19"] = DBNull.Value;
                else
                    changes["P1894_1_19"] = new Guid(guidStr);
            }
            if (changes.ContainsKey("P1894_1_43" + Lang))
            {
                string strVal = (string)changes["P1894_1_43" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_43" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_165"))
            {
                string strVal = (string)changes["P1894_1_165"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_165"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_166"))
            {
                string strVal = (string)changes["P1894_1_166"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_166"] = DBNull.Value;
            }
            // Clearing the category page ID stores DBNull here. The SmartUpdate at the end then
            // reads that DBNull and skips the category pages for this record.
            if (changes.ContainsKey("P1894_1_167"))
            {
                string strVal = (string)changes["P1894_1_167"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_167"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_168"))
            {
                string strVal = (string)changes["P1894_1_168"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_168"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_181"))
            {
                string guidStr = changes["P1894_1_181"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                    changes["P1894_1_181"] = DBNull.Value;
                else
                    changes["P1894_1_181"] = new Guid(guidStr);
            }
            if (changes.ContainsKey("P1894_1_182" + Lang))
            {
                string strVal = (string)changes["P1894_1_182" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_182" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_183"))
            {
                string strVal = (string)changes["P1894_1_183"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_183"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_184"))
            {
                string strVal = (string)changes["P1894_1_184"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_184"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_185"))
            {
                string strVal = (string)changes["P1894_1_185"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_185"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_186"))
            {
                string strVal = (string)changes["P1894_1_186"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_186"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_23"))
            {
                string guidStr = changes["P1894_1_23"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                    changes["P1894_1_23"] = DBNull.Value;
                else
                    changes["P1894_1_23"] = new Guid(guidStr);
            }
            if (changes.ContainsKey("P1894_1_45" + Lang))
            {
                string strVal = (string)changes["P1894_1_45" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_45" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_169"))
            {
                string strVal = (string)changes["P1894_1_169"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_169"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_170"))
            {
                string strVal = (string)changes["P1894_1_170"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_170"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_171"))
            {
                string strVal = (string)changes["P1894_1_171"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_171"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_172"))
            {
                string strVal = (string)changes["P1894_1_172"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_172"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_24"))
            {
                string guidStr = changes["P1894_1_24"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                    changes["P1894_1_24"] = DBNull.Value;
                else
                    changes["P1894_1_24"] = new Guid(guidStr);
            }
            if (changes.ContainsKey("P1894_1_60" + Lang))
            {
                string strVal = (string)changes["P1894_1_60" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_60" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_173"))
            {
                string strVal = (string)changes["P1894_1_173"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_173"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_174"))
            {
                string strVal = (string)changes["P1894_1_174"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_174"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_175"))
            {
                string strVal = (string)changes["P1894_1_175"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_175"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_176"))
            {
                string strVal = (string)changes["P1894_1_176"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_176"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_25"))
            {
                string guidStr = changes["P1894_1_25"].ToString();
                if (guidStr == String.Empty || guidStr == Guid.Empty.ToString())
                    changes["P1894_1_25"] = DBNull.Value;
                else
                    changes["P1894_1_25"] = new Guid(guidStr);
            }
            if (changes.ContainsKey("P1894_1_62" + Lang))
            {
                string strVal = (string)changes["P1894_1_62" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_62" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_177"))
            {
                string strVal = (string)changes["P1894_1_177"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_177"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_178"))
            {
                string strVal = (string)changes["P1894_1_178"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_178"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_179"))
            {
                string strVal = (string)changes["P1894_1_179"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_179"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_180"))
            {
                string strVal = (string)changes["P1894_1_180"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_180"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_21"))
            {
                string strVal = (string)changes["P1894_1_21"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_21"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_26" + Lang))
            {
                string strVal = (string)changes["P1894_1_26" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_26" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_27"))
            {
                string strVal = (string)changes["P1894_1_27"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_27"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_28"))
            {
                string strVal = (string)changes["P1894_1_28"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_28"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_29"))
            {
                string strVal = (string)changes["P1894_1_29"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_29"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_30"))
            {
                string strVal = (string)changes["P1894_1_30"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_30"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_31"))
            {
                string strVal = (string)changes["P1894_1_31"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_31"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_32" + Lang))
            {
                string strVal = (string)changes["P1894_1_32" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_32" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_33" + Lang))
            {
                string strVal = (string)changes["P1894_1_33" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_33" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_34"))
            {
                string strVal = (string)changes["P1894_1_34"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_34"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_35"))
            {
                string strVal = (string)changes["P1894_1_35"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_35"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_40" + Lang))
            {
                string strVal = (string)changes["P1894_1_40" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_40" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_41" + Lang))
            {
                string strVal = (string)changes["P1894_1_41" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_41" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_64" + Lang))
            {
                string strVal = (string)changes["P1894_1_64" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_64" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_187"))
            {
                string strVal = (string)changes["P1894_1_187"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_187"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_188"))
            {
                string strVal = (string)changes["P1894_1_188"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_188"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_189"))
            {
                string strVal = (string)changes["P1894_1_189"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_189"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_190"))
            {
                string strVal = (string)changes["P1894_1_190"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_190"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_68" + Lang))
            {
                string strVal = (string)changes["P1894_1_68" + Lang];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_68" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_191"))
            {
                string strVal = (string)changes["P1894_1_191"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_191"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_192"))
            {
                string strVal = (string)changes["P1894_1_192"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_192"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_193"))
            {
                string strVal = (string)changes["P1894_1_193"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_193"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_194"))
            {
                string strVal = (string)changes["P1894_1_194"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_194"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_159"))
            {
                string strVal = (string)changes["P1894_1_159"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_159"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_160"))
            {
                string strVal = (string)changes["P1894_1_160"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_160"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_161"))
            {
                string strVal = (string)changes["P1894_1_161"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_161"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_162"))
            {
                string strVal = (string)changes["P1894_1_162"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_162"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1894_1_163"))
            {
                string strVal = (string)changes["P1894_1_163"];
                if (String.IsNullOrEmpty(strVal))
                    changes["P1894_1_163"] = DBNull.Value;
            }
            
            // Records the modifying user under P1894_1_66 and P1894_1_38, leaving the creator keys
            // from Add untouched.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                changes["P1894_1_66"] = user["Name"];
                changes["P1894_1_38"] = new Guid(user["ID"]);
            }

            // Only an update time the caller supplied is converted. This method stamps no current
            // time of its own.
            if (changes.ContainsKey("P1894_1_39"))
                changes["P1894_1_39"] = Convert.ToDateTime(changes["P1894_1_39"]);
            
            Dal.Modify(id, changes);

            // Runs after Dal.Modify so its fresh Dal.Get sees the new page values. Calling it
            // earlier would refresh pages from the old data.
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Removes a download and what belongs to it: the uploaded thumbnail and picture files, the
        /// child URL records, and finally the row itself, with a page refresh just before the row
        /// goes.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Reads the record through Get, which repeats the rights check when CheckRight is set.
            // The file paths and Guid used below come from this snapshot taken before anything is
            // removed.
            Dictionary<string, object> item = Get(id);
            Dictionary<string, string> configs = null;
            // Folder settings come from the instance's basic settings. P1894_13_7 is the folder
            // UploadThumbnail writes to, and P1894_13_5 the folder UploadPicture writes to.
            using (InstanceConfig ic = new InstanceConfig(InstanceID, Lang, false, null))
            {
                configs = ic.GetBasicSettings();
            }

            string thumbnail = item["P1894_1_35"].ToString();
            // A file is deleted only when IsUploadedFile places it under the matching folder and
            // it exists on disk. A path that does not start with "/" or lies in another folder is
            // left alone.
            if (IsUploadedFile(Manager, thumbnail, configs["P1894_13_7"]) && File.Exists(Manager.MapPath(thumbnail)))
            {
                File.Delete(Manager.MapPath(thumbnail));
            }

            string picture = item["P1894_1_34"].ToString();
            if (IsUploadedFile(Manager, picture, configs["P1894_13_5"]) && File.Exists(Manager.MapPath(picture)))
            {
                File.Delete(Manager.MapPath(picture));
            }

            // URL children are found by their download Guid: the condition is "P1894_4_79="
            // followed by the Guid text. Each one is removed through the Url object, so each goes
            // through Url.Delete with its own rights check and refresh.
            using (QuanoRen.DownModule.Download.IUrl urlObject = (QuanoRen.DownModule.Download.IUrl)Manager.CreateObject(
                "Download.Url", InstanceID, Lang, CheckRight))
            {
                DataTable urls = urlObject.List(-1, -1,
                    "P1894_4_79=" + item["P1894_1_17"], null);

                foreach (DataRow row in urls.Rows)
                {
                    // P1894_4_78 is the URL row's inner int ID, which is the value Url.Delete
                    // takes.
                    urlObject.Delete((int)row["P1894_4_78"]);
                }
            }
            
            // Must come before Dal.Delete, because SmartUpdate reads the record with Dal.Get.
            // After the delete, that read would have no record to find.
            SmartUpdate(id, false);

            Dal.Delete(id);
        }

        /// <summary>
        /// Sets P1894_1_54, the column the IsDeleted form field fills, to true and leaves the row
        /// and its files in place. Pages are refreshed afterwards.
        /// </summary>
        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1894_1_54"] = true;
            Dal.Modify(id, item);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// Mirror of Recycle under the "Recover" right: it sends only P1894_1_54 = false, so no
        /// other column changes.
        /// </summary>
        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1894_1_54"] = false;
            Dal.Modify(id, item);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// Check, UnCheck, Recommend, UnRecommend, Hold and UnHold share one shape: a rights check
        /// under their own name, a one-key dictionary set to true or false, Dal.Modify, then a full
        /// page refresh. Check and UnCheck set P1894_1_53, the IsChecked column.
        /// </summary>
        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }

            // Because this goes to Dal.Modify directly rather than through Modify, no
            // modifying-user keys are stamped for flag changes.
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1894_1_53"] = true;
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

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1894_1_53"] = false;
            Dal.Modify(id, item);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// Recommend and UnRecommend set P1894_1_56, the IsRecommended column.
        /// </summary>
        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1894_1_56"] = true;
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

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1894_1_56"] = false;
            Dal.Modify(id, item);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// Hold and UnHold set P1894_1_57, the IsHeld column.
        /// </summary>
        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1894_1_57"] = true;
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

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1894_1_57"] = false;
            Dal.Modify(id, item);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// The rights check names no single record, so it uses Guid.Empty. The reordering itself is
        /// done by Dal.MoveRecommend, and only the from record is refreshed; the to record gets no
        /// SmartUpdate here.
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
        /// Same pattern as MoveRecommend, applied to the hold order through Dal.MoveHold.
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
        /// The list is not tied to one record, so the right is checked with Guid.Empty. Condition
        /// and sort reach Dal.List unchanged.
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
        /// Counts matching records with no rights check, unlike List.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        #endregion

        #region 扩展接口

        /// <summary>
        /// 是否为上传目录 folder 下的站内文件：只删除上传的文件，以防止其它文件被删除
        /// </summary>
        private static bool IsUploadedFile(Manager manager, string file, string folder)
        {
            string root = Path.GetFullPath(manager.MapPath(folder.TrimEnd('/') + "/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The file must be a site path starting with "/", and its full path must begin with
            // root, ignoring case. GetFullPath resolves "..", so "/upload/pic/../web.config" lands
            // outside root and yields false. The trailing separator on root stops
            // "/upload/picture/a.jpg" from matching the folder "/upload/pic".
            return file.StartsWith("/") && Path.GetFullPath(manager.MapPath(file)).StartsWith(root, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Abort callback required by GetThumbnailImage. Returning false means thumbnail creation
        /// is never cancelled.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Two-pass picture upload for the download whose inner ID is in the ID query value. Pass
        /// one (isLast false) rewrites uploadFile to a path in the picture folder. Pass two removes
        /// the replaced file, may add a watermark and build a thumbnail, then stores the paths and
        /// refreshes pages.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // The rights check runs on both passes, before any folder or file work.
                ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            Dictionary<string, string> configs = null;
            using (InstanceConfig ic = new InstanceConfig(InstanceID, Lang, false, null))
            {
                configs = ic.GetBasicSettings();
            }

            if (!isLast)
            {
                // TrimEnd followed by one '/' leaves exactly one trailing slash: "/upload/pic",
                // "/upload/pic/" and "/upload/pic//" all become "/upload/pic/".
                string uploadFolder = configs["P1894_13_5"].ToString().TrimEnd('/') + '/';
                Manager.MakeSureFolderExist(Manager.MapPath(uploadFolder));

                // When UploadFileNameBySystem is true, the name becomes the record ID, an
                // underscore, a yyyyMMddHHmmss stamp and the original extension:
                // "/upload/pic/42_yyyyMMddHHmmss.jpg" for id 42 and "photo.jpg". A missing flag
                // converts to false, and text other than true or false throws.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = uploadFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Path.GetFileName drops any folder part the client sent, so only the bare
                    // name lands in the upload folder. Two uploads with the same name map to the
                    // same path.
                    uploadFile = uploadFolder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                Dictionary<string, object> item = Dal.Get(id);
                string oldFile = item["P1894_1_34"].ToString();
                // The old picture is removed only when its path differs from the new one, ignoring
                // case. When the client's name is kept, the new upload may sit at the old path,
                // and deleting that path would remove the file just saved.
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) &&
                    IsUploadedFile(Manager, oldFile, configs["P1894_13_5"]) && File.Exists(Manager.MapPath(oldFile)))
                {
                    File.Delete(Manager.MapPath(oldFile));
                }

                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1894_1_34"] = uploadFile;

                string physicalPath = Manager.MapPath(uploadFile);
                // The watermark is applied to the saved file before the thumbnail step, so any
                // thumbnail made below is cut from the watermarked picture.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(physicalPath, Lang);
                }

                if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
                {
                    // Thumbnail width and height come from settings P1894_13_2 and P1894_13_3.
                    // GetThumbnailImage produces exactly that size, so the picture's aspect ratio
                    // is not kept when it differs.
                    int width = Convert.ToInt32(configs["P1894_13_2"]);
                    int height = Convert.ToInt32(configs["P1894_13_3"]);
                    string fileName = Path.GetFileName(uploadFile);
                    string smallFolder = configs["P1894_13_7"].ToString().TrimEnd('/') + '/';
                    Manager.MakeSureFolderExist(Manager.MapPath(smallFolder));

                    // The thumbnail reuses the picture's file name inside the thumbnail folder, so
                    // the old thumbnail is deleted only when its path is not that same name.
                    oldFile = item["P1894_1_35"].ToString();
                    if (!oldFile.Equals(smallFolder + fileName, StringComparison.InvariantCultureIgnoreCase) &&
                        IsUploadedFile(Manager, oldFile, smallFolder) && File.Exists(Manager.MapPath(oldFile)))
                    {
                        File.Delete(Manager.MapPath(oldFile));
                    }

                    Image original = Image.FromFile(physicalPath);
                    // RawFormat keeps the picture's encoding, so a JPEG picture yields a JPEG
                    // thumbnail.
                    ImageFormat format = original.RawFormat;
                    Image.GetThumbnailImageAbort callback = new
                        Image.GetThumbnailImageAbort(ThumbnailCallback);
                    Image thumbnail = original.GetThumbnailImage(width, height, callback, IntPtr.Zero);
                    thumbnail.Save(Manager.MapPath(smallFolder + fileName), format);
                    original.Dispose();
                    // The thumbnail path joins the picture path in the single Dal.Modify below.
                    changes["P1894_1_35"] = smallFolder + fileName;
                }

                // SmartUpdate follows the write so the refresh reads the new picture and thumbnail
                // paths.
                Dal.Modify(id, changes);
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// Same two-pass flow as UploadPicture, but aimed at thumbnail folder P1894_13_7 and column
        /// P1894_1_35, with no resizing: the uploaded file itself becomes the thumbnail.
        /// </summary>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadThumbnail", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            Dictionary<string, string> configs = null;
            using (InstanceConfig ic = new InstanceConfig(InstanceID, Lang, false, null))
            {
                configs = ic.GetBasicSettings();
            }
            
            if (!isLast)
            {
                string uploadFolder = configs["P1894_13_7"].ToString().TrimEnd('/') + '/';
                Manager.MakeSureFolderExist(Manager.MapPath(uploadFolder));

                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = uploadFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = uploadFolder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                Dictionary<string, object> item = Dal.Get(id);
                string oldFile = item["P1894_1_35"].ToString();

                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) &&
                    IsUploadedFile(Manager, oldFile, configs["P1894_13_7"]) && File.Exists(Manager.MapPath(oldFile)))
                {
                    File.Delete(Manager.MapPath(oldFile));
                }

                // The watermark marks the uploaded thumbnail file where it was saved.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }

                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1894_1_35"] = uploadFile;
                Dal.Modify(id, changes);
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// Counter updates go straight to the Dal, with no rights check and no page refresh.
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

        /// <summary>
        /// IncrementError and GetError have no branch in this class's ExecuteService, so they run
        /// only when called directly.
        /// </summary>
        public void IncrementError(int id)
        {
            Dal.IncrementError(id);
        }

        /// <summary>
        /// Counter reads go straight to the Dal and skip the rights check.
        /// </summary>
        public int GetDownCount(int id)
        {
            return Dal.GetDownCount(id);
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
        /// Checks the "Replace" right with Guid.Empty and passes property, from and to unchanged to
        /// Dal.Replace. No page refresh follows.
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
        /// Rebuilds the thumbnail of every record from its picture, using the configured size. A
        /// record is skipped when its picture does not start with "/" or is missing on disk, or
        /// when its thumbnail is empty or does not start with "/".
        /// </summary>
        public void CreateAllThumbnail()
        {
            if (CheckRight)
            {
                ValidateRight("CreateAllThumbnail", Guid.Empty);
            }

            // Width and height are read inside the using block. configs is read again after the
            // block, for the thumbnail folder.
            int width, height;
            Dictionary<string, string> configs = null;
            using (InstanceConfig ic = new InstanceConfig(InstanceID, Lang, false, null))
            {
                configs = ic.GetBasicSettings();
                width = Convert.ToInt32(configs["P1894_13_2"]);
                height = Convert.ToInt32(configs["P1894_13_3"]);
            }

            string smallFolder = configs["P1894_13_7"].ToString().TrimEnd('/') + '/';
            Manager.MakeSureFolderExist(Manager.MapPath(smallFolder));

            // One change dictionary is reused for every row. Clear before each use keeps it
            // holding only the thumbnail key.
            Dictionary<string, object> item = new Dictionary<string, object>();
            DataTable downloads = Dal.List(-1, -1, null, null);
            foreach (DataRow row in downloads.Rows)
            {
                string picture = row["P1894_1_34"].ToString();
                if (picture.StartsWith("/") && File.Exists(Manager.MapPath(picture)))
                {
                    string thumbnail = row["P1894_1_35"].ToString();
                    if (thumbnail.StartsWith("/"))
                    {
                        int id = (int)row["P1894_1_18"];
                        // A thumbnail whose path does not start with the thumbnail folder plus the
                        // record ID gets a new name, such as
                        // "/upload/small/42_yyyyMMddHHmmss.jpg", with the picture's extension.
                        // That name is stored before the image is written.
                        if (!thumbnail.StartsWith(smallFolder + id))
                        {
                            thumbnail = smallFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(picture);
                            item.Clear();
                            item["P1894_1_35"] = thumbnail;
                            Dal.Modify(id, item);
                        }

                        // The image is regenerated whether or not the name changed, overwriting
                        // any file at that path. The using blocks release both images once the
                        // save is done.
                        using (Image original = Image.FromFile(Manager.MapPath(picture)))
                        {
                            ImageFormat format = original.RawFormat;
                            Image.GetThumbnailImageAbort callback = new
                                Image.GetThumbnailImageAbort(ThumbnailCallback);
                            using (Image thumb = original.GetThumbnailImage(width, height, callback, IntPtr.Zero))
                                thumb.Save(Manager.MapPath(thumbnail), format);
                        }
                    }
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Typed view of DalBase used by every Dal call in this class, so DalBase must implement
        /// the download data interface or each access throws InvalidCastException.
        /// </summary>
        private QuanoRen.DownModule.Dal.IDownload Dal
        {
            get
            {
                return (QuanoRen.DownModule.Dal.IDownload)base.DalBase;
            }
        }
        #endregion

        #region Nested Types

        #region Nested Class Url

        /// <summary>
        /// Business object for a download's URL records (P1894_4_ keys). Each URL belongs to one
        /// download through the Guid in P1894_4_79. Its Add, Modify, Delete and upload refresh the
        /// URL's page and the parent download's page.
        /// </summary>
        public class Url : DbObjectBase, QuanoRen.DownModule.Download.IUrl
        {
            #region Constructors
            public Url(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database) { }
            #endregion

            #region Service

            /// <summary>
            /// Same dispatch pattern as Download.ExecuteService with fewer operations. Its Delete
            /// does not restart the Dal's work between IDs.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string strVal = null;
                    
                    strVal = context.Request.Form["CategoryID"];
                    if (strVal != null)
                        item["P1894_4_80"] = strVal;
                    
                    strVal = context.Request.Form["Name"];
                    if (strVal != null)
                        item["P1894_4_81" + Lang] = strVal;

                    strVal = context.Request.Form["URL"];
                    if (strVal != null)
                        item["P1894_4_82"] = strVal;
                    
                    strVal = context.Request.Form["Error"];
                    if (strVal != null)
                        item["P1894_4_83"] = strVal;
                    
                    strVal = context.Request.Form["DownCount"];
                    if (strVal != null)
                        item["P1894_4_86"] = strVal;
                    
                    // Unlike the fields above, DownloadID is copied even when absent, because
                    // Url.Add reads this key unconditionally. A missing DownloadID stores null
                    // here, and Add then throws when it converts it.
                    item["P1894_4_79"] = context.Request.Form["DownloadID"];

                    result = Add(item);
                }
                else if (operation == "Modify")
                {
                    // The Modify branch reads no DownloadID field, so this operation cannot move a
                    // URL to another download.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string strVal = null;
                    
                    strVal = context.Request.Form["CategoryID"];
                    if (strVal != null)
                        changes["P1894_4_80"] = strVal;
                    
                    strVal = context.Request.Form["Name"];
                    if (strVal != null)
                        changes["P1894_4_81" + Lang] = strVal;

                    strVal = context.Request.Form["URL"];
                    if (strVal != null)
                        changes["P1894_4_82"] = strVal;
                    
                    strVal = context.Request.Form["Error"];
                    if (strVal != null)
                        changes["P1894_4_83"] = strVal;
                    
                    strVal = context.Request.Form["DownCount"];
                    if (strVal != null)
                        changes["P1894_4_86"] = strVal;
                    
                    Modify(id, changes);
                }
                else if (operation == "Delete")
                {
                    string[] ids = context.Request.QueryString["ID"].Split('|');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(ids[i]))
                            Delete(Convert.ToInt32(ids[i]));
                    }
                }
                else if (operation == "List")
                {
                    string strVal = null;
                    int page = -1;
                    strVal = context.Request.QueryString["Page"];
                    if (strVal != null)
                        page = Convert.ToInt32(strVal);

                    int pageSize = -1;
                    strVal = context.Request.QueryString["PageSize"];
                    if (strVal != null)
                        pageSize = Convert.ToInt32(strVal);

                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    result = List(page, pageSize, condition, sort);
                }
                else if (operation == "IncrementDownCount")
                {
                    // The counter operations take the inner ID from the query string and skip the
                    // rights check, like their Download counterparts.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    IncrementDownCount(id);
                }
                else if (operation == "IncrementError")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    IncrementError(id);
                }
                else if (operation == "GetDownCount")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    result = GetDownCount(id);
                }
                else if (operation == "GetError")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    result = GetError(id);
                }

                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            /// <summary>
            /// UploadForDownload is the only upload operation accepted for URL records.
            /// </summary>
            public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
            {
                HttpRequest request = HttpContext.Current.Request;
                string operation = request.QueryString["Operation"];

                if (operation == "UploadForDownload")
                {
                    UploadForDownload(fieldName, ref uploadFile, isLast);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
            }

            #endregion

            #region SmartUpdate
            /// <summary>
            /// Refreshes the URL's own page with only its inner ID (P1894_4_78), leaving the other
            /// page values null. Unless justObject is set, it then refreshes the parent download's
            /// page.
            /// </summary>
            private void SmartUpdate(object id, bool justObject)
            {
                // Turns off rights checking on the URL Dal for this read, as Download.SmartUpdate
                // does on its own Dal.
                Dal.CheckRight = false;
                Dictionary<string, object> item = Dal.Get(id);

                SmartUpdate("Download.Url", item["P1894_4_78"], null,
                    null, null, false);

                if (!justObject)
                {
                    // The parent is loaded only when its Guid is not Guid.Empty. The (Guid) cast
                    // requires P1894_4_79 to hold a Guid.
                    if ((Guid)item["P1894_4_79"] != Guid.Empty)
                    {
                        // The parent is read through a Download object created with rights off,
                        // and its page ID, extension, generate and template feed one six-argument
                        // call. Download's private SmartUpdate, which would also walk the related
                        // pages, is not used.
                        using (IDownload download = (IDownload)Manager.CreateObject(
                            "Download", InstanceID, Lang, false))
                        {
                            Dictionary<string, object> download_ = download.Get((Guid)item["P1894_4_79"]);
                            SmartUpdate("Download", download_["P1894_1_161"], download_["P1894_1_162"],
                                download_["P1894_1_159"], download_["P1894_1_160"], false);
                        }
                    }
                }

                SmartUpdate(null, null, null, null, null, null);
            }
            #endregion

            #region Overrided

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
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Get", guid);
                }

                return Dal.Get(id);
            }

            /// <summary>
            /// Prepares and inserts a URL record. The record Guid follows Download.Add's rule.
            /// P1894_4_79 must be present and be, or parse to, a Guid. For P1894_4_80, empty text
            /// becomes DBNull and any other text is parsed as a Guid, with no special case for
            /// Guid.Empty text.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                if (!item.ContainsKey("P1894_4_77") || item["P1894_4_77"].ToString() == String.Empty)
                    item["P1894_4_77"] = Guid.NewGuid();
                else if (!(item["P1894_4_77"] is Guid))
                    item["P1894_4_77"] = new Guid(item["P1894_4_77"].ToString());


                if (!(item["P1894_4_79"] is Guid))
                    item["P1894_4_79"] = new Guid(item["P1894_4_79"].ToString());
                

                if (item.ContainsKey("P1894_4_80"))
                {
                    string guidStr = (string)item["P1894_4_80"];
                    if (String.IsNullOrEmpty(guidStr))
                        item["P1894_4_80"] = DBNull.Value;
                    else
                        item["P1894_4_80"] = new Guid(guidStr);
                }
                
                // Stamps the creator's name and ID under P1894_4_233 and P1894_4_232 when
                // Manager.User is set. No time keys are set for URLs.
                Dictionary<string, string> user = Manager.User;
                if (user != null)
                {
                    item["P1894_4_233"] = user["Name"];
                    item["P1894_4_232"] = new Guid(user["ID"]);
                }

                Dal.Add(item);

                // Always refreshes, using the new Guid as the id, unlike Download.Add, which
                // refreshes only when a page ID key is present.
                SmartUpdate(item["P1894_4_77"], false);
                
                return (Guid)item["P1894_4_77"];
            }

            /// <summary>
            /// Partial update in which only CategoryID (P1894_4_80) is normalised; every other key
            /// reaches Dal.Modify as given. No user or time keys are added.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Modify", guid);
                }

                if (changes.ContainsKey("P1894_4_80"))
                {
                    string guidStr = (string)changes["P1894_4_80"];
                    if (String.IsNullOrEmpty(guidStr))
                        changes["P1894_4_80"] = DBNull.Value;
                    else
                        changes["P1894_4_80"] = new Guid(guidStr);
                }
                
                Dal.Modify(id, changes);

                SmartUpdate(id, false);
            }

            /// <summary>
            /// The refresh runs before the delete, because SmartUpdate reads the record, including
            /// the parent download Guid it needs.
            /// </summary>
            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                SmartUpdate(id, false);

                Dal.Delete(id);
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

            #endregion

            #region 扩展接口

            /// <summary>
            /// Two-pass upload of the file a URL record points to, keyed by the URL's inner ID.
            /// Pass one places the file in folder P1894_13_1. Pass two removes the previous file
            /// when it differs and lies under that folder, then stores the new path in P1894_4_82,
            /// the URL column, and refreshes pages.
            /// </summary>
            public void UploadForDownload(string fieldName, ref string uploadFile, bool isLast)
            {
                if (CheckRight)
                {
                    ValidateRight("UploadForDownload", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
                }

                HttpRequest request = HttpContext.Current.Request;
                int id = Convert.ToInt32(request.QueryString["ID"]);
                Dictionary<string, string> configs = null;
                using (InstanceConfig ic = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    configs = ic.GetBasicSettings();
                }

                if (!isLast)
                {
                    string uploadFolder = configs["P1894_13_1"].ToString().TrimEnd('/') + '/';
                    Manager.MakeSureFolderExist(Manager.MapPath(uploadFolder));

                    if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    {
                        uploadFile = uploadFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                    }
                    else
                    {
                        uploadFile = uploadFolder + Path.GetFileName(uploadFile);
                    }
                }
                else
                {
                    Dictionary<string, object> item = Dal.Get(id);
                    string oldFile = item["P1894_4_82"].ToString();
                    if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) &&
                        IsUploadedFile(Manager, oldFile, configs["P1894_13_1"]) && File.Exists(Manager.MapPath(oldFile)))
                    {
                        File.Delete(Manager.MapPath(oldFile));
                    }

                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    changes["P1894_4_82"] = uploadFile;
                    Dal.Modify(id, changes);
                    SmartUpdate(id, false);
                }
            }

            /// <summary>
            /// URL counter calls go to the Dal with no rights check and no page refresh.
            /// </summary>
            public void IncrementDownCount(int id)
            {
                Dal.IncrementDownCount(id);
            }

            public void IncrementError(int id)
            {
                Dal.IncrementError(id);
            }

            public int GetDownCount(int id)
            {
                return Dal.GetDownCount(id);
            }

            public int GetError(int id)
            {
                return Dal.GetError(id);
            }

            #endregion

            #region Properties
            /// <summary>
            /// Typed view of DalBase for URL data; DalBase must implement this interface or each
            /// access throws InvalidCastException.
            /// </summary>
            private QuanoRen.DownModule.Dal.Download.IUrl Dal
            {
                get
                {
                    return (QuanoRen.DownModule.Dal.Download.IUrl)base.DalBase;
                }
            }
            #endregion
        }
        #endregion
        
        #region Nested Class Platform

        /// <summary>
        /// Link records joining a download (P1894_11_11) to a platform (P1894_11_12). Links are
        /// added and deleted, never modified, and no page refresh runs for them.
        /// </summary>
        public class Platform : DbObjectBase, QuanoRen.DownModule.Download.IPlatform
        {
            #region Constructors
            public Platform(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database) { }
            #endregion

            #region Service

            /// <summary>
            /// Accepts only Add, Delete and List; anything else throws.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // Both IDs are stored as raw form text. Add converts them to Guids and throws
                    // if either is missing or malformed.
                    item["P1894_11_11"] = context.Request.Form["DownloadID"];
                    item["P1894_11_12"] = context.Request.Form["PlatformID"];

                    result = Add(item);
                }
                else if (operation == "Delete")
                {
                    string strVal;
                    strVal = context.Request.QueryString["ID"];
                    // Delete has two modes. With an ID query value, it removes links by
                    // '|'-separated inner IDs. Without one, it removes the link matching the
                    // DownloadID and PlatformID pair in the query string.
                    if (strVal != null)
                    {
                        string[] ids = context.Request.QueryString["ID"].Split('|');
                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (!String.IsNullOrEmpty(ids[i]))
                                Delete(Convert.ToInt32(ids[i]));
                        }
                    }
                    else
                    {
                        // Both values must be Guid text, or the Guid constructor throws before
                        // anything is deleted.
                        Guid movieID = new Guid(context.Request.QueryString["DownloadID"]);
                        Guid typeID = new Guid(context.Request.QueryString["PlatformID"]);
                        Delete(movieID, typeID);
                    }
                }
                else if (operation == "List")
                {
                    string strVal = null;
                    int page = -1;
                    strVal = context.Request.QueryString["Page"];
                    if (strVal != null)
                        page = Convert.ToInt32(strVal);

                    int pageSize = -1;
                    strVal = context.Request.QueryString["PageSize"];
                    if (strVal != null)
                        pageSize = Convert.ToInt32(strVal);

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

            #endregion

            #region Overrided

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
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Get", guid);
                }

                return Dal.Get(id);
            }

            /// <summary>
            /// Uses the same record-Guid rule as the other Add methods, under P1894_11_9. Both link
            /// keys must be present and convertible to Guid, or the lookup or conversion throws.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                if (!item.ContainsKey("P1894_11_9") || item["P1894_11_9"].ToString() == String.Empty)
                    item["P1894_11_9"] = Guid.NewGuid();
                else if (!(item["P1894_11_9"] is Guid))
                    item["P1894_11_9"] = new Guid(item["P1894_11_9"].ToString());


                if (!(item["P1894_11_11"] is Guid))
                    item["P1894_11_11"] = new Guid(item["P1894_11_11"].ToString());
                

                if (!(item["P1894_11_12"] is Guid))
                    item["P1894_11_12"] = new Guid(item["P1894_11_12"].ToString());
                
                
                Dal.Add(item);
                return (Guid)item["P1894_11_9"];
            }

            /// <summary>
            /// Every call throws NotSupportedException. ExecuteService has no Modify branch for
            /// links.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                Dal.Delete(id);
            }

            /// <summary>
            /// This delete is not addressed by an inner ID, so the right is checked with
            /// Guid.Empty; finding the matching link is left to Dal.Delete.
            /// </summary>
            public void Delete(Guid downloadID, Guid platformID)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                Dal.Delete(downloadID, platformID);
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

            #endregion

            #region 扩展接口

            /// <summary>
            /// FilterList and GetFilterRecordCount take no condition and skip the rights check;
            /// which rows they return is decided by the Dal.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return Dal.GetFilterRecordCount();
            }
            #endregion

            #region Properties
            /// <summary>
            /// Typed view of DalBase for platform-link data.
            /// </summary>
            private QuanoRen.DownModule.Dal.Download.IPlatform Dal
            {
                get
                {
                    return (QuanoRen.DownModule.Dal.Download.IPlatform)base.DalBase;
                }
            }
            #endregion
        }
        #endregion
        
        #region Nested Class Tag

        /// <summary>
        /// Link records joining a download (P1894_14_71) to a tag (P1894_14_72), built like
        /// Platform with its own keys and Dal interface.
        /// </summary>
        public class Tag : DbObjectBase, QuanoRen.DownModule.Download.ITag
        {
            #region Constructors
            public Tag(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database) { }
            #endregion

            #region Service

            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // Raw form text, as with platforms; Add converts both values.
                    item["P1894_14_71"] = context.Request.Form["DownloadID"];
                    item["P1894_14_72"] = context.Request.Form["TagID"];

                    result = Add(item);
                }
                else if (operation == "Delete")
                {
                    string strVal;
                    strVal = context.Request.QueryString["ID"];
                    // Same two delete modes as Platform, with TagID naming the second half of the
                    // pair.
                    if (strVal != null)
                    {
                        string[] ids = context.Request.QueryString["ID"].Split('|');
                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (!String.IsNullOrEmpty(ids[i]))
                                Delete(Convert.ToInt32(ids[i]));
                        }
                    }
                    else
                    {
                        Guid movieID = new Guid(context.Request.QueryString["DownloadID"]);
                        Guid typeID = new Guid(context.Request.QueryString["TagID"]);
                        Delete(movieID, typeID);
                    }
                }
                else if (operation == "List")
                {
                    string strVal = null;
                    int page = -1;
                    strVal = context.Request.QueryString["Page"];
                    if (strVal != null)
                        page = Convert.ToInt32(strVal);

                    int pageSize = -1;
                    strVal = context.Request.QueryString["PageSize"];
                    if (strVal != null)
                        pageSize = Convert.ToInt32(strVal);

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

            #endregion

            #region Overrided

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
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Get", guid);
                }

                return Dal.Get(id);
            }

            /// <summary>
            /// The record Guid goes under P1894_14_69. Both link keys must be present and
            /// convertible to Guid.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                if (!item.ContainsKey("P1894_14_69") || item["P1894_14_69"].ToString() == String.Empty)
                    item["P1894_14_69"] = Guid.NewGuid();
                else if (!(item["P1894_14_69"] is Guid))
                    item["P1894_14_69"] = new Guid(item["P1894_14_69"].ToString());


                if (!(item["P1894_14_71"] is Guid))
                    item["P1894_14_71"] = new Guid(item["P1894_14_71"].ToString());
                

                if (!(item["P1894_14_72"] is Guid))
                    item["P1894_14_72"] = new Guid(item["P1894_14_72"].ToString());
                
                
                Dal.Add(item);
                return (Guid)item["P1894_14_69"];
            }

            /// <summary>
            /// Every call throws NotSupportedException; tag links are only added or deleted.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                Dal.Delete(id);
            }

            /// <summary>
            /// ExecuteService passes the DownloadID query value as movieID. The right is checked
            /// with Guid.Empty, and matching is left to Dal.Delete.
            /// </summary>
            public void Delete(Guid movieID, Guid tagID)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                Dal.Delete(movieID, tagID);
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

            #endregion

            #region 扩展接口

            /// <summary>
            /// Passes paging and sort to the Dal with no condition and no rights check.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return Dal.GetFilterRecordCount();
            }
            #endregion

            #region Properties
            /// <summary>
            /// Typed view of DalBase for tag-link data.
            /// </summary>
            private QuanoRen.DownModule.Dal.Download.ITag Dal
            {
                get
                {
                    return (QuanoRen.DownModule.Dal.Download.ITag)base.DalBase;
                }
            }
            #endregion
        }
        #endregion
        
        #endregion

    }
}
