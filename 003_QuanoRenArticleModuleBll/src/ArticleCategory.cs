/*
 * Handles article categories for one module instance. ExecuteService turns a request's Operation
 * query value and its form fields into calls on the public methods. Those methods check rights
 * when CheckRight is set, normalise values and pass them to the data layer reached through the Dal
 * property. Most writes then call the private SmartUpdate, which climbs from the changed category
 * through its parents and asks the base class to regenerate their pages. Picture uploads arrive
 * through NortefenUpload: calls with isLast false pick the target path, and the call with isLast
 * true stores that path on the record and removes the old file.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.IO;
using QuanoRen;
using QuanoRen.ArticleModule.Dal;

namespace QuanoRen.ArticleModule.Bll
{
    /// <summary>
    /// Relies on members inherited from DbObjectBase, such as CheckRight, Lang, InstanceID,
    /// ValidateRight, DalBase and the base SmartUpdate.
    /// </summary>
    public class ArticleCategory : DbObjectBase, IArticleCategory
    {
        #region 构造函数
        /// <summary>
        /// All four arguments go straight to DbObjectBase; nothing else is set up here.
        /// </summary>
        public ArticleCategory(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }
        #endregion

        #region 服务调用
        /// <summary>
        /// Dispatches on the Operation query value. Only Add, List and the two ID conversions
        /// return a value; every other operation returns null. Any other Operation, including a
        /// missing one, throws an Exception whose message is the text key lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object ret = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only form fields that were actually posted are copied, so absent fields never
                // reach Add.
                Dictionary<string, object> item = new Dictionary<string, object>();

                string field = null;
                field = context.Request.Form["ID"];
                if (field != null)
                {
                    // The posted ID fills the record's Guid key; Add parses it, or generates a new
                    // Guid when it is empty.
                    item["P2194_1_1"] = field;
                }
                field = context.Request.Form["Name"];
                if (field != null)
                {
                    // Keys with Lang appended (Name, Picture, Description, MetaKeywords,
                    // MetaDescription) are stored per language, so a post writes only the current
                    // language's text.
                    item["P2194_1_4" + Lang] = field;
                }
                field = context.Request.Form["Style"];
                if (field != null)
                {
                    item["P2194_1_105"] = field;
                }
                field = context.Request.Form["ParentID"];
                if (field != null)
                {
                    item["P2194_1_3"] = field;
                }
                field = context.Request.Form["Picture"];
                if (field != null)
                {
                    item["P2194_1_9" + Lang] = field;
                }
                field = context.Request.Form["Description"];
                if (field != null)
                {
                    item["P2194_1_15" + Lang] = field;
                }
                field = context.Request.Form["MetaKeywords"];
                if (field != null)
                {
                    item["P2194_1_10" + Lang] = field;
                }
                field = context.Request.Form["MetaDescription"];
                if (field != null)
                {
                    item["P2194_1_11" + Lang] = field;
                }
                field = context.Request.Form["IsRecommended"];
                if (field != null)
                {
                    item["P2194_1_7"] = field;
                }
                field = context.Request.Form["IsHeld"];
                if (field != null)
                {
                    item["P2194_1_8"] = field;
                }
                field = context.Request.Form["IsDisplay"];
                if (field != null)
                {
                    item["P2194_1_104"] = field;
                }
                field = context.Request.Form["PageGenerate"];
                if (field != null)
                {
                    // The four Page* fields fill the keys that SmartUpdate later reads to
                    // regenerate pages.
                    item["P2194_1_99"] = field;
                }
                field = context.Request.Form["PageTemplate"];
                if (field != null)
                {
                    item["P2194_1_100"] = field;
                }
                field = context.Request.Form["PageID"];
                if (field != null)
                {
                    item["P2194_1_101"] = field;
                }
                field = context.Request.Form["PageExtension"];
                if (field != null)
                {
                    item["P2194_1_102"] = field;
                }
                field = context.Request.Form["PageUrl"];
                if (field != null)
                {
                    item["P2194_1_103"] = field;
                }

                // Add returns the category's Guid, which becomes the service result.
                ret = Add(item);
            }
            else if (operation == "Modify")
            {
                // The query-string ID is the numeric inner ID of the record to change, while the
                // form's ID, if sent, sets its Guid key. A missing query ID converts to 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Like Add, only posted fields are copied, so Modify receives just the fields the
                // client sent.
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string field = null;
                field = context.Request.Form["ID"];
                if (field != null)
                {
                    changes["P2194_1_1"] = field;
                }
                field = context.Request.Form["Name"];
                if (field != null)
                {
                    changes["P2194_1_4" + Lang] = field;
                }
                field = context.Request.Form["Style"];
                if (field != null)
                {
                    changes["P2194_1_105"] = field;
                }
                field = context.Request.Form["ParentID"];
                if (field != null)
                {
                    changes["P2194_1_3"] = field;
                }
                field = context.Request.Form["Picture"];
                if (field != null)
                {
                    changes["P2194_1_9" + Lang] = field;
                }
                field = context.Request.Form["Description"];
                if (field != null)
                {
                    changes["P2194_1_15" + Lang] = field;
                }
                field = context.Request.Form["MetaKeywords"];
                if (field != null)
                {
                    changes["P2194_1_10" + Lang] = field;
                }
                field = context.Request.Form["MetaDescription"];
                if (field != null)
                {
                    changes["P2194_1_11" + Lang] = field;
                }
                field = context.Request.Form["IsRecommended"];
                if (field != null)
                {
                    changes["P2194_1_7"] = field;
                }
                field = context.Request.Form["IsHeld"];
                if (field != null)
                {
                    changes["P2194_1_8"] = field;
                }
                field = context.Request.Form["IsDisplay"];
                if (field != null)
                {
                    changes["P2194_1_104"] = field;
                }
                field = context.Request.Form["PageGenerate"];
                if (field != null)
                {
                    changes["P2194_1_99"] = field;
                }
                field = context.Request.Form["PageTemplate"];
                if (field != null)
                {
                    changes["P2194_1_100"] = field;
                }
                field = context.Request.Form["PageID"];
                if (field != null)
                {
                    changes["P2194_1_101"] = field;
                }
                field = context.Request.Form["PageExtension"];
                if (field != null)
                {
                    changes["P2194_1_102"] = field;
                }
                field = context.Request.Form["PageUrl"];
                if (field != null)
                {
                    changes["P2194_1_103"] = field;
                }

                // Modify gives no result, so ret stays null.
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                Delete(id);
            }
            else if (operation == "Move")
            {
                // From and To are passed unchanged to Move; their meaning is decided by the data
                // layer.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);

                Move(from, to);
            }
            else if (operation == "Display")
            {
                // ID holds one or more inner IDs separated by '|', and empty pieces are skipped,
                // so "3|7|" calls Display(3) then Display(7). Each ID is applied on its own, so a
                // piece that fails to convert throws after the earlier IDs are already applied. A
                // missing ID makes Split throw on null.
                string id = context.Request.QueryString["ID"];
                foreach (string i in id.Split(new char[] { '|' }))
                {
                    if (!string.IsNullOrEmpty(i))
                    {
                        Display(Convert.ToInt32(i));
                    }
                }
            }
            else if (operation == "UnDisplay")
            {
                // Same '|'-separated ID list as Display, each ID clearing the display flag.
                string id = context.Request.QueryString["ID"];
                foreach (string i in id.Split(new char[] { '|' }))
                {
                    if (!string.IsNullOrEmpty(i))
                    {
                        UnDisplay(Convert.ToInt32(i));
                    }
                }
            }
            else if (operation == "Recommend")
            {
                // Same '|' list handling; each ID is passed to Recommend.
                string id = context.Request.QueryString["ID"];
                foreach (string i in id.Split(new char[] { '|' }))
                {
                    if (!string.IsNullOrEmpty(i))
                    {
                        Recommend(Convert.ToInt32(i));
                    }
                }
            }
            else if (operation == "UnRecommend")
            {
                string id = context.Request.QueryString["ID"];
                foreach (string i in id.Split(new char[] { '|' }))
                {
                    if (!string.IsNullOrEmpty(i))
                    {
                        UnRecommend(Convert.ToInt32(i));
                    }
                }
            }
            else if (operation == "Hold")
            {
                // Same '|' list handling; each ID is passed to Hold.
                string id = context.Request.QueryString["ID"];
                foreach (string i in id.Split(new char[] { '|' }))
                {
                    if (!string.IsNullOrEmpty(i))
                    {
                        Hold(Convert.ToInt32(i));
                    }
                }
            }
            else if (operation == "UnHold")
            {
                string id = context.Request.QueryString["ID"];
                foreach (string i in id.Split(new char[] { '|' }))
                {
                    if (!string.IsNullOrEmpty(i))
                    {
                        UnHold(Convert.ToInt32(i));
                    }
                }
            }
            else if (operation == "MoveRecommend")
            {
                // Same From/To conversion as Move, forwarded to MoveRecommend.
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
                string s = null;

                // Page and PageSize default to -1 when absent; Condition and Sort pass through as
                // null when absent.
                int page = -1;
                s = context.Request.QueryString["Page"];
                if (s != null)
                {
                    page = Convert.ToInt32(s);
                }

                int pageSize = -1;
                s = context.Request.QueryString["PageSize"];
                if (s != null)
                {
                    pageSize = Convert.ToInt32(s);
                }

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                ret = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The ID here must be a Guid string; new Guid throws on a missing or malformed
                // value.
                Guid guid = new Guid(context.Request.QueryString["ID"]);

                ret = GetInnerIDFromGuid(guid);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                ret = GetGuidFromInnerID(id);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return ret;
        }

        /// <summary>
        /// Upload callback that routes only the UploadPicture operation. It forwards the ref path
        /// so UploadPicture can replace it. Any other operation throws, as in ExecuteService.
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
        #endregion

        #region 私有函数
        /// <summary>
        /// Regenerates pages for a category and its ancestors. For each record, its page ID,
        /// extension, generate and template keys go to base.SmartUpdate. The loop then follows the
        /// parent key until that key equals Guid.Empty, and a closing call with all nulls follows
        /// the per-item calls. The record must still exist, because it is read through Dal.Get.
        /// </summary>
        private void SmartUpdate(object id)
        {
            // Rights checks on the data layer are switched off, so reading the ancestors needs no
            // separate rights.
            Dal.CheckRight = false;

            Dictionary<string, object> item = Dal.Get(id);
            base.SmartUpdate("ArticleCategory", item["P2194_1_101"], item["P2194_1_102"], item["P2194_1_99"], item["P2194_1_100"], false);
            // Example: for C under B under root A, pages are updated for C, then B, then A, and
            // the loop stops when A's parent key equals Guid.Empty.
            while (!object.Equals(item["P2194_1_3"], Guid.Empty))
            {
                // Parents are looked up by Guid, whereas the first read uses the id passed in,
                // which is an inner int from most callers and a Guid from Add.
                item = Dal.Get((Guid)item["P2194_1_3"]);
                base.SmartUpdate("ArticleCategory", item["P2194_1_101"], item["P2194_1_102"], item["P2194_1_99"], item["P2194_1_100"], false);
            }
            base.SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// Typed view of DalBase as the article-category data interface; the cast throws if the
        /// base holds another type.
        /// </summary>
        private QuanoRen.ArticleModule.Dal.IArticleCategory Dal
        {
            get
            {
                return (QuanoRen.ArticleModule.Dal.IArticleCategory)DalBase;
            }
        }
        #endregion

        #region 公共方法
        #region 基本功能
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Rights are checked against the record's Guid, so the inner ID is converted first; with
        /// CheckRight off, the record is read directly.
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
        /// Returns the Guid of the new record. Values are expected as strings, as ExecuteService
        /// supplies them, and the string casts below throw on any other type.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty ID gets a fresh Guid, and a string ID is parsed, so a malformed
            // one throws FormatException before anything is stored.
            if (!item.ContainsKey("P2194_1_1") || (item["P2194_1_1"].ToString() == string.Empty))
            {
                item["P2194_1_1"] = Guid.NewGuid();
            }
            else if (!(item["P2194_1_1"] is Guid))
            {
                item["P2194_1_1"] = new Guid(item["P2194_1_1"].ToString());
            }

            // Empty optional texts become DBNull, so the column is written as a database null
            // rather than an empty string; the same rule repeats for each optional key below.
            if (item.ContainsKey("P2194_1_105"))
            {
                string Style = (string)item["P2194_1_105"];

                if (string.IsNullOrEmpty(Style))
                {
                    item["P2194_1_105"] = DBNull.Value;
                }
            }

            // For the parent, an empty value or the text of Guid.Empty both mean no parent and
            // become DBNull; anything else must parse as a Guid.
            if (item.ContainsKey("P2194_1_3"))
            {
                string ParentID = item["P2194_1_3"].ToString();
                if ((ParentID == string.Empty) || (ParentID == Guid.Empty.ToString()))
                {
                    item["P2194_1_3"] = DBNull.Value;
                }
                else
                {
                    item["P2194_1_3"] = new Guid(ParentID);
                }
            }

            if (item.ContainsKey("P2194_1_10" + Lang))
            {
                string MetaKeywords = (string)item["P2194_1_10" + Lang];

                if (string.IsNullOrEmpty(MetaKeywords))
                {
                    item["P2194_1_10" + Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2194_1_11" + Lang))
            {
                string MetaDescription = (string)item["P2194_1_11" + Lang];

                if (string.IsNullOrEmpty(MetaDescription))
                {
                    item["P2194_1_11" + Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2194_1_99"))
            {
                string PageGenerate = (string)item["P2194_1_99"];

                if (string.IsNullOrEmpty(PageGenerate))
                {
                    item["P2194_1_99"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2194_1_100"))
            {
                string PageTemplate = (string)item["P2194_1_100"];

                if (string.IsNullOrEmpty(PageTemplate))
                {
                    item["P2194_1_100"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2194_1_101"))
            {
                string PageID = (string)item["P2194_1_101"];

                if (string.IsNullOrEmpty(PageID))
                {
                    item["P2194_1_101"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2194_1_102"))
            {
                string PageExtension = (string)item["P2194_1_102"];

                if (string.IsNullOrEmpty(PageExtension))
                {
                    item["P2194_1_102"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2194_1_103"))
            {
                string PageUrl = (string)item["P2194_1_103"];

                if (string.IsNullOrEmpty(PageUrl))
                {
                    item["P2194_1_103"] = DBNull.Value;
                }
            }

            // The record is stored before SmartUpdate because SmartUpdate reads it back through
            // Dal.Get.
            Dal.Add(item);

            // Pages are regenerated only when the page ID key was supplied, even if it was turned
            // into DBNull above. SmartUpdate receives the Guid here, not an inner ID.
            if (item.ContainsKey("P2194_1_101"))
            {
                SmartUpdate(item["P2194_1_1"]);
            }

            return (Guid)item["P2194_1_1"];
        }

        /// <summary>
        /// Applies the same normalisation as Add, except that a missing Guid key is left alone
        /// instead of generated, since changes holds only the fields being altered.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P2194_1_1") && !(changes["P2194_1_1"] is Guid))
            {
                changes["P2194_1_1"] = new Guid(changes["P2194_1_1"].ToString());
            }

            if (changes.ContainsKey("P2194_1_105"))
            {
                string Style = (string)changes["P2194_1_105"];

                if (string.IsNullOrEmpty(Style))
                {
                    changes["P2194_1_105"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2194_1_3"))
            {
                string ParentID = changes["P2194_1_3"].ToString();
                if ((ParentID == string.Empty) || (ParentID == Guid.Empty.ToString()))
                {
                    changes["P2194_1_3"] = DBNull.Value;
                }
                else
                {
                    changes["P2194_1_3"] = new Guid(ParentID);
                }
            }

            if (changes.ContainsKey("P2194_1_10" + Lang))
            {
                string MetaKeywords = (string)changes["P2194_1_10" + Lang];

                if (string.IsNullOrEmpty(MetaKeywords))
                {
                    changes["P2194_1_10" + Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2194_1_11" + Lang))
            {
                string MetaDescription = (string)changes["P2194_1_11" + Lang];

                if (string.IsNullOrEmpty(MetaDescription))
                {
                    changes["P2194_1_11" + Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2194_1_99"))
            {
                string PageGenerate = (string)changes["P2194_1_99"];

                if (string.IsNullOrEmpty(PageGenerate))
                {
                    changes["P2194_1_99"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2194_1_100"))
            {
                string PageTemplate = (string)changes["P2194_1_100"];

                if (string.IsNullOrEmpty(PageTemplate))
                {
                    changes["P2194_1_100"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2194_1_101"))
            {
                string PageID = (string)changes["P2194_1_101"];

                if (string.IsNullOrEmpty(PageID))
                {
                    changes["P2194_1_101"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2194_1_102"))
            {
                string PageExtension = (string)changes["P2194_1_102"];

                if (string.IsNullOrEmpty(PageExtension))
                {
                    changes["P2194_1_102"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2194_1_103"))
            {
                string PageUrl = (string)changes["P2194_1_103"];

                if (string.IsNullOrEmpty(PageUrl))
                {
                    changes["P2194_1_103"] = DBNull.Value;
                }
            }

            // SmartUpdate runs after the write, so the regenerated pages see the new values,
            // including a changed parent chain.
            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// Removes the picture file, regenerates pages, then deletes the record, in that order.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Get repeats the rights check when CheckRight is on.
            Dictionary<string, object> item = Get(id);
            string Picture = item["P2194_1_9"].ToString();
            // The file is deleted only when its path starts with '/', lies inside this instance's
            // article_category folder and exists, so files elsewhere are never removed.
            if (Picture.StartsWith("/") && IsInPictureFolder(Picture) && System.IO.File.Exists(Manager.MapPath(Picture)))
            {
                System.IO.File.Delete(Manager.MapPath(Picture));
            }

            // SmartUpdate must run before Dal.Delete because it reads the record and its parents
            // back through Dal.Get.
            SmartUpdate(id);
            Dal.Delete(id);
        }
        #endregion

        #region 扩展功能
        /// <summary>
        /// This method and the five after it share one pattern: check rights on the record's Guid,
        /// write a single boolean key, then regenerate that record's page chain.
        /// </summary>
        public void Display(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Display", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2194_1_104"] = true;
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
            changes["P2194_1_104"] = false;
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
            changes["P2194_1_7"] = true;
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
            changes["P2194_1_7"] = false;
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
            changes["P2194_1_8"] = true;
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
            changes["P2194_1_8"] = false;
            Dal.Modify(id, changes);

            SmartUpdate(id);
        }
        #endregion

        #region 次序功能
        /// <summary>
        /// Rights for reordering are checked with Guid.Empty rather than a specific record.
        /// Afterwards, only the page chain of from is regenerated, with from used as an inner ID.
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
        /// Same pattern as Move, delegating the reorder to Dal.MoveRecommend.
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
        /// Same pattern as Move, delegating the reorder to Dal.MoveHold.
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
        #endregion

        #region 列表功能
        /// <summary>
        /// Page, size, condition and sort pass unchanged to the data layer, which builds the
        /// DataTable.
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
        /// Counts matching records straight through the data layer, with no rights check here.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }
        #endregion

        #region 上传功能
        /// <summary>
        /// Runs once per upload step. While isLast is false, it chooses the saved path by rewriting
        /// uploadFile; when isLast is true, the record is updated with that path. The rights check
        /// uses the Guid of the record named by the query ID.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;

            int id = Convert.ToInt32(request.QueryString["ID"]);

            if (!isLast)
            {
                // Pictures go into an article_category folder under the instance's per-language
                // data path, which is created if missing.
                string folder = Manager.GetDataPath(InstanceID, Lang) + "article_category/";
                Manager.MakeSureFolderExist(Manager.MapPath(folder));

                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // With system naming, the path is the ID, an underscore, a timestamp to the
                    // second and the original extension; for example, ID 12 and photo.JPG give 12_
                    // followed by the yyyyMMddHHmmss stamp and .JPG.
                    uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Otherwise only the file-name part is kept, so any directory part in the
                    // client's name is dropped.
                    uploadFile = folder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                Dictionary<string, object> item = Dal.Get(id);
                string Picture = item["P2194_1_9"].ToString();
                // The old picture is removed only if it differs from the new path (ignoring case)
                // and passes the same folder and existence checks as Delete, so re-uploading to
                // the same name keeps the file.
                if (!Picture.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && Picture.StartsWith("/") && IsInPictureFolder(Picture) && System.IO.File.Exists(Manager.MapPath(Picture)))
                {
                    System.IO.File.Delete(Manager.MapPath(Picture));
                }

                // The watermark is applied to the saved file before its path is recorded.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }

                Dictionary<string, object> changes = new Dictionary<string, object>();
                // The new path is stored under the current language's picture key, then pages are
                // regenerated.
                changes["P2194_1_9" + Lang] = uploadFile;
                Dal.Modify(id, changes);

                SmartUpdate(id);
            }
        }

        /// <summary>
        /// Resolves both paths to full form and compares them with a trailing separator, so a
        /// sibling folder such as article_category2 does not count as inside; the comparison
        /// ignores case.
        /// </summary>
        private bool IsInPictureFolder(string path)
        {
            string folder = Path.GetFullPath(Manager.MapPath(Manager.GetDataPath(InstanceID, Lang) + "article_category/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(Manager.MapPath(path)).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
        #endregion
    }
}
