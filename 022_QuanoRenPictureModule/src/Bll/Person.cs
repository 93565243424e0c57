/*
 * Handles person records. ExecuteService reads the Operation query value and sends form or query
 * data to add, modify, flag, ordering, list, counter, replace and thumbnail methods;
 * NortefenUpload sends chunked uploads to UploadPicture or UploadThumbnail. Add and Modify
 * normalize a key-to-value dictionary (blank strings to DBNull, id strings to Guid, user and time
 * stamps) and pass it to the data object cast from DalBase. Most writes then call SmartUpdate,
 * which re-reads the record and refreshes its own page and its linked region (with its parent
 * chain), language and tag pages. The nested Tag class handles person–tag link rows. When
 * CheckRight is true, guarded methods call ValidateRight first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Image = System.Drawing.Image;
using QuanoRen.PictureModule.Dal;
using QuanoRen.PictureModule.Person;

namespace QuanoRen.PictureModule.Bll
{
    /// <summary>
    /// Person 摘要描述
    /// </summary>
    public class Person : QuanoRen.DbObjectBase, IPerson
    {
        /// <summary>
        /// 建構函式(初始化系統資訊)
        /// </summary>
        /// <param name="instanceID">模組實例代號</param>
        /// <param name="lang">語系代碼</param>
        public Person(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// AJAX服務接口
        /// </summary>
        /// <param name="context">Http內容</param>
        /// <returns>回傳值</returns>
        public override object ExecuteService(HttpContext context)
        {
            // Only Add, List, the Get counters and GetInnerIDFromGuid assign this, so every other
            // operation (Modify, Delete, the flag toggles, the moves, the increments, Replace and
            // CreateAllThumbnail) returns null to the AJAX caller.
            object RetValue = null;

            // 取得標頭檔的參數
            string Operation = context.Request.QueryString["Operation"];

            // 標頭檔參數為Add
            if (Operation == "Add")
            {
                // 初始化資料項目
                Dictionary<string, object> item = new Dictionary<string, object>();

                // 取得表單值(欄位值為ID)
                string ID = null;
                // Every form field in this branch follows one pattern: an absent field leaves its
                // key out of the dictionary, while a posted empty string is kept and Add later
                // turns it into DBNull or, for this key, into a new Guid.
                ID = context.Request.Form["ID"];
                // Skipping the key when the field is missing matters for the ID key: Add generates
                // a fresh Guid both when the key is absent and when its value is empty, so a
                // client that posts no ID still gets a new record.
                if (ID != null)
                {
                    // Stored as the raw string here; Add parses it with new Guid, so a non-empty
                    // value that is not in a Guid format makes Add throw FormatException before
                    // anything is written.
                    item["P2218_13_40"] = ID;
                }

                // 取得表單值(欄位值為Name)
                string Name = null;
                // Request.Form returns null for a field the client did not send, which is why each
                // field is null-checked rather than tested for emptiness.
                Name = context.Request.Form["Name"];
                if (Name != null)
                {
                    // The key is built by appending this.Lang, so with a Lang of "en" the name
                    // goes to "P2218_13_45en"; the same form field therefore lands in a different
                    // key for each language code this object was built with, while keys without
                    // the suffix are shared across languages.
                    item["P2218_13_45" + this.Lang] = Name;
                }

                // 取得表單值(欄位值為Style)
                string Style = null;
                Style = context.Request.Form["Style"];
                if (Style != null)
                {
                    // Add turns an empty Style into DBNull; a non-empty value is passed through
                    // unchanged.
                    item["P2218_13_344"] = Style;
                }

                // 取得表單值(欄位值為FirstLetter)
                string FirstLetter = null;
                FirstLetter = context.Request.Form["FirstLetter"];
                if (FirstLetter != null)
                {
                    // Like the name key, this language-suffixed key has no entry in Add's type
                    // checks, so an empty string is stored as an empty string instead of DBNull.
                    item["P2218_13_46" + this.Lang] = FirstLetter;
                }

                // 取得表單值(欄位值為SexID)
                string SexID = null;
                SexID = context.Request.Form["SexID"];
                if (SexID != null)
                {
                    // Add converts this value to a Guid; an empty string, or a string equal to
                    // Guid.Empty.ToString(), becomes DBNull instead.
                    item["P2218_13_44"] = SexID;
                }

                // 取得表單值(欄位值為SexName)
                string SexName = null;
                SexName = context.Request.Form["SexName"];
                if (SexName != null)
                {
                    // Language-suffixed like the name; Add maps an empty value to DBNull.
                    item["P2218_13_72" + this.Lang] = SexName;
                }

                // 取得表單值(欄位值為SexPageGenerate)
                string SexPageGenerate = null;
                SexPageGenerate = context.Request.Form["SexPageGenerate"];
                if (SexPageGenerate != null)
                {
                    // The four Sex page keys (300 to 303) are only stored; SmartUpdate reads no
                    // Sex page keys, so changing them refreshes no Sex page.
                    item["P2218_13_300"] = SexPageGenerate;
                }

                // 取得表單值(欄位值為SexPageTemplate)
                string SexPageTemplate = null;
                SexPageTemplate = context.Request.Form["SexPageTemplate"];
                if (SexPageTemplate != null)
                {
                    // Add and Modify keep a non-empty template value as the posted string and
                    // replace an empty one with DBNull.
                    item["P2218_13_301"] = SexPageTemplate;
                }

                // 取得表單值(欄位值為SexPageID)
                string SexPageID = null;
                SexPageID = context.Request.Form["SexPageID"];
                if (SexPageID != null)
                {
                    // Unlike SexID, this page id is not converted to a Guid; it stays a string
                    // unless empty.
                    item["P2218_13_302"] = SexPageID;
                }

                // 取得表單值(欄位值為SexPageExtension)
                string SexPageExtension = null;
                SexPageExtension = context.Request.Form["SexPageExtension"];
                if (SexPageExtension != null)
                {
                    // Same normalization as the other page keys: empty becomes DBNull, anything
                    // else is kept.
                    item["P2218_13_303"] = SexPageExtension;
                }

                // 取得表單值(欄位值為RegionID)
                string RegionID = null;
                RegionID = context.Request.Form["RegionID"];
                if (RegionID != null)
                {
                    // Parsed to a Guid by Add, with empty or Guid.Empty text stored as DBNull.
                    item["P2218_13_42"] = RegionID;
                }

                // 取得表單值(欄位值為RegionName)
                string RegionName = null;
                RegionName = context.Request.Form["RegionName"];
                if (RegionName != null)
                {
                    // Language-suffixed display name; kept as text, or DBNull when empty.
                    item["P2218_13_68" + this.Lang] = RegionName;
                }

                // 取得表單值(欄位值為RegionPageGenerate)
                string RegionPageGenerate = null;
                RegionPageGenerate = context.Request.Form["RegionPageGenerate"];
                if (RegionPageGenerate != null)
                {
                    // SmartUpdate passes this key as the page-generate argument for the region
                    // refresh, alongside 297 as template, 298 as page id and 299 as extension.
                    item["P2218_13_296"] = RegionPageGenerate;
                }

                // 取得表單值(欄位值為RegionPageTemplate)
                string RegionPageTemplate = null;
                RegionPageTemplate = context.Request.Form["RegionPageTemplate"];
                if (RegionPageTemplate != null)
                {
                    // Template for the region page; read by SmartUpdate together with the other
                    // three region page keys.
                    item["P2218_13_297"] = RegionPageTemplate;
                }

                // 取得表單值(欄位值為RegionPageID)
                string RegionPageID = null;
                RegionPageID = context.Request.Form["RegionPageID"];
                if (RegionPageID != null)
                {
                    // SmartUpdate refreshes region pages only when this key is not DBNull, so
                    // posting an empty RegionPageID (which Add turns into DBNull) switches off
                    // region refreshing for the record.
                    item["P2218_13_298"] = RegionPageID;
                }

                // 取得表單值(欄位值為RegionPageExtension)
                string RegionPageExtension = null;
                RegionPageExtension = context.Request.Form["RegionPageExtension"];
                if (RegionPageExtension != null)
                {
                    // Extension passed to the region page refresh; empty becomes DBNull like the
                    // other page fields.
                    item["P2218_13_299"] = RegionPageExtension;
                }

                // 取得表單值(欄位值為LanguageID)
                string LanguageID = null;
                LanguageID = context.Request.Form["LanguageID"];
                if (LanguageID != null)
                {
                    // Converted to a Guid by Add, with empty or Guid.Empty text stored as DBNull.
                    item["P2218_13_43"] = LanguageID;
                }

                // 取得表單值(欄位值為LanguageName)
                string LanguageName = null;
                LanguageName = context.Request.Form["LanguageName"];
                if (LanguageName != null)
                {
                    // Language-suffixed name, stored as text or DBNull.
                    item["P2218_13_70" + this.Lang] = LanguageName;
                }

                // 取得表單值(欄位值為LanguagePageGenerate)
                string LanguagePageGenerate = null;
                LanguagePageGenerate = context.Request.Form["LanguagePageGenerate"];
                if (LanguagePageGenerate != null)
                {
                    // Page-generate argument for the language refresh in SmartUpdate, paired with
                    // 305 template, 306 page id and 307 extension.
                    item["P2218_13_304"] = LanguagePageGenerate;
                }

                // 取得表單值(欄位值為LanguagePageTemplate)
                string LanguagePageTemplate = null;
                LanguagePageTemplate = context.Request.Form["LanguagePageTemplate"];
                if (LanguagePageTemplate != null)
                {
                    // Template for the language page refresh.
                    item["P2218_13_305"] = LanguagePageTemplate;
                }

                // 取得表單值(欄位值為LanguagePageID)
                string LanguagePageID = null;
                LanguagePageID = context.Request.Form["LanguagePageID"];
                if (LanguagePageID != null)
                {
                    // SmartUpdate skips the language refresh when this key is DBNull, as happens
                    // after an empty LanguagePageID is posted.
                    item["P2218_13_306"] = LanguagePageID;
                }

                // 取得表單值(欄位值為LanguagePageExtension)
                string LanguagePageExtension = null;
                LanguagePageExtension = context.Request.Form["LanguagePageExtension"];
                if (LanguagePageExtension != null)
                {
                    // Extension for the language page refresh.
                    item["P2218_13_307"] = LanguagePageExtension;
                }

                // 取得表單值(欄位值為Picture)
                string Picture = null;
                Picture = context.Request.Form["Picture"];
                if (Picture != null)
                {
                    // Stored as given; Delete and UploadPicture later remove the file at this path
                    // only when it starts with "/" and IsInUploadFolder accepts it, so external
                    // URLs here are never deleted.
                    item["P2218_13_47"] = Picture;
                }

                // 取得表單值(欄位值為Thumbnail)
                string Thumbnail = null;
                Thumbnail = context.Request.Form["Thumbnail"];
                if (Thumbnail != null)
                {
                    // Stored as given; the same deletion rules as the picture path apply to this
                    // path in Delete, UploadPicture and UploadThumbnail.
                    item["P2218_13_48"] = Thumbnail;
                }

                // 取得表單值(欄位值為Description)
                string Description = null;
                Description = context.Request.Form["Description"];
                if (Description != null)
                {
                    // Language-suffixed description; Add maps empty to DBNull.
                    item["P2218_13_53" + this.Lang] = Description;
                }

                // 取得表單值(欄位值為MetaKeywords)
                string MetaKeywords = null;
                MetaKeywords = context.Request.Form["MetaKeywords"];
                if (MetaKeywords != null)
                {
                    // Language-suffixed keywords text, DBNull when empty.
                    item["P2218_13_59" + this.Lang] = MetaKeywords;
                }

                // 取得表單值(欄位值為MetaDescription)
                string MetaDescription = null;
                MetaDescription = context.Request.Form["MetaDescription"];
                if (MetaDescription != null)
                {
                    // Language-suffixed description text, DBNull when empty.
                    item["P2218_13_60" + this.Lang] = MetaDescription;
                }

                // 取得表單值(欄位值為HitCount)
                string HitCount = null;
                HitCount = context.Request.Form["HitCount"];
                if (HitCount != null)
                {
                    // Passed through as a raw string with no conversion in Add; the counter is
                    // otherwise changed through IncrementHitCount, which the data object performs
                    // directly.
                    item["P2218_13_54"] = HitCount;
                }

                // 取得表單值(欄位值為Up)
                string Up = null;
                Up = context.Request.Form["Up"];
                if (Up != null)
                {
                    // Raw string, not checked or converted by Add.
                    item["P2218_13_57"] = Up;
                }

                // 取得表單值(欄位值為Down)
                string Down = null;
                Down = context.Request.Form["Down"];
                if (Down != null)
                {
                    // Raw string, not checked or converted by Add.
                    item["P2218_13_58"] = Down;
                }

                // 取得表單值(欄位值為IsRecommended)
                string IsRecommended = null;
                IsRecommended = context.Request.Form["IsRecommended"];
                if (IsRecommended != null)
                {
                    // The flag is sent as whatever text the client posted; the Recommend and
                    // UnRecommend methods instead write a real bool to the same key.
                    item["P2218_13_64"] = IsRecommended;
                }

                // 取得表單值(欄位值為IsHeld)
                string IsHeld = null;
                IsHeld = context.Request.Form["IsHeld"];
                if (IsHeld != null)
                {
                    // Posted as text; Hold and UnHold write a bool to this key.
                    item["P2218_13_65"] = IsHeld;
                }

                // 取得表單值(欄位值為IsChecked)
                string IsChecked = null;
                IsChecked = context.Request.Form["IsChecked"];
                if (IsChecked != null)
                {
                    // Posted as text; Check and UnCheck write a bool to this key.
                    item["P2218_13_61"] = IsChecked;
                }

                // 取得表單值(欄位值為IsDeleted)
                string IsDeleted = null;
                IsDeleted = context.Request.Form["IsDeleted"];
                if (IsDeleted != null)
                {
                    // Posted as text; Recycle and Recover write a bool to this key.
                    item["P2218_13_62"] = IsDeleted;
                }

                // 取得表單值(欄位值為TagNames)
                string TagNames = null;
                TagNames = context.Request.Form["TagNames"];
                if (TagNames != null)
                {
                    // Language-suffixed tag names, DBNull when empty.
                    item["P2218_13_74" + this.Lang] = TagNames;
                }

                // 取得表單值(欄位值為TagPageGenerates)
                string TagPageGenerates = null;
                TagPageGenerates = context.Request.Form["TagPageGenerates"];
                if (TagPageGenerates != null)
                {
                    // The four tag page keys (308 to 311) hold '|'-separated lists that
                    // SmartUpdate splits and reads by the same index, so position i in each list
                    // must belong to the same tag.
                    item["P2218_13_308"] = TagPageGenerates;
                }

                // 取得表單值(欄位值為TagPageTemplates)
                string TagPageTemplates = null;
                TagPageTemplates = context.Request.Form["TagPageTemplates"];
                if (TagPageTemplates != null)
                {
                    // The template list must have at least as many '|'-separated entries as the
                    // tag id list, or SmartUpdate throws IndexOutOfRangeException at that index.
                    item["P2218_13_309"] = TagPageTemplates;
                }

                // 取得表單值(欄位值為TagPageIDs)
                string TagPageIDs = null;
                TagPageIDs = context.Request.Form["TagPageIDs"];
                if (TagPageIDs != null)
                {
                    // SmartUpdate treats an empty id entry as "skip", so a trailing '|' such as
                    // "a|b|" is harmless, while an empty value becomes DBNull and disables tag
                    // refreshes entirely.
                    item["P2218_13_310"] = TagPageIDs;
                }

                // 取得表單值(欄位值為TagPageExtensions)
                string TagPageExtensions = null;
                TagPageExtensions = context.Request.Form["TagPageExtensions"];
                if (TagPageExtensions != null)
                {
                    // The extension list is indexed in step with the tag id list inside
                    // SmartUpdate.
                    item["P2218_13_311"] = TagPageExtensions;
                }

                // 取得表單值(欄位值為PageGenerate)
                string PageGenerate = null;
                PageGenerate = context.Request.Form["PageGenerate"];
                if (PageGenerate != null)
                {
                    // Page-generate value for the record's own page refresh.
                    item["P2218_13_291"] = PageGenerate;
                }

                // 取得表單值(欄位值為PageTemplate)
                string PageTemplate = null;
                PageTemplate = context.Request.Form["PageTemplate"];
                if (PageTemplate != null)
                {
                    // Template for the record's own page refresh.
                    item["P2218_13_292"] = PageTemplate;
                }

                // 取得表單值(欄位值為PageID)
                string PageID = null;
                PageID = context.Request.Form["PageID"];
                if (PageID != null)
                {
                    // Add runs SmartUpdate only when this key is present, so posting PageID (even
                    // empty, which becomes DBNull) triggers the page refresh after insert, and
                    // omitting it skips all refreshes.
                    item["P2218_13_293"] = PageID;
                }

                // 取得表單值(欄位值為PageExtension)
                string PageExtension = null;
                PageExtension = context.Request.Form["PageExtension"];
                if (PageExtension != null)
                {
                    // Extension for the record's own page refresh.
                    item["P2218_13_294"] = PageExtension;
                }

                // 取得表單值(欄位值為PageUrl)
                string PageUrl = null;
                PageUrl = context.Request.Form["PageUrl"];
                if (PageUrl != null)
                {
                    // Stored only; SmartUpdate does not pass this key.
                    item["P2218_13_295"] = PageUrl;
                }

                // 取得表單值(欄位值為CreateTime)
                string CreateTime = null;
                CreateTime = context.Request.Form["CreateTime"];
                if (CreateTime != null)
                {
                    // Add parses a non-empty value with Convert.ToDateTime, using the current
                    // culture, and falls back to DateTime.Now when it is missing or empty.
                    item["P2218_13_49"] = CreateTime;
                }

                // 加入記錄
                RetValue = Add(item);
            }
            else if (Operation == "Modify") // 標頭檔參數為Modify
            {
                // 取得在資料庫中紀錄的代號
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                // 初始化資料項目
                Dictionary<string, object> changes = new Dictionary<string, object>();

                // 取得表單值(欄位值為ID)
                string ID = null;
                // Here the form ID replaces the Guid key of the row picked by the integer
                // query-string ID; Modify parses it to a Guid, and if it is absent the Guid key is
                // left unchanged.
                ID = context.Request.Form["ID"];
                if (ID != null)
                {
                    changes["P2218_13_40"] = ID;
                }

                // 取得表單值(欄位值為Name)
                string Name = null;
                Name = context.Request.Form["Name"];
                if (Name != null)
                {
                    // Only fields the client posts end up in changes, so this branch can update
                    // any subset of columns without touching the others.
                    changes["P2218_13_45" + this.Lang] = Name;
                }

                // 取得表單值(欄位值為Style)
                string Style = null;
                Style = context.Request.Form["Style"];
                if (Style != null)
                {
                    changes["P2218_13_344"] = Style;
                }

                // 取得表單值(欄位值為FirstLetter)
                string FirstLetter = null;
                FirstLetter = context.Request.Form["FirstLetter"];
                if (FirstLetter != null)
                {
                    changes["P2218_13_46" + this.Lang] = FirstLetter;
                }

                // 取得表單值(欄位值為SexID)
                string SexID = null;
                SexID = context.Request.Form["SexID"];
                if (SexID != null)
                {
                    // Modify applies the same Guid rule as Add: empty or Guid.Empty text clears
                    // the link to DBNull.
                    changes["P2218_13_44"] = SexID;
                }

                // 取得表單值(欄位值為SexName)
                string SexName = null;
                SexName = context.Request.Form["SexName"];
                if (SexName != null)
                {
                    changes["P2218_13_72" + this.Lang] = SexName;
                }

                // 取得表單值(欄位值為SexPageGenerate)
                string SexPageGenerate = null;
                SexPageGenerate = context.Request.Form["SexPageGenerate"];
                if (SexPageGenerate != null)
                {
                    changes["P2218_13_300"] = SexPageGenerate;
                }

                // 取得表單值(欄位值為SexPageTemplate)
                string SexPageTemplate = null;
                SexPageTemplate = context.Request.Form["SexPageTemplate"];
                if (SexPageTemplate != null)
                {
                    changes["P2218_13_301"] = SexPageTemplate;
                }

                // 取得表單值(欄位值為SexPageID)
                string SexPageID = null;
                SexPageID = context.Request.Form["SexPageID"];
                if (SexPageID != null)
                {
                    changes["P2218_13_302"] = SexPageID;
                }

                // 取得表單值(欄位值為SexPageExtension)
                string SexPageExtension = null;
                SexPageExtension = context.Request.Form["SexPageExtension"];
                if (SexPageExtension != null)
                {
                    changes["P2218_13_303"] = SexPageExtension;
                }

                // 取得表單值(欄位值為RegionID)
                string RegionID = null;
                RegionID = context.Request.Form["RegionID"];
                if (RegionID != null)
                {
                    // Clearing RegionID does not clear the region page keys; region refreshes keep
                    // running while RegionPageID holds a value.
                    changes["P2218_13_42"] = RegionID;
                }

                // 取得表單值(欄位值為RegionName)
                string RegionName = null;
                RegionName = context.Request.Form["RegionName"];
                if (RegionName != null)
                {
                    changes["P2218_13_68" + this.Lang] = RegionName;
                }

                // 取得表單值(欄位值為RegionPageGenerate)
                string RegionPageGenerate = null;
                RegionPageGenerate = context.Request.Form["RegionPageGenerate"];
                if (RegionPageGenerate != null)
                {
                    changes["P2218_13_296"] = RegionPageGenerate;
                }

                // 取得表單值(欄位值為RegionPageTemplate)
                string RegionPageTemplate = null;
                RegionPageTemplate = context.Request.Form["RegionPageTemplate"];
                if (RegionPageTemplate != null)
                {
                    changes["P2218_13_297"] = RegionPageTemplate;
                }

                // 取得表單值(欄位值為RegionPageID)
                string RegionPageID = null;
                RegionPageID = context.Request.Form["RegionPageID"];
                if (RegionPageID != null)
                {
                    changes["P2218_13_298"] = RegionPageID;
                }

                // 取得表單值(欄位值為RegionPageExtension)
                string RegionPageExtension = null;
                RegionPageExtension = context.Request.Form["RegionPageExtension"];
                if (RegionPageExtension != null)
                {
                    changes["P2218_13_299"] = RegionPageExtension;
                }

                // 取得表單值(欄位值為LanguageID)
                string LanguageID = null;
                LanguageID = context.Request.Form["LanguageID"];
                if (LanguageID != null)
                {
                    // Converted to a Guid or DBNull by Modify in the same way as in Add.
                    changes["P2218_13_43"] = LanguageID;
                }

                // 取得表單值(欄位值為LanguageName)
                string LanguageName = null;
                LanguageName = context.Request.Form["LanguageName"];
                if (LanguageName != null)
                {
                    changes["P2218_13_70" + this.Lang] = LanguageName;
                }

                // 取得表單值(欄位值為LanguagePageGenerate)
                string LanguagePageGenerate = null;
                LanguagePageGenerate = context.Request.Form["LanguagePageGenerate"];
                if (LanguagePageGenerate != null)
                {
                    changes["P2218_13_304"] = LanguagePageGenerate;
                }

                // 取得表單值(欄位值為LanguagePageTemplate)
                string LanguagePageTemplate = null;
                LanguagePageTemplate = context.Request.Form["LanguagePageTemplate"];
                if (LanguagePageTemplate != null)
                {
                    changes["P2218_13_305"] = LanguagePageTemplate;
                }

                // 取得表單值(欄位值為LanguagePageID)
                string LanguagePageID = null;
                LanguagePageID = context.Request.Form["LanguagePageID"];
                if (LanguagePageID != null)
                {
                    changes["P2218_13_306"] = LanguagePageID;
                }

                // 取得表單值(欄位值為LanguagePageExtension)
                string LanguagePageExtension = null;
                LanguagePageExtension = context.Request.Form["LanguagePageExtension"];
                if (LanguagePageExtension != null)
                {
                    changes["P2218_13_307"] = LanguagePageExtension;
                }

                // 取得表單值(欄位值為Picture)
                string Picture = null;
                Picture = context.Request.Form["Picture"];
                if (Picture != null)
                {
                    // Posting a new path here does not delete the previous picture file; only
                    // UploadPicture and Delete remove files.
                    changes["P2218_13_47"] = Picture;
                }

                // 取得表單值(欄位值為Thumbnail)
                string Thumbnail = null;
                Thumbnail = context.Request.Form["Thumbnail"];
                if (Thumbnail != null)
                {
                    changes["P2218_13_48"] = Thumbnail;
                }

                // 取得表單值(欄位值為Description)
                string Description = null;
                Description = context.Request.Form["Description"];
                if (Description != null)
                {
                    changes["P2218_13_53" + this.Lang] = Description;
                }

                // 取得表單值(欄位值為MetaKeywords)
                string MetaKeywords = null;
                MetaKeywords = context.Request.Form["MetaKeywords"];
                if (MetaKeywords != null)
                {
                    changes["P2218_13_59" + this.Lang] = MetaKeywords;
                }

                // 取得表單值(欄位值為MetaDescription)
                string MetaDescription = null;
                MetaDescription = context.Request.Form["MetaDescription"];
                if (MetaDescription != null)
                {
                    changes["P2218_13_60" + this.Lang] = MetaDescription;
                }

                // 取得表單值(欄位值為HitCount)
                string HitCount = null;
                HitCount = context.Request.Form["HitCount"];
                if (HitCount != null)
                {
                    // Allows the counter to be overwritten as text, bypassing IncrementHitCount.
                    changes["P2218_13_54"] = HitCount;
                }

                // 取得表單值(欄位值為Up)
                string Up = null;
                Up = context.Request.Form["Up"];
                if (Up != null)
                {
                    changes["P2218_13_57"] = Up;
                }

                // 取得表單值(欄位值為Down)
                string Down = null;
                Down = context.Request.Form["Down"];
                if (Down != null)
                {
                    changes["P2218_13_58"] = Down;
                }

                // 取得表單值(欄位值為IsRecommended)
                string IsRecommended = null;
                IsRecommended = context.Request.Form["IsRecommended"];
                if (IsRecommended != null)
                {
                    changes["P2218_13_64"] = IsRecommended;
                }

                // 取得表單值(欄位值為IsHeld)
                string IsHeld = null;
                IsHeld = context.Request.Form["IsHeld"];
                if (IsHeld != null)
                {
                    changes["P2218_13_65"] = IsHeld;
                }

                // 取得表單值(欄位值為IsChecked)
                string IsChecked = null;
                IsChecked = context.Request.Form["IsChecked"];
                if (IsChecked != null)
                {
                    changes["P2218_13_61"] = IsChecked;
                }

                // 取得表單值(欄位值為IsDeleted)
                string IsDeleted = null;
                IsDeleted = context.Request.Form["IsDeleted"];
                if (IsDeleted != null)
                {
                    // Setting this through Modify has the same stored effect as Recycle or Recover
                    // but also stamps the modifying user, which those methods do not.
                    changes["P2218_13_62"] = IsDeleted;
                }

                // 取得表單值(欄位值為TagNames)
                string TagNames = null;
                TagNames = context.Request.Form["TagNames"];
                if (TagNames != null)
                {
                    changes["P2218_13_74" + this.Lang] = TagNames;
                }

                // 取得表單值(欄位值為TagPageGenerates)
                string TagPageGenerates = null;
                TagPageGenerates = context.Request.Form["TagPageGenerates"];
                if (TagPageGenerates != null)
                {
                    changes["P2218_13_308"] = TagPageGenerates;
                }

                // 取得表單值(欄位值為TagPageTemplates)
                string TagPageTemplates = null;
                TagPageTemplates = context.Request.Form["TagPageTemplates"];
                if (TagPageTemplates != null)
                {
                    changes["P2218_13_309"] = TagPageTemplates;
                }

                // 取得表單值(欄位值為TagPageIDs)
                string TagPageIDs = null;
                TagPageIDs = context.Request.Form["TagPageIDs"];
                if (TagPageIDs != null)
                {
                    changes["P2218_13_310"] = TagPageIDs;
                }

                // 取得表單值(欄位值為TagPageExtensions)
                string TagPageExtensions = null;
                TagPageExtensions = context.Request.Form["TagPageExtensions"];
                if (TagPageExtensions != null)
                {
                    changes["P2218_13_311"] = TagPageExtensions;
                }

                // 取得表單值(欄位值為PageGenerate)
                string PageGenerate = null;
                PageGenerate = context.Request.Form["PageGenerate"];
                if (PageGenerate != null)
                {
                    // Modify always runs SmartUpdate afterwards, so the new page settings are used
                    // immediately because SmartUpdate re-reads the record after the write.
                    changes["P2218_13_291"] = PageGenerate;
                }

                // 取得表單值(欄位值為PageTemplate)
                string PageTemplate = null;
                PageTemplate = context.Request.Form["PageTemplate"];
                if (PageTemplate != null)
                {
                    changes["P2218_13_292"] = PageTemplate;
                }

                // 取得表單值(欄位值為PageID)
                string PageID = null;
                PageID = context.Request.Form["PageID"];
                if (PageID != null)
                {
                    // Unlike Add, Modify does not depend on this key for refreshing; SmartUpdate
                    // runs whether or not it is posted.
                    changes["P2218_13_293"] = PageID;
                }

                // 取得表單值(欄位值為PageExtension)
                string PageExtension = null;
                PageExtension = context.Request.Form["PageExtension"];
                if (PageExtension != null)
                {
                    changes["P2218_13_294"] = PageExtension;
                }

                // 取得表單值(欄位值為PageUrl)
                string PageUrl = null;
                PageUrl = context.Request.Form["PageUrl"];
                if (PageUrl != null)
                {
                    changes["P2218_13_295"] = PageUrl;
                }

                // 取得表單值(欄位值為UpdateTime)
                string UpdateTime = null;
                UpdateTime = context.Request.Form["UpdateTime"];
                if (UpdateTime != null)
                {
                    // Unlike Add, the update time is only stored when posted; Modify never stamps
                    // DateTime.Now on its own, and the Modify branch never reads CreateTime.
                    changes["P2218_13_50"] = UpdateTime;
                }

                // 修改記錄
                Modify(id, changes);
            }
            else if (Operation == "Delete") // 標頭檔參數為Delete
            {
                // 取得要刪除的記錄代號
                string id = context.Request.QueryString["ID"];

                // 將字串分割為字串數位
                string[] IDs = id.Split('|');

                // 逐一將記錄刪除
                for (int i = 0; i < IDs.Length; i++)
                {
                    // 檢查字串中是否有值
                    if (!String.IsNullOrEmpty(IDs[i]))
                    {
                        // 刪除記錄
                        Delete(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "Recycle") // 標頭檔參數為Recycle
            {
                // 取得要處理的記錄代號
                string id = context.Request.QueryString["ID"];

                // 將字串分割為字串數位
                string[] IDs = id.Split('|');

                // 逐一處理記錄
                for (int i = 0; i < IDs.Length; i++)
                {
                    // 檢查字串中是否有值
                    if (!String.IsNullOrEmpty(IDs[i]))
                    {
                        // 回收記錄
                        Recycle(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "Recover") // 標頭檔參數為Recover
            {
                // 取得要處理的記錄代號
                string id = context.Request.QueryString["ID"];

                // 將字串分割為字串數位
                string[] IDs = id.Split('|');

                // 逐一處理記錄
                for (int i = 0; i < IDs.Length; i++)
                {
                    // 檢查字串中是否有值
                    if (!String.IsNullOrEmpty(IDs[i]))
                    {
                        // 還原記錄
                        Recover(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "Check") // 標頭檔參數為Check
            {
                // 取得要處理的記錄代號
                string id = context.Request.QueryString["ID"];

                // 將字串分割為字串數位
                string[] IDs = id.Split('|');

                // 逐一處理記錄
                for (int i = 0; i < IDs.Length; i++)
                {
                    // 檢查字串中是否有值
                    if (!String.IsNullOrEmpty(IDs[i]))
                    {
                        // 審核記錄
                        Check(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "UnCheck") // 標頭檔參數為UnCheck
            {
                // 取得要處理的記錄代號
                string id = context.Request.QueryString["ID"];

                // 將字串分割為字串數位
                string[] IDs = id.Split('|');

                // 逐一處理記錄
                for (int i = 0; i < IDs.Length; i++)
                {
                    // 檢查字串中是否有值
                    if (!String.IsNullOrEmpty(IDs[i]))
                    {
                        // 取消審核
                        UnCheck(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "Recommend") // 標頭檔參數為Recommend
            {
                // 取得要處理的記錄代號
                string id = context.Request.QueryString["ID"];

                // 將字串分割為字串數位
                string[] IDs = id.Split('|');

                // 逐一處理記錄
                for (int i = 0; i < IDs.Length; i++)
                {
                    // 檢查字串中是否有值
                    if (!String.IsNullOrEmpty(IDs[i]))
                    {
                        // 推薦記錄
                        Recommend(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "UnRecommend") // 標頭檔參數為UnRecommend
            {
                // 取得要處理的記錄代號
                string id = context.Request.QueryString["ID"];

                // 將字串分割為字串數位
                string[] IDs = id.Split('|');

                // 逐一處理記錄
                for (int i = 0; i < IDs.Length; i++)
                {
                    // 檢查字串中是否有值
                    if (!String.IsNullOrEmpty(IDs[i]))
                    {
                        // 取消推薦
                        UnRecommend(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "Hold") // 標頭檔參數為Hold
            {
                // 取得要處理的記錄代號
                string id = context.Request.QueryString["ID"];

                // 將字串分割為字串數位
                string[] IDs = id.Split('|');

                // 逐一處理記錄
                for (int i = 0; i < IDs.Length; i++)
                {
                    // 檢查字串中是否有值
                    if (!String.IsNullOrEmpty(IDs[i]))
                    {
                        // 保存記錄
                        Hold(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "UnHold") // 標頭檔參數為UnHold
            {
                // 取得要處理的記錄代號
                string id = context.Request.QueryString["ID"];

                // 將字串分割為字串數位
                string[] IDs = id.Split('|');

                // 逐一處理記錄
                for (int i = 0; i < IDs.Length; i++)
                {
                    // 檢查字串中是否有值
                    if (!String.IsNullOrEmpty(IDs[i]))
                    {
                        // 取消保存
                        UnHold(Convert.ToInt32(IDs[i]));
                    }
                }
            }
            else if (Operation == "MoveRecommend") // 標頭檔參數為MoveRecommend
            {
                // 取得來源
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                // 取得目的
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                // 移動
                MoveRecommend(from, to);
            }
            else if (Operation == "MoveHold") // 標頭檔參數為MoveHold
            {
                // 取得來源
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                // 取得目的
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                // 移動
                MoveHold(from, to);
            }
            else if (Operation == "List") // 標頭檔參數為List
            {
                // strPage is reused for both paging values; page and pageSize default to -1, which
                // List documents as fetching everything, so "Page=2&PageSize=20" returns the
                // second page of twenty while omitting both returns all rows.
                string strPage = null;

                // 取得筆數
                int page = -1;;
                // 目前頁碼
                strPage = context.Request.QueryString["Page"];
                // Only a missing value keeps -1; a value that is present but empty reaches
                // Convert.ToInt32, which throws FormatException for "".
                if (strPage != null)
                {
                    // Non-numeric text throws FormatException here, before any rights check or
                    // data access happens.
                    page = Convert.ToInt32(strPage);
                }

                // 取得每頁行數
                int pageSize = -1;
                // 每頁行數
                strPage = context.Request.QueryString["PageSize"];
                // Same rule as the page number: absent means -1, present means it must be an
                // integer.
                if (strPage != null)
                {
                    // A page size without a page number still leaves page at -1.
                    pageSize = Convert.ToInt32(strPage);
                }
 
                // 取得過濾條件式
                string condition = context.Request.QueryString["Condition"];

                // 取得排序條件式
                string sort = context.Request.QueryString["Sort"];

                // 取得記錄列表
                RetValue = List(page, pageSize, condition, sort);
            }
            else if (Operation == "IncrementHitCount") // 標頭檔參數為IncrementHitCount
            {
                // 取得記錄代號
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // The counter operations call the data object directly: they perform no rights
                // check and no SmartUpdate, so pages are not refreshed when counts change.
                IncrementHitCount(id);
            }
            else if (Operation == "IncrementUp") // 標頭檔參數為IncrementUp
            {
                // 取得記錄代號
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Convert.ToInt32 on a missing ID yields 0, so an absent ID increments whatever
                // record has id 0, if any.
                IncrementUp(id);
            }
            else if (Operation == "IncrementDown") // 標頭檔參數為IncrementDown
            {
                // 取得記錄代號
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Same path as IncrementUp, for the other counter.
                IncrementDown(id);
            }
            else if (Operation == "GetHitCount") // 標頭檔參數為GetHitCount
            {
                // 取得記錄代號
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // GetHitCount returns an int, which is boxed into RetValue for the AJAX response.
                RetValue = GetHitCount(id);
            }
            else if (Operation == "GetUp") // 標頭檔參數為GetUp
            {
                // 取得記錄代號
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // No rights check is done for reading this counter.
                RetValue = GetUp(id);
            }
            else if (Operation == "GetDown") // 標頭檔參數為GetDown
            {
                // 取得記錄代號
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // No rights check is done for reading this counter.
                RetValue = GetDown(id);
            }
            else if (Operation == "GetInnerIDFromGuid") // 標頭檔參數為GetInnerIDFromGuid
            {
                // 取得Guid
                Guid ID = new Guid(context.Request.QueryString["ID"]);
                // new Guid throws FormatException for malformed text and ArgumentNullException
                // when ID is missing from the query string.
                RetValue = GetInnerIDFromGuid(ID);
            }
            else if (Operation == "Replace") // 標頭檔參數為Replace
            {
                // 取得屬性
                string property = context.Request.Form["Property"];
                // 原字串
                string from = context.Request.Form["From"];
                // 新字串 
                string to = context.Request.Form["To"];
                // Unlike most operations, all three arguments come from the posted form; the
                // property name is passed unchanged to Dal.Replace, and no SmartUpdate follows.
                Replace(property, from, to);
            }
            else if (Operation == "CreateAllThumbnail") // 標頭檔參數為CreateAllThumbnail
            {
                // Runs over every record in one request; see CreateAllThumbnail for which rows it
                // touches.
                CreateAllThumbnail();
            }
            else
            {
                // An absent or unknown Operation ends here; the exception message is the literal
                // text "lang_header_param".
                throw (new Exception("lang_header_param"));
            }

            // 回傳值
            return RetValue;
        }

        /// <summary>
        /// 上傳檔案
        /// </summary>
        /// <param name="fieldName">欄位名稱</param>
        /// <param name="uploadFile">上傳的檔案路徑或全檔名</param>
        /// <param name="isLast">是否為最後一個數據區段</param>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // The upload hook gets no HttpContext argument, so it reads Operation from
            // HttpContext.Current; it is called once per chunk with isLast telling whether this is
            // the final one.
            string Operation = HttpContext.Current.Request.QueryString["Operation"];
            if (Operation == "UploadPicture")
            {
                // uploadFile is passed by ref so that on non-final chunks UploadPicture can
                // rewrite the target path that the caller then writes the data to.
                UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else if (Operation == "UploadThumbnail")
            {
                // Same ref contract as UploadPicture, but targeting the thumbnail folder.
                UploadThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
            {
                // Same message text as an unknown ExecuteService operation.
                throw (new Exception("lang_header_param"));
            }
        }

        #region 自訂函數

        /// <summary>
        /// 智慧更新
        /// </summary>
        /// <param name="id">唯一代碼</param>
        /// <param name="justObject">只更新該物件</param>
        private void SmartUpdate(object id, bool justObject)
        {
            // 關閉存取檢查
            this.Dal.CheckRight = false;

            // 取得要更新的記錄
            Dictionary<string, object> record = this.Dal.Get(id);

            // 更新自己
            SmartUpdate("Person", record["P2218_13_293"], record["P2218_13_294"], record["P2218_13_291"], record["P2218_13_292"], justObject);

            // 如果不是只更新該物件
            if (!justObject)
            {
                // 檢查地區
                if (!Convert.IsDBNull(record["P2218_13_298"]))
                {
                    // 更新地區
                    SmartUpdate("Region", record["P2218_13_298"], record["P2218_13_299"], record["P2218_13_296"], record["P2218_13_297"], false);

                    // 初始化地區
                    using (IRegion region = (IRegion)this.Manager.CreateObject("Region", this.InstanceID, this.Lang, false))
                    {
                        // 取得要更新的記錄
                        Dictionary<string, object> record2 = region.Get(record["P2218_13_298"]);

                        // 逐一檢查並更新地區父層記錄
                        while (!object.Equals(record2["P2218_10_19"], Guid.Empty))
                        {
                            // Walks up the region tree one parent at a time: each pass loads the
                            // parent named by P2218_10_19 and refreshes its page, stopping when a
                            // parent key equals Guid.Empty; for a record in a city whose parent is
                            // a province whose parent is Guid.Empty, the city is refreshed first
                            // and the province in this loop, then the loop ends.
                            record2 = region.Get(record2["P2218_10_19"]);

                            // 更新地區
                            SmartUpdate("Region", record2["P2218_10_336"], record2["P2218_10_337"], record2["P2218_10_334"], record2["P2218_10_335"], false);
                        }
                    }
                }

                // 檢查語系
                if (!Convert.IsDBNull(record["P2218_13_306"]))
                {
                    // 更新語系
                    SmartUpdate("Language", record["P2218_13_306"], record["P2218_13_307"], record["P2218_13_304"], record["P2218_13_305"], false);
                }

                // 含有標籤
                if (record["P2218_13_310"].ToString().Length > 0)
                {
                    // The tag id string is split on '|' and read in parallel with the next three
                    // lists; for example ids "t1|t2|" gives ["t1","t2",""], and the empty last
                    // entry is skipped by the inner check.
                    string[] ids = record["P2218_13_310"].ToString().Split('|');
                    // exts[i] is read for every non-empty id, so this list must be at least as
                    // long as the id list.
                    string[] exts = record["P2218_13_311"].ToString().Split('|');
                    // Indexed in step with ids; a DBNull value becomes "" via ToString and splits
                    // into a single empty entry.
                    string[] pageGenerates = record["P2218_13_308"].ToString().Split('|');
                    // Indexed in step with ids, like the other two lists.
                    string[] pageTemplates = record["P2218_13_309"].ToString().Split('|');

                    // 逐一更新每一個編號
                    for (int i = 0; i < ids.Length; i++)
                    {
                        // 若不是空值則繼續
                        if (ids[i] != "")
                        {
                            // 更新標籤
                            SmartUpdate("Tag", ids[i], exts[i], pageGenerates[i], pageTemplates[i], false);
                        }
                    }
                }
            }

            // 清除目前的內容
            SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// 透過Guid來取得內部代號
        /// </summary>
        /// <param name="guid">Guid</param>
        /// <returns>內部代號</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Straight pass-through to the data object with no rights check.
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 透過內部代號來取得Guid
        /// </summary>
        /// <param name="id">內部代號</param>
        /// <returns>Guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // Straight pass-through with no rights check; Get and the guarded methods use this
            // lookup to turn an inner id into the Guid that ValidateRight expects.
            return this.Dal.GetGuidFromInnerID(id);
        }

        #endregion

        #region 資料庫操作

        /// <summary>
        /// 讀取記錄
        /// </summary>
        /// <param name="id">唯一代碼</param>
        /// <returns>記錄</returns>
        public Dictionary<string, object> Get(object id)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // 起始權限檢查
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // The right is checked against the record's Guid, not its inner id, so rights can
                // be per record.
                ValidateRight("Get", guid);
            }
            // Delete calls this Get after its own check, so with CheckRight on a delete validates
            // both "Delete" and "Get" for the same record.
            return this.Dal.Get(id);
        }

        /// <summary>
        /// 新增記錄
        /// </summary>
        /// <param name="item">資料項目</param>
        /// <returns>經由系統給定的唯一代碼</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // No record exists yet, so the check runs against Guid.Empty rather than a record
                // Guid.
                ValidateRight("Add", Guid.Empty);
            }

            #region 檢查欄位型態

            // ToString lets a Guid, a string or any other value be tested the same way; a missing
            // or empty value gets a newly generated Guid.
            if (!item.ContainsKey("P2218_13_40") || item["P2218_13_40"].ToString() == string.Empty)
            {
                // This generated Guid is what Add returns and what SmartUpdate later uses to
                // re-read the new row.
                item["P2218_13_40"] = Guid.NewGuid();
            }
            else if (!(item["P2218_13_40"] is Guid))
            {
                // A value already of type Guid is left alone; any other value is formatted and
                // parsed, throwing FormatException if it is not a Guid.
                item["P2218_13_40"] = new Guid(item["P2218_13_40"].ToString());
            }

            // From here on, plain text keys are cast directly to string, so when present they must
            // hold a string or null; a value of another type, including DBNull, throws
            // InvalidCastException.
            if (item.ContainsKey("P2218_13_344"))
            {
                // A null value passes the cast and is then replaced by DBNull, the same as an
                // empty string.
                string tmp = (string)item["P2218_13_344"];
                if (String.IsNullOrEmpty(tmp))
                {
                    // The dictionary is changed in place, so the caller's dictionary also sees
                    // DBNull afterwards.
                    item["P2218_13_344"] = System.DBNull.Value;
                }
            }

            // Id-link keys use ToString instead of a cast, so they accept either a string or an
            // existing Guid.
            if (item.ContainsKey("P2218_13_44"))
            {
                string tmp = item["P2218_13_44"].ToString();
                // Both an empty string and the text of Guid.Empty count as "no link".
                if (tmp != string.Empty && tmp != Guid.Empty.ToString())
                {
                    // Parsing accepts any format the Guid constructor accepts and throws
                    // FormatException otherwise.
                    item["P2218_13_44"] = new Guid(tmp);
                }
                else
                {
                    // An unlinked value is stored as DBNull rather than as Guid.Empty.
                    item["P2218_13_44"] = System.DBNull.Value;
                }
            }

            // Because the key includes this.Lang, this check only sees the value for the current
            // language; keys posted for another language suffix pass through unchecked.
            if (item.ContainsKey("P2218_13_72" + this.Lang))
            {
                string tmp = (string)item["P2218_13_72" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_72" + this.Lang] = System.DBNull.Value;
                }
            }

            // Empty page-generate values become DBNull; non-empty text is kept as text.
            if (item.ContainsKey("P2218_13_300"))
            {
                string tmp = (string)item["P2218_13_300"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_300"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_301"))
            {
                string tmp = (string)item["P2218_13_301"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_301"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_302"))
            {
                string tmp = (string)item["P2218_13_302"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_302"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_303"))
            {
                string tmp = (string)item["P2218_13_303"];
                // Region and Sex page keys share the same empty-to-DBNull rule.
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_303"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_42"))
            {
                // Uses ToString so a Guid passed by a caller in code is accepted as well as form
                // text.
                string tmp = item["P2218_13_42"].ToString();
                if (tmp != string.Empty && tmp != Guid.Empty.ToString())
                {
                    item["P2218_13_42"] = new Guid(tmp);
                }
                else
                {
                    item["P2218_13_42"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_68" + this.Lang))
            {
                string tmp = (string)item["P2218_13_68" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_68" + this.Lang] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_296"))
            {
                string tmp = (string)item["P2218_13_296"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_296"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_297"))
            {
                string tmp = (string)item["P2218_13_297"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_297"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_298"))
            {
                // The region page id is only normalized for emptiness, not parsed as a Guid, so
                // SmartUpdate receives it as the stored string.
                string tmp = (string)item["P2218_13_298"];
                if (String.IsNullOrEmpty(tmp))
                {
                    // DBNull here is what makes SmartUpdate skip the region refresh and the parent
                    // walk.
                    item["P2218_13_298"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_299"))
            {
                string tmp = (string)item["P2218_13_299"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_299"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_43"))
            {
                // Same Guid-or-DBNull rule as the sex and region links.
                string tmp = item["P2218_13_43"].ToString();
                if (tmp != string.Empty && tmp != Guid.Empty.ToString())
                {
                    item["P2218_13_43"] = new Guid(tmp);
                }
                else
                {
                    item["P2218_13_43"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_70" + this.Lang))
            {
                string tmp = (string)item["P2218_13_70" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_70" + this.Lang] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_304"))
            {
                string tmp = (string)item["P2218_13_304"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_304"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_305"))
            {
                string tmp = (string)item["P2218_13_305"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_305"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_306"))
            {
                // DBNull here makes SmartUpdate skip the language page refresh.
                string tmp = (string)item["P2218_13_306"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_306"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_307"))
            {
                string tmp = (string)item["P2218_13_307"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_307"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_53" + this.Lang))
            {
                string tmp = (string)item["P2218_13_53" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_53" + this.Lang] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_59" + this.Lang))
            {
                string tmp = (string)item["P2218_13_59" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_59" + this.Lang] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_60" + this.Lang))
            {
                string tmp = (string)item["P2218_13_60" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_60" + this.Lang] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_74" + this.Lang))
            {
                string tmp = (string)item["P2218_13_74" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_74" + this.Lang] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_308"))
            {
                string tmp = (string)item["P2218_13_308"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_308"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_309"))
            {
                string tmp = (string)item["P2218_13_309"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_309"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_310"))
            {
                // An empty tag id list becomes DBNull; SmartUpdate turns that back into "" with
                // ToString and skips all tag refreshes.
                string tmp = (string)item["P2218_13_310"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_310"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_311"))
            {
                string tmp = (string)item["P2218_13_311"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_311"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_291"))
            {
                string tmp = (string)item["P2218_13_291"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_291"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_292"))
            {
                string tmp = (string)item["P2218_13_292"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_292"] = System.DBNull.Value;
                }
            }

            // Even when this becomes DBNull the key remains in the dictionary, so the refresh
            // check after insert still runs SmartUpdate.
            if (item.ContainsKey("P2218_13_293"))
            {
                string tmp = (string)item["P2218_13_293"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_293"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_294"))
            {
                string tmp = (string)item["P2218_13_294"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_294"] = System.DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_13_295"))
            {
                string tmp = (string)item["P2218_13_295"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P2218_13_295"] = System.DBNull.Value;
                }
            }

            #endregion

            // 取得使用者資料
            Dictionary<string, string> user = this.Manager.User;
            // With no signed-in user the creator keys are simply not set, and the insert proceeds
            // without them.
            if (user != null)
            {
                // Creator name and creator Guid are written here; Modify writes the modifier into
                // different keys (76 and 52), so creator data survives later edits.
                item["P2218_13_75"] = user["Name"];
                // user["ID"] must be Guid text; otherwise new Guid throws and nothing is inserted.
                item["P2218_13_51"] = new Guid(user["ID"]);
            }

            // 新增記錄
            if (item.ContainsKey("P2218_13_49") && Convert.ToString(item["P2218_13_49"]) != string.Empty)
            {
                // Convert.ToString on the value handles null and non-string types before the
                // emptiness test; the parse uses the current culture.
                item["P2218_13_49"] = Convert.ToDateTime(item["P2218_13_49"]);
            }
            else
            {
                // Used when CreateTime was not posted or was empty.
                item["P2218_13_49"] = System.DateTime.Now;
            }
            // The update time is stamped on insert too, so a new record has both times set; they
            // differ only when a CreateTime was supplied.
            item["P2218_13_50"] = System.DateTime.Now;
            // The insert happens after every conversion above; the refresh that follows depends on
            // this row already existing, since SmartUpdate reads it back through the data object.
            this.Dal.Add(item);

            // 如果有啟用靜態連結
            if (item.ContainsKey("P2218_13_293"))
            {
                // 智慧更新
                SmartUpdate(item["P2218_13_40"], false);
            }

            // 回傳該記錄編號
            return (Guid)item["P2218_13_40"];
        }

        /// <summary>
        /// 修改記錄
        /// </summary>
        /// <param name="id">唯一代碼</param>
        /// <param name="changes">異動項目</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // 先進行權限檢查
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // The inner id is resolved to its Guid first, because the right is checked per
                // record Guid.
                ValidateRight("Modify", guid);
            }

            #region 檢查欄位型態

            // Unlike Add, no new Guid is generated: without this key the record keeps its Guid,
            // and an empty value reaches new Guid and throws FormatException.
            if (changes.ContainsKey("P2218_13_40") && !(changes["P2218_13_40"] is Guid))
            {
                // A Guid value passes through unchanged; any other value is parsed from its text.
                changes["P2218_13_40"] = new Guid(changes["P2218_13_40"].ToString());
            }

            // The remaining checks mirror Add: cast to string, empty or null becomes DBNull, and
            // the Guid links become Guid or DBNull.
            if (changes.ContainsKey("P2218_13_344"))
            {
                string tmp = (string)changes["P2218_13_344"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_344"] = System.DBNull.Value;
                }
            }

            // A posted empty SexID clears the link, because the empty value is still present in
            // changes.
            if (changes.ContainsKey("P2218_13_44"))
            {
                string tmp = changes["P2218_13_44"].ToString();
                if (tmp != string.Empty && tmp != Guid.Empty.ToString())
                {
                    changes["P2218_13_44"] = new Guid(tmp);
                }
                else
                {
                    changes["P2218_13_44"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_72" + this.Lang))
            {
                string tmp = (string)changes["P2218_13_72" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_72" + this.Lang] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_300"))
            {
                string tmp = (string)changes["P2218_13_300"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_300"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_301"))
            {
                string tmp = (string)changes["P2218_13_301"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_301"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_302"))
            {
                string tmp = (string)changes["P2218_13_302"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_302"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_303"))
            {
                string tmp = (string)changes["P2218_13_303"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_303"] = System.DBNull.Value;
                }
            }

            // Same Guid-or-DBNull rule as in Add.
            if (changes.ContainsKey("P2218_13_42"))
            {
                string tmp = changes["P2218_13_42"].ToString();
                if (tmp != string.Empty && tmp != Guid.Empty.ToString())
                {
                    changes["P2218_13_42"] = new Guid(tmp);
                }
                else
                {
                    changes["P2218_13_42"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_68" + this.Lang))
            {
                string tmp = (string)changes["P2218_13_68" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_68" + this.Lang] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_296"))
            {
                string tmp = (string)changes["P2218_13_296"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_296"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_297"))
            {
                string tmp = (string)changes["P2218_13_297"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_297"] = System.DBNull.Value;
                }
            }

            // Clearing this disables future region refreshes for the record, because SmartUpdate
            // checks it for DBNull.
            if (changes.ContainsKey("P2218_13_298"))
            {
                string tmp = (string)changes["P2218_13_298"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_298"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_299"))
            {
                string tmp = (string)changes["P2218_13_299"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_299"] = System.DBNull.Value;
                }
            }

            // Same Guid-or-DBNull rule as in Add.
            if (changes.ContainsKey("P2218_13_43"))
            {
                string tmp = changes["P2218_13_43"].ToString();
                if (tmp != string.Empty && tmp != Guid.Empty.ToString())
                {
                    changes["P2218_13_43"] = new Guid(tmp);
                }
                else
                {
                    changes["P2218_13_43"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_70" + this.Lang))
            {
                string tmp = (string)changes["P2218_13_70" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_70" + this.Lang] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_304"))
            {
                string tmp = (string)changes["P2218_13_304"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_304"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_305"))
            {
                string tmp = (string)changes["P2218_13_305"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_305"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_306"))
            {
                string tmp = (string)changes["P2218_13_306"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_306"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_307"))
            {
                string tmp = (string)changes["P2218_13_307"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_307"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_53" + this.Lang))
            {
                string tmp = (string)changes["P2218_13_53" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_53" + this.Lang] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_59" + this.Lang))
            {
                string tmp = (string)changes["P2218_13_59" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_59" + this.Lang] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_60" + this.Lang))
            {
                string tmp = (string)changes["P2218_13_60" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_60" + this.Lang] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_74" + this.Lang))
            {
                string tmp = (string)changes["P2218_13_74" + this.Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_74" + this.Lang] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_308"))
            {
                string tmp = (string)changes["P2218_13_308"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_308"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_309"))
            {
                string tmp = (string)changes["P2218_13_309"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_309"] = System.DBNull.Value;
                }
            }

            // After the write, SmartUpdate splits the stored tag lists, so these must stay
            // index-aligned with the template, generate and extension lists.
            if (changes.ContainsKey("P2218_13_310"))
            {
                string tmp = (string)changes["P2218_13_310"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_310"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_311"))
            {
                string tmp = (string)changes["P2218_13_311"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_311"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_291"))
            {
                string tmp = (string)changes["P2218_13_291"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_291"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_292"))
            {
                string tmp = (string)changes["P2218_13_292"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_292"] = System.DBNull.Value;
                }
            }

            // In Modify this key has no effect on whether SmartUpdate runs; it always runs after
            // the write.
            if (changes.ContainsKey("P2218_13_293"))
            {
                string tmp = (string)changes["P2218_13_293"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_293"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_294"))
            {
                string tmp = (string)changes["P2218_13_294"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_294"] = System.DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_13_295"))
            {
                string tmp = (string)changes["P2218_13_295"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P2218_13_295"] = System.DBNull.Value;
                }
            }

            #endregion

            // 取得使用者資料
            Dictionary<string, string> user = this.Manager.User;
            // Modifier name and Guid use separate keys from the creator keys set in Add; with no
            // user they are left unchanged.
            if (user != null)
            {
                changes["P2218_13_76"] = user["Name"];
                // user["ID"] must be Guid text, or new Guid throws before the write.
                changes["P2218_13_52"] = new Guid(user["ID"]);
            }

            // 修改記錄
            if (changes.ContainsKey("P2218_13_50"))
            {
                // Only converted when posted; Modify does not stamp the current time itself, so an
                // edit without UpdateTime keeps the previous update time.
                changes["P2218_13_50"] = Convert.ToDateTime(changes["P2218_13_50"]);
            }
            // The write comes before SmartUpdate so that the refresh, which re-reads the record,
            // sees the new values.
            this.Dal.Modify(id, changes);

            // 智慧更新
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 刪除記錄
        /// </summary>
        /// <param name="id">唯一代碼</param>
        public void Delete(int id)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // 先進行權限檢查
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // With CheckRight on, the Get that follows also validates "Get" for the same
                // record, so both rights are needed.
                ValidateRight("Delete", guid);
            }

            /////////////////////////////
            // 做刪除前的相關商業邏輯  //
            /////////////////////////////

            // 讀取記錄
            Dictionary<string, object> record = Get(id);

            // 刪除縮圖
            string thumbnail = record["P2218_13_48"].ToString();
            // A file is deleted only when all three tests hold: the stored path is site-relative
            // (starts with "/"), it maps inside the configured picture or thumbnail folder, and
            // the file exists; otherwise the path is left alone and deletion of the record
            // continues.
            if (thumbnail.StartsWith("/") && IsInUploadFolder(thumbnail) && File.Exists(this.Manager.MapPath(thumbnail)))
            {
                // The thumbnail file is removed before the row, so if this throws the record
                // remains in place.
                File.Delete(this.Manager.MapPath(thumbnail));
            }

            // 刪除主圖
            string picture = record["P2218_13_47"].ToString();
            // Same three tests as for the thumbnail, applied to the main picture path.
            if (picture.StartsWith("/") && IsInUploadFolder(picture) && File.Exists(this.Manager.MapPath(picture)))
            {
                // SmartUpdate then runs before the row is deleted, because it re-reads the record
                // to find its own, region, language and tag pages; after the delete that read
                // would find nothing.
                File.Delete(this.Manager.MapPath(picture));
            }

            // 智慧更新
            SmartUpdate(id, false);

            // 刪除記錄
            this.Dal.Delete(id);
        }

        /// <summary>
        /// 回收記錄
        /// </summary>
        /// <param name="id">唯一代碼</param>
        public void Recycle(int id)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // 先進行權限檢查
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Recycling only sets the deleted flag and keeps the row and its files; Recover
                // sets it back, and only Delete removes files and the row.
                ValidateRight("Recycle", guid);
            }

            // 建立暫存表格
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // 改變刪除旗標
            changes["P2218_13_62"] = true;

            // 修改記錄
            this.Dal.Modify(id, changes);

            // 智慧更新
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 還原記錄
        /// </summary>
        /// <param name="id">唯一代碼</param>
        public void Recover(int id)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // 先進行權限檢查
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Like Recycle, this writes through Dal.Modify directly with a single key, so it
                // does not stamp the modifier or update time that Modify sets.
                ValidateRight("Recover", guid);
            }

            // 建立暫存表格
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // 改變刪除旗標
            changes["P2218_13_62"] = false;

            // 修改記錄
            this.Dal.Modify(id, changes);

            // 智慧更新
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 審核記錄
        /// </summary>
        /// <param name="id">唯一代碼</param>
        public void Check(int id)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // 先進行權限檢查
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Writes true to the checked flag through the data object with just that key, then
                // refreshes related pages.
                ValidateRight("Check", guid);
            }

            // 建立暫存表格
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // 改變審核旗標
            changes["P2218_13_61"] = true;

            // 修改記錄
            this.Dal.Modify(id, changes);

            // 智慧更新
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 取消審核
        /// </summary>
        /// <param name="id">唯一代碼</param>
        public void UnCheck(int id)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // 先進行權限檢查
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Writes false to the checked flag with the same single-key write.
                ValidateRight("UnCheck", guid);
            }

            // 建立暫存表格
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // 改變審核旗標
            changes["P2218_13_61"] = false;

            // 修改記錄
            this.Dal.Modify(id, changes);

            // 智慧更新
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 推薦記錄
        /// </summary>
        /// <param name="id">唯一代碼</param>
        public void Recommend(int id)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // 先進行權限檢查
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Writes true to the recommended flag; the order among recommended records is
                // changed separately by MoveRecommend.
                ValidateRight("Recommend", guid);
            }

            // 建立暫存表格
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // 改變推薦旗標
            changes["P2218_13_64"] = true;

            // 修改記錄
            this.Dal.Modify(id, changes);

            // 智慧更新
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 取消推薦
        /// </summary>
        /// <param name="id">唯一代碼</param>
        public void UnRecommend(int id)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // 先進行權限檢查
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Writes false to the recommended flag.
                ValidateRight("UnRecommend", guid);
            }

            // 建立暫存表格
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // 改變推薦旗標
            changes["P2218_13_64"] = false;

            // 修改記錄
            this.Dal.Modify(id, changes);

            // 智慧更新
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 保存記錄
        /// </summary>
        /// <param name="id">唯一代碼</param>
        public void Hold(int id)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // 先進行權限檢查
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Writes true to the held flag; ordering among held records is changed by
                // MoveHold.
                ValidateRight("Hold", guid);
            }

            // 建立暫存表格
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // 改變保存旗標
            changes["P2218_13_65"] = true;

            // 修改記錄
            this.Dal.Modify(id, changes);

            // 智慧更新
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 取消保存
        /// </summary>
        /// <param name="id">唯一代碼</param>
        public void UnHold(int id)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // 先進行權限檢查
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Writes false to the held flag.
                ValidateRight("UnHold", guid);
            }

            // 建立暫存表格
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // 改變保存旗標
            changes["P2218_13_65"] = false;

            // 修改記錄
            this.Dal.Modify(id, changes);

            // 智慧更新
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 移動推薦記錄
        /// </summary>
        /// <param name="from">來源</param>
        /// <param name="to">目的</param>
        public void MoveRecommend(int from, int to)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // Checked against Guid.Empty because the move involves two records; after the data
                // object reorders, only the from record is passed to SmartUpdate.
                ValidateRight("MoveRecommend", Guid.Empty);
            }

            // 排序記錄
            this.Dal.MoveRecommend(from, to);

            // 智慧更新
            SmartUpdate(from, false);
        }

        /// <summary>
        /// 移動保存記錄
        /// </summary>
        /// <param name="from">來源</param>
        /// <param name="to">目的</param>
        public void MoveHold(int from, int to)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // Same pattern as MoveRecommend: rights on Guid.Empty, reorder, then refresh pages
                // for the from record only.
                ValidateRight("MoveHold", Guid.Empty);
            }

            // 排序記錄
            this.Dal.MoveHold(from, to);

            // 智慧更新
            SmartUpdate(from, false);
        }

        /// <summary>
        /// 取得記錄列表
        /// </summary>
        /// <param name="page">目前頁碼, -1取得全部</param>
        /// <param name="pageSize">每頁大小, -1取得全部</param>
        /// <param name="condition">過濾條件式</param>
        /// <param name="sort">排序依據</param>
        /// <returns>記錄列表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // The condition and sort strings reach the data object unchanged; paging values of
                // -1 come from ExecuteService when the client omits them.
                ValidateRight("List", Guid.Empty);
            }

            // 檢查記錄
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// 取得記錄筆數
        /// </summary>
        /// <param name="condition">過濾條件式</param>
        /// <returns>記錄筆數</returns>
        public int GetRecordCount(string condition)
        {
            // No rights check is done for counting.
            return this.Dal.GetRecordCount(condition);
        }

        #region Tag

        /// <summary>
        /// Tag (含Bll)
        /// </summary>
        public class Tag : QuanoRen.DbObjectBase, QuanoRen.PictureModule.Person.ITag
        {
            /// <summary>
            /// 建構函式(初始化系統資訊)
            /// </summary>
            /// <param name="instanceID">模組實例代號</param>
            /// <param name="lang">語系代碼</param>
            public Tag(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            /// <summary>
            /// AJAX服務接口
            /// </summary>
            /// <param name="context">Http內容</param>
            /// <returns>回傳值</returns>
            public override object ExecuteService(HttpContext context)
            {
                // The nested Tag handler accepts only Add, Delete and List; any other Operation
                // throws the same "lang_header_param" exception as the outer class.
                object RetValue = null;

                // 取得標頭檔的參數
                string Operation = context.Request.QueryString["Operation"];

                // 標頭檔參數為Add
                if (Operation == "Add")
                {
                    // 初始化資料項目
                    Dictionary<string, object> item = new Dictionary<string, object>();

                    // 取得表單值(欄位值為PersonID)
                    item["P2218_14_34"] = context.Request.Form["PersonID"];

                    // 取得表單值(欄位值為TagID)
                    item["P2218_14_35"] = context.Request.Form["TagID"];

                    // 加入記錄
                    RetValue = Add(item);
                }
                else if (Operation == "Delete") // 標頭檔參數為Delete
                {
                    // 取得要刪除的記錄代號
                    string id = context.Request.QueryString["ID"];
                    // A present ID means a '|'-separated list of inner ids deleted one by one;
                    // without it the link is identified by its PersonID and TagID pair.
                    if (id != null)
                    {
                        // 將字串分割為字串數位
                        string[] IDs = id.Split('|');

                        // 逐一將記錄刪除
                        for (int i = 0; i < IDs.Length; i++)
                        {
                            // 檢查字串中是否有值
                            if (!String.IsNullOrEmpty(IDs[i]))
                            {
                                // 刪除記錄
                                Delete(Convert.ToInt32(IDs[i]));
                            }
                        }
                    }
                    else
                    {
                        // 取得要刪除的記錄代號
                        Guid personID = new Guid(context.Request.QueryString["PersonID"]);
                        // Both Guids must be present and well-formed; a missing one reaches new
                        // Guid as null and throws ArgumentNullException.
                        Guid tagID = new Guid(context.Request.QueryString["TagID"]);

                        // 刪除記錄
                        Delete(personID, tagID);
                    }
                }
                else if (Operation == "List") // 標頭檔參數為List
                {
                    // Same paging defaults as the person list: -1 for an omitted value,
                    // FormatException for a non-numeric one.
                    string strPage = null;

                    // 取得筆數
                    int page = -1;;
                    // 目前頁碼
                    strPage = context.Request.QueryString["Page"];
                    if (strPage != null)
                    {
                        page = Convert.ToInt32(strPage);
                    }

                    // 取得每頁行數
                    int pageSize = -1;
                    // 每頁行數
                    strPage = context.Request.QueryString["PageSize"];
                    if (strPage != null)
                    {
                        pageSize = Convert.ToInt32(strPage);
                    }
 
                    // 取得過濾條件式
                    string condition = context.Request.QueryString["Condition"];

                    // 取得排序條件式
                    string sort = context.Request.QueryString["Sort"];

                    // 取得記錄列表
                    RetValue = List(page, pageSize, condition, sort);
                }
                else
                {
                    // Reached for any operation other than the three above.
                    throw (new Exception("lang_header_param"));
                }

                // 回傳值
                return RetValue;
            }

            #region 自訂函數

            /// <summary>
            /// 透過Guid來取得內部代號
            /// </summary>
            /// <param name="guid">Guid</param>
            /// <returns>內部代號</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Pass-through to the tag link data object with no rights check.
                return this.Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 透過內部代號來取得Guid
            /// </summary>
            /// <param name="id">內部代號</param>
            /// <returns>Guid</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                // Pass-through with no rights check; Get and Delete(int) use it to find the Guid
                // for ValidateRight.
                return this.Dal.GetGuidFromInnerID(id);
            }

            #endregion

            #region 資料庫操作

            /// <summary>
            /// 讀取記錄
            /// </summary>
            /// <param name="id">唯一代碼</param>
            /// <returns>記錄</returns>
            public Dictionary<string, object> Get(object id)
            {
                // 檢查存取權限
                if (this.CheckRight == true)
                {
                    // 起始權限檢查
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    // Rights are checked against the link row's Guid.
                    ValidateRight("Get", guid);
                }
                // Returns whatever the data object returns for the inner id.
                return this.Dal.Get(id);
            }

            /// <summary>
            /// 新增記錄
            /// </summary>
            /// <param name="item">資料項目</param>
            /// <returns>經由系統給定的唯一代碼</returns>
            public Guid Add(Dictionary<string, object> item)
            {
                // 檢查存取權限
                if (this.CheckRight == true)
                {
                    // No link row exists yet, so the check uses Guid.Empty.
                    ValidateRight("Add", Guid.Empty);
                }

                #region 檢查欄位型態

                // A missing or empty link Guid is generated here and returned to the caller.
                if (!item.ContainsKey("P2218_14_32") || item["P2218_14_32"].ToString() == string.Empty)
                {
                    // The generated Guid is the return value of Add.
                    item["P2218_14_32"] = Guid.NewGuid();
                }
                else if (!(item["P2218_14_32"] is Guid))
                {
                    // Non-Guid values are parsed from text, so malformed text throws
                    // FormatException.
                    item["P2218_14_32"] = new Guid(item["P2218_14_32"].ToString());
                }

                // The person key is read with the indexer, so it must be present; ExecuteService
                // always sets it, and a form field the client did not send arrives as null, whose
                // ToString call throws NullReferenceException.
                if (!(item["P2218_14_34"] is Guid))
                {
                    // A string person id is parsed into a Guid; a Guid value is kept as it is.
                    item["P2218_14_34"] = new Guid(item["P2218_14_34"].ToString());
                }

                // The tag key follows the same rules as the person key: required, and Guid or Guid
                // text.
                if (!(item["P2218_14_35"] is Guid))
                {
                    // Unlike the person record, a link row gets no user or time stamps and no
                    // SmartUpdate.
                    item["P2218_14_35"] = new Guid(item["P2218_14_35"].ToString());
                }

                #endregion

                // 新增記錄
                this.Dal.Add(item);

                // 回傳該記錄編號
                return (Guid)item["P2218_14_32"];
            }

            /// <summary>
            /// 刪除記錄
            /// </summary>
            /// <param name="id">唯一代碼</param>
            public void Delete(int id)
            {
                // 檢查存取權限
                if (this.CheckRight == true)
                {
                    // 先進行權限檢查
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    // Rights are checked against the link row's Guid found from its inner id.
                    ValidateRight("Delete", guid);
                }

                // 刪除記錄
                this.Dal.Delete(id);
            }

            /// <summary>
            /// 刪除記錄
            /// </summary>
            /// <param name="personID">人物代號</param>
            /// <param name="tagID">標籤代號</param>
            public void Delete(Guid personID, Guid tagID)
            {
                // 檢查存取權限
                if (this.CheckRight == true)
                {
                    // Deleting by the person and tag pair has no single row id to check against,
                    // so Guid.Empty is used.
                    ValidateRight("Delete", Guid.Empty);
                }

                // 刪除記錄
                this.Dal.Delete(personID, tagID);
            }

            /// <summary>
            /// 取得記錄列表
            /// </summary>
            /// <param name="page">目前頁碼, -1取得全部</param>
            /// <param name="pageSize">每頁大小, -1取得全部</param>
            /// <param name="condition">過濾條件式</param>
            /// <param name="sort">排序依據</param>
            /// <returns>記錄列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                // 檢查存取權限
                if (this.CheckRight == true)
                {
                    // Same rights check and pass-through as the person list.
                    ValidateRight("List", Guid.Empty);
                }

                // 檢查記錄
                return this.Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 取得記錄筆數
            /// </summary>
            /// <param name="condition">過濾條件式</param>
            /// <returns>記錄筆數</returns>
            public int GetRecordCount(string condition)
            {
                // No rights check for counting links.
                return this.Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// 取得過濾後的記錄列表
            /// </summary>
            /// <param name="page">目前頁碼, -1取得全部</param>
            /// <param name="pageSize">每頁大小, -1取得全部</param>
            /// <param name="sort">排序依據</param>
            /// <returns>記錄列表</returns>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                // 檢查記錄
                return this.Dal.FilterList(page, pageSize, sort);
            }

            /// <summary>
            /// 取得過濾後的記錄筆數
            /// </summary>
            /// <returns>記錄筆數</returns>
            public int GetFilterRecordCount()
            {
                // FilterList and this count take no condition argument and do no rights check; the
                // filter is whatever the data object applies.
                return this.Dal.GetFilterRecordCount();
            }

            #endregion

            #region 自訂屬性

            /// <summary>
            /// SQLServer 資料存取物件
            /// </summary>
            private QuanoRen.PictureModule.Dal.Person.ITag Dal
            {
                // The data object is the base DalBase cast to the tag link interface; if DalBase
                // holds another type, this cast throws InvalidCastException.
                get
                {
                    // Every data call in Tag goes through this cast, so Tag methods cannot reach
                    // the person data object.
                    return (QuanoRen.PictureModule.Dal.Person.ITag)this.DalBase;
                }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// 建立縮圖只是傳回false
        /// </summary>
        /// <returns>縮圖旗標</returns>
        private bool ThumbnailCallback()
        {
            // GetThumbnailImage takes an abort callback delegate; returning false never requests
            // an abort.
            return false;
        }

        /// <summary>
        /// 檔案是否位於主圖或縮圖上傳目錄內
        /// </summary>
        private bool IsInUploadFolder(string filePath)
        {
            // The settings are reloaded on every call, so a change to the upload folders is seen
            // at once.
            Dictionary<string, string> basicSettings;
            // The config object is opened and disposed just to read the settings dictionary.
            using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                basicSettings = config.GetBasicSettings();
            }
            // GetFullPath resolves ".." segments, so a path like "/upload/pic/../x.jpg" is
            // compared as the folder it really points to.
            string full = Path.GetFullPath(this.Manager.MapPath(filePath));
            // Both the picture folder key and the thumbnail folder key are tested, so a picture
            // path inside the thumbnail folder also counts as inside.
            foreach (string key in new string[] { "P2218_9_16", "P2218_9_15" })
            {
                // The root is normalized to end with exactly one directory separator; with a
                // folder "/upload/pic", the file "/upload/pic/a.jpg" matches but
                // "/upload/pic2/a.jpg" does not, because the separator is part of the prefix.
                string root = Path.GetFullPath(this.Manager.MapPath(basicSettings[key].TrimEnd('/') + "/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The comparison ignores case, as file paths do on Windows.
                if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase)) return true;
            }
            // Paths outside both folders return false, so callers leave those files alone.
            return false;
        }

        /// <summary>
        /// 修改主圖
        /// </summary>
        /// <param name="fieldName">欄位名稱</param>
        /// <param name="uploadFile">上傳的檔案路徑或全檔名</param>
        /// <param name="isLast">是否為最後一個數據區段</param>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // Runs on every chunk. On non-final chunks the method only rewrites uploadFile to
                // a path in the picture folder (setting P2218_9_16), either the record id plus a
                // yyyyMMddHHmmss timestamp plus the original extension, e.g. "12_<timestamp>.jpg",
                // or the original file name, and returns; on the final chunk uploadFile already
                // holds that path and the record is updated.
                ValidateRight("UploadPicture", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            // 建立ASP.NET請求物件
            HttpRequest request = HttpContext.Current.Request;

            // 取得在資料庫中紀錄的代號
            int id = Convert.ToInt32(request.QueryString["ID"]);

            // 取得基本設定
            Dictionary<string, string> basicSettings = null;

            // 初始化個人設定
            using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                // 讀取基本設定
                basicSettings = config.GetBasicSettings();
            }

            // 如果數據是區段式上傳的話，且不為最後一個數據區段上則直接回傳
            if (isLast == false)
            {
                // 取得檔案上傳位置
                string uploadFolder = basicSettings["P2218_9_16"].ToString().TrimEnd('/') + "/";

                // 確定目錄存在
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(uploadFolder));

                // 檢查是否自動命名
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // 用指定檔名並加上副檔名
                    uploadFile = uploadFolder + id + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // 加上目錄
                    uploadFile = uploadFolder + Path.GetFileName(uploadFile);
                }

                // 直接回傳
                return;
            }

            // 取得要修改的記錄
            Dictionary<string, object> record = this.Dal.Get(id);

            // 取得舊的檔案
            string oldFile = record["P2218_13_47"].ToString();

            // 如果兩個檔名不同則刪除舊檔
            if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
            {
                // 如果是相對路徑則刪除舊的
                if (oldFile.StartsWith("/") && IsInUploadFolder(oldFile) && File.Exists(this.Manager.MapPath(oldFile)))
                {
                    // The old picture is removed only when its name differs, ignoring case, from
                    // the new one; if it is the same path the upload has already overwritten it,
                    // and deleting it would remove the new file.
                    File.Delete(this.Manager.MapPath(oldFile));
                }
            }

            // 初始化記錄
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // 強制更Picture為新檔名, 避免Modify時還再改變它
            changes["P2218_13_47"] = uploadFile;

            // 取得上傳後的檔名
            string fileName = this.Manager.MapPath(uploadFile);

            // 檢查是否需要加上浮水印
            if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
            {
                // 加上浮水印
                this.Manager.AddWaterMark(fileName, this.Lang);
            }

            // 檢查是否要產生縮圖
            if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
            {
                // 縮圖尺寸
                int Width = Convert.ToInt32(basicSettings["P2218_9_6"]);
                // Width and height come from settings P2218_9_6 and P2218_9_7 and are used as the
                // exact output size; the thumbnail is built after any watermark, so it shows the
                // watermark too.
                int Height = Convert.ToInt32(basicSettings["P2218_9_7"]);

                // 取得檔名
                string fileName2 = Path.GetFileName(uploadFile);

                // 縮圖儲存路徑
                string savePath = basicSettings["P2218_9_15"].ToString().TrimEnd('/') + "/";

                // 確定目錄存在
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(savePath));

                // 取得舊的檔案
                oldFile = record["P2218_13_48"].ToString();

                // 如果兩個檔名不同則刪除舊檔
                if (!oldFile.Equals(savePath + fileName2, StringComparison.InvariantCultureIgnoreCase))
                {
                    // 如果是相對路徑則刪除舊的
                    if (oldFile.StartsWith("/") && IsInUploadFolder(oldFile) && File.Exists(this.Manager.MapPath(oldFile)))
                    {
                        // The thumbnail keeps the picture's file name but lives in the thumbnail
                        // folder; the old thumbnail is deleted only when it is at a different path
                        // and passes the same three tests as in Delete.
                        File.Delete(this.Manager.MapPath(oldFile));
                    }
                }

                // 讀取圖檔
                Image picture = Image.FromFile(fileName);

                // 縮圖的圖檔類型
                ImageFormat thumbFormat = picture.RawFormat;

                // 建立GetThumbnailImage的委派
                Image.GetThumbnailImageAbort dummyCallback = new Image.GetThumbnailImageAbort(ThumbnailCallback);

                // 建立縮圖
                Image thumbnail = picture.GetThumbnailImage(Width, Height, dummyCallback, IntPtr.Zero);

                // 儲存縮圖
                thumbnail.Save(this.Manager.MapPath(savePath + fileName2), thumbFormat);

                // 注意: 一定要釋放檔案, 否則會佔住檔案
                picture.Dispose();

                // 更新Thumbnail欄位
                changes["P2218_13_48"] = savePath + fileName2;
            }

            // 儲存修改的資料
            this.Dal.Modify(id, changes);

            // 智慧更新
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 修改縮圖
        /// </summary>
        /// <param name="fieldName">欄位名稱</param>
        /// <param name="uploadFile">上傳的檔案路徑或全檔名</param>
        /// <param name="isLast">是否為最後一個數據區段</param>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // On non-final chunks the method only rewrites uploadFile into the thumbnail
                // folder (setting P2218_9_15), named either by record id and timestamp or by the
                // original file name, then returns; the final chunk deletes the old thumbnail if
                // its name differs, optionally watermarks the new file and stores its path.
                ValidateRight("UploadThumbnail", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            // 建立ASP.NET請求物件
            HttpRequest request = HttpContext.Current.Request;

            // 取得在資料庫中紀錄的代號
            int id = Convert.ToInt32(request.QueryString["ID"]);

            // 如果數據是區段式上傳的話，且不為最後一個數據區段上則直接回傳
            if (isLast == false)
            {
                // 取得基本設定
                Dictionary<string, string> basicSettings = null;

                // 初始化個人設定
                using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
                {
                    // 讀取基本設定
                    basicSettings = config.GetBasicSettings();
                }

                // 取得檔案上傳位置
                string uploadFolder = basicSettings["P2218_9_15"].ToString().TrimEnd('/') + "/";

                // 確定目錄存在
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(uploadFolder));

                // 檢查是否自動命名
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // 用指定檔名並加上副檔名
                    uploadFile = uploadFolder + id + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // 加上目錄
                    uploadFile = uploadFolder + Path.GetFileName(uploadFile);
                }

                // 直接回傳
                return;
            }

            // 取得要修改的記錄
            Dictionary<string, object> record = this.Dal.Get(id);

            // 取得舊的檔案
            string oldFile = record["P2218_13_48"].ToString();

            // 如果兩個檔名不同則刪除舊檔
            if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
            {
                // 如果是相對路徑則刪除舊的
                if (oldFile.StartsWith("/") && IsInUploadFolder(oldFile) && File.Exists(this.Manager.MapPath(oldFile)))
                {
                    // Deletion uses the same three tests as Delete; the new thumbnail is stored as
                    // uploaded, without resizing.
                    File.Delete(this.Manager.MapPath(oldFile));
                }
            }

            // 檢查是否需要加上浮水印
            if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
            {
                // 加上浮水印
                this.Manager.AddWaterMark(this.Manager.MapPath(uploadFile), this.Lang);
            }

            // 初始化記錄
            Dictionary<string, object> changes = new Dictionary<string, object>();

            // 更新Thumbnail欄位
            changes["P2218_13_48"] = uploadFile;

            // 更新資料庫
            this.Dal.Modify(id, changes);

            // 智慧更新
            SmartUpdate(id, false);
        }

        #region 額外功能

        /// <summary>
        /// 增加點閱數
        /// </summary>
        /// <param name="id">記錄代碼</param>
        public void IncrementHitCount(int id)
        {
            // Goes straight to the data object: no rights check and no page refresh.
            this.Dal.IncrementHitCount(id);
        }

        /// <summary>
        /// 增加贊同數
        /// </summary>
        /// <param name="id">記錄代碼</param>
        public void IncrementUp(int id)
        {
            // Same direct path as IncrementHitCount.
            this.Dal.IncrementUp(id);
        }

        /// <summary>
        /// 增加不贊同數
        /// </summary>
        /// <param name="id">記錄代碼</param>
        public void IncrementDown(int id)
        {
            // Same direct path as IncrementHitCount.
            this.Dal.IncrementDown(id);
        }

        /// <summary>
        /// 讀取點閱數
        /// </summary>
        /// <param name="id">記錄代碼</param>
        public int GetHitCount(int id)
        {
            // Returns the stored count without a rights check.
            return this.Dal.GetHitCount(id);
        }

        /// <summary>
        /// 讀取贊同數
        /// </summary>
        /// <param name="id">記錄代碼</param>
        public int GetUp(int id)
        {
            // Returns the stored count without a rights check.
            return this.Dal.GetUp(id);
        }

        /// <summary>
        /// 讀取不贊同數
        /// </summary>
        /// <param name="id">記錄代碼</param>
        public int GetDown(int id)
        {
            // Returns the stored count without a rights check.
            return this.Dal.GetDown(id);
        }

        /// <summary>
        /// 取代
        /// </summary>
        /// <param name="property">屬性</param>
        /// <param name="from">原字串</param>
        /// <param name="to">新字串</param>
        public void Replace(string property, string from, string to)
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // One rights check against Guid.Empty covers the whole replacement, which is done
                // in a single data call and is not followed by SmartUpdate.
                ValidateRight("Replace", Guid.Empty);
            }

            // 取代
            this.Dal.Replace(property, from, to);
        }

        /// <summary>
        /// 建立所有縮圖
        /// </summary>
        public void CreateAllThumbnail()
        {
            // 檢查存取權限
            if (this.CheckRight == true)
            {
                // One check against Guid.Empty covers regenerating thumbnails for every record.
                ValidateRight("CreateAllThumbnail", Guid.Empty);
            }

            // 縮圖尺寸
            int Width, Height;

            // 取得基本設定
            Dictionary<string, string> basicSettings = null;

            // 初始化個人設定
            using (InstanceConfig config = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                // 讀取基本設定
                basicSettings = config.GetBasicSettings();
                // Width and height are read while the config is open and apply to every thumbnail
                // made in this run.
                Width = Convert.ToInt32(basicSettings["P2218_9_6"]);
                // Like UploadPicture, these are the exact output dimensions.
                Height = Convert.ToInt32(basicSettings["P2218_9_7"]);
            }

            // 初始化暫存更新記錄
            Dictionary<string, object> record = new Dictionary<string, object>();

            // 確保有縮圖路徑
            string savePath = basicSettings["P2218_9_15"].ToString().TrimEnd('/') + "/";

            // 確定目錄存在
            this.Manager.MakeSureFolderExist(this.Manager.MapPath(savePath));

            // 取得所有記錄

            // 逐筆讀取主圖
            DataTable dt = this.Dal.List(-1, -1, null, null);
            // All records are listed with -1 paging and no condition or sort, so recycled records
            // are processed too.
            foreach (DataRow dr in dt.Rows)
            {
                // 取得整體圖檔路徑
                string fileName = dr["P2218_13_47"].ToString();

                // 如果是以/開頭才處理
                if (fileName.StartsWith("/") && File.Exists(this.Manager.MapPath(fileName)))
                {
                    // 取得新的整體圖檔路徑
                    string newFileName = dr["P2218_13_48"].ToString();

                    // 如果是以/開頭才處理
                    if (newFileName.StartsWith("/"))
                    {
                        // 檢查是否要替換舊的檔名
                        int id = (int)dr["P2218_13_41"];
                        // Only rows whose picture is site-relative and exists, and whose current
                        // thumbnail path starts with "/", are processed; a thumbnail not already
                        // under the thumbnail folder and id prefix gets a new name such as
                        // "/thumb/7_<yyyyMMddHHmmss>.jpg" for id 7, using the picture's extension.
                        if (!newFileName.StartsWith(savePath + id))
                        {
                            // 用指定檔名並加上副檔名
                            newFileName = savePath + id + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(fileName);

                            // 更新記錄
                            record.Clear();
                            // The shared dictionary is cleared first, so each row's write carries
                            // only the thumbnail key.
                            record["P2218_13_48"] = newFileName;
                            // This direct data call does not stamp the user or time and is not
                            // followed by SmartUpdate.
                            this.Dal.Modify(id, record);
                        }

                        // 讀取圖檔 (注意: 一定要釋放檔案, 否則會佔住檔案)
                        using (Image picture = Image.FromFile(this.Manager.MapPath(fileName)))
                        {
                            // 縮圖的圖檔類型
                            ImageFormat thumbFormat = picture.RawFormat;

                            // 建立GetThumbnailImage的委派
                            Image.GetThumbnailImageAbort dummyCallback = new Image.GetThumbnailImageAbort(ThumbnailCallback);

                            // 建立並儲存縮圖
                            using (Image thumbnail = picture.GetThumbnailImage(Width, Height, dummyCallback, IntPtr.Zero))
                            {
                                // Saving overwrites any file already at that path, using the
                                // picture's own format; both images are disposed by the using
                                // blocks so the picture file is not left locked.
                                thumbnail.Save(this.Manager.MapPath(newFileName), thumbFormat);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #endregion

        #region 自訂屬性

        /// <summary>
        /// SQLServer 資料存取物件
        /// </summary>
        private QuanoRen.PictureModule.Dal.IPerson Dal
        {
            // The person data object is DalBase cast to the person interface; if DalBase holds
            // another type, the cast throws InvalidCastException.
            get
            {
                // Every data call in the outer class, including those in SmartUpdate, goes through
                // this cast.
                return (QuanoRen.PictureModule.Dal.IPerson)this.DalBase;
            }
        }

        #endregion
    }
}
