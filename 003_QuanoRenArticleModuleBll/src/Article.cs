/*
 * Exposes article records over HTTP and applies business rules before the data-access layer stores
 * them. ExecuteService reads an Operation query value. It turns form and query values into
 * dictionaries keyed by P2194_2_* names, some ending in the current Lang, and dispatches to
 * methods such as Add, Modify, Delete and the flag toggles. Each changing method optionally calls
 * ValidateRight, writes through the Dal property, then calls SmartUpdate. SmartUpdate reads the
 * record back and hands the page fields of the article, its category chain, its special and its
 * tags to the base class. Thumbnail uploads arrive through NortefenUpload, which first picks a
 * storage path and then records it on the final call; a nested Tag class handles article-to-tag
 * link records the same way but without page refreshes.
 */
namespace QuanoRen.ArticleModule.Bll
{

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Web;

    /// <summary>
    /// 文章
    /// </summary>
    public class Article : DbObjectBase, IArticle
    {
        /// <summary>
        /// 实例化文章管理类
        /// </summary>
        /// <param name="instanceID">实例标识</param>
        /// <param name="lang">语言</param>
        /// <param name="checkRight">是否需要检查权限</param>
        /// <param name="database">数据库</param>
        public Article(int instanceID, string lang, bool checkRight, string database) :
            base(instanceID, lang, checkRight, database) { }

        #region Services

        /// <summary>
        /// 服务入口
        /// </summary>
        /// <param name="context">应用上下文</param>
        /// <returns>服务返回</returns>
        public override object ExecuteService(HttpContext context)
        {
            // result stays null for every operation that returns nothing, such as Modify, Delete,
            // the flag toggles, the moves, the increments and Replace, so the caller receives null
            // for those.
            object result = null;
            // Operation is compared with == against each branch in turn, which is an ordinal,
            // case-sensitive match. A missing Operation value is null, matches nothing and reaches
            // the exception at the end.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only form fields that are present are copied in. An absent field leaves its key
                // out entirely, and Add's later normalisation blocks all test ContainsKey, so they
                // skip it. A field sent empty is kept here as an empty string and becomes DBNull
                // only for the keys Add normalises.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string itemStr = null;
                itemStr = context.Request.Form["Title"];
                if (itemStr != null)
                {
                    // Keys built with + Lang end with this object's current Lang value. The same
                    // Title field therefore lands under a different key for each language the
                    // object was constructed with, while keys without the suffix are shared across
                    // languages.
                    item["P2194_2_30" + Lang] = itemStr;
                }
                itemStr = context.Request.Form["Style"];
                if (itemStr != null)
                {
                    item["P2194_2_92"] = itemStr;
                }
                itemStr = context.Request.Form["CategoryID"];
                if (itemStr != null)
                {
                    item["P2194_2_28"] = itemStr;
                }
                itemStr = context.Request.Form["CategoryName"];
                if (itemStr != null)
                {
                    item["P2194_2_53" + Lang] = itemStr;
                }
                itemStr = context.Request.Form["CategoryPageGenerate"];
                if (itemStr != null)
                {
                    item["P2194_2_93"] = itemStr;
                }
                itemStr = context.Request.Form["CategoryPageTemplate"];
                if (itemStr != null)
                {
                    item["P2194_2_94"] = itemStr;
                }
                itemStr = context.Request.Form["CategoryPageID"];
                if (itemStr != null)
                {
                    item["P2194_2_95"] = itemStr;
                }
                itemStr = context.Request.Form["CategoryPageExtension"];
                if (itemStr != null)
                {
                    item["P2194_2_96"] = itemStr;
                }
                itemStr = context.Request.Form["SpecialID"];
                if (itemStr != null)
                {
                    // The special fields map to keys P2194_2_129 through P2194_2_134 in a
                    // different order from the form names. This mapping must stay identical to the
                    // one in the Modify branch below, or an edit would write a different key than
                    // the insert did.
                    item["P2194_2_133"] = itemStr;
                }
                itemStr = context.Request.Form["SpecialName"];
                if (itemStr != null)
                {
                    item["P2194_2_134" + Lang] = itemStr;
                }
                itemStr = context.Request.Form["SpecialPageGenerate"];
                if (itemStr != null)
                {
                    item["P2194_2_129"] = itemStr;
                }
                itemStr = context.Request.Form["SpecialPageTemplate"];
                if (itemStr != null)
                {
                    item["P2194_2_130"] = itemStr;
                }
                itemStr = context.Request.Form["SpecialPageID"];
                if (itemStr != null)
                {
                    item["P2194_2_131"] = itemStr;
                }
                itemStr = context.Request.Form["SpecialPageExtension"];
                if (itemStr != null)
                {
                    item["P2194_2_132"] = itemStr;
                }
                itemStr = context.Request.Form["FromLabel"];
                if (itemStr != null)
                {
                    item["P2194_2_32" + Lang] = itemStr;
                }
                itemStr = context.Request.Form["FromLink"];
                if (itemStr != null)
                {
                    item["P2194_2_33"] = itemStr;
                }
                // Type, Thumbnail, Introduction and Content are passed through as raw strings. Add
                // has no normalisation block for these keys, so an empty value is stored as an
                // empty string rather than DBNull.
                itemStr = context.Request.Form["Type"];
                if (itemStr != null)
                {
                    item["P2194_2_29"] = itemStr;
                }
                itemStr = context.Request.Form["Thumbnail"];
                if (itemStr != null)
                {
                    item["P2194_2_31"] = itemStr;
                }
                itemStr = context.Request.Form["Introduction"];
                if (itemStr != null)
                {
                    item["P2194_2_47" + Lang] = itemStr;
                }
                itemStr = context.Request.Form["Content"];
                if (itemStr != null)
                {
                    item["P2194_2_113" + Lang] = itemStr;
                }
                itemStr = context.Request.Form["MetaKeywords"];
                if (itemStr != null)
                {
                    item["P2194_2_48" + Lang] = itemStr;
                }
                itemStr = context.Request.Form["MetaDescription"];
                if (itemStr != null)
                {
                    item["P2194_2_49" + Lang] = itemStr;
                }
                // The counters and flags HitCount, Up, Down, IsRecommended, IsHeld, IsChecked and
                // IsDeleted are copied as text. This class does not convert them to numbers or
                // booleans before handing them to the data layer.
                itemStr = context.Request.Form["HitCount"];
                if (itemStr != null)
                {
                    item["P2194_2_36"] = itemStr;
                }
                itemStr = context.Request.Form["Up"];
                if (itemStr != null)
                {
                    item["P2194_2_43"] = itemStr;
                }
                itemStr = context.Request.Form["Down"];
                if (itemStr != null)
                {
                    item["P2194_2_44"] = itemStr;
                }
                itemStr = context.Request.Form["IsRecommended"];
                if (itemStr != null)
                {
                    item["P2194_2_39"] = itemStr;
                }
                itemStr = context.Request.Form["IsHeld"];
                if (itemStr != null)
                {
                    item["P2194_2_40"] = itemStr;
                }
                itemStr = context.Request.Form["IsChecked"];
                if (itemStr != null)
                {
                    item["P2194_2_41"] = itemStr;
                }
                itemStr = context.Request.Form["IsDeleted"];
                if (itemStr != null)
                {
                    item["P2194_2_42"] = itemStr;
                }
                // TagNames, TagPageGenerates, TagPageTemplates, TagPageIDs and TagPageExtensions
                // are pipe-separated lists. SmartUpdate later splits the last four and indexes
                // them together, so their entries must line up position by position.
                itemStr = context.Request.Form["TagNames"];
                if (itemStr != null)
                {
                    item["P2194_2_55" + Lang] = itemStr;
                }
                itemStr = context.Request.Form["TagPageGenerates"];
                if (itemStr != null)
                {
                    item["P2194_2_97"] = itemStr;
                }
                itemStr = context.Request.Form["TagPageTemplates"];
                if (itemStr != null)
                {
                    item["P2194_2_98"] = itemStr;
                }
                itemStr = context.Request.Form["TagPageIDs"];
                if (itemStr != null)
                {
                    item["P2194_2_99"] = itemStr;
                }
                itemStr = context.Request.Form["TagPageExtensions"];
                if (itemStr != null)
                {
                    item["P2194_2_100"] = itemStr;
                }
                // The PageID key P2194_2_89 decides whether Add refreshes pages after the insert.
                // Add checks only that the key exists, so sending an empty PageID still triggers
                // SmartUpdate.
                itemStr = context.Request.Form["PageGenerate"];
                if (itemStr != null)
                {
                    item["P2194_2_87"] = itemStr;
                }
                itemStr = context.Request.Form["PageTemplate"];
                if (itemStr != null)
                {
                    item["P2194_2_88"] = itemStr;
                }
                itemStr = context.Request.Form["PageID"];
                if (itemStr != null)
                {
                    item["P2194_2_89"] = itemStr;
                }
                itemStr = context.Request.Form["PageExtension"];
                if (itemStr != null)
                {
                    item["P2194_2_90"] = itemStr;
                }
                itemStr = context.Request.Form["PageUrl"];
                if (itemStr != null)
                {
                    item["P2194_2_91"] = itemStr;
                }
                // CreateTime is optional. When it is absent or empty, Add stamps the current local
                // time instead.
                itemStr = context.Request.Form["CreateTime"];
                if (itemStr != null)
                {
                    item["P2194_2_35"] = itemStr;
                }
                // Add returns the new record's Guid, and that Guid becomes the service result.
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // A missing ID converts to 0, because Convert.ToInt32 of a null string returns 0.
                // A non-numeric ID throws FormatException before anything is written.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // The field mapping mirrors the Add branch key for key, with two differences:
                // there is no CreateTime, and an UpdateTime field is read into P2194_2_46.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string changeStr = null;
                changeStr = context.Request.Form["Title"];
                if (changeStr != null)
                {
                    changes["P2194_2_30" + Lang] = changeStr;
                }
                changeStr = context.Request.Form["Style"];
                if (changeStr != null)
                {
                    changes["P2194_2_92"] = changeStr;
                }
                changeStr = context.Request.Form["CategoryID"];
                if (changeStr != null)
                {
                    changes["P2194_2_28"] = changeStr;
                }
                changeStr = context.Request.Form["CategoryName"];
                if (changeStr != null)
                {
                    changes["P2194_2_53" + Lang] = changeStr;
                }
                changeStr = context.Request.Form["CategoryPageGenerate"];
                if (changeStr != null)
                {
                    changes["P2194_2_93"] = changeStr;
                }
                changeStr = context.Request.Form["CategoryPageTemplate"];
                if (changeStr != null)
                {
                    changes["P2194_2_94"] = changeStr;
                }
                changeStr = context.Request.Form["CategoryPageID"];
                if (changeStr != null)
                {
                    changes["P2194_2_95"] = changeStr;
                }
                changeStr = context.Request.Form["CategoryPageExtension"];
                if (changeStr != null)
                {
                    changes["P2194_2_96"] = changeStr;
                }
                changeStr = context.Request.Form["SpecialID"];
                if (changeStr != null)
                {
                    changes["P2194_2_133"] = changeStr;
                }
                changeStr = context.Request.Form["SpecialName"];
                if (changeStr != null)
                {
                    changes["P2194_2_134" + Lang] = changeStr;
                }
                changeStr = context.Request.Form["SpecialPageGenerate"];
                if (changeStr != null)
                {
                    changes["P2194_2_129"] = changeStr;
                }
                changeStr = context.Request.Form["SpecialPageTemplate"];
                if (changeStr != null)
                {
                    changes["P2194_2_130"] = changeStr;
                }
                changeStr = context.Request.Form["SpecialPageID"];
                if (changeStr != null)
                {
                    changes["P2194_2_131"] = changeStr;
                }
                changeStr = context.Request.Form["SpecialPageExtension"];
                if (changeStr != null)
                {
                    changes["P2194_2_132"] = changeStr;
                }
                changeStr = context.Request.Form["FromLabel"];
                if (changeStr != null)
                {
                    changes["P2194_2_32" + Lang] = changeStr;
                }
                changeStr = context.Request.Form["FromLink"];
                if (changeStr != null)
                {
                    changes["P2194_2_33"] = changeStr;
                }
                changeStr = context.Request.Form["Type"];
                if (changeStr != null)
                {
                    changes["P2194_2_29"] = changeStr;
                }
                changeStr = context.Request.Form["Thumbnail"];
                if (changeStr != null)
                {
                    changes["P2194_2_31"] = changeStr;
                }
                changeStr = context.Request.Form["Introduction"];
                if (changeStr != null)
                {
                    changes["P2194_2_47" + Lang] = changeStr;
                }
                changeStr = context.Request.Form["Content"];
                if (changeStr != null)
                {
                    changes["P2194_2_113" + Lang] = changeStr;
                }
                changeStr = context.Request.Form["MetaKeywords"];
                if (changeStr != null)
                {
                    changes["P2194_2_48" + Lang] = changeStr;
                }
                changeStr = context.Request.Form["MetaDescription"];
                if (changeStr != null)
                {
                    changes["P2194_2_49" + Lang] = changeStr;
                }
                changeStr = context.Request.Form["HitCount"];
                if (changeStr != null)
                {
                    changes["P2194_2_36"] = changeStr;
                }
                changeStr = context.Request.Form["Up"];
                if (changeStr != null)
                {
                    changes["P2194_2_43"] = changeStr;
                }
                changeStr = context.Request.Form["Down"];
                if (changeStr != null)
                {
                    changes["P2194_2_44"] = changeStr;
                }
                changeStr = context.Request.Form["IsRecommended"];
                if (changeStr != null)
                {
                    changes["P2194_2_39"] = changeStr;
                }
                changeStr = context.Request.Form["IsHeld"];
                if (changeStr != null)
                {
                    changes["P2194_2_40"] = changeStr;
                }
                changeStr = context.Request.Form["IsChecked"];
                if (changeStr != null)
                {
                    changes["P2194_2_41"] = changeStr;
                }
                changeStr = context.Request.Form["IsDeleted"];
                if (changeStr != null)
                {
                    changes["P2194_2_42"] = changeStr;
                }
                changeStr = context.Request.Form["TagNames"];
                if (changeStr != null)
                {
                    changes["P2194_2_55" + Lang] = changeStr;
                }
                changeStr = context.Request.Form["TagPageGenerates"];
                if (changeStr != null)
                {
                    changes["P2194_2_97"] = changeStr;
                }
                changeStr = context.Request.Form["TagPageTemplates"];
                if (changeStr != null)
                {
                    changes["P2194_2_98"] = changeStr;
                }
                changeStr = context.Request.Form["TagPageIDs"];
                if (changeStr != null)
                {
                    changes["P2194_2_99"] = changeStr;
                }
                changeStr = context.Request.Form["TagPageExtensions"];
                if (changeStr != null)
                {
                    changes["P2194_2_100"] = changeStr;
                }
                changeStr = context.Request.Form["PageGenerate"];
                if (changeStr != null)
                {
                    changes["P2194_2_87"] = changeStr;
                }
                changeStr = context.Request.Form["PageTemplate"];
                if (changeStr != null)
                {
                    changes["P2194_2_88"] = changeStr;
                }
                changeStr = context.Request.Form["PageID"];
                if (changeStr != null)
                {
                    changes["P2194_2_89"] = changeStr;
                }
                changeStr = context.Request.Form["PageExtension"];
                if (changeStr != null)
                {
                    changes["P2194_2_90"] = changeStr;
                }
                changeStr = context.Request.Form["PageUrl"];
                if (changeStr != null)
                {
                    changes["P2194_2_91"] = changeStr;
                }
                // UpdateTime is converted only when it is supplied. Modify does not stamp
                // P2194_2_46 itself, so without this field the stored value is not touched by this
                // request.
                changeStr = context.Request.Form["UpdateTime"];
                if (changeStr != null)
                {
                    changes["P2194_2_46"] = changeStr;
                }
                // Modify returns nothing, so result remains null for this branch.
                Modify(id, changes);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // ID here is a Guid string, not an inner ID. A null or malformed value makes the
                // Guid constructor throw before any lookup happens.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                // ID is an inner integer ID. A missing value becomes 0 and is passed on as is.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetGuidFromInnerID(id);
            }
            else if (operation == "Delete")
            {
                // ID holds one or more inner IDs joined by '|'. If ID is missing, idGroup is null
                // and the Split call throws NullReferenceException.
                string idGroup = context.Request.QueryString["ID"];
                string[] id = idGroup.Split('|');
                // Empty segments from leading, trailing or doubled separators are skipped. For
                // example, "4||7|" splits into four entries, and only 4 and 7 are deleted.
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        // The test uses the position i, not how many deletes have already run. For
                        // "|9", the empty entry at 0 is skipped, yet 9 at position 1 still ends
                        // and restarts the unit of work before its delete. For "3|5", the restart
                        // happens once, between 3 and 5.
                        if (i > 0)
                        {
                            // 对于批量删除对象的操作,具体删除动作由业务管理层里的子对象管理机制决定,通常需要开启新事务或关闭事务控制
                            this.Dal.EndWork();
                            // The restart reuses this object's instance, language and right-check
                            // settings, and passes an empty database string.
                            this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, string.Empty);
                        }
                        Delete(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operation == "Recycle")
            {
                string idGroup = context.Request.QueryString["ID"];
                string[] id = idGroup.Split('|');
                // Unlike Delete, this and the other batch operations below process every ID in the
                // same unit of work, without ending and restarting it between items.
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        Recycle(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operation == "Recover")
            {
                string idGroup = context.Request.QueryString["ID"];
                string[] id = idGroup.Split('|');
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        Recover(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operation == "Check")
            {
                string idGroup = context.Request.QueryString["ID"];
                string[] id = idGroup.Split('|');
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        Check(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operation == "UnCheck")
            {
                string idGroup = context.Request.QueryString["ID"];
                string[] id = idGroup.Split('|');
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        UnCheck(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operation == "Recommend")
            {
                string idGroup = context.Request.QueryString["ID"];
                string[] id = idGroup.Split('|');
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        Recommend(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operation == "UnRecommend")
            {
                string idGroup = context.Request.QueryString["ID"];
                string[] id = idGroup.Split('|');
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        UnRecommend(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operation == "Hold")
            {
                string idGroup = context.Request.QueryString["ID"];
                string[] id = idGroup.Split('|');
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        Hold(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operation == "UnHold")
            {
                string idGroup = context.Request.QueryString["ID"];
                string[] id = idGroup.Split('|');
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        UnHold(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operation == "MoveRecommend")
            {
                // From and To are both inner IDs read from the query string. Missing values become
                // 0.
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
                // -1 is passed on when Page or PageSize is absent. What -1 means is decided by
                // List in the data layer, not here.
                int page = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null)
                {
                    page = Convert.ToInt32(temp);
                }
                int pageSize = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null)
                {
                    pageSize = Convert.ToInt32(temp);
                }
                // Condition and Sort are passed through unchanged as raw query strings, and are
                // null when absent.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementHitCount")
            {
                // The counter increments and reads below each take one inner ID. A missing ID
                // becomes 0.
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
            else if (operation == "Replace")
            {
                // Replace reads its three arguments from the posted form, not from the query
                // string like the other operations.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];
                Replace(property, from, to);
            }
            else
            {
                // Any operation name not matched above, including a missing one, ends here. The
                // same message key is also used by NortefenUpload and the upload path check.
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// NortefenUpload标签服务入口
        /// </summary>
        /// <param name="fieldName">字段名</param>
        /// <param name="uploadFile">上传文件或上传存储文件</param>
        /// <param name="isLast">是否最后一块文件</param>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // The operation is read from HttpContext.Current because this override receives no
            // context argument. UploadThumbnail is the only accepted value.
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadThumbnail")
            {
                // uploadFile is passed by reference so UploadThumbnail can replace the client file
                // name with the storage path it chooses on a non-final call.
                UploadThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        #endregion

        #region Inner

        /// <summary>
        /// 智能更新
        /// </summary>
        /// <param name="id">标识</param>
        /// <param name="justObject">只是对象本身</param>
        private void SmartUpdate(object id, bool justObject)
        {
            // 准备权限
            this.Dal.CheckRight = false;
            // 获取记录
            Dictionary<string, object> item = this.Dal.Get(id);
            // 更新对象
            base.SmartUpdate("Article", item["P2194_2_89"], item["P2194_2_90"], item["P2194_2_87"], item["P2194_2_88"], justObject);
            // Before this point, the record was read fresh with the data layer's right check
            // switched off, and nothing in this method switches it back. The article's own page
            // was then refreshed from keys 89, 90, 87 and 88. Every call in this class passes
            // justObject false, so the category chain, special and tag pages below are refreshed
            // too.
            if (!justObject)
            {
                // 更新文章类别页
                if (!Convert.IsDBNull(item["P2194_2_95"]))
                {
                    // The category page keys P2194_2_95, 96, 93 and 94 are passed in the same
                    // order as the article's own page keys: page ID, extension, generate value,
                    // then template.
                    base.SmartUpdate("ArticleCategory", item["P2194_2_95"], item["P2194_2_96"], item["P2194_2_93"], item["P2194_2_94"], false);
                    // 更新文章父类别页
                    using (IArticleCategory category = (IArticleCategory)Manager.CreateObject("ArticleCategory", InstanceID, Lang, false))
                    {
                        // The category is looked up by the category page ID stored on the article,
                        // P2194_2_95. The lookup uses a separate ArticleCategory object created
                        // without right checks and disposed by the using block.
                        Dictionary<string, object> parentCategory = category.Get(item["P2194_2_95"]);
                        // The loop walks up the parent key P2194_1_3 until it equals Guid.Empty,
                        // refreshing each ancestor's page from that ancestor's own keys 101, 102,
                        // 99 and 100. Trace: an article in C, C's parent P, P's parent empty. C's
                        // page was refreshed above from the article's fields, the loop loads P and
                        // refreshes it, then stops.
                        while (!parentCategory["P2194_1_3"].Equals(Guid.Empty))
                        {
                            parentCategory = category.Get(parentCategory["P2194_1_3"]);
                            base.SmartUpdate("ArticleCategory", parentCategory["P2194_1_101"], parentCategory["P2194_1_102"], parentCategory["P2194_1_99"], parentCategory["P2194_1_100"], false);
                        }
                    }
                }
                // 更新文章专题页
                if (!Convert.IsDBNull(item["P2194_2_131"]))
                {
                    // The special page is refreshed only when its page ID is not DBNull. Add and
                    // Modify turn an empty special page ID into DBNull, which is what makes this
                    // test skip articles without a special.
                    base.SmartUpdate("Special", item["P2194_2_131"], item["P2194_2_132"], item["P2194_2_129"], item["P2194_2_130"], false);
                }
                // 更新文章标签页
                if (item["P2194_2_99"].ToString().Length > 0)
                {
                    // DBNull.ToString() gives an empty string, so a record with no tag page IDs
                    // never reaches this block. The four lists are split on '|' and indexed
                    // together, so the extension, generate and template lists each need at least
                    // as many entries as the ID list, or indexing throws.
                    string[] tagIDs = item["P2194_2_99"].ToString().Split('|');
                    string[] tagPageExtensions = item["P2194_2_100"].ToString().Split('|');
                    string[] tagPageGenerates = item["P2194_2_97"].ToString().Split('|');
                    string[] tagPageTemplates = item["P2194_2_98"].ToString().Split('|');
                    for (int i = 0; i < tagIDs.Length; i++)
                    {
                        // Empty IDs, such as the one a trailing separator leaves in "t1|t2|", are
                        // skipped. Their positions still count in the parallel lists.
                        if (tagIDs[i] != "")
                        {
                            base.SmartUpdate("Tag", tagIDs[i], tagPageExtensions[i], tagPageGenerates[i], tagPageTemplates[i], false);
                        }
                    }
                }
            }
            // After the object, category, special and tag calls, the base method is called once
            // more with every argument null. Any new page refresh belongs before this call.
            base.SmartUpdate(null, null, null, null, null, null);
        }

        #endregion

        #region Interface 

        /// <summary>
        /// 根据全局唯一标识获取实例内唯一标识
        /// </summary>
        /// <param name="guid">全局唯一标识</param>
        /// <returns>实例内唯一标识</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // These two lookups pass straight to the data layer without consulting CheckRight.
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 根据实例内唯一标识获取全局唯一标识
        /// </summary>
        /// <param name="id">实例内唯一标识</param>
        /// <returns>全局唯一标识</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获取一条记录
        /// </summary>
        /// <param name="id">标识</param>
        /// <returns>一条记录</returns>
        public Dictionary<string, object> Get(object id)
        {
            // 验证权限
            if (this.CheckRight)
            {
                // Rights are checked against the record's Guid, so the inner ID is converted
                // first. The record is read only after ValidateRight has returned.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        /// <summary>
        /// 增加记录
        /// </summary>
        /// <param name="item">增加的项及值</param>
        /// <returns>标识</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            // 验证权限
            if (this.CheckRight)
            {
                // There is no record yet, so the Add right is checked against Guid.Empty.
                this.ValidateRight("Add", Guid.Empty);
            }
            // 全局唯一标识
            if (!item.ContainsKey("P2194_2_26")
                || item["P2194_2_26"].ToString() == string.Empty)
            {
                // The caller may supply the Guid as a Guid or as text. A missing key or empty text
                // gets a fresh Guid, and other text is parsed, throwing FormatException if
                // malformed. The key therefore always holds a Guid before the insert, which the
                // final cast relies on.
                item["P2194_2_26"] = Guid.NewGuid();
            }
            else if (!(item["P2194_2_26"] is Guid))
            {
                item["P2194_2_26"] = new Guid(item["P2194_2_26"].ToString());
            }
            // 样式
            if (item.ContainsKey("P2194_2_92"))
            {
                // This and each later string block cast with (string), so a non-string value under
                // these keys throws InvalidCastException. A null or empty string becomes
                // DBNull.Value, so the column receives a database null instead of empty text.
                string style = (string)item["P2194_2_92"];
                if (string.IsNullOrEmpty(style))
                {
                    item["P2194_2_92"] = DBNull.Value;
                }
            }
            // 类别标识
            if (item.ContainsKey("P2194_2_28"))
            {
                // The ID goes through ToString, so either a Guid or text is accepted. Empty text
                // and the text form of Guid.Empty both become DBNull; anything else is parsed into
                // a Guid and throws FormatException if malformed.
                string categoryID = item["P2194_2_28"].ToString();
                if (categoryID == string.Empty
                    || categoryID == Guid.Empty.ToString())
                {
                    item["P2194_2_28"] = DBNull.Value;
                }
                else
                {
                    item["P2194_2_28"] = new Guid(categoryID);
                }
            }
            // 类别名
            if (item.ContainsKey("P2194_2_53" + Lang))
            {
                string categoryName = (string)item["P2194_2_53" + Lang];
                if (string.IsNullOrEmpty(categoryName))
                {
                    item["P2194_2_53" + Lang] = DBNull.Value;
                }
            }
            // 类别页生成
            if (item.ContainsKey("P2194_2_93"))
            {
                string categoryPageGenerate = (string)item["P2194_2_93"];
                if (string.IsNullOrEmpty(categoryPageGenerate))
                {
                    item["P2194_2_93"] = DBNull.Value;
                }
            }
            // 类别页模板
            if (item.ContainsKey("P2194_2_94"))
            {
                string categoryPageTemplate = (string)item["P2194_2_94"];
                if (string.IsNullOrEmpty(categoryPageTemplate))
                {
                    item["P2194_2_94"] = DBNull.Value;
                }
            }
            // 类别页标识
            if (item.ContainsKey("P2194_2_95"))
            {
                string categoryPageID = (string)item["P2194_2_95"];
                if (string.IsNullOrEmpty(categoryPageID))
                {
                    item["P2194_2_95"] = DBNull.Value;
                }
            }
            // 类别页扩展名
            if (item.ContainsKey("P2194_2_96"))
            {
                string categoryPageExtension = (string)item["P2194_2_96"];
                if (string.IsNullOrEmpty(categoryPageExtension))
                {
                    item["P2194_2_96"] = DBNull.Value;
                }
            }
            // 专题标识
            if (item.ContainsKey("P2194_2_133"))
            {
                // The special ID follows the same rule as the category ID: empty or Guid.Empty
                // text becomes DBNull, and anything else is parsed into a Guid.
                string specialID = item["P2194_2_133"].ToString();
                if (specialID == string.Empty
                    || specialID == Guid.Empty.ToString())
                {
                    item["P2194_2_133"] = DBNull.Value;
                }
                else
                {
                    item["P2194_2_133"] = new Guid(specialID);
                }
            }
            // 专题名
            if (item.ContainsKey("P2194_2_134" + Lang))
            {
                string specialName = (string)item["P2194_2_134" + Lang];
                if (string.IsNullOrEmpty(specialName))
                {
                    item["P2194_2_134" + Lang] = DBNull.Value;
                }
            }
            // 专题页生成
            if (item.ContainsKey("P2194_2_129"))
            {
                string specialPageGenerate = (string)item["P2194_2_129"];
                if (string.IsNullOrEmpty(specialPageGenerate))
                {
                    item["P2194_2_129"] = DBNull.Value;
                }
            }
            // 专题页模板
            if (item.ContainsKey("P2194_2_130"))
            {
                string specialPageTemplate = (string)item["P2194_2_130"];
                if (string.IsNullOrEmpty(specialPageTemplate))
                {
                    item["P2194_2_130"] = DBNull.Value;
                }
            }
            // 专题页标识
            if (item.ContainsKey("P2194_2_131"))
            {
                string specialPageID = (string)item["P2194_2_131"];
                if (string.IsNullOrEmpty(specialPageID))
                {
                    item["P2194_2_131"] = DBNull.Value;
                }
            }
            // 专题页扩展名
            if (item.ContainsKey("P2194_2_132"))
            {
                string specialPageExtension = (string)item["P2194_2_132"];
                if (string.IsNullOrEmpty(specialPageExtension))
                {
                    item["P2194_2_132"] = DBNull.Value;
                }
            }
            // 来源文字
            if (item.ContainsKey("P2194_2_32" + Lang))
            {
                string fromLabel = (string)item["P2194_2_32" + Lang];
                if (string.IsNullOrEmpty(fromLabel))
                {
                    item["P2194_2_32" + Lang] = DBNull.Value;
                }
            }
            // 来源链接
            if (item.ContainsKey("P2194_2_33"))
            {
                string fromLink = (string)item["P2194_2_33"];
                if (string.IsNullOrEmpty(fromLink))
                {
                    item["P2194_2_33"] = DBNull.Value;
                }
            }
            // 元关键词
            if (item.ContainsKey("P2194_2_48" + Lang))
            {
                string metaKeywords = (string)item["P2194_2_48" + Lang];
                if (string.IsNullOrEmpty(metaKeywords))
                {
                    item["P2194_2_48" + Lang] = DBNull.Value;
                }
            }
            // 元简介
            if (item.ContainsKey("P2194_2_49" + Lang))
            {
                string metaDescription = (string)item["P2194_2_49" + Lang];
                if (string.IsNullOrEmpty(metaDescription))
                {
                    item["P2194_2_49" + Lang] = DBNull.Value;
                }
            }
            // 标签名
            if (item.ContainsKey("P2194_2_55" + Lang))
            {
                string tagNames = (string)item["P2194_2_55" + Lang];
                if (string.IsNullOrEmpty(tagNames))
                {
                    item["P2194_2_55" + Lang] = DBNull.Value;
                }
            }
            // 标签页生成
            if (item.ContainsKey("P2194_2_97"))
            {
                string tagPageGenerates = (string)item["P2194_2_97"];
                if (string.IsNullOrEmpty(tagPageGenerates))
                {
                    item["P2194_2_97"] = DBNull.Value;
                }
            }
            // 标签页模板
            if (item.ContainsKey("P2194_2_98"))
            {
                string tagPageTemplates = (string)item["P2194_2_98"];
                if (string.IsNullOrEmpty(tagPageTemplates))
                {
                    item["P2194_2_98"] = DBNull.Value;
                }
            }
            // 标签页标识
            if (item.ContainsKey("P2194_2_99"))
            {
                string tagPageIDs = (string)item["P2194_2_99"];
                if (string.IsNullOrEmpty(tagPageIDs))
                {
                    item["P2194_2_99"] = DBNull.Value;
                }
            }
            // 标签页扩展名
            if (item.ContainsKey("P2194_2_100"))
            {
                string tagPageExtensions = (string)item["P2194_2_100"];
                if (string.IsNullOrEmpty(tagPageExtensions))
                {
                    item["P2194_2_100"] = DBNull.Value;
                }
            }
            // 开始页生成
            if (item.ContainsKey("P2194_2_87"))
            {
                string pageGenerate = (string)item["P2194_2_87"];
                if (string.IsNullOrEmpty(pageGenerate))
                {
                    item["P2194_2_87"] = DBNull.Value;
                }
            }
            // 开始页模板
            if (item.ContainsKey("P2194_2_88"))
            {
                string pageTemplate = (string)item["P2194_2_88"];
                if (string.IsNullOrEmpty(pageTemplate))
                {
                    item["P2194_2_88"] = DBNull.Value;
                }
            }
            // 开始页标识
            if (item.ContainsKey("P2194_2_89"))
            {
                string pageID = (string)item["P2194_2_89"];
                if (string.IsNullOrEmpty(pageID))
                {
                    item["P2194_2_89"] = DBNull.Value;
                }
            }
            // 开始页扩展名
            if (item.ContainsKey("P2194_2_90"))
            {
                string pageExtension = (string)item["P2194_2_90"];
                if (string.IsNullOrEmpty(pageExtension))
                {
                    item["P2194_2_90"] = DBNull.Value;
                }
            }
            // 开始页Url
            if (item.ContainsKey("P2194_2_91"))
            {
                string pageUrl = (string)item["P2194_2_91"];
                if (string.IsNullOrEmpty(pageUrl))
                {
                    item["P2194_2_91"] = DBNull.Value;
                }
            }
            // 当前用户
            Dictionary<string, string> user = Manager.User;
            // With no current user, the creator keys P2194_2_56 and P2194_2_34 are not set at all.
            // Otherwise user["ID"] must parse as a Guid, or the insert is abandoned with an
            // exception.
            if (user != null)
            {
                item["P2194_2_56"] = user["Name"];
                item["P2194_2_34"] = new Guid(user["ID"]);
            }
            // A supplied creation time is converted with Convert.ToDateTime, which parses text
            // using the current culture. When the value is absent or empty, the current local time
            // is used instead.
            if (item.ContainsKey("P2194_2_35") && item["P2194_2_35"].ToString() != string.Empty)
            {
                item["P2194_2_35"] = Convert.ToDateTime(item["P2194_2_35"]);
            }
            else
            {
                item["P2194_2_35"] = DateTime.Now;
            }
            // P2194_2_46 is always overwritten with the current time on insert, even if the caller
            // supplied a value.
            item["P2194_2_46"] = DateTime.Now;
            // 增加记录
            this.Dal.Add(item);
            // SmartUpdate runs only if the page ID key was present in the input, whatever its
            // value. It receives the Guid rather than an inner ID, and it must run after Dal.Add
            // because it reads the record back.
            if (item.ContainsKey("P2194_2_89"))
            {
                SmartUpdate(item["P2194_2_26"], false);
            }
            // The cast cannot fail here, because the Guid block above always leaves a Guid under
            // this key.
            return (Guid)item["P2194_2_26"];
        }

        /// <summary>
        /// 修改记录
        /// </summary>
        /// <param name="id">标识</param>
        /// <param name="changes">变化的项及值</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // 验证权限
            if (this.CheckRight)
            {
                // Rights are checked against the record's Guid before anything in changes is
                // normalised or written.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            // 样式
            if (changes.ContainsKey("P2194_2_92"))
            {
                // Normalisation matches Add for the keys handled here: empty strings become
                // DBNull, and category and special IDs become a Guid or DBNull. Keys absent from
                // changes are left out of the update, so the record keeps its stored values for
                // them.
                string style = (string)changes["P2194_2_92"];
                if (string.IsNullOrEmpty(style))
                {
                    changes["P2194_2_92"] = DBNull.Value;
                }
            }
            // 类别标识
            if (changes.ContainsKey("P2194_2_28"))
            {
                string categoryID = changes["P2194_2_28"].ToString();
                if (categoryID == string.Empty
                    || categoryID == Guid.Empty.ToString())
                {
                    changes["P2194_2_28"] = DBNull.Value;
                }
                else
                {
                    changes["P2194_2_28"] = new Guid(categoryID);
                }
            }
            // 类别名
            if (changes.ContainsKey("P2194_2_53" + Lang))
            {
                string categoryName = (string)changes["P2194_2_53" + Lang];
                if (string.IsNullOrEmpty(categoryName))
                {
                    changes["P2194_2_53" + Lang] = DBNull.Value;
                }
            }
            // 类别页生成
            if (changes.ContainsKey("P2194_2_93"))
            {
                string categoryPageGenerate = (string)changes["P2194_2_93"];
                if (string.IsNullOrEmpty(categoryPageGenerate))
                {
                    changes["P2194_2_93"] = DBNull.Value;
                }
            }
            // 类别页模板
            if (changes.ContainsKey("P2194_2_94"))
            {
                string categoryPageTemplate = (string)changes["P2194_2_94"];
                if (string.IsNullOrEmpty(categoryPageTemplate))
                {
                    changes["P2194_2_94"] = DBNull.Value;
                }
            }
            // 类别页标识
            if (changes.ContainsKey("P2194_2_95"))
            {
                string categoryPageID = (string)changes["P2194_2_95"];
                if (string.IsNullOrEmpty(categoryPageID))
                {
                    changes["P2194_2_95"] = DBNull.Value;
                }
            }
            // 类别页扩展名
            if (changes.ContainsKey("P2194_2_96"))
            {
                string categoryPageExtension = (string)changes["P2194_2_96"];
                if (string.IsNullOrEmpty(categoryPageExtension))
                {
                    changes["P2194_2_96"] = DBNull.Value;
                }
            }
            // 专题标识
            if (changes.ContainsKey("P2194_2_133"))
            {
                string specialID = changes["P2194_2_133"].ToString();
                if (specialID == string.Empty
                    || specialID == Guid.Empty.ToString())
                {
                    changes["P2194_2_133"] = DBNull.Value;
                }
                else
                {
                    changes["P2194_2_133"] = new Guid(specialID);
                }
            }
            // 专题名
            if (changes.ContainsKey("P2194_2_134" + Lang))
            {
                string specialName = (string)changes["P2194_2_134" + Lang];
                if (string.IsNullOrEmpty(specialName))
                {
                    changes["P2194_2_134" + Lang] = DBNull.Value;
                }
            }
            // 专题页生成
            if (changes.ContainsKey("P2194_2_129"))
            {
                string specialPageGenerate = (string)changes["P2194_2_129"];
                if (string.IsNullOrEmpty(specialPageGenerate))
                {
                    changes["P2194_2_129"] = DBNull.Value;
                }
            }
            // 专题页模板
            if (changes.ContainsKey("P2194_2_130"))
            {
                string specialPageTemplate = (string)changes["P2194_2_130"];
                if (string.IsNullOrEmpty(specialPageTemplate))
                {
                    changes["P2194_2_130"] = DBNull.Value;
                }
            }
            // 专题页标识
            if (changes.ContainsKey("P2194_2_131"))
            {
                string specialPageID = (string)changes["P2194_2_131"];
                if (string.IsNullOrEmpty(specialPageID))
                {
                    changes["P2194_2_131"] = DBNull.Value;
                }
            }
            // 专题页扩展名
            if (changes.ContainsKey("P2194_2_132"))
            {
                string specialPageExtension = (string)changes["P2194_2_132"];
                if (string.IsNullOrEmpty(specialPageExtension))
                {
                    changes["P2194_2_132"] = DBNull.Value;
                }
            }
            // 来源文字
            if (changes.ContainsKey("P2194_2_32" + Lang))
            {
                string fromLabel = (string)changes["P2194_2_32" + Lang];
                if (string.IsNullOrEmpty(fromLabel))
                {
                    changes["P2194_2_32" + Lang] = DBNull.Value;
                }
            }
            // 来源链接
            if (changes.ContainsKey("P2194_2_33"))
            {
                string fromLink = (string)changes["P2194_2_33"];
                if (string.IsNullOrEmpty(fromLink))
                {
                    changes["P2194_2_33"] = DBNull.Value;
                }
            }
            // 元关键词
            if (changes.ContainsKey("P2194_2_48" + Lang))
            {
                string metaKeywords = (string)changes["P2194_2_48" + Lang];
                if (string.IsNullOrEmpty(metaKeywords))
                {
                    changes["P2194_2_48" + Lang] = DBNull.Value;
                }
            }
            // 元简介
            if (changes.ContainsKey("P2194_2_49" + Lang))
            {
                string metaDescription = (string)changes["P2194_2_49" + Lang];
                if (string.IsNullOrEmpty(metaDescription))
                {
                    changes["P2194_2_49" + Lang] = DBNull.Value;
                }
            }
            // 标签页生成
            if (changes.ContainsKey("P2194_2_97"))
            {
                string tagPageGenerates = (string)changes["P2194_2_97"];
                if (string.IsNullOrEmpty(tagPageGenerates))
                {
                    changes["P2194_2_97"] = DBNull.Value;
                }
            }
            // 标签页模板
            if (changes.ContainsKey("P2194_2_98"))
            {
                string tagPageTemplates = (string)changes["P2194_2_98"];
                if (string.IsNullOrEmpty(tagPageTemplates))
                {
                    changes["P2194_2_98"] = DBNull.Value;
                }
            }
            // 标签页标识
            if (changes.ContainsKey("P2194_2_99"))
            {
                string tagPageIDs = (string)changes["P2194_2_99"];
                if (string.IsNullOrEmpty(tagPageIDs))
                {
                    changes["P2194_2_99"] = DBNull.Value;
                }
            }
            // 标签页扩展名
            if (changes.ContainsKey("P2194_2_100"))
            {
                string tagPageExtensions = (string)changes["P2194_2_100"];
                if (string.IsNullOrEmpty(tagPageExtensions))
                {
                    changes["P2194_2_100"] = DBNull.Value;
                }
            }
            // 开始页生成
            if (changes.ContainsKey("P2194_2_87"))
            {
                string pageGenerate = (string)changes["P2194_2_87"];
                if (string.IsNullOrEmpty(pageGenerate))
                {
                    changes["P2194_2_87"] = DBNull.Value;
                }
            }
            // 开始页模板
            if (changes.ContainsKey("P2194_2_88"))
            {
                string pageTemplate = (string)changes["P2194_2_88"];
                if (string.IsNullOrEmpty(pageTemplate))
                {
                    changes["P2194_2_88"] = DBNull.Value;
                }
            }
            // 开始页标识
            if (changes.ContainsKey("P2194_2_89"))
            {
                string pageID = (string)changes["P2194_2_89"];
                if (string.IsNullOrEmpty(pageID))
                {
                    changes["P2194_2_89"] = DBNull.Value;
                }
            }
            // 开始页扩展名
            if (changes.ContainsKey("P2194_2_90"))
            {
                string pageExtension = (string)changes["P2194_2_90"];
                if (string.IsNullOrEmpty(pageExtension))
                {
                    changes["P2194_2_90"] = DBNull.Value;
                }
            }
            // 开始页Url
            if (changes.ContainsKey("P2194_2_91"))
            {
                string pageUrl = (string)changes["P2194_2_91"];
                if (string.IsNullOrEmpty(pageUrl))
                {
                    changes["P2194_2_91"] = DBNull.Value;
                }
            }
            // 当前用户
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                // The modifier keys P2194_2_57 and P2194_2_45 are set from the current user on
                // every call. They are separate from the creator keys that Add fills.
                changes["P2194_2_57"] = user["Name"];
                changes["P2194_2_45"] = new Guid(user["ID"]);
            }
            if (changes.ContainsKey("P2194_2_46"))
            {
                // Convert.ToDateTime throws FormatException for unparseable text, and an empty
                // string supplied here also throws.
                changes["P2194_2_46"] = Convert.ToDateTime(changes["P2194_2_46"]);
            }
            // 修改记录
            this.Dal.Modify(id, changes);
            // SmartUpdate runs after the write so the refresh reads the new values. It runs on
            // every Modify, whether or not any page field changed.
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 删除记录到回收站
        /// </summary>
        /// <param name="id">标识</param>
        public void Recycle(int id)
        {
            // 验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recycle", guid);
            }
            // Recycling only sets P2194_2_42 to true, the same key the IsDeleted form field
            // writes; the row itself stays. Recover sets the key back to false.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2194_2_42"] = true;
            this.Dal.Modify(id, changes);
            // This method and the next seven each write one flag and then call SmartUpdate for the
            // same ID.
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 从回收站恢复记录
        /// </summary>
        /// <param name="id">标识</param>
        public void Recover(int id)
        {
            // 验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recover", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2194_2_42"] = false;
            this.Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="id">标识</param>
        public void Delete(int id)
        {
            // 验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            // 缩略图
            Dictionary<string, object> item = this.Dal.Get(id);
            // If the stored thumbnail is DBNull, ToString gives an empty string, which fails the
            // StartsWith test below, so no file is touched.
            string thumbnail = item["P2194_2_31"].ToString();
            // The file is removed only when the path is site-rooted, resolves inside the
            // configured thumbnail folder and exists. An external URL or a site file elsewhere is
            // left in place.
            if (thumbnail.StartsWith("/") && IsInThumbnailFolder(thumbnail)
                && System.IO.File.Exists(Manager.MapPath(thumbnail)))
            {
                System.IO.File.Delete(Manager.MapPath(thumbnail));
            }
            // SmartUpdate reads the record through Dal.Get, so it must run before Dal.Delete
            // removes the row.
            SmartUpdate(id, false);
            this.Dal.Delete(id);
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="id">标识</param>
        public void Check(int id)
        {
            // 验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            // P2194_2_41 is the key the IsChecked form field writes. UnCheck writes false to the
            // same key.
            changes["P2194_2_41"] = true;
            this.Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 取消审核
        /// </summary>
        /// <param name="id">标识</param>
        public void UnCheck(int id)
        {
            // 验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnCheck", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2194_2_41"] = false;
            this.Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 推荐
        /// </summary>
        /// <param name="id">标识</param>
        public void Recommend(int id)
        {
            // 验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recommend", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            // P2194_2_39 is the key the IsRecommended form field writes. UnRecommend writes false
            // to the same key.
            changes["P2194_2_39"] = true;
            this.Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 撤销推荐
        /// </summary>
        /// <param name="id">标识</param>
        public void UnRecommend(int id)
        {
            // 验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnRecommend", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2194_2_39"] = false;
            this.Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 置顶
        /// </summary>
        /// <param name="id">标识</param>
        public void Hold(int id)
        {
            // 验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Hold", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            // P2194_2_40 is the key the IsHeld form field writes. UnHold writes false to the same
            // key.
            changes["P2194_2_40"] = true;
            this.Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 撤销置顶
        /// </summary>
        /// <param name="id">标识</param>
        public void UnHold(int id)
        {
            // 验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnHold", guid);
            }
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2194_2_40"] = false;
            this.Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }
        
        /// <summary>
        /// 将记录的推荐次序进行调整
        /// </summary>
        /// <param name="from">起始记录标识</param>
        /// <param name="to">目标记录标识</param>
        public void MoveRecommend(int from, int to)
        {
            // 验证权限
            if (this.CheckRight)
            {
                // Reordering is checked against Guid.Empty rather than against either record's
                // Guid.
                this.ValidateRight("MoveRecommend", Guid.Empty);
            }
            this.Dal.MoveRecommend(from, to);
            // Only the from record is refreshed. The to record reaches the data layer but not
            // SmartUpdate; MoveHold below follows the same pattern.
            SmartUpdate(from, false);
        }

        /// <summary>
        /// 将记录的置顶次序进行调整
        /// </summary>
        /// <param name="from">起始记录标识</param>
        /// <param name="to">目标记录标识</param>
        public void MoveHold(int from, int to)
        {
            // 验证权限
            if (this.CheckRight)
            {
                this.ValidateRight("MoveHold", Guid.Empty);
            }
            this.Dal.MoveHold(from, to);
            SmartUpdate(from, false);
        }

        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="page">页序号</param>
        /// <param name="pageSize">页面大小</param>
        /// <param name="condition">条件</param>
        /// <param name="sort">排序</param>
        /// <returns>列表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // 验证权限
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            // page, pageSize, condition and sort reach the data layer unchanged. -1 arrives here
            // when ExecuteService found no Page or PageSize value.
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// 获取总记录数
        /// </summary>
        /// <param name="condition">条件</param>
        /// <returns>总记录数</returns>
        public int GetRecordCount(string condition)
        {
            // The count goes straight to the data layer without consulting CheckRight.
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// 上传缩略图
        /// </summary>
        /// <param name="fieldName">字段名</param>
        /// <param name="uploadFile">上传文件或上传存储文件</param>
        /// <param name="isLast">是否最后一块数据</param>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            // 验证权限
            if (this.CheckRight)
            {
                // The rights check reads ID from the current request itself, so this method needs
                // a live HTTP request that carries ID. The check runs on every call, final or not.
                this.ValidateRight("UploadThumbnail", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest request = HttpContext.Current.Request;
            // id is read again for the system-chosen name and for the final record update.
            int id = Convert.ToInt32(request.QueryString["ID"]);
            // 未传送完成
            if (!isLast)
            {
                // 获取基础设置
                Dictionary<string, string> config = null;
                // Basic settings are loaded through a short-lived InstanceConfig created without
                // right checks. Key P2194_7_114 holds the thumbnail folder, the same key
                // IsInThumbnailFolder reads.
                using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    config = instanceConfig.GetBasicSettings();
                }
                string path = config["P2194_7_114"].ToString();
                // Trailing slashes are reduced to exactly one, so "/files/thumb//" becomes
                // "/files/thumb/". The names below can then be appended directly.
                path = path.TrimEnd('/') + "/";
                // The folder is created if needed before any name is chosen.
                Manager.MakeSureFolderExist(Manager.MapPath(path));
                // 随机文件名
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // A system name is the inner ID, an underscore, a 14-digit local timestamp in
                    // yyyyMMddHHmmss form, then the client file's extension. For record 42 and
                    // "photo.JPG", that gives the folder path plus "42_", the timestamp and
                    // ".JPG". Two uploads for one record within the same second get the same name.
                    uploadFile = path + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                // 指定文件名
                else
                {
                    // Both paths are made absolute, and the folder gets exactly one trailing
                    // separator. A sibling folder whose name merely starts with the same text,
                    // such as thumb2 next to thumb, therefore fails the prefix test.
                    string folder = Path.GetFullPath(Manager.MapPath(path)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    string target = Path.GetFullPath(Manager.MapPath(path + uploadFile));
                    // A client name that climbs out of the folder, such as "../x.jpg", resolves
                    // outside it and is rejected with the shared message key.
                    if (!target.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception("lang_header_param");
                    }
                    // Only the file-name part is kept, so "sub/pic.png" is stored as the folder
                    // path plus "pic.png".
                    uploadFile = path + Path.GetFileName(uploadFile);
                }
            }
            // 已经传送完成
            else
            {
                // 删除原文件
                Dictionary<string, object> item = this.Dal.Get(id);
                // On the final call, uploadFile is taken as the storage path set earlier. It is
                // compared with the old thumbnail path ignoring case.
                string thumbnailOld = item["P2194_2_31"].ToString();
                // The old file is deleted only if it differs from the new path and passes the same
                // rooted, in-folder and exists tests that Delete uses. Re-uploading under the same
                // name therefore keeps the file just written.
                if (!thumbnailOld.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && thumbnailOld.StartsWith("/") && IsInThumbnailFolder(thumbnailOld)
                    && System.IO.File.Exists(Manager.MapPath(thumbnailOld)))
                {
                    System.IO.File.Delete(Manager.MapPath(thumbnailOld));
                }
                // 增加水印
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    // Convert.ToBoolean on a query string treats a missing value as false and
                    // "true" in any letter case as true; other text such as "1" throws
                    // FormatException. UploadFileNameBySystem is parsed the same way.
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }
                // 记录上传文件
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P2194_2_31"] = uploadFile;
                // Only the thumbnail key is written before the pages are refreshed.
                Dal.Modify(id, changes);
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// 路径是否在缩略图目录中
        /// </summary>
        /// <param name="path">文件路径</param>
        private bool IsInThumbnailFolder(string path)
        {
            // The basic settings are loaded again on each call, so Delete and the final upload
            // step each read the configuration anew.
            Dictionary<string, string> config = null;
            using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
            {
                config = instanceConfig.GetBasicSettings();
            }
            // The folder is built exactly as UploadThumbnail builds it: one trailing slash, mapped
            // to a physical path, made absolute, and ending in one separator.
            string folder = Path.GetFullPath(Manager.MapPath(config["P2194_7_114"].TrimEnd('/') + "/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The candidate is mapped and made absolute, so any ".." segments are resolved before
            // the case-insensitive prefix test.
            return Path.GetFullPath(Manager.MapPath(path)).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 增加点击量
        /// </summary>
        /// <param name="id">标识</param>
        public void IncrementHitCount(int id)
        {
            // The counter updates go straight to the data layer, with no ValidateRight step and no
            // SmartUpdate.
            Dal.IncrementHitCount(id);
        }

        /// <summary>
        /// 增加顶数量
        /// </summary>
        /// <param name="id">标识</param>
        public void IncrementUp(int id)
        {
            Dal.IncrementUp(id);
        }

        /// <summary>
        /// 增加踩数量
        /// </summary>
        /// <param name="id">标识</param>
        public void IncrementDown(int id)
        {
            Dal.IncrementDown(id);
        }

        /// <summary>
        /// 获取参观数量
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns>参观数量</returns>
        public int GetHitCount(int id)
        {
            // The counter reads return the data layer's number unchanged, again without a rights
            // step.
            return Dal.GetHitCount(id);
        }

        /// <summary>
        /// 获取顶数量
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns>顶数量</returns>
        public int GetUp(int id)
        {
            return Dal.GetUp(id);
        }

        /// <summary>
        /// 获取踩数量
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns>踩数量</returns>
        public int GetDown(int id)
        {
            return Dal.GetDown(id);
        }

        /// <summary>
        /// 替换文本
        /// </summary>
        /// <param name="property">属性</param>
        /// <param name="from">原文本</param>
        /// <param name="to">目标文本</param>
        public void Replace(string property, string from, string to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Replace", Guid.Empty);
            }
            // property, from and to are passed to the data layer as received. No SmartUpdate
            // follows.
            this.Dal.Replace(property, from, to);
        }

        #endregion

        #region 属性

        /// <summary>
        /// 获取数据访问
        /// </summary>
        private ArticleModule.Dal.IArticle Dal
        {
            get
            {
                // DalBase comes from the base class. If it does not implement the article data
                // interface, this cast throws InvalidCastException on first use.
                return (ArticleModule.Dal.IArticle)DalBase;
            }
        }

        #endregion

        #region 标签

        /// <summary>
        /// 标签
        /// </summary>
        public class Tag : DbObjectBase, ArticleModule.Article.ITag
        {
            /// <summary>
            /// 实例化标签管理类
            /// </summary>
            /// <param name="instanceID">实例标识</param>
            /// <param name="lang">语言</param>
            /// <param name="checkRight">是否需要检查权限</param>
            /// <param name="database">数据库</param>
            public Tag(int instanceID, string lang, bool checkRight, string database) :
                base(instanceID, lang, checkRight, database) { }

            #region Services

            /// <summary>
            /// 服务入口
            /// </summary>
            /// <param name="context">应用上下文</param>
            /// <returns>服务返回</returns>
            public override object ExecuteService(HttpContext context)
            {
                // The Tag service accepts Add, Delete and List. Any other value throws the same
                // message key as the article service.
                object result = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // Unlike the article Add branch, both keys are always set, and each is null
                    // when the form lacks the field. Add then fails on a null value, because it
                    // calls ToString on anything that is not already a Guid.
                    item["P2194_4_60"] = context.Request.Form["ArticleID"];
                    item["P2194_4_61"] = context.Request.Form["TagID"];
                    result = Add(item);
                }
                else if (operation == "Delete")
                {
                    string id = context.Request.QueryString["ID"];
                    // When ID is present, it is a '|' list of inner link IDs; empty entries are
                    // skipped and all deletes run in one unit of work. Without ID, the link is
                    // found by the ArticleID and TagID Guid pair instead.
                    if (id != null)
                    {
                        string[] ids = id.Split('|');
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
                        // Both Guid query values must be present and well-formed, or the Guid
                        // constructor throws.
                        Guid articleID = new Guid(context.Request.QueryString["ArticleID"]);
                        Guid tagID = new Guid(context.Request.QueryString["TagID"]);
                        Delete(articleID, tagID);
                    }
                }
                else if (operation == "List")
                {
                    string temp = null;
                    // As in the article service, -1 is passed on when Page or PageSize is absent.
                    int page = -1;
                    temp = context.Request.QueryString["Page"];
                    if (temp != null)
                    {
                        page = Convert.ToInt32(temp);
                    }
                    int pageSize = -1;
                    temp = context.Request.QueryString["PageSize"];
                    if (temp != null)
                    {
                        pageSize = Convert.ToInt32(temp);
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
            #endregion

            #region Interface

            /// <summary>
            /// 根据全局唯一标识获取实例内唯一标识
            /// </summary>
            /// <param name="guid">全局唯一标识</param>
            /// <returns>实例内唯一标识</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // These two lookups pass straight to the link data layer without consulting
                // CheckRight.
                return this.Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据实例内唯一标识获取全局唯一标识
            /// </summary>
            /// <param name="id">实例内唯一标识</param>
            /// <returns>全局唯一标识</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                return this.Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// 获取一条记录
            /// </summary>
            /// <param name="id">标识</param>
            /// <returns>一条记录</returns>
            public Dictionary<string, object> Get(object id)
            {
                // 验证权限
                if (this.CheckRight)
                {
                    // Rights are checked against the link's Guid, found from its inner ID, before
                    // the read.
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Get", guid);
                }
                return this.Dal.Get(id);
            }

            /// <summary>
            /// 增加记录
            /// </summary>
            /// <param name="item">增加的项及值</param>
            /// <returns>标识</returns>
            public Guid Add(Dictionary<string, object> item)
            {
                // 验证权限
                if (this.CheckRight)
                {
                    // No link exists yet, so the right is checked against Guid.Empty.
                    this.ValidateRight("Add", Guid.Empty);
                }
                // 全局唯一标识
                if (!item.ContainsKey("P2194_4_58")
                    || item["P2194_4_58"].ToString() == string.Empty)
                {
                    // Link Guid handling matches the article Add: a missing key or empty text gets
                    // a new Guid, and other text is parsed.
                    item["P2194_4_58"] = Guid.NewGuid();
                }
                else if (!(item["P2194_4_58"] is Guid))
                {
                    item["P2194_4_58"] = new Guid(item["P2194_4_58"].ToString());
                }
                // 文章标识
                if (!(item["P2194_4_60"] is Guid))
                {
                    // The article and tag keys are read directly, so a missing key throws
                    // KeyNotFoundException. Text is parsed into a Guid, and an existing Guid is
                    // kept as is.
                    item["P2194_4_60"] = new Guid(item["P2194_4_60"].ToString());
                }
                // 标签标识
                if (!(item["P2194_4_61"] is Guid))
                {
                    item["P2194_4_61"] = new Guid(item["P2194_4_61"].ToString());
                }
                // No page refresh follows, unlike the article methods.
                this.Dal.Add(item);
                return (Guid)item["P2194_4_58"];
            }

            /// <summary>
            /// 修改记录
            /// </summary>
            /// <param name="id">标识</param>
            /// <param name="changes">变化的项及值</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // Links cannot be modified. This method throws NotSupportedException on every
                // call, so links are changed only through Add and Delete.
                throw new NotSupportedException();
            }

            /// <summary>
            /// 删除记录
            /// </summary>
            /// <param name="id">标识</param>
            public void Delete(int id)
            {
                // 验证权限
                if (this.CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Delete", guid);
                }
                // Deletes by inner link ID, after the optional right check on that link's Guid.
                this.Dal.Delete(id);
            }

            /// <summary>
            /// 删除记录
            /// </summary>
            /// <param name="articleID">文章标识</param>
            /// <param name="tagID">标签类别标识</param>
            public void Delete(Guid articleID, Guid tagID)
            {
                // 验证权限
                if (this.CheckRight)
                {
                    // The pair overload checks rights against Guid.Empty, since it looks up no
                    // single link Guid.
                    this.ValidateRight("Delete", Guid.Empty);
                }
                this.Dal.Delete(articleID, tagID);
            }

            /// <summary>
            /// 获取列表
            /// </summary>
            /// <param name="page">页序号</param>
            /// <param name="pageSize">页面大小</param>
            /// <param name="condition">条件</param>
            /// <param name="sort">排序</param>
            /// <returns>列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // 验证权限
                if (this.CheckRight)
                {
                    this.ValidateRight("List", Guid.Empty);
                }
                return this.Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 获取总记录数
            /// </summary>
            /// <param name="condition">条件</param>
            /// <returns>总记录数</returns>
            public int GetRecordCount(string condition)
            {
                // The count goes straight to the data layer without consulting CheckRight.
                return this.Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// 获取筛选列表
            /// </summary>
            /// <param name="page">页序号</param>
            /// <param name="pageSize">页面大小</param>
            /// <param name="sort">排序</param>
            /// <returns>列表</returns>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                // FilterList and GetFilterRecordCount take no condition and call no ValidateRight.
                // Which rows they return is decided entirely by the data layer.
                return this.Dal.FilterList(page, pageSize, sort);
            }

            /// <summary>
            /// 获取筛选总记录数
            /// </summary>
            /// <returns>筛选总记录数</returns>
            public int GetFilterRecordCount()
            {
                return this.Dal.GetFilterRecordCount();
            }

            #endregion

            #region 属性

            /// <summary>
            /// 获取数据访问
            /// </summary>
            private ArticleModule.Dal.Article.ITag Dal
            {
                get
                {
                    // Same pattern as the article class: DalBase is cast to the tag data
                    // interface, and the cast throws InvalidCastException if DalBase is any other
                    // type.
                    return (ArticleModule.Dal.Article.ITag)DalBase;
                }
            }

            #endregion
        }

        #endregion
    }

}
