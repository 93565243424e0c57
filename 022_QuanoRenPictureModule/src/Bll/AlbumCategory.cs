/*
 * Serves album category records over HTTP, acting as a rules layer between request parameters and
 * the module's data-access object. ExecuteService reads the "Operation" query value and maps form
 * fields into a dictionary of storage keys, some of which have the current Lang appended. It then
 * calls the matching public method. Each public method runs an optional ValidateRight check,
 * normalizes or builds the change dictionary, and calls Dal. Most methods then call SmartUpdate,
 * which walks from the record up its parent chain. Picture uploads arrive through NortefenUpload
 * in several calls; only the last call deletes the old file and stores the new path.
 */
using System;
using System.Collections.Generic;
using System.Web;
using QuanoRen.PictureModule.Dal;
using System.Data;
using System.IO;

namespace QuanoRen.PictureModule.Bll
{
	/// <summary>
	/// 相簿类型 业务逻辑。
	/// </summary>
    public class AlbumCategory : DbObjectBase, IAlbumCategory
	{
        //构造函数
        public AlbumCategory(int instanceID, string lang, bool checkRight, string database)
			:base(instanceID, lang, checkRight, database)
		{
		}

        //响应IObject操作调用
        public override object ExecuteService(HttpContext context)
        {
            // ret stays null for operations that return nothing, such as Modify, Delete, the flag
            // toggles and the Move variants.
            object ret = null;
            // The dispatch compares strings exactly, so "add" or "ADD" falls through to the final
            // else and throws.
            string strOperation = context.Request.QueryString["Operation"];
            if (strOperation == "Add")
            {
                // Only form fields that were actually posted become keys. A field that was not
                // sent has no entry at all, which is different from an entry holding an empty
                // string.
                Dictionary<string, object> dict = new Dictionary<string, object>();
                string str = null;
                str = context.Request.Form["ID"];
                if (str != null) dict["P2218_7_198"] = str;
                str = context.Request.Form["Name"];
                // Name, Picture, MetaKeywords and MetaDescription are keyed per language by
                // appending Lang. The same form post therefore writes different keys for different
                // Lang values.
                if (str != null) dict["P2218_7_201" + Lang] = str;
                str = context.Request.Form["Style"];
                if (str != null) dict["P2218_7_325"] = str;
                str = context.Request.Form["ParentID"];
                if (str != null) dict["P2218_7_200"] = str;
                str = context.Request.Form["Picture"];
                if (str != null) dict["P2218_7_202" + Lang] = str;
                str = context.Request.Form["MetaKeywords"];
                if (str != null) dict["P2218_7_205" + Lang] = str;
                str = context.Request.Form["MetaDescription"];
                if (str != null) dict["P2218_7_206" + Lang] = str;
                str = context.Request.Form["IsRecommended"];
                if (str != null) dict["P2218_7_210"] = str;
                str = context.Request.Form["IsHeld"];
                if (str != null) dict["P2218_7_211"] = str;
                str = context.Request.Form["IsDisplay"];
                if (str != null) dict["P2218_7_324"] = str;
                str = context.Request.Form["PageGenerate"];
                if (str != null) dict["P2218_7_319"] = str;
                str = context.Request.Form["PageTemplate"];
                if (str != null) dict["P2218_7_320"] = str;
                str = context.Request.Form["PageID"];
                if (str != null) dict["P2218_7_321"] = str;
                str = context.Request.Form["PageExtension"];
                if (str != null) dict["P2218_7_322"] = str;
                str = context.Request.Form["PageUrl"];
                if (str != null) dict["P2218_7_323"] = str;

                // Add returns the record's Guid, which becomes the service result.
                ret = Add(dict);
            }
            else if (strOperation == "Modify")
            {
                // The record to change is chosen by the query string ID, not the form.
                // Convert.ToInt32 turns a missing value into 0 and throws FormatException on
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> dict = new Dictionary<string, object>();
                string str = null;
                // The form ID, if posted, is kept as a change to the record's Guid key; Modify
                // parses it into a Guid.
                str = context.Request.Form["ID"];
                if (str != null) dict["P2218_7_198"] = str;
                str = context.Request.Form["Name"];
                if (str != null) dict["P2218_7_201" + Lang] = str;
                str = context.Request.Form["Style"];
                if (str != null) dict["P2218_7_325"] = str;
                str = context.Request.Form["ParentID"];
                if (str != null) dict["P2218_7_200"] = str;
                str = context.Request.Form["Picture"];
                if (str != null) dict["P2218_7_202" + Lang] = str;
                str = context.Request.Form["MetaKeywords"];
                if (str != null) dict["P2218_7_205" + Lang] = str;
                str = context.Request.Form["MetaDescription"];
                if (str != null) dict["P2218_7_206" + Lang] = str;
                str = context.Request.Form["IsRecommended"];
                if (str != null) dict["P2218_7_210"] = str;
                str = context.Request.Form["IsHeld"];
                if (str != null) dict["P2218_7_211"] = str;
                str = context.Request.Form["IsDisplay"];
                if (str != null) dict["P2218_7_324"] = str;
                str = context.Request.Form["PageGenerate"];
                if (str != null) dict["P2218_7_319"] = str;
                str = context.Request.Form["PageTemplate"];
                if (str != null) dict["P2218_7_320"] = str;
                str = context.Request.Form["PageID"];
                if (str != null) dict["P2218_7_321"] = str;
                str = context.Request.Form["PageExtension"];
                if (str != null) dict["P2218_7_322"] = str;
                str = context.Request.Form["PageUrl"];
                if (str != null) dict["P2218_7_323"] = str;

                // Because absent form fields were never added, Modify leaves those columns
                // untouched.
                Modify(id, dict);
            }
            else if (strOperation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (strOperation == "Display")
            {
                string str = context.Request.QueryString["ID"];
                // ID may list several records separated by '|'. For example, "3|5|" splits into
                // "3", "5" and "", and the empty piece is skipped below. A missing ID leaves str
                // null, so Split throws.
                string[] sArray = str.Split('|');
                for (int i = 0; i < sArray.Length; i++)
                {
                    // Each ID is processed in its own call, so an exception on a later ID does not
                    // undo earlier ones.
                    if (!string.IsNullOrEmpty(sArray[i]))
                        Display(Convert.ToInt32(sArray[i]));
                }
            }
            else if (strOperation == "UnDisplay")
            {
                string str = context.Request.QueryString["ID"];
                string[] sArray = str.Split('|');
                for (int i = 0; i < sArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(sArray[i]))
                        UnDisplay(Convert.ToInt32(sArray[i]));
                }
            }
            else if (strOperation == "Recommend")
            {
                string str = context.Request.QueryString["ID"];
                string[] sArray = str.Split('|');
                for (int i = 0; i < sArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(sArray[i]))
                        Recommend(Convert.ToInt32(sArray[i]));
                }
            }
            else if (strOperation == "UnRecommend")
            {
                string str = context.Request.QueryString["ID"];
                string[] sArray = str.Split('|');
                for (int i = 0; i < sArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(sArray[i]))
                        UnRecommend(Convert.ToInt32(sArray[i]));
                }
            }
            else if (strOperation == "Hold")
            {
                string str = context.Request.QueryString["ID"];
                string[] sArray = str.Split('|');
                for (int i = 0; i < sArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(sArray[i]))
                        Hold(Convert.ToInt32(sArray[i]));
                }
            }
            else if (strOperation == "UnHold")
            {
                string str = context.Request.QueryString["ID"];
                string[] sArray = str.Split('|');
                for (int i = 0; i < sArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(sArray[i]))
                        UnHold(Convert.ToInt32(sArray[i]));
                }
            }
            else if (strOperation == "Move")
            {
                // From and To are passed straight to the Dal move, and a missing value becomes 0
                // through Convert.ToInt32.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (strOperation == "MoveRecommend")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveRecommend(from, to);
            }
            else if (strOperation == "MoveHold")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveHold(from, to);
            }
            else if (strOperation == "List")
            {
                string str = null;
                // Page and PageSize stay -1 when the query omits them, and that value is handed on
                // to Dal.List as is.
                int page = -1;
                str = context.Request.QueryString["Page"];
                if (str != null) page = Convert.ToInt32(str);
                int pageSize = -1;
                str = context.Request.QueryString["PageSize"];
                if (str != null) pageSize = Convert.ToInt32(str);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                // Condition and Sort may be null here; they are forwarded without checks.
                ret = List(page, pageSize, condition, sort);
            }
            else if (strOperation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on a null or badly formatted ID, so no lookup
                // happens in that case.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                ret = GetInnerIDFromGuid(guid);
            }
            else
            {
                // Any Operation value not matched above ends here, with the same message
                // NortefenUpload uses.
                throw new Exception("lang_header_param");
            }

            return ret;
        }
        //响应上传文件
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            //首先分派处理图片
            string strOperation = HttpContext.Current.Request.QueryString["Operation"];
            // This handler accepts only the UploadPicture operation. Every upload call, including
            // each non-final chunk, goes through this check.
            if (strOperation == "UploadPicture")
            {
                UploadPicture(fieldName, ref uploadFile, isLast);
                return;
            }

            //最后都抛异常
            throw new Exception("lang_header_param");
        }

        //更新MetaData
        private void SmartUpdate(object id)
        {
            // Rights checks on the data layer are switched off before the reads below. The parent
            // records walked here are loaded without a per-record check.
            Dal.CheckRight = false;
            Dictionary<string, object> dict = Dal.Get(id);
            // The values under the keys 321, 322, 319 and 320 of the record itself are passed
            // first. Those are the keys filled from PageID, PageExtension, PageGenerate and
            // PageTemplate.
            SmartUpdate("AlbumCategory", dict["P2218_7_321"], dict["P2218_7_322"], dict["P2218_7_319"], dict["P2218_7_320"], false);
            //依次更新各级父栏目
            while (!object.Equals(dict["P2218_7_200"], Guid.Empty))
            {
                // The loop follows the parent key upward and repeats the same call for each
                // ancestor. It stops once a parent value equals Guid.Empty.
                dict = Dal.Get((Guid)dict["P2218_7_200"]);
                SmartUpdate("AlbumCategory", dict["P2218_7_321"], dict["P2218_7_322"], dict["P2218_7_319"], dict["P2218_7_320"], false);
            }
            // After the record and all its ancestors have been passed, a closing call with all
            // arguments null follows.
            SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// 根据External ID取得对象的内部编号
        /// </summary>
        /// <param name="guid">对象的External ID</param>
        /// <returns>对象的内部编号</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // This forwards directly to the data layer without a ValidateRight call.
            return Dal.GetInnerIDFromGuid(guid);
        }
        /// <summary>
        /// 根据内部编号取得对象的External ID
        /// </summary>
        /// <param name="id">对象的内部编号</param>
        /// <returns>对象的External ID</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }
        /// <summary>
        /// 根据编号获取一个相簿类型。
        /// </summary>
        /// <param name="id">要获取的相簿类型的ID。</param>
        /// <returns>包含相簿类型信息的字典。</returns>
        public Dictionary<string, object> Get(object id)
        {
            // ValidateRight takes a Guid, so the inner ID is first translated to the record's
            // external ID.
            if(CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }
        /// <summary>
        /// 添加一个相簿类型。
        /// </summary>
        /// <param name="item">包含要添加的相簿类型信息的字典。
        /// 应包含ID、Name、ParentID、Picture、MetaKeywords、MetaDescription、IsRecommended、IsHeld、IsDisplay、PageGenerate、PageTemplate、PageID、PageExtension、PageUrl；
        /// 也可包含Style。</param>
        /// <returns>此相簿类型的ID。</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            // Adding has no existing record yet, so the rights check uses Guid.Empty instead of a
            // record Guid.
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            // The ID rule has three cases. A missing key or empty text gets a fresh Guid. A Guid
            // value is kept as is. Any other value is parsed from its text, and text that is not a
            // Guid throws FormatException.
            if (!item.ContainsKey("P2218_7_198")
                || item["P2218_7_198"].ToString() == string.Empty)
            {
                item["P2218_7_198"] = Guid.NewGuid();
            }
            else if (!(item["P2218_7_198"] is Guid))
            {
                item["P2218_7_198"] = new Guid(item["P2218_7_198"].ToString());
            }
            // The string cast assumes text values, as ExecuteService supplies. An empty string is
            // stored as DBNull so the column ends up NULL rather than empty text.
            if (item.ContainsKey("P2218_7_325"))
            {
                string strTmp = (string)item["P2218_7_325"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    item["P2218_7_325"] = DBNull.Value;
                }
            }
            // ParentID is read through ToString, so both Guid and string inputs work. Empty text
            // or Guid.Empty's text form becomes DBNull, meaning no parent; anything else is parsed
            // and throws on bad text.
            if(item.ContainsKey("P2218_7_200"))
            {
                string strTmp = item["P2218_7_200"].ToString();
                if (strTmp == string.Empty
                    || strTmp == Guid.Empty.ToString())
                {
                    item["P2218_7_200"] = DBNull.Value;
                }
                else
                {
                    item["P2218_7_200"] = new Guid(strTmp);
                }
            }
            // The optional per-language and page fields below follow the same rule: an empty
            // string becomes DBNull and other text is kept.
            if (item.ContainsKey("P2218_7_205" + Lang))
            {
                string strTmp = (string)item["P2218_7_205" + Lang];
                if (string.IsNullOrEmpty(strTmp))
                {
                    item["P2218_7_205" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P2218_7_206" + Lang))
            {
                string strTmp = (string)item["P2218_7_206" + Lang];
                if (string.IsNullOrEmpty(strTmp))
                {
                    item["P2218_7_206" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P2218_7_319"))
            {
                string strTmp = (string)item["P2218_7_319"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    item["P2218_7_319"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P2218_7_320"))
            {
                string strTmp = (string)item["P2218_7_320"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    item["P2218_7_320"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P2218_7_321"))
            {
                string strTmp = (string)item["P2218_7_321"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    item["P2218_7_321"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P2218_7_322"))
            {
                string strTmp = (string)item["P2218_7_322"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    item["P2218_7_322"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P2218_7_323"))
            {
                string strTmp = (string)item["P2218_7_323"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    item["P2218_7_323"] = DBNull.Value;
                }
            }
            // The dictionary passed in is modified in place before this call, so the caller sees
            // the normalized values afterward.
            Dal.Add(item);
            
            // SmartUpdate runs only when the PageID key was supplied, even if that value became
            // DBNull above.
            if (item.ContainsKey("P2218_7_321"))
            {
                SmartUpdate(item["P2218_7_198"]);
            }

            // By this point the ID entry always holds a Guid, because every branch above either
            // kept a Guid or created one.
            return (Guid)item["P2218_7_198"];
        }
        /// <summary>
        /// 修改一个相簿类型。
        /// </summary>
        /// <param name="id">要修改的相簿类型的编号。</param>
        /// <param name="changes">包含要修改的相簿类型信息的字典。
        /// 可包含ID、Name、Style、ParentID、Picture、MetaKeywords、MetaDescription、IsRecommended、IsHeld、IsDisplay、PageGenerate、PageTemplate、PageID、PageExtension、PageUrl。
        /// 以上任何一项都可以不包含，若不包含则代表在该项上没有改动。</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            // Unlike Add, a missing ID key is left alone so the existing Guid is unchanged. A
            // present non-Guid value is parsed from its text.
            if (changes.ContainsKey("P2218_7_198")
                && !(changes["P2218_7_198"] is Guid))
            {
                changes["P2218_7_198"] = new Guid(changes["P2218_7_198"].ToString());
            }
            if (changes.ContainsKey("P2218_7_325"))
            {
                string strTmp = (string)changes["P2218_7_325"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    changes["P2218_7_325"] = DBNull.Value;
                }
            }
            // Parent handling matches Add: empty text or Guid.Empty's text clears the parent to
            // DBNull, and other text is parsed.
            if (changes.ContainsKey("P2218_7_200"))
            {
                string strTmp = changes["P2218_7_200"].ToString();
                if (strTmp == string.Empty
                    || strTmp == Guid.Empty.ToString())
                {
                    changes["P2218_7_200"] = DBNull.Value;
                }
                else
                {
                    changes["P2218_7_200"] = new Guid(strTmp);
                }
            }
            if (changes.ContainsKey("P2218_7_205" + Lang))
            {
                string strTmp = (string)changes["P2218_7_205" + Lang];
                if (string.IsNullOrEmpty(strTmp))
                {
                    changes["P2218_7_205" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P2218_7_206" + Lang))
            {
                string strTmp = (string)changes["P2218_7_206" + Lang];
                if (string.IsNullOrEmpty(strTmp))
                {
                    changes["P2218_7_206" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P2218_7_319"))
            {
                string strTmp = (string)changes["P2218_7_319"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    changes["P2218_7_319"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P2218_7_320"))
            {
                string strTmp = (string)changes["P2218_7_320"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    changes["P2218_7_320"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P2218_7_321"))
            {
                string strTmp = (string)changes["P2218_7_321"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    changes["P2218_7_321"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P2218_7_322"))
            {
                string strTmp = (string)changes["P2218_7_322"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    changes["P2218_7_322"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P2218_7_323"))
            {
                string strTmp = (string)changes["P2218_7_323"];
                if (string.IsNullOrEmpty(strTmp))
                {
                    changes["P2218_7_323"] = DBNull.Value;
                }
            }
            // Only keys present in changes are written, so an empty dictionary still reaches
            // Dal.Modify with nothing to set.
            Dal.Modify(id, changes);

            // SmartUpdate runs on every modify, regardless of which fields changed.
            SmartUpdate(id);
        }
        /// <summary>
        /// 删除一个相簿类型。
        /// </summary>
        /// <param name="id">要删除的相簿类型的编号。</param>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // This goes through the public Get, so with CheckRight set a "Get" rights check runs
            // in addition to the "Delete" check above.
            Dictionary<string, object> dict = Get(id);
            //删除自己的图片
            string pic = dict["P2218_7_202"].ToString();
            // The file is removed only when the path is site-rooted with "/", resolves inside the
            // category upload folder, and exists on disk. Any other picture value leaves the
            // filesystem untouched.
            if (pic.StartsWith("/") && IsInUploadFolder(pic) && File.Exists(Manager.MapPath(pic)))
                File.Delete(Manager.MapPath(pic));

            // SmartUpdate reads the row and its parents through Dal.Get, so it runs before the row
            // is deleted.
            SmartUpdate(id);
            Dal.Delete(id);
        }
        /// <summary>
        /// 显示。
        /// </summary>
        /// <param name="id">相簿类型的编号。</param>
        public void Display(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Display", guid);
            }
            // Each toggle writes a one-key change dictionary, so no other column is touched.
            // Display writes true to the key that ExecuteService fills from IsDisplay.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["P2218_7_324"] = true;
            Dal.Modify(id, dict);
            SmartUpdate(id);
        }
        /// <summary>
        /// 不显示。
        /// </summary>
        /// <param name="id">相簿类型的编号。</param>
        public void UnDisplay(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnDisplay", guid);
            }
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["P2218_7_324"] = false;
            Dal.Modify(id, dict);
            SmartUpdate(id);
        }
        /// <summary>
        /// 推荐。
        /// </summary>
        /// <param name="id">相簿类型的编号。</param>
        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }
            // The key set to true here is the one filled from IsRecommended; UnRecommend writes
            // false to the same key.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["P2218_7_210"] = true;
            Dal.Modify(id, dict);
            SmartUpdate(id);
        }
        /// <summary>
        /// 不推荐。
        /// </summary>
        /// <param name="id">相簿类型的编号。</param>
        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["P2218_7_210"] = false;
            Dal.Modify(id, dict);
            SmartUpdate(id);
        }
        /// <summary>
        /// 重点显示。
        /// </summary>
        /// <param name="id">相簿类型的编号。</param>
        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }
            // The key set to true here is the one filled from IsHeld; UnHold writes false to the
            // same key.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["P2218_7_211"] = true;
            Dal.Modify(id, dict);
            SmartUpdate(id);
        }
        /// <summary>
        /// 非重点显示。
        /// </summary>
        /// <param name="id">相簿类型的编号。</param>
        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["P2218_7_211"] = false;
            Dal.Modify(id, dict);
            SmartUpdate(id);
        }

        /// <summary>
        /// 排序。
        /// </summary>
        /// <param name="from">起始相簿类型的编号。</param>
        /// <param name="to">结束相簿类型的编号。</param>
        public void Move(int from, int to)
        {
            if (CheckRight)
            {
                // Reordering is checked against Guid.Empty rather than a record Guid, so the right
                // applies to the operation as a whole.
                ValidateRight("Move", Guid.Empty);
            }
            Dal.Move(from, to);
            // Only the record at from is passed to SmartUpdate, together with its ancestors; the
            // record at to is not. MoveRecommend and MoveHold follow the same pattern.
            SmartUpdate(from);
        }

        /// <summary>
        /// 设置推荐项排序。
        /// </summary>
        /// <param name="from">起始相簿类型的编号。</param>
        /// <param name="to">结束相簿类型的编号。</param>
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
        /// 设置重点显示排序。
        /// </summary>
        /// <param name="from">起始相簿类型的编号。</param>
        /// <param name="to">结束相簿类型的编号。</param>
        public void MoveHold(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveHold", Guid.Empty);
            }
            Dal.MoveHold(from, to);
            SmartUpdate(from);
        }

        ///<summary>
        /// 列出多个相簿类型。
        /// </summary>
        /// <param name="page">显示第几页，2表示第2页。</param>
        /// <param name="pageSize">每页几条记录。</param>
        /// <param name="condition">查询条件，条件间以&分割，参数与参数值之间以=分割，以|分割多个可选值。</param>
        /// <param name="sort">排序方式。</param>
        /// <returns>包含相簿类型列表的DataTable。</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // The query is checked as a whole with Guid.Empty, and individual rows returned are
            // not checked separately.
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }
        /// <summary>
        /// 根据查询条件返回记录条数。
        /// </summary>
        /// <param name="condition">查询条件。</param>
        /// <returns>返回的结果。</returns>
        public int GetRecordCount(string condition)
        {
            // The condition string is forwarded unchanged, in the same format List accepts.
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// 上传图片。
        /// </summary>
        /// <param name="fieldName">上传的文件域元素的名称。</param>
        /// <param name="uploadFile">对于uploadFile不为最后1个包含有完整路径的服务器端本地文件名，对于最后1个则应接收客户端原始的文件名之用。</param>
        /// <param name="isLast">是否是最后1个包含着上传的文件分片。</param>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // The rights check reads the query ID on every chunk, so it runs for each
                // non-final call as well as the last one.
                ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            // A missing ID becomes 0 through Convert.ToInt32, and that value is used both for file
            // naming and for the record update.
            int id = Convert.ToInt32(request.QueryString["ID"]);

            // Non-final calls only decide where the file is written, by rewriting the ref
            // uploadFile. Final calls receive the chosen path and update the record.
            if (!isLast)
            {
                // The target folder is the instance and language data path plus "album_category/",
                // the same folder IsInUploadFolder checks against.
                string path = Manager.GetDataPath(InstanceID, Lang) + "album_category/";
                Manager.MakeSureFolderExist(Manager.MapPath(path));

                //按要求修改路径
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // With system naming, the name is built from the ID and a second-resolution
                    // timestamp plus the client extension. For example, ID 12 and "a.jpg" give
                    // path + "12_" + a 14-digit stamp + ".jpg".
                    uploadFile = path + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Path.GetFileName drops any directory part of the client name, so
                    // "x/y/photo.png" becomes path + "photo.png".
                    uploadFile = path + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                //首先需要获取老图片信息
                Dictionary<string, object> dict = Dal.Get(id);
                // The old file is deleted only when its path differs from the new one, ignoring
                // case. This keeps a re-upload to the same name from deleting the file just
                // written; the same three path checks as Delete apply.
                string pic = dict["P2218_7_202"].ToString();
                //如果需要的话要删除老图片
                if (!pic.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    //尝试删除原有的文件
                    if (pic.StartsWith("/") && IsInUploadFolder(pic)
                        && File.Exists(Manager.MapPath(pic)))
                        File.Delete(Manager.MapPath(pic));
                }

                //按要求添加水印
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);

                //按要求更新数据库
                Dictionary<string, object> changes = new Dictionary<string, object>();
                // The stored picture path is the site-relative uploadFile, and it goes into the
                // Lang-suffixed key. A missing AddWaterMark value reads as false through
                // Convert.ToBoolean, so no watermark is added.
                changes["P2218_7_202" + Lang] = uploadFile;
                // This write bypasses Modify, so its string-to-DBNull normalization and rights
                // check do not run for this change.
                Dal.Modify(id, changes);
                SmartUpdate(id);
            }
        }

        /// <summary>
        /// 文件是否位于相簿类型图片的上传目录中。
        /// </summary>
        private bool IsInUploadFolder(string path)
        {
            // A trailing separator is forced onto the root. Without it, a sibling folder such as
            // "album_category_old" would also pass the prefix test.
            string root = Path.GetFullPath(Manager.MapPath(Manager.GetDataPath(InstanceID, Lang) + "album_category/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments before the comparison, so a path that climbs out
            // of the folder fails. The comparison ignores case.
            return Path.GetFullPath(Manager.MapPath(path)).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Casts the base class's shared data object to this module's album category interface. It
        /// throws InvalidCastException if the base holds a different type.
        /// </summary>
        private QuanoRen.PictureModule.Dal.IAlbumCategory Dal
        {
			get
			{
				return (QuanoRen.PictureModule.Dal.IAlbumCategory)base.DalBase;
			}
        }
	}
}
