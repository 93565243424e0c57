/*
 * Turns HTTP requests into operations on movie records and on records tied to them: director, tag
 * and actor links, and playable or downloadable addresses. Each class's ExecuteService reads the
 * Operation query value and calls a public method. NortefenUpload does the same for uploads, which
 * run in two phases: one call chooses the target path and a later call with isLast set records the
 * stored file. Posted strings are normalized (empty text to DBNull, ID text to Guid) before they
 * reach the data object, which is reached by casting DalBase. Most write methods on Movie and Url
 * end by calling their private SmartUpdate, which reloads the record and passes page values for it
 * and its related pages to the base SmartUpdate, then closes with an all-null call. Pictures,
 * thumbnails, uploaded media and generated pack files are deleted or rebuilt along with the
 * records, in folders read from the instance's basic settings.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using QuanoRen;
using QuanoRen.MovieModule.Dal;
using QuanoRen.MovieModule.Dal.Movie;
using QuanoRen.MovieModule.Movie;
using QuanoRen.SystemModule;
#endregion

namespace QuanoRen.MovieModule.Bll
{
    /// <summary>
    /// Business object for movie records. Values travel as string-keyed dictionaries whose keys are
    /// the storage keys used throughout the file. Keys for language-dependent text get Lang
    /// appended, so with Lang "en" the posted Name lands under "P1998_8_128en" and only that
    /// language's value is touched.
    /// </summary>
    public class Movie : DbObjectBase, IMovie
    {
        #region IMovie Members
        /// <summary>
        /// All four arguments go unchanged to DbObjectBase. They are read back later as InstanceID,
        /// Lang and CheckRight when related objects are created, settings are loaded and cache
        /// paths are built.
        /// </summary>
        public Movie(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        { }

        /// <summary>
        /// Dispatches on Operation with an exact, case-sensitive comparison, so "add" falls through
        /// to the final else and throws. Only Add, List, the Get counters and GetInnerIDFromGuid
        /// set result. Integer IDs are parsed with Convert.ToInt32, which turns a missing value
        /// into 0 and throws FormatException on non-numeric text before any work is done.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                #region Sample Code (Auto Generated)
                //first prepare the item for update.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value;
                // Each line copies a form field only when the client posted it. An absent field
                // leaves no key, so Add skips its normalization. A field posted empty does reach
                // Add, which turns it into DBNull.
                value = context.Request.Form["Name"]; if (value != null) { item["P1998_8_128" + Lang] = value; };


                value = context.Request.Form["Style"]; if (value != null) { item["P1998_8_223"] = value; };
                value = context.Request.Form["CategoryID"]; if (value != null) { item["P1998_8_129"] = value; };
                value = context.Request.Form["CategoryName"]; if (value != null) { item["P1998_8_156" + Lang] = value; };
                value = context.Request.Form["CategoryPageGenerate"]; if (value != null) { item["P1998_8_224"] = value; };
                value = context.Request.Form["CategoryPageTemplate"]; if (value != null) { item["P1998_8_225"] = value; };
                value = context.Request.Form["CategoryPageID"]; if (value != null) { item["P1998_8_226"] = value; };
                value = context.Request.Form["CategoryPageExtension"]; if (value != null) { item["P1998_8_227"] = value; };
                value = context.Request.Form["RegionID"]; if (value != null) { item["P1998_8_130"] = value; };
                value = context.Request.Form["RegionName"]; if (value != null) { item["P1998_8_158" + Lang] = value; };
                value = context.Request.Form["RegionPageGenerate"]; if (value != null) { item["P1998_8_228"] = value; };
                value = context.Request.Form["RegionPageTemplate"]; if (value != null) { item["P1998_8_229"] = value; };
                value = context.Request.Form["RegionPageID"]; if (value != null) { item["P1998_8_230"] = value; };
                value = context.Request.Form["RegionPageExtension"]; if (value != null) { item["P1998_8_231"] = value; };
                value = context.Request.Form["LanguageID"]; if (value != null) { item["P1998_8_131"] = value; };
                value = context.Request.Form["LanguageName"]; if (value != null) { item["P1998_8_160" + Lang] = value; };
                value = context.Request.Form["LanguagePageGenerate"]; if (value != null) { item["P1998_8_236"] = value; };
                value = context.Request.Form["LanguagePageTemplate"]; if (value != null) { item["P1998_8_237"] = value; };
                value = context.Request.Form["LanguagePageID"]; if (value != null) { item["P1998_8_238"] = value; };
                value = context.Request.Form["LanguagePageExtension"]; if (value != null) { item["P1998_8_239"] = value; };
                value = context.Request.Form["CompanyID"]; if (value != null) { item["P1998_8_145"] = value; };
                value = context.Request.Form["CompanyName"]; if (value != null) { item["P1998_8_170" + Lang] = value; };
                value = context.Request.Form["CompanyPageGenerate"]; if (value != null) { item["P1998_8_232"] = value; };
                value = context.Request.Form["CompanyPageTemplate"]; if (value != null) { item["P1998_8_233"] = value; };
                value = context.Request.Form["CompanyPageID"]; if (value != null) { item["P1998_8_234"] = value; };
                value = context.Request.Form["CompanyPageExtension"]; if (value != null) { item["P1998_8_235"] = value; };
                // Premiere is passed on as text. Add only clears it when empty and never parses it
                // as a date.
                value = context.Request.Form["Premiere"]; if (value != null) { item["P1998_8_171"] = value; };
                value = context.Request.Form["Description"]; if (value != null) { item["P1998_8_132" + Lang] = value; };
                value = context.Request.Form["Picture"]; if (value != null) { item["P1998_8_133"] = value; };
                value = context.Request.Form["Thumbnail"]; if (value != null) { item["P1998_8_134"] = value; };
                value = context.Request.Form["MetaKeywords"]; if (value != null) { item["P1998_8_146" + Lang] = value; };
                value = context.Request.Form["MetaDescription"]; if (value != null) { item["P1998_8_147" + Lang] = value; };
                // HitCount, Up, Down, Error and the four Is flags below are not normalized by Add,
                // so they reach Dal.Add as the raw posted strings.
                value = context.Request.Form["HitCount"]; if (value != null) { item["P1998_8_139"] = value; };
                value = context.Request.Form["Up"]; if (value != null) { item["P1998_8_142"] = value; };
                value = context.Request.Form["Down"]; if (value != null) { item["P1998_8_143"] = value; };
                value = context.Request.Form["Error"]; if (value != null) { item["P1998_8_144"] = value; };
                value = context.Request.Form["IsRecommended"]; if (value != null) { item["P1998_8_151"] = value; };
                value = context.Request.Form["IsHeld"]; if (value != null) { item["P1998_8_152"] = value; };
                value = context.Request.Form["IsChecked"]; if (value != null) { item["P1998_8_148"] = value; };
                value = context.Request.Form["IsDeleted"]; if (value != null) { item["P1998_8_149"] = value; };
                value = context.Request.Form["TagNames"]; if (value != null) { item["P1998_8_162" + Lang] = value; };
                value = context.Request.Form["TagPageGenerates"]; if (value != null) { item["P1998_8_248"] = value; };
                value = context.Request.Form["TagPageTemplates"]; if (value != null) { item["P1998_8_249"] = value; };
                value = context.Request.Form["TagPageIDs"]; if (value != null) { item["P1998_8_250"] = value; };
                value = context.Request.Form["TagPageExtensions"]; if (value != null) { item["P1998_8_251"] = value; };
                value = context.Request.Form["DirectorNames"]; if (value != null) { item["P1998_8_164" + Lang] = value; };
                value = context.Request.Form["DirectorPageGenerates"]; if (value != null) { item["P1998_8_244"] = value; };
                value = context.Request.Form["DirectorPageTemplates"]; if (value != null) { item["P1998_8_245"] = value; };
                value = context.Request.Form["DirectorPageIDs"]; if (value != null) { item["P1998_8_246"] = value; };
                value = context.Request.Form["DirectorPageExtensions"]; if (value != null) { item["P1998_8_247"] = value; };
                value = context.Request.Form["ActorNames"]; if (value != null) { item["P1998_8_166" + Lang] = value; };
                value = context.Request.Form["ActorPageGenerates"]; if (value != null) { item["P1998_8_240"] = value; };
                value = context.Request.Form["ActorPageTemplates"]; if (value != null) { item["P1998_8_241"] = value; };
                value = context.Request.Form["ActorPageIDs"]; if (value != null) { item["P1998_8_242"] = value; };
                value = context.Request.Form["ActorPageExtensions"]; if (value != null) { item["P1998_8_243"] = value; };
                value = context.Request.Form["PageGenerate"]; if (value != null) { item["P1998_8_218"] = value; };
                value = context.Request.Form["PageTemplate"]; if (value != null) { item["P1998_8_219"] = value; };
                value = context.Request.Form["PageID"]; if (value != null) { item["P1998_8_220"] = value; };
                value = context.Request.Form["PageExtension"]; if (value != null) { item["P1998_8_221"] = value; };
                value = context.Request.Form["PageUrl"]; if (value != null) { item["P1998_8_222"] = value; };
                // CreateTime is posted as text. Add converts it with Convert.ToDateTime, and when
                // it is absent or empty Add uses the current time instead.
                value = context.Request.Form["CreateTime"]; if (value != null) { item["P1998_8_135"] = value; };
                // The service result is the Guid that Add set or parsed for the new record.
                result = Add(item);
                #endregion
            }
            else if (operation == "Modify")
            {
                #region Sample Code (Auto Generated)
                // The record is addressed by its integer ID from the query string, while the new
                // values come from the form body.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value;
                // Only posted fields enter changes, which gives a partial update. A field the
                // client leaves out keeps its stored value, while a field posted empty is cleared
                // to DBNull by Modify.
                value = context.Request.Form["Name"]; if (value != null) { changes["P1998_8_128" + Lang] = value; };
                value = context.Request.Form["Style"]; if (value != null) { changes["P1998_8_223"] = value; };
                value = context.Request.Form["CategoryID"]; if (value != null) { changes["P1998_8_129"] = value; };
                value = context.Request.Form["CategoryName"]; if (value != null) { changes["P1998_8_156" + Lang] = value; };
                value = context.Request.Form["CategoryPageGenerate"]; if (value != null) { changes["P1998_8_224"] = value; };
                value = context.Request.Form["CategoryPageTemplate"]; if (value != null) { changes["P1998_8_225"] = value; };
                value = context.Request.Form["CategoryPageID"]; if (value != null) { changes["P1998_8_226"] = value; };
                value = context.Request.Form["CategoryPageExtension"]; if (value != null) { changes["P1998_8_227"] = value; };
                value = context.Request.Form["RegionID"]; if (value != null) { changes["P1998_8_130"] = value; };
                value = context.Request.Form["RegionName"]; if (value != null) { changes["P1998_8_158" + Lang] = value; };
                value = context.Request.Form["RegionPageGenerate"]; if (value != null) { changes["P1998_8_228"] = value; };
                value = context.Request.Form["RegionPageTemplate"]; if (value != null) { changes["P1998_8_229"] = value; };
                value = context.Request.Form["RegionPageID"]; if (value != null) { changes["P1998_8_230"] = value; };
                value = context.Request.Form["RegionPageExtension"]; if (value != null) { changes["P1998_8_231"] = value; };
                value = context.Request.Form["LanguageID"]; if (value != null) { changes["P1998_8_131"] = value; };
                value = context.Request.Form["LanguageName"]; if (value != null) { changes["P1998_8_160" + Lang] = value; };
                value = context.Request.Form["LanguagePageGenerate"]; if (value != null) { changes["P1998_8_236"] = value; };
                value = context.Request.Form["LanguagePageTemplate"]; if (value != null) { changes["P1998_8_237"] = value; };
                value = context.Request.Form["LanguagePageID"]; if (value != null) { changes["P1998_8_238"] = value; };
                value = context.Request.Form["LanguagePageExtension"]; if (value != null) { changes["P1998_8_239"] = value; };
                value = context.Request.Form["CompanyID"]; if (value != null) { changes["P1998_8_145"] = value; };
                value = context.Request.Form["CompanyName"]; if (value != null) { changes["P1998_8_170" + Lang] = value; };
                value = context.Request.Form["CompanyPageGenerate"]; if (value != null) { changes["P1998_8_232"] = value; };
                value = context.Request.Form["CompanyPageTemplate"]; if (value != null) { changes["P1998_8_233"] = value; };
                value = context.Request.Form["CompanyPageID"]; if (value != null) { changes["P1998_8_234"] = value; };
                value = context.Request.Form["CompanyPageExtension"]; if (value != null) { changes["P1998_8_235"] = value; };
                value = context.Request.Form["Premiere"]; if (value != null) { changes["P1998_8_171"] = value; };
                value = context.Request.Form["Description"]; if (value != null) { changes["P1998_8_132" + Lang] = value; };
                value = context.Request.Form["Picture"]; if (value != null) { changes["P1998_8_133"] = value; };
                value = context.Request.Form["Thumbnail"]; if (value != null) { changes["P1998_8_134"] = value; };
                value = context.Request.Form["MetaKeywords"]; if (value != null) { changes["P1998_8_146" + Lang] = value; };
                value = context.Request.Form["MetaDescription"]; if (value != null) { changes["P1998_8_147" + Lang] = value; };
                value = context.Request.Form["HitCount"]; if (value != null) { changes["P1998_8_139"] = value; };
                value = context.Request.Form["Up"]; if (value != null) { changes["P1998_8_142"] = value; };
                value = context.Request.Form["Down"]; if (value != null) { changes["P1998_8_143"] = value; };
                value = context.Request.Form["Error"]; if (value != null) { changes["P1998_8_144"] = value; };
                value = context.Request.Form["IsRecommended"]; if (value != null) { changes["P1998_8_151"] = value; };
                value = context.Request.Form["IsHeld"]; if (value != null) { changes["P1998_8_152"] = value; };
                value = context.Request.Form["IsChecked"]; if (value != null) { changes["P1998_8_148"] = value; };
                value = context.Request.Form["IsDeleted"]; if (value != null) { changes["P1998_8_149"] = value; };
                value = context.Request.Form["TagNames"]; if (value != null) { changes["P1998_8_162" + Lang] = value; };
                value = context.Request.Form["TagPageGenerates"]; if (value != null) { changes["P1998_8_248"] = value; };
                value = context.Request.Form["TagPageTemplates"]; if (value != null) { changes["P1998_8_249"] = value; };
                value = context.Request.Form["TagPageIDs"]; if (value != null) { changes["P1998_8_250"] = value; };
                value = context.Request.Form["TagPageExtensions"]; if (value != null) { changes["P1998_8_251"] = value; };
                value = context.Request.Form["DirectorNames"]; if (value != null) { changes["P1998_8_164" + Lang] = value; };
                value = context.Request.Form["DirectorPageGenerates"]; if (value != null) { changes["P1998_8_244"] = value; };
                value = context.Request.Form["DirectorPageTemplates"]; if (value != null) { changes["P1998_8_245"] = value; };
                value = context.Request.Form["DirectorPageIDs"]; if (value != null) { changes["P1998_8_246"] = value; };
                value = context.Request.Form["DirectorPageExtensions"]; if (value != null) { changes["P1998_8_247"] = value; };
                value = context.Request.Form["ActorNames"]; if (value != null) { changes["P1998_8_166" + Lang] = value; };
                value = context.Request.Form["ActorPageGenerates"]; if (value != null) { changes["P1998_8_240"] = value; };
                value = context.Request.Form["ActorPageTemplates"]; if (value != null) { changes["P1998_8_241"] = value; };
                value = context.Request.Form["ActorPageIDs"]; if (value != null) { changes["P1998_8_242"] = value; };
                value = context.Request.Form["ActorPageExtensions"]; if (value != null) { changes["P1998_8_243"] = value; };
                value = context.Request.Form["PageGenerate"]; if (value != null) { changes["P1998_8_218"] = value; };
                value = context.Request.Form["PageTemplate"]; if (value != null) { changes["P1998_8_219"] = value; };
                value = context.Request.Form["PageID"]; if (value != null) { changes["P1998_8_220"] = value; };
                value = context.Request.Form["PageExtension"]; if (value != null) { changes["P1998_8_221"] = value; };
                value = context.Request.Form["PageUrl"]; if (value != null) { changes["P1998_8_222"] = value; };
                // UpdateTime takes the place of CreateTime. Modify converts it only when it is
                // present and never sets an update time itself, so an edit without this field
                // leaves the stored time unchanged.
                value = context.Request.Form["UpdateTime"]; if (value != null) { changes["P1998_8_136"] = value; };
                Modify(id, changes);
                #endregion
            }
            else if (operation == "Delete")
            {
                #region Sample Code (Auto Generated)
                // ID holds integer IDs joined by '|'. Empty segments are skipped, so "5|7||9"
                // deletes 5, 7 and 9 in that order. A non-numeric segment throws and stops the
                // loop, and deletions made before it stay done.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        // Before every deletion at an index above 0, the data object's work is
                        // ended and begun again with an empty database name and the same instance,
                        // language and right flag. The test uses the array index rather than a
                        // count of deletions, so with "|5" the restart also runs before the first
                        // real deletion.
                        if (i > 0)
                        {
                            Dal.EndWork();
                            Dal.BeginWork(InstanceID, Lang, CheckRight, string.Empty);
                        }

                        // Delete removes the movie's files and address rows, refreshes pages and
                        // finally the record itself.
                        Delete(Convert.ToInt32(ids[i]));
                    }
                }
                #endregion
            }
            else if (operation == "Recycle")
            {
                #region Sample Code (Auto Generated)
                // Uses the same '|' list handling as Delete, but without the EndWork and BeginWork
                // restart between items. Each ID still gets its own rights check, flag write and
                // page refresh.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Recycle(Convert.ToInt32(ids[i]));
                    }
                }
                #endregion
            }
            else if (operation == "Recover")
            {
                #region Sample Code (Auto Generated)
                // Recover clears the flag that Recycle sets, with the same list handling.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Recover(Convert.ToInt32(ids[i]));
                    }
                }
                #endregion
            }
            else if (operation == "Check")
            {
                #region Sample Code (Auto Generated)
                // Check and UnCheck set and clear the flag that Add fills from the IsChecked form
                // field.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Check(Convert.ToInt32(ids[i]));
                    }
                }
                #endregion
            }
            else if (operation == "UnCheck")
            {
                #region Sample Code (Auto Generated)
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        UnCheck(Convert.ToInt32(ids[i]));
                    }
                }
                #endregion
            }
            else if (operation == "Recommend")
            {
                #region Sample Code (Auto Generated)
                // Recommend and UnRecommend set and clear the flag that Add fills from
                // IsRecommended.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Recommend(Convert.ToInt32(ids[i]));
                    }
                }
                #endregion
            }
            else if (operation == "UnRecommend")
            {
                #region Sample Code (Auto Generated)
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        UnRecommend(Convert.ToInt32(ids[i]));
                    }
                }
                #endregion
            }
            else if (operation == "Hold")
            {
                #region Sample Code (Auto Generated)
                // Hold and UnHold set and clear the flag that Add fills from IsHeld.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Hold(Convert.ToInt32(ids[i]));
                    }
                }
                #endregion
            }
            else if (operation == "UnHold")
            {
                #region Sample Code (Auto Generated)
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        UnHold(Convert.ToInt32(ids[i]));
                    }
                }
                #endregion
            }
            else if (operation == "MoveRecommend")
            {
                #region Sample Code (Auto Generated)
                // From and To are integers passed to Dal.MoveRecommend unchanged. Afterwards only
                // the From record and its related pages are refreshed.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveRecommend(from, to);
                #endregion
            }
            else if (operation == "MoveHold")
            {
                #region Sample Code (Auto Generated)
                // Same as MoveRecommend, but for the hold ordering.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveHold(from, to);
                #endregion
            }
            else if (operation == "List")
            {
                #region Sample Code (Auto Generated)
                // Page and PageSize stay at -1 when absent and are passed on as-is. Condition and
                // Sort are raw query text handed to the data layer unchanged, or null when absent.
                string value = null;
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                {
                    page = Convert.ToInt32(value);
                }
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                {
                    pageSize = Convert.ToInt32(value);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
                #endregion
            }
            else if (operation == "IncrementHitCount")
            {
                #region Sample Code (Auto Generated)
                // The counter operations neither check rights nor refresh pages. They forward the
                // integer ID straight to the data object.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementHitCount(id);
                #endregion
            }
            else if (operation == "IncrementUp")
            {
                #region Sample Code (Auto Generated)
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementUp(id);
                #endregion
            }
            else if (operation == "IncrementDown")
            {
                #region Sample Code (Auto Generated)
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementDown(id);
                #endregion
            }
            else if (operation == "GetHitCount")
            {
                #region Sample Code (Auto Generated)
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // The count is returned boxed as the service result.
                result = GetHitCount(id);
                #endregion
            }
            else if (operation == "GetUp")
            {
                #region Sample Code (Auto Generated)
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetUp(id);
                #endregion
            }
            else if (operation == "GetDown")
            {
                #region Sample Code (Auto Generated)
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetDown(id);
                #endregion
            }
            else if (operation == "GetError")
            {
                #region Sample Code (Auto Generated)
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetError(id);
                #endregion
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                #region Sample Code (Auto Generated)
                // new Guid throws FormatException on malformed text and ArgumentNullException when
                // ID is missing. The result is the integer ID stored for that Guid.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(id);
                #endregion
            }
            else if (operation == "Replace")
            {
                #region Sample Code (Auto Generated)
                // Unlike the other operations, these three values come from the form body, not the
                // query string.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];
                Replace(property, from, to);
                #endregion
            }
            else if (operation == "CreateAllThumbnail")
            {
                // Rebuilds thumbnails for every movie record whose picture file exists. It takes
                // no request values.
                CreateAllThumbnail();
            }
            else
            {
                //method is not defined and Application must returns this message to DispatcherHandler so that notify this situation to client.
                throw new Exception("lang_header_param");
            }
            return result;
        }
        /// <summary>
        /// Reads Operation from HttpContext.Current instead of a passed context, so it must run
        /// within a request. uploadFile is passed by reference. With isLast false the chosen method
        /// rewrites it to the server path where the file should go. With isLast true the method
        /// treats it as the path of the stored file and records it.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];

            if (operation == "UploadPicture")
            {
                #region Sample Code (Auto Generated)
                UploadPicture(fieldName, ref uploadFile, isLast);
                #endregion
            }
            else if (operation == "UploadThumbnail")
            {
                #region Sample Code (Auto Generated)
                UploadThumbnail(fieldName, ref uploadFile, isLast);
                #endregion
            }
            else
            {
                //method is not defined and Application must returns this message to DispatcherHandler so that notify this situation to client.
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// Reloads the movie with Dal.Get, so the record must still exist; this is why Delete calls
        /// it before removing the row. The movie's own page is refreshed first from its four page
        /// keys. When justObject is false, the pages of its category and category ancestors, its
        /// region and region ancestors, its language, and each listed actor, director and tag
        /// follow.
        /// </summary>
        private void SmartUpdate(object id, bool justObject)
        {
            //برای اینکه تغییر در صفحات از این فعالیت تاثیر نگیرد حق دسترسی برای این بخش خاموش می گردد
            Dal.CheckRight = false;

            // id may be the integer ID or, when called from Add, the record Guid. Both are passed
            // to Dal.Get as object.
            Dictionary<string, object> obj = Dal.Get(id);

            //بروزرسانی خود شی جاری
            base.SmartUpdate("Movie", obj["P1998_8_220"], obj["P1998_8_221"], obj["P1998_8_218"], obj["P1998_8_219"], justObject);

            // Every caller in this class passes false, so related pages are always refreshed here.
            if (!justObject)
            {
				//بروزرسانی دسته مربوط به این محصول
				if (obj["P1998_8_226"] != DBNull.Value)
				{
					// The category page is refreshed from the copies held on the movie (keys 224
					// to 227), not from the category record. Only ancestors are read from category
					// records.
					base.SmartUpdate("MovieCategory", obj["P1998_8_226"], obj["P1998_8_227"], obj["P1998_8_224"],
						obj["P1998_8_225"], false);

					// A separate category object is created without rights checking and is
					// disposed by the using block.
					using (IMovieCategory category = (IMovieCategory)Manager.CreateObject("MovieCategory", InstanceID, Lang, false))
					{
						Dictionary<string, object> cate = category.Get(obj["P1998_8_226"]);
						// Walks up the parent chain. Each pass loads the parent named by the
						// current category's P1998_7_76 and refreshes its page, and the walk stops
						// once that value equals Guid.Empty. For category C with parent B and root
						// A (whose parent is Guid.Empty), the loop refreshes B and then A; C was
						// already refreshed above from the movie's copy.
						while (!object.Equals(cate["P1998_7_76"], Guid.Empty))
						{
							cate = category.Get(cate["P1998_7_76"]);
							base.SmartUpdate("MovieCategory", cate["P1998_7_271"], cate["P1998_7_272"], cate["P1998_7_269"],
								cate["P1998_7_270"], false);
						}
					}
				}

				//بروزرسانی کشور مربوط به این محصول
				if (obj["P1998_8_230"] != DBNull.Value)
                {
                    // The region follows the same pattern. The movie's copy refreshes the region
                    // page, then the loop climbs parents through P1998_2_16 until that value
                    // equals Guid.Empty.
                    base.SmartUpdate("Region", obj["P1998_8_230"], obj["P1998_8_231"], obj["P1998_8_228"],
                        obj["P1998_8_229"], false);
					//به روز رسانی همه مسیر بالا دسته
                    using (IRegion region = (IRegion)Manager.CreateObject("Region", InstanceID, Lang, false))
                    {
                        Dictionary<string, object> cate = region.Get(obj["P1998_8_230"]);
                        while (!object.Equals(cate["P1998_2_16"], Guid.Empty))
                        {
                            cate = region.Get(cate["P1998_2_16"]);
                            base.SmartUpdate("Region", cate["P1998_2_290"], cate["P1998_2_291"], cate["P1998_2_288"],
                                                            cate["P1998_2_289"], false);
                        }
                    }
                }

				//بروزرسانی زبان مربوط به این محصول
				if (obj["P1998_8_238"] != DBNull.Value)
                {
                    // Language pages have no parent walk, so only the one page is refreshed.
                    base.SmartUpdate("Language", obj["P1998_8_238"], obj["P1998_8_239"], obj["P1998_8_236"],
                        obj["P1998_8_237"], false);
                }
                
				//بازیگر
				if (obj["P1998_8_242"].ToString().Length > 0)
                {
                    // The four actor strings are parallel '|' lists read by index, so segment i of
                    // each belongs to the same actor page. If any of the other three lists has
                    // fewer segments than the ID list, indexing throws IndexOutOfRangeException.
                    // With IDs "10||12", index 1 is skipped and pages 10 and 12 use segments 0 and
                    // 2 of the other lists.
                    string[] actorPageID = obj["P1998_8_242"].ToString().Split('|');
                    string[] actorPageExtension = obj["P1998_8_243"].ToString().Split('|');
                    string[] actorPageGenerate = obj["P1998_8_240"].ToString().Split('|');
                    string[] actorPageTemplate = obj["P1998_8_241"].ToString().Split('|');

                    for (int i = 0; i < actorPageID.Length; i++)
                    {
                        if (actorPageID[i] != "")
                        {
                            base.SmartUpdate("Actor", actorPageID[i], actorPageExtension[i], actorPageGenerate[i], actorPageTemplate[i], false);
                        }
                    }
                }
				//کارگردان
				if (obj["P1998_8_246"].ToString().Length > 0)
				{
					// Directors use the same parallel-list handling as actors, over the director
					// keys.
					string[] directorPageID = obj["P1998_8_246"].ToString().Split('|');
					string[] directorPageExtension = obj["P1998_8_247"].ToString().Split('|');
					string[] directorPageGenerate = obj["P1998_8_244"].ToString().Split('|');
					string[] directorPageTemplate = obj["P1998_8_245"].ToString().Split('|');

					for (int i = 0; i < directorPageID.Length; i++)
					{
						if (directorPageID[i] != "")
						{
							base.SmartUpdate("Director", directorPageID[i], directorPageExtension[i], directorPageGenerate[i], directorPageTemplate[i], false);
						}
					}
				}
				//تگ
				if (obj["P1998_8_250"].ToString().Length > 0)
				{
					// Tags use the same parallel-list handling, over the tag keys.
					string[] tagPageID = obj["P1998_8_250"].ToString().Split('|');
					string[] tagPageExtension = obj["P1998_8_251"].ToString().Split('|');
					string[] tagPageGenerate = obj["P1998_8_248"].ToString().Split('|');
					string[] tagPageTemplate = obj["P1998_8_249"].ToString().Split('|');

					for (int i = 0; i < tagPageID.Length; i++)
					{
						if (tagPageID[i] != "")
						{
							base.SmartUpdate("Tag", tagPageID[i], tagPageExtension[i], tagPageGenerate[i], tagPageTemplate[i], false);
						}
					}
				}
			}

            //پایان عملیات بروزرسانی
            base.SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// دریافت شناسه داخلی بر اساس شناسه خارجی
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Maps a record Guid to its integer ID through the data object without a rights check.
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// دریافت شناسه خارجی بر اساس شناسه داخلی
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // Maps an integer ID to its Guid. Every rights check on an existing record in this
            // class uses it, because ValidateRight takes a Guid.
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// دریافت کردن یک شی از نوع پایگاه داده بر اساس شناسه
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Dictionary<string, object> Get(object id)
        {
            // With CheckRight set, the ID is first turned into a Guid so ValidateRight can judge
            // the call against that record. The record is then read as a string-keyed dictionary.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            Dictionary<string, object> val = Dal.Get(id);
            return val;
        }

        /// <summary>
        /// اضافه کردن یک شی از نوع پایگاه داده
        /// </summary>
        /// <param name="item"></param>
        public Guid Add(Dictionary<string, object> item)
        {
            #region Sample Code (Auto Generated)
            // The rights check uses Guid.Empty because the record does not exist yet.
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            // Ensures the record Guid. A missing or empty value gets a new Guid, a string is
            // parsed (malformed text throws FormatException), and a Guid passes through. The key
            // is set before Dal.Add in every case, and its value is what Add returns.
            if (!item.ContainsKey("P1998_8_126") || item["P1998_8_126"].ToString() == string.Empty)
            {
                item["P1998_8_126"] = System.Guid.NewGuid();
            }
            else if (!(item["P1998_8_126"] is Guid))
            {
                item["P1998_8_126"] = new Guid(item["P1998_8_126"].ToString());
            }

            // Every text key below follows one rule: when present, a null or empty string becomes
            // DBNull and any other string is kept. The (string) cast needs a string or null, so a
            // value of another type, including a DBNull a caller already set, throws
            // InvalidCastException.
            if (item.ContainsKey("P1998_8_223"))
            {
                string style = (string)item["P1998_8_223"];
                if (string.IsNullOrEmpty(style))
                {
                    item["P1998_8_223"] = DBNull.Value;
                }
            }
            // Reference IDs follow a second rule. Empty text or the text form of Guid.Empty
            // becomes DBNull, and anything else is parsed as a Guid. Because ToString is used, a
            // Guid value also passes, but a null value throws NullReferenceException.
            if (item.ContainsKey("P1998_8_129"))
            {
                string categoryId = item["P1998_8_129"].ToString();
                if (categoryId == string.Empty || categoryId == Guid.Empty.ToString())
                    item["P1998_8_129"] = DBNull.Value;
                else
                    item["P1998_8_129"] = new Guid(categoryId);
            }
            if (item.ContainsKey("P1998_8_156" + Lang))
            {
                string categoryName = (string)item["P1998_8_156" + Lang];
                if (string.IsNullOrEmpty(categoryName))
                {
                    item["P1998_8_156" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_224"))
            {
                string categoryPageGenerate = (string)item["P1998_8_224"];
                if (string.IsNullOrEmpty(categoryPageGenerate))
                {
                    item["P1998_8_224"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_225"))
            {
                string categoryPageTemplate = (string)item["P1998_8_225"];
                if (string.IsNullOrEmpty(categoryPageTemplate))
                {
                    item["P1998_8_225"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_226"))
            {
                string categoryPageId = (string)item["P1998_8_226"];
                if (string.IsNullOrEmpty(categoryPageId))
                {
                    item["P1998_8_226"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_227"))
            {
                string categoryPageExtension = (string)item["P1998_8_227"];
                if (string.IsNullOrEmpty(categoryPageExtension))
                {
                    item["P1998_8_227"] = DBNull.Value;
                }
            }
            // The region, language (P1998_8_131) and company (P1998_8_145) references below use
            // the same Guid rule as the category reference.
            if (item.ContainsKey("P1998_8_130"))
            {
                string regionId = item["P1998_8_130"].ToString();
                if (regionId == string.Empty || regionId == Guid.Empty.ToString())
                    item["P1998_8_130"] = DBNull.Value;
                else
                    item["P1998_8_130"] = new Guid(regionId);
            }
            if (item.ContainsKey("P1998_8_158" + Lang))
            {
                string regionName = (string)item["P1998_8_158" + Lang];
                if (string.IsNullOrEmpty(regionName))
                {
                    item["P1998_8_158" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_228"))
            {
                string regionPageGenerate = (string)item["P1998_8_228"];
                if (string.IsNullOrEmpty(regionPageGenerate))
                {
                    item["P1998_8_228"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_229"))
            {
                string regionPageTemplate = (string)item["P1998_8_229"];
                if (string.IsNullOrEmpty(regionPageTemplate))
                {
                    item["P1998_8_229"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_230"))
            {
                string regionPageId = (string)item["P1998_8_230"];
                if (string.IsNullOrEmpty(regionPageId))
                {
                    item["P1998_8_230"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_231"))
            {
                string regionPageExtension = (string)item["P1998_8_231"];
                if (string.IsNullOrEmpty(regionPageExtension))
                {
                    item["P1998_8_231"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_131"))
            {
                string languageId = item["P1998_8_131"].ToString();
                if (languageId == string.Empty || languageId == Guid.Empty.ToString())
                    item["P1998_8_131"] = DBNull.Value;
                else
                    item["P1998_8_131"] = new Guid(languageId);
            }
            if (item.ContainsKey("P1998_8_160" + Lang))
            {
                string languageName = (string)item["P1998_8_160" + Lang];
                if (string.IsNullOrEmpty(languageName))
                {
                    item["P1998_8_160" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_236"))
            {
                string languagePageGenerate = (string)item["P1998_8_236"];
                if (string.IsNullOrEmpty(languagePageGenerate))
                {
                    item["P1998_8_236"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_237"))
            {
                string languagePageTemplate = (string)item["P1998_8_237"];
                if (string.IsNullOrEmpty(languagePageTemplate))
                {
                    item["P1998_8_237"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_238"))
            {
                string languagePageId = (string)item["P1998_8_238"];
                if (string.IsNullOrEmpty(languagePageId))
                {
                    item["P1998_8_238"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_239"))
            {
                string languagePageExtension = (string)item["P1998_8_239"];
                if (string.IsNullOrEmpty(languagePageExtension))
                {
                    item["P1998_8_239"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_145"))
            {
                string companyId = item["P1998_8_145"].ToString();
                if (companyId == string.Empty || companyId == Guid.Empty.ToString())
                    item["P1998_8_145"] = DBNull.Value;
                else
                    item["P1998_8_145"] = new Guid(companyId);
            }
            if (item.ContainsKey("P1998_8_170" + Lang))
            {
                string companyName = (string)item["P1998_8_170" + Lang];
                if (string.IsNullOrEmpty(companyName))
                {
                    item["P1998_8_170" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_232"))
            {
                string companyPageGenerate = (string)item["P1998_8_232"];
                if (string.IsNullOrEmpty(companyPageGenerate))
                {
                    item["P1998_8_232"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_233"))
            {
                string companyPageTemplate = (string)item["P1998_8_233"];
                if (string.IsNullOrEmpty(companyPageTemplate))
                {
                    item["P1998_8_233"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_234"))
            {
                string companyPageId = (string)item["P1998_8_234"];
                if (string.IsNullOrEmpty(companyPageId))
                {
                    item["P1998_8_234"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_235"))
            {
                string companyPageExtension = (string)item["P1998_8_235"];
                if (string.IsNullOrEmpty(companyPageExtension))
                {
                    item["P1998_8_235"] = DBNull.Value;
                }
            }
            // Premiere is only checked for emptiness. A non-empty value is passed on as an
            // unparsed string.
            if (item.ContainsKey("P1998_8_171"))
            {
                string premiere = (string)item["P1998_8_171"];
                if (string.IsNullOrEmpty(premiere))
                {
                    item["P1998_8_171"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_132" + Lang))
            {
                string description = (string)item["P1998_8_132" + Lang];
                if (string.IsNullOrEmpty(description))
                {
                    item["P1998_8_132" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_146" + Lang))
            {
                string metaKeywords = (string)item["P1998_8_146" + Lang];
                if (string.IsNullOrEmpty(metaKeywords))
                {
                    item["P1998_8_146" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_147" + Lang))
            {
                string metaDescription = (string)item["P1998_8_147" + Lang];
                if (string.IsNullOrEmpty(metaDescription))
                {
                    item["P1998_8_147" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_162" + Lang))
            {
                string tagNames = (string)item["P1998_8_162" + Lang];
                if (string.IsNullOrEmpty(tagNames))
                {
                    item["P1998_8_162" + Lang] = DBNull.Value;
                }
            }
            // The tag, director and actor '|' list strings are stored whole. SmartUpdate later
            // splits them and reads them by index, so their segments must stay aligned with the ID
            // list.
            if (item.ContainsKey("P1998_8_248"))
            {
                string tagPageGenerates = (string)item["P1998_8_248"];
                if (string.IsNullOrEmpty(tagPageGenerates))
                {
                    item["P1998_8_248"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_249"))
            {
                string tagPageTemplates = (string)item["P1998_8_249"];
                if (string.IsNullOrEmpty(tagPageTemplates))
                {
                    item["P1998_8_249"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_250"))
            {
                string tagPageIDs = (string)item["P1998_8_250"];
                if (string.IsNullOrEmpty(tagPageIDs))
                {
                    item["P1998_8_250"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_251"))
            {
                string tagPageExtensions = (string)item["P1998_8_251"];
                if (string.IsNullOrEmpty(tagPageExtensions))
                {
                    item["P1998_8_251"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_164" + Lang))
            {
                string directorNames = (string)item["P1998_8_164" + Lang];
                if (string.IsNullOrEmpty(directorNames))
                {
                    item["P1998_8_164" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_244"))
            {
                string directorPageGenerates = (string)item["P1998_8_244"];
                if (string.IsNullOrEmpty(directorPageGenerates))
                {
                    item["P1998_8_244"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_245"))
            {
                string directorPageTemplates = (string)item["P1998_8_245"];
                if (string.IsNullOrEmpty(directorPageTemplates))
                {
                    item["P1998_8_245"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_246"))
            {
                string directorPageIDs = (string)item["P1998_8_246"];
                if (string.IsNullOrEmpty(directorPageIDs))
                {
                    item["P1998_8_246"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_247"))
            {
                string directorPageExtensions = (string)item["P1998_8_247"];
                if (string.IsNullOrEmpty(directorPageExtensions))
                {
                    item["P1998_8_247"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_166" + Lang))
            {
                string actorNames = (string)item["P1998_8_166" + Lang];
                if (string.IsNullOrEmpty(actorNames))
                {
                    item["P1998_8_166" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_240"))
            {
                string actorPageGenerates = (string)item["P1998_8_240"];
                if (string.IsNullOrEmpty(actorPageGenerates))
                {
                    item["P1998_8_240"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_241"))
            {
                string actorPageTemplates = (string)item["P1998_8_241"];
                if (string.IsNullOrEmpty(actorPageTemplates))
                {
                    item["P1998_8_241"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_242"))
            {
                string actorPageIDs = (string)item["P1998_8_242"];
                if (string.IsNullOrEmpty(actorPageIDs))
                {
                    item["P1998_8_242"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_243"))
            {
                string actorPageExtensions = (string)item["P1998_8_243"];
                if (string.IsNullOrEmpty(actorPageExtensions))
                {
                    item["P1998_8_243"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_218"))
            {
                string pageGenerate = (string)item["P1998_8_218"];
                if (string.IsNullOrEmpty(pageGenerate))
                {
                    item["P1998_8_218"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_219"))
            {
                string pageTemplate = (string)item["P1998_8_219"];
                if (string.IsNullOrEmpty(pageTemplate))
                {
                    item["P1998_8_219"] = DBNull.Value;
                }
            }
            // Whether this key is present after normalization decides whether Add refreshes pages.
            // Presence counts, not value, so a page ID posted empty still triggers the refresh.
            if (item.ContainsKey("P1998_8_220"))
            {
                string pageId = (string)item["P1998_8_220"];
                if (string.IsNullOrEmpty(pageId))
                {
                    item["P1998_8_220"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_221"))
            {
                string pageExtension = (string)item["P1998_8_221"];
                if (string.IsNullOrEmpty(pageExtension))
                {
                    item["P1998_8_221"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1998_8_222"))
            {
                string pageUrl = (string)item["P1998_8_222"];
                if (string.IsNullOrEmpty(pageUrl))
                {
                    item["P1998_8_222"] = DBNull.Value;
                }
            }
            #endregion

            // When Manager.User returns a dictionary, its Name and ID stamp the creator keys, and
            // ID must be Guid text or new Guid throws. With no user, whatever the caller put under
            // these keys is kept.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                item["P1998_8_167"] = user["Name"];
                item["P1998_8_137"] = new Guid(user["ID"]);
            }
            // A supplied, non-empty creation time is converted with Convert.ToDateTime under the
            // current culture, so the day and month order in the text follows that culture.
            // Otherwise the current local time is used.
            if (item.ContainsKey("P1998_8_135") && item["P1998_8_135"] != null && item["P1998_8_135"].ToString() != string.Empty)
            {
                item["P1998_8_135"] = Convert.ToDateTime(item["P1998_8_135"]);
            }
            else
            {
                item["P1998_8_135"] = DateTime.Now;
            }

            // This time key is set to now on every Add, overriding any value the caller passed.
            item["P1998_8_136"] = DateTime.Now;
            // At this point item holds DBNull for cleared fields, typed Guids and DateTimes, and
            // raw strings for keys not normalized above.
            Dal.Add(item);

			//بروزرسانی اطلاعات
			if (item.ContainsKey("P1998_8_220"))
			    SmartUpdate(item["P1998_8_126"], false);
            // The Guid returned is the one set or parsed at the start of Add, not one read back
            // from storage.
            return (Guid)item["P1998_8_126"];
        }

        /// <summary>
        /// اصلاح محصول
        /// </summary>
        /// <param name="id"></param>
        /// <param name="changes"></param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            #region Sample Code (Auto Generated)
            // Modify normalizes the same keys as Add, but only those present in changes. It never
            // creates a record Guid or a creation time.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey("P1998_8_223"))
            {
                string style = (string)changes["P1998_8_223"];
                if (string.IsNullOrEmpty(style))
                {
                    changes["P1998_8_223"] = DBNull.Value;
                }
            }
            // Reference IDs are cleared or parsed exactly as in Add, and the same holds for the
            // region, language and company keys below.
            if (changes.ContainsKey("P1998_8_129"))
            {
                string categoryId = changes["P1998_8_129"].ToString();
                if (categoryId == string.Empty || categoryId == Guid.Empty.ToString())
                    changes["P1998_8_129"] = DBNull.Value;
                else
                    changes["P1998_8_129"] = new Guid(categoryId);
            }
            if (changes.ContainsKey("P1998_8_156" + Lang))
            {
                string categoryName = (string)changes["P1998_8_156" + Lang];
                if (string.IsNullOrEmpty(categoryName))
                {
                    changes["P1998_8_156" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_224"))
            {
                string categoryPageGenerate = (string)changes["P1998_8_224"];
                if (string.IsNullOrEmpty(categoryPageGenerate))
                {
                    changes["P1998_8_224"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_225"))
            {
                string categoryPageTemplate = (string)changes["P1998_8_225"];
                if (string.IsNullOrEmpty(categoryPageTemplate))
                {
                    changes["P1998_8_225"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_226"))
            {
                string categoryPageId = (string)changes["P1998_8_226"];
                if (string.IsNullOrEmpty(categoryPageId))
                {
                    changes["P1998_8_226"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_227"))
            {
                string categoryPageExtension = (string)changes["P1998_8_227"];
                if (string.IsNullOrEmpty(categoryPageExtension))
                {
                    changes["P1998_8_227"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_130"))
            {
                string regionId = changes["P1998_8_130"].ToString();
                if (regionId == string.Empty || regionId == Guid.Empty.ToString())
                    changes["P1998_8_130"] = DBNull.Value;
                else
                    changes["P1998_8_130"] = new Guid(regionId);
            }
            if (changes.ContainsKey("P1998_8_158" + Lang))
            {
                string regionName = (string)changes["P1998_8_158" + Lang];
                if (string.IsNullOrEmpty(regionName))
                {
                    changes["P1998_8_158" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_228"))
            {
                string regionPageGenerate = (string)changes["P1998_8_228"];
                if (string.IsNullOrEmpty(regionPageGenerate))
                {
                    changes["P1998_8_228"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_229"))
            {
                string regionPageTemplate = (string)changes["P1998_8_229"];
                if (string.IsNullOrEmpty(regionPageTemplate))
                {
                    changes["P1998_8_229"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_230"))
            {
                string regionPageId = (string)changes["P1998_8_230"];
                if (string.IsNullOrEmpty(regionPageId))
                {
                    changes["P1998_8_230"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_231"))
            {
                string regionPageExtension = (string)changes["P1998_8_231"];
                if (string.IsNullOrEmpty(regionPageExtension))
                {
                    changes["P1998_8_231"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_131"))
            {
                string languageId = changes["P1998_8_131"].ToString();
                if (languageId == string.Empty || languageId == Guid.Empty.ToString())
                    changes["P1998_8_131"] = DBNull.Value;
                else
                    changes["P1998_8_131"] = new Guid(languageId);
            }
            if (changes.ContainsKey("P1998_8_160" + Lang))
            {
                string languageName = (string)changes["P1998_8_160" + Lang];
                if (string.IsNullOrEmpty(languageName))
                {
                    changes["P1998_8_160" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_236"))
            {
                string languagePageGenerate = (string)changes["P1998_8_236"];
                if (string.IsNullOrEmpty(languagePageGenerate))
                {
                    changes["P1998_8_236"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_237"))
            {
                string languagePageTemplate = (string)changes["P1998_8_237"];
                if (string.IsNullOrEmpty(languagePageTemplate))
                {
                    changes["P1998_8_237"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_238"))
            {
                string languagePageId = (string)changes["P1998_8_238"];
                if (string.IsNullOrEmpty(languagePageId))
                {
                    changes["P1998_8_238"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_239"))
            {
                string languagePageExtension = (string)changes["P1998_8_239"];
                if (string.IsNullOrEmpty(languagePageExtension))
                {
                    changes["P1998_8_239"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_145"))
            {
                string companyId = changes["P1998_8_145"].ToString();
                if (companyId == string.Empty || companyId == Guid.Empty.ToString())
                    changes["P1998_8_145"] = DBNull.Value;
                else
                    changes["P1998_8_145"] = new Guid(companyId);
            }
            if (changes.ContainsKey("P1998_8_170" + Lang))
            {
                string companyName = (string)changes["P1998_8_170" + Lang];
                if (string.IsNullOrEmpty(companyName))
                {
                    changes["P1998_8_170" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_232"))
            {
                string companyPageGenerate = (string)changes["P1998_8_232"];
                if (string.IsNullOrEmpty(companyPageGenerate))
                {
                    changes["P1998_8_232"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_233"))
            {
                string companyPageTemplate = (string)changes["P1998_8_233"];
                if (string.IsNullOrEmpty(companyPageTemplate))
                {
                    changes["P1998_8_233"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_234"))
            {
                string companyPageId = (string)changes["P1998_8_234"];
                if (string.IsNullOrEmpty(companyPageId))
                {
                    changes["P1998_8_234"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_235"))
            {
                string companyPageExtension = (string)changes["P1998_8_235"];
                if (string.IsNullOrEmpty(companyPageExtension))
                {
                    changes["P1998_8_235"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_171"))
            {
                string premiere = (string)changes["P1998_8_171"];
                if (string.IsNullOrEmpty(premiere))
                {
                    changes["P1998_8_171"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_132" + Lang))
            {
                string description = (string)changes["P1998_8_132" + Lang];
                if (string.IsNullOrEmpty(description))
                {
                    changes["P1998_8_132" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_146" + Lang))
            {
                string metaKeywords = (string)changes["P1998_8_146" + Lang];
                if (string.IsNullOrEmpty(metaKeywords))
                {
                    changes["P1998_8_146" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_147" + Lang))
            {
                string metaDescription = (string)changes["P1998_8_147" + Lang];
                if (string.IsNullOrEmpty(metaDescription))
                {
                    changes["P1998_8_147" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_162" + Lang))
            {
                string tagNames = (string)changes["P1998_8_162" + Lang];
                if (string.IsNullOrEmpty(tagNames))
                {
                    changes["P1998_8_162" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_248"))
            {
                string tagPageGenerates = (string)changes["P1998_8_248"];
                if (string.IsNullOrEmpty(tagPageGenerates))
                {
                    changes["P1998_8_248"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_249"))
            {
                string tagPageTemplates = (string)changes["P1998_8_249"];
                if (string.IsNullOrEmpty(tagPageTemplates))
                {
                    changes["P1998_8_249"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_250"))
            {
                string tagPageIDs = (string)changes["P1998_8_250"];
                if (string.IsNullOrEmpty(tagPageIDs))
                {
                    changes["P1998_8_250"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_251"))
            {
                string tagPageExtensions = (string)changes["P1998_8_251"];
                if (string.IsNullOrEmpty(tagPageExtensions))
                {
                    changes["P1998_8_251"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_164" + Lang))
            {
                string directorNames = (string)changes["P1998_8_164" + Lang];
                if (string.IsNullOrEmpty(directorNames))
                {
                    changes["P1998_8_164" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_244"))
            {
                string directorPageGenerates = (string)changes["P1998_8_244"];
                if (string.IsNullOrEmpty(directorPageGenerates))
                {
                    changes["P1998_8_244"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_245"))
            {
                string directorPageTemplates = (string)changes["P1998_8_245"];
                if (string.IsNullOrEmpty(directorPageTemplates))
                {
                    changes["P1998_8_245"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_246"))
            {
                string directorPageIDs = (string)changes["P1998_8_246"];
                if (string.IsNullOrEmpty(directorPageIDs))
                {
                    changes["P1998_8_246"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_247"))
            {
                string directorPageExtensions = (string)changes["P1998_8_247"];
                if (string.IsNullOrEmpty(directorPageExtensions))
                {
                    changes["P1998_8_247"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_166" + Lang))
            {
                string actorNames = (string)changes["P1998_8_166" + Lang];
                if (string.IsNullOrEmpty(actorNames))
                {
                    changes["P1998_8_166" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_240"))
            {
                string actorPageGenerates = (string)changes["P1998_8_240"];
                if (string.IsNullOrEmpty(actorPageGenerates))
                {
                    changes["P1998_8_240"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_241"))
            {
                string actorPageTemplates = (string)changes["P1998_8_241"];
                if (string.IsNullOrEmpty(actorPageTemplates))
                {
                    changes["P1998_8_241"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_242"))
            {
                string actorPageIDs = (string)changes["P1998_8_242"];
                if (string.IsNullOrEmpty(actorPageIDs))
                {
                    changes["P1998_8_242"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_243"))
            {
                string actorPageExtensions = (string)changes["P1998_8_243"];
                if (string.IsNullOrEmpty(actorPageExtensions))
                {
                    changes["P1998_8_243"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_218"))
            {
                string pageGenerate = (string)changes["P1998_8_218"];
                if (string.IsNullOrEmpty(pageGenerate))
                {
                    changes["P1998_8_218"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_219"))
            {
                string pageTemplate = (string)changes["P1998_8_219"];
                if (string.IsNullOrEmpty(pageTemplate))
                {
                    changes["P1998_8_219"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_220"))
            {
                string pageId = (string)changes["P1998_8_220"];
                if (string.IsNullOrEmpty(pageId))
                {
                    changes["P1998_8_220"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_221"))
            {
                string pageExtension = (string)changes["P1998_8_221"];
                if (string.IsNullOrEmpty(pageExtension))
                {
                    changes["P1998_8_221"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1998_8_222"))
            {
                string pageUrl = (string)changes["P1998_8_222"];
                if (string.IsNullOrEmpty(pageUrl))
                {
                    changes["P1998_8_222"] = DBNull.Value;
                }
            }
            #endregion

            // Stamps the editor on different keys from the creator keys Add uses, so the creator
            // stays as first recorded.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                changes["P1998_8_168"] = user["Name"];
                changes["P1998_8_138"] = new Guid(user["ID"]);
            }
            // Only a supplied update time is converted, using the current culture; none is
            // generated here.
            if (changes.ContainsKey("P1998_8_136"))
            {
                changes["P1998_8_136"] = Convert.ToDateTime(changes["P1998_8_136"]);
            }
            // Writes only the keys in changes, then refreshes the movie's page and those of
            // everything linked to it.
            Dal.Modify(id, changes);

			//بروزرسانی
			SmartUpdate(id, false);
        }

        /// <summary>
        /// حذف کردن محصول
        /// </summary>
        /// <param name="id"></param>
        public void Delete(int id)
        {
            // The rights check targets the existing record's Guid.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Reads through Get rather than Dal.Get, so with CheckRight set the Get right is
            // checked as well. The file and address steps below index into this record.
            Dictionary<string, object> item = Get(id);
            #region حذف فایل های مرتبط
            Dictionary<string, string> dic = null;
            // InstanceConfig is opened without rights checking only to read basic settings, and is
            // disposed right away. dic supplies the thumbnail and picture folders.
            using (InstanceConfig cfg = new InstanceConfig(InstanceID, Lang, false, null))
            {
                dic = cfg.GetBasicSettings();
            }
            // A stored file is deleted only when its path starts with "/", resolves inside the
            // configured folder and exists on disk, so external addresses and paths elsewhere are
            // left alone. The thumbnail key pairs with folder P1998_1_10 and the picture key with
            // P1998_1_11, the same folders UploadThumbnail and UploadPicture write to.
            string pic = item["P1998_8_134"].ToString();
            if (pic.StartsWith("/") && IsUnderFolder(Manager, pic, dic["P1998_1_10"]) && File.Exists(Manager.MapPath(pic)))   //حذف فایلی که در کارگزار است
                File.Delete(Manager.MapPath(pic));
            pic = item["P1998_8_133"].ToString();
            if (pic.StartsWith("/") && IsUnderFolder(Manager, pic, dic["P1998_1_11"]) && File.Exists(Manager.MapPath(pic)))   //حذف فایلی که در کارگزار است
                File.Delete(Manager.MapPath(pic));
            #endregion

            #region حذف آدرس اینترنتی این مورد
            // Every address row whose movie key equals this movie's Guid is deleted through the
            // Url object, which also removes its pack file and refreshes pages. This must run
            // while the movie row still exists, because Url's SmartUpdate reloads the parent
            // movie.
            using (QuanoRen.MovieModule.Movie.IUrl url = (QuanoRen.MovieModule.Movie.IUrl)Manager.CreateObject("Movie.Url", InstanceID, Lang, CheckRight))
            {
                // List(-1, -1, ...) returns all matching rows rather than one page.
                DataTable dt = url.List(-1, -1, string.Format("P1998_10_98={0}", item["P1998_8_126"]), null);
                foreach (DataRow dr in dt.Rows)
                {
                    url.Delete((int)dr["P1998_10_97"]);
                }
            }
            #endregion

            //بروزرسانی
            SmartUpdate(id, false);

            // The row is removed last because SmartUpdate above and the address deletions both
            // read it.
            Dal.Delete(id);
        }

        /// <summary>
        /// انتقال به سطل زباله
        /// </summary>
        /// <param name="id"></param>
        public void Recycle(int id)
        {
            // Recycling only sets the flag that Add fills from IsDeleted. The record and its files
            // stay in place, and Recover sets the flag back.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }

            Dictionary<string, object> props = new Dictionary<string, object>();
            props["P1998_8_149"] = true;
            Dal.Modify(id, props);

            //بروزرسانی
            SmartUpdate(id, false);
        }

        /// <summary>
        /// بیرون کشیدن از سطل زباله
        /// </summary>
        /// <param name="id"></param>
        public void Recover(int id)
        {
            // Recover writes false to the same flag Recycle sets and refreshes the same pages.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }

            Dictionary<string, object> props = new Dictionary<string, object>();
            props["P1998_8_149"] = false;
            Dal.Modify(id, props);

            //بروزرسانی
            SmartUpdate(id, false);
        }

        /// <summary>
        /// تاییده کردن یک مورد
        /// </summary>
        /// <param name="id"></param>
        public void Check(int id)
        {
            // Setting the flag through Dal.Modify skips the normalization and editor stamp that
            // Modify applies.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }

            Dictionary<string, object> props = new Dictionary<string, object>();
            props["P1998_8_148"] = true;
            Dal.Modify(id, props);

            //بروزرسانی
            SmartUpdate(id, false);
        }

        /// <summary>
        /// لغو تابیید یک مورد
        /// </summary>
        /// <param name="id"></param>
        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> props = new Dictionary<string, object>();
            props["P1998_8_148"] = false;
            Dal.Modify(id, props);

            //بروزرسانی
            SmartUpdate(id, false);
        }

        /// <summary>
        /// پیشنهاد یا توصیه کردن یک مورد
        /// </summary>
        /// <param name="id"></param>
        public void Recommend(int id)
        {
            // Writes true to the flag filled from IsRecommended, then refreshes the record's
            // pages.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }

            Dictionary<string, object> props = new Dictionary<string, object>();
            props["P1998_8_151"] = true;
            Dal.Modify(id, props);

            //بروزرسانی
            SmartUpdate(id, false);
        }

        /// <summary>
        /// لغو پیشنهاد یا توصیه کردن یک مورد
        /// </summary>
        /// <param name="id"></param>
        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }

            Dictionary<string, object> props = new Dictionary<string, object>();
            props["P1998_8_151"] = false;
            Dal.Modify(id, props);

            //بروزرسانی
            SmartUpdate(id, false);
        }

        /// <summary>
        /// انتخاب کردن یک مورد
        /// </summary>
        /// <param name="id"></param>
        public void Hold(int id)
        {
            // Writes true to the flag filled from IsHeld, then refreshes the record's pages.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }

            Dictionary<string, object> props = new Dictionary<string, object>();
            props["P1998_8_152"] = true;
            Dal.Modify(id, props);

            //بروزرسانی
            SmartUpdate(id, false);
        }

        /// <summary>
        /// لغو انتخاب کردن یک مورد
        /// </summary>
        /// <param name="id"></param>
        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }

            Dictionary<string, object> props = new Dictionary<string, object>();
            props["P1998_8_152"] = false;
            Dal.Modify(id, props);

            //بروزرسانی
            SmartUpdate(id, false);
        }

        /// <summary>
        /// جابجا کردن ترتیب ردیف ها در صفحه پیشنهاد
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void MoveRecommend(int from, int to)
        {
            // Rights are checked against Guid.Empty rather than a record Guid. from is then used
            // as a record ID for SmartUpdate.
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }
            Dal.MoveRecommend(from, to);

            //بروزرسانی
            SmartUpdate(from, false);
        }

        /// <summary>
        /// جابجا کردن ترتیب ردیف ها در فهرست انتخاب
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void MoveHold(int from, int to)
        {
            // Works like MoveRecommend, over the hold ordering.
            if (CheckRight)
            {
                ValidateRight("MoveHold", Guid.Empty);
            }
            Dal.MoveHold(from, to);
            
            //بروزرسانی
            SmartUpdate(from, false);
        }

        /// <summary>
        /// دریافت همه محصول ها
        /// </summary>
        /// <param name="page">-1 mean All</param>
        /// <param name="pageSize">-1 mean All</param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            DataTable dt;
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            // The paging values and the raw condition and sort text go to the data layer
            // unchanged.
            dt = Dal.List(page, pageSize, condition, sort);
            return dt;
        }

        /// <summary>
        /// تعیین تعداد رکوردهای موجود در جدول بر اساس شرط
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public int GetRecordCount(string condition)
        {
            // Forwards the condition text directly to the data object.
            return Dal.GetRecordCount(condition);
        }

		/// <summary>
		/// GetThumbnailImage needs an abort delegate. Returning false tells it never to stop early.
		/// </summary>
		private bool ThumbnailCallback()
		{
			return false;
		}

		/// <summary>
		/// Tells whether an application path maps to a file inside a configured folder. Callers use
		/// it before deleting files.
		/// </summary>
		private static bool IsUnderFolder(Manager manager, string file, string folder)
		{
			// The root always ends with exactly one directory separator, so folder "/up" gives a
			// root ending in "up" plus the separator, and a file under "/upload/" does not match.
			// GetFullPath resolves "..", so "/up/../x.jpg" maps outside the root and returns
			// false. The prefix test ignores case.
			string root = Path.GetFullPath(manager.MapPath(folder.TrimEnd('/') + "/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(manager.MapPath(file)).StartsWith(root, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// بارگذاری تصویر محصول
		/// </summary>
		/// <param name="fieldName"></param>
		/// <param name="uploadFile"></param>
		/// <param name="isLast"></param>
		public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            #region Sample Code (Auto Generated)
            // The rights check uses the ID from the current request's query string, the same ID
            // used below.
            if (CheckRight)
            {
                ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest HttpRequest = System.Web.HttpContext.Current.Request;
            int id = Convert.ToInt32(HttpRequest.QueryString["ID"]);
            Dictionary<string, string> dic = null;
            using (InstanceConfig cfg = new InstanceConfig(InstanceID, Lang, false, null))
            {
                dic = cfg.GetBasicSettings();
            }
            // The first phase only chooses the destination: the picture folder from settings,
            // normalized to one trailing slash and created if missing. With UploadFileNameBySystem
            // true and ID 12, "photo.JPG" becomes the folder + "12_" + a yyyyMMddHHmmss timestamp
            // + ".JPG". Otherwise the client's file name is kept, with any directory part removed.
            // Convert.ToBoolean of a missing flag gives false.
            if (!isLast)
            {
                string sysFolder = dic["P1998_1_11"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(sysFolder));
                if (Convert.ToBoolean(HttpRequest.QueryString["UploadFileNameBySystem"]))
                    uploadFile = sysFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else
                    uploadFile = sysFolder + Path.GetFileName(uploadFile);
            }
            else
            {
                //Before uploading we must get and save object Data.(So if you have to do smart update ,when it's not needed,you can avoid duplicate operations)          
                Dictionary<string, object> item = Dal.Get(id);
                // The old and new paths are compared ignoring case. When they match, the file at
                // that path is the new upload, so deleting it would destroy the upload.
                string oldFile = item["P1998_8_133"].ToString();
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
                {
					//در صورتی که محل فایل کنونی در کارگزار باشد باید این فایل یشین حذف گردد.
					if (oldFile.StartsWith("/") && IsUnderFolder(Manager, oldFile, dic["P1998_1_11"]) && File.Exists(Manager.MapPath(oldFile)))
                        File.Delete(Manager.MapPath(oldFile));
                }

                #region بروزرسانی در پایگاه داده
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1998_8_133"] = uploadFile;

                // Watermarking writes into the uploaded file before the thumbnail is made, so a
                // thumbnail made in the same call is cut from the watermarked picture.
                string fileName = Manager.MapPath(uploadFile);
                if (Convert.ToBoolean(HttpRequest.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(fileName, Lang);
                }
                #endregion

                #region ایجاد تصویر بند انگشتی
                if (Convert.ToBoolean(HttpRequest.QueryString["MakeThumbnail"]))
                {
                    // Thumbnail size comes from settings and is applied exactly, without keeping
                    // the aspect ratio: an 800 by 600 picture with settings 100 and 100 gives a
                    // 100 by 100 thumbnail. A non-numeric setting throws FormatException.
                    int width = Convert.ToInt32(dic["P1998_1_4"]);
                    int height = Convert.ToInt32(dic["P1998_1_5"]);

                    // The thumbnail keeps the picture's file name inside the thumbnail folder, so
                    // its extension matches the format it is saved in.
                    string thumbnailFilename = Path.GetFileName(uploadFile);
                    string sysFolder = dic["P1998_1_10"].ToString().TrimEnd('/') + "/";
                    Manager.MakeSureFolderExist(Manager.MapPath(sysFolder));                    

                    //حذف تصویر قبلی در صورتی که اگر در کارگزار قرار داده شده باشد
                    oldFile = item["P1998_8_134"].ToString();
                    // The old thumbnail is deleted only when its path differs from the one about
                    // to be written and it lies inside the thumbnail folder.
                    if (!oldFile.Equals(sysFolder + thumbnailFilename, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (oldFile.StartsWith("/") && IsUnderFolder(Manager, oldFile, sysFolder) && File.Exists(Manager.MapPath(oldFile)))
                            File.Delete(Manager.MapPath(oldFile));
                    }

                    // RawFormat keeps the source's image format for the saved thumbnail. The
                    // source image holds the picture file open until Dispose.
                    Image image = Image.FromFile(fileName);
                    System.Drawing.Imaging.ImageFormat format = image.RawFormat;
                    Image.GetThumbnailImageAbort myCallback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                    Image thumbnail = image.GetThumbnailImage(width, height, myCallback, IntPtr.Zero);
                    thumbnail.Save(Manager.MapPath(sysFolder + thumbnailFilename), format);
                    image.Dispose();

                    #region بروزرسانی جدول تصاویر
                    changes["P1998_8_134"] = sysFolder + thumbnailFilename;
                    #endregion
                }
                #endregion

                // One Modify writes the picture path and, when a thumbnail was made, the thumbnail
                // path. Pages are refreshed after that.
                Dal.Modify(id, changes);

                //بروزرسانی
                SmartUpdate(id, false);
            }
            #endregion
        }

        /// <summary>
        /// بارگذاری بند انگشتی محصول
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="uploadFile"></param>
        /// <param name="isLast"></param>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            #region Sample Code (Auto Generated)
            // Mirrors UploadPicture for the thumbnail key and folder P1998_1_10, with no resizing:
            // the uploaded file itself becomes the thumbnail.
            if (CheckRight)
            {
                ValidateRight("UploadThumbnail", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest request = System.Web.HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            Dictionary<string, string> dic = null;
            using (InstanceConfig cfg = new InstanceConfig(InstanceID, Lang, false, null))
            {
                dic = cfg.GetBasicSettings();
            }
            // The first phase chooses the path exactly as UploadPicture does, but in the thumbnail
            // folder.
            if (!isLast)
            {
                string sysFolder = dic["P1998_1_10"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(sysFolder));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = sysFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else
                    uploadFile = sysFolder + Path.GetFileName(uploadFile);
            }
            else
            {
                //Before uploading we must get and save object Data.(So if you have to do smart update ,when it's not needed,you can avoid duplicate operations)          
                Dictionary<string, object> item = Dal.Get(id);
                // The old thumbnail is removed only when the path changed, since an equal path
                // already holds the new file.
                string oldFile = item["P1998_8_134"].ToString();
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
                {
					//در صورتی که محل فایل کنونی در کارگزار باشد باید این فایل یشین حذف گردد.
					if (oldFile.StartsWith("/") && IsUnderFolder(Manager, oldFile, dic["P1998_1_10"]) && File.Exists(Manager.MapPath(oldFile)))
                        File.Delete(Manager.MapPath(oldFile));
                }

                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    // The watermark is applied to the uploaded thumbnail file in place.
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }

                #region بروزرسانی در پایگاه داده
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1998_8_134"] = uploadFile;
				Dal.Modify(id, changes);

                //بروزرسانی
                SmartUpdate(id, false);
                #endregion
            }
            #endregion
        }

        #region Method statistics
        /// <summary>
        /// افزایش دادن شمارشگر استفاده کردن در موتور های جستجو کننده یک مورد
        /// </summary>
        /// <param name="id"></param>
        public void IncrementHitCount(int id)
        {
            // Forwards to the data object with no rights check or page refresh; IncrementUp and
            // IncrementDown below do the same.
            this.Dal.IncrementHitCount(id);
        }

        /// <summary>
        /// افزایش دادن رای مثبت کاربران در موتور های جستجو کننده یک مورد
        /// </summary>
        /// <param name="id"></param>
        public void IncrementUp(int id)
        {
            this.Dal.IncrementUp(id);
        }

        /// <summary>
        /// افزایش دادن رای منفی کاربران در موتور های جستجو کننده یک مورد
        /// </summary>
        /// <param name="id"></param>
        public void IncrementDown(int id)
        {
            this.Dal.IncrementDown(id);
        }

        /// <summary>
        /// تعداد استفاده کردن توسط موتور های جستجو کننده یک مورد
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetHitCount(int id)
        {
            // The counter readers forward the integer ID and return the stored count unchanged.
            return this.Dal.GetHitCount(id);
        }

        /// <summary>
        /// تعداد رای مثبت کاربران در موتور های جستجو کننده یک مورد
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetUp(int id)
        {
            return this.Dal.GetUp(id);
        }

        /// <summary>
        /// تعداد رای منفی کاربران در موتور های جستجو کننده یک مورد
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetDown(int id)
        {
            return this.Dal.GetDown(id);
        }

        /// <summary>
        /// تعداد ارائه پیغام خطا  به کاربران در موتور های جستجو کننده یک مورد
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetError(int id)
        {
            return this.Dal.GetError(id);
        }
        #endregion

        #region Maintenance
        /// <summary>
        /// جایگزینی متن
        /// </summary>
        /// <param name="property"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void Replace(string property, string from, string to)
        {
            // Checked against Guid.Empty. The property name and the from and to text reach
            // Dal.Replace unvalidated.
            if (CheckRight)
            {
                ValidateRight("Replace", Guid.Empty);
            }
            this.Dal.Replace(property, from, to);
        }

        /// <summary>
        /// ایجاد کردن همه فهرست های تصویر بند انگشتی
        /// </summary>
        public void CreateAllThumbnail()
        {
            // Regenerates thumbnails for every record, using the size from settings.
            if (CheckRight)
            {
                ValidateRight("CreateAllThumbnail", Guid.Empty);
            }

            //در این بخش اندازه مشخصه طول و عرض تصویر بند انگشتی از تنظیمات گرفته می شود              
            int width;
            // width and height are read inside the using block, while dic stays usable after the
            // config is disposed.
            int height;
            Dictionary<string, string> dic = null;
            using (InstanceConfig cfg = new InstanceConfig(InstanceID, Lang, false, null))
            {
                dic = cfg.GetBasicSettings();
                width = Convert.ToInt32(dic["P1998_1_4"]);
                height = Convert.ToInt32(dic["P1998_1_5"]);
            }

            // The folder is normalized to one trailing slash and created if missing, so thumbnails
            // can be written there.
            string sysFolder = dic["P1998_1_10"].ToString().TrimEnd('/') + "/";
            Manager.MakeSureFolderExist(Manager.MapPath(sysFolder));

            // One dictionary is reused for each row's update and cleared before use, so a row
            // never carries another row's change.
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // List(-1, -1, null, null) returns every row without filter or sort.
            DataTable dt = Dal.List(-1, -1, null, null);
            foreach (DataRow dr in dt.Rows)
            {
                string pic = dr["P1998_8_133"].ToString();
                // A row is processed only when its picture is a local path that exists. Its
                // thumbnail must also be a local path, so records with no thumbnail or an external
                // one are skipped.
                if (pic.StartsWith("/") && File.Exists(Manager.MapPath(pic)))
                {
                    string thumbnail = dr["P1998_8_134"].ToString();

                    if (thumbnail.StartsWith("/"))
                    {
                        // A thumbnail whose path does not start with the folder plus this record's
                        // ID is renamed to the folder + ID + "_" + timestamp + the picture's
                        // extension, and the new path is stored. With folder "/th/" and ID 12,
                        // "/th/12_old.jpg" is kept and overwritten, while "/th/x.jpg" gets a new
                        // name.
                        int id = (int)dr["P1998_8_127"];
                        if (!thumbnail.StartsWith(sysFolder + id))
                        {
                            thumbnail = sysFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(pic);
                            
                            //در بخش زیر به روز رسانی فیلد تصویر بند انگشتی صورت می گیرد.
                            changes.Clear();
                            changes["P1998_8_134"] = thumbnail;
                            this.Dal.Modify(id, changes);
                        }
                        // Both images sit in using blocks, so the picture file is released after
                        // each row.
                        using (Image image = Image.FromFile(Manager.MapPath(pic)))
                        {
                            System.Drawing.Imaging.ImageFormat format = image.RawFormat;
                            Image.GetThumbnailImageAbort myCallback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                            using (Image thumb = image.GetThumbnailImage(width, height, myCallback, IntPtr.Zero))
                                thumb.Save(Manager.MapPath(thumbnail), format);
                        }
                    }
                }
            }
        }
        #endregion

        #region YearList
        /// <summary>
        /// Checks rights against Guid.Empty, then returns the data layer's year list for the given
        /// page, size and sort.
        /// </summary>
        public DataTable GetYearList(int page, int pageSize, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("GetYearList", Guid.Empty);
            }
            return Dal.GetYearList(page, pageSize, sort);
        }
        #endregion

        #endregion

        /// <summary>
        /// Every data call in Movie goes through this cast of DalBase. It throws
        /// InvalidCastException if the base holds a different data object.
        /// </summary>
        private Dal.IMovie Dal { get { return (Dal.IMovie)DalBase; } }

		#region Sub Classes
		/// <summary>
		/// کارگردان محصول
		/// </summary>
		public class Director : DbObjectBase, QuanoRen.MovieModule.Movie.IDirector
		{
			#region IDirector Members
			/// <summary>
			/// Arguments pass straight to DbObjectBase, as in Movie.
			/// </summary>
			public Director(int instanceID, string lang, bool checkRight, string database)
				: base(instanceID, lang, checkRight, database)
			{ }

			/// <summary>
			/// Handles only Add, Delete and List for movie-to-director links. Any other operation
			/// throws.
			/// </summary>
			public override object ExecuteService(HttpContext context)
			{
				object result = null;
				string operation = context.Request.QueryString["Operation"];
				if (operation == "Add")
				{
					#region Sample Code (Auto Generated)
				//first prepare the item for update.
				Dictionary<string, object> item = new Dictionary<string, object>();
				// MovieID and DirectorID are copied even when absent. A missing field stores null,
				// and Add's ToString on it throws NullReferenceException.
				item["P1998_11_112"] = context.Request.Form["MovieID"];
                    item["P1998_11_113"] = context.Request.Form["DirectorID"];
					result = Add(item);
					#endregion
				}
				else if (operation == "Delete")
				{
					#region Sample Code (Auto Generated)
					// With ID present, links are deleted by integer ID from a '|' list. Without
					// ID, the links matching both the MovieID and DirectorID Guids are deleted;
					// both must be valid Guid text.
					if (context.Request.QueryString["ID"] != null)
					{
						string[] ids = context.Request.QueryString["ID"].Split('|');
						for (int i = 0; i < ids.Length; i++)
						{
							if (!string.IsNullOrEmpty(ids[i]))
							{
								Delete(Convert.ToInt32(ids[i]));
							}
						}
					}
					else
					{
						//if we reach this block, delete must be called by url containning both MovieID and DirectorID
						Guid movieID = new Guid(context.Request.QueryString["MovieID"]);
                        Guid directorID = new Guid(context.Request.QueryString["DirectorID"]);
						Delete(movieID, directorID);
					}
					#endregion
				}
                else if (operation == "List")
                {
                    #region Sample Code (Auto Generated)
                    // Page and PageSize default to -1 when absent, as in Movie's List.
                    string value = null;
                    int page = -1;
                    value = context.Request.QueryString["Page"];
                    if (value != null)
                    {
                        page = Convert.ToInt32(value);
                    }
                    int pageSize = -1;
                    value = context.Request.QueryString["PageSize"];
                    if (value != null)
                    {
                        pageSize = Convert.ToInt32(value);
                    }
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    result = List(page, pageSize, condition, sort);
                    #endregion
                }
				else
				{
					//method is not defined and Application must returns this message to DispatcherHandler so that notify this situation to client.
					throw new Exception("lang_header_param");
				}
				return result;
			}

			public int GetInnerIDFromGuid(Guid guid)
			{
				// Forwards to the link data object with no rights check.
				return Dal.GetInnerIDFromGuid(guid);
			}

			public Guid GetGuidFromInnerID(object id)
			{
				return Dal.GetGuidFromInnerID(id);
			}

			public Dictionary<string, object> Get(object id)
			{
				// Rights are checked against the link's own Guid before the read.
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Get", guid);
				}
				return Dal.Get(id);
			}

			/// <summary>
			/// Both linked IDs must be present and parse as Guids. The link's own Guid is generated
			/// when absent. No user stamp or page refresh happens here.
			/// </summary>
			public Guid Add(Dictionary<string, object> item)
			{
				if (CheckRight)
				{
					ValidateRight("Add", Guid.Empty);
				}
				if (!item.ContainsKey("P1998_11_110") || item["P1998_11_110"].ToString() == string.Empty)
				{
					item["P1998_11_110"] = System.Guid.NewGuid();
				}
				else if (!(item["P1998_11_110"] is Guid))
				{
					item["P1998_11_110"] = new Guid(item["P1998_11_110"].ToString());
				}

				if (!(item["P1998_11_112"] is Guid))
					item["P1998_11_112"] = new Guid(item["P1998_11_112"].ToString());
                if (!(item["P1998_11_113"] is Guid))
                    item["P1998_11_113"] = new Guid(item["P1998_11_113"].ToString());

				Dal.Add(item);
				return (Guid)item["P1998_11_110"];
			}

			public void Modify(int id, Dictionary<string, object> changes)
			{
				// Links can only be added or deleted; any change attempt throws
				// NotSupportedException.
				throw new NotSupportedException();
			}

			public void Delete(int id)
			{
				// The integer delete checks rights against the link's Guid.
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Delete", guid);
				}
				Dal.Delete(id);
			}

			/// <summary>
			/// Delete a connection row by specifying movieID and directorID
			/// </summary>
			/// <param name="movieID"></param>
			/// <param name="directorID"></param>
			public void Delete(Guid movieID, Guid directorID)
			{
				if (CheckRight)
				{
					// The pair delete checks rights against Guid.Empty, since it has no integer ID
					// to map.
					ValidateRight("Delete", Guid.Empty);
				}
				Dal.Delete(movieID, directorID);
			}

			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				if (CheckRight)
				{
					// Checks the List right, then passes paging, condition and sort unchanged.
					ValidateRight("List", Guid.Empty);
				}
				return Dal.List(page, pageSize, condition, sort);
			}

			public int GetRecordCount(string condition)
			{
				return Dal.GetRecordCount(condition);
			}

            /// <summary>
            /// Passes only paging and sort to the data object, with no condition and no rights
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
			#endregion

			/// <summary>
			/// Casts DalBase to the director link data interface for every data call.
			/// </summary>
			private Dal.Movie.IDirector Dal { get { return (Dal.Movie.IDirector)DalBase; } }
		}

		/// <summary>
		/// تگ محصول
		/// </summary>
		public class Tag : DbObjectBase, QuanoRen.MovieModule.Movie.ITag
		{
			#region ITag Members
			public Tag(int instanceID, string lang, bool checkRight, string database)
				: base(instanceID, lang, checkRight, database)
			{ }

			/// <summary>
			/// Same structure as Director, with TagID instead of DirectorID and its own keys.
			/// </summary>
			public override object ExecuteService(HttpContext context)
			{
				object result = null;
				string operation = context.Request.QueryString["Operation"];
				if (operation == "Add")
				{
					#region Sample Code (Auto Generated)
				//first prepare the item for update.
				Dictionary<string, object> item = new Dictionary<string, object>();
				// Both values are copied even when absent, and a missing one makes Add throw.
				item["P1998_9_90"] = context.Request.Form["MovieID"];
                    item["P1998_9_91"] = context.Request.Form["TagID"];
					result = Add(item);
					#endregion
				}
				else if (operation == "Delete")
				{
					#region Sample Code (Auto Generated)
					// Deletion takes either a '|' list of integer IDs or the MovieID and TagID
					// pair.
					if (context.Request.QueryString["ID"] != null)
					{
						string[] ids = context.Request.QueryString["ID"].Split('|');
						for (int i = 0; i < ids.Length; i++)
						{
							if (!string.IsNullOrEmpty(ids[i]))
							{
								Delete(Convert.ToInt32(ids[i]));
							}
						}
					}
					else
					{
						//if we reach this block, delete must be called by url containning both MovieID and TagID
						Guid movieID = new Guid(context.Request.QueryString["MovieID"]);
                        Guid tagID = new Guid(context.Request.QueryString["TagID"]);
						Delete(movieID, tagID);
					}
					#endregion
				}
                else if (operation == "List")
                {
                    #region Sample Code (Auto Generated)
                    string value = null;
                    int page = -1;
                    value = context.Request.QueryString["Page"];
                    if (value != null)
                    {
                        page = Convert.ToInt32(value);
                    }
                    int pageSize = -1;
                    value = context.Request.QueryString["PageSize"];
                    if (value != null)
                    {
                        pageSize = Convert.ToInt32(value);
                    }
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    result = List(page, pageSize, condition, sort);
                    #endregion
                }
				else
				{
					//method is not defined and Application must returns this message to DispatcherHandler so that notify this situation to client.
					throw new Exception("lang_header_param");
				}
				return result;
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
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Get", guid);
				}
				return Dal.Get(id);
			}

			public Guid Add(Dictionary<string, object> item)
			{
				if (CheckRight)
				{
					ValidateRight("Add", Guid.Empty);
				}
				// The link Guid is generated or parsed, and both linked IDs must parse as Guids.
				if (!item.ContainsKey("P1998_9_88") || item["P1998_9_88"].ToString() == string.Empty)
				{
					item["P1998_9_88"] = System.Guid.NewGuid();
				}
				else if (!(item["P1998_9_88"] is Guid))
				{
					item["P1998_9_88"] = new Guid(item["P1998_9_88"].ToString());
				}

				if (!(item["P1998_9_90"] is Guid))
					item["P1998_9_90"] = new Guid(item["P1998_9_90"].ToString());
                if (!(item["P1998_9_91"] is Guid))
                    item["P1998_9_91"] = new Guid(item["P1998_9_91"].ToString());

				Dal.Add(item);
				return (Guid)item["P1998_9_88"];
			}

			public void Modify(int id, Dictionary<string, object> changes)
			{
				// Tag links are never modified; the call always throws.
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
			/// Delete a connection row by specifying movieID and tagID
			/// </summary>
			/// <param name="movieID"></param>
			/// <param name="tagID"></param>
			public void Delete(Guid movieID, Guid tagID)
			{
				if (CheckRight)
				{
					// Checked against Guid.Empty because only the Guid pair is known.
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

            /// <summary>
            /// Forwards paging and sort with no rights check.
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

			/// <summary>
			/// Casts DalBase to the tag link data interface.
			/// </summary>
			private Dal.Movie.ITag Dal { get { return (Dal.Movie.ITag)DalBase; } }
		}

		/// <summary>
		/// آدرس های اینترنتی
		/// </summary>
		public class Url : DbObjectBase, QuanoRen.MovieModule.Movie.IUrl
		{
			#region IUrl Members
			/// <summary>
			/// Arguments pass straight to DbObjectBase.
			/// </summary>
			public Url(int instanceID, string lang, bool checkRight, string database)
				: base(instanceID, lang, checkRight, database)
			{ }

			/// <summary>
			/// Handles address records: Add, Modify, Delete, List, the error counter and clearing
			/// the pack cache.
			/// </summary>
			public override object ExecuteService(HttpContext context)
			{
				object result = null;
				string operation = context.Request.QueryString["Operation"];
				if (operation == "Add")
				{
					#region Sample Code (Auto Generated)
					//first prepare the item for update.
					Dictionary<string, object> item = new Dictionary<string, object>();
					string value;
					// As in Movie, fields are copied only when posted. MovieID is set
					// unconditionally below because Add requires it as a Guid.
					value = context.Request.Form["CategoryID"]; if (value != null) { item["P1998_10_99"] = value; }
					value = context.Request.Form["Name"]; if (value != null) { item["P1998_10_101" + Lang] = value; }
					value = context.Request.Form["URL"]; if (value != null) { item["P1998_10_102"] = value; }
					value = context.Request.Form["Download"]; if (value != null) { item["P1998_10_103"] = value; }
					value = context.Request.Form["PlayerID"]; if (value != null) { item["P1998_10_100"] = value; }
					value = context.Request.Form["NeedPack"]; if (value != null) { item["P1998_10_105"] = value; }
					value = context.Request.Form["MetaKeywords"]; if (value != null) { item["P1998_10_107" + Lang] = value; }
					value = context.Request.Form["MetaDescription"]; if (value != null) { item["P1998_10_108" + Lang] = value; }
					value = context.Request.Form["Error"]; if (value != null) { item["P1998_10_106"] = value; }
					item["P1998_10_98"] = context.Request.Form["MovieID"];
					result = Add(item);
					#endregion
				}
				else if (operation == "Modify")
				{
					#region Sample Code (Auto Generated)
					// Only posted fields enter changes, and the movie link cannot be changed
					// through this path.
					int id = Convert.ToInt32(context.Request.QueryString["ID"]);
					Dictionary<string, object> changes = new Dictionary<string, object>();
					string value;
					value = context.Request.Form["CategoryID"]; if (value != null) { changes["P1998_10_99"] = value; }
					value = context.Request.Form["Name"]; if (value != null) { changes["P1998_10_101" + Lang] = value; }
					value = context.Request.Form["URL"]; if (value != null) { changes["P1998_10_102"] = value; }
					value = context.Request.Form["Download"]; if (value != null) { changes["P1998_10_103"] = value; }
					value = context.Request.Form["PlayerID"]; if (value != null) { changes["P1998_10_100"] = value; }
					value = context.Request.Form["NeedPack"]; if (value != null) { changes["P1998_10_105"] = value; }
					value = context.Request.Form["MetaKeywords"]; if (value != null) { changes["P1998_10_107" + Lang] = value; }
					value = context.Request.Form["MetaDescription"]; if (value != null) { changes["P1998_10_108" + Lang] = value; }
					value = context.Request.Form["Error"]; if (value != null) { changes["P1998_10_106"] = value; }
					Modify(id, changes);
					#endregion
				}
				else if (operation == "Delete")
				{
					#region Sample Code (Auto Generated)
					// Unlike Movie's delete loop, there is no unit-of-work restart between IDs.
					string[] ids = context.Request.QueryString["ID"].Split('|');
					for (int i = 0; i < ids.Length; i++)
					{
						if (!string.IsNullOrEmpty(ids[i]))
						{
							Delete(Convert.ToInt32(ids[i]));
						}
					}
					#endregion
				}
				else if (operation == "List")
				{
					#region Sample Code (Auto Generated)
					string value = null;
					int page = -1;
					value = context.Request.QueryString["Page"];
					if (value != null)
					{
						page = Convert.ToInt32(value);
					}
					int pageSize = -1;
					value = context.Request.QueryString["PageSize"];
					if (value != null)
					{
						pageSize = Convert.ToInt32(value);
					}
					string condition = context.Request.QueryString["Condition"];
					string sort = context.Request.QueryString["Sort"];
					result = List(page, pageSize, condition, sort);
					#endregion
				}
				else if (operation == "IncrementError")
				{
					#region Sample Code (Auto Generated)
					// Forwards the integer ID to the error counter with no rights check.
					int id = Convert.ToInt32(context.Request.QueryString["ID"]);
					IncrementError(id);
					#endregion
				}
				else if (operation == "GetError")
				{
					#region Sample Code (Auto Generated)
					int id = Convert.ToInt32(context.Request.QueryString["ID"]);
					result = GetError(id);
					#endregion
				}
				else if (operation == "CreateAllPackFile")
				{
					// Only deletes the instance's cached pack folder. Files come back through Get,
					// which rebuilds a pack file that is flagged but missing.
					CreateAllPackFile();
				}
				else
				{
					//method is not defined and Application must returns this message to DispatcherHandler so that notify this situation to client.
					throw new Exception("lang_header_param");
				}
				return result;
			}
			public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
			{
				// Same two-phase dispatch as Movie, for the playable and downloadable addresses.
				string operation = HttpContext.Current.Request.QueryString["Operation"];

				if (operation == "UploadForPlay")
				{
					#region Sample Code (Auto Generated)
					UploadForPlay(fieldName, ref uploadFile, isLast);
					#endregion
				}
				else if (operation == "UploadForDownload")
				{
					#region Sample Code (Auto Generated)
					UploadForDownload(fieldName, ref uploadFile, isLast);
					#endregion
				}
				else
				{
					//method is not defined and Application must returns this message to DispatcherHandler so that notify this situation to client.
					throw new Exception("lang_header_param");
				}
			}

            /// <summary>
            /// Refreshes the address's own page by its integer ID, with no page values. When the
            /// address names a movie Guid other than Guid.Empty, it reloads that movie through a
            /// rights-free Movie object and refreshes only that movie's page, not the movie's
            /// related pages.
            /// </summary>
            private void SmartUpdate(object id, bool justObject)
            {
                //برای اینکه تغییر در صفحات از این فعالیت تاثیر نگیرد حق دسترسی برای این بخش خاموش می گردد
                Dal.CheckRight = false;

                // Dal.Get must find the row, which is why Delete calls this first. Add passes the
                // Guid rather than the integer ID.
                Dictionary<string, object> obj = Dal.Get(id);

                //بروزرسانی خود شی جاری
                base.SmartUpdate("Movie.Url", obj["P1998_10_97"], null, null, null, false);

                // The movie key is cast directly to Guid, so the row must hold a Guid value there.
                if (!justObject && (Guid)obj["P1998_10_98"] != Guid.Empty)
                {
                    using (IMovie movie = (IMovie)Manager.CreateObject("Movie", InstanceID, Lang, false))
                    {
                        Dictionary<string, object> mov = movie.Get((Guid)obj["P1998_10_98"]);

                        //بروزرسانی محصول مربوط
                        base.SmartUpdate("Movie", mov["P1998_8_220"], mov["P1998_8_221"], mov["P1998_8_218"],
                            mov["P1998_8_219"], false);
                    }
                }

                //پایان عملیات بروزرسانی
                base.SmartUpdate(null, null, null, null, null, null);
            }

			public int GetInnerIDFromGuid(Guid guid)
			{
				// Forwards the Guid to the data object with no rights check.
				return Dal.GetInnerIDFromGuid(guid);
			}
            
			public Guid GetGuidFromInnerID(object id)
			{
				return Dal.GetGuidFromInnerID(id);
			}

			public Dictionary<string, object> Get(object id)
			{
				// Rights are checked against the record's Guid before anything else.
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Get", guid);
				}
				Dictionary<string, object> val = Dal.Get(id);
				#region For Pack
				// Besides reading, Get rebuilds a missing pack file. When the pack flag is true
				// and the stored pack path is local but absent on disk, CreatePackFile writes it
				// again and the new path is saved. This is how files removed by CreateAllPackFile
				// come back on the next read.
				if (Convert.ToBoolean(val["P1998_10_105"]) &&
					val["P1998_10_104"].ToString().StartsWith("/") && !File.Exists(Manager.MapPath(val["P1998_10_104"].ToString())))
				{
					// The player key is cast directly to Guid, so a record flagged for packing
					// must hold a player Guid.
					string packUrl = CreatePackFile((int)val["P1998_10_97"], val["P1998_10_101"].ToString(), val["P1998_10_102"].ToString(), (Guid)val["P1998_10_100"]);
					if (packUrl != null)
					{
						Dictionary<string, object> changes = new Dictionary<string, object>();
						changes["P1998_10_104" + Lang] = packUrl;
						Dal.Modify((int)val["P1998_10_97"], changes);
					}
				}
				#endregion
				return val;
			}

			/// <summary>
			/// Add checks rights against Guid.Empty, then normalizes before writing.
			/// </summary>
			public Guid Add(Dictionary<string, object> item)
			{
				if (CheckRight)
				{
					ValidateRight("Add", Guid.Empty);
				}
				// The address Guid is generated when absent or empty and parsed when given as
				// text.
				if (!item.ContainsKey("P1998_10_96") || item["P1998_10_96"].ToString() == string.Empty)
				{
					item["P1998_10_96"] = System.Guid.NewGuid();
				}
				else if (!(item["P1998_10_96"] is Guid))
				{
					item["P1998_10_96"] = new Guid(item["P1998_10_96"].ToString());
				}

				// The movie key must be present and parseable; a missing key throws
				// KeyNotFoundException.
				if (!(item["P1998_10_98"] is Guid))
					item["P1998_10_98"] = new Guid(item["P1998_10_98"].ToString());
				// The category is optional. Empty text becomes DBNull and anything else must be
				// Guid text. Unlike Movie, the text form of Guid.Empty is parsed rather than
				// cleared.
				if (item.ContainsKey("P1998_10_99"))
				{
					string categoryId = (string)item["P1998_10_99"];
					if (string.IsNullOrEmpty(categoryId))
					{
						item["P1998_10_99"] = DBNull.Value;
					}
					else
					{
						item["P1998_10_99"] = new Guid(categoryId);
					}
				}
				// The player key is required just as the movie key is.
				if (!(item["P1998_10_100"] is Guid))
					item["P1998_10_100"] = new Guid(item["P1998_10_100"].ToString());
				if (item.ContainsKey("P1998_10_107" + Lang))
				{
					string metaKeywords = (string)item["P1998_10_107" + Lang];
					if (string.IsNullOrEmpty(metaKeywords))
					{
						item["P1998_10_107" + Lang] = DBNull.Value;
					}
				}
				if (item.ContainsKey("P1998_10_108" + Lang))
				{
					string metaDescription = (string)item["P1998_10_108" + Lang];
					if (string.IsNullOrEmpty(metaDescription))
					{
						item["P1998_10_108" + Lang] = DBNull.Value;
					}
				}

				// Stamps the creator onto the address keys when Manager.User returns a dictionary.
				Dictionary<string, string> user = Manager.User;
				if (user != null)
				{
					item["P1998_10_312"] = user["Name"];
					item["P1998_10_311"] = new Guid(user["ID"]);
				}

				Dal.Add(item);

				// The integer ID needed for the pack file name is looked up by the Guid just
				// stored.
				int id = GetInnerIDFromGuid((Guid)item["P1998_10_96"]);
				#region For Pack
				// A pack file is made at add time only when the pack flag is true and a player is
				// given. Name and url fall back to empty strings when absent. With ID 12 and a
				// player whose extension is "m3u", the file is named 12.m3u under the cache pack
				// folder.
				if (item.ContainsKey("P1998_10_105") && Convert.ToBoolean(item["P1998_10_105"]) && item.ContainsKey("P1998_10_100"))
				{
					string name = string.Empty;
					if (item.ContainsKey("P1998_10_101" + Lang))
						name = item["P1998_10_101" + Lang].ToString();
					string url = string.Empty;
					if (item.ContainsKey("P1998_10_102"))
						url = item["P1998_10_102"].ToString();
					string packUrl = CreatePackFile(id, name, url, (Guid)item["P1998_10_100"]);
					if (packUrl != null)
					{
						// The pack path is written in a second Modify because it is known only
						// after the row has an integer ID.
						Dictionary<string, object> changes = new Dictionary<string, object>();
						changes["P1998_10_104" + Lang] = packUrl;
						Dal.Modify(id, changes);
					}
				}
				#endregion LAB: For Pack

                //بروزرسانی
                SmartUpdate(item["P1998_10_96"], false);

				return (Guid)item["P1998_10_96"];
			}

			public void Modify(int id, Dictionary<string, object> changes)
			{
				// Rights are checked against the address Guid before any normalization.
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Modify", guid);
				}
				// The category is cleared on empty text and otherwise parsed, as in Add.
				if (changes.ContainsKey("P1998_10_99"))
				{
					string categoryId = (string)changes["P1998_10_99"];
					if (string.IsNullOrEmpty(categoryId))
					{
						changes["P1998_10_99"] = DBNull.Value;
					}
					else
					{
						changes["P1998_10_99"] = new Guid(categoryId);
					}
				}
				// The player is parsed only when present, because Modify is partial.
				if (changes.ContainsKey("P1998_10_100") && !(changes["P1998_10_100"] is Guid))
					changes["P1998_10_100"] = new Guid(changes["P1998_10_100"].ToString());
				#region For Pack
				// The pack is rebuilt only when both a true pack flag and the player are in
				// changes. Name and url come from changes when supplied and from the stored record
				// otherwise, so the pack matches the values about to be saved. The new path joins
				// changes and is written by the single Modify below.
				if (changes.ContainsKey("P1998_10_105") && Convert.ToBoolean(changes["P1998_10_105"]) && changes.ContainsKey("P1998_10_100"))
				{
					Dictionary<string, object> item = Dal.Get(id);
					string name = null;
					if (changes.ContainsKey("P1998_10_101" + Lang))
						name = changes["P1998_10_101" + Lang].ToString();
					else
						name = item["P1998_10_101"].ToString();
					string url = null;
					if (changes.ContainsKey("P1998_10_102"))
						url = changes["P1998_10_102"].ToString();
					else
						url = item["P1998_10_102"].ToString();
					string packUrl = CreatePackFile(id, name, url, (Guid)changes["P1998_10_100"]);
					if (packUrl != null)
					{
						changes["P1998_10_104" + Lang] = packUrl;
					}
				}
				#endregion LAB: For Pack
				if (changes.ContainsKey("P1998_10_107" + Lang))
				{
					string metaKeywords = (string)changes["P1998_10_107" + Lang];
					if (string.IsNullOrEmpty(metaKeywords))
					{
						changes["P1998_10_107" + Lang] = DBNull.Value;
					}
				}
				if (changes.ContainsKey("P1998_10_108" + Lang))
				{
					string metaDescription = (string)changes["P1998_10_108" + Lang];
					if (string.IsNullOrEmpty(metaDescription))
					{
						changes["P1998_10_108" + Lang] = DBNull.Value;
					}
				}
				Dal.Modify(id, changes);

                //بروزرسانی
                SmartUpdate(id, false);
            }

			public void Delete(int id)
			{
				// The integer delete checks rights against the address Guid.
				if (CheckRight)
				{
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Delete", guid);
				}
				// The row is read first so its pack path is known, and SmartUpdate runs before
				// Dal.Delete because it reloads the row.
				Dictionary<string, object> item = Dal.Get(id);
				#region For Pack
				string packUrl = string.Empty;
				packUrl = item["P1998_10_104"].ToString();
				if (packUrl.StartsWith("/") && File.Exists(Manager.MapPath(packUrl)))   //حذف فایلی که در کارگزار است
					File.Delete(Manager.MapPath(packUrl));
				#endregion LAB: For Pack

                //بروزرسانی
                SmartUpdate(id, false);

				Dal.Delete(id);
			}

			public DataTable List(int page, int pageSize, string condition, string sort)
			{
				if (CheckRight)
				{
					// Checks the List right, then passes paging, condition and sort unchanged.
					ValidateRight("List", Guid.Empty);
				}
				return Dal.List(page, pageSize, condition, sort);
			}

			public int GetRecordCount(string condition)
			{
				return Dal.GetRecordCount(condition);
			}

			/// <summary>
			/// آدرس اینترنتی قابل پخش
			/// </summary>
			/// <param name="fieldName"></param>
			/// <param name="uploadFile"></param>
			/// <param name="isLast"></param>
			public void UploadForPlay(string fieldName, ref string uploadFile, bool isLast)
			{
				#region Sample Code (Auto Generated)
				// Two-phase upload for the playable address, using folder P1998_1_2.
				if (CheckRight)
				{
					ValidateRight("UploadForPlay", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
				}
				HttpRequest request = System.Web.HttpContext.Current.Request;
				int id = Convert.ToInt32(request.QueryString["ID"]);
				Dictionary<string, string> dic = null;
				using (InstanceConfig cfg = new InstanceConfig(InstanceID, Lang, false, null))
				{
					dic = cfg.GetBasicSettings();
				}
				// The first phase picks the destination in the play folder, with the same naming
				// rules as UploadPicture.
				if (!isLast)
				{
					string sysFolder = dic["P1998_1_2"].ToString().TrimEnd('/') + "/";
					Manager.MakeSureFolderExist(Manager.MapPath(sysFolder));
					if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
						uploadFile = sysFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
					else
						uploadFile = sysFolder + Path.GetFileName(uploadFile);
				}
				else
				{
					// packUrl stays null unless the address changed and a pack is due. A null
					// packUrl leaves the stored pack path untouched.
					string packUrl = null;
					//Before uploading we must get and save object Data.(So if you have to do smart update ,when it's not needed,you can avoid duplicate operations)          
					Dictionary<string, object> item = Dal.Get(id);
					// When the path changed, the old file is deleted if it is local, inside the
					// folder and present. The old pack file is deleted too. If the pack flag is
					// true and the player is not Guid.Empty, a new pack is built around the new
					// path.
					string oldFile = item["P1998_10_102"].ToString();
					if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
					{
						if (oldFile.StartsWith("/") && IsUnderFolder(Manager, oldFile, dic["P1998_1_2"]) && File.Exists(Manager.MapPath(oldFile)))   //حذف فایلی که در کارگزار است
							File.Delete(Manager.MapPath(oldFile));
						#region For Pack
						oldFile = item["P1998_10_104"].ToString();
						if (oldFile.StartsWith("/") && File.Exists(Manager.MapPath(oldFile)))   //حذف فایلی که در کارگزار است
							File.Delete(Manager.MapPath(oldFile));
						if (Convert.ToBoolean(item["P1998_10_105"]) && !Guid.Empty.Equals(item["P1998_10_100"]))
						{
							packUrl = CreatePackFile(id, item["P1998_10_101"].ToString(), uploadFile, (Guid)item["P1998_10_100"]);
						}
						#endregion LAB: For Pack
					}

					#region بروزرسانی در پایگاه داده
					// The new address and any new pack path go out in one Modify before pages are
					// refreshed.
					Dictionary<string, object> changes = new Dictionary<string, object>();
					changes["P1998_10_102"] = uploadFile;
					if (packUrl != null)
						changes["P1998_10_104" + Lang] = packUrl;
					Dal.Modify(id, changes);

					//بروزرسانی
					SmartUpdate(id, false);
					#endregion Open
				}
				#endregion
			}

			/// <summary>
			/// آدرس اینترنتی قابل دانلود
			/// </summary>
			/// <param name="fieldName"></param>
			/// <param name="uploadFile"></param>
			/// <param name="isLast"></param>
			public void UploadForDownload(string fieldName, ref string uploadFile, bool isLast)
			{
				#region Sample Code (Auto Generated)
				// Same two phases for the download address, with folder P1998_1_3 and no pack file
				// involved.
				if (CheckRight)
				{
					ValidateRight("UploadForDownload", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
				}
				HttpRequest request = System.Web.HttpContext.Current.Request;
				int id = Convert.ToInt32(request.QueryString["ID"]);
				Dictionary<string, string> dic = null;
				using (InstanceConfig cfg = new InstanceConfig(InstanceID, Lang, false, null))
				{
					dic = cfg.GetBasicSettings();
				}
				if (!isLast)
				{
					string sysFolder = dic["P1998_1_3"].ToString().TrimEnd('/') + "/";
					Manager.MakeSureFolderExist(Manager.MapPath(sysFolder));
					if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
						uploadFile = sysFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
					else
						uploadFile = sysFolder + Path.GetFileName(uploadFile);
				}
				else
				{
					//Before uploading we must get and save object Data.(So if you have to do smart update ,when it's not needed,you can avoid duplicate operations)          
					Dictionary<string, object> item = Dal.Get(id);
					// The old download file is deleted only when the path changed and it lies
					// inside the download folder.
					string oldFile = item["P1998_10_103"].ToString();
					if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
					{
						if (oldFile.StartsWith("/") && IsUnderFolder(Manager, oldFile, dic["P1998_1_3"]) && File.Exists(Manager.MapPath(oldFile)))   //حذف فایلی که در کارگزار است
							File.Delete(Manager.MapPath(oldFile));
					}

					#region بروزرسانی در پایگاه داده
					Dictionary<string, object> changes = new Dictionary<string, object>();
					changes["P1998_10_103"] = uploadFile;
					Dal.Modify(id, changes);

                    //بروزرسانی
                    SmartUpdate(id, false);
					#endregion
				}
				#endregion
			}

			#region Method statistics
			/// <summary>
			/// افزایش دادن شمارشگر خطا از طرف کاربر تعداد رای منفی کاربران در موتور های جستجو کننده یک مورد
			/// </summary>
			/// <param name="id"></param>
			public void IncrementError(int id)
			{
				this.Dal.IncrementError(id);
			}

			/// <summary>
			/// تعداد رای منفی کاربران در موتور های جستجو کننده یک مورد
			/// </summary>
			/// <param name="id"></param>
			/// <returns></returns>
			public int GetError(int id)
			{
				// Returns the stored error count for the address without a rights check.
				return this.Dal.GetError(id);
			}
			#endregion

			/// <summary>
			/// ایجاد تمام فایلهای بسته بندی شده
			/// </summary>
			public void CreateAllPackFile()
			{
				// Deletes the whole pack cache for this instance across all languages, because the
				// folder path stops at InstanceID.
				if (CheckRight)
				{
					ValidateRight("CreateAllPackFile", Guid.Empty);
				}
				string dir = Manager.MapPath(Manager.GetCachePath() + "pack/" + InstanceID);
				if (Directory.Exists(dir))
				{
					Manager.DeleteFolder(dir, true);
				}
			}

			/// <summary>
			/// Builds a pack file from a player's template. It looks up the player row by Guid
			/// through a rights-free Player object at instance 0, takes the row's extension and
			/// template, substitutes {#Name#} and {#URL#}, and writes the result into the cache. It
			/// returns the application path, or null when no row, extension or template is found.
			/// </summary>
			public string CreatePackFile(int id, string name, string url, Guid playerID)
			{
				#region Player
				DataTable dt = null;
				using (SystemModule.IPlayer player = (SystemModule.IPlayer)Manager.CreateObject("Player", 0, Lang, false))
				{
					// List(1, 1, ...) asks for the first page of one row, and only row 0 is read.
					dt = player.List(1, 1, string.Format("P2131_35_327={0}", playerID), null);
				}
				#endregion

				if (dt.Rows.Count == 0)
					return null;
				string extension = dt.Rows[0]["P2131_35_332"].ToString();
				StringBuilder pack = new StringBuilder(dt.Rows[0]["P2131_35_331"].ToString());
				if (string.IsNullOrEmpty(extension) || pack.Length == 0)
					return null;
				// StringBuilder.Replace changes every occurrence, so a template that uses {#URL#}
				// twice gets the address twice.
				pack.Replace("{#Name#}", name);
				pack.Replace("{#URL#}", url);
				// The path splits by instance and language. With instance 3, Lang "en", ID 12 and
				// extension "m3u", the result is the cache path + "pack/3/en/12.m3u".
				string output = Manager.GetCachePath() + "pack/" + InstanceID + "/" + Lang + "/";
				Manager.MakeSureFolderExist(Manager.MapPath(output));
				output = output + id + "." + extension;
				// An existing file is overwritten rather than appended to, and the text is written
				// as UTF-8 without a byte order mark.
				StreamWriter writer = new StreamWriter(Manager.MapPath(output), false, new UTF8Encoding(false));
				writer.Write(pack);
				writer.Close();
				writer = null;
				return output;
			}
			#endregion

			/// <summary>
			/// Casts DalBase to the address data interface for every data call.
			/// </summary>
			private Dal.Movie.IUrl Dal { get { return (Dal.Movie.IUrl)DalBase; } }
		}

		/// <summary>
		/// بازیگر محصول
		/// </summary>
		public class Actor : DbObjectBase, QuanoRen.MovieModule.Movie.IActor
		{
			#region IActor Members
			public Actor(int instanceID, string lang, bool checkRight, string database)
				: base(instanceID, lang, checkRight, database)
			{ }

			/// <summary>
			/// Same structure as Director, with ActorID and the actor link keys.
			/// </summary>
			public override object ExecuteService(HttpContext context)
			{
				object result = null;
				string operation = context.Request.QueryString["Operation"];
				if (operation == "Add")
				{
					#region Sample Code (Auto Generated)
				//first prepare the item for update.
				Dictionary<string, object> item = new Dictionary<string, object>();
				// Both values are copied even when absent, and Add throws on a missing one.
				item["P1998_12_120"] = context.Request.Form["MovieID"];
                    item["P1998_12_121"] = context.Request.Form["ActorID"];
					result = Add(item);
					#endregion
				}
				else if (operation == "Delete")
				{
					#region Sample Code (Auto Generated)
					// Deletion takes either a '|' list of integer IDs or the MovieID and ActorID
					// pair.
					if (context.Request.QueryString["ID"] != null)
					{
						string[] ids = context.Request.QueryString["ID"].Split('|');
						for (int i = 0; i < ids.Length; i++)
						{
							if (!string.IsNullOrEmpty(ids[i]))
							{
								Delete(Convert.ToInt32(ids[i]));
							}
						}
					}
					else
					{
						//if we reach this block, delete must be called by url containning both MovieID and ActorID
						Guid movieID = new Guid(context.Request.QueryString["MovieID"]);
                        Guid actorID = new Guid(context.Request.QueryString["ActorID"]);
						Delete(movieID, actorID);
					}
					#endregion
				}
                else if (operation == "List")
                {
                    #region Sample Code (Auto Generated)
                    string value = null;
                    int page = -1;
                    value = context.Request.QueryString["Page"];
                    if (value != null)
                    {
                        page = Convert.ToInt32(value);
                    }
                    int pageSize = -1;
                    value = context.Request.QueryString["PageSize"];
                    if (value != null)
                    {
                        pageSize = Convert.ToInt32(value);
                    }
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    result = List(page, pageSize, condition, sort);
                    #endregion
                }
				else
				{
					//method is not defined and Application must returns this message to DispatcherHandler so that notify this situation to client.
					throw new Exception("lang_header_param");
				}
				return result;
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
					Guid guid = Dal.GetGuidFromInnerID(id);
					ValidateRight("Get", guid);
				}
				return Dal.Get(id);
			}

			public Guid Add(Dictionary<string, object> item)
			{
				if (CheckRight)
				{
					ValidateRight("Add", Guid.Empty);
				}
				// The link Guid is generated or parsed, and both linked IDs must parse as Guids.
				if (!item.ContainsKey("P1998_12_118") || item["P1998_12_118"].ToString() == string.Empty)
				{
					item["P1998_12_118"] = System.Guid.NewGuid();
				}
				else if (!(item["P1998_12_118"] is Guid))
				{
					item["P1998_12_118"] = new Guid(item["P1998_12_118"].ToString());
				}

				if (!(item["P1998_12_120"] is Guid))
					item["P1998_12_120"] = new Guid(item["P1998_12_120"].ToString());
                if (!(item["P1998_12_121"] is Guid))
                    item["P1998_12_121"] = new Guid(item["P1998_12_121"].ToString());

				Dal.Add(item);
				return (Guid)item["P1998_12_118"];
			}

			public void Modify(int id, Dictionary<string, object> changes)
			{
				// Actor links are never modified; the call always throws.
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
			/// Delete a connection row by specifying movieID and actorID
			/// </summary>
			/// <param name="movieID"></param>
			/// <param name="actorID"></param>
			public void Delete(Guid movieID, Guid actorID)
			{
				if (CheckRight)
				{
					// Checked against Guid.Empty because only the Guid pair is known.
					ValidateRight("Delete", Guid.Empty);
				}
				Dal.Delete(movieID, actorID);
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
            /// Forwards paging and sort with no rights check.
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

			/// <summary>
			/// Casts DalBase to the actor link data interface.
			/// </summary>
			private Dal.Movie.IActor Dal { get { return (Dal.Movie.IActor)DalBase; } }
		}
		#endregion
	}
}
