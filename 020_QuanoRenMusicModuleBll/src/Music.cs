/*
 * Business-layer handlers for music records and for three link records (Album, Person, Tag), each
 * of which ties a music Guid to another object's Guid. ExecuteService reads the Operation query
 * value. It copies posted form fields into a dictionary keyed by column keys and routes to Add,
 * Modify, the flag setters, List or the counters; NortefenUpload routes uploads to UploadForPlay
 * or UploadForDownload the same way. The Music write paths normalise empty values to DBNull and
 * write through the Dal property. Most of them then call SmartUpdate, which re-reads the stored
 * record and passes its page settings to the base class, together with those of its category,
 * region, language, albums, persons and tags. When the NeedPack flag is true, CreatePackFile fills
 * a player template with the record's name and URL and writes it under the cache folder. Get
 * recreates a missing pack file, so CreateAllPackFile only has to delete the folder.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Collections.Generic;
using QuanoRen.MusicModule.Dal;

namespace QuanoRen.MusicModule.Bll
{
    /// <summary>
    /// 曲目实体类
    /// </summary>
    public class Music : QuanoRen.DbObjectBase, IMusic
    {
        #region 属性



        /// <summary>
        /// 获取数据访问接口实例
        /// </summary>
        private QuanoRen.MusicModule.Dal.IMusic Dal
        {
            // The base DalBase is cast to the music data interface on every access, so every call
            // below goes to whatever object DalBase holds at that moment; a data object of another
            // type would fail here with InvalidCastException.
            get {return (QuanoRen.MusicModule.Dal.IMusic)this.DalBase;}
        }

        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID">实例标识</param>
        /// <param name="lang">语言标识</param>
        /// <param name="checkRight">是否检查执行权限</param>
        public Music(int instanceID,string lang,bool checkRight,string database):base(instanceID,lang,checkRight,database)
        {

        }
        #endregion

        #region 方法
        /// <summary>
        /// 执行服务
        /// </summary>
        /// <param name="context">HTTP请求上下文</param>
        /// <returns>执行结果</returns>
        public override object ExecuteService(HttpContext context)
        {
            // Only Add, List, the four Get* counters and GetInnerIDFromGuid assign result; every
            // other operation returns null to the caller.
            object result = null;
            // Operation comes from the query string while field values come from the posted form;
            // the string comparisons below are exact and case-sensitive, so "add" falls through to
            // the exception at the end.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                #region 添加记录
                //定义数据字典
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // Each field is copied only when it was posted, so an omitted field is an absent
                // key rather than a null value, and Add's normalisers, which test ContainsKey,
                // never see it. Name and other text keys get the current Lang appended, e.g. with
                // Lang "en" the Name value goes under "P1999_10_174en", while ID, page and flag
                // keys are shared by all languages.
                string param;
                param = context.Request.Form["Name"];
                if(param != null)
                    dic["P1999_10_174" + this.Lang] = param;
                param = context.Request.Form["Style"];
                if(param != null)
                    dic["P1999_10_334"] = param;
                param = context.Request.Form["CategoryID"];
                if(param != null)
                    dic["P1999_10_173"] = param;
                param = context.Request.Form["CategoryName"];
                if(param != null)
                    dic["P1999_10_202" + this.Lang] = param;
                param = context.Request.Form["CategoryPageGenerate"];
                if(param != null)
                    dic["P1999_10_335"] = param;
                param = context.Request.Form["CategoryPageTemplate"];
                if(param != null)
                    dic["P1999_10_336"] = param;
                param = context.Request.Form["CategoryPageID"];
                if(param != null)
                    dic["P1999_10_337"] = param;
                param = context.Request.Form["CategoryPageExtension"];
                if(param != null)
                    dic["P1999_10_338"] = param;
                param = context.Request.Form["RegionID"];
                if(param != null)
                    dic["P1999_10_175"] = param;
                param = context.Request.Form["RegionName"];
                if(param != null)
                    dic["P1999_10_204" + this.Lang] = param;
                param = context.Request.Form["RegionPageGenerate"];
                if(param != null)
                    dic["P1999_10_339"] = param;
                param = context.Request.Form["RegionPageTemplate"];
                if(param != null)
                    dic["P1999_10_340"] = param;
                param = context.Request.Form["RegionPageID"];
                if(param != null)
                    dic["P1999_10_341"] = param;
                param = context.Request.Form["RegionPageExtension"];
                if(param != null)
                    dic["P1999_10_342"] = param;
                param = context.Request.Form["LanguageID"];
                if(param != null)
                    dic["P1999_10_176"] = param;
                param = context.Request.Form["LanguageName"];
                if(param != null)
                    dic["P1999_10_206" + this.Lang] = param;
                param = context.Request.Form["LanguagePageGenerate"];
                if(param != null)
                    dic["P1999_10_343"] = param;
                param = context.Request.Form["LanguagePageTemplate"];
                if(param != null)
                    dic["P1999_10_344"] = param;
                param = context.Request.Form["LanguagePageID"];
                if(param != null)
                    dic["P1999_10_345"] = param;
                param = context.Request.Form["LanguagePageExtension"];
                if(param != null)
                    dic["P1999_10_346"] = param;
                // URL and Download go to the same keys that UploadForPlay and UploadForDownload
                // overwrite after a file upload, so either route can set them.
                param = context.Request.Form["URL"];
                if(param != null)
                    dic["P1999_10_178"] = param;
                param = context.Request.Form["Download"];
                if(param != null)
                    dic["P1999_10_179"] = param;
                // NeedPack reaches Add as the raw posted string and is read there with
                // Convert.ToBoolean, which accepts only "True" or "False" in any letter case; a
                // value such as "1" or "on" throws FormatException.
                param = context.Request.Form["NeedPack"];
                if(param != null)
                    dic["P1999_10_184"] = param;
                param = context.Request.Form["PlayerID"];
                if(param != null)
                    dic["P1999_10_177"] = param;
                param = context.Request.Form["Lyric"];
                if(param != null)
                    dic["P1999_10_216"] = param;
                param = context.Request.Form["Title"];
                if(param != null)
                    dic["P1999_10_215"] = param;
                param = context.Request.Form["MetaKeywords"];
                if(param != null)
                    dic["P1999_10_192" + this.Lang] = param;
                param = context.Request.Form["MetaDescription"];
                if(param != null)
                    dic["P1999_10_193" + this.Lang] = param;
                // The four counters can be set to any posted value here, besides being raised one
                // at a time by the Increment operations.
                param = context.Request.Form["HitCount"];
                if(param != null)
                    dic["P1999_10_186"] = param;
                param = context.Request.Form["Up"];
                if(param != null)
                    dic["P1999_10_189"] = param;
                param = context.Request.Form["Down"];
                if(param != null)
                    dic["P1999_10_190"] = param;
                param = context.Request.Form["Error"];
                if(param != null)
                    dic["P1999_10_191"] = param;
                // The flag fields are stored as the posted strings with no conversion in Add,
                // while the Recommend, Hold, Check and Recycle methods below write real booleans
                // to the same keys.
                param = context.Request.Form["IsRecommended"];
                if(param != null)
                    dic["P1999_10_197"] = param;
                param = context.Request.Form["IsHeld"];
                if(param != null)
                    dic["P1999_10_198"] = param;
                param = context.Request.Form["IsChecked"];
                if(param != null)
                    dic["P1999_10_194"] = param;
                param = context.Request.Form["IsDeleted"];
                if(param != null)
                    dic["P1999_10_195"] = param;
                // Album, Person and Tag each post five parallel '|'-separated lists; SmartUpdate
                // later splits the IDs, extensions, generation and template lists and reads them
                // by the same index, so all four must keep one order and hold at least as many
                // entries as the IDs list.
                param = context.Request.Form["AlbumNames"];
                if(param != null)
                    dic["P1999_10_214" + this.Lang] = param;
                param = context.Request.Form["AlbumPageGenerates"];
                if(param != null)
                    dic["P1999_10_347"] = param;
                param = context.Request.Form["AlbumPageTemplates"];
                if(param != null)
                    dic["P1999_10_348"] = param;
                param = context.Request.Form["AlbumPageIDs"];
                if(param != null)
                    dic["P1999_10_349"] = param;
                param = context.Request.Form["AlbumPageExtensions"];
                if(param != null)
                    dic["P1999_10_350"] = param;
                param = context.Request.Form["PersonNames"];
                if(param != null)
                    dic["P1999_10_212" + this.Lang] = param;
                param = context.Request.Form["PersonPageGenerates"];
                if(param != null)
                    dic["P1999_10_351"] = param;
                param = context.Request.Form["PersonPageTemplates"];
                if(param != null)
                    dic["P1999_10_352"] = param;
                param = context.Request.Form["PersonPageIDs"];
                if(param != null)
                    dic["P1999_10_353"] = param;
                param = context.Request.Form["PersonPageExtensions"];
                if(param != null)
                    dic["P1999_10_354"] = param;
                param = context.Request.Form["TagNames"];
                if(param != null)
                    dic["P1999_10_208" + this.Lang] = param;
                param = context.Request.Form["TagPageGenerates"];
                if(param != null)
                    dic["P1999_10_355"] = param;
                param = context.Request.Form["TagPageTemplates"];
                if(param != null)
                    dic["P1999_10_356"] = param;
                param = context.Request.Form["TagPageIDs"];
                if(param != null)
                    dic["P1999_10_357"] = param;
                param = context.Request.Form["TagPageExtensions"];
                if(param != null)
                    dic["P1999_10_358"] = param;
                // PageID is the key Add tests before calling SmartUpdate, so leaving it out of the
                // post skips the page refresh for the new record altogether.
                param = context.Request.Form["PageGenerate"];
                if(param != null)
                    dic["P1999_10_329"] = param;
                param = context.Request.Form["PageTemplate"];
                if(param != null)
                    dic["P1999_10_330"] = param;
                param = context.Request.Form["PageID"];
                if(param != null)
                    dic["P1999_10_331"] = param;
                param = context.Request.Form["PageExtension"];
                if(param != null)
                    dic["P1999_10_332"] = param;
                param = context.Request.Form["PageUrl"];
                if(param != null)
                    dic["P1999_10_333"] = param;
                // CreateTime is optional: absent or empty means Add stamps DateTime.Now, otherwise
                // Convert.ToDateTime parses the text with the current culture.
                param = context.Request.Form["CreateTime"];
                if(param != null)
                    dic["P1999_10_180"] = param;
                // The new record's Guid becomes the service result.
                result = this.Add(dic);
                #endregion
            }
            else if(operation == "Modify")
            {
                #region 修改记录
                //取出记录标识
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                //定义数据字典
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // The field mapping repeats Add's, but a missing ID query value yields id 0
                // because Convert.ToInt32 returns 0 for null; only posted fields end up in the
                // dictionary, so unposted columns keep their stored values.
                string param;
                param = context.Request.Form["Name"];
                if(param != null)
                    dic["P1999_10_174" + this.Lang] = param;
                param = context.Request.Form["Style"];
                if(param != null)
                    dic["P1999_10_334"] = param;
                param = context.Request.Form["CategoryID"];
                if(param != null)
                    dic["P1999_10_173"] = param;
                param = context.Request.Form["CategoryName"];
                if(param != null)
                    dic["P1999_10_202" + this.Lang] = param;
                param = context.Request.Form["CategoryPageGenerate"];
                if(param != null)
                    dic["P1999_10_335"] = param;
                param = context.Request.Form["CategoryPageTemplate"];
                if(param != null)
                    dic["P1999_10_336"] = param;
                param = context.Request.Form["CategoryPageID"];
                if(param != null)
                    dic["P1999_10_337"] = param;
                param = context.Request.Form["CategoryPageExtension"];
                if(param != null)
                    dic["P1999_10_338"] = param;
                param = context.Request.Form["RegionID"];
                if(param != null)
                    dic["P1999_10_175"] = param;
                param = context.Request.Form["RegionName"];
                if(param != null)
                    dic["P1999_10_204" + this.Lang] = param;
                param = context.Request.Form["RegionPageGenerate"];
                if(param != null)
                    dic["P1999_10_339"] = param;
                param = context.Request.Form["RegionPageTemplate"];
                if(param != null)
                    dic["P1999_10_340"] = param;
                param = context.Request.Form["RegionPageID"];
                if(param != null)
                    dic["P1999_10_341"] = param;
                param = context.Request.Form["RegionPageExtension"];
                if(param != null)
                    dic["P1999_10_342"] = param;
                param = context.Request.Form["LanguageID"];
                if(param != null)
                    dic["P1999_10_176"] = param;
                param = context.Request.Form["LanguageName"];
                if(param != null)
                    dic["P1999_10_206" + this.Lang] = param;
                param = context.Request.Form["LanguagePageGenerate"];
                if(param != null)
                    dic["P1999_10_343"] = param;
                param = context.Request.Form["LanguagePageTemplate"];
                if(param != null)
                    dic["P1999_10_344"] = param;
                param = context.Request.Form["LanguagePageID"];
                if(param != null)
                    dic["P1999_10_345"] = param;
                param = context.Request.Form["LanguagePageExtension"];
                if(param != null)
                    dic["P1999_10_346"] = param;
                param = context.Request.Form["URL"];
                if(param != null)
                    dic["P1999_10_178"] = param;
                param = context.Request.Form["Download"];
                if(param != null)
                    dic["P1999_10_179"] = param;
                param = context.Request.Form["NeedPack"];
                if(param != null)
                    dic["P1999_10_184"] = param;
                param = context.Request.Form["PlayerID"];
                if(param != null)
                    dic["P1999_10_177"] = param;
                param = context.Request.Form["Lyric"];
                if(param != null)
                    dic["P1999_10_216"] = param;
                param = context.Request.Form["Title"];
                if(param != null)
                    dic["P1999_10_215"] = param;
                param = context.Request.Form["MetaKeywords"];
                if(param != null)
                    dic["P1999_10_192" + this.Lang] = param;
                param = context.Request.Form["MetaDescription"];
                if(param != null)
                    dic["P1999_10_193" + this.Lang] = param;
                param = context.Request.Form["HitCount"];
                if(param != null)
                    dic["P1999_10_186"] = param;
                param = context.Request.Form["Up"];
                if(param != null)
                    dic["P1999_10_189"] = param;
                param = context.Request.Form["Down"];
                if(param != null)
                    dic["P1999_10_190"] = param;
                param = context.Request.Form["Error"];
                if(param != null)
                    dic["P1999_10_191"] = param;
                param = context.Request.Form["IsRecommended"];
                if(param != null)
                    dic["P1999_10_197"] = param;
                param = context.Request.Form["IsHeld"];
                if(param != null)
                    dic["P1999_10_198"] = param;
                param = context.Request.Form["IsChecked"];
                if(param != null)
                    dic["P1999_10_194"] = param;
                param = context.Request.Form["IsDeleted"];
                if(param != null)
                    dic["P1999_10_195"] = param;
                param = context.Request.Form["AlbumNames"];
                if(param != null)
                    dic["P1999_10_214" + this.Lang] = param;
                param = context.Request.Form["AlbumPageGenerates"];
                if(param != null)
                    dic["P1999_10_347"] = param;
                param = context.Request.Form["AlbumPageTemplates"];
                if(param != null)
                    dic["P1999_10_348"] = param;
                param = context.Request.Form["AlbumPageIDs"];
                if(param != null)
                    dic["P1999_10_349"] = param;
                param = context.Request.Form["AlbumPageExtensions"];
                if(param != null)
                    dic["P1999_10_350"] = param;
                param = context.Request.Form["PersonNames"];
                if(param != null)
                    dic["P1999_10_212" + this.Lang] = param;
                param = context.Request.Form["PersonPageGenerates"];
                if(param != null)
                    dic["P1999_10_351"] = param;
                param = context.Request.Form["PersonPageTemplates"];
                if(param != null)
                    dic["P1999_10_352"] = param;
                param = context.Request.Form["PersonPageIDs"];
                if(param != null)
                    dic["P1999_10_353"] = param;
                param = context.Request.Form["PersonPageExtensions"];
                if(param != null)
                    dic["P1999_10_354"] = param;
                param = context.Request.Form["TagNames"];
                if(param != null)
                    dic["P1999_10_208" + this.Lang] = param;
                param = context.Request.Form["TagPageGenerates"];
                if(param != null)
                    dic["P1999_10_355"] = param;
                param = context.Request.Form["TagPageTemplates"];
                if(param != null)
                    dic["P1999_10_356"] = param;
                param = context.Request.Form["TagPageIDs"];
                if(param != null)
                    dic["P1999_10_357"] = param;
                param = context.Request.Form["TagPageExtensions"];
                if(param != null)
                    dic["P1999_10_358"] = param;
                param = context.Request.Form["PageGenerate"];
                if(param != null)
                    dic["P1999_10_329"] = param;
                param = context.Request.Form["PageTemplate"];
                if(param != null)
                    dic["P1999_10_330"] = param;
                param = context.Request.Form["PageID"];
                if(param != null)
                    dic["P1999_10_331"] = param;
                param = context.Request.Form["PageExtension"];
                if(param != null)
                    dic["P1999_10_332"] = param;
                param = context.Request.Form["PageUrl"];
                if(param != null)
                    dic["P1999_10_333"] = param;
                // UpdateTime takes CreateTime's place in this branch; Modify converts it only when
                // posted and, unlike Add, does not stamp the current time itself.
                param = context.Request.Form["UpdateTime"];
                if(param != null)
                    dic["P1999_10_181"] = param;
                // Modify returns nothing, so result stays null for this operation.
                this.Modify(id,dic);
                #endregion
            }
            else if(operation == "Delete")
            {
                #region 删除记录
                // ID holds one or more inner IDs separated by '|': "3|7|" deletes 3, then 7, and
                // skips the empty entry after the last bar. A missing ID throws
                // NullReferenceException at Split. A non-numeric entry throws FormatException
                // after the entries before it have already been deleted, since each ID is handled
                // by its own call.
                string str = context.Request.QueryString["ID"];
                foreach (string id in str.Split('|')){
                    if (!string.IsNullOrEmpty(id))
                        this.Delete(Convert.ToInt32(id));
                }
                #endregion
            }
            else if(operation == "Recycle")
            {
                #region 回收记录
                // Same '|'-list handling as Delete; Recycle sets the key the IsDeleted field maps
                // to true and keeps the row.
                string str = context.Request.QueryString["ID"];
                foreach (string id in str.Split('|')){
                    if (!string.IsNullOrEmpty(id))
                        this.Recycle(Convert.ToInt32(id));
                }
                #endregion
            }
            else if(operation == "Recover")
            {
                #region 恢复记录
                // Recover writes false to the same IsDeleted key, undoing Recycle for each listed
                // ID.
                string str = context.Request.QueryString["ID"];
                foreach (string id in str.Split('|')){
                    if (!string.IsNullOrEmpty(id))
                        this.Recover(Convert.ToInt32(id));
                }
                #endregion
            }
            else if(operation == "Check")
            {
                #region 审核记录
                // Check sets the key the IsChecked field maps to, one listed ID at a time.
                string str = context.Request.QueryString["ID"];
                foreach (string id in str.Split('|')){
                    if (!string.IsNullOrEmpty(id))
                        this.Check(Convert.ToInt32(id));
                }
                #endregion
            }
            else if(operation == "UnCheck")
            {
                #region 取消审核记录
                // UnCheck clears that IsChecked key for each listed ID.
                string str = context.Request.QueryString["ID"];
                foreach (string id in str.Split('|')){
                    if (!string.IsNullOrEmpty(id))
                        this.UnCheck(Convert.ToInt32(id));
                }
                #endregion
            }
            else if(operation == "Recommend")
            {
                #region 推荐记录
                // Recommend sets the key the IsRecommended field maps to for each listed ID.
                string str = context.Request.QueryString["ID"];
                foreach (string id in str.Split('|')){
                    if (!string.IsNullOrEmpty(id))
                        this.Recommend(Convert.ToInt32(id));
                }
                #endregion
            }
            else if(operation == "UnRecommend")
            {
                #region 取消推荐记录
                // UnRecommend clears the IsRecommended key for each listed ID.
                string str = context.Request.QueryString["ID"];
                foreach (string id in str.Split('|')){
                    if (!string.IsNullOrEmpty(id))
                        this.UnRecommend(Convert.ToInt32(id));
                }
                #endregion
            }
            else if(operation == "Hold")
            {
                #region 固顶记录
                // Hold sets the key the IsHeld field maps to for each listed ID.
                string str = context.Request.QueryString["ID"];
                foreach (string id in str.Split('|')){
                    if (!string.IsNullOrEmpty(id))
                        this.Hold(Convert.ToInt32(id));
                }
                #endregion
            }
            else if(operation == "UnHold")
            {
                #region 取消固顶记录
                // UnHold clears the IsHeld key for each listed ID.
                string str = context.Request.QueryString["ID"];
                foreach (string id in str.Split('|')){
                    if (!string.IsNullOrEmpty(id))
                        this.UnHold(Convert.ToInt32(id));
                }
                #endregion
            }
            else if(operation == "MoveRecommend")
            {
                #region 移动推荐记录
                // From and To are inner IDs; a missing value becomes 0 through Convert.ToInt32
                // rather than failing. Only the From record is refreshed by SmartUpdate
                // afterwards.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveRecommend(from,to);
                #endregion
            }
            else if(operation == "MoveHold")
            {
                #region 移动固顶记录
                // Same From/To parsing as MoveRecommend, applied to the held ordering.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveHold(from,to);
                #endregion
            }
            else if(operation == "List")
            {
                #region 查询记录
                // Page and PageSize stay -1 when not posted; Condition and Sort are passed to the
                // data layer unchanged, as null when absent.
                string param = null;
                int page = -1;
                param = context.Request.QueryString["Page"];
                if(param != null)
                    page = Convert.ToInt32(param);
                int pageSize = -1;
                param = context.Request.QueryString["PageSize"];
                if(param != null)
                    pageSize = Convert.ToInt32(param);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = this.List(page,pageSize,condition,sort);
                #endregion
            }
            else if(operation == "IncrementHitCount")
            {
                #region 递增点击次数
                // Counter operations take a single ID with the same missing-means-0 parsing, and
                // none of them calls ValidateRight.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementHitCount(id);
                #endregion
            }
            else if(operation == "IncrementUp")
            {
                #region 递增赞同数
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementUp(id);
                #endregion
            }
            else if(operation == "IncrementDown")
            {
                #region 递增反对数
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementDown(id);
                #endregion
            }
            else if(operation == "IncrementError")
            {
                #region 递增报错数
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementError(id);
                #endregion
            }
            else if(operation == "GetHitCount")
            {
                #region 获取点击次数
                // Each Get* counter returns the data layer's int as the service result.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = this.GetHitCount(id);
                #endregion
            }
            else if(operation == "GetUp")
            {
                #region 获取赞同数
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = this.GetUp(id);
                #endregion
            }
            else if(operation == "GetDown")
            {
                #region 获取反对数
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = this.GetDown(id);
                #endregion
            }
            else if(operation == "GetError")
            {
                #region 获取报错数
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = this.GetError(id);
                #endregion
            }
            else if (operation == "Replace")
            {
                #region 替换记录
                // Replace reads its three values from the posted form, not the query string, and
                // passes them on without checks here.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];
                this.Replace(property,from,to);
                #endregion
            }
            else if (operation == "CreateAllPackFile")
            {
                #region 生成所有数据包文件
                // Runs the cache-folder deletion; nothing is returned.
                CreateAllPackFile();
                #endregion
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                #region 根据Guid获取内部ID
                // ID must be Guid text here: a missing value throws ArgumentNullException and
                // malformed text throws FormatException.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(guid);
                #endregion
            }
            else
            {
                // Reached for a missing or unrecognised Operation; the message is a fixed key
                // string, not a readable sentence.
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// CKFinder方式服务
        /// </summary>
        /// <param name="fieldName">客户端文件域名</param>
        /// <param name="uploadFile">上传文件的绝对路径（使用“\\”分隔目录）</param>
        /// <param name="isLast">是否是最后一个文件</param>
        public override void NortefenUpload(string fieldName,ref string uploadFile,bool isLast)
        {
            // The override receives no context parameter, so Operation is read from
            // HttpContext.Current.
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadForPlay")
            {
                // uploadFile goes by ref so the path the upload method chooses replaces the
                // caller's value.
                this.UploadForPlay(fieldName, ref uploadFile, isLast);
                return;
            }
            else if (operation == "UploadForDownload")
            {
                this.UploadForDownload(fieldName, ref uploadFile, isLast);
                return;
            }
            // Any other Operation, including none, throws the same fixed message as
            // ExecuteService.
            throw new Exception("lang_header_param");
        }

        /// <summary>
        /// 智能升级方法
        /// </summary>
        /// <param name="id">内部ID或Guid</param>
        /// <param name="justObject">只是单个对象</param>
        private void SmartUpdate(object id, bool justObject)
        {
            //不检查权限
            this.Dal.CheckRight = false;
            //内部ID和GUID
            Dictionary<string, object> temp = this.Dal.Get(id);
            //执行升级
            base.SmartUpdate("Music", temp["P1999_10_331"], temp["P1999_10_332"], temp["P1999_10_329"], temp["P1999_10_330"], justObject);
            // The record has just been read back with the data layer's own permission check
            // switched off, and its own page was passed first, using the values the PageID,
            // PageExtension, PageGenerate and PageTemplate fields map to. justObject true stops
            // there; every caller in this class passes false, so the sections below always run.
            if (!justObject)
            {
                // Add and Modify store an empty CategoryPageID as DBNull, so Convert.IsDBNull is
                // the test that skips the whole category section.
                if (!Convert.IsDBNull(temp["P1999_10_337"]))
                {
                    // The category page is refreshed from the copies of its settings kept on this
                    // music record (the CategoryPage* fields), not from the category object.
                    base.SmartUpdate("MusicCategory", temp["P1999_10_337"], temp["P1999_10_338"], temp["P1999_10_335"], temp["P1999_10_336"], false);
                    // A MusicCategory object is created through the Manager without permission
                    // checks and disposed by the using block once the ancestor walk ends.
                    using (IMusicCategory bll = (IMusicCategory)this.Manager.CreateObject("MusicCategory", this.InstanceID, this.Lang, false))
                    {
                        // The walk starts from the category object fetched with this record's
                        // CategoryPageID value.
                        Dictionary<string, object> parent = bll.Get(temp["P1999_10_337"]);
                        // Walks up through P1999_9_135 until a record whose value equals
                        // Guid.Empty, refreshing each ancestor from its own stored settings.
                        // Example: C has parent B, B has parent A, A holds Guid.Empty: C was
                        // refreshed at the call above from the music's copies, then the loop
                        // refreshes B and A and stops. A DBNull value does not equal Guid.Empty,
                        // so it does not end the walk.
                        while (!Guid.Empty.Equals(parent["P1999_9_135"]))
                        {
                            parent = bll.Get(parent["P1999_9_135"]);
                            base.SmartUpdate("MusicCategory", parent["P1999_9_402"], parent["P1999_9_403"], parent["P1999_9_400"], parent["P1999_9_401"], false);
                        }
                    }
                }
                // Region follows the category pattern: skipped when RegionPageID is DBNull,
                // otherwise refreshed from the music record's RegionPage* copies.
                if (!Convert.IsDBNull(temp["P1999_10_341"]))
                {
                    base.SmartUpdate("Region", temp["P1999_10_341"], temp["P1999_10_342"], temp["P1999_10_339"], temp["P1999_10_340"], false);
                    // A Region object is created without permission checks for the ancestor walk
                    // and disposed afterwards.
                    using (IRegion bll = (IRegion)this.Manager.CreateObject("Region", this.InstanceID, this.Lang, false))
                    {
                        Dictionary<string, object> parent = bll.Get(temp["P1999_10_341"]);
                        // Region ancestors are linked through P1999_2_16 and end at Guid.Empty;
                        // each ancestor is refreshed from its own four page keys.
                        while (!Guid.Empty.Equals(parent["P1999_2_16"]))
                        {
                            parent = bll.Get(parent["P1999_2_16"]);
                            base.SmartUpdate("Region", parent["P1999_2_428"], parent["P1999_2_429"], parent["P1999_2_426"], parent["P1999_2_427"], false);
                        }
                    }
                }
                // Language has no parent chain, so only its single page is refreshed, from the
                // LanguagePage* copies.
                if (!Convert.IsDBNull(temp["P1999_10_345"]))
                {
                    base.SmartUpdate("Language", temp["P1999_10_345"], temp["P1999_10_346"], temp["P1999_10_343"], temp["P1999_10_344"], false);
                }
                // ToString turns a DBNull album ID list into "", so a record without album links
                // skips this section.
                if (temp["P1999_10_349"].ToString().Length > 0)
                {
                    // The four lists are split on '|' and read in parallel by index; their order
                    // comes straight from the posted AlbumPage* fields.
                    string[] ids = temp["P1999_10_349"].ToString().Split('|');
                    string[] filenames = temp["P1999_10_350"].ToString().Split('|');
                    string[] PageGenerates = temp["P1999_10_347"].ToString().Split('|');
                    string[] PageTemplates = temp["P1999_10_348"].ToString().Split('|');
                    // Example: IDs "a1||b2" gives three entries; i = 1 is empty and skipped; i = 2
                    // reads index 2 of the other three lists, which throws
                    // IndexOutOfRangeException if any of them has fewer entries.
                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (ids[i] == "") continue;
                        // Each album page is passed with its own file name, generation mode and
                        // template, taken from the same position in the lists.
                        base.SmartUpdate("Album", ids[i], filenames[i], PageGenerates[i], PageTemplates[i], false);
                    }
                }
                // Person links use the same parallel-list scheme with the PersonPage* keys; an
                // empty or DBNull ID list skips it.
                if (temp["P1999_10_353"].ToString().Length > 0)
                {
                    string[] ids = temp["P1999_10_353"].ToString().Split('|');
                    string[] filenames = temp["P1999_10_354"].ToString().Split('|');
                    string[] PageGenerates = temp["P1999_10_351"].ToString().Split('|');
                    string[] PageTemplates = temp["P1999_10_352"].ToString().Split('|');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        // Empty entries from doubled or trailing bars are skipped here as well.
                        if (ids[i] == "") continue;
                        base.SmartUpdate("Person", ids[i], filenames[i], PageGenerates[i], PageTemplates[i], false);
                    }
                }
                // Tag links follow the same scheme with the TagPage* keys.
                if (temp["P1999_10_357"].ToString().Length > 0)
                {
                    string[] ids = temp["P1999_10_357"].ToString().Split('|');
                    string[] filenames = temp["P1999_10_358"].ToString().Split('|');
                    string[] PageGenerates = temp["P1999_10_355"].ToString().Split('|');
                    string[] PageTemplates = temp["P1999_10_356"].ToString().Split('|');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        // An empty tag ID, e.g. from a trailing '|', is skipped without touching
                        // the other lists.
                        if (ids[i] == "") continue;
                        base.SmartUpdate("Tag", ids[i], filenames[i], PageGenerates[i], PageTemplates[i], false);
                    }
                }
            }
            // The base overload is called once more with every argument null after all the page
            // calls above; it is reached whatever justObject is.
            base.SmartUpdate(null, null, null, null, null,null);
        }

        /// <summary>
        /// 根据Guid获取内部ID
        /// </summary>
        /// <param name="guid">Guid</param>
        /// <returns>内部ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Direct pass-through with no rights check; Add uses it to find the inner ID of the
            // row it has just inserted.
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 根据内部ID获取Guid
        /// </summary>
        /// <param name="id">内部ID</param>
        /// <returns>Guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // Direct pass-through; the permission checks throughout this class use it to turn an
            // inner ID into the Guid that ValidateRight takes.
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获取一条记录
        /// </summary>
        /// <param name="id">记录的标识</param>
        /// <returns>数据字典</returns>
        public Dictionary<string, object> Get(object id)
        {
            //验证权限
            if (this.CheckRight)
            {
                // The Guid is looked up only for ValidateRight, costing one extra data call when
                // CheckRight is on.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }
            // The record dictionary is read before the pack-file check below and returned as read.
            Dictionary<string, object> dic = this.Dal.Get(id);
            //如果生成P2P数据包文件
            if (Convert.ToBoolean(dic["P1999_10_184"]) && dic["P1999_10_185"].ToString().StartsWith("/") && !File.Exists(this.Manager.MapPath(dic["P1999_10_185"].ToString())))
            {
                // Runs when NeedPack is true, the stored pack path is rooted with '/', and no file
                // exists at its mapped location, for instance after CreateAllPackFile removed the
                // folder. The inner ID, name, URL and player are unboxed with (int) and (Guid)
                // casts, so the record must hold exactly those types.
                string file = this.CreatePackFile((int)dic["P1999_10_172"], dic["P1999_10_174"].ToString(), dic["P1999_10_178"].ToString(), (Guid)dic["P1999_10_177"]);
                // CreatePackFile returns null for an unknown player or one without extension or
                // template; nothing is written back then.
                if (file != null)
                {
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    // The new path is written under the Lang-suffixed key; the dictionary returned
                    // below was read before this write and still holds the earlier value.
                    changes["P1999_10_185" + this.Lang] = file;
                    this.Dal.Modify((int)dic["P1999_10_172"], changes);
                }
            }
            return dic;
        }

        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="item">数据字典</param>
        public Guid Add(Dictionary<string, object> item)
        {
            //执行授权验证
            if (this.CheckRight)
            {
                // Rights are checked against Guid.Empty because the record does not exist yet.
                this.ValidateRight("Add", Guid.Empty);
            }
            // Record Guid: generated when absent or empty, parsed when given as text, kept when
            // already a Guid. It is what Add returns, so a caller can fix the Guid in advance.
            if (!item.ContainsKey("P1999_10_171") || item["P1999_10_171"].ToString() == string.Empty)
                item["P1999_10_171"] = Guid.NewGuid();
            else if (!(item["P1999_10_171"] is Guid))
                item["P1999_10_171"] = new Guid(item["P1999_10_171"].ToString());
            // Text keys use a (string) cast, so the value must be a string or null; null or ""
            // becomes DBNull, so the data layer gets DBNull instead of an empty string. Any other
            // type throws InvalidCastException.
            if (item.ContainsKey("P1999_10_334"))//曲目风格
            {
                string value = (string)item["P1999_10_334"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_334"] = DBNull.Value;
            }
            // Guid keys (CategoryID, RegionID, LanguageID, PlayerID): empty text or Guid.Empty's
            // text becomes DBNull; anything else must parse as a Guid or FormatException is
            // thrown. A null value would fail at ToString, but ExecuteService never stores nulls.
            if (item.ContainsKey("P1999_10_173"))//曲目分类标识
            {
                string value = item["P1999_10_173"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                    item["P1999_10_173"] = DBNull.Value;
                else
                    item["P1999_10_173"] = new Guid(value);
            }
            // Lang-suffixed keys are tested with the current Lang, so a key built with another
            // language's suffix passes through without normalisation.
            if (item.ContainsKey("P1999_10_202" + this.Lang))//曲目分类名称
            {
                string value = (string)item["P1999_10_202" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_202" + this.Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_335"))//曲目分类页面生成方式
            {
                string value = (string)item["P1999_10_335"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_335"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_336"))//曲目分类页面模板
            {
                string value = (string)item["P1999_10_336"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_336"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_337"))//曲目分类页面标识
            {
                string value = (string)item["P1999_10_337"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_337"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_338"))//曲目分类页面文件名
            {
                string value = (string)item["P1999_10_338"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_338"] = DBNull.Value;
            }
            // RegionID gets the same Guid handling as CategoryID, so a cleared region is stored as
            // DBNull rather than Guid.Empty.
            if (item.ContainsKey("P1999_10_175"))//曲目地区标识
            {
                string value = item["P1999_10_175"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                    item["P1999_10_175"] = DBNull.Value;
                else
                    item["P1999_10_175"] = new Guid(value);
            }
            if (item.ContainsKey("P1999_10_204" + this.Lang))//曲目地区名称
            {
                string value = (string)item["P1999_10_204" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_204" + this.Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_339"))//曲目地区页面生成方式
            {
                string value = (string)item["P1999_10_339"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_339"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_340"))//曲目地区页面模板
            {
                string value = (string)item["P1999_10_340"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_340"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_341"))//曲目地区页面标识
            {
                string value = (string)item["P1999_10_341"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_341"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_342"))//曲目地区页面文件名
            {
                string value = (string)item["P1999_10_342"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_342"] = DBNull.Value;
            }
            // LanguageID follows the same empty-or-Guid.Empty-to-DBNull rule.
            if (item.ContainsKey("P1999_10_176"))//曲目语言标识
            {
                string value = item["P1999_10_176"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                    item["P1999_10_176"] = DBNull.Value;
                else
                    item["P1999_10_176"] = new Guid(value);
            }
            if (item.ContainsKey("P1999_10_206" + this.Lang))//曲目语言名称
            {
                string value = (string)item["P1999_10_206" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_206" + this.Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_343"))//曲目语言页面生成方式
            {
                string value = (string)item["P1999_10_343"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_343"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_344"))//曲目语言页面模板
            {
                string value = (string)item["P1999_10_344"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_344"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_345"))//曲目语言页面标识
            {
                string value = (string)item["P1999_10_345"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_345"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_346"))//曲目语言页面文件名
            {
                string value = (string)item["P1999_10_346"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_346"] = DBNull.Value;
            }
            // PlayerID ends up as a boxed Guid or DBNull; the pack step below unboxes it, so with
            // NeedPack true it must hold a real Guid.
            if (item.ContainsKey("P1999_10_177"))//曲目播放器标识
            {
                string value = item["P1999_10_177"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                    item["P1999_10_177"] = DBNull.Value;
                else
                    item["P1999_10_177"] = new Guid(value);
            }
            if (item.ContainsKey("P1999_10_216"))//歌词
            {
                string value = (string)item["P1999_10_216"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_216"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_215"))//标题
            {
                string value = (string)item["P1999_10_215"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_215"] = DBNull.Value;
            }
            // An empty URL becomes DBNull; the pack step later reads it with ToString, which
            // yields "" for DBNull.
            if (item.ContainsKey("P1999_10_178"))//URL
            {
                string value = (string)item["P1999_10_178"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_178"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_179"))//下载地址
            {
                string value = (string)item["P1999_10_179"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_179"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_192" + this.Lang))//META关键字
            {
                string value = (string)item["P1999_10_192" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_192" + this.Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_193" + this.Lang))//META描述
            {
                string value = (string)item["P1999_10_193" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_193" + this.Lang] = DBNull.Value;
            }
            // An empty album name list becomes DBNull, which SmartUpdate's ToString reads as ""
            // and therefore skips.
            if (item.ContainsKey("P1999_10_214" + this.Lang))//曲目相册名称列表
            {
                string value = (string)item["P1999_10_214" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_214" + this.Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_347"))//生成方式列表
            {
                string value = (string)item["P1999_10_347"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_347"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_348"))//使用模板列表
            {
                string value = (string)item["P1999_10_348"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_348"] = DBNull.Value;
            }
            // Emptying the album ID list is what makes SmartUpdate skip all album pages for this
            // record.
            if (item.ContainsKey("P1999_10_349"))//内容页标识列表
            {
                string value = (string)item["P1999_10_349"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_349"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_350"))//文件名列表
            {
                string value = (string)item["P1999_10_350"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_350"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_212" + this.Lang))//曲目人物名称列表
            {
                string value = (string)item["P1999_10_212" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_212" + this.Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_351"))//生成方式列表
            {
                string value = (string)item["P1999_10_351"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_351"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_352"))//使用模板列表
            {
                string value = (string)item["P1999_10_352"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_352"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_353"))//内容页标识列表
            {
                string value = (string)item["P1999_10_353"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_353"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_354"))//文件名列表
            {
                string value = (string)item["P1999_10_354"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_354"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_208" + this.Lang))//曲目Tag名称列表
            {
                string value = (string)item["P1999_10_208" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_208" + this.Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_355"))//生成方式列表
            {
                string value = (string)item["P1999_10_355"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_355"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_356"))//使用模板列表
            {
                string value = (string)item["P1999_10_356"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_356"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_357"))//内容页标识列表
            {
                string value = (string)item["P1999_10_357"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_357"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_358"))//文件名列表
            {
                string value = (string)item["P1999_10_358"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_358"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_329"))//曲目详细页生成方式
            {
                string value = (string)item["P1999_10_329"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_329"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_330"))//曲目详细页模板
            {
                string value = (string)item["P1999_10_330"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_330"] = DBNull.Value;
            }
            // An empty PageID becomes DBNull but the key stays in the dictionary, so the
            // SmartUpdate call at the end still runs.
            if (item.ContainsKey("P1999_10_331"))//曲目详细页标识
            {
                string value = (string)item["P1999_10_331"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_331"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_332"))//曲目详细页文件名
            {
                string value = (string)item["P1999_10_332"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_332"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_10_333"))//曲目详细页URL
            {
                string value = (string)item["P1999_10_333"];
                if(string.IsNullOrEmpty(value))
                    item["P1999_10_333"] = DBNull.Value;
            }
            // When Manager.User returns a dictionary, its Name and ID are recorded as the creator;
            // ID must parse as a Guid. With no user these keys are left out.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                item["P1999_10_209"] = user["Name"];
                item["P1999_10_182"] = new Guid(user["ID"]);
            }
            // A posted CreateTime is kept after conversion; otherwise the current local time is
            // used.
            if (item.ContainsKey("P1999_10_180") && item["P1999_10_180"].ToString() != string.Empty)
            {
                item["P1999_10_180"] = Convert.ToDateTime(item["P1999_10_180"]);
            }
            else
            {
                item["P1999_10_180"] = DateTime.Now;
            }
            // UpdateTime is always the current time on Add; no posted value is read for it here.
            item["P1999_10_181"] = DateTime.Now;
            // The row is inserted before the pack step because CreatePackFile needs the inner ID,
            // which GetInnerIDFromGuid can find only once the row exists.
            this.Dal.Add(item);
            // id stays 0 unless the pack branch runs; nothing after it reads the value.
            int id = 0;
            //如果生成P2P数据包文件
            if (item.ContainsKey("P1999_10_184") && Convert.ToBoolean(item["P1999_10_184"]) && item.ContainsKey("P1999_10_177"))
            {
                // Pack step: NeedPack must convert to true and the PlayerID key must be present;
                // with PlayerID normalised to DBNull the (Guid) cast below throws
                // InvalidCastException. Name and URL fall back to "" when absent.
                string name = string.Empty;
                if(item.ContainsKey("P1999_10_174" + this.Lang))
                    name = item["P1999_10_174" + this.Lang].ToString();
                string url = string.Empty;
                if (item.ContainsKey("P1999_10_178"))
                    url = item["P1999_10_178"].ToString();
                // The inner ID is looked up through the Guid that Add generated or parsed above.
                id = this.GetInnerIDFromGuid((Guid)item["P1999_10_171"]);
                string file = this.CreatePackFile(id, name, url, (Guid)item["P1999_10_177"]);
                if (file != null)
                {
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    // The path needs a second write because the row was inserted before the file
                    // existed.
                    changes["P1999_10_185" + this.Lang] = file;
                    this.Dal.Modify(id, changes);
                }
            }
            //如果进行智能升级
            if (item.ContainsKey("P1999_10_331"))
            {
                // Only runs when PageID was supplied; SmartUpdate receives the Guid here, whereas
                // every other caller passes an int inner ID to the same Dal.Get.
                this.SmartUpdate(item["P1999_10_171"], false);
            }
            return (Guid)item["P1999_10_171"];
        }

        /// <summary>
        /// 修改记录
        /// </summary>
        /// <param name="id">记录标识</param>
        /// <param name="changes">数据字典</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            //验证权限
            if (this.CheckRight)
            {
                // The inner ID is resolved to a Guid only for the rights check.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
            }
            // Normalisation repeats Add's rules key for key, so a new column needs the same
            // handling in both methods.
            if (changes.ContainsKey("P1999_10_334"))//曲目风格
            {
                string value = (string)changes["P1999_10_334"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_334"] = DBNull.Value;
            }
            // CategoryID: empty or Guid.Empty's text becomes DBNull, anything else is parsed, and
            // a bad string throws before anything is written.
            if (changes.ContainsKey("P1999_10_173"))//曲目分类标识
            {
                string value = changes["P1999_10_173"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                    changes["P1999_10_173"] = DBNull.Value;
                else
                    changes["P1999_10_173"] = new Guid(value);
            }
            if (changes.ContainsKey("P1999_10_202" + this.Lang))//曲目分类名称
            {
                string value = (string)changes["P1999_10_202" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_202" + this.Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_335"))//曲目分类页面生成方式
            {
                string value = (string)changes["P1999_10_335"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_335"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_336"))//曲目分类页面模板
            {
                string value = (string)changes["P1999_10_336"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_336"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_337"))//曲目分类页面标识
            {
                string value = (string)changes["P1999_10_337"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_337"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_338"))//曲目分类页面文件名
            {
                string value = (string)changes["P1999_10_338"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_338"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_175"))//曲目地区标识
            {
                string value = changes["P1999_10_175"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                    changes["P1999_10_175"] = DBNull.Value;
                else
                    changes["P1999_10_175"] = new Guid(value);
            }
            if (changes.ContainsKey("P1999_10_204" + this.Lang))//曲目地区名称
            {
                string value = (string)changes["P1999_10_204" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_204" + this.Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_339"))//曲目地区页面生成方式
            {
                string value = (string)changes["P1999_10_339"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_339"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_340"))//曲目地区页面模板
            {
                string value = (string)changes["P1999_10_340"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_340"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_341"))//曲目地区页面标识
            {
                string value = (string)changes["P1999_10_341"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_341"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_342"))//曲目地区页面文件名
            {
                string value = (string)changes["P1999_10_342"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_342"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_176"))//曲目语言标识
            {
                string value = changes["P1999_10_176"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                    changes["P1999_10_176"] = DBNull.Value;
                else
                    changes["P1999_10_176"] = new Guid(value);
            }
            if (changes.ContainsKey("P1999_10_206" + this.Lang))//曲目语言名称
            {
                string value = (string)changes["P1999_10_206" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_206" + this.Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_343"))//曲目语言页面生成方式
            {
                string value = (string)changes["P1999_10_343"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_343"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_344"))//曲目语言页面模板
            {
                string value = (string)changes["P1999_10_344"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_344"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_345"))//曲目语言页面标识
            {
                string value = (string)changes["P1999_10_345"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_345"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_346"))//曲目语言页面文件名
            {
                string value = (string)changes["P1999_10_346"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_346"] = DBNull.Value;
            }
            // PlayerID becomes a Guid or DBNull; the pack branch below unboxes it as a Guid.
            if (changes.ContainsKey("P1999_10_177"))//曲目播放器标识
            {
                string value = changes["P1999_10_177"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                    changes["P1999_10_177"] = DBNull.Value;
                else
                    changes["P1999_10_177"] = new Guid(value);
            }
            if (changes.ContainsKey("P1999_10_216"))//歌词
            {
                string value = (string)changes["P1999_10_216"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_216"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_215"))//标题
            {
                string value = (string)changes["P1999_10_215"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_215"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_178"))//URL
            {
                string value = (string)changes["P1999_10_178"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_178"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_179"))//下载地址
            {
                string value = (string)changes["P1999_10_179"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_179"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_192" + this.Lang))//META关键字
            {
                string value = (string)changes["P1999_10_192" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_192" + this.Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_193" + this.Lang))//META描述
            {
                string value = (string)changes["P1999_10_193" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_193" + this.Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_214" + this.Lang))//曲目相册名称列表
            {
                string value = (string)changes["P1999_10_214" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_214" + this.Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_347"))//生成方式列表
            {
                string value = (string)changes["P1999_10_347"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_347"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_348"))//使用模板列表
            {
                string value = (string)changes["P1999_10_348"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_348"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_349"))//内容页标识列表
            {
                string value = (string)changes["P1999_10_349"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_349"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_350"))//文件名列表
            {
                string value = (string)changes["P1999_10_350"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_350"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_212" + this.Lang))//曲目人物名称列表
            {
                string value = (string)changes["P1999_10_212" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_212" + this.Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_351"))//生成方式列表
            {
                string value = (string)changes["P1999_10_351"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_351"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_352"))//使用模板列表
            {
                string value = (string)changes["P1999_10_352"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_352"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_353"))//内容页标识列表
            {
                string value = (string)changes["P1999_10_353"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_353"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_354"))//文件名列表
            {
                string value = (string)changes["P1999_10_354"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_354"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_208" + this.Lang))//曲目Tag名称列表
            {
                string value = (string)changes["P1999_10_208" + this.Lang];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_208" + this.Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_355"))//生成方式列表
            {
                string value = (string)changes["P1999_10_355"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_355"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_356"))//使用模板列表
            {
                string value = (string)changes["P1999_10_356"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_356"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_357"))//内容页标识列表
            {
                string value = (string)changes["P1999_10_357"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_357"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_358"))//文件名列表
            {
                string value = (string)changes["P1999_10_358"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_358"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_329"))//曲目详细页生成方式
            {
                string value = (string)changes["P1999_10_329"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_329"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_330"))//曲目详细页模板
            {
                string value = (string)changes["P1999_10_330"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_330"] = DBNull.Value;
            }
            // An empty PageID becomes DBNull here; Modify calls SmartUpdate regardless of this
            // key.
            if (changes.ContainsKey("P1999_10_331"))//曲目详细页标识
            {
                string value = (string)changes["P1999_10_331"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_331"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_332"))//曲目详细页文件名
            {
                string value = (string)changes["P1999_10_332"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_332"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_10_333"))//曲目详细页URL
            {
                string value = (string)changes["P1999_10_333"];
                if(string.IsNullOrEmpty(value))
                    changes["P1999_10_333"] = DBNull.Value;
            }
            //如果生成P2P数据包文件
            if (changes.ContainsKey("P1999_10_184") && Convert.ToBoolean(changes["P1999_10_184"]) && changes.ContainsKey("P1999_10_177"))
            {
                // Regeneration needs NeedPack true and PlayerID present as a real Guid in changes;
                // the stored record supplies name and URL when they are not being changed.
                // Example: posting only NeedPack and PlayerID writes a new file from the stored
                // name and URL. The stored name is read under the key without the Lang suffix.
                Dictionary<string, object> temp = this.Dal.Get(id);
                string name = null;
                if (changes.ContainsKey("P1999_10_174" + this.Lang))
                    name = changes["P1999_10_174" + this.Lang].ToString();
                else
                    name = temp["P1999_10_174"].ToString();
                string url = null;
                if (changes.ContainsKey("P1999_10_178"))
                    url = changes["P1999_10_178"].ToString();
                else
                    url = temp["P1999_10_178"].ToString();
                string file = this.CreatePackFile(id, name, url, (Guid)changes["P1999_10_177"]);
                if (file != null)
                {
                    // The path is added to changes so it is written in the same Dal.Modify call as
                    // the other columns.
                    changes["P1999_10_185" + this.Lang] = file;
                }
            }
            // When Manager.User returns a dictionary, its Name and ID are recorded as the last
            // editor under keys distinct from Add's creator keys.
            Dictionary<string, string> user = this.Manager.User;
            if (user != null)
            {
                changes["P1999_10_210"] = user["Name"];
                changes["P1999_10_183"] = new Guid(user["ID"]);
            }
            // UpdateTime is converted only when present; otherwise the stored value is not touched
            // by this method.
            if (changes.ContainsKey("P1999_10_181"))
                changes["P1999_10_181"] = Convert.ToDateTime(changes["P1999_10_181"]);
            // Written before SmartUpdate because SmartUpdate reads the stored record and would
            // otherwise pass the old page settings.
            this.Dal.Modify(id, changes);
            //进行智能升级
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="id">记录标识</param>
        public void Delete(int id)
        {
            //验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }
            // The record is read first to find its pack file path.
            Dictionary<string, object> dic = this.Dal.Get(id);
            string temp = string.Empty;
            // ToString turns a DBNull pack path into "", which fails StartsWith; only paths rooted
            // with '/' are mapped and deleted, and only if the file exists.
            temp = dic["P1999_10_185"].ToString();
            if (temp.StartsWith("/") && File.Exists(this.Manager.MapPath(temp)))
            {
                File.Delete(this.Manager.MapPath(temp));
            }
            //先进行智能升级
            this.SmartUpdate(id, false);
            // SmartUpdate ran first because it reads the record through Dal.Get; after this delete
            // the record would be gone and its page settings unavailable.
            this.Dal.Delete(id);
        }

        /// <summary>
        /// 回收记录
        /// </summary>
        /// <param name="id">记录标识</param>
        public void Recycle(int id)
        {
            //验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recycle", guid);
            }
            // Only the IsDeleted key is written, as true; the row and its other columns stay in
            // place.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["P1999_10_195"] = true;
            this.Dal.Modify(id, dic);
            //进行智能升级
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// 恢复记录
        /// </summary>
        /// <param name="id">记录标识</param>
        public void Recover(int id)
        {
            //验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recover", guid);
            }
            // Writes false to IsDeleted, then refreshes pages so the restored record appears again
            // wherever pages reflect it.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["P1999_10_195"] = false;
            this.Dal.Modify(id, dic);
            //进行智能升级
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// 审核记录
        /// </summary>
        /// <param name="id">记录标识</param>
        public void Check(int id)
        {
            //验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }
            // Sets only the IsChecked key to true; the single-key dictionary leaves every other
            // column untouched.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["P1999_10_194"] = true;
            this.Dal.Modify(id, dic);
            //进行智能升级
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// 取消审核记录
        /// </summary>
        /// <param name="id">记录标识</param>
        public void UnCheck(int id)
        {
            //验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnCheck", guid);
            }
            // Sets IsChecked to false, then refreshes the record's pages.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["P1999_10_194"] = false;
            this.Dal.Modify(id, dic);
            //进行智能升级
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// 推荐记录
        /// </summary>
        /// <param name="id">记录标识</param>
        public void Recommend(int id)
        {
            //验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recommend", guid);
            }
            // Sets only the IsRecommended key to true.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["P1999_10_197"] = true;
            this.Dal.Modify(id, dic);
            //进行智能升级
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// 取消推荐记录
        /// </summary>
        /// <param name="id">记录标识</param>
        public void UnRecommend(int id)
        {
            //验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnRecommend", guid);
            }
            // Sets IsRecommended to false; this does not reorder other records.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["P1999_10_197"] = false;
            this.Dal.Modify(id, dic);
            //进行智能升级
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// 固顶记录
        /// </summary>
        /// <param name="id">记录标识</param>
        public void Hold(int id)
        {
            //验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Hold", guid);
            }
            // Sets only the IsHeld key to true.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["P1999_10_198"] = true;
            this.Dal.Modify(id, dic);
            //进行智能升级
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// 取消固顶记录
        /// </summary>
        /// <param name="id">记录标识</param>
        public void UnHold(int id)
        {
            //验证权限
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnHold", guid);
            }
            // Sets IsHeld to false, then refreshes the record's pages.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["P1999_10_198"] = false;
            this.Dal.Modify(id, dic);
            //进行智能升级
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// 移动推荐记录
        /// </summary>
        /// <param name="from">移动的记录</param>
        /// <param name="to">目标记录</param>
        public void MoveRecommend(int from,int to)
        {
            //验证权限
            if (this.CheckRight)
            {
                // Rights are checked against Guid.Empty, not against either record's Guid.
                this.ValidateRight("MoveRecommend", Guid.Empty);
            }
            // The reorder is done by the data layer; only the From record is then passed to
            // SmartUpdate, not the To record.
            this.Dal.MoveRecommend(from,to);
            //进行智能升级
            this.SmartUpdate(from, false);
        }

        /// <summary>
        /// 移动固顶记录
        /// </summary>
        /// <param name="from">移动的记录</param>
        /// <param name="to">目标记录</param>
        public void MoveHold(int from,int to)
        {
            //验证权限
            if (this.CheckRight)
            {
                // Same Guid.Empty rights check as MoveRecommend.
                this.ValidateRight("MoveHold", Guid.Empty);
            }
            // Reorders the held records in the data layer, then refreshes only the From record's
            // pages.
            this.Dal.MoveHold(from,to);
            //进行智能升级
            this.SmartUpdate(from, false);
        }

        /// <summary>
        /// 查询记录
        /// </summary>
        /// <param name="page">当前页码,为-1时不分页</param>
        /// <param name="pageSize">每页记录数,为-1时不分页</param>
        /// <param name="condition">查询条件</param>
        /// <param name="sort">排序字段</param>
        /// <returns>记录集</returns>
        public DataTable List(int page,int pageSize,string condition,string sort)
        {
            //验证权限
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }
            // Condition and sort reach the data layer unchanged; -1 for page or pageSize is passed
            // through as is.
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// 获取记录总数
        /// </summary>
        /// <returns>记录总数</returns>
        /// <param name="condition">查询条件</param>
        public int GetRecordCount(string condition)
        {
            // Unlike List, no ValidateRight call precedes the count.
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// CKFinder方式上传文件(播放方式)
        /// </summary>
        /// <param name="fieldName">客户端文件域名</param>
        /// <param name="uploadFile">文件的绝对路径（使用“\\”分隔目录）</param>
        /// <param name="isLast">是否是最后一个文件</param>
        public void UploadForPlay(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                // The ID query value is parsed here for the rights check and again below; a
                // missing ID gives 0.
                this.ValidateRight("UploadForPlay", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            // Two branches: with isLast false the method only rewrites uploadFile to the target
            // path, with isLast true it records uploadFile on the record.
            if (!isLast)
            {
                // Instance settings are read through a new InstanceConfig without rights checks
                // and disposed right after.
                Dictionary<string, string> instanceBasicSettings = null;
                using (InstanceConfig bll = new InstanceConfig(this.InstanceID, this.Lang, false, null))
                {
                    instanceBasicSettings = bll.GetBasicSettings();
                }
                // The play folder setting is forced to end in one '/': "/up/play" and "/up/play/"
                // both give "/up/play/".
                string virtualPath = instanceBasicSettings["P1999_1_2"].ToString().TrimEnd('/') + "/";
                
                // The folder is created before the path is handed back for saving.
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(virtualPath));
                // With UploadFileNameBySystem true, ID 42 and "song.mp3" give "/up/play/42_" plus
                // the 14-digit local time stamp plus ".mp3"; otherwise only the original file name
                // is kept and any client directory is stripped. A missing flag converts to false.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = virtualPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else
                    uploadFile = virtualPath + Path.GetFileName(uploadFile);
            }
            else
            {
                // newFile stays null unless a pack file is regenerated below.
                string newFile = null;
                Dictionary<string, object> oldRecord = this.Dal.Get(id);
                string oldFile = string.Empty;
                oldFile = oldRecord["P1999_10_178"].ToString();
                // Case-insensitive comparison, so re-uploading to the same path deletes nothing
                // and regenerates no pack file.
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The old media file is deleted only when rooted with '/', inside the
                    // configured play folder and present on disk; URLs elsewhere are left alone.
                    if (oldFile.StartsWith("/") && IsInUploadFolder(oldFile, "P1999_1_2") && File.Exists(this.Manager.MapPath(oldFile)))
                        File.Delete(this.Manager.MapPath(oldFile));
                    // The old pack file is deleted whenever it exists, with no folder check.
                    oldFile = oldRecord["P1999_10_185"].ToString();
                    if (oldFile.StartsWith("/") && File.Exists(this.Manager.MapPath(oldFile)))
                    {
                        File.Delete(this.Manager.MapPath(oldFile));
                    }
                    // A pack file is rebuilt with the new uploadFile as its URL when NeedPack is
                    // true and the player is not Guid.Empty.
                    if (Convert.ToBoolean(oldRecord["P1999_10_184"]) && !Guid.Empty.Equals(oldRecord["P1999_10_177"]))
                    {
                        newFile = this.CreatePackFile(id, oldRecord["P1999_10_174"].ToString(), uploadFile, (Guid)oldRecord["P1999_10_177"]);
                    }
                }
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // The URL is always overwritten; the pack path is added only when a new file was
                // produced.
                dic["P1999_10_178"] = uploadFile;
                if (newFile != null)
                {
                    dic["P1999_10_185" + this.Lang] = newFile;
                }
                // Written before SmartUpdate, which reads the stored record.
                this.Dal.Modify(id, dic);
                //进行智能升级
                this.SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// CKFinder方式上传文件(下载方式)
        /// </summary>
        /// <param name="fieldName">客户端文件域名</param>
        /// <param name="uploadFile">文件的绝对路径（使用“\\”分隔目录）</param>
        /// <param name="isLast">是否是最后一个文件</param>
        public void UploadForDownload(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                // Same ID parsing as UploadForPlay; 0 when missing.
                this.ValidateRight("UploadForDownload", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                Dictionary<string, string> instanceBasicSettings = null;
                using (InstanceConfig bll = new InstanceConfig(this.InstanceID, this.Lang, false, null))
                {
                    instanceBasicSettings = bll.GetBasicSettings();
                }
                // Uses the download folder setting (P1999_1_3) instead of the play folder; the
                // name rules below match UploadForPlay.
                string virtualPath = instanceBasicSettings["P1999_1_3"].ToString().TrimEnd('/') + "/";
                
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(virtualPath));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = virtualPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else
                    uploadFile = virtualPath + Path.GetFileName(uploadFile);
            }
            else
            {
                Dictionary<string, object> oldRecord = this.Dal.Get(id);
                string oldFile = oldRecord["P1999_10_179"].ToString();
                // The old download file is deleted only when the path changed, is rooted with '/',
                // lies in the download folder and exists; there is no pack handling here.
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && oldFile.StartsWith("/") && IsInUploadFolder(oldFile, "P1999_1_3") && File.Exists(this.Manager.MapPath(oldFile)))
                {
                    File.Delete(this.Manager.MapPath(oldFile));
                }
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // Only the Download key is written, then pages are refreshed.
                dic["P1999_10_179"] = uploadFile;
                this.Dal.Modify(id, dic);
                //进行智能升级
                this.SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// 递增点击次数
        /// </summary>
        /// <param name="id">记录标识</param>
        public void IncrementHitCount(int id)
        {
            // No rights check; the increment itself is left to the data layer.
            this.Dal.IncrementHitCount(id);
        }

        /// <summary>
        /// 递增赞同数
        /// </summary>
        /// <param name="id">记录标识</param>
        public void IncrementUp(int id)
        {
            // Pass-through with no rights check, like IncrementHitCount.
            this.Dal.IncrementUp(id);
        }

        /// <summary>
        /// 递增反对数
        /// </summary>
        /// <param name="id">记录标识</param>
        public void IncrementDown(int id)
        {
            // Pass-through with no rights check.
            this.Dal.IncrementDown(id);
        }

        /// <summary>
        /// 递增报错数
        /// </summary>
        /// <param name="id">记录标识</param>
        public void IncrementError(int id)
        {
            // Pass-through with no rights check.
            this.Dal.IncrementError(id);
        }

        /// <summary>
        /// 获取点击次数
        /// </summary>
        /// <returns>点击次数</returns>
        /// <param name="id">记录标识</param>
        public int GetHitCount(int id)
        {
            // Returns the data layer's count unchanged, with no rights check.
            return this.Dal.GetHitCount(id);
        }

        /// <summary>
        /// 获取赞同数
        /// </summary>
        /// <returns>赞同数</returns>
        /// <param name="id">记录标识</param>
        public int GetUp(int id)
        {
            // Pass-through read of the Up counter.
            return this.Dal.GetUp(id);
        }

        /// <summary>
        /// 获取反对数
        /// </summary>
        /// <returns>反对数</returns>
        /// <param name="id">记录标识</param>
        public int GetDown(int id)
        {
            // Pass-through read of the Down counter.
            return this.Dal.GetDown(id);
        }

        /// <summary>
        /// 获取报错数
        /// </summary>
        /// <returns>报错数</returns>
        /// <param name="id">记录标识</param>
        public int GetError(int id)
        {
            // Pass-through read of the Error counter.
            return this.Dal.GetError(id);
        }

        /// <summary>
        /// 替换记录
        /// </summary>
        /// <param name="property">要替换的属性</param>
        /// <param name="from">要替换的原内容</param>
        /// <param name="to">要替换成什么内容</param>
        public void Replace(string property, string from, string to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Replace", Guid.Empty);
            }
            // property, from and to go to the data layer as given; nothing here limits which
            // property is affected.
            this.Dal.Replace(property, from, to);
        }

        /// <summary>
        /// 生成当前实例下所有数据包文件
        /// </summary>
        public void CreateAllPackFile()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("CreateAllPackFile", Guid.Empty);
            }
            // Removes this instance's whole pack folder, including every language subfolder
            // CreatePackFile writes under it, and creates no files itself; Get rebuilds each
            // missing file when the record is next read with NeedPack true.
            string path = this.Manager.MapPath(this.Manager.GetCachePath() + "pack/" + this.InstanceID);
            if (Directory.Exists(path))
            {
                // The second argument asks for the folder's contents to be removed as well.
                this.Manager.DeleteFolder(path, true);
            }
        }

        /// <summary>
        /// 生成P2P数据包文件
        /// </summary>
        /// <param name="id">曲目的内部ID</param>
        /// <param name="name">曲目名称</param>
        /// <param name="url">HTTP URL地址</param>
        /// <param name="playerID">播放器格式</param>
        /// <returns>文件路径</returns>
        public string CreatePackFile(int id, string name, string url, Guid playerID)
        {
            DataTable players = null;
            // The player object is created for instance 0 and without rights checks, then disposed
            // once the list is read.
            using (QuanoRen.SystemModule.IPlayer bll = (QuanoRen.SystemModule.IPlayer)this.Manager.CreateObject("Player", 0, this.Lang, false))
            {
                // Reads page 1 with page size 1, filtered on the player column by the player Guid,
                // with no sort.
                players = bll.List(1, 1, "P2131_35_327=" + playerID, null);
            }
            // An unknown player yields null; callers then leave the stored pack path unchanged.
            if (players.Rows.Count == 0)
                return null;
            string ext = players.Rows[0]["P2131_35_332"].ToString();
            StringBuilder content = new StringBuilder(players.Rows[0]["P2131_35_331"].ToString());
            // A player with no extension or an empty template also yields null, so no empty file
            // is written.
            if (string.IsNullOrEmpty(ext) || content.Length == 0)
                return null;
            // Every occurrence of each placeholder is replaced: a template "{#Name#} {#URL#}" with
            // name "Song" and URL "/up/play/42.mp3" becomes "Song /up/play/42.mp3".
            content.Replace("{#Name#}", name);
            content.Replace("{#URL#}", url);
            // Files go to GetCachePath() + "pack/" + instance + "/" + Lang + "/", e.g. instance 5
            // and Lang "en" give ".../pack/5/en/".
            string path = this.Manager.GetCachePath() + "pack/" + this.InstanceID + "/" + this.Lang + "/";
            this.Manager.MakeSureFolderExist(this.Manager.MapPath(path));
            // The file name is the inner ID plus the player's extension, so one record has one
            // file per language.
            path += id + "." + ext;
            // An existing file is overwritten (append false), and the text is written as UTF-8
            // without a byte-order mark.
            StreamWriter writer = new StreamWriter(this.Manager.MapPath(path), false, new UTF8Encoding(false));
            writer.Write(content);
            writer.Close();
            writer = null;
            // Returns the unmapped path, which is the form stored in the record and later mapped
            // by Get and Delete.
            return path;
        }

        /// <summary>
        /// 文件是否在基本设置指定的上传目录内
        /// </summary>
        private bool IsInUploadFolder(string file, string folderKey)
        {
            // Settings are loaded afresh on each call through a new InstanceConfig without rights
            // checks.
            Dictionary<string, string> instanceBasicSettings = null;
            using (InstanceConfig bll = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                instanceBasicSettings = bll.GetBasicSettings();
            }
            // The configured folder is mapped, expanded with Path.GetFullPath and given exactly
            // one trailing separator, e.g. "/up/play" becomes the full mapped path of up/play plus
            // the separator.
            string folder = Path.GetFullPath(this.Manager.MapPath(instanceBasicSettings[folderKey].TrimEnd('/') + "/")).TrimEnd(Path.DirectorySeparatorChar, '/') + Path.DirectorySeparatorChar;
            // Prefix test on full paths, ignoring case: the trailing separator keeps
            // "/up/player/x.mp3" from counting as inside "/up/play/", and GetFullPath collapses
            // ".." so "/up/play/../other/x" does not count either.
            return Path.GetFullPath(this.Manager.MapPath(file)).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region MusicModule/MusicModule.Schema.xml/Class/Class[@Name="Album"]
        /// <summary>
        /// 曲目相册
        /// </summary>
        public class Album : QuanoRen.DbObjectBase, QuanoRen.MusicModule.Music.IAlbum
        {
            #region 属性



            /// <summary>
            /// 获取数据访问接口实例
            /// </summary>
            private QuanoRen.MusicModule.Dal.Music.IAlbum Dal
            {
                // Same per-access cast as the outer class, to the album-link data interface.
                get {return (QuanoRen.MusicModule.Dal.Music.IAlbum)this.DalBase;}
            }

            #endregion

            #region 构造函数
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="instanceID">实例标识</param>
            /// <param name="lang">语言标识</param>
            /// <param name="checkRight">是否检查执行权限</param>
            public Album(int instanceID,string lang,bool checkRight,string database):base(instanceID,lang,checkRight,database)
            {

            }
            #endregion

            #region 方法
            /// <summary>
            /// 执行服务
            /// </summary>
            /// <param name="context">HTTP请求上下文</param>
            /// <returns>执行结果</returns>
            public override object ExecuteService(HttpContext context)
            {
                // result is set only by Add and List; Delete returns null.
                object result = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    #region 添加记录
                    // Values are stored as posted and may be null; Add converts them with
                    // ToString, so a missing MusicID or AlbumID throws NullReferenceException
                    // there.
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic["P1999_13_166"] = context.Request.Form["MusicID"];
                    dic["P1999_13_165"] = context.Request.Form["AlbumID"];
                    result = this.Add(dic);
                    #endregion
                }
                else if(operation == "Delete")
                {
                    #region 删除记录
                    // With ID present, it is a '|' list of inner IDs deleted one by one; without
                    // it, the link is found by the MusicID and AlbumID pair.
                    string id = context.Request.QueryString["ID"];
                    if (id != null)
                    {
                        foreach (string i in id.Split('|')){
                            if (!string.IsNullOrEmpty(i))
                                this.Delete(Convert.ToInt32(i));
                        }
                    }
                    else
                    {
                        // Both values must be Guid text; a missing one throws
                        // ArgumentNullException before anything is deleted.
                        Guid MusicID = new Guid(context.Request.QueryString["MusicID"]);
                        Guid AlbumID = new Guid(context.Request.QueryString["AlbumID"]);
                        this.Delete(MusicID, AlbumID);
                    }
                    #endregion
                }
                else if(operation == "List")
                {
                    #region 查询记录
                    // Same paging defaults as the music List branch: -1 when Page or PageSize is
                    // absent.
                    string param = null;
                    int page = -1;
                    param = context.Request.QueryString["Page"];
                    if(param != null)
                        page = Convert.ToInt32(param);
                    int pageSize = -1;
                    param = context.Request.QueryString["PageSize"];
                    if(param != null)
                        pageSize = Convert.ToInt32(param);
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    result = this.List(page,pageSize,condition,sort);
                    #endregion
                }
                else
                {
                    // Missing or unknown Operation gives the same fixed message as the outer
                    // class.
                    throw new Exception("lang_header_param");
                }
                return result;
            }

            /// <summary>
            /// 根据Guid获取内部ID
            /// </summary>
            /// <param name="guid">Guid</param>
            /// <returns>内部ID</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Pass-through to the data layer, no rights check.
                return this.Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据内部ID获取Guid
            /// </summary>
            /// <param name="id">内部ID</param>
            /// <returns>Guid</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                // Pass-through; used by the rights checks below.
                return this.Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// 获取一条记录
            /// </summary>
            /// <param name="id">记录的标识</param>
            /// <returns>数据字典</returns>
            public Dictionary<string, object> Get(object id)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // The Guid is fetched only for ValidateRight.
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Get", guid);
                }
                // Returned as read; link records have no pack file or page refresh.
                return this.Dal.Get(id);
            }

            /// <summary>
            /// 添加记录
            /// </summary>
            /// <param name="item">数据字典</param>
            public Guid Add(Dictionary<string, object> item)
            {
                //执行授权验证
                if (this.CheckRight)
                {
                    // Checked against Guid.Empty because the link does not exist yet.
                    this.ValidateRight("Add", Guid.Empty);
                }
                // Link Guid: generated when absent or empty, parsed when text, kept when already a
                // Guid.
                if (!item.ContainsKey("P1999_13_163") || item["P1999_13_163"].ToString() == string.Empty)
                    item["P1999_13_163"] = Guid.NewGuid();
                else if (!(item["P1999_13_163"] is Guid))
                    item["P1999_13_163"] = new Guid(item["P1999_13_163"].ToString());
                // Both sides must be present (the indexer throws KeyNotFoundException otherwise)
                // and must parse as Guids; empty text throws FormatException.
                if (!(item["P1999_13_166"] is Guid))
                        item["P1999_13_166"] = new Guid(item["P1999_13_166"].ToString());
                if (!(item["P1999_13_165"] is Guid))
                        item["P1999_13_165"] = new Guid(item["P1999_13_165"].ToString());
                // No DBNull normalisation and no SmartUpdate happen for links.
                this.Dal.Add(item);
                return (Guid)item["P1999_13_163"];
            }

            /// <summary>
            /// 修改记录
            /// </summary>
            /// <param name="id">记录标识</param>
            /// <param name="changes">数据字典</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // Links are never edited; changing one means deleting it and adding a new one.
                throw new NotSupportedException();
            }

            /// <summary>
            /// 删除记录
            /// </summary>
            /// <param name="id">记录标识</param>
            public void Delete(int id)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // Rights are checked against the link's own Guid.
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Delete", guid);
                }
                // Deletes only the link row; the music record and album are untouched.
                this.Dal.Delete(id);
            }

            /// <summary>
            /// 删除记录
            /// </summary>
            /// <param name="musicID">曲目的Guid</param>
            /// <param name="albumID">曲目相册的Guid</param>
            public void Delete(Guid musicID,Guid albumID)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // The pair form has no single record Guid, so rights are checked against
                    // Guid.Empty.
                    this.ValidateRight("Delete", Guid.Empty);
                }
                // The data layer finds and removes the link by the two Guids.
                this.Dal.Delete(musicID, albumID);
            }

            /// <summary>
            /// 查询记录
            /// </summary>
            /// <param name="page">当前页码,为-1时不分页</param>
            /// <param name="pageSize">每页记录数,为-1时不分页</param>
            /// <param name="condition">查询条件</param>
            /// <param name="sort">排序字段</param>
            /// <returns>记录集</returns>
            public DataTable List(int page,int pageSize,string condition,string sort)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // Rights check precedes the listing, as in the outer class.
                    this.ValidateRight("List", Guid.Empty);
                }
                return this.Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 获取记录总数
            /// </summary>
            /// <returns>记录总数</returns>
            /// <param name="condition">查询条件</param>
            public int GetRecordCount(string condition)
            {
                // No rights check before counting.
                return this.Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// 前台列表
            /// </summary>
            /// <param name="page">当前页码,为-1时不分页</param>
            /// <param name="pageSize">每页记录数,为-1时不分页</param>
            /// <param name="sort">排序字段</param>
            /// <returns>记录集</returns>
            public DataTable FilterList(int page,int pageSize,string sort)
            {
                // Takes no condition and makes no rights check; the filtering is left to the data
                // layer.
                return this.Dal.FilterList(page, pageSize, sort);
            }

            /// <summary>
            /// 前台获取记录总数
            /// </summary>
            /// <returns>记录总数</returns>
            public int GetFilterRecordCount()
            {
                // Count counterpart of FilterList, also without a rights check.
                return this.Dal.GetFilterRecordCount();
            }

            #endregion


        }
        #endregion
        #region MusicModule/MusicModule.Schema.xml/Class/Class[@Name="Person"]
        /// <summary>
        /// 曲目人物
        /// </summary>
        public class Person : QuanoRen.DbObjectBase, QuanoRen.MusicModule.Music.IPerson
        {
            #region 属性



            /// <summary>
            /// 获取数据访问接口实例
            /// </summary>
            private QuanoRen.MusicModule.Dal.Music.IPerson Dal
            {
                // Per-access cast to the person-link data interface.
                get {return (QuanoRen.MusicModule.Dal.Music.IPerson)this.DalBase;}
            }

            #endregion

            #region 构造函数
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="instanceID">实例标识</param>
            /// <param name="lang">语言标识</param>
            /// <param name="checkRight">是否检查执行权限</param>
            public Person(int instanceID,string lang,bool checkRight,string database):base(instanceID,lang,checkRight,database)
            {

            }
            #endregion

            #region 方法
            /// <summary>
            /// 执行服务
            /// </summary>
            /// <param name="context">HTTP请求上下文</param>
            /// <returns>执行结果</returns>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    #region 添加记录
                    // MusicID and PersonID are copied without null checks; Add's ToString fails on
                    // a missing one.
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic["P1999_12_158"] = context.Request.Form["MusicID"];
                    dic["P1999_12_157"] = context.Request.Form["PersonID"];
                    result = this.Add(dic);
                    #endregion
                }
                else if(operation == "Delete")
                {
                    #region 删除记录
                    // Either a '|' list of inner IDs or, when ID is absent, the MusicID and
                    // PersonID pair.
                    string id = context.Request.QueryString["ID"];
                    if (id != null)
                    {
                        foreach (string i in id.Split('|')){
                            if (!string.IsNullOrEmpty(i))
                                this.Delete(Convert.ToInt32(i));
                        }
                    }
                    else
                    {
                        // Both query values must be Guid text or the Guid constructor throws.
                        Guid MusicID = new Guid(context.Request.QueryString["MusicID"]);
                        Guid PersonID = new Guid(context.Request.QueryString["PersonID"]);
                        this.Delete(MusicID, PersonID);
                    }
                    #endregion
                }
                else if(operation == "List")
                {
                    #region 查询记录
                    // Page and PageSize default to -1 when absent.
                    string param = null;
                    int page = -1;
                    param = context.Request.QueryString["Page"];
                    if(param != null)
                        page = Convert.ToInt32(param);
                    int pageSize = -1;
                    param = context.Request.QueryString["PageSize"];
                    if(param != null)
                        pageSize = Convert.ToInt32(param);
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    result = this.List(page,pageSize,condition,sort);
                    #endregion
                }
                else
                {
                    // Same fixed error message for a missing or unknown Operation.
                    throw new Exception("lang_header_param");
                }
                return result;
            }

            /// <summary>
            /// 根据Guid获取内部ID
            /// </summary>
            /// <param name="guid">Guid</param>
            /// <returns>内部ID</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Pass-through, no rights check.
                return this.Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据内部ID获取Guid
            /// </summary>
            /// <param name="id">内部ID</param>
            /// <returns>Guid</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                // Pass-through used by the rights checks.
                return this.Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// 获取一条记录
            /// </summary>
            /// <param name="id">记录的标识</param>
            /// <returns>数据字典</returns>
            public Dictionary<string, object> Get(object id)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // Guid looked up only for ValidateRight.
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Get", guid);
                }
                // Returned as the data layer gives it.
                return this.Dal.Get(id);
            }

            /// <summary>
            /// 添加记录
            /// </summary>
            /// <param name="item">数据字典</param>
            public Guid Add(Dictionary<string, object> item)
            {
                //执行授权验证
                if (this.CheckRight)
                {
                    // Checked against Guid.Empty since the link is new.
                    this.ValidateRight("Add", Guid.Empty);
                }
                // Link Guid generated, parsed or kept, as in Album.Add.
                if (!item.ContainsKey("P1999_12_155") || item["P1999_12_155"].ToString() == string.Empty)
                    item["P1999_12_155"] = Guid.NewGuid();
                else if (!(item["P1999_12_155"] is Guid))
                    item["P1999_12_155"] = new Guid(item["P1999_12_155"].ToString());
                // Both Guid keys must be present and parse; strings are converted, Guids kept.
                if (!(item["P1999_12_158"] is Guid))
                        item["P1999_12_158"] = new Guid(item["P1999_12_158"].ToString());
                if (!(item["P1999_12_157"] is Guid))
                        item["P1999_12_157"] = new Guid(item["P1999_12_157"].ToString());
                // Inserted as normalised; no page refresh follows.
                this.Dal.Add(item);
                return (Guid)item["P1999_12_155"];
            }

            /// <summary>
            /// 修改记录
            /// </summary>
            /// <param name="id">记录标识</param>
            /// <param name="changes">数据字典</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // Person links cannot be edited, only added or deleted.
                throw new NotSupportedException();
            }

            /// <summary>
            /// 删除记录
            /// </summary>
            /// <param name="id">记录标识</param>
            public void Delete(int id)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // Rights checked against the link's own Guid before deletion.
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Delete", guid);
                }
                // Removes only the link row.
                this.Dal.Delete(id);
            }

            /// <summary>
            /// 删除记录
            /// </summary>
            /// <param name="musicID">曲目的Guid</param>
            /// <param name="personID">曲目人物的Guid</param>
            public void Delete(Guid musicID,Guid personID)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // Pair deletion has no single Guid, so Guid.Empty is checked.
                    this.ValidateRight("Delete", Guid.Empty);
                }
                // The data layer removes the link matching both Guids.
                this.Dal.Delete(musicID, personID);
            }

            /// <summary>
            /// 查询记录
            /// </summary>
            /// <param name="page">当前页码,为-1时不分页</param>
            /// <param name="pageSize">每页记录数,为-1时不分页</param>
            /// <param name="condition">查询条件</param>
            /// <param name="sort">排序字段</param>
            /// <returns>记录集</returns>
            public DataTable List(int page,int pageSize,string condition,string sort)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // Rights check precedes the listing.
                    this.ValidateRight("List", Guid.Empty);
                }
                return this.Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 获取记录总数
            /// </summary>
            /// <returns>记录总数</returns>
            /// <param name="condition">查询条件</param>
            public int GetRecordCount(string condition)
            {
                // No rights check before counting.
                return this.Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// 前台列表
            /// </summary>
            /// <param name="page">当前页码,为-1时不分页</param>
            /// <param name="pageSize">每页记录数,为-1时不分页</param>
            /// <param name="sort">排序字段</param>
            /// <returns>记录集</returns>
            public DataTable FilterList(int page,int pageSize,string sort)
            {
                // No condition argument and no rights check; the data layer decides what is
                // listed.
                return this.Dal.FilterList(page, pageSize, sort);
            }

            /// <summary>
            /// 前台获取记录总数
            /// </summary>
            /// <returns>记录总数</returns>
            public int GetFilterRecordCount()
            {
                // Count for FilterList, without a rights check.
                return this.Dal.GetFilterRecordCount();
            }

            #endregion


        }
        #endregion
        #region MusicModule/MusicModule.Schema.xml/Class/Class[@Name="Tag"]
        /// <summary>
        /// 曲目Tag
        /// </summary>
        public class Tag : QuanoRen.DbObjectBase, QuanoRen.MusicModule.Music.ITag
        {
            #region 属性



            /// <summary>
            /// 获取数据访问接口实例
            /// </summary>
            private QuanoRen.MusicModule.Dal.Music.ITag Dal
            {
                // Per-access cast to the tag-link data interface.
                get {return (QuanoRen.MusicModule.Dal.Music.ITag)this.DalBase;}
            }

            #endregion

            #region 构造函数
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="instanceID">实例标识</param>
            /// <param name="lang">语言标识</param>
            /// <param name="checkRight">是否检查执行权限</param>
            public Tag(int instanceID,string lang,bool checkRight,string database):base(instanceID,lang,checkRight,database)
            {

            }
            #endregion

            #region 方法
            /// <summary>
            /// 执行服务
            /// </summary>
            /// <param name="context">HTTP请求上下文</param>
            /// <returns>执行结果</returns>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    #region 添加记录
                    // MusicID and TagID are copied as posted, possibly null; Add's ToString then
                    // throws NullReferenceException.
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic["P1999_11_149"] = context.Request.Form["MusicID"];
                    dic["P1999_11_150"] = context.Request.Form["TagID"];
                    result = this.Add(dic);
                    #endregion
                }
                else if(operation == "Delete")
                {
                    #region 删除记录
                    // '|' list of inner IDs when ID is present, otherwise the MusicID and TagID
                    // pair.
                    string id = context.Request.QueryString["ID"];
                    if (id != null)
                    {
                        foreach (string i in id.Split('|')){
                            if (!string.IsNullOrEmpty(i))
                                this.Delete(Convert.ToInt32(i));
                        }
                    }
                    else
                    {
                        // Both values must be Guid text; a missing one throws before deletion.
                        Guid MusicID = new Guid(context.Request.QueryString["MusicID"]);
                        Guid TagID = new Guid(context.Request.QueryString["TagID"]);
                        this.Delete(MusicID, TagID);
                    }
                    #endregion
                }
                else if(operation == "List")
                {
                    #region 查询记录
                    // Page and PageSize default to -1 when absent.
                    string param = null;
                    int page = -1;
                    param = context.Request.QueryString["Page"];
                    if(param != null)
                        page = Convert.ToInt32(param);
                    int pageSize = -1;
                    param = context.Request.QueryString["PageSize"];
                    if(param != null)
                        pageSize = Convert.ToInt32(param);
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    result = this.List(page,pageSize,condition,sort);
                    #endregion
                }
                else
                {
                    // Same fixed error message as the other services.
                    throw new Exception("lang_header_param");
                }
                return result;
            }

            /// <summary>
            /// 根据Guid获取内部ID
            /// </summary>
            /// <param name="guid">Guid</param>
            /// <returns>内部ID</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Pass-through, no rights check.
                return this.Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据内部ID获取Guid
            /// </summary>
            /// <param name="id">内部ID</param>
            /// <returns>Guid</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                // Pass-through used by the rights checks.
                return this.Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// 获取一条记录
            /// </summary>
            /// <param name="id">记录的标识</param>
            /// <returns>数据字典</returns>
            public Dictionary<string, object> Get(object id)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // Guid looked up only for ValidateRight.
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Get", guid);
                }
                // Returned as read from the data layer.
                return this.Dal.Get(id);
            }

            /// <summary>
            /// 添加记录
            /// </summary>
            /// <param name="item">数据字典</param>
            public Guid Add(Dictionary<string, object> item)
            {
                //执行授权验证
                if (this.CheckRight)
                {
                    // Checked against Guid.Empty since the link is new.
                    this.ValidateRight("Add", Guid.Empty);
                }
                // Link Guid generated, parsed or kept, as in the other link classes.
                if (!item.ContainsKey("P1999_11_147") || item["P1999_11_147"].ToString() == string.Empty)
                    item["P1999_11_147"] = Guid.NewGuid();
                else if (!(item["P1999_11_147"] is Guid))
                    item["P1999_11_147"] = new Guid(item["P1999_11_147"].ToString());
                // Both Guid keys must exist and parse; already-Guid values are kept as they are.
                if (!(item["P1999_11_149"] is Guid))
                        item["P1999_11_149"] = new Guid(item["P1999_11_149"].ToString());
                if (!(item["P1999_11_150"] is Guid))
                        item["P1999_11_150"] = new Guid(item["P1999_11_150"].ToString());
                // Inserted without normalisation or page refresh.
                this.Dal.Add(item);
                return (Guid)item["P1999_11_147"];
            }

            /// <summary>
            /// 修改记录
            /// </summary>
            /// <param name="id">记录标识</param>
            /// <param name="changes">数据字典</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // Tag links cannot be edited; remove and re-add instead.
                throw new NotSupportedException();
            }

            /// <summary>
            /// 删除记录
            /// </summary>
            /// <param name="id">记录标识</param>
            public void Delete(int id)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // Rights checked against the link's own Guid.
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Delete", guid);
                }
                // Removes only the link row.
                this.Dal.Delete(id);
            }

            /// <summary>
            /// 删除记录
            /// </summary>
            /// <param name="musicID">曲目的Guid</param>
            /// <param name="tagID">曲目Tag的Guid</param>
            public void Delete(Guid musicID,Guid tagID)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // Pair deletion is checked against Guid.Empty.
                    this.ValidateRight("Delete", Guid.Empty);
                }
                // The data layer removes the link matching both Guids.
                this.Dal.Delete(musicID, tagID);
            }

            /// <summary>
            /// 查询记录
            /// </summary>
            /// <param name="page">当前页码,为-1时不分页</param>
            /// <param name="pageSize">每页记录数,为-1时不分页</param>
            /// <param name="condition">查询条件</param>
            /// <param name="sort">排序字段</param>
            /// <returns>记录集</returns>
            public DataTable List(int page,int pageSize,string condition,string sort)
            {
                //验证权限
                if (this.CheckRight)
                {
                    // Rights check precedes the listing.
                    this.ValidateRight("List", Guid.Empty);
                }
                return this.Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 获取记录总数
            /// </summary>
            /// <returns>记录总数</returns>
            /// <param name="condition">查询条件</param>
            public int GetRecordCount(string condition)
            {
                // No rights check before counting.
                return this.Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// 前台列表
            /// </summary>
            /// <param name="page">当前页码,为-1时不分页</param>
            /// <param name="pageSize">每页记录数,为-1时不分页</param>
            /// <param name="sort">排序字段</param>
            /// <returns>记录集</returns>
            public DataTable FilterList(int page,int pageSize,string sort)
            {
                // No condition argument and no rights check.
                return this.Dal.FilterList(page, pageSize, sort);
            }

            /// <summary>
            /// 前台获取记录总数
            /// </summary>
            /// <returns>记录总数</returns>
            public int GetFilterRecordCount()
            {
                // Count for FilterList, without a rights check.
                return this.Dal.GetFilterRecordCount();
            }

            #endregion


        }
        #endregion
    }
}
