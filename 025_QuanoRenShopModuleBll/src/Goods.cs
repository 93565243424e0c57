/*
 * Handles shop goods records and their child records. Goods and its nested Property, Pictures,
 * Tag, Spec, Parameter and RelatedGoods classes each read the "Operation" query-string value in
 * ExecuteService. They copy posted form fields into dictionaries keyed by database column names
 * and call their own public methods, which check rights when CheckRight is set, normalize values
 * and hand the work to a data object cast from base.DalBase. Most Goods state changes then call
 * SmartUpdate, which reloads the record and refreshes the content, category, brand and tag pages
 * it names. File uploads arrive through NortefenUpload in two calls: one with isLast false that
 * chooses the target path through the ref argument, and one with isLast true that records the new
 * path and post-processes the file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using QuanoRen;
using QuanoRen.ShopModule.Goods;

namespace QuanoRen.ShopModule.Bll
{
    /// <summary>
    /// 商品记录操作类
    /// </summary>
    public class Goods : DbObjectBase, IGoods
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID">模块实例编号</param>
        /// <param name="lang">语言编号</param>
        /// <param name="checkRight">是否检查权限</param>
        /// <param name="database">数据库连接名</param>
        public Goods(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        { }

        /// <summary>
        /// 对象操作入口
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            // Stays null for operations that return nothing, so only Add, List, the Get* readers
            // and GetInnerIDFromGuid give the caller a value.
            object result = null;

            // Compared with == below, so matching is case-sensitive; a missing Operation yields
            // null, matches no branch and ends in the exception at the bottom.
            string op = context.Request.QueryString["Operation"];

            #region Add

            // Add copies only form fields that were posted (non-null); a field posted empty is
            // copied as "" and Add later turns most such values into DBNull. Number is the one
            // field copied unconditionally, so its key is always present even when the form lacks
            // it. The global ID key is never filled here, so Add generates a fresh Guid for every
            // record created through this path.
            if (op == "Add")
            {
                // 数据库字段数据
                Dictionary<string, object> dict = new Dictionary<string, object>();

                // One variable reused for every field read; each read overwrites it before the
                // null test.
                string formValue = null;

                // 编号
                dict["P1896_2_26"] = context.Request.Form["Number"];

                // 所属栏目
                formValue = context.Request.Form["CategoryID"];
                // Kept as the posted text here; Add turns it into a Guid, or DBNull when it is
                // empty or the empty Guid's text.
                if (formValue != null)
                    dict["P1896_2_27"] = formValue;

                // 栏目名称
                formValue = context.Request.Form["CategoryName"];
                // Language-dependent columns carry base.Lang as a suffix, so with Lang "en" the
                // category name is stored under "P1896_2_70en" and other languages' values are
                // left untouched.
                if (formValue != null)
                    dict["P1896_2_70" + base.Lang] = formValue;

                // 栏目页生成文件
                formValue = context.Request.Form["CategoryPageGenerate"];
                // The four category page values (generate, template, ID, extension) are what
                // SmartUpdate later passes to the base page refresh for the category page.
                if (formValue != null)
                    dict["P1896_2_439"] = formValue;

                // 栏目页模板文件
                formValue = context.Request.Form["CategoryPageTemplate"];
                if (formValue != null)
                    dict["P1896_2_418"] = formValue;

                // 栏目页ID
                formValue = context.Request.Form["CategoryPageID"];
                if (formValue != null)
                    dict["P1896_2_417"] = formValue;

                // 栏目页文件后缀名
                formValue = context.Request.Form["CategoryPageExtension"];
                if (formValue != null)
                    dict["P1896_2_419"] = formValue;

                // 类型
                formValue = context.Request.Form["TypeID"];
                if (formValue != null)
                    dict["P1896_2_28"] = formValue;

                // 类别
                formValue = context.Request.Form["Kind"];
                if (formValue != null)
                    dict["P1896_2_76"] = formValue;

                // 所属品牌
                formValue = context.Request.Form["BrandID"];
                // Parsed to a Guid in Add; SmartUpdate refreshes the brand page only when this
                // stored value is not the empty Guid.
                if (formValue != null)
                    dict["P1896_2_29"] = formValue;

                // 品牌名称
                formValue = context.Request.Form["BrandName"];
                if (formValue != null)
                    dict["P1896_2_72" + base.Lang] = formValue;

                // 品牌页生成文件
                formValue = context.Request.Form["BrandPageGenerate"];
                if (formValue != null)
                    dict["P1896_2_440"] = formValue;

                // 品牌页模板文件
                formValue = context.Request.Form["BrandPageTemplate"];
                if (formValue != null)
                    dict["P1896_2_421"] = formValue;

                // 品牌页ID
                formValue = context.Request.Form["BrandPageID"];
                if (formValue != null)
                    dict["P1896_2_420"] = formValue;

                // 品牌页文件后缀名
                formValue = context.Request.Form["BrandPageExtension"];
                if (formValue != null)
                    dict["P1896_2_422"] = formValue;

                // 名称
                formValue = context.Request.Form["Name"];
                if (formValue != null)
                    dict["P1896_2_30" + base.Lang] = formValue;

                // 库存量
                formValue = context.Request.Form["Stock"];
                // Stock and the price fields are passed on as text; neither Add nor Modify
                // converts them, so the data layer receives strings.
                if (formValue != null)
                    dict["P1896_2_31"] = formValue;

                // 市场价
                formValue = context.Request.Form["MarketPrice"];
                if (formValue != null)
                    dict["P1896_2_32"] = formValue;

                // 成本价
                formValue = context.Request.Form["CostPrice"];
                if (formValue != null)
                    dict["P1896_2_33"] = formValue;

                // 销售价
                formValue = context.Request.Form["SalePrice"];
                if (formValue != null)
                    dict["P1896_2_34"] = formValue;

                // 是否促销
                formValue = context.Request.Form["Promote"];
                // Promotion flag and its price and time range are stored as posted, with no check
                // that the start lies before the end.
                if (formValue != null)
                    dict["P1896_2_35"] = formValue;

                // 促销价
                formValue = context.Request.Form["PromotePrice"];
                if (formValue != null)
                    dict["P1896_2_36"] = formValue;

                // 促销开始时间
                formValue = context.Request.Form["PromoteStart"];
                if (formValue != null)
                    dict["P1896_2_37"] = formValue;

                // 促销结束时间
                formValue = context.Request.Form["PromoteEnd"];
                if (formValue != null)
                    dict["P1896_2_38"] = formValue;

                // 是否有规格
                formValue = context.Request.Form["HasSpec"];
                if (formValue != null)
                    dict["P1896_2_39"] = formValue;

                // 所属计量单位
                formValue = context.Request.Form["UnitID"];
                if (formValue != null)
                    dict["P1896_2_40"] = formValue;

                // 计量单位名称
                formValue = context.Request.Form["UnitName"];
                if (formValue != null)
                    dict["P1896_2_75" + base.Lang] = formValue;

                // 重量
                formValue = context.Request.Form["Weight"];
                if (formValue != null)
                    dict["P1896_2_41"] = formValue;

                // 大图片
                formValue = context.Request.Form["Picture"];
                // Picture path; Delete and the upload methods remove the file behind it only when
                // it starts with "/" and resolves inside the configured picture folder.
                if (formValue != null)
                    dict["P1896_2_42"] = formValue;

                // 缩略图
                formValue = context.Request.Form["Thumbnail"];
                // Thumbnail path; treated like the picture path but checked against the thumbnail
                // folder setting.
                if (formValue != null)
                    dict["P1896_2_43"] = formValue;

                // 简介
                formValue = context.Request.Form["Introduction"];
                if (formValue != null)
                    dict["P1896_2_44" + base.Lang] = formValue;

                // 详细介绍
                formValue = context.Request.Form["Description"];
                if (formValue != null)
                    dict["P1896_2_45" + base.Lang] = formValue;

                // 仅配件
                formValue = context.Request.Form["OnlyAsPart"];
                if (formValue != null)
                    dict["P1896_2_46"] = formValue;

                // 附件
                formValue = context.Request.Form["File"];
                if (formValue != null)
                    dict["P1896_2_47"] = formValue;

                // Meta关键字
                formValue = context.Request.Form["MetaKeywords"];
                if (formValue != null)
                    dict["P1896_2_50" + base.Lang] = formValue;

                // Meta描述
                formValue = context.Request.Form["MetaDescription"];
                if (formValue != null)
                    dict["P1896_2_51" + base.Lang] = formValue;

                // 点击量
                formValue = context.Request.Form["HitCount"];
                // Hit, up and down counts can be set directly here as well as through the
                // Increment* operations.
                if (formValue != null)
                    dict["P1896_2_58"] = formValue;

                // 顶
                formValue = context.Request.Form["Up"];
                if (formValue != null)
                    dict["P1896_2_61"] = formValue;

                // 踩
                formValue = context.Request.Form["Down"];
                if (formValue != null)
                    dict["P1896_2_62"] = formValue;

                // 是否推荐
                formValue = context.Request.Form["IsRecommended"];
                // Same column Recommend and UnRecommend set to true or false.
                if (formValue != null)
                    dict["P1896_2_66"] = formValue;

                // 是否推广
                formValue = context.Request.Form["IsHeld"];
                // Same column Hold and UnHold set to true or false.
                if (formValue != null)
                    dict["P1896_2_67"] = formValue;

                // 是否发布
                formValue = context.Request.Form["IsReleased"];
                // Same column Release and UnRelease set to true or false.
                if (formValue != null)
                    dict["P1896_2_63"] = formValue;

                // 是否已删除
                formValue = context.Request.Form["IsDeleted"];
                // Same flag Recycle sets to true and Recover sets back to false; the record stays
                // in the table either way.
                if (formValue != null)
                    dict["P1896_2_64"] = formValue;

                // 标签名，以|分隔
                formValue = context.Request.Form["TagNames"];
                // The tag lists are position-aligned: the n-th entry of names, generates,
                // templates, IDs and extensions all describe the same tag, which SmartUpdate
                // relies on when it splits them on '|'.
                if (formValue != null)
                    dict["P1896_2_74" + base.Lang] = formValue;

                // 标签页生成文件，以|分隔
                formValue = context.Request.Form["TagPageGenerates"];
                if (formValue != null)
                    dict["P1896_2_441"] = formValue;

                // 标签页模板，以|分隔
                formValue = context.Request.Form["TagPageTemplates"];
                if (formValue != null)
                    dict["P1896_2_424"] = formValue;

                // 标签页内容ID，以|分隔
                formValue = context.Request.Form["TagPageIDs"];
                // Tag page IDs drive the tag page refresh in SmartUpdate; an empty entry between
                // separators is skipped there.
                if (formValue != null)
                    dict["P1896_2_423"] = formValue;

                // 标签页文件后缀名，以|分隔
                formValue = context.Request.Form["TagPageExtensions"];
                if (formValue != null)
                    dict["P1896_2_425"] = formValue;

                // 内容页生成参数
                formValue = context.Request.Form["PageGenerate"];
                if (formValue != null)
                    dict["P1896_2_413"] = formValue;

                // 内容页模板
                formValue = context.Request.Form["PageTemplate"];
                if (formValue != null)
                    dict["P1896_2_414"] = formValue;

                // 内容页ID，通常是文件名
                formValue = context.Request.Form["PageID"];
                // Presence of this key, even when posted empty, is what makes Add run SmartUpdate
                // after inserting.
                if (formValue != null)
                    dict["P1896_2_415"] = formValue;

                // 内容页文件后缀名
                formValue = context.Request.Form["PageExtension"];
                if (formValue != null)
                    dict["P1896_2_416"] = formValue;

                // 发布时间
                formValue = context.Request.Form["CreateTime"];
                // Parsed with Convert.ToDateTime in Add; when missing or empty, Add uses the
                // current time.
                if (formValue != null)
                    dict["P1896_2_54"] = formValue;

                // Add returns the new record's global Guid, which becomes the response.
                result = Add(dict);
            }

            #endregion

            #region Modify

            else if (op == "Modify")
            {
                // 数据库ID
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                // 数据库字段数据
                Dictionary<string, object> changes = new Dictionary<string, object>();

                // Modify copies only posted fields, so any column not in the form keeps its stored
                // value.
                string formValue = null;

                // 编号
                formValue = context.Request.Form["Number"];
                // Unlike the Add branch, Number is optional here and is only changed when posted.
                if (formValue != null)
                    changes["P1896_2_26"] = formValue;

                // 所属栏目
                formValue = context.Request.Form["CategoryID"];
                if (formValue != null)
                    changes["P1896_2_27"] = formValue;

                // 栏目名称
                formValue = context.Request.Form["CategoryName"];
                // Language-keyed like in Add, so a modify in one language changes only that
                // language's column.
                if (formValue != null)
                    changes["P1896_2_70" + base.Lang] = formValue;

                // 栏目页生成文件
                formValue = context.Request.Form["CategoryPageGenerate"];
                if (formValue != null)
                    changes["P1896_2_439"] = formValue;

                // 栏目页模板文件
                formValue = context.Request.Form["CategoryPageTemplate"];
                if (formValue != null)
                    changes["P1896_2_418"] = formValue;

                // 栏目页ID
                formValue = context.Request.Form["CategoryPageID"];
                if (formValue != null)
                    changes["P1896_2_417"] = formValue;

                // 栏目页文件后缀名
                formValue = context.Request.Form["CategoryPageExtension"];
                if (formValue != null)
                    changes["P1896_2_419"] = formValue;

                // 类型
                formValue = context.Request.Form["TypeID"];
                if (formValue != null)
                    changes["P1896_2_28"] = formValue;

                // 类别
                formValue = context.Request.Form["Kind"];
                if (formValue != null)
                    changes["P1896_2_76"] = formValue;

                // 所属品牌
                formValue = context.Request.Form["BrandID"];
                if (formValue != null)
                    changes["P1896_2_29"] = formValue;

                // 品牌名称
                formValue = context.Request.Form["BrandName"];
                if (formValue != null)
                    changes["P1896_2_72" + base.Lang] = formValue;

                // 品牌页生成文件
                formValue = context.Request.Form["BrandPageGenerate"];
                if (formValue != null)
                    changes["P1896_2_440"] = formValue;

                // 品牌页模板文件
                formValue = context.Request.Form["BrandPageTemplate"];
                if (formValue != null)
                    changes["P1896_2_421"] = formValue;

                // 品牌页ID
                formValue = context.Request.Form["BrandPageID"];
                if (formValue != null)
                    changes["P1896_2_420"] = formValue;

                // 品牌页文件后缀名
                formValue = context.Request.Form["BrandPageExtension"];
                if (formValue != null)
                    changes["P1896_2_422"] = formValue;

                // 名称
                formValue = context.Request.Form["Name"];
                // Name keyed by base.Lang; other language versions of the name are unaffected.
                if (formValue != null)
                    changes["P1896_2_30" + base.Lang] = formValue;

                // 库存量
                formValue = context.Request.Form["Stock"];
                if (formValue != null)
                    changes["P1896_2_31"] = formValue;

                // 市场价
                formValue = context.Request.Form["MarketPrice"];
                if (formValue != null)
                    changes["P1896_2_32"] = formValue;

                // 成本价
                formValue = context.Request.Form["CostPrice"];
                if (formValue != null)
                    changes["P1896_2_33"] = formValue;

                // 销售价
                formValue = context.Request.Form["SalePrice"];
                if (formValue != null)
                    changes["P1896_2_34"] = formValue;

                // 是否促销
                formValue = context.Request.Form["Promote"];
                if (formValue != null)
                    changes["P1896_2_35"] = formValue;

                // 促销价
                formValue = context.Request.Form["PromotePrice"];
                if (formValue != null)
                    changes["P1896_2_36"] = formValue;

                // 促销开始时间
                formValue = context.Request.Form["PromoteStart"];
                if (formValue != null)
                    changes["P1896_2_37"] = formValue;

                // 促销结束时间
                formValue = context.Request.Form["PromoteEnd"];
                if (formValue != null)
                    changes["P1896_2_38"] = formValue;

                // 是否有规格
                formValue = context.Request.Form["HasSpec"];
                if (formValue != null)
                    changes["P1896_2_39"] = formValue;

                // 所属计量单位
                formValue = context.Request.Form["UnitID"];
                if (formValue != null)
                    changes["P1896_2_40"] = formValue;

                // 计量单位名称
                formValue = context.Request.Form["UnitName"];
                if (formValue != null)
                    changes["P1896_2_75" + base.Lang] = formValue;

                // 重量
                formValue = context.Request.Form["Weight"];
                if (formValue != null)
                    changes["P1896_2_41"] = formValue;

                // 大图片
                formValue = context.Request.Form["Picture"];
                if (formValue != null)
                    changes["P1896_2_42"] = formValue;

                // 缩略图
                formValue = context.Request.Form["Thumbnail"];
                if (formValue != null)
                    changes["P1896_2_43"] = formValue;

                // 简介
                formValue = context.Request.Form["Introduction"];
                if (formValue != null)
                    changes["P1896_2_44" + base.Lang] = formValue;

                // 详细介绍
                formValue = context.Request.Form["Description"];
                if (formValue != null)
                    changes["P1896_2_45" + base.Lang] = formValue;

                // 仅配件
                formValue = context.Request.Form["OnlyAsPart"];
                if (formValue != null)
                    changes["P1896_2_46"] = formValue;

                // 附件
                formValue = context.Request.Form["File"];
                if (formValue != null)
                    changes["P1896_2_47"] = formValue;

                // Meta关键字
                formValue = context.Request.Form["MetaKeywords"];
                if (formValue != null)
                    changes["P1896_2_50" + base.Lang] = formValue;

                // Meta描述
                formValue = context.Request.Form["MetaDescription"];
                if (formValue != null)
                    changes["P1896_2_51" + base.Lang] = formValue;

                // 点击量
                formValue = context.Request.Form["HitCount"];
                if (formValue != null)
                    changes["P1896_2_58"] = formValue;

                // 顶
                formValue = context.Request.Form["Up"];
                if (formValue != null)
                    changes["P1896_2_61"] = formValue;

                // 踩
                formValue = context.Request.Form["Down"];
                if (formValue != null)
                    changes["P1896_2_62"] = formValue;

                // 是否推荐
                formValue = context.Request.Form["IsRecommended"];
                if (formValue != null)
                    changes["P1896_2_66"] = formValue;

                // 是否推广
                formValue = context.Request.Form["IsHeld"];
                if (formValue != null)
                    changes["P1896_2_67"] = formValue;

                // 是否发布
                formValue = context.Request.Form["IsReleased"];
                // Posting IsReleased here changes the flag through Modify, which also stamps the
                // modifier, unlike Release, which writes the flag alone.
                if (formValue != null)
                    changes["P1896_2_63"] = formValue;

                // 是否已删除
                formValue = context.Request.Form["IsDeleted"];
                if (formValue != null)
                    changes["P1896_2_64"] = formValue;

                // 标签名，以|分隔
                formValue = context.Request.Form["TagNames"];
                if (formValue != null)
                    changes["P1896_2_74" + base.Lang] = formValue;

                // 标签页生成文件，以|分隔
                formValue = context.Request.Form["TagPageGenerates"];
                if (formValue != null)
                    changes["P1896_2_441"] = formValue;

                // 标签页模板，以|分隔
                formValue = context.Request.Form["TagPageTemplates"];
                if (formValue != null)
                    changes["P1896_2_424"] = formValue;

                // 标签页内容ID，以|分隔
                formValue = context.Request.Form["TagPageIDs"];
                // The tag lists should be posted together so their '|' positions stay aligned for
                // SmartUpdate.
                if (formValue != null)
                    changes["P1896_2_423"] = formValue;

                // 标签页文件后缀名，以|分隔
                formValue = context.Request.Form["TagPageExtensions"];
                if (formValue != null)
                    changes["P1896_2_425"] = formValue;

                // 内容页生成参数
                formValue = context.Request.Form["PageGenerate"];
                if (formValue != null)
                    changes["P1896_2_413"] = formValue;

                // 内容页模板
                formValue = context.Request.Form["PageTemplate"];
                if (formValue != null)
                    changes["P1896_2_414"] = formValue;

                // 内容页ID，通常是文件名
                formValue = context.Request.Form["PageID"];
                if (formValue != null)
                    changes["P1896_2_415"] = formValue;

                // 内容页文件后缀名
                formValue = context.Request.Form["PageExtension"];
                if (formValue != null)
                    changes["P1896_2_416"] = formValue;

                // 修改时间
                formValue = context.Request.Form["UpdateTime"];
                // Only this branch sends an update time; Modify converts it with
                // Convert.ToDateTime and leaves the stored time alone when it is absent.
                if (formValue != null)
                    changes["P1896_2_57"] = formValue;

                // The ID comes from the query string; Convert.ToInt32 on a missing value gives 0.
                Modify(id, changes);
            }

            #endregion

            #region Recycle

            else if (op == "Recycle")
            {
                // ID holds one or more inner IDs separated by '|'; a missing ID gives null and the
                // Split call throws.
                string values = context.Request.QueryString["ID"];

                // For example "3|7|" splits into "3", "7" and "", and the empty piece is skipped
                // below.
                string[] ids = values.Split('|');

                // IDs are handled one at a time; an exception on one stops the loop, leaving the
                // earlier ones already recycled.
                for (int i = 0; i < ids.Length; i++)
                {
                    // Skips empty pieces from doubled or trailing separators; other non-numeric
                    // text makes Convert.ToInt32 throw.
                    if (!string.IsNullOrEmpty(ids[i]))
                        Recycle(Convert.ToInt32(ids[i]));
                }
            }

            #endregion

            #region Recover

            else if (op == "Recover")
            {
                // Same '|' separated ID list as Recycle, each ID cleared of the deleted flag in
                // turn.
                string values = context.Request.QueryString["ID"];

                string[] ids = values.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        Recover(Convert.ToInt32(ids[i]));
                }
            }

            #endregion

            #region Delete

            else if (op == "Delete")
            {
                // Same '|' list form; each ID goes through Delete, which removes the record's
                // files and row.
                string values = context.Request.QueryString["ID"];

                string[] ids = values.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        Delete(Convert.ToInt32(ids[i]));
                }
            }

            #endregion

            #region Release

            else if (op == "Release")
            {
                // Same '|' list form; each ID has its released flag set.
                string values = context.Request.QueryString["ID"];

                string[] ids = values.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        Release(Convert.ToInt32(ids[i]));
                }
            }

            #endregion

            #region UnRelease

            else if (op == "UnRelease")
            {
                // Same '|' list form; each ID has its released flag cleared.
                string values = context.Request.QueryString["ID"];

                string[] ids = values.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        UnRelease(Convert.ToInt32(ids[i]));
                }
            }

            #endregion

            #region Recommend

            else if (op == "Recommend")
            {
                // Same '|' list form; each ID has its recommended flag set.
                string values = context.Request.QueryString["ID"];

                string[] ids = values.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        Recommend(Convert.ToInt32(ids[i]));
                }
            }

            #endregion

            #region UnRecommend

            else if (op == "UnRecommend")
            {
                // Same '|' list form; each ID has its recommended flag cleared.
                string values = context.Request.QueryString["ID"];

                string[] ids = values.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        UnRecommend(Convert.ToInt32(ids[i]));
                }
            }

            #endregion

            #region Hold

            else if (op == "Hold")
            {
                // Same '|' list form; each ID has its held flag set.
                string values = context.Request.QueryString["ID"];

                string[] ids = values.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        Hold(Convert.ToInt32(ids[i]));
                }
            }

            #endregion

            #region UnHold

            else if (op == "UnHold")
            {
                // Same '|' list form; each ID has its held flag cleared.
                string values = context.Request.QueryString["ID"];

                string[] ids = values.Split('|');

                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                        UnHold(Convert.ToInt32(ids[i]));
                }
            }

            #endregion

            #region MoveRecommend

            else if (op == "MoveRecommend")
            {
                // From and To are inner IDs; a missing value converts to 0.
                int formID = Convert.ToInt32(context.Request.QueryString["From"]);
                int toID = Convert.ToInt32(context.Request.QueryString["To"]);

                // Only the From record's pages are refreshed afterwards.
                MoveRecommend(formID, toID);
            }

            #endregion

            #region MoveHold

            else if (op == "MoveHold")
            {
                // Same From and To inner-ID pair as MoveRecommend, for the held ordering.
                int formID = Convert.ToInt32(context.Request.QueryString["From"]);
                int toID = Convert.ToInt32(context.Request.QueryString["To"]);

                MoveHold(formID, toID);
            }

            #endregion

            #region List

            else if (op == "List")
            {
                // Page and PageSize default to -1 when absent; CreateAllThumbnail passes the same
                // -1 pair when it reads the records.
                string value = null;
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                    page = Convert.ToInt32(value);

                // A present but non-numeric PageSize makes Convert.ToInt32 throw rather than fall
                // back to -1.
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                    pageSize = Convert.ToInt32(value);

                // Condition and Sort are handed unchanged to List and on to the data layer.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                // The result is the DataTable returned by the data layer.
                result = List(page, pageSize, condition, sort);
            }

            #endregion

            #region IncrementHitCount

            else if (op == "IncrementHitCount")
            {
                // No rights check is made on the increment path in this class; the ID defaults to
                // 0 when missing.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementHitCount(id);
            }

            #endregion

            #region IncrementUp

            else if (op == "IncrementUp")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementUp(id);
            }

            #endregion

            #region IncrementDown

            else if (op == "IncrementDown")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementDown(id);
            }

            #endregion

            #region GetHitCount

            else if (op == "GetHitCount")
            {
                // Readers return the stored count as an int result.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetHitCount(id);
            }

            #endregion

            #region GetUp

            else if (op == "GetUp")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetUp(id);
            }

            #endregion

            #region GetDown

            else if (op == "GetDown")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetDown(id);
            }

            #endregion

            #region GetInnerIDFromGuid

            else if (op == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on a missing or malformed ID, so the request fails
                // before any lookup.
                Guid guid = new Guid(context.Request.QueryString["ID"]);

                // Returns the inner integer ID for the given global Guid.
                result = GetInnerIDFromGuid(guid);
            }

            #endregion

            #region Replace

            else if (op == "Replace")
            {
                // Unlike most operations, Replace reads its arguments from the posted form, not
                // the query string.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];

                // Property names the column whose text is replaced, From the text searched and To
                // its replacement.
                Replace(property, from, to);
            }

            #endregion

            #region CreateAllThumbnail

            else if (op == "CreateAllThumbnail")
            {
                // Rebuilds thumbnails for every listed record; it takes no arguments from the
                // request.
                CreateAllThumbnail();
            }

            #endregion

            else
            {
                // Any unrecognized or missing operation ends here; the message is a key, not
                // display text.
                throw new Exception("lang_header_param");
            }

            // Null for operations that produce no value.
            return result;
        }

        /// <summary>
        /// Called by the upload pipeline with the same fieldName, uploadFile and isLast values it
        /// passes to the chosen handler.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // Uses HttpContext.Current because no context is passed in; the operation name selects
            // the handler.
            string op = HttpContext.Current.Request.QueryString["Operation"];

            #region UploadPicture

            // Both handlers may rewrite uploadFile through the ref argument during the
            // isLast=false call.
            if (op == "UploadPicture")
            {
                UploadPicture(fieldName, ref uploadFile, isLast);
            }

            #endregion

            #region UploadThumbnail

            else if (op == "UploadThumbnail")
            {
                // Thumbnail uploads go to the thumbnail folder and do not generate any derived
                // image.
                UploadThumbnail(fieldName, ref uploadFile, isLast);
            }

            #endregion

            else
            {
                // Unknown upload operations throw the same message as ExecuteService.
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// Refreshes every page tied to a goods record: its content page, then (unless justObject)
        /// its category page and each ancestor category page, its brand page and each tag page. id
        /// may be the inner int (from Modify and the state methods) or the Guid (from Add). Every
        /// caller in this class passes justObject false.
        /// </summary>
        private void SmartUpdate(object id, bool justObject)
        {
            // Switches off the data layer's own rights check before reading, since the public
            // caller has already checked the right for its own operation.
            Dal.CheckRight = false;

            // Reads the stored record after the write, so the pages are built from the saved
            // values rather than the caller's changes dictionary.
            Dictionary<string, object> item = Dal.Get(id);

            // 内容页
            base.SmartUpdate("Goods", item["P1896_2_415"], item["P1896_2_416"], item["P1896_2_413"], item["P1896_2_414"], justObject);

            // With justObject true only the content page is refreshed and the category, brand and
            // tag pages are left alone.
            if (!justObject)
            {
                // 栏目
                if (!Convert.IsDBNull(item["P1896_2_417"]))
                {
                    // The category page is refreshed only when the goods record stores a category
                    // page ID; its four values come from the goods row itself.
                    base.SmartUpdate("GoodsCategory", item["P1896_2_417"], item["P1896_2_419"], item["P1896_2_439"], item["P1896_2_418"], false);

                    // 递归修改祖辈类别
                    using (IGoodsCategory categoryManager = (IGoodsCategory)base.Manager.CreateObject("GoodsCategory", base.InstanceID, base.Lang, false))
                    {
                        // The category manager is created without rights checks; the using block
                        // disposes it after the ancestor walk.
                        Dictionary<string, object> category = categoryManager.Get(item["P1896_2_27"]);

                        // Walks up the parent chain until a category whose parent field holds the
                        // empty Guid. With goods in C, C's parent B, B's parent A and A's parent
                        // empty: C is loaded first, then B is loaded and refreshed, then A is
                        // loaded and refreshed, and the loop stops because A has no parent.
                        while (!object.Equals(category["P1896_6_113"], Guid.Empty))
                        {
                            // Each step loads the parent by the Guid stored in the current
                            // category.
                            category = categoryManager.Get(category["P1896_6_113"]);

                            // Ancestor pages use the category record's own page ID, extension,
                            // generate and template columns, in the same argument order as the
                            // goods pages.
                            base.SmartUpdate("GoodsCategory", category["P1896_6_428"], category["P1896_6_429"], category["P1896_6_426"], category["P1896_6_427"], false);
                        }
                    }
                }

                // 品牌
                if ((Guid)item["P1896_2_29"] != Guid.Empty)
                {
                    // The brand page uses the page columns copied onto the goods record, not
                    // values read from a brand record.
                    base.SmartUpdate("Brand", item["P1896_2_420"], item["P1896_2_422"], item["P1896_2_440"], item["P1896_2_421"], false);
                }

                // 标签
                if (item["P1896_2_423"].ToString().Length > 0)
                {
                    // The four tag columns are split in parallel; entry i of each list belongs to
                    // the same tag.
                    string[] ids = item["P1896_2_423"].ToString().Split('|');
                    string[] exts = item["P1896_2_425"].ToString().Split('|');
                    string[] generates = item["P1896_2_441"].ToString().Split('|');
                    string[] templates = item["P1896_2_424"].ToString().Split('|');

                    // Loops over the ID list only, so the other three lists are read at the same
                    // positions; for IDs "a|b" and extensions ".html|.htm", tag b gets ".htm".
                    for (int i = 0; i < ids.Length; i++)
                    {
                        // Empty pieces, such as from a trailing '|', produce no page refresh.
                        if (ids[i] != "")
                        {
                            // Tag IDs are passed as the split strings, unlike the other pages
                            // whose IDs come straight from the record.
                            base.SmartUpdate("Tag", ids[i], exts[i], generates[i], templates[i], false);
                        }
                    }

                }
            }

            // Runs last on every path through the method, after all of this record's page calls,
            // with null for each argument.
            base.SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// 根据全局编号获取内部编号
        /// </summary>
        /// <param name="guid">全局编号</param>
        /// <returns>内部编号</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // No rights check; it only translates a global Guid into the inner ID.
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 根据内部编号获取全局编号
        /// </summary>
        /// <param name="id">内部编号</param>
        /// <returns>全局编号</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // No rights check; the reverse translation used by the rights checks throughout this
            // class.
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获取记录
        /// </summary>
        /// <param name="id">数据库ID</param>
        /// <returns>记录的哈希表，Key为数据库字段名，Value为记录字段值</returns>
        public Dictionary<string, object> Get(object id)
        {
            #region 检查权限

            // Rights are checked against the record's global Guid, so the inner ID is translated
            // first.
            if (base.CheckRight)
            {
                // The lookup runs only when rights are checked; without CheckRight the id goes
                // straight to Dal.Get.
                Guid guid = Dal.GetGuidFromInnerID(id);

                base.ValidateRight("Get", guid);
            }

            #endregion

            // Returns the column-name-to-value dictionary from the data layer unchanged.
            return Dal.Get(id);
        }

        /// <summary>
        /// 添加一条记录
        /// </summary>
        /// <param name="item">字段值集合</param>
        /// <returns>返回添加的记录的编号，类型为 Guid</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            #region 检查权限

            // No record exists yet, so the "Add" right is checked against the empty Guid.
            if (base.CheckRight)
            {
                base.ValidateRight("Add", Guid.Empty);
            }

            #endregion

            #region 规范化数据

            // 全局编号
            if (!item.ContainsKey("P1896_2_24") || item["P1896_2_24"].ToString() == string.Empty)
            {
                // A missing or empty global ID is replaced by a freshly generated Guid; this is
                // the usual case from ExecuteService, which never posts one.
                item["P1896_2_24"] = Guid.NewGuid();
            }
            else if (!(item["P1896_2_24"] is Guid))
            {
                // Text is parsed into a Guid so the cast in the return statement holds; badly
                // formed text makes the constructor throw before anything is stored.
                item["P1896_2_24"] = new Guid(item["P1896_2_24"].ToString());
            }

            // 所属栏目
            if (item.ContainsKey("P1896_2_27"))
            {
                // Reference IDs become either a parsed Guid or DBNull: "" and the empty Guid's
                // text both mean no category.
                string categoryID = item["P1896_2_27"].ToString();
                if (!(categoryID == string.Empty || categoryID == Guid.Empty.ToString()))
                    item["P1896_2_27"] = new Guid(categoryID);
                else
                    item["P1896_2_27"] = System.DBNull.Value;
            }

            // 栏目名称
            if (item.ContainsKey("P1896_2_70" + base.Lang))
            {
                // Text columns are cast to string; a null or "" value is stored as DBNull, and
                // other strings pass through as posted.
                string categoryName = (string)item["P1896_2_70" + base.Lang];
                if (string.IsNullOrEmpty(categoryName))
                    item["P1896_2_70" + base.Lang] = System.DBNull.Value;
            }

            // 栏目页生成文件
            if (item.ContainsKey("P1896_2_439"))
            {
                string categoryPageGenerate = (string)item["P1896_2_439"];
                if (string.IsNullOrEmpty(categoryPageGenerate))
                    item["P1896_2_439"] = System.DBNull.Value;
            }

            // 栏目页模板文件
            if (item.ContainsKey("P1896_2_418"))
            {
                string categoryPageTemplate = (string)item["P1896_2_418"];
                if (string.IsNullOrEmpty(categoryPageTemplate))
                    item["P1896_2_418"] = System.DBNull.Value;
            }

            // 栏目页ID
            if (item.ContainsKey("P1896_2_417"))
            {
                string categoryPageID = (string)item["P1896_2_417"];
                if (string.IsNullOrEmpty(categoryPageID))
                    item["P1896_2_417"] = System.DBNull.Value;
            }

            // 栏目页文件后缀名
            if (item.ContainsKey("P1896_2_419"))
            {
                string categoryPageExtension = (string)item["P1896_2_419"];
                if (string.IsNullOrEmpty(categoryPageExtension))
                    item["P1896_2_419"] = System.DBNull.Value;
            }

            // 类型
            if (item.ContainsKey("P1896_2_28"))
            {
                // Type ID follows the same rule as the category: Guid when set, DBNull when empty
                // or the empty Guid.
                string typeID = item["P1896_2_28"].ToString();
                if (!(typeID == string.Empty || typeID == Guid.Empty.ToString()))
                    item["P1896_2_28"] = new Guid(typeID);
                else
                    item["P1896_2_28"] = System.DBNull.Value;
            }

            // 所属品牌
            if (item.ContainsKey("P1896_2_29"))
            {
                // Brand ID follows the same rule; SmartUpdate later casts this column to Guid to
                // decide whether to refresh the brand page.
                string brandID = item["P1896_2_29"].ToString();
                if (!(brandID == string.Empty || brandID == Guid.Empty.ToString()))
                    item["P1896_2_29"] = new Guid(brandID);
                else
                    item["P1896_2_29"] = System.DBNull.Value;
            }

            // 品牌名称
            if (item.ContainsKey("P1896_2_72" + base.Lang))
            {
                string brandName = (string)item["P1896_2_72" + base.Lang];
                if (string.IsNullOrEmpty(brandName))
                    item["P1896_2_72" + base.Lang] = System.DBNull.Value;
            }

            // 品牌页生成文件
            if (item.ContainsKey("P1896_2_440"))
            {
                string brandPageGenerate = (string)item["P1896_2_440"];
                if (string.IsNullOrEmpty(brandPageGenerate))
                    item["P1896_2_440"] = System.DBNull.Value;
            }

            // 品牌页模板文件
            if (item.ContainsKey("P1896_2_421"))
            {
                string brandPageTemplate = (string)item["P1896_2_421"];
                if (string.IsNullOrEmpty(brandPageTemplate))
                    item["P1896_2_421"] = System.DBNull.Value;
            }

            // 品牌页ID
            if (item.ContainsKey("P1896_2_420"))
            {
                string brandPageID = (string)item["P1896_2_420"];
                if (string.IsNullOrEmpty(brandPageID))
                    item["P1896_2_420"] = System.DBNull.Value;
            }

            // 品牌页文件后缀名
            if (item.ContainsKey("P1896_2_422"))
            {
                string brandPageExtension = (string)item["P1896_2_422"];
                if (string.IsNullOrEmpty(brandPageExtension))
                    item["P1896_2_422"] = System.DBNull.Value;
            }

            // 所属计量单位
            if (item.ContainsKey("P1896_2_40"))
            {
                // Unit ID follows the same Guid-or-DBNull rule.
                string unitID = item["P1896_2_40"].ToString();
                if (!(unitID == string.Empty || unitID == Guid.Empty.ToString()))
                    item["P1896_2_40"] = new Guid(unitID);
                else
                    item["P1896_2_40"] = System.DBNull.Value;
            }

            // 计量单位名称
            if (item.ContainsKey("P1896_2_75" + base.Lang))
            {
                string unitName = (string)item["P1896_2_75" + base.Lang];
                if (string.IsNullOrEmpty(unitName))
                    item["P1896_2_75" + base.Lang] = System.DBNull.Value;
            }

            // 简介
            if (item.ContainsKey("P1896_2_44" + base.Lang))
            {
                string introduction = (string)item["P1896_2_44" + base.Lang];
                if (string.IsNullOrEmpty(introduction))
                    item["P1896_2_44" + base.Lang] = System.DBNull.Value;
            }

            // 详细介绍
            if (item.ContainsKey("P1896_2_45" + base.Lang))
            {
                string description = (string)item["P1896_2_45" + base.Lang];
                if (string.IsNullOrEmpty(description))
                    item["P1896_2_45" + base.Lang] = System.DBNull.Value;
            }

            // Meta关键字
            if (item.ContainsKey("P1896_2_50" + base.Lang))
            {
                string metaKeywords = (string)item["P1896_2_50" + base.Lang];
                if (string.IsNullOrEmpty(metaKeywords))
                    item["P1896_2_50" + base.Lang] = System.DBNull.Value;
            }

            // Meta描述
            if (item.ContainsKey("P1896_2_51" + base.Lang))
            {
                string metaDescription = (string)item["P1896_2_51" + base.Lang];
                if (string.IsNullOrEmpty(metaDescription))
                    item["P1896_2_51" + base.Lang] = System.DBNull.Value;
            }

            // 标签名，以|分隔
            if (item.ContainsKey("P1896_2_74" + base.Lang))
            {
                // Tag names stored as DBNull when empty, as are the aligned tag page lists below.
                string tagNames = (string)item["P1896_2_74" + base.Lang];
                if (string.IsNullOrEmpty(tagNames))
                    item["P1896_2_74" + base.Lang] = System.DBNull.Value;
            }

            // 标签页生成文件，以|分隔
            if (item.ContainsKey("P1896_2_441"))
            {
                string tagPageGenerates = (string)item["P1896_2_441"];
                if (string.IsNullOrEmpty(tagPageGenerates))
                    item["P1896_2_441"] = System.DBNull.Value;
            }

            // 标签页模板，以|分隔
            if (item.ContainsKey("P1896_2_424"))
            {
                string tagPageTemplates = (string)item["P1896_2_424"];
                if (string.IsNullOrEmpty(tagPageTemplates))
                    item["P1896_2_424"] = System.DBNull.Value;
            }

            // 标签页内容ID，以|分隔
            if (item.ContainsKey("P1896_2_423"))
            {
                // An empty tag ID list becomes DBNull; SmartUpdate skips tag pages when this
                // column's text is empty.
                string tagPageIDs = (string)item["P1896_2_423"];
                if (string.IsNullOrEmpty(tagPageIDs))
                    item["P1896_2_423"] = System.DBNull.Value;
            }

            // 标签页文件后缀名，以|分隔
            if (item.ContainsKey("P1896_2_425"))
            {
                string tagPageExtensions = (string)item["P1896_2_425"];
                if (string.IsNullOrEmpty(tagPageExtensions))
                    item["P1896_2_425"] = System.DBNull.Value;
            }

            // 内容页生成参数
            if (item.ContainsKey("P1896_2_413"))
            {
                string pageGenerate = (string)item["P1896_2_413"];
                if (string.IsNullOrEmpty(pageGenerate))
                    item["P1896_2_413"] = System.DBNull.Value;
            }

            // 内容页模板
            if (item.ContainsKey("P1896_2_414"))
            {
                string pageTemplate = (string)item["P1896_2_414"];
                if (string.IsNullOrEmpty(pageTemplate))
                    item["P1896_2_414"] = System.DBNull.Value;
            }

            // 内容页ID，通常是文件名
            if (item.ContainsKey("P1896_2_415"))
            {
                // The content page ID; its key being present at all decides whether SmartUpdate
                // runs after the insert.
                string pageID = (string)item["P1896_2_415"];
                if (string.IsNullOrEmpty(pageID))
                    item["P1896_2_415"] = System.DBNull.Value;
            }

            // 内容页文件后缀名
            if (item.ContainsKey("P1896_2_416"))
            {
                string pageExtension = (string)item["P1896_2_416"];
                if (string.IsNullOrEmpty(pageExtension))
                    item["P1896_2_416"] = System.DBNull.Value;
            }

            // 创建人
            Dictionary<string, string> user = base.Manager.User;
            // Creator name and ID are overwritten from the current user when one is available;
            // with no user the caller's values, if any, are kept.
            if (user != null)
            {
                item["P1896_2_52"] = user["Name"];
                // The user's ID text is parsed into a Guid and throws if it is not Guid text.
                item["P1896_2_53"] = new Guid(user["ID"]);
            }

            // 发布时间
            if (item.ContainsKey("P1896_2_54") && item["P1896_2_54"].ToString() != string.Empty)
            {
                // Converted with Convert.ToDateTime, so the text is read in the server's current
                // culture.
                item["P1896_2_54"] = Convert.ToDateTime(item["P1896_2_54"]);
            }
            else
            {
                // Without a usable CreateTime the current server time is stored.
                item["P1896_2_54"] = DateTime.Now;
            }

            // 修改时间
            item["P1896_2_57"] = DateTime.Now;

            #endregion

            // The dictionary passed in is normalized in place, so after this call the caller's own
            // dictionary holds the Guid and DBNull values.
            Dal.Add(item);

            // Passes the new Guid rather than an inner ID, which is why SmartUpdate takes its id
            // as object.
            if (item.ContainsKey("P1896_2_415"))
                SmartUpdate(item["P1896_2_24"], false);

            // The Guid set or parsed above; the cast holds because the global ID was made a Guid
            // before the insert.
            return (Guid)item["P1896_2_24"];
        }

        /// <summary>
        /// 修改一条记录
        /// </summary>
        /// <param name="id">数据库ID</param>
        /// <param name="changes">字段值集合</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            #region 检查权限

            // Checked against the existing record's Guid before any value is changed.
            if (base.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                base.ValidateRight("Modify", guid);
            }

            #endregion

            #region 规范化数据

            // 所属栏目
            if (changes.ContainsKey("P1896_2_27"))
            {
                // Modify applies the same Guid-or-DBNull and empty-to-DBNull rules as Add, but
                // only to keys the caller included, and does not touch the global ID or Number.
                string categoryID = changes["P1896_2_27"].ToString();
                if (!(categoryID == string.Empty || categoryID == Guid.Empty.ToString()))
                    changes["P1896_2_27"] = new Guid(categoryID);
                else
                    changes["P1896_2_27"] = System.DBNull.Value;
            }

            // 栏目名称
            if (changes.ContainsKey("P1896_2_70" + base.Lang))
            {
                string categoryName = (string)changes["P1896_2_70" + base.Lang];
                if (string.IsNullOrEmpty(categoryName))
                    changes["P1896_2_70" + base.Lang] = System.DBNull.Value;
            }

            // 栏目页生成文件
            if (changes.ContainsKey("P1896_2_439"))
            {
                string categoryPageGenerate = (string)changes["P1896_2_439"];
                if (string.IsNullOrEmpty(categoryPageGenerate))
                    changes["P1896_2_439"] = System.DBNull.Value;
            }

            // 栏目页模板文件
            if (changes.ContainsKey("P1896_2_418"))
            {
                string categoryPageTemplate = (string)changes["P1896_2_418"];
                if (string.IsNullOrEmpty(categoryPageTemplate))
                    changes["P1896_2_418"] = System.DBNull.Value;
            }

            // 栏目页ID
            if (changes.ContainsKey("P1896_2_417"))
            {
                string categoryPageID = (string)changes["P1896_2_417"];
                if (string.IsNullOrEmpty(categoryPageID))
                    changes["P1896_2_417"] = System.DBNull.Value;
            }

            // 栏目页文件后缀名
            if (changes.ContainsKey("P1896_2_419"))
            {
                string categoryPageExtension = (string)changes["P1896_2_419"];
                if (string.IsNullOrEmpty(categoryPageExtension))
                    changes["P1896_2_419"] = System.DBNull.Value;
            }

            // 类型
            if (changes.ContainsKey("P1896_2_28"))
            {
                string typeID = changes["P1896_2_28"].ToString();
                if (!(typeID == string.Empty || typeID == Guid.Empty.ToString()))
                    changes["P1896_2_28"] = new Guid(typeID);
                else
                    changes["P1896_2_28"] = System.DBNull.Value;
            }

            // 所属品牌
            if (changes.ContainsKey("P1896_2_29"))
            {
                string brandID = changes["P1896_2_29"].ToString();
                if (!(brandID == string.Empty || brandID == Guid.Empty.ToString()))
                    changes["P1896_2_29"] = new Guid(brandID);
                else
                    changes["P1896_2_29"] = System.DBNull.Value;
            }

            // 品牌名称
            if (changes.ContainsKey("P1896_2_72" + base.Lang))
            {
                string brandName = (string)changes["P1896_2_72" + base.Lang];
                if (string.IsNullOrEmpty(brandName))
                    changes["P1896_2_72" + base.Lang] = System.DBNull.Value;
            }

            // 品牌页生成文件
            if (changes.ContainsKey("P1896_2_440"))
            {
                string brandPageGenerate = (string)changes["P1896_2_440"];
                if (string.IsNullOrEmpty(brandPageGenerate))
                    changes["P1896_2_440"] = System.DBNull.Value;
            }

            // 品牌页模板文件
            if (changes.ContainsKey("P1896_2_421"))
            {
                string brandPageTemplate = (string)changes["P1896_2_421"];
                if (string.IsNullOrEmpty(brandPageTemplate))
                    changes["P1896_2_421"] = System.DBNull.Value;
            }

            // 品牌页ID
            if (changes.ContainsKey("P1896_2_420"))
            {
                string brandPageID = (string)changes["P1896_2_420"];
                if (string.IsNullOrEmpty(brandPageID))
                    changes["P1896_2_420"] = System.DBNull.Value;
            }

            // 品牌页文件后缀名
            if (changes.ContainsKey("P1896_2_422"))
            {
                string brandPageExtension = (string)changes["P1896_2_422"];
                if (string.IsNullOrEmpty(brandPageExtension))
                    changes["P1896_2_422"] = System.DBNull.Value;
            }

            // 所属计量单位
            if (changes.ContainsKey("P1896_2_40"))
            {
                string unitID = changes["P1896_2_40"].ToString();
                if (!(unitID == string.Empty || unitID == Guid.Empty.ToString()))
                    changes["P1896_2_40"] = new Guid(unitID);
                else
                    changes["P1896_2_40"] = System.DBNull.Value;
            }

            // 计量单位名称
            if (changes.ContainsKey("P1896_2_75" + base.Lang))
            {
                string unitName = (string)changes["P1896_2_75" + base.Lang];
                if (string.IsNullOrEmpty(unitName))
                    changes["P1896_2_75" + base.Lang] = System.DBNull.Value;
            }

            // 简介
            if (changes.ContainsKey("P1896_2_44" + base.Lang))
            {
                string introduction = (string)changes["P1896_2_44" + base.Lang];
                if (string.IsNullOrEmpty(introduction))
                    changes["P1896_2_44" + base.Lang] = System.DBNull.Value;
            }

            // 详细介绍
            if (changes.ContainsKey("P1896_2_45" + base.Lang))
            {
                string description = (string)changes["P1896_2_45" + base.Lang];
                if (string.IsNullOrEmpty(description))
                    changes["P1896_2_45" + base.Lang] = System.DBNull.Value;
            }

            // Meta关键字
            if (changes.ContainsKey("P1896_2_50" + base.Lang))
            {
                string metaKeywords = (string)changes["P1896_2_50" + base.Lang];
                if (string.IsNullOrEmpty(metaKeywords))
                    changes["P1896_2_50" + base.Lang] = System.DBNull.Value;
            }

            // Meta描述
            if (changes.ContainsKey("P1896_2_51" + base.Lang))
            {
                string metaDescription = (string)changes["P1896_2_51" + base.Lang];
                if (string.IsNullOrEmpty(metaDescription))
                    changes["P1896_2_51" + base.Lang] = System.DBNull.Value;
            }

            // 标签名，以|分隔
            if (changes.ContainsKey("P1896_2_74" + base.Lang))
            {
                string tagNames = (string)changes["P1896_2_74" + base.Lang];
                if (string.IsNullOrEmpty(tagNames))
                    changes["P1896_2_74" + base.Lang] = System.DBNull.Value;
            }

            // 标签页生成文件，以|分隔
            if (changes.ContainsKey("P1896_2_441"))
            {
                string tagPageGenerates = (string)changes["P1896_2_441"];
                if (string.IsNullOrEmpty(tagPageGenerates))
                    changes["P1896_2_441"] = System.DBNull.Value;
            }

            // 标签页模板，以|分隔
            if (changes.ContainsKey("P1896_2_424"))
            {
                string tagPageTemplates = (string)changes["P1896_2_424"];
                if (string.IsNullOrEmpty(tagPageTemplates))
                    changes["P1896_2_424"] = System.DBNull.Value;
            }

            // 标签页内容ID，以|分隔
            if (changes.ContainsKey("P1896_2_423"))
            {
                string tagPageIDs = (string)changes["P1896_2_423"];
                if (string.IsNullOrEmpty(tagPageIDs))
                    changes["P1896_2_423"] = System.DBNull.Value;
            }

            // 标签页文件后缀名，以|分隔
            if (changes.ContainsKey("P1896_2_425"))
            {
                string tagPageExtensions = (string)changes["P1896_2_425"];
                if (string.IsNullOrEmpty(tagPageExtensions))
                    changes["P1896_2_425"] = System.DBNull.Value;
            }

            // 内容页生成参数
            if (changes.ContainsKey("P1896_2_413"))
            {
                string pageGenerate = (string)changes["P1896_2_413"];
                if (string.IsNullOrEmpty(pageGenerate))
                    changes["P1896_2_413"] = System.DBNull.Value;
            }

            // 内容页模板
            if (changes.ContainsKey("P1896_2_414"))
            {
                string pageTemplate = (string)changes["P1896_2_414"];
                if (string.IsNullOrEmpty(pageTemplate))
                    changes["P1896_2_414"] = System.DBNull.Value;
            }

            // 内容页ID，通常是文件名
            if (changes.ContainsKey("P1896_2_415"))
            {
                string pageID = (string)changes["P1896_2_415"];
                if (string.IsNullOrEmpty(pageID))
                    changes["P1896_2_415"] = System.DBNull.Value;
            }

            // 内容页文件后缀名
            if (changes.ContainsKey("P1896_2_416"))
            {
                string pageExtension = (string)changes["P1896_2_416"];
                if (string.IsNullOrEmpty(pageExtension))
                    changes["P1896_2_416"] = System.DBNull.Value;
            }

            // 修改人
            Dictionary<string, string> user = base.Manager.User;
            // Modifier name and ID are stamped from the current user on every Modify call with a
            // user; the state-change methods below bypass this by calling Dal.Modify directly.
            if (user != null)
            {
                changes["P1896_2_55"] = user["Name"];
                changes["P1896_2_56"] = new Guid(user["ID"]);
            }

            // 修改时间
            if (changes.ContainsKey("P1896_2_57"))
            {
                // Converted only when supplied; unlike Add, no current time is filled in when it
                // is absent.
                changes["P1896_2_57"] = Convert.ToDateTime(changes["P1896_2_57"]);
            }

            #endregion

            // Writes only the keys present in changes, plus the modifier stamp.
            Dal.Modify(id, changes);

            // Runs after the write so the refreshed pages read the new values.
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 删除一条记录
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void Delete(int id)
        {
            #region 检查权限

            // The "Delete" right is checked here; the Get call that follows checks the "Get" right
            // as well when rights are on.
            if (base.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                base.ValidateRight("Delete", guid);
            }

            #endregion

            // 删除图片文件
            Dictionary<string, Object> goodInfo = Get(id);

            // Folder settings are read from the instance configuration; the config object is
            // disposed as soon as the values are copied.
            Dictionary<string, string> settings = null;
            using (InstanceConfig config = new InstanceConfig(base.InstanceID, base.Lang, false, null))
            {
                settings = config.GetBasicSettings();
            }

            // Thumbnail path taken from the record; an empty or relative path fails the "/" test
            // and no file is touched.
            String fileThumbnail = goodInfo["P1896_2_43"].ToString();
            // All three tests must pass: a rooted path, a resolved location inside the thumbnail
            // folder, and an existing file.
            if (fileThumbnail.StartsWith("/") && IsInFolder(fileThumbnail, settings["P1896_1_4"]) && System.IO.File.Exists(Manager.MapPath(fileThumbnail)))
            {
                System.IO.File.Delete(Manager.MapPath(fileThumbnail));
            }

            // The large picture gets the same three tests against the picture folder setting.
            String filePicture = goodInfo["P1896_2_42"].ToString();
            if (filePicture.StartsWith("/") && IsInFolder(filePicture, settings["P1896_1_5"]) && System.IO.File.Exists(Manager.MapPath(filePicture)))
            {
                System.IO.File.Delete(Manager.MapPath(filePicture));
            }

            // Pages are refreshed before the row is deleted, because SmartUpdate reads the record
            // through Dal.Get and would find nothing afterwards.
            SmartUpdate(id, false);

            // Removes only this record's row; the files handled above are the only other cleanup
            // done here.
            Dal.Delete(id);
        }

        /// <summary>
        /// 把记录放入回收站
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void Recycle(int id)
        {
            #region 检查权限

            // The "Recycle" right is checked against this record's Guid.
            if (base.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Recycle", guid);
            }

            #endregion

            // The change set holds only the deleted flag, so no other column, modifier stamp or
            // update time is touched.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1896_2_64"] = true;

            // Writes through the data layer directly, skipping Modify's normalization and its
            // modifier stamp.
            Dal.Modify(id, changes);

            // Pages are refreshed so they reflect the record's new deleted state.
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 恢复回收站中的记录
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void Recover(int id)
        {
            #region 检查权限

            if (base.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Recover", guid);
            }

            #endregion

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Clears the deleted flag; like Recycle, it writes nothing else.
            changes["P1896_2_64"] = false;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// 发布一条记录
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void Release(int id)
        {
            #region 检查权限

            if (base.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                base.ValidateRight("Release", guid);
            }

            #endregion

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Sets only the released flag through Dal.Modify, then refreshes the pages below.
            changes["P1896_2_63"] = true;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// 取消一条记录的发布状态
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void UnRelease(int id)
        {
            #region 检查权限

            if (base.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                base.ValidateRight("UnRelease", guid);
            }

            #endregion

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Clears only the released flag.
            changes["P1896_2_63"] = false;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// 推荐一条记录
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void Recommend(int id)
        {
            #region 检查权限

            if (base.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                base.ValidateRight("Recommend", guid);
            }

            #endregion

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Sets only the recommended flag.
            changes["P1896_2_66"] = true;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// 取消一条记录的推荐状态
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void UnRecommend(int id)
        {
            #region 检查权限

            if (base.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                base.ValidateRight("UnRecommend", guid);
            }

            #endregion

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Clears only the recommended flag.
            changes["P1896_2_66"] = false;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// 推广一条记录
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void Hold(int id)
        {
            #region 检查权限

            if (base.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                base.ValidateRight("Hold", guid);
            }

            #endregion

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Sets only the held flag.
            changes["P1896_2_67"] = true;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// 取消一条记录的推广状态
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void UnHold(int id)
        {
            #region 检查权限

            if (base.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);

                base.ValidateRight("UnHold", guid);
            }

            #endregion

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Clears only the held flag.
            changes["P1896_2_67"] = false;

            Dal.Modify(id, changes);

            SmartUpdate(id, false);
        }

        /// <summary>
        /// 移动推荐记录的位置
        /// </summary>
        /// <param name="from">原始数据库ID</param>
        /// <param name="to">目标数据库ID</param>
        public void MoveRecommend(int from, int to)
        {
            #region 检查权限

            if (base.CheckRight)
            {
                // Checked against the empty Guid, so the right is not tied to either record being
                // moved.
                base.ValidateRight("MoveRecommend", Guid.Empty);
            }

            #endregion

            // The reordering itself is done by the data layer from the two inner IDs.
            Dal.MoveRecommend(from, to);

            // Only the From record's pages are refreshed here.
            SmartUpdate(from, false);
        }

        /// <summary>
        /// 移动推广记录的位置
        /// </summary>
        /// <param name="from">原始数据库ID</param>
        /// <param name="to">目标数据库ID</param>
        public void MoveHold(int from, int to)
        {
            #region 检查权限

            if (base.CheckRight)
            {
                base.ValidateRight("MoveHold", Guid.Empty);
            }

            #endregion

            // Same pattern as MoveRecommend, for the held ordering.
            Dal.MoveHold(from, to);

            // Refreshes only the From record's pages.
            SmartUpdate(from, false);
        }

        /// <summary>
        /// 获取记录列表
        /// </summary>
        /// <param name="page">页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="condition">查询条件，不需要写 where 关键字</param>
        /// <param name="sort">排序条件，不需要 order by 关键字，例如 Num Desc</param>
        /// <returns>记录列表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            #region 检查权限

            if (base.CheckRight)
            {
                // Listing is checked as a whole, against the empty Guid.
                base.ValidateRight("List", Guid.Empty);
            }

            #endregion

            // Condition and sort are passed as given; per the parameter docs they omit the where
            // and order by keywords.
            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// 得到当前查询条件的记录总数
        /// </summary>
        /// <param name="condition">查询条件，不需要写 where 关键字</param>
        /// <returns>当前查询条件的记录总数</returns>
        public int GetRecordCount(string condition)
        {
            // No rights check is made for counting.
            return Dal.GetRecordCount(condition);
        }

        private bool IsInFolder(string file, string folder)
        {
            string root = Path.GetFullPath(Manager.MapPath(folder.TrimEnd('/') + "/")).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments before the comparison, so
            // "/upload/thumb/../x.jpg" resolves outside the root and returns false; the comparison
            // ignores case.
            return Path.GetFullPath(Manager.MapPath(file)).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private bool ThumbnailCallback()
        {
            // GetThumbnailImage requires an abort delegate; returning false never asks it to stop.
            return false;
        }

        /// <summary>
        /// 上传文件完成后调用。
        /// </summary>
        /// <param name="fieldName">表单上传元素的名字</param>
        /// <param name="uploadFile">按标识码分配的文件完整名，已UrlEncode；精确上传时为空串</param>
        /// <param name="isLast">是否是最后一次上传</param>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            #region 检查权限

            // The rights check translates the ID query-string value to a Guid; the record must
            // exist for that lookup.
            if (base.CheckRight)
            {
                base.ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            #endregion

            // The request is taken from HttpContext.Current because the upload entry point passes
            // no context.
            HttpRequest request = HttpContext.Current.Request;

            // A missing ID converts to 0.
            int id = Convert.ToInt32(request.QueryString["ID"]);

            // The picture folder, thumbnail folder and thumbnail size all come from these basic
            // settings.
            Dictionary<string, string> settings = null;
            using (InstanceConfig config = new InstanceConfig(base.InstanceID, base.Lang, false, null))
            {
                settings = config.GetBasicSettings();
            }

            // 上传过程中
            if (!isLast)
            {
                // 获取指定文件夹
                string folder = settings["P1896_1_5"].ToString().TrimEnd('/') + "/";
                // First phase: the folder is created if needed before the upload pipeline writes
                // into it.
                Manager.MakeSureFolderExist(Manager.MapPath(folder));

                // 使用系统生成文件名
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // System naming gives folder + ID + "_" + a 14-digit local timestamp + the
                    // original extension; for ID 42 and "a.JPG" the result is "/…/42_" followed by
                    // the timestamp and ".JPG". Two uploads for the same ID in the same second get
                    // the same name.
                    uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                    return;
                }

                // Otherwise only the file name is kept, so any directory part sent by the client
                // is dropped and the file lands in the picture folder.
                uploadFile = folder + Path.GetFileName(uploadFile);
                return;
            }

            // 数据库字段数据
            Dictionary<string, object> item = Dal.Get(id);

            #region 删除老文件

            // Second phase: the old picture is deleted unless its path equals the new one
            // (case-insensitive), and only when it is rooted, inside the picture folder and
            // present on disk.
            string fileName = item["P1896_2_42"].ToString();
            if (!fileName.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && fileName.StartsWith("/") && IsInFolder(fileName, settings["P1896_1_5"]) && System.IO.File.Exists(Manager.MapPath(fileName)))
                System.IO.File.Delete(Manager.MapPath(fileName));

            #endregion

            // The record's picture column is set to the path chosen in the first phase.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1896_2_42"] = uploadFile;

            // The physical path is shared by the watermark and thumbnail steps below.
            string filePath = Manager.MapPath(uploadFile);

            // 添加水印
            if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
            {
                // The watermark is applied before the thumbnail is cut, so the thumbnail carries
                // it too.
                Manager.AddWaterMark(filePath, base.Lang);
            }

            #region 制作缩略图

            // Thumbnails are made only when MakeThumbnail is "true"; Convert.ToBoolean treats a
            // missing value as false.
            if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
            {
                // 缩略图宽度
                int thumbnailWidth = Convert.ToInt32(settings["P1896_1_1"]);

                // 缩略图高度
                int thumbnailHeight = Convert.ToInt32(settings["P1896_1_2"]);

                // 缩略图名称
                string thumbnailName = Path.GetFileName(uploadFile);

                // The thumbnail keeps the picture's file name but sits in the thumbnail folder,
                // for example "/thumb/42_….jpg" for "/pic/42_….jpg".
                string thumbnailFolder = settings["P1896_1_4"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(thumbnailFolder));


                #region 删除老文件

                // The record's old thumbnail is removed only when it differs from the new
                // thumbnail path and passes the same folder and existence tests.
                fileName = item["P1896_2_43"].ToString();
                // When the path is unchanged, the old file is overwritten by the save below
                // instead of being deleted.
                if (!fileName.Equals(thumbnailFolder + thumbnailName, StringComparison.InvariantCultureIgnoreCase) && fileName.StartsWith("/") && IsInFolder(fileName, thumbnailFolder) && System.IO.File.Exists(Manager.MapPath(fileName)))
                    System.IO.File.Delete(Manager.MapPath(fileName));

                #endregion

                // 生成缩略图
                Image image = Image.FromFile(filePath);
                // The source image's format is reused so the thumbnail is saved in the same format
                // as the picture.
                System.Drawing.Imaging.ImageFormat format = image.RawFormat;
                // The callback is required by GetThumbnailImage; see ThumbnailCallback.
                Image.GetThumbnailImageAbort callback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                // Scales to exactly the configured width and height, so a picture of another
                // aspect ratio is stretched to fit.
                Image thumbnail = image.GetThumbnailImage(thumbnailWidth, thumbnailHeight, callback, System.IntPtr.Zero);
                // Writes over any existing file at the thumbnail path.
                thumbnail.Save(Manager.MapPath(thumbnailFolder + thumbnailName), format);
                // The source image is released here, after the thumbnail has been saved.
                image.Dispose();

                // The new thumbnail path joins the picture path in the same change set, so both
                // columns are written in one Modify.
                changes["P1896_2_43"] = thumbnailFolder + thumbnailName;
            }

            #endregion

            // Goes straight to the data layer, so no modifier stamp or update time is written.
            Dal.Modify(id, changes);

            // Pages are refreshed after the new paths are stored.
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 上传文件完成后调用。
        /// </summary>
        /// <param name="fieldName">表单上传元素的名字</param>
        /// <param name="uploadFile">按标识码分配的文件完整名，已UrlEncode；精确上传时为空串</param>
        /// <param name="isLast">是否是最后一次上传</param>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            #region 检查权限

            if (base.CheckRight)
            {
                // Same rights pattern as UploadPicture, using the "UploadThumbnail" right.
                base.ValidateRight("UploadThumbnail", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            #endregion

            HttpRequest request = HttpContext.Current.Request;

            // A missing ID converts to 0.
            int id = Convert.ToInt32(request.QueryString["ID"]);

            Dictionary<string, string> settings = null;
            using (InstanceConfig config = new InstanceConfig(base.InstanceID, base.Lang, false, null))
            {
                settings = config.GetBasicSettings();
            }

            // 上传过程中
            if (!isLast)
            {
                // First phase targets the thumbnail folder instead of the picture folder.
                string folder = settings["P1896_1_4"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(folder));

                // 使用系统生成文件名
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // The same ID + "_" + timestamp + extension naming as UploadPicture, placed in
                    // the thumbnail folder.
                    uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                    return;
                }

                uploadFile = folder + Path.GetFileName(uploadFile);
                return;
            }

            // 数据库字段数据
            Dictionary<string, object> item = Dal.Get(id);

            #region 删除老文件

            // Second phase: the old thumbnail is removed only when its path differs and it is
            // rooted, inside the thumbnail folder and present.
            string fileName = item["P1896_2_43"].ToString();
            if (!fileName.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && fileName.StartsWith("/") && IsInFolder(fileName, settings["P1896_1_4"]) && System.IO.File.Exists(Manager.MapPath(fileName)))
                System.IO.File.Delete(Manager.MapPath(fileName));

            #endregion

            // 添加水印
            if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
            {
                // No resizing happens here; the uploaded file is stored as-is apart from the
                // optional watermark.
                Manager.AddWaterMark(Manager.MapPath(uploadFile), base.Lang);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Only the thumbnail column changes; the picture column is left as it was.
            changes["P1896_2_43"] = uploadFile;

            // Written through the data layer directly, without Modify's modifier stamp.
            Dal.Modify(id, changes);

            // Pages are refreshed so they pick up the new thumbnail path.
            SmartUpdate(id, false);
        }

        /// <summary>
        /// 增加记录的点击量
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void IncrementHitCount(int id)
        {
            // No rights check; the increment itself is done by the data layer.
            Dal.IncrementHitCount(id);
        }

        /// <summary>
        /// 增加记录的顶的数量
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void IncrementUp(int id)
        {
            // No rights check; increments the up count in the data layer.
            Dal.IncrementUp(id);
        }

        /// <summary>
        /// 增加记录的踩的数量
        /// </summary>
        /// <param name="id">数据库ID</param>
        public void IncrementDown(int id)
        {
            // No rights check; increments the down count in the data layer.
            Dal.IncrementDown(id);
        }

        /// <summary>
        /// 获取记录的点击量
        /// </summary>
        /// <param name="id">数据库ID</param>
        /// <returns>点击量</returns>
        public int GetHitCount(int id)
        {
            // Returns the stored hit count without a rights check.
            return Dal.GetHitCount(id);
        }

        /// <summary>
        /// 获取记录的顶的数量
        /// </summary>
        /// <param name="id">数据库ID</param>
        /// <returns>顶的数量</returns>
        public int GetUp(int id)
        {
            return Dal.GetUp(id);
        }

        /// <summary>
        /// 获取记录的踩的数量
        /// </summary>
        /// <param name="id">数据库ID</param>
        /// <returns>踩的数量</returns>
        public int GetDown(int id)
        {
            return Dal.GetDown(id);
        }

        /// <summary>
        /// 替换字符
        /// </summary>
        /// <param name="property">替换这一列的内容</param>
        /// <param name="from">被替换的字符串</param>
        /// <param name="to">要替换成的字符串</param>
        public void Replace(string property, string from, string to)
        {
            #region 检查权限

            // Checked against the empty Guid, since the replacement is not tied to one record.
            if (base.CheckRight)
            {
                base.ValidateRight("Replace", Guid.Empty);
            }

            #endregion

            // Property, from and to go to the data layer unchanged and no pages are refreshed
            // afterwards.
            Dal.Replace(property, from, to);
        }

        /// <summary>
        /// 创建所有缩略图
        /// </summary>
        public void CreateAllThumbnail()
        {
            #region 检查权限

            if (base.CheckRight)
            {

                base.ValidateRight("CreateAllThumbnail", Guid.Empty);
            }

            #endregion

            // Assigned inside the using block below and used after it.
            int thumbnailWidth, thumbnailHeight;

            Dictionary<string, string> settings = null;
            // Settings are read once, before the loop, so every thumbnail in the run uses the same
            // size.
            using (InstanceConfig config = new InstanceConfig(base.InstanceID, base.Lang, false, null))
            {
                settings = config.GetBasicSettings();

                // 缩略图宽度
                thumbnailWidth = Convert.ToInt32(settings["P1896_1_1"]);

                // 缩略图高度
                thumbnailHeight = Convert.ToInt32(settings["P1896_1_2"]);
            }

            // The folder is normalized to end with one "/" so the prefix test and name building
            // below concatenate cleanly.
            string folder = settings["P1896_1_4"].ToString().TrimEnd('/') + "/";
            Manager.MakeSureFolderExist(Manager.MapPath(folder));

            // One change set is reused for every row and cleared before each use.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            // -1 for page and page size and null condition and sort, the same values
            // ExecuteService passes when none are given.
            DataTable records = Dal.List(-1, -1, null, null);
            foreach (DataRow row in records.Rows)
            {
                // Rows whose picture is not a rooted path or whose file is missing are skipped.
                string filePicture = row["P1896_2_42"].ToString();
                // The existence test is made on the mapped physical path.
                if (filePicture.StartsWith("/") && System.IO.File.Exists(Manager.MapPath(filePicture)))
                {
                    // The current thumbnail path decides whether the row keeps its name or gets a
                    // new one.
                    string fileThumbnail = row["P1896_2_43"].ToString();

                    // Rows with an empty or relative thumbnail path get no thumbnail at all.
                    if (fileThumbnail.StartsWith("/"))
                    {
                        // The inner ID is read from the row and cast directly to int.
                        int ID = (int)row["P1896_2_25"];

                        // For folder "/upload/thumb/" and ID 7, a path starting "/upload/thumb/7"
                        // keeps its name; any other path is replaced by a new one.
                        if (!fileThumbnail.StartsWith(folder + ID))
                        {
                            // The new name is folder + ID + "_" + a 14-digit timestamp + the
                            // picture's extension, e.g. "/upload/thumb/7_" followed by the
                            // timestamp and ".jpg".
                            fileThumbnail = folder + ID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(filePicture);

                            // Cleared first so the reused dictionary carries only this row's
                            // thumbnail path.
                            changes.Clear();
                            changes["P1896_2_43"] = fileThumbnail;
                            // The renamed path is stored before the file is written, through the
                            // data layer without a page refresh.
                            Dal.Modify(ID, changes);
                        }

                        // 生成缩略图
                        using (Image image = Image.FromFile(Manager.MapPath(filePicture)))
                        {
                            // The thumbnail is saved in the source picture's format.
                            System.Drawing.Imaging.ImageFormat format = image.RawFormat;
                            Image.GetThumbnailImageAbort callback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                            // Scales to exactly the configured size and overwrites any file
                            // already at the path; both images are disposed by their using blocks.
                            using (Image thumbnail = image.GetThumbnailImage(thumbnailWidth, thumbnailHeight, callback, System.IntPtr.Zero))
                                thumbnail.Save(Manager.MapPath(fileThumbnail), format);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 取当前类型实例
        /// </summary>
        private QuanoRen.ShopModule.Dal.IGoods Dal
        {
            // Casts the base class's data object to the goods data interface; every data call in
            // this class goes through it.
            get { return (QuanoRen.ShopModule.Dal.IGoods)base.DalBase; }
        }

        #region Property

        /// <summary>
        /// Handles the property values attached to a goods record; each record links a goods Guid
        /// and a property Guid and holds a language-keyed value and a '|' separated list of option
        /// IDs.
        /// </summary>
        public class Property : DbObjectBase, IProperty
        {
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="instanceID">模块实例编号</param>
            /// <param name="lang">语言编号</param>
            /// <param name="checkRight">是否检查权限</param>
            /// <param name="database">数据库连接名</param>
            public Property(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

            /// <summary>
            /// 对象操作入口
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                // Same dispatch pattern as Goods.ExecuteService, with result set only by Add and
                // List.
                object result = null;

                string op = context.Request.QueryString["Operation"];

                #region Add

                // GoodsID and PropertyID are copied unconditionally because Add reads both keys
                // without a ContainsKey test.
                if (op == "Add")
                {
                    // 数据库字段数据
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();

                    string formValue = null;

                    // 商品ID
                    dictionary["P1896_3_87"] = context.Request.Form["GoodsID"];

                    // 属性ID
                    dictionary["P1896_3_88"] = context.Request.Form["PropertyID"];

                    // 值
                    formValue = context.Request.Form["Value"];
                    if (formValue != null)
                        dictionary["P1896_3_90" + base.Lang] = formValue;

                    // 选项ID，以|分隔
                    formValue = context.Request.Form["OptionInnerIDs"];
                    if (formValue != null)
                        dictionary["P1896_3_89"] = formValue;

                    result = Add(dictionary);
                }

                #endregion

                #region Modify

                else if (op == "Modify")
                {
                    // 数据库ID
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                    // 数据库字段数据
                    Dictionary<string, object> changes = new Dictionary<string, object>();

                    string formValue = null;

                    // 值
                    formValue = context.Request.Form["Value"];
                    // Only the value and option list can be changed; the goods and property links
                    // are fixed after creation.
                    if (formValue != null)
                        changes["P1896_3_90" + base.Lang] = formValue;

                    // 选项ID，以|分隔
                    formValue = context.Request.Form["OptionInnerIDs"];
                    if (formValue != null)
                        changes["P1896_3_89"] = formValue;

                    Modify(id, changes);
                }

                #endregion

                #region Set

                else if (op == "Set")
                {
                    // Set takes both Guids from the form and throws if either is missing or not
                    // Guid text.
                    Guid goodsID = new Guid(context.Request.Form["GoodsID"]);
                    Guid propertyID = new Guid(context.Request.Form["PropertyID"]);

                    // The option list and value are passed to Set as the raw posted strings,
                    // without the DBNull conversion Add and Modify apply.
                    string optionInnerIDs = context.Request.Form["OptionInnerIDs"];
                    string value = context.Request.Form["Value"];

                    // Set is handed entirely to the data layer, which decides whether a matching
                    // record is updated or created.
                    Set(goodsID, propertyID, optionInnerIDs, value);
                }

                #endregion

                #region Delete

                else if (op == "Delete")
                {
                    // Same '|' separated ID list as the Goods batch operations; a missing ID makes
                    // Split throw.
                    string values = context.Request.QueryString["ID"];

                    string[] ids = values.Split('|');

                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(ids[i]))
                            Delete(Convert.ToInt32(ids[i]));
                    }
                }

                #endregion

                #region List

                else if (op == "List")
                {
                    string value = null;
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

                #endregion

                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            /// <summary>
            /// 根据全局编号获取内部编号
            /// </summary>
            /// <param name="guid">全局编号</param>
            /// <returns>内部编号</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // No rights check on the ID translation.
                return Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据内部编号获取全局编号
            /// </summary>
            /// <param name="id">内部编号</param>
            /// <returns>全局编号</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                return Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// 获取记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <returns>记录的哈希表，Key为数据库字段名，Value为记录字段值</returns>
            public Dictionary<string, object> Get(object id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    // Rights are checked against the record's Guid, looked up from the inner ID.
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Get", guid);
                }

                #endregion

                return Dal.Get(id);
            }

            /// <summary>
            /// 添加一条记录
            /// </summary>
            /// <param name="item">字段值集合</param>
            /// <returns>返回添加的记录的编号，类型为 Guid</returns>
            public Guid Add(Dictionary<string, object> item)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    // Checked against the empty Guid because the record does not exist yet.
                    base.ValidateRight("Add", Guid.Empty);
                }

                #endregion

                #region 规范化数据

                // 全局编号
                if (!item.ContainsKey("P1896_3_85") || item["P1896_3_85"].ToString() == string.Empty)
                {
                    // A missing or empty global ID is replaced with a new Guid; Guid text is
                    // parsed.
                    item["P1896_3_85"] = Guid.NewGuid();
                }
                else if (!(item["P1896_3_85"] is Guid))
                {
                    item["P1896_3_85"] = new Guid(item["P1896_3_85"].ToString());
                }

                // 商品ID
                if (!(item["P1896_3_87"] is Guid))
                {
                    // Both link keys must be present; the indexer throws KeyNotFoundException when
                    // either is absent, and their text is parsed into a Guid.
                    item["P1896_3_87"] = new Guid(item["P1896_3_87"].ToString());
                }

                // 属性ID
                if (!(item["P1896_3_88"] is Guid))
                {
                    // The property ID is parsed the same way as the goods ID.
                    item["P1896_3_88"] = new Guid(item["P1896_3_88"].ToString());
                }

                // 值
                if (item.ContainsKey("P1896_3_90" + base.Lang))
                {
                    // Empty value text becomes DBNull, under the current language's column key.
                    string value = (string)item["P1896_3_90" + base.Lang];
                    if (string.IsNullOrEmpty(value))
                        item["P1896_3_90" + base.Lang] = System.DBNull.Value;
                }

                // 选项ID，以|分隔
                if (item.ContainsKey("P1896_3_89"))
                {
                    // An empty option list becomes DBNull.
                    string optionInnerIDs = (string)item["P1896_3_89"];
                    if (string.IsNullOrEmpty(optionInnerIDs))
                        item["P1896_3_89"] = System.DBNull.Value;
                }

                #endregion

                // The caller's dictionary is normalized in place before the insert.
                Dal.Add(item);

                return (Guid)item["P1896_3_85"];
            }

            /// <summary>
            /// 修改一条记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <param name="changes">字段值集合</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Modify", guid);
                }

                #endregion

                #region 规范化数据

                // 值
                if (changes.ContainsKey("P1896_3_90" + base.Lang))
                {
                    // Same empty-to-DBNull rule as Add, applied only when the key is present.
                    string value = (string)changes["P1896_3_90" + base.Lang];
                    if (string.IsNullOrEmpty(value))
                        changes["P1896_3_90" + base.Lang] = System.DBNull.Value;
                }

                // 选项ID，以|分隔
                if (changes.ContainsKey("P1896_3_89"))
                {
                    string optionInnerIDs = (string)changes["P1896_3_89"];
                    if (string.IsNullOrEmpty(optionInnerIDs))
                        changes["P1896_3_89"] = System.DBNull.Value;
                }

                #endregion

                // Writes only the given keys; no goods pages are refreshed from this class.
                Dal.Modify(id, changes);
            }

            /// <summary>
            /// 设置记录
            /// </summary>
            /// <param name="goodsID">商品ID</param>
            /// <param name="propertyID">属性ID</param>
            /// <param name="optionInnerIDs">选项ID，以|分隔</param>
            /// <param name="value">值</param>
            public void Set(Guid goodsID, Guid propertyID, string optionInnerIDs, string value)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    // Checked against the empty Guid, since the target record may not exist yet.
                    base.ValidateRight("Set", Guid.Empty);
                }

                #endregion

                // Pass-through to the data layer with the raw strings.
                Dal.Set(goodsID, propertyID, optionInnerIDs, value);
            }

            /// <summary>
            /// 删除一条记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            public void Delete(int id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    // Rights are checked against the record's Guid before deleting.
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Delete", guid);
                }

                #endregion

                // Removes only the property value row.
                Dal.Delete(id);
            }

            /// <summary>
            /// 获取记录列表
            /// </summary>
            /// <param name="page">页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <param name="sort">排序条件，不需要 order by 关键字，例如 Num Desc</param>
            /// <returns>记录列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    // Listing is checked against the empty Guid.
                    base.ValidateRight("List", Guid.Empty);
                }

                #endregion

                return Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 得到当前查询条件的记录总数
            /// </summary>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <returns>当前查询条件的记录总数</returns>
            public int GetRecordCount(string condition)
            {
                // No rights check for counting.
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// 取当前类型实例
            /// </summary>
            private QuanoRen.ShopModule.Dal.Goods.IProperty Dal
            {
                // Casts the base data object to the goods property data interface.
                get { return (QuanoRen.ShopModule.Dal.Goods.IProperty)base.DalBase; }
            }
        }

        #endregion

        #region Pictures

        /// <summary>
        /// Handles the extra pictures of a goods record: each record links a goods Guid to an image
        /// URL, and uploads either replace an existing record's file or create a new record.
        /// </summary>
        public class Pictures : DbObjectBase, IPictures
        {
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="instanceID">模块实例编号</param>
            /// <param name="lang">语言编号</param>
            /// <param name="checkRight">是否检查权限</param>
            /// <param name="database">数据库连接名</param>
            public Pictures(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

            /// <summary>
            /// 对象操作入口
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                string op = context.Request.QueryString["Operation"];

                #region Add

                // GoodsID and URL are copied unconditionally; Add parses GoodsID into a Guid.
                if (op == "Add")
                {
                    // 数据库字段数据
                    Dictionary<string, object> item = new Dictionary<string, object>();

                    // 商品ID
                    item["P1896_29_22"] = context.Request.Form["GoodsID"];

                    // 图片URL
                    item["P1896_29_23"] = context.Request.Form["URL"];

                    // Returns the new picture record's Guid.
                    result = Add(item);
                }

                #endregion

                #region Modify

                else if (op == "Modify")
                {
                    // 数据库ID
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                    // 数据库字段数据
                    Dictionary<string, object> changes = new Dictionary<string, object>();

                    // 图片URL
                    changes["P1896_29_23"] = context.Request.Form["URL"];

                    // URL is always written on modify, so a form without URL stores null.
                    Modify(id, changes);
                }

                #endregion

                #region Delete

                else if (op == "Delete")
                {
                    string values = context.Request.QueryString["ID"];

                    // Same '|' separated ID list as elsewhere; a missing ID makes Split throw.
                    string[] ids = values.Split('|');

                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(ids[i]))
                            Delete(Convert.ToInt32(ids[i]));
                    }
                }

                #endregion

                #region List

                else if (op == "List")
                {
                    string value = null;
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

                #endregion

                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            /// <summary>
            /// Only the "Upload" operation is accepted for file uploads on pictures.
            /// </summary>
            public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
            {
                string op = HttpContext.Current.Request.QueryString["Operation"];

                #region Upload

                // The handler is called for both upload phases; isLast tells them apart.
                if (op == "Upload")
                {
                    Upload(fieldName, ref uploadFile, isLast);
                }

                #endregion

                else
                {
                    throw new Exception("lang_header_param");
                }
            }

            /// <summary>
            /// 根据全局编号获取内部编号
            /// </summary>
            /// <param name="guid">全局编号</param>
            /// <returns>内部编号</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // No rights check on the ID translation.
                return Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据内部编号获取全局编号
            /// </summary>
            /// <param name="id">内部编号</param>
            /// <returns>全局编号</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                return Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// 获取记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <returns>记录的哈希表，Key为数据库字段名，Value为记录字段值</returns>
            public Dictionary<string, object> Get(object id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Get", guid);
                }

                #endregion

                return Dal.Get(id);
            }

            /// <summary>
            /// 添加一条记录
            /// </summary>
            /// <param name="item">字段值集合</param>
            /// <returns>返回添加的记录的编号，类型为 Guid</returns>
            public Guid Add(Dictionary<string, object> item)
            {
                #region 检查权限

                // Checked against the empty Guid because the record does not exist yet.
                if (base.CheckRight)
                {
                    base.ValidateRight("Add", Guid.Empty);
                }

                #endregion

                #region 规范化数据

                // 全局编号
                if (!item.ContainsKey("P1896_29_20") || item["P1896_29_20"].ToString() == string.Empty)
                {
                    // A missing or empty global ID gets a new Guid; Guid text is parsed.
                    item["P1896_29_20"] = Guid.NewGuid();
                }
                else if (!(item["P1896_29_20"] is Guid))
                {
                    item["P1896_29_20"] = new Guid(item["P1896_29_20"].ToString());
                }

                // 商品ID
                if (!(item["P1896_29_22"] is Guid))
                {
                    // The goods key must be present; its text is parsed into a Guid.
                    item["P1896_29_22"] = new Guid(item["P1896_29_22"].ToString());
                }

                #endregion

                // No empty-to-DBNull rule applies here; the URL is stored as given.
                Dal.Add(item);

                return (Guid)item["P1896_29_20"];
            }

            /// <summary>
            /// 修改一条记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <param name="changes">字段值集合</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Modify", guid);
                }

                #endregion

                // Passes changes through unchanged; no normalization is done for pictures.
                Dal.Modify(id, changes);
            }

            /// <summary>
            /// 删除一条记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            public void Delete(int id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Delete", guid);
                }

                #endregion

                // Deletes the row only; the image file behind the URL is not touched here.
                Dal.Delete(id);
            }

            /// <summary>
            /// 获取记录列表
            /// </summary>
            /// <param name="page">页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <param name="sort">排序条件，不需要 order by 关键字，例如 Num Desc</param>
            /// <returns>记录列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    base.ValidateRight("List", Guid.Empty);
                }

                #endregion

                return Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 得到当前查询条件的记录总数
            /// </summary>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <returns>当前查询条件的记录总数</returns>
            public int GetRecordCount(string condition)
            {
                // No rights check for counting.
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// 上传文件完成后调用。
            /// </summary>
            /// <param name="fieldName">表单上传元素的名字</param>
            /// <param name="uploadFile">按标识码分配的文件完整名，已UrlEncode；精确上传时为空串</param>
            /// <param name="isLast">是否是最后一次上传</param>
            public void Upload(string fieldName, ref string uploadFile, bool isLast)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    // With no ID the "Upload" right is checked against the empty Guid (a new
                    // picture); otherwise against the existing record's Guid.
                    base.ValidateRight("Upload", String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["ID"]) ? Guid.Empty : Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
                }

                #endregion

                HttpRequest request = HttpContext.Current.Request;

                // 0 means a new picture record will be created in the second phase.
                int id = 0;
                // Reads the "id" query-string value; a positive value selects the edit path below.
                if (!String.IsNullOrEmpty(request.QueryString["id"]))
                {
                    id = Convert.ToInt32(request.QueryString["id"]);
                }

                // The goods inner ID is used only to build the system file name.
                int goodInnerID = 0;
                if (!String.IsNullOrEmpty(request.QueryString["GoodsInnerID"]))
                {
                    goodInnerID = Convert.ToInt32(request.QueryString["GoodsInnerID"]);
                }

                Dictionary<string, string> settings = null;
                using (InstanceConfig config = new InstanceConfig(base.InstanceID, base.Lang, false, null))
                {
                    // Only the picture folder setting is used here; it is shared with the Goods
                    // picture uploads.
                    settings = config.GetBasicSettings();
                }

                // 获取指定文件夹
                string folder = settings["P1896_1_5"].ToString().TrimEnd('/') + "/";

                // 上传过程中
                if (!isLast)
                {
                    // First phase: the picture folder is created if needed.
                    Manager.MakeSureFolderExist(Manager.MapPath(folder));

                    // 使用系统生成文件名
                    if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    {
                        // The system name is folder + goods inner ID + "_" + picture ID + "_" +
                        // timestamp + extension; a new picture for goods 12 gets "12_0_" followed
                        // by the timestamp.
                        uploadFile = folder + goodInnerID + "_" + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                        return;
                    }

                    // Otherwise only the file name is kept, so any client directory part is
                    // dropped.
                    uploadFile = folder + Path.GetFileName(uploadFile);
                    return;
                }

                // Second phase needs GoodsID as Guid text; it is parsed before either path, so a
                // bad value throws even when editing.
                Guid goodsID = new Guid(request.QueryString["GoodsID"]);

                // 编辑
                if (id > 0)
                {
                    // Edit path: the existing record supplies the old file path.
                    Dictionary<string, object> item = Dal.Get(id);

                    #region 删除老文件

                    // The old file is removed only when it differs from the new path, starts with
                    // the picture folder (case-insensitive), contains no "..", and exists.
                    string fileName = item["P1896_29_23"].ToString();
                    // This check uses a text prefix and a ".." test rather than IsInFolder, which
                    // belongs to the outer Goods class.
                    if (!fileName.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && fileName.StartsWith(folder, StringComparison.InvariantCultureIgnoreCase) && !fileName.Contains("..") && System.IO.File.Exists(Manager.MapPath(fileName)))
                        System.IO.File.Delete(Manager.MapPath(fileName));

                    #endregion

                    // Only the URL column is changed, through the data layer directly.
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    changes["P1896_29_23"] = uploadFile;
                    Dal.Modify(id, changes);
                }

                // 新建
                else
                {
                    // New path: the record gets a fresh Guid, the goods Guid and the uploaded
                    // path, without going through Add's rights check or parsing.
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    dictionary["P1896_29_20"] = Guid.NewGuid();
                    dictionary["P1896_29_22"] = goodsID;
                    dictionary["P1896_29_23"] = uploadFile;
                    // Inserted directly through the data layer.
                    Dal.Add(dictionary);
                }

                // 添加水印
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    // The watermark is applied after the record is written, on the mapped path of
                    // the uploaded file.
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), base.Lang);
                }
            }

            /// <summary>
            /// 取当前类型实例
            /// </summary>
            private QuanoRen.ShopModule.Dal.Goods.IPictures Dal
            {
                // Casts the base data object to the goods picture data interface.
                get { return (QuanoRen.ShopModule.Dal.Goods.IPictures)base.DalBase; }
            }
        }

        #endregion

        #region Tag

        /// <summary>
        /// GoodsTag记录操作类
        /// </summary>
        public class Tag : DbObjectBase, QuanoRen.ShopModule.Goods.ITag
        {
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="instanceID">模块实例编号</param>
            /// <param name="lang">语言编号</param>
            /// <param name="checkRight">是否检查权限</param>
            /// <param name="database">数据库连接名</param>
            public Tag(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

            /// <summary>
            /// 对象操作入口
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                // Tag links support Add, Delete and List only; any other operation throws.
                string op = context.Request.QueryString["Operation"];

                #region Add

                // A tag link joins one goods Guid and one tag Guid; both are copied
                // unconditionally for Add to parse.
                if (op == "Add")
                {
                    // 数据库字段数据
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();

                    // 商品ID
                    dictionary["P1896_5_79"] = context.Request.Form["GoodsID"];

                    // 标签ID
                    dictionary["P1896_5_80"] = context.Request.Form["TagID"];

                    // Returns the new link record's Guid.
                    result = Add(dictionary);
                }

                #endregion

                #region Delete

                else if (op == "Delete")
                {
                    string values = context.Request.QueryString["ID"];
                    // Delete takes either a '|' list of inner IDs or, when ID is absent, a GoodsID
                    // and TagID pair.
                    if (values != null)
                    {
                        // Each non-empty piece is deleted in turn; an exception stops the
                        // remaining ones.
                        string[] ids = values.Split('|');

                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(ids[i]))
                                Delete(Convert.ToInt32(ids[i]));
                        }
                    }
                    else
                    {
                        // Both Guids must be present and valid or the constructor throws before
                        // any delete.
                        Guid goodsID = new Guid(context.Request.QueryString["GoodsID"]);
                        Guid tagID = new Guid(context.Request.QueryString["TagID"]);
                        // Deletes the link identified by the pair rather than by inner ID.
                        Delete(goodsID, tagID);
                    }
                }

                #endregion

                #region List

                else if (op == "List")
                {
                    string value = null;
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

                #endregion

                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            /// <summary>
            /// 根据全局编号获取内部编号
            /// </summary>
            /// <param name="guid">全局编号</param>
            /// <returns>内部编号</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // No rights check on the ID translation.
                return Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据内部编号获取全局编号
            /// </summary>
            /// <param name="id">内部编号</param>
            /// <returns>全局编号</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                return Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// 获取记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <returns>记录的哈希表，Key为数据库字段名，Value为记录字段值</returns>
            public Dictionary<string, object> Get(object id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Get", guid);
                }

                #endregion

                return Dal.Get(id);
            }

            /// <summary>
            /// 添加一条记录
            /// </summary>
            /// <param name="item">字段值集合</param>
            /// <returns>返回添加的记录的编号，类型为 Guid</returns>
            public Guid Add(Dictionary<string, object> item)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    base.ValidateRight("Add", Guid.Empty);
                }

                #endregion

                #region 规范化数据

                // 全局编号
                if (!item.ContainsKey("P1896_5_77") || item["P1896_5_77"].ToString() == string.Empty)
                {
                    // A missing or empty global ID gets a new Guid; Guid text is parsed.
                    item["P1896_5_77"] = Guid.NewGuid();
                }
                else if (!(item["P1896_5_77"] is Guid))
                {
                    item["P1896_5_77"] = new Guid(item["P1896_5_77"].ToString());
                }

                // 商品ID
                if (!(item["P1896_5_79"] is Guid))
                {
                    // The goods key must be present; its text is parsed into a Guid.
                    item["P1896_5_79"] = new Guid(item["P1896_5_79"].ToString());
                }

                // 标签ID
                if (!(item["P1896_5_80"] is Guid))
                {
                    // The tag key must be present; its text is parsed into a Guid.
                    item["P1896_5_80"] = new Guid(item["P1896_5_80"].ToString());
                }

                #endregion

                Dal.Add(item);

                return (Guid)item["P1896_5_77"];
            }

            /// <summary>
            /// 不支持修改记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <param name="changes">字段值集合</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                // Links can only be added or deleted; a changed link is made by deleting and
                // adding.
                throw new NotSupportedException();
            }

            /// <summary>
            /// 删除一条记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            public void Delete(int id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Delete", guid);
                }

                #endregion

                Dal.Delete(id);
            }

            /// <summary>
            /// 删除一条记录
            /// </summary>
            /// <param name="goodsID">商品ID</param>
            /// <param name="tagID">标签ID</param>
            public void Delete(Guid goodsID, Guid tagID)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    // Pair deletes are checked against the empty Guid, since no single record Guid
                    // is looked up.
                    base.ValidateRight("Delete", Guid.Empty);
                }

                #endregion

                // The data layer finds and removes the link for this goods and tag pair.
                Dal.Delete(goodsID, tagID);
            }

            /// <summary>
            /// 获取记录列表
            /// </summary>
            /// <param name="page">页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <param name="sort">排序条件，不需要 order by 关键字，例如 Num Desc</param>
            /// <returns>记录列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    base.ValidateRight("List", Guid.Empty);
                }

                #endregion

                return Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 得到当前查询条件的记录总数
            /// </summary>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <returns>当前查询条件的记录总数</returns>
            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// 获取筛选后的记录列表
            /// </summary>
            /// <param name="page">页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="sort">排序条件，不需要order by关键字，例如Num Desc</param>
            /// <returns>记录列表</returns>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                // No rights check and no condition argument; the filtering is decided in the data
                // layer.
                return Dal.FilterList(page, pageSize, sort);
            }

            /// <summary>
            /// 获取筛选后的记录总数
            /// </summary>
            /// <returns>记录总数</returns>
            public int GetFilterRecordCount()
            {
                // No rights check; the count is supplied by the data layer.
                return Dal.GetFilterRecordCount();
            }

            /// <summary>
            /// 取当前类型实例
            /// </summary>
            private QuanoRen.ShopModule.Dal.Goods.ITag Dal
            {
                // Casts the base data object to the goods tag data interface.
                get { return (QuanoRen.ShopModule.Dal.Goods.ITag)base.DalBase; }
            }
        }

        #endregion

        #region Spec

        /// <summary>
        /// Handles the priced variants of a goods record: each record belongs to a goods Guid and
        /// holds its own number, stock, prices and '|' separated lists of spec and option IDs and
        /// names.
        /// </summary>
        public class Spec : DbObjectBase, QuanoRen.ShopModule.Goods.ISpec
        {
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="instanceID">模块实例编号</param>
            /// <param name="lang">语言编号</param>
            /// <param name="checkRight">是否检查权限</param>
            /// <param name="database">数据库连接名</param>
            public Spec(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

            /// <summary>
            /// 对象操作入口
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                string op = context.Request.QueryString["Operation"];

                #region Add

                // GoodsID and Number are copied unconditionally; the other fields only when
                // posted.
                if (op == "Add")
                {
                    // 数据库字段数据
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();

                    // One variable reused for each optional field.
                    string formValue = null;

                    // 商品ID
                    dictionary["P1896_24_101"] = context.Request.Form["GoodsID"];

                    // 编号
                    dictionary["P1896_24_100"] = context.Request.Form["Number"];

                    // 名称
                    formValue = context.Request.Form["Name"];
                    if (formValue != null)
                        dictionary["P1896_24_105" + base.Lang] = formValue;

                    // 库存量
                    formValue = context.Request.Form["Stock"];
                    if (formValue != null)
                        dictionary["P1896_24_102"] = formValue;

                    // 价格
                    formValue = context.Request.Form["Price"];
                    // Price, stock and promote price are passed as text; no conversion is done in
                    // this class.
                    if (formValue != null)
                        dictionary["P1896_24_103"] = formValue;

                    // 促销价
                    formValue = context.Request.Form["PromotePrice"];
                    if (formValue != null)
                        dictionary["P1896_24_104"] = formValue;

                    // 规格ID，以|分隔
                    formValue = context.Request.Form["SpecInnerIDs"];
                    // The ID and name lists are separate columns; the names are language-keyed and
                    // the ID lists are not.
                    if (formValue != null)
                        dictionary["P1896_24_106"] = formValue;

                    // 规格名称，以|分隔
                    formValue = context.Request.Form["SpecNames"];
                    if (formValue != null)
                        dictionary["P1896_24_107" + base.Lang] = formValue;

                    // 选项ID，以|分隔
                    formValue = context.Request.Form["ValueInnerIDs"];
                    if (formValue != null)
                        dictionary["P1896_24_108"] = formValue;

                    // 选项名称，以|分隔
                    formValue = context.Request.Form["ValueNames"];
                    if (formValue != null)
                        dictionary["P1896_24_109" + base.Lang] = formValue;

                    result = Add(dictionary);
                }

                #endregion

                #region Modify

                else if (op == "Modify")
                {
                    // 数据库ID
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                    // 数据库字段数据
                    Dictionary<string, object> changes = new Dictionary<string, object>();

                    string formValue = null;

                    // 编号
                    formValue = context.Request.Form["Number"];
                    // Every field is optional on modify; the goods link is not changed here.
                    if (formValue != null)
                        changes["P1896_24_100"] = formValue;

                    // 名称
                    formValue = context.Request.Form["Name"];
                    if (formValue != null)
                        changes["P1896_24_105" + base.Lang] = formValue;

                    // 库存量
                    formValue = context.Request.Form["Stock"];
                    if (formValue != null)
                        changes["P1896_24_102"] = formValue;

                    // 价格
                    formValue = context.Request.Form["Price"];
                    if (formValue != null)
                        changes["P1896_24_103"] = formValue;

                    // 促销价
                    formValue = context.Request.Form["PromotePrice"];
                    if (formValue != null)
                        changes["P1896_24_104"] = formValue;

                    // 规格ID，以|分隔
                    formValue = context.Request.Form["SpecInnerIDs"];
                    if (formValue != null)
                        changes["P1896_24_106"] = formValue;

                    // 规格名称，以|分隔
                    formValue = context.Request.Form["SpecNames"];
                    if (formValue != null)
                        changes["P1896_24_107" + base.Lang] = formValue;

                    // 选项ID，以|分隔
                    formValue = context.Request.Form["ValueInnerIDs"];
                    if (formValue != null)
                        changes["P1896_24_108"] = formValue;

                    // 选项名称，以|分隔
                    formValue = context.Request.Form["ValueNames"];
                    if (formValue != null)
                        changes["P1896_24_109" + base.Lang] = formValue;

                    // The ID comes from the query string and converts to 0 when missing.
                    Modify(id, changes);
                }

                #endregion

                #region Delete

                else if (op == "Delete")
                {
                    string values = context.Request.QueryString["ID"];

                    // Same '|' separated ID list as elsewhere; a missing ID makes Split throw.
                    string[] ids = values.Split('|');

                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(ids[i]))
                            Delete(Convert.ToInt32(ids[i]));
                    }
                }

                #endregion

                #region List

                else if (op == "List")
                {
                    string value = null;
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

                #endregion

                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            /// <summary>
            /// 根据全局编号获取内部编号
            /// </summary>
            /// <param name="guid">全局编号</param>
            /// <returns>内部编号</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                return Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据内部编号获取全局编号
            /// </summary>
            /// <param name="id">内部编号</param>
            /// <returns>全局编号</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                return Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// 获取记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <returns>记录的哈希表，Key为数据库字段名，Value为记录字段值</returns>
            public Dictionary<string, object> Get(object id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Get", guid);
                }

                #endregion

                return Dal.Get(id);
            }

            /// <summary>
            /// 添加一条记录
            /// </summary>
            /// <param name="item">字段值集合</param>
            /// <returns>返回添加的记录的编号，类型为 Guid</returns>
            public Guid Add(Dictionary<string, object> item)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    base.ValidateRight("Add", Guid.Empty);
                }

                #endregion

                #region 规范化数据

                // 全局编号
                if (!item.ContainsKey("P1896_24_98") || item["P1896_24_98"].ToString() == string.Empty)
                {
                    // A missing or empty global ID gets a new Guid; Guid text is parsed.
                    item["P1896_24_98"] = Guid.NewGuid();
                }
                else if (!(item["P1896_24_98"] is Guid))
                {
                    item["P1896_24_98"] = new Guid(item["P1896_24_98"].ToString());
                }

                // 商品ID
                if (!(item["P1896_24_101"] is Guid))
                {
                    // The goods key must be present; its text is parsed into a Guid.
                    item["P1896_24_101"] = new Guid(item["P1896_24_101"].ToString());
                }

                // 名称
                if (item.ContainsKey("P1896_24_105" + base.Lang))
                {
                    // Empty text columns become DBNull; the price and stock columns keep their
                    // posted text.
                    string name = (string)item["P1896_24_105" + base.Lang];
                    if (string.IsNullOrEmpty(name))
                        item["P1896_24_105" + base.Lang] = System.DBNull.Value;
                }

                // 规格ID，以|分隔
                if (item.ContainsKey("P1896_24_106"))
                {
                    // An empty spec ID list becomes DBNull, as do the other '|' lists below.
                    string specInnerIDs = (string)item["P1896_24_106"];
                    if (string.IsNullOrEmpty(specInnerIDs))
                        item["P1896_24_106"] = System.DBNull.Value;
                }

                // 规格名称，以|分隔
                if (item.ContainsKey("P1896_24_107" + base.Lang))
                {
                    string specNames = (string)item["P1896_24_107" + base.Lang];
                    if (string.IsNullOrEmpty(specNames))
                        item["P1896_24_107" + base.Lang] = System.DBNull.Value;
                }

                // 选项ID，以|分隔
                if (item.ContainsKey("P1896_24_108"))
                {
                    string valueInnerIDs = (string)item["P1896_24_108"];
                    if (string.IsNullOrEmpty(valueInnerIDs))
                        item["P1896_24_108"] = System.DBNull.Value;
                }

                // 选项名称，以|分隔
                if (item.ContainsKey("P1896_24_109" + base.Lang))
                {
                    string valueNames = (string)item["P1896_24_109" + base.Lang];
                    if (string.IsNullOrEmpty(valueNames))
                        item["P1896_24_109" + base.Lang] = System.DBNull.Value;
                }

                #endregion

                // The caller's dictionary is normalized in place before the insert.
                Dal.Add(item);

                return (Guid)item["P1896_24_98"];
            }

            /// <summary>
            /// 修改一条记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <param name="changes">字段值集合</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Modify", guid);
                }

                #endregion

                #region 规范化数据

                // 名称
                if (changes.ContainsKey("P1896_24_105" + base.Lang))
                {
                    // Same empty-to-DBNull rules as Add, only for keys present; Number is passed
                    // through as given.
                    string name = (string)changes["P1896_24_105" + base.Lang];
                    if (string.IsNullOrEmpty(name))
                        changes["P1896_24_105" + base.Lang] = System.DBNull.Value;
                }

                // 规格ID，以|分隔
                if (changes.ContainsKey("P1896_24_106"))
                {
                    string specInnerIDs = (string)changes["P1896_24_106"];
                    if (string.IsNullOrEmpty(specInnerIDs))
                        changes["P1896_24_106"] = System.DBNull.Value;
                }

                // 规格名称，以|分隔
                if (changes.ContainsKey("P1896_24_107" + base.Lang))
                {
                    string specNames = (string)changes["P1896_24_107" + base.Lang];
                    if (string.IsNullOrEmpty(specNames))
                        changes["P1896_24_107" + base.Lang] = System.DBNull.Value;
                }

                // 选项ID，以|分隔
                if (changes.ContainsKey("P1896_24_108"))
                {
                    string valueInnerIDs = (string)changes["P1896_24_108"];
                    if (string.IsNullOrEmpty(valueInnerIDs))
                        changes["P1896_24_108"] = System.DBNull.Value;
                }

                // 选项名称，以|分隔
                if (changes.ContainsKey("P1896_24_109" + base.Lang))
                {
                    string valueNames = (string)changes["P1896_24_109" + base.Lang];
                    if (string.IsNullOrEmpty(valueNames))
                        changes["P1896_24_109" + base.Lang] = System.DBNull.Value;
                }

                #endregion

                // Writes only the given keys.
                Dal.Modify(id, changes);
            }

            /// <summary>
            /// 删除一条记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            public void Delete(int id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Delete", guid);
                }

                #endregion

                // Removes the variant row after the rights check.
                Dal.Delete(id);
            }

            /// <summary>
            /// 获取记录列表
            /// </summary>
            /// <param name="page">页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <param name="sort">排序条件，不需要 order by 关键字，例如 Num Desc</param>
            /// <returns>记录列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    base.ValidateRight("List", Guid.Empty);
                }

                #endregion

                // Condition and sort go to the data layer unchanged.
                return Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 得到当前查询条件的记录总数
            /// </summary>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <returns>当前查询条件的记录总数</returns>
            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// 取当前类型实例
            /// </summary>
            private QuanoRen.ShopModule.Dal.Goods.ISpec Dal
            {
                // Casts the base data object to the goods spec data interface.
                get { return (QuanoRen.ShopModule.Dal.Goods.ISpec)base.DalBase; }
            }
        }

        #endregion

        #region Parameter

        /// <summary>
        /// Handles the parameter values attached to a goods record: each links a goods Guid and a
        /// parameter Guid and holds one language-keyed value.
        /// </summary>
        public class Parameter : DbObjectBase, IParameter
        {
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="instanceID">模块实例编号</param>
            /// <param name="lang">语言编号</param>
            /// <param name="checkRight">是否检查权限</param>
            /// <param name="database">数据库连接名</param>
            public Parameter(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

            /// <summary>
            /// 对象操作入口
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                string op = context.Request.QueryString["Operation"];

                #region Add

                // GoodsID and ParameterID are copied unconditionally because Add reads both
                // without a ContainsKey test.
                if (op == "Add")
                {
                    // 数据库字段数据
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();

                    string formValue = null;

                    // 商品ID
                    dictionary["P1896_33_94"] = context.Request.Form["GoodsID"];

                    // 参数ID
                    dictionary["P1896_33_95"] = context.Request.Form["ParameterID"];

                    // 值
                    formValue = context.Request.Form["Value"];
                    if (formValue != null)
                        dictionary["P1896_33_96" + base.Lang] = formValue;

                    // Returns the new parameter value's Guid.
                    result = Add(dictionary);
                }

                #endregion

                #region Modify

                else if (op == "Modify")
                {
                    // 数据库ID
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                    // 数据库字段数据
                    Dictionary<string, object> changes = new Dictionary<string, object>();

                    // Only the value can be changed; the goods and parameter links stay as
                    // created.
                    string formValue = null;

                    // 值
                    formValue = context.Request.Form["Value"];
                    if (formValue != null)
                        changes["P1896_33_96" + base.Lang] = formValue;

                    Modify(id, changes);
                }

                #endregion

                #region Set

                else if (op == "Set")
                {
                    // Both Guids must be posted as valid Guid text or the constructor throws.
                    Guid goodsID = new Guid(context.Request.Form["GoodsID"]);
                    Guid parameterID = new Guid(context.Request.Form["ParameterID"]);

                    string value = context.Request.Form["Value"];

                    // The value goes to the data layer as posted, without the DBNull conversion.
                    Set(goodsID, parameterID, value);
                }

                #endregion

                #region Delete

                else if (op == "Delete")
                {
                    string values = context.Request.QueryString["ID"];

                    // Same '|' separated ID list as elsewhere; a missing ID makes Split throw.
                    string[] ids = values.Split('|');

                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(ids[i]))
                            Delete(Convert.ToInt32(ids[i]));
                    }
                }

                #endregion

                #region List

                else if (op == "List")
                {
                    string value = null;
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

                #endregion

                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            /// <summary>
            /// 根据全局编号获取内部编号
            /// </summary>
            /// <param name="guid">全局编号</param>
            /// <returns>内部编号</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                return Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据内部编号获取全局编号
            /// </summary>
            /// <param name="id">内部编号</param>
            /// <returns>全局编号</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                return Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// 获取记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <returns>记录的哈希表，Key为数据库字段名，Value为记录字段值</returns>
            public Dictionary<string, object> Get(object id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Get", guid);
                }

                #endregion

                return Dal.Get(id);
            }

            /// <summary>
            /// 添加一条记录
            /// </summary>
            /// <param name="item">字段值集合</param>
            /// <returns>返回添加的记录的编号，类型为 Guid</returns>
            public Guid Add(Dictionary<string, object> item)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    base.ValidateRight("Add", Guid.Empty);
                }

                #endregion

                #region 规范化数据

                // 全局编号
                if (!item.ContainsKey("P1896_33_92") || item["P1896_33_92"].ToString() == string.Empty)
                {
                    // A missing or empty global ID gets a new Guid; Guid text is parsed.
                    item["P1896_33_92"] = Guid.NewGuid();
                }
                else if (!(item["P1896_33_92"] is Guid))
                {
                    item["P1896_33_92"] = new Guid(item["P1896_33_92"].ToString());
                }

                // 商品ID
                if (!(item["P1896_33_94"] is Guid))
                {
                    // The goods key must be present; its text is parsed into a Guid.
                    item["P1896_33_94"] = new Guid(item["P1896_33_94"].ToString());
                }

                // 参数ID
                if (!(item["P1896_33_95"] is Guid))
                {
                    // The parameter key must be present; its text is parsed into a Guid.
                    item["P1896_33_95"] = new Guid(item["P1896_33_95"].ToString());
                }

                // 值
                if (item.ContainsKey("P1896_33_96" + base.Lang))
                {
                    // Empty value text becomes DBNull under the current language's column key.
                    string value = (string)item["P1896_33_96" + base.Lang];
                    if (string.IsNullOrEmpty(value))
                        item["P1896_33_96" + base.Lang] = System.DBNull.Value;
                }

                #endregion

                Dal.Add(item);

                return (Guid)item["P1896_33_92"];
            }

            /// <summary>
            /// 修改一条记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <param name="changes">字段值集合</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Modify", guid);
                }

                #endregion

                #region 规范化数据

                // 值
                if (changes.ContainsKey("P1896_33_96" + base.Lang))
                {
                    // Same empty-to-DBNull rule as Add, only when the key is present.
                    string value = (string)changes["P1896_33_96" + base.Lang];
                    if (string.IsNullOrEmpty(value))
                        changes["P1896_33_96" + base.Lang] = System.DBNull.Value;
                }

                #endregion

                Dal.Modify(id, changes);
            }

            /// <summary>
            /// 设置记录
            /// </summary>
            /// <param name="goodsID">商品ID</param>
            /// <param name="parameterID">参数ID</param>
            /// <param name="value">值</param>
            public void Set(Guid goodsID, Guid parameterID, string value)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    // Checked against the empty Guid, since the target record may not exist yet.
                    base.ValidateRight("Set", Guid.Empty);
                }

                #endregion

                // The data layer handles the goods and parameter pair with the given value.
                Dal.Set(goodsID, parameterID, value);
            }

            /// <summary>
            /// 删除一条记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            public void Delete(int id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Delete", guid);
                }

                #endregion

                // Removes the parameter value row after the rights check.
                Dal.Delete(id);
            }

            /// <summary>
            /// 获取记录列表
            /// </summary>
            /// <param name="page">页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <param name="sort">排序条件，不需要 order by 关键字，例如 Num Desc</param>
            /// <returns>记录列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    base.ValidateRight("List", Guid.Empty);
                }

                #endregion

                // Condition and sort go to the data layer unchanged.
                return Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 得到当前查询条件的记录总数
            /// </summary>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <returns>当前查询条件的记录总数</returns>
            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// 取当前类型实例
            /// </summary>
            private QuanoRen.ShopModule.Dal.Goods.IParameter Dal
            {
                // Casts the base data object to the goods parameter data interface.
                get { return (QuanoRen.ShopModule.Dal.Goods.IParameter)base.DalBase; }
            }
        }

        #endregion

        #region RelatedGoods

        /// <summary>
        /// Handles links between two goods records: a main goods Guid, a related goods Guid and a
        /// flag for whether the link works both ways.
        /// </summary>
        public class RelatedGoods : DbObjectBase, IRelatedGoods
        {
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="instanceID">模块实例编号</param>
            /// <param name="lang">语言编号</param>
            /// <param name="checkRight">是否检查权限</param>
            /// <param name="database">数据库连接名</param>
            public RelatedGoods(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }

            /// <summary>
            /// 对象操作入口
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                string op = context.Request.QueryString["Operation"];

                #region Add

                // MainID, RelatedID and Both are copied unconditionally; Add parses the two IDs
                // but leaves Both as posted text.
                if (op == "Add")
                {
                    // 数据库字段数据
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();

                    // 主商品
                    dictionary["P1896_4_11"] = context.Request.Form["MainID"];

                    // 关联商品
                    dictionary["P1896_4_12"] = context.Request.Form["RelatedID"];

                    // 是否双向
                    dictionary["P1896_4_15"] = context.Request.Form["Both"];

                    // Returns the new link record's Guid.
                    result = Add(dictionary);
                }

                #endregion

                #region Modify

                else if (op == "Modify")
                {
                    // 数据库ID
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                    // 数据库字段数据
                    Dictionary<string, object> changes = new Dictionary<string, object>();

                    // 是否双向
                    changes["P1896_4_15"] = context.Request.Form["Both"];

                    // Only the both-ways flag can be changed, and it is always written from the
                    // form.
                    Modify(id, changes);
                }

                #endregion

                #region Set

                else if (op == "Set")
                {
                    // Both Guids must be posted as valid Guid text or the constructor throws.
                    Guid mainID = new Guid(context.Request.Form["MainID"]);
                    Guid relatedID = new Guid(context.Request.Form["RelatedID"]);

                    // Convert.ToBoolean accepts "true" or "false" in any case, turns a missing
                    // value into false, and throws on other text.
                    bool both = Convert.ToBoolean(context.Request.Form["Both"]);

                    // The data layer creates or updates the link for this pair with the given
                    // direction.
                    Set(mainID, relatedID, both);
                }

                #endregion

                #region Delete

                else if (op == "Delete")
                {
                    string values = context.Request.QueryString["ID"];
                    // Delete takes either a '|' list of inner IDs or, when ID is absent, a MainID
                    // and RelatedID pair.
                    if (values != null)
                    {
                        string[] ids = values.Split('|');

                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(ids[i]))
                                Delete(Convert.ToInt32(ids[i]));
                        }
                    }
                    else
                    {
                        // Both Guids must be present and valid for the pair delete.
                        Guid mainID = new Guid(context.Request.QueryString["MainID"]);
                        Guid relatedID = new Guid(context.Request.QueryString["RelatedID"]);
                        // Deletes the link identified by the pair rather than by inner ID.
                        Delete(mainID, relatedID);
                    }
                }

                #endregion

                #region List

                else if (op == "List")
                {
                    string value = null;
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

                #endregion

                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            /// <summary>
            /// 根据全局编号获取内部编号
            /// </summary>
            /// <param name="guid">全局编号</param>
            /// <returns>内部编号</returns>
            public int GetInnerIDFromGuid(Guid guid)
            {
                return Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据内部编号获取全局编号
            /// </summary>
            /// <param name="id">内部编号</param>
            /// <returns>全局编号</returns>
            public Guid GetGuidFromInnerID(object id)
            {
                return Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// 获取记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <returns>记录的哈希表，Key为数据库字段名，Value为记录字段值</returns>
            public Dictionary<string, object> Get(object id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Get", guid);
                }

                #endregion

                return Dal.Get(id);
            }

            /// <summary>
            /// 添加一条记录
            /// </summary>
            /// <param name="item">字段值集合</param>
            /// <returns>返回添加的记录的编号，类型为 Guid</returns>
            public Guid Add(Dictionary<string, object> item)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    base.ValidateRight("Add", Guid.Empty);
                }

                #endregion

                #region 规范化数据

                // 全局编号
                if (!item.ContainsKey("P1896_4_9") || item["P1896_4_9"].ToString() == string.Empty)
                {
                    item["P1896_4_9"] = Guid.NewGuid();
                }
                else if (!(item["P1896_4_9"] is Guid))
                {
                    // A missing or empty global ID gets a new Guid; Guid text is parsed.
                    item["P1896_4_9"] = new Guid(item["P1896_4_9"].ToString());
                }

                // 主商品
                if (!(item["P1896_4_11"] is Guid))
                {
                    // The main goods key must be present; its text is parsed into a Guid.
                    item["P1896_4_11"] = new Guid(item["P1896_4_11"].ToString());
                }

                // 关联商品
                if (!(item["P1896_4_12"] is Guid))
                {
                    // The related goods key must be present; its text is parsed into a Guid.
                    item["P1896_4_12"] = new Guid(item["P1896_4_12"].ToString());
                }

                #endregion

                // The both-ways flag is stored as given, with no conversion.
                Dal.Add(item);

                return (Guid)item["P1896_4_9"];
            }

            /// <summary>
            /// 修改一条记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            /// <param name="changes">字段值集合</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Modify", guid);
                }

                #endregion

                // Changes pass through without normalization.
                Dal.Modify(id, changes);
            }

            /// <summary>
            /// 设置相关商品
            /// </summary>
            /// <param name="mainID">主商品ID</param>
            /// <param name="relatedID">关联商品ID</param>
            /// <param name="both">是否双向关联</param>
            public void Set(Guid mainID, Guid relatedID, bool both)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    // Checked against the empty Guid, since the link may not exist yet.
                    base.ValidateRight("Set", Guid.Empty);
                }

                #endregion

                // Pass-through to the data layer with the parsed values.
                Dal.Set(mainID, relatedID, both);
            }

            /// <summary>
            /// 删除一条记录
            /// </summary>
            /// <param name="id">数据库ID</param>
            public void Delete(int id)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    base.ValidateRight("Delete", guid);
                }

                #endregion

                Dal.Delete(id);
            }

            /// <summary>
            /// 删除一条记录
            /// </summary>
            /// <param name="mainID">主商品ID</param>
            /// <param name="relatedID">关联商品ID</param>
            public void Delete(Guid mainID, Guid relatedID)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    // Pair deletes are checked against the empty Guid, since no single record Guid
                    // is looked up.
                    base.ValidateRight("Delete", Guid.Empty);
                }

                #endregion

                // The data layer removes the link for this main and related pair.
                Dal.Delete(mainID, relatedID);
            }

            /// <summary>
            /// 获取记录列表
            /// </summary>
            /// <param name="page">页码</param>
            /// <param name="pageSize">每页记录数</param>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <param name="sort">排序条件，不需要 order by 关键字，例如 Num Desc</param>
            /// <returns>记录列表</returns>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                #region 检查权限

                if (base.CheckRight)
                {
                    base.ValidateRight("List", Guid.Empty);
                }

                #endregion

                // Condition and sort go to the data layer unchanged.
                return Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// 得到当前查询条件的记录总数
            /// </summary>
            /// <param name="condition">查询条件，不需要写 where 关键字</param>
            /// <returns>当前查询条件的记录总数</returns>
            public int GetRecordCount(string condition)
            {
                // No rights check for counting.
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// 取当前类型实例
            /// </summary>
            private QuanoRen.ShopModule.Dal.Goods.IRelatedGoods Dal
            {
                // Casts the base data object to the related goods data interface.
                get { return (QuanoRen.ShopModule.Dal.Goods.IRelatedGoods)base.DalBase; }
            }
        }

        #endregion
    }
}
