/*
 * Handles category records for a classifieds module by turning HTTP requests into calls that add,
 * change, delete, flag, reorder, list and upload pictures for categories, with storage left to a
 * data-access object. ExecuteService and NortefenUpload read the Operation query parameter and
 * dispatch to the public methods. Each of those methods optionally validates a named right,
 * normalizes its field dictionary, calls the DAL, and then calls the private SmartUpdate.
 * SmartUpdate reloads the record and walks up its parent chain, passing each record's page fields
 * to the inherited SmartUpdate, and ends with one all-null call. Field values travel in
 * dictionaries keyed by the FI_ constants, with the current Lang appended for per-language fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using QuanoRen;
using QuanoRen.ClassifiedsModule;
using QuanoRen.ClassifiedsModule.Dal;

namespace QuanoRen.ClassifiedsModule.Bll
{
    /// <summary>
    /// Business layer for one category table. The base class supplies CheckRight, Lang, InstanceID,
    /// Manager, ValidateRight and the six-argument SmartUpdate used here.
    /// </summary>
    public class Category : DbObjectBase, ICategory
    {
        /// <summary>
        /// Keys of the dictionaries exchanged with the DAL. Name, Picture, Description,
        /// MetaKeywords and MetaDescription are always used with Lang appended. The remaining keys
        /// are used as they stand.
        /// </summary>
        const string FI_ID = "P2616_3_65";
        const string FI_ParentId = "P2616_3_73";
        const string FI_Name = "P2616_3_74";
        const string FI_Style = "P2616_3_122";
        const string FI_Picture = "P2616_3_75";
        const string FI_Description = "P2616_3_76";
        const string FI_Recommend = "P2616_3_77";
        const string FI_Hold = "P2616_3_78";
        const string FI_IsDisplay = "P2616_3_79";
        const string FI_PageGenerate = "P2616_3_80";
        const string FI_PageTemplate = "P2616_3_81";
        const string FI_PageID = "P2616_3_82";
        const string FI_PageExtension = "P2616_3_83";
        const string FI_PageUrl = "P2616_3_84";
        const string FI_MetaKeywords = "P2616_3_85";
        const string FI_MetaDescription = "P2616_3_86";
        const string FI_IsRecommended = "P2616_3_109";
        const string FI_IsHeld = "P2616_3_110";
        /// <summary>
        /// All four arguments go straight to the base constructor; nothing else is set up here.
        /// </summary>
        public Category(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }
        #region ExecuteService
        /// <summary>
        /// Dispatches on the Operation query parameter. Only Add, List and GetInnerIDFromGuid set a
        /// result, so every other operation returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object functionReturn = null;
            // A missing Operation parameter gives null, which matches no branch and ends in the
            // final throw.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only form fields that are present are copied, so the DAL sees just the supplied
                // columns. A field sent with an empty value is still copied as an empty string.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["ID"];
                if (value != null)
                {
                    item[FI_ID] = value;
                }
                value = context.Request.Form["ParentID"];
                if (value != null)
                {
                    item[FI_ParentId] = value;
                }
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    // Per-language key: with Lang "en", the Name value is stored under FI_Name
                    // followed by "en".
                    item[FI_Name + this.Lang] = value;
                }
                value = context.Request.Form["Style"];
                if (value != null)
                {
                    item[FI_Style] = value;
                }
                value = context.Request.Form["Picture"];
                if (value != null)
                {
                    item[FI_Picture + this.Lang] = value;
                }
                value = context.Request.Form["Description"];
                if (value != null)
                {
                    item[FI_Description + this.Lang] = value;
                }
                value = context.Request.Form["Recommend"];
                if (value != null)
                {
                    item[FI_Recommend] = value;
                }
                value = context.Request.Form["Hold"];
                if (value != null)
                {
                    item[FI_Hold] = value;
                }
                value = context.Request.Form["IsDisplay"];
                if (value != null)
                {
                    item[FI_IsDisplay] = value;
                }
                value = context.Request.Form["PageGenerate"];
                if (value != null)
                {
                    item[FI_PageGenerate] = value;
                }
                value = context.Request.Form["PageTemplate"];
                if (value != null)
                {
                    item[FI_PageTemplate] = value;
                }
                value = context.Request.Form["PageID"];
                if (value != null)
                {
                    item[FI_PageID] = value;
                }
                value = context.Request.Form["PageExtension"];
                if (value != null)
                {
                    item[FI_PageExtension] = value;
                }
                value = context.Request.Form["PageUrl"];
                if (value != null)
                {
                    item[FI_PageUrl] = value;
                }
                value = context.Request.Form["MetaKeywords"];
                if (value != null)
                {
                    item[FI_MetaKeywords + this.Lang] = value;
                }
                value = context.Request.Form["MetaDescription"];
                if (value != null)
                {
                    item[FI_MetaDescription + this.Lang] = value;
                }
                value = context.Request.Form["IsRecommended"];
                if (value != null)
                {
                    item[FI_IsRecommended] = value;
                }
                value = context.Request.Form["IsHeld"];
                if (value != null)
                {
                    item[FI_IsHeld] = value;
                }
                // Add normalizes the dictionary in place and returns the new record's Guid.
                functionReturn = this.Add(item);
            } // end of if (operation == "Add")
            else if (operation == "Modify")
            {
                // The record is addressed by the integer ID in the query string, while a form
                // field named ID is treated as one more column to change. Convert.ToInt32(null)
                // yields 0 when the query ID is missing.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["ID"];
                if (value != null)
                {
                    changes[FI_ID] = value;
                }
                value = context.Request.Form["ParentID"];
                if (value != null)
                {
                    changes[FI_ParentId] = value;
                }
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    changes[FI_Name + this.Lang] = value;
                }
                value = context.Request.Form["Style"];
                if (value != null)
                {
                    changes[FI_Style] = value;
                }
                value = context.Request.Form["Picture"];
                if (value != null)
                {
                    changes[FI_Picture + this.Lang] = value;
                }
                value = context.Request.Form["Description"];
                if (value != null)
                {
                    changes[FI_Description + this.Lang] = value;
                }
                value = context.Request.Form["Recommend"];
                if (value != null)
                {
                    changes[FI_Recommend] = value;
                }
                value = context.Request.Form["Hold"];
                if (value != null)
                {
                    changes[FI_Hold] = value;
                }
                value = context.Request.Form["IsDisplay"];
                if (value != null)
                {
                    changes[FI_IsDisplay] = value;
                }
                value = context.Request.Form["PageGenerate"];
                if (value != null)
                {
                    changes[FI_PageGenerate] = value;
                }
                value = context.Request.Form["PageTemplate"];
                if (value != null)
                {
                    changes[FI_PageTemplate] = value;
                }
                value = context.Request.Form["PageID"];
                if (value != null)
                {
                    changes[FI_PageID] = value;
                }
                value = context.Request.Form["PageExtension"];
                if (value != null)
                {
                    changes[FI_PageExtension] = value;
                }
                value = context.Request.Form["PageUrl"];
                if (value != null)
                {
                    changes[FI_PageUrl] = value;
                }
                value = context.Request.Form["MetaKeywords"];
                if (value != null)
                {
                    changes[FI_MetaKeywords + this.Lang] = value;
                }
                value = context.Request.Form["MetaDescription"];
                if (value != null)
                {
                    changes[FI_MetaDescription + this.Lang] = value;
                }
                value = context.Request.Form["IsRecommended"];
                if (value != null)
                {
                    changes[FI_IsRecommended] = value;
                }
                value = context.Request.Form["IsHeld"];
                if (value != null)
                {
                    changes[FI_IsHeld] = value;
                }
                // Because absent form fields are not in the dictionary, Modify leaves those
                // columns untouched.
                this.Modify(id, changes);
            } // end of else if if (operation == "Modify")
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.Delete(id);
            } // end of else if if (operation == "Delete")
            else if (operation == "Display")
            {
                // Batch form: ID holds '|'-separated integers, and empty pieces are skipped. For
                // example, "3|7|" calls Display(3) and then Display(7). A missing ID makes Split
                // throw. A non-numeric piece throws FormatException after the earlier ids have
                // already been processed.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Display(Convert.ToInt32(ids[i]));
                    }
                }
            } // end of else if if (operation == "Display")
            else if (operation == "UnDisplay")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.UnDisplay(Convert.ToInt32(ids[i]));
                    }
                }
            } // end of else if if (operation == "UnDisplay")
            else if (operation == "Recommend")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Recommend(Convert.ToInt32(ids[i]));
                    }
                }
            } // end of else if if (operation == "Recommend")
            else if (operation == "UnRecommend")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.UnRecommend(Convert.ToInt32(ids[i]));
                    }
                }
            } // end of else if if (operation == "UnRecommend")
            else if (operation == "Hold")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Hold(Convert.ToInt32(ids[i]));
                    }
                }
            } // end of else if if (operation == "Hold")
            else if (operation == "UnHold")
            {
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.UnHold(Convert.ToInt32(ids[i]));
                    }
                }
            } // end of else if if (operation == "UnHold")
            else if (operation == "Move")
            {
                // From and To are passed to the DAL unchanged. A missing value becomes 0 through
                // Convert.ToInt32(null).
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.Move(from, to);
            } // end of else if if (operation == "Move")
            else if (operation == "MoveRecommend")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveRecommend(from, to);
            } // end of else if if (operation == "MoveRecommend")
            else if (operation == "MoveHold")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveHold(from, to);
            } // end of else if if (operation == "MoveHold")
            else if (operation == "List")
            {
                string value = null;
                // -1 is what gets passed when Page or PageSize is absent. Condition and Sort go to
                // the DAL as raw strings, or as null when absent.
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
                functionReturn = this.List(page, pageSize, condition, sort);
            } // end of else if if (operation == "List")
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws if ID is missing or not in a Guid format.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                functionReturn = this.GetInnerIDFromGuid(guid);
            } // end of else if if (operation == "GetInnerIDFromGuid")
            else
            {
                // Reached for any unknown or missing operation; the message is a resource key
                // rather than display text.
                throw new Exception("lang_header_param");
            }
            return functionReturn;
        }
        #endregion
        #region ExecuteUpload
        /// <summary>
        /// Upload entry point, called with isLast false and then with isLast true. UploadPicture is
        /// its only accepted operation, and any other throws.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
            {
                this.UploadPicture(fieldName, ref uploadFile, isLast);
            } // end of if (operation == "UploadPicture")
            else
            {
                throw new Exception("lang_header_param");
            }
        }
        #endregion
        #region SmartUpdate
        /// <summary>
        /// Record type passed as the first argument of every per-record base SmartUpdate call.
        /// </summary>
        const string RECORD_TYPE_DATA = "Category";
        /// <summary>
        /// Regenerates output for a record and all its ancestors. With C under B under A, where A's
        /// parent is Guid.Empty, the base SmartUpdate runs for C, B and A in that order, followed
        /// by one call with all-null arguments.
        /// </summary>
        void SmartUpdate(object id)
        {
            // Turns off the DAL's own right check so the record and its ancestors can be read. The
            // flag stays false on this Dal instance for later calls.
            this.Dal.CheckRight = false;
            // The record must still exist here, which is why Delete calls SmartUpdate before
            // deleting.
            Dictionary<string, object> item = this.Dal.Get(id);
            // 生成本身HTML
            this.SmartUpdate(RECORD_TYPE_DATA, item[FI_PageID], item[FI_PageExtension], item[FI_PageGenerate],item[FI_PageTemplate],false);
            // 生成上级HTML
            while (!object.Equals(item[FI_ParentId], Guid.Empty))
            {
                // The parent value is cast to Guid, so the loop relies on each stored parent being
                // a Guid until one equals Guid.Empty.
                item = this.Dal.Get((Guid)item[FI_ParentId]);
                this.SmartUpdate(RECORD_TYPE_DATA, item[FI_PageID], item[FI_PageExtension], item[FI_PageGenerate], item[FI_PageTemplate], false);
            }
            // Issued once after the whole chain, never per record.
            this.SmartUpdate(null, null, null, null, null, null);
        }
        #endregion
        /// <summary>
        /// Maps a record's Guid to its integer key; it is used by the GetInnerIDFromGuid operation
        /// and runs no right check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }
        #region Get
        /// <summary>
        /// With CheckRight on, the integer key is first turned into a Guid, because rights are
        /// validated per record Guid.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }
        #endregion
        #region Add
        /// <summary>
        /// Normalizes the item in place, stores it and returns its Guid, which is generated when ID
        /// is missing or empty.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            // ToString covers both a Guid and a string ID. A non-Guid value is parsed, and an
            // invalid string throws before anything is stored.
            if (!item.ContainsKey(FI_ID) ||  item[FI_ID].ToString() == string.Empty)
            {
                item[FI_ID] = Guid.NewGuid();
            }
            else if (!(item[FI_ID] is Guid))
            {
                item[FI_ID] = new Guid(item[FI_ID].ToString());
            }
            // Both "" and the all-zero Guid text "00000000-0000-0000-0000-000000000000" become
            // DBNull. Passing Guid.Empty itself also matches, because its ToString gives that
            // text.
            if (item.ContainsKey(FI_ParentId))
            {
                string parentId = item[FI_ParentId].ToString();
                // 如果  ParentId = Empty 或者 为空字符串
                // 都不允许保存任何形式的根，所以将其转换为DBNull
                if (parentId == string.Empty || parentId == Guid.Empty.ToString())
                {
                    item[FI_ParentId] = DBNull.Value;
                }
                else
                {
                    item[FI_ParentId] = new Guid(parentId);
                }
            }
            // These optional text fields are cast to string, so each must be a string or null.
            // Null or empty becomes DBNull, and a non-string value throws InvalidCastException.
            if (item.ContainsKey(FI_MetaKeywords + this.Lang))
            {
                string MetaKeywords = (string)item[FI_MetaKeywords + this.Lang];
                if (string.IsNullOrEmpty(MetaKeywords))
                {
                    item[FI_MetaKeywords + this.Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey(FI_MetaDescription + this.Lang))
            {
                string MetaDescription = (string)item[FI_MetaDescription + this.Lang];
                if (string.IsNullOrEmpty(MetaDescription))
                {
                    item[FI_MetaDescription + this.Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey(FI_PageGenerate))
            {
                string PageGenerate = (string)item[FI_PageGenerate];
                if (string.IsNullOrEmpty(PageGenerate))
                {
                    item[FI_PageGenerate] = DBNull.Value;
                }
            }
            if (item.ContainsKey(FI_PageTemplate))
            {
                string PageTemplate = (string)item[FI_PageTemplate];
                if (string.IsNullOrEmpty(PageTemplate))
                {
                    item[FI_PageTemplate] = DBNull.Value;
                }
            }
            if (item.ContainsKey(FI_PageID))
            {
                string PageID = (string)item[FI_PageID];
                if (string.IsNullOrEmpty(PageID))
                {
                    item[FI_PageID] = DBNull.Value;
                }
            }
            if (item.ContainsKey(FI_PageExtension))
            {
                string PageExtension = (string)item[FI_PageExtension];
                if (string.IsNullOrEmpty(PageExtension))
                {
                    item[FI_PageExtension] = DBNull.Value;
                }
            }
            // The DAL receives the normalized dictionary, including the Guid set above.
            this.Dal.Add(item);
            // Pages are regenerated only when a PageID key was supplied, even one normalized to
            // DBNull.
            if (item.ContainsKey(FI_PageID))
            {
                this.SmartUpdate(item[FI_ID]);
            }
            return (Guid)item[FI_ID];
        }
        #endregion
        #region Modify
        /// <summary>
        /// Same normalization as Add for ParentId and the optional text fields. The FI_ID value is
        /// passed on as given, and pages are always regenerated after the change.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey(FI_ParentId))
            {
                string ParentId = changes[FI_ParentId].ToString();
                // 如果  ParentId = Empty 或者 为空字符串
                // 都不允许保存任何形式的根，所以将其转换为DBNull
                if (ParentId == string.Empty || ParentId == Guid.Empty.ToString())
                {
                    changes[FI_ParentId] = DBNull.Value;
                }
                else
                {
                    changes[FI_ParentId] = new Guid(ParentId);
                }
            }
            if (changes.ContainsKey(FI_MetaKeywords + this.Lang))
            {
                string MetaKeywords = (string)changes[FI_MetaKeywords + this.Lang];
                if (string.IsNullOrEmpty(MetaKeywords))
                {
                    changes[FI_MetaKeywords + this.Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey(FI_MetaDescription + this.Lang))
            {
                string MetaDescription = (string)changes[FI_MetaDescription + this.Lang];
                if (string.IsNullOrEmpty(MetaDescription))
                {
                    changes[FI_MetaDescription + this.Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey(FI_PageGenerate))
            {
                string PageGenerate = (string)changes[FI_PageGenerate];
                if (string.IsNullOrEmpty(PageGenerate))
                {
                    changes[FI_PageGenerate] = DBNull.Value;
                }
            }
            if (changes.ContainsKey(FI_PageTemplate))
            {
                string PageTemplate = (string)changes[FI_PageTemplate];
                if (string.IsNullOrEmpty(PageTemplate))
                {
                    changes[FI_PageTemplate] = DBNull.Value;
                }
            }
            if (changes.ContainsKey(FI_PageID))
            {
                string PageID = (string)changes[FI_PageID];
                if (string.IsNullOrEmpty(PageID))
                {
                    changes[FI_PageID] = DBNull.Value;
                }
            }
            if (changes.ContainsKey(FI_PageExtension))
            {
                string PageExtension = (string)changes[FI_PageExtension];
                if (string.IsNullOrEmpty(PageExtension))
                {
                    changes[FI_PageExtension] = DBNull.Value;
                }
            }
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }
        #endregion
        #region Delete
        /// <summary>
        /// With CheckRight on, Delete also requires the Get right, because it reads the record
        /// through this.Get.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            Dictionary<string, object> item = this.Get(id);
            // The picture file is removed only when it lies under this instance's category upload
            // folder and exists on disk.
            string filePath = item[FI_Picture].ToString();
            if (this.IsUploadedFile(filePath) && File.Exists(this.Manager.MapPath(filePath)))
            {
                File.Delete(this.Manager.MapPath(filePath));
            }
            // Pages are regenerated before the row is removed, because SmartUpdate reads the
            // record.
            this.SmartUpdate(id);
            this.Dal.Delete(id);
        }
        #endregion
        #region Display
        /// <summary>
        /// Display, UnDisplay, Recommend, UnRecommend, Hold and UnHold each write one boolean
        /// column and then regenerate pages for the record and its ancestors.
        /// </summary>
        public void Display(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Display", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes[FI_IsDisplay] = true;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }
        #endregion
        #region UnDisplay
        public void UnDisplay(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnDisplay", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes[FI_IsDisplay] = false;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }
        #endregion
        #region Recommend
        public void Recommend(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recommend", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes[FI_IsRecommended] = true;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }
        #endregion
        #region UnRecommend
        public void UnRecommend(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnRecommend", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes[FI_IsRecommended] = false;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }
        #endregion
        #region Hold
        public void Hold(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Hold", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes[FI_IsHeld] = true;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }
        #endregion
        #region UnHold
        public void UnHold(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnHold", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes[FI_IsHeld] = false;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }
        #endregion
        #region Move
        /// <summary>
        /// The right is checked against Guid.Empty rather than a record. Afterwards, only the
        /// record identified by from and its ancestors are regenerated.
        /// </summary>
        public void Move(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Move", Guid.Empty);
            }
            this.Dal.Move(from, to);
            this.SmartUpdate(from);
        }
        #endregion
        #region MoveRecommend
        /// <summary>
        /// Same pattern as Move, but applied to the recommended ordering through the DAL.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("MoveRecommend", Guid.Empty);
            }
            this.Dal.MoveRecommend(from, to);
            this.SmartUpdate(from);
        }
        #endregion
        #region MoveHold
        /// <summary>
        /// Same pattern as Move, but applied to the held ordering through the DAL.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("MoveHold", Guid.Empty);
            }
            this.Dal.MoveHold(from, to);
            this.SmartUpdate(from);
        }
        #endregion
        #region List
        /// <summary>
        /// Rights are checked without a record Guid; paging, filtering and sorting are left
        /// entirely to the DAL.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }
        /// <summary>
        /// No right check is made here, unlike List.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }
        #endregion
        #region UploadPicture
        /// <summary>
        /// The right check runs on both phases. The first phase, with isLast false, only picks the
        /// target path and returns. The last phase deletes the old picture, optionally watermarks
        /// the file and stores the path.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadPicture", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest Request = HttpContext.Current.Request;
            int id = Convert.ToInt32(Request.QueryString["ID"]);
            if (!isLast)
            {
                // Files go to a goods_category folder under the instance and language data path,
                // and the folder is created if needed.
                string uploadPath = this.Manager.GetDataPath(this.InstanceID, this.Lang) + "goods_category/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(uploadPath));
                // Convert.ToBoolean treats a missing flag as false. For example, id 12 and
                // "photo.JPG" give uploadPath + "12_" + a 14-digit timestamp + ".JPG", keeping the
                // extension's case.
                if (Convert.ToBoolean(Request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = uploadPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Path.GetFileName drops any client-side directory, so only the bare name is
                    // appended to the upload folder.
                    uploadFile = uploadPath + Path.GetFileName(uploadFile);
                }
                return;
            }
            // From here on, uploadFile holds the path chosen in the first phase.
            Dictionary<string, object> item = this.Dal.Get(id);
            string oldPicturePath = item[FI_Picture].ToString();
            if (
                // 新旧文件名不可以相同
                (!oldPicturePath.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)) &&
                // 只删除上传目录下的文件，
                // 以防止其它文件被删除
                this.IsUploadedFile(oldPicturePath) && 
                // 旧文件必须存在
                File.Exists(this.Manager.MapPath(oldPicturePath))
                )
            {
                File.Delete(this.Manager.MapPath(oldPicturePath));
            }
            // The watermark is applied to the stored file before its path is saved.
            if (Convert.ToBoolean(Request.QueryString["AddWaterMark"]))
            {
                this.Manager.AddWaterMark(this.Manager.MapPath(uploadFile), this.Lang);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            // The new path is written under the per-language picture key.
            changes[FI_Picture + this.Lang] = uploadFile;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }
        #endregion
        /// <summary>
        /// 是否为栏目图片上传目录下的站内文件
        /// </summary>
        bool IsUploadedFile(string file)
        {
            string root = Path.GetFullPath(this.Manager.MapPath(this.Manager.GetDataPath(this.InstanceID, this.Lang) + "goods_category/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The path must be site-relative and must resolve under root. GetFullPath collapses
            // ".." segments, so ".../goods_category/../x" fails. The trailing separator on root
            // stops a sibling such as "goods_category2" from matching as a prefix.
            return file.StartsWith("/") && Path.GetFullPath(this.Manager.MapPath(file)).StartsWith(root, StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Casts DalBase on every access, and throws InvalidCastException if it is not a
        /// Dal.ICategory.
        /// </summary>
        Dal.ICategory Dal
        {
            get
            {
                return (Dal.ICategory)this.DalBase;
            }
        }
    }
}
