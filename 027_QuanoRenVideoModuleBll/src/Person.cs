/*
 * Business layer for person records in the video module. It normalizes field dictionaries, hands
 * them to the data layer reached through the Dal property, and after each change calls SmartUpdate
 * so that pages tied to the person, its region chain, its language and its tags can be
 * regenerated. ExecuteService and NortefenUpload are HTTP entry points: they read the Operation
 * query value and route it to the public methods, which first check rights when CheckRight is set.
 * Picture and thumbnail uploads take two calls. The first chooses the file's path; the second
 * cleans up the old file, adds a watermark, makes a thumbnail and stores the paths. Folder
 * locations and thumbnail sizes are read from InstanceConfig basic settings on each call.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web;
using QuanoRen;
using QuanoRen.VideoModule.Person;

namespace QuanoRen.VideoModule.Bll
{
    public partial class Person : DbObjectBase, IPerson
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="instanceID">we can create as many instance of this module as we can. normally, metadata are the same for all instances, but database may be differenet</param>
        /// <param name="lang">the culture the module will work under</param>
        public Person(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// called by service.aspx
        /// </summary>
        /// <param name="parameters">
        /// Add: ID,Name,HitCount,Up,Down,IsRecommended,IsHeld,IsDeleted
        /// Modify:
        /// Delete: ID
        /// Recycle: 
        /// Recover:
        /// Check:
        /// UnCheck:
        /// Recommend:
        /// UnRecommend:
        /// Hold:
        /// UnHold:
        /// List:
        /// </param>
        /// <returns></returns>
        public override object ExecuteService(HttpContext context)
        {
            object retObj = null;
            // The Operation query value picks the branch, and any value not matched below ends in
            // the final throw. Only Add, List, GetHitCount, GetUp, GetDown and GetInnerIDFromGuid
            // give a non-null result; every other operation returns null.
            string operationType = context.Request.QueryString["Operation"];

            if (operationType == "Add")
            {
                // Only posted form fields are copied in. A field that is absent leaves its key out
                // of the dictionary, so Add applies its own default or skips that key. A field
                // posted empty is kept, and Add normalizes it.
                Dictionary<string, object> dict = new Dictionary<string, object>();

                string tmpVar = null;

                // Each block below follows the same pattern: one form field maps to one fixed
                // dictionary key, and the value is copied as raw text. Type conversion is left to
                // Add.
                tmpVar = context.Request.Form["ID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_34"] = tmpVar;
                }

                tmpVar = context.Request.Form["Name"];
                if(tmpVar !=null)
                {
                    // Keys for language-specific text have the current Lang appended, so the same
                    // form field writes a different key for each culture. With Lang "en", for
                    // example, the name goes to "P1989_5_39en".
                    dict["P1989_5_39" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["Style"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_398"] = tmpVar;
                }

                tmpVar = context.Request.Form["FirstLetter"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_40" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["SexID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_38"] = tmpVar;
                }

                tmpVar = context.Request.Form["SexName"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_66" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["SexPageGenerate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_326"] = tmpVar;
                }

                tmpVar = context.Request.Form["SexPageTemplate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_327"] = tmpVar;
                }

                tmpVar = context.Request.Form["SexPageID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_328"] = tmpVar;
                }

                tmpVar = context.Request.Form["SexPageExtension"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_329"] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_36"] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionName"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_62" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionPageGenerate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_322"] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionPageTemplate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_323"] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionPageID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_324"] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionPageExtension"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_325"] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguageID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_37"] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguageName"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_64" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguagePageGenerate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_330"] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguagePageTemplate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_331"] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguagePageID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_332"] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguagePageExtension"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_333"] = tmpVar;
                }

                tmpVar = context.Request.Form["Picture"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_41"] = tmpVar;
                }

                tmpVar = context.Request.Form["Thumbnail"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_42"] = tmpVar;
                }

                tmpVar = context.Request.Form["Description"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_47" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["MetaKeywords"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_53" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["MetaDescription"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_54" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["HitCount"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_48"] = tmpVar;
                }

                tmpVar = context.Request.Form["Up"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_51"] = tmpVar;
                }

                tmpVar = context.Request.Form["Down"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_52"] = tmpVar;
                }

                tmpVar = context.Request.Form["IsRecommended"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_58"] = tmpVar;
                }

                tmpVar = context.Request.Form["IsHeld"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_59"] = tmpVar;
                }

                tmpVar = context.Request.Form["IsChecked"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_55"] = tmpVar;
                }

                tmpVar = context.Request.Form["IsDeleted"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_56"] = tmpVar;
                }

                tmpVar = context.Request.Form["TagNames"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_68" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["TagPageGenerates"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_334"] = tmpVar;
                }

                tmpVar = context.Request.Form["TagPageTemplates"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_335"] = tmpVar;
                }

                tmpVar = context.Request.Form["TagPageIDs"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_336"] = tmpVar;
                }

                tmpVar = context.Request.Form["TagPageExtensions"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_337"] = tmpVar;
                }

                tmpVar = context.Request.Form["PageGenerate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_317"] = tmpVar;
                }

                tmpVar = context.Request.Form["PageTemplate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_318"] = tmpVar;
                }

                tmpVar = context.Request.Form["PageID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_319"] = tmpVar;
                }

                tmpVar = context.Request.Form["PageExtension"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_320"] = tmpVar;
                }

                tmpVar = context.Request.Form["PageUrl"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_321"] = tmpVar;
                }

                tmpVar = context.Request.Form["CreateTime"];
                if(tmpVar !=null)
                {
                    // Only the Add branch reads CreateTime. Add parses it, or uses the current
                    // time when it is missing or empty.
                    dict["P1989_5_43"] = tmpVar;
                }

                // The result is the Guid that Add stores under P1989_5_34.
                retObj = this.Add(dict);
            }
            else if (operationType == "Modify")
            {
                // The row to change comes from the ID query value. A posted ID form field only
                // becomes a new value for P1989_5_34. Convert.ToInt32 turns a missing query value
                // into 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> dict = new Dictionary<string, object>();

                string tmpVar = null;

                // The same field-to-key mapping as Add, so a key is written by Modify only when
                // its form field was posted.
                tmpVar = context.Request.Form["ID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_34"] = tmpVar;
                }

                tmpVar = context.Request.Form["Name"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_39" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["Style"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_398"] = tmpVar;
                }

                tmpVar = context.Request.Form["FirstLetter"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_40" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["SexID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_38"] = tmpVar;
                }

                tmpVar = context.Request.Form["SexName"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_66" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["SexPageGenerate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_326"] = tmpVar;
                }

                tmpVar = context.Request.Form["SexPageTemplate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_327"] = tmpVar;
                }

                tmpVar = context.Request.Form["SexPageID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_328"] = tmpVar;
                }

                tmpVar = context.Request.Form["SexPageExtension"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_329"] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_36"] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionName"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_62" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionPageGenerate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_322"] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionPageTemplate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_323"] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionPageID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_324"] = tmpVar;
                }

                tmpVar = context.Request.Form["RegionPageExtension"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_325"] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguageID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_37"] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguageName"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_64" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguagePageGenerate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_330"] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguagePageTemplate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_331"] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguagePageID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_332"] = tmpVar;
                }

                tmpVar = context.Request.Form["LanguagePageExtension"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_333"] = tmpVar;
                }

                tmpVar = context.Request.Form["Picture"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_41"] = tmpVar;
                }

                tmpVar = context.Request.Form["Thumbnail"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_42"] = tmpVar;
                }

                tmpVar = context.Request.Form["Description"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_47" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["MetaKeywords"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_53" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["MetaDescription"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_54" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["HitCount"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_48"] = tmpVar;
                }

                tmpVar = context.Request.Form["Up"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_51"] = tmpVar;
                }

                tmpVar = context.Request.Form["Down"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_52"] = tmpVar;
                }

                tmpVar = context.Request.Form["IsRecommended"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_58"] = tmpVar;
                }

                tmpVar = context.Request.Form["IsHeld"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_59"] = tmpVar;
                }

                tmpVar = context.Request.Form["IsChecked"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_55"] = tmpVar;
                }

                tmpVar = context.Request.Form["IsDeleted"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_56"] = tmpVar;
                }

                tmpVar = context.Request.Form["TagNames"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_68" + this.Lang] = tmpVar;
                }

                tmpVar = context.Request.Form["TagPageGenerates"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_334"] = tmpVar;
                }

                tmpVar = context.Request.Form["TagPageTemplates"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_335"] = tmpVar;
                }

                tmpVar = context.Request.Form["TagPageIDs"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_336"] = tmpVar;
                }

                tmpVar = context.Request.Form["TagPageExtensions"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_337"] = tmpVar;
                }

                tmpVar = context.Request.Form["PageGenerate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_317"] = tmpVar;
                }

                tmpVar = context.Request.Form["PageTemplate"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_318"] = tmpVar;
                }

                tmpVar = context.Request.Form["PageID"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_319"] = tmpVar;
                }

                tmpVar = context.Request.Form["PageExtension"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_320"] = tmpVar;
                }

                tmpVar = context.Request.Form["PageUrl"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_321"] = tmpVar;
                }

                // This branch reads UpdateTime instead of CreateTime, and Modify converts it to a
                // DateTime only when it was posted.
                tmpVar = context.Request.Form["UpdateTime"];
                if(tmpVar !=null)
                {
                    dict["P1989_5_44"] = tmpVar;
                }
                
                // Modify returns nothing, so retObj stays null for this branch.
                this.Modify(id, dict);
            }
            else
            {
    			
            
           	if (operationType == "Delete")
           	{
				// Batch operations take several inner IDs joined by '|'. A missing ID value makes
				// Split fail on null before any record is touched.
				string[] id = context.Request.QueryString["ID"].Split('|');
                // Each ID is handled in its own call, so an exception part-way through leaves the
                // earlier IDs already changed.
                for (int i = 0; i < id.Length; i++ )
                {
                    // Empty segments are skipped, so "3|5|" deletes 3 and then 5, and a trailing
                    // or doubled '|' is harmless.
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        this.Delete(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operationType == "Recycle")
            {
				// The same '|' list handling as Delete. Recycle only sets a flag on the record and
				// keeps the row.
				string[] id = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < id.Length; i++ )
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        this.Recycle(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operationType == "Recover")
            {
				string[] id = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < id.Length; i++ )
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        this.Recover(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operationType == "Check")
            {
				// The same list pattern. Check and the operations that follow each change one flag
				// per listed ID.
				string[] id = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < id.Length; i++ )
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        this.Check(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operationType == "UnCheck")
            {
				string[] id = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < id.Length; i++ )
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        this.UnCheck(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operationType == "Recommend")
            {
				string[] id = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < id.Length; i++ )
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        this.Recommend(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operationType == "UnRecommend")
            {
				string[] id = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < id.Length; i++ )
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        this.UnRecommend(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operationType == "Hold")
            {
				string[] id = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < id.Length; i++ )
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        this.Hold(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operationType == "UnHold")
            {
				string[] id = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < id.Length; i++ )
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        this.UnHold(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operationType == "MoveRecommend")
            {
                // From and To are inner IDs passed on as they are. A missing value becomes 0
                // through Convert.ToInt32.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);

                this.MoveRecommend(from, to);
            }
            else if (operationType == "MoveHold")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);

                this.MoveHold(from, to);
            }
            else if (operationType == "List")
            {
                string tmpVar = null;
                // Page and PageSize stay -1 when absent, and the values are passed unchanged to
                // the data layer's List. CreateAllThumbnail passes the same -1 pair.
                int page = -1, pageSize = -1;

                tmpVar = context.Request.QueryString["Page"];
                if (tmpVar != null)
                {
                    page = Convert.ToInt32(tmpVar);
                }

                tmpVar = context.Request.QueryString["PageSize"];
                if (tmpVar != null)
                {
                    pageSize = Convert.ToInt32(tmpVar);
                }

                // Condition and Sort are passed as given, and are null when absent.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                retObj = this.List(page, pageSize, condition, sort);
            }
            else if (operationType == "IncrementHitCount")
            {
                // The counter operations take a single inner ID, not a '|' list.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                this.IncrementHitCount(id);
            }
            else if (operationType == "IncrementUp")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                this.IncrementUp(id);
            }
            else if (operationType == "IncrementDown")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                this.IncrementDown(id);
            }
            else if (operationType == "GetHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                retObj = this.GetHitCount(id);
            }
            else if (operationType == "GetUp")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                retObj = this.GetUp(id);
            }
            else if (operationType == "GetDown")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                retObj = this.GetDown(id);
            }
            else if (operationType == "GetInnerIDFromGuid")
            {
                // The ID here must be Guid text. The Guid constructor throws on null or badly
                // formed input.
                Guid id = new Guid(context.Request.QueryString["ID"]);

                retObj = this.GetInnerIDFromGuid(id);
            }
            else if (operationType == "Replace")
            {
                // Replace takes its three arguments from the posted form, not from the query
                // string.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];

                this.Replace(property, from, to);
            }
            else if (operationType == "CreateAllThumbnail")
            {
                this.CreateAllThumbnail();
            }
            else
            {
                throw (new System.Exception("lang_header_param"));
            }
            }

            return retObj;
        }

        /// <summary>
        /// called by ileger.aspx
        /// </summary>
        /// <param name="parameters">
        /// UploadPicture: ID,FieldName
        /// UploadTmpPicture: UploadPath,FieldName,[AppendTimeStampToFileName]
        /// DeletePicture: ID
        /// UploadThumbnail: ID,FieldName
        /// UploadTmpThumbnail: UploadPath,FieldName,[AppendTimeStampToFileName]
        /// DeleteThumbnail: ID
        /// </param>
        /// <returns></returns>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // Operation is read from the current request, because this entry point receives no
            // context. Only the two upload operations are accepted.
            string operationType = HttpContext.Current.Request.QueryString["Operation"];

            if (operationType == "UploadPicture")
            {
                // uploadFile is passed by ref, so the upload method can rewrite the target path
                // during the first call.
                this.UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else if (operationType == "UploadThumbnail")
            {
                this.UploadThumbnail(fieldName, ref uploadFile, isLast);
            }
            else 
            {
                throw (new System.Exception("lang_header_param"));
            }
        }


        /// <summary>
        /// 当Person实体被存、改、删时，影响到的实体可能需要重新生成。这里调用SmartUpdate时，会自动找到相关联的实体。
        /// </summary>
        /// <param name="id"></param>
        /// <param name="justObject"></param>
        private void SmartUpdate(object id, bool justObject)
        {
            // Switching off the data layer's right check lets the row be read for regeneration
            // whatever rights the caller has. Nothing here sets it back, so it stays off for later
            // calls on the same Dal.
            this.Dal.CheckRight = false;
            // The row is read again from the store, so SmartUpdate must run while the row still
            // exists. Delete calls it before Dal.Delete for this reason.
            Dictionary<string, object> dict = this.Dal.Get(id);


            // The person itself is passed first, with its own page ID, extension, generate and
            // template values. When justObject is true, the related entities below are skipped.
            base.SmartUpdate("Person", dict["P1989_5_319"], dict["P1989_5_320"], dict["P1989_5_317"], dict["P1989_5_318"], justObject);   //自身

            if (!justObject)
            {

                // A related entity is processed only when its page ID column on the person is not
                // DBNull. Add and Modify store DBNull for an empty value.
                if (!Convert.IsDBNull(dict["P1989_5_324"]))
                {
                    base.SmartUpdate("Region", dict["P1989_5_324"], dict["P1989_5_325"], dict["P1989_5_322"], dict["P1989_5_323"], false);  //地区
                    // A Region object is created through Manager for the same instance and
                    // language, and is disposed once the walk up the hierarchy ends.
                    using (IRegion region = (IRegion)Manager.CreateObject("Region", this.InstanceID, this.Lang, false))
                    {
                        Dictionary<string, object> tmpDict = region.Get(dict["P1989_5_324"]);
                        // The walk follows each region's P1989_2_21 value to the next region up
                        // and stops at the region whose value equals Guid.Empty. For a person in
                        // region R whose parent P has parent G, and whose chain ends at G, the
                        // loop updates P and then G.
                        while (!object.Equals(tmpDict["P1989_2_21"], Guid.Empty))
                        {
                            // Ancestors are updated from their own P1989_2_ page columns. The
                            // first region instead uses the copies stored on the person row.
                            tmpDict = region.Get(tmpDict["P1989_2_21"]);
                            base.SmartUpdate("Region", tmpDict["P1989_2_389"], tmpDict["P1989_2_390"], tmpDict["P1989_2_387"], tmpDict["P1989_2_388"], false);
                        }
                    }
                }

                // Language gets a single update and has no parent walk.
                if (!Convert.IsDBNull(dict["P1989_5_332"]))
                    base.SmartUpdate("Language", dict["P1989_5_332"], dict["P1989_5_333"], dict["P1989_5_330"], dict["P1989_5_331"], false);  //语言

                // The tag values are '|'-joined lists kept in step by position. A DBNull value
                // prints as an empty string, so the whole block is skipped when there are no tag
                // IDs.
                if (dict["P1989_5_336"].ToString().Length > 0)
                {
                    //Tag
                    string[] tagIDs = dict["P1989_5_336"].ToString().Split(new char[]{'|'});
                    // The other three lists are indexed with the same i as the ID list, so each
                    // needs at least as many entries, or the loop throws IndexOutOfRangeException.
                    // For IDs "a|b" and extensions "x|y", tag a is paired with x and tag b with y.
                    string[] tagPageExtensions = dict["P1989_5_337"].ToString().Split(new char[]{'|'});
                    string[] tagPageGenerates = dict["P1989_5_334"].ToString().Split(new char[]{'|'});
                    string[] tagPageTemplates = dict["P1989_5_335"].ToString().Split(new char[]{'|'});

                    for (int i = 0; i < tagIDs.Length; i++)
                    {
                        // Empty segments, such as the one left by a trailing '|', are skipped.
                        if (tagIDs[i] != "")
                        {
                            base.SmartUpdate("Tag", tagIDs[i], tagPageExtensions[i], tagPageGenerates[i], tagPageTemplates[i], false);  //专题
                        }
                    }
                }
            }

            // The all-null call is made once, after every entity of this change has been handed to
            // the base.
            base.SmartUpdate(null, null, null, null, null, null);   //最后通知
        }

        /// <summary>
        /// Maps a record's public Guid to the integer ID that most methods here take.
        /// GetGuidFromInnerID does the reverse and is what the right checks use.
        /// </summary>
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
            // With CheckRight set, the inner ID is first turned into its Guid so that
            // ValidateRight can judge this specific record.
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id); 
        }

        /// <summary>
        /// Normalizes the new record in place, stamps the creator and times, stores it and returns
        /// its Guid. The caller's dictionary is changed, so after the call it holds the converted
        /// values. Values under the text keys are cast with (String), so they must be strings or
        /// null.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

            //global
            if (!item.ContainsKey("P1989_5_34") || item["P1989_5_34"].ToString()==string.Empty)
            {
                // A missing or empty P1989_5_34 gets a fresh Guid. Any other value that is not
                // already a Guid must parse as Guid text, or the constructor throws.
                item["P1989_5_34"] = Guid.NewGuid();
            }
            else if (!(item["P1989_5_34"] is Guid))
            {
                item["P1989_5_34"] = new Guid(item["P1989_5_34"].ToString());
            }

            // Text keys follow one rule: an empty or null string becomes DBNull, and any other
            // string is kept. Every key from here down to P1989_5_321 repeats this rule, except
            // the three reference IDs.
            if (item.ContainsKey("P1989_5_398"))
            {
                string tmpVar = (String)item["P1989_5_398"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_398"] = DBNull.Value;
                }
            }

            // The reference IDs P1989_5_38, P1989_5_36 and P1989_5_37 are read through ToString,
            // so either a Guid or Guid text works. Empty text or the text of Guid.Empty becomes
            // DBNull, and anything else is parsed into a Guid.
            if (item.ContainsKey("P1989_5_38"))
            {
                string tmpVar = item["P1989_5_38"].ToString();

                if (tmpVar == string.Empty || tmpVar == Guid.Empty.ToString())
                {
                    item["P1989_5_38"] = DBNull.Value;
                }
                else
                {
                    item["P1989_5_38"] = new Guid(tmpVar);
                }
            }

            // Only the key suffixed with the current Lang is normalized. Keys for other cultures
            // in the same dictionary are left untouched.
            if (item.ContainsKey("P1989_5_66" + this.Lang))
            {
                string tmpVar = (String)item["P1989_5_66" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_66" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_326"))
            {
                string tmpVar = (String)item["P1989_5_326"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_326"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_327"))
            {
                string tmpVar = (String)item["P1989_5_327"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_327"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_328"))
            {
                string tmpVar = (String)item["P1989_5_328"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_328"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_329"))
            {
                string tmpVar = (String)item["P1989_5_329"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_329"] = DBNull.Value;
                }
            }

            // Same reference-ID rule as P1989_5_38.
            if (item.ContainsKey("P1989_5_36"))
            {
                string tmpVar = item["P1989_5_36"].ToString();

                if (tmpVar == string.Empty || tmpVar == Guid.Empty.ToString())
                {
                    item["P1989_5_36"] = DBNull.Value;
                }
                else
                {
                    item["P1989_5_36"] = new Guid(tmpVar);
                }
            }

            if (item.ContainsKey("P1989_5_62" + this.Lang))
            {
                string tmpVar = (String)item["P1989_5_62" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_62" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_322"))
            {
                string tmpVar = (String)item["P1989_5_322"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_322"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_323"))
            {
                string tmpVar = (String)item["P1989_5_323"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_323"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_324"))
            {
                // P1989_5_324 stays text, unlike P1989_5_36. SmartUpdate later tests it with
                // IsDBNull to decide whether there is a region page to update.
                string tmpVar = (String)item["P1989_5_324"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_324"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_325"))
            {
                string tmpVar = (String)item["P1989_5_325"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_325"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_37"))
            {
                string tmpVar = item["P1989_5_37"].ToString();

                if (tmpVar == string.Empty || tmpVar == Guid.Empty.ToString())
                {
                    item["P1989_5_37"] = DBNull.Value;
                }
                else
                {
                    item["P1989_5_37"] = new Guid(tmpVar);
                }
            }

            if (item.ContainsKey("P1989_5_64" + this.Lang))
            {
                string tmpVar = (String)item["P1989_5_64" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_64" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_330"))
            {
                string tmpVar = (String)item["P1989_5_330"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_330"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_331"))
            {
                string tmpVar = (String)item["P1989_5_331"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_331"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_332"))
            {
                string tmpVar = (String)item["P1989_5_332"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_332"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_333"))
            {
                string tmpVar = (String)item["P1989_5_333"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_333"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_47" + this.Lang))
            {
                string tmpVar = (String)item["P1989_5_47" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_47" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_53" + this.Lang))
            {
                string tmpVar = (String)item["P1989_5_53" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_53" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_54" + this.Lang))
            {
                string tmpVar = (String)item["P1989_5_54" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_54" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_68" + this.Lang))
            {
                string tmpVar = (String)item["P1989_5_68" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_68" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_334"))
            {
                string tmpVar = (String)item["P1989_5_334"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_334"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_335"))
            {
                string tmpVar = (String)item["P1989_5_335"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_335"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_336"))
            {
                string tmpVar = (String)item["P1989_5_336"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_336"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_337"))
            {
                string tmpVar = (String)item["P1989_5_337"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_337"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_317"))
            {
                string tmpVar = (String)item["P1989_5_317"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_317"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_318"))
            {
                string tmpVar = (String)item["P1989_5_318"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_318"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_319"))
            {
                string tmpVar = (String)item["P1989_5_319"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_319"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_320"))
            {
                string tmpVar = (String)item["P1989_5_320"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_320"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1989_5_321"))
            {
                string tmpVar = (String)item["P1989_5_321"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    item["P1989_5_321"] = DBNull.Value;
                }
            }
            //global

            //only for add
            Dictionary<string, string> dict = this.Manager.User;
            // The creator's name and ID are set only when Manager.User is not null. Its ID entry
            // must be Guid text.
            if (dict != null)
            {
                item["P1989_5_69"] = dict["Name"];
                item["P1989_5_45"] = new Guid(dict["ID"]);
            }
            
            // A supplied create time is kept after Convert.ToDateTime; a missing or empty one
            // falls back to the current time below.
            if (item.ContainsKey("P1989_5_43") && Convert.ToString(item["P1989_5_43"]) != string.Empty)
            {
                item["P1989_5_43"] = Convert.ToDateTime(item["P1989_5_43"]);
            }
            else 
            {
                item["P1989_5_43"] = DateTime.Now;
            }
            // P1989_5_44 is always overwritten on Add, so any value the caller supplied for it is
            // replaced.
            item["P1989_5_44"] = DateTime.Now;   //update time
            
            this.Dal.Add(item);

            // Regeneration runs only when the P1989_5_319 key is present, even if its value has
            // become DBNull. It is given the record's Guid, not an inner ID.
            if (item.ContainsKey("P1989_5_319"))
            {
                //smart update for generation
                this.SmartUpdate(item["P1989_5_34"], false);
            }

            // The unboxing cast holds because P1989_5_34 has become a Guid by this point in every
            // path.
            return (Guid)item["P1989_5_34"];
        }

        /// <summary>
        /// Only the keys present in changes are written. Unlike Add, no Guid is generated and no
        /// create time is set. The same conversions as Add run on the keys that are present; then
        /// the modifier is stamped and regeneration always runs.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }

            //global
            if (changes.ContainsKey("P1989_5_34") && !(changes["P1989_5_34"] is Guid))
            {
                    // A posted P1989_5_34 must parse as a Guid. Empty text throws a
                    // FormatException here instead of producing a new Guid as Add does.
                    changes["P1989_5_34"] = new Guid(changes["P1989_5_34"].ToString());
            }

            if (changes.ContainsKey("P1989_5_398"))
            {
                string tmpVar = (String)changes["P1989_5_398"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_398"] = DBNull.Value;
                }
            }

            // The same reference-ID conversion as in Add. Empty text or the text of Guid.Empty
            // becomes DBNull.
            if (changes.ContainsKey("P1989_5_38"))
            {
                string tmpVar = changes["P1989_5_38"].ToString();

                if (tmpVar == string.Empty || tmpVar == Guid.Empty.ToString())
                {
                    changes["P1989_5_38"] = DBNull.Value;
                }
                else
                {
                    changes["P1989_5_38"] = new Guid(tmpVar);
                }
            }

            if (changes.ContainsKey("P1989_5_66" + this.Lang))
            {
                string tmpVar = (String)changes["P1989_5_66" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_66" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_326"))
            {
                string tmpVar = (String)changes["P1989_5_326"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_326"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_327"))
            {
                string tmpVar = (String)changes["P1989_5_327"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_327"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_328"))
            {
                string tmpVar = (String)changes["P1989_5_328"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_328"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_329"))
            {
                string tmpVar = (String)changes["P1989_5_329"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_329"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_36"))
            {
                string tmpVar = changes["P1989_5_36"].ToString();

                if (tmpVar == string.Empty || tmpVar == Guid.Empty.ToString())
                {
                    changes["P1989_5_36"] = DBNull.Value;
                }
                else
                {
                    changes["P1989_5_36"] = new Guid(tmpVar);
                }
            }

            if (changes.ContainsKey("P1989_5_62" + this.Lang))
            {
                string tmpVar = (String)changes["P1989_5_62" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_62" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_322"))
            {
                string tmpVar = (String)changes["P1989_5_322"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_322"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_323"))
            {
                string tmpVar = (String)changes["P1989_5_323"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_323"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_324"))
            {
                string tmpVar = (String)changes["P1989_5_324"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_324"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_325"))
            {
                string tmpVar = (String)changes["P1989_5_325"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_325"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_37"))
            {
                string tmpVar = changes["P1989_5_37"].ToString();

                if (tmpVar == string.Empty || tmpVar == Guid.Empty.ToString())
                {
                    changes["P1989_5_37"] = DBNull.Value;
                }
                else
                {
                    changes["P1989_5_37"] = new Guid(tmpVar);
                }
            }

            if (changes.ContainsKey("P1989_5_64" + this.Lang))
            {
                string tmpVar = (String)changes["P1989_5_64" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_64" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_330"))
            {
                string tmpVar = (String)changes["P1989_5_330"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_330"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_331"))
            {
                string tmpVar = (String)changes["P1989_5_331"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_331"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_332"))
            {
                string tmpVar = (String)changes["P1989_5_332"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_332"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_333"))
            {
                string tmpVar = (String)changes["P1989_5_333"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_333"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_47" + this.Lang))
            {
                string tmpVar = (String)changes["P1989_5_47" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_47" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_53" + this.Lang))
            {
                string tmpVar = (String)changes["P1989_5_53" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_53" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_54" + this.Lang))
            {
                string tmpVar = (String)changes["P1989_5_54" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_54" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_68" + this.Lang))
            {
                string tmpVar = (String)changes["P1989_5_68" + this.Lang];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_68" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_334"))
            {
                string tmpVar = (String)changes["P1989_5_334"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_334"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_335"))
            {
                string tmpVar = (String)changes["P1989_5_335"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_335"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_336"))
            {
                string tmpVar = (String)changes["P1989_5_336"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_336"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_337"))
            {
                string tmpVar = (String)changes["P1989_5_337"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_337"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_317"))
            {
                string tmpVar = (String)changes["P1989_5_317"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_317"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_318"))
            {
                string tmpVar = (String)changes["P1989_5_318"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_318"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_319"))
            {
                string tmpVar = (String)changes["P1989_5_319"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_319"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_320"))
            {
                string tmpVar = (String)changes["P1989_5_320"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_320"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1989_5_321"))
            {
                string tmpVar = (String)changes["P1989_5_321"];

                if (string.IsNullOrEmpty(tmpVar))
                {
                    changes["P1989_5_321"] = DBNull.Value;
                }
            }
            //global

            //only for modify
            Dictionary<string, string> dict = this.Manager.User;
            // The modifier's name and ID go to P1989_5_70 and P1989_5_46, which are separate from
            // the creator keys that Add writes.
            if (dict != null)
            {
                changes["P1989_5_70"] = dict["Name"];
                changes["P1989_5_46"] = new Guid(dict["ID"]);
            }

            // The update time is not stamped here; it changes only when the caller supplies
            // P1989_5_44. Empty text throws a FormatException in Convert.ToDateTime.
            if (changes.ContainsKey("P1989_5_44"))
            {
                changes["P1989_5_44"] = Convert.ToDateTime(changes["P1989_5_44"]);
            }

            // The write happens before regeneration so that SmartUpdate reads the new page values.
            this.Dal.Modify(id, changes);

            //smart update for generation
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// Removes the image files first, then triggers regeneration while the row still exists,
        /// and deletes the row last.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }

            // this.Get repeats the right check when CheckRight is on, then supplies the stored
            // picture and thumbnail paths.
            Dictionary<string, object> dict = this.Get(id);
            Dictionary<string, string> basicSettings = null;
            // The folder settings are read fresh for each deletion, so a batch of deletes opens
            // the config once per ID.
            using (InstanceConfig cfg = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                basicSettings = cfg.GetBasicSettings();
            }

            //delete thumbnail
            string physicalPath = dict["P1989_5_42"].ToString();
            // The thumbnail file is deleted only when its stored path starts with '/', lies inside
            // the thumbnail folder setting P1989_1_17 according to IsInFolder, and exists on disk.
            // Anything else, such as an empty value or a full URL, is left alone.
            if (physicalPath.StartsWith("/") && this.IsInFolder(physicalPath, basicSettings["P1989_1_17"]) && File.Exists(this.Manager.MapPath(physicalPath)))
            {
                File.Delete(this.Manager.MapPath(physicalPath));
            }

            //delete picture
            physicalPath = dict["P1989_5_41"].ToString();
            // The picture follows the same rule, using the picture folder setting P1989_1_18.
            if (physicalPath.StartsWith("/") && this.IsInFolder(physicalPath, basicSettings["P1989_1_18"]) && File.Exists(this.Manager.MapPath(physicalPath)))
            {
                File.Delete(this.Manager.MapPath(physicalPath));
            }

            //smart update for generation
            this.SmartUpdate(id, false);

            // Deleting last keeps the row readable for the Dal.Get inside SmartUpdate.
            this.Dal.Delete(id);
        }

        //recycle
        public void Recycle(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recycle", guid);
            }

            // Recycling sets P1989_5_56 to true through Dal.Modify directly. This bypasses the
            // normalization and modifier stamp that Modify adds.
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict["P1989_5_56"] = true;

            // The single-key dictionary means only this flag is written.
            this.Dal.Modify(id, dict);

            //smart update for generation
            this.SmartUpdate(id, false);
        }

        //recover
        public void Recover(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recover", guid);
            }

            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict["P1989_5_56"] = false;

            // Recover writes false to the same key that Recycle sets to true, followed by the same
            // regeneration.
            this.Dal.Modify(id, dict);

            //smart update for generation
            this.SmartUpdate(id, false);
        }

        public void Check(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }

            Dictionary<string, object> dict = new Dictionary<string, object>();

            // Check and UnCheck toggle P1989_5_55 in the same way.
            dict["P1989_5_55"] = true;

            this.Dal.Modify(id, dict);

            //smart update for generation
            this.SmartUpdate(id, false);
        }

        public void UnCheck(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> dict = new Dictionary<string, object>();

            // UnCheck writes false to the flag that Check sets to true.
            dict["P1989_5_55"] = false;

            this.Dal.Modify(id, dict);

            //smart update for generation
            this.SmartUpdate(id, false);
        }

        public void Recommend(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recommend", guid);
            }

            Dictionary<string, object> dict = new Dictionary<string, object>();

            // Recommend and UnRecommend toggle P1989_5_58.
            dict["P1989_5_58"] = true;

            this.Dal.Modify(id, dict);

            //smart update for generation
            this.SmartUpdate(id, false);
        }

        public void UnRecommend(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnRecommend", guid);
            }

            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict["P1989_5_58"] = false;

            // UnRecommend writes false to the flag that Recommend sets to true.
            this.Dal.Modify(id, dict);

            //smart update for generation
            this.SmartUpdate(id, false);
        }

        public void Hold(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Hold", guid);
            }

            Dictionary<string, object> dict = new Dictionary<string, object>();

            // Hold and UnHold toggle P1989_5_59.
            dict["P1989_5_59"] = true;

            this.Dal.Modify(id, dict);

            //smart update for generation
            this.SmartUpdate(id, false);
        }

        public void UnHold(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnHold", guid);
            }

            Dictionary<string, object> dict = new Dictionary<string, object>();

            // UnHold writes false to the flag that Hold sets to true.
            dict["P1989_5_59"] = false;

            this.Dal.Modify(id, dict);

            //smart update for generation
            this.SmartUpdate(id, false);
        }

        public void MoveRecommend(int from, int to)
        {
            if (this.CheckRight)
            {
                // The right is checked against Guid.Empty, not against a specific record.
                this.ValidateRight("MoveRecommend", Guid.Empty);
            }

            // The data layer does the move. Afterwards only the record at from is regenerated.
            this.Dal.MoveRecommend(from, to);

            //smart update for generation
            this.SmartUpdate(from, false);
        }

        public void MoveHold(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("MoveHold", Guid.Empty);
            }

            // Same shape as MoveRecommend: a rights check without a record, the data-layer move,
            // then regeneration of from alone.
            this.Dal.MoveHold(from, to);

            //smart update for generation
            this.SmartUpdate(from, false);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                // Listing is checked against Guid.Empty, as a right over the whole set.
                this.ValidateRight("List", Guid.Empty);
            }

            // Paging, filter and sort are all interpreted by the data layer.
            DataTable retVal = this.Dal.List(page, pageSize, condition, sort);

            return retVal;
        }
        public int GetRecordCount(string condition)
        {
            // Takes the same condition text as List and does not call ValidateRight.
            return this.Dal.GetRecordCount(condition);
        }

        private bool ThumbnailCallback()
        {
            // GetThumbnailImage needs an abort delegate. Returning false means generation is never
            // aborted.
            return false;
        }

        private bool IsInFolder(string path, string folder)
        {
            // The folder is normalized to an absolute path with exactly one trailing separator. As
            // a result "/pics" and "/pics/" both become the same ...\pics\ prefix, and a sibling
            // such as "/pics2/a.jpg" does not match.
            folder = Path.GetFullPath(this.Manager.MapPath(folder.TrimEnd('/') + "/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath also resolves ".." segments, so a path such as "/pics/../other/a.jpg"
            // maps outside the folder and returns false. The comparison ignores case.
            return Path.GetFullPath(this.Manager.MapPath(path)).StartsWith(folder, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// 此方法用于上传图片
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="uploadFile"></param>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            // The right is checked against the record named by the ID query value, turned into its
            // Guid.
            if (this.CheckRight)
            {
                this.ValidateRight("UploadPicture", GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);

            Dictionary<string, string> basicSettings = null;
            using (InstanceConfig cfg = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                basicSettings = cfg.GetBasicSettings();
            }

            // The upload takes two calls. With isLast false, the method only decides where the
            // file will go by rewriting uploadFile. With isLast true, it treats uploadFile as the
            // written file and completes the record.
            if (!isLast)
            {
                // The picture folder setting gets exactly one trailing '/', so "/pics" and
                // "/pics/" both give "/pics/".
                string uploadPath = basicSettings["P1989_1_18"].ToString().TrimEnd(new char[] { '/' }) + "/";
                // The folder is created on disk if needed before the path is handed back.
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(uploadPath));

                // When UploadFileNameBySystem is true, the name is built from the inner ID, a
                // 14-digit local timestamp and the original extension. For ID 12 and "a.png" the
                // result is "/pics/12_", then the timestamp, then ".png". Convert.ToBoolean treats
                // a missing value as false.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    //上传的文件名使用系统默认的命名规则
                    uploadFile = uploadPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Otherwise only the client's file name is kept, so any directory part sent
                    // with it is dropped, and a file of the same name in the folder becomes the
                    // target.
                    uploadFile = uploadPath + Path.GetFileName(uploadFile); 
                }

                // Nothing is stored during the first call.
                return;
            }

            // The stored row is read to find the old picture and thumbnail paths before they are
            // replaced.
            Dictionary<string, object> dict = this.Dal.Get(id);

            //delete origin image
            string physicalPath = dict["P1989_5_41"].ToString();
            // The old picture is removed only when four things hold: its path differs from the new
            // one (ignoring case), so re-uploading under the same name does not delete the new
            // file; it starts with '/'; it lies inside the picture folder; and it exists.
            if (!physicalPath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && physicalPath.StartsWith("/") && this.IsInFolder(physicalPath, basicSettings["P1989_1_18"]) && File.Exists(this.Manager.MapPath(physicalPath)))
            {
                File.Delete(this.Manager.MapPath(physicalPath));
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // changes collects the new picture path and, when a thumbnail is made, its path too,
            // so both are written in one Dal.Modify.
            changes["P1989_5_41"] = uploadFile;

            // The virtual path is mapped once to the physical file, which both the watermark and
            // the thumbnail steps use.
            string filePath = this.Manager.MapPath(uploadFile);

            // The watermark is applied to the saved file before the thumbnail step, so a generated
            // thumbnail is taken from the watermarked image.
            if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
            {
                this.Manager.AddWaterMark(filePath, this.Lang);
            }

            // A thumbnail is made only when MakeThumbnail is true. A missing value counts as
            // false.
            if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
            {
                // Thumbnail width and height come from settings P1989_1_8 and P1989_1_9.
                // GetThumbnailImage scales to exactly these sizes and does not keep the picture's
                // aspect ratio.
                int thumbnailWidth = Convert.ToInt32(basicSettings["P1989_1_8"]);
                int thumbnailHeight = Convert.ToInt32(basicSettings["P1989_1_9"]);

                // The thumbnail reuses the picture's file name inside the thumbnail folder. With
                // thumbnail folder "/thumbs", "/pics/12_x.png" yields "/thumbs/12_x.png".
                string fileName = Path.GetFileName(uploadFile);
                string thumbnailUploadPath = basicSettings["P1989_1_17"].ToString().TrimEnd(new char[] { '/' }) + "/";
                // The thumbnail folder is created if needed, since Save needs it to exist.
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(thumbnailUploadPath));

                //delete origin thumbnail
                physicalPath = dict["P1989_5_42"].ToString();
                // Same guarded delete as for the picture, compared against the thumbnail path that
                // is about to be written.
                if (!physicalPath.Equals(thumbnailUploadPath + fileName, StringComparison.InvariantCultureIgnoreCase) && physicalPath.StartsWith("/") && this.IsInFolder(physicalPath, thumbnailUploadPath) && File.Exists(this.Manager.MapPath(physicalPath)))
                {
                    File.Delete(this.Manager.MapPath(physicalPath));
                }

                //create thumbnail
                Image image = Image.FromFile(filePath);

                System.Drawing.Imaging.ImageFormat format = image.RawFormat;//目标, 如果统一保存为jpg, 可写为System.Drawing.Imaging.ImageFormat.Jpeg

                Image.GetThumbnailImageAbort callBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                // The thumbnail is saved in the source image's own format, overwriting any file at
                // that path.
                Image thumbnail = image.GetThumbnailImage(thumbnailWidth, thumbnailHeight, callBack, IntPtr.Zero);
                thumbnail.Save(this.Manager.MapPath(thumbnailUploadPath + fileName), format);
                // Image.FromFile holds the file open until it is disposed, so the source is
                // released only after the save.
                image.Dispose();

                changes["P1989_5_42"] = thumbnailUploadPath + fileName;        
            }

            // One data write stores the new paths, and regeneration follows.
            this.Dal.Modify(id, changes);

            //smart update for generation
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// Uses the same two-call scheme as UploadPicture, but targets the thumbnail folder
        /// P1989_1_17 and generates nothing.
        /// </summary>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadThumbnail", GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);

            if (!isLast)
            {
                // Settings are read only in the first call, because the second call derives the
                // folder from uploadFile.
                Dictionary<string, string> basicSettings = null;
                using (InstanceConfig cfg = new InstanceConfig(this.InstanceID, this.Lang, false, null))
                {
                    basicSettings = cfg.GetBasicSettings();
                }
                string uploadPath = basicSettings["P1989_1_17"].ToString().TrimEnd(new char[] { '/' }) + "/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(uploadPath));

                // The same naming choice as UploadPicture: ID, timestamp and extension when
                // UploadFileNameBySystem is true.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    //上传的文件名使用系统默认的命名规则
                    uploadFile = uploadPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Otherwise only the client's file name is kept inside the thumbnail folder.
                    uploadFile = uploadPath + Path.GetFileName(uploadFile);
                }

                return;
            }

            // The current row supplies the old thumbnail path that is to be replaced.
            Dictionary<string, object> dict = this.Dal.Get(id);

            //delete origin thumbnail
            string physicalPath = dict["P1989_5_42"].ToString();
            // The folder passed to IsInFolder is the directory part of the new path. For
            // "/thumbs/12_x.png", LastIndexOf('/') + 1 gives "/thumbs/".
            if (!physicalPath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && physicalPath.StartsWith("/") && this.IsInFolder(physicalPath, uploadFile.Substring(0, uploadFile.LastIndexOf('/') + 1)) && File.Exists(this.Manager.MapPath(physicalPath)))
            {
                File.Delete(this.Manager.MapPath(physicalPath));
            }

            // The watermark goes onto the uploaded thumbnail itself.
            if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
            {
                this.Manager.AddWaterMark(this.Manager.MapPath(uploadFile), this.Lang);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1989_5_42"] = uploadFile;

            // Only the thumbnail key is written; the picture path stays as it was.
            this.Dal.Modify(id, changes);

            //smart update for generation
            this.SmartUpdate(id, false);
        }

        public void IncrementHitCount(int id)
        {
            // The counter methods go straight to the data layer and never call ValidateRight,
            // whatever CheckRight holds.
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

        public int GetHitCount(int id)
        {
            // The read counterparts of the three increment methods, also passed straight through.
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

        public void Replace(string property, string from, string to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Replace", Guid.Empty);
            }

            // The data layer replaces from with to in the named property. No regeneration follows.
            this.Dal.Replace(property, from, to);
        }

        /// <summary>
        /// Regenerates thumbnails for every row that the data layer's List returns, reading the
        /// sizes and the folder once.
        /// </summary>
        public void CreateAllThumbnail()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("CreateAllThumbnail", Guid.Empty);
            }

            int thumbnailWidth;
            int thumbnailHeight;

            Dictionary<string, string> basicSettings = null;
            using (InstanceConfig cfg = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                basicSettings = cfg.GetBasicSettings();

                // The sizes are parsed up front, so a non-numeric setting throws before any file
                // is touched.
                thumbnailWidth = Convert.ToInt32(basicSettings["P1989_1_8"]);
                thumbnailHeight = Convert.ToInt32(basicSettings["P1989_1_9"]);
            }

            // The folder gets exactly one trailing '/' and is created if missing.
            string thumbnailUploadPath = basicSettings["P1989_1_17"].ToString().TrimEnd(new char[] { '/' }) + "/"; ;
            this.Manager.MakeSureFolderExist(this.Manager.MapPath(thumbnailUploadPath));

            // One dictionary is reused for every row's path update and cleared before each use, so
            // only P1989_5_42 is written.
            Dictionary<string, object> dict = new Dictionary<string, object>();

            // Passes -1, -1 and null condition and sort, the same values ExecuteService sends when
            // List is given no paging.
            DataTable dt = this.Dal.List(-1, -1, null, null);
            foreach (DataRow row in dt.Rows)
            {
                string virtualPath = row["P1989_5_41"].ToString();
                // A row is skipped without change when its picture path does not start with '/' or
                // its file does not exist.
                if (!virtualPath.StartsWith("/") || !File.Exists(this.Manager.MapPath(virtualPath)))
                {
                    //图片不存在，跳过
                    continue;
                }

                string thumbnailPath = row["P1989_5_42"].ToString();
                // Only rows that already have a thumbnail path starting with '/' are regenerated.
                // A row whose thumbnail value is empty gets none.
                if (thumbnailPath.StartsWith("/"))
                {
                    // The row's P1989_5_35 value is cast to int and serves as the inner ID for
                    // both the name check and Dal.Modify. The cast requires the column to hold an
                    // int.
                    int cutID = (int)row["P1989_5_35"];

                    //检查是否需要修改路径
                    if (!thumbnailPath.StartsWith(thumbnailUploadPath + cutID))
                    {
                        // A path that does not start with the folder plus the inner ID gets a new
                        // system-style name, which is stored at once. For ID 7 this gives
                        // "/thumbs/7_", then a timestamp, then the picture's extension.
                        thumbnailPath = thumbnailUploadPath + cutID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(virtualPath);

                        dict.Clear();
                        dict["P1989_5_42"] = thumbnailPath;
                        this.Dal.Modify(cutID, dict);
                    }

                    //生成缩略图
                    using (Image image = Image.FromFile(this.Manager.MapPath(virtualPath)))
                    {
                        System.Drawing.Imaging.ImageFormat format = image.RawFormat;//目标, 如果统一保存为jpg, 可写为System.Drawing.Imaging.ImageFormat.Jpeg

                        Image.GetThumbnailImageAbort callBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                        // Both images are disposed by their using blocks. The thumbnail is saved
                        // in the source format, overwriting any file at thumbnailPath. No
                        // SmartUpdate follows.
                        using (Image thumbnail = image.GetThumbnailImage(thumbnailWidth, thumbnailHeight, callBack, IntPtr.Zero))
                        {
                            thumbnail.Save(this.Manager.MapPath(thumbnailPath), format);
                        }
                    }
                }
            }
        } 

        private QuanoRen.VideoModule.Dal.IPerson Dal
        {
            get
            {
                // The base's data-access object is cast to the Person data-layer interface on
                // every access, and every data call in this class goes through it.
                return (QuanoRen.VideoModule.Dal.IPerson)base.DalBase;
            }
        }
    }
}
