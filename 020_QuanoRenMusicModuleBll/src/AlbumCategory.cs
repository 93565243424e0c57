/*
 * Serves album category records over HTTP. ExecuteService reads the Operation query value, copies
 * the supplied form or query fields into a dictionary keyed by storage field names, and calls the
 * matching public method. Add and Modify turn empty strings into DBNull and ID or parent text into
 * Guid values before handing the dictionary to the data-access object behind Dal. The write
 * methods then call SmartUpdate, which passes the page fields of the record and of each ancestor
 * to the base SmartUpdate (Add does this only when a PageID value was given). Picture uploads come
 * through NortefenUpload in two phases, and old files are deleted only when IsInUploadFolder
 * places them inside the category's upload folder.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;

#endregion

namespace QuanoRen.MusicModule.Bll
{
    public class AlbumCategory : DbObjectBase, IAlbumCategory
    {
        #region 构造、析构函数
        public AlbumCategory(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }
        #endregion

        #region private IAlbumCategory Dal
        /// <summary>
        /// Casts the base class's data-access object to the album category interface on every
        /// access; an InvalidCastException follows if the base was built with another data-access
        /// type.
        /// </summary>
        private QuanoRen.MusicModule.Dal.IAlbumCategory Dal
        {
            get
            {
                return (QuanoRen.MusicModule.Dal.IAlbumCategory)this.DalBase;
            }
        }
        #endregion

        #region INortefenObject Members
        /// <summary>
        /// Dispatches on the Operation query value and returns what the chosen method produces: a
        /// Guid for Add, a DataTable for List, a boxed int for GetInnerIDFromGuid, and null for
        /// every other operation.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object retVal = null;
            // Matching is exact and case-sensitive, so "add" or a missing Operation falls through
            // to the final exception.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                // Each form field is copied only when it is present in the request, so absent
                // fields never reach the dictionary. For Modify this means only the supplied
                // fields are changed.
                string value = null;

                value = context.Request.Form["ID"];
                if (value != null)
                {
                    item["P1999_14_217"] = value;
                }

                value = context.Request.Form["Name"];
                if (value != null)
                {
                    // Name, Picture, MetaKeywords and MetaDescription are stored under keys with
                    // the current Lang appended, so each language keeps its own value; the other
                    // fields share one key across languages.
                    item["P1999_14_220" + Lang] = value;
                }

                value = context.Request.Form["Style"];
                if (value != null)
                {
                    item["P1999_14_413"] = value;
                }

                value = context.Request.Form["ParentID"];
                if (value != null)
                {
                    item["P1999_14_219"] = value;
                }

                value = context.Request.Form["Picture"];
                if (value != null)
                {
                    item["P1999_14_221" + Lang] = value;
                }

                value = context.Request.Form["MetaKeywords"];
                if (value != null)
                {
                    item["P1999_14_224" + Lang] = value;
                }

                value = context.Request.Form["MetaDescription"];
                if (value != null)
                {
                    item["P1999_14_225" + Lang] = value;
                }

                value = context.Request.Form["IsRecommended"];
                if (value != null)
                {
                    item["P1999_14_229"] = value;
                }

                value = context.Request.Form["IsHeld"];
                if (value != null)
                {
                    item["P1999_14_230"] = value;
                }

                value = context.Request.Form["IsDisplay"];
                if (value != null)
                {
                    item["P1999_14_412"] = value;
                }

                value = context.Request.Form["PageGenerate"];
                if (value != null)
                {
                    item["P1999_14_407"] = value;
                }

                value = context.Request.Form["PageTemplate"];
                if (value != null)
                {
                    item["P1999_14_408"] = value;
                }

                value = context.Request.Form["PageID"];
                if (value != null)
                {
                    item["P1999_14_409"] = value;
                }

                value = context.Request.Form["PageExtension"];
                if (value != null)
                {
                    item["P1999_14_410"] = value;
                }

                value = context.Request.Form["PageUrl"];
                if (value != null)
                {
                    item["P1999_14_411"] = value;
                }

                // Add may replace values in this dictionary (new Guid, DBNull) before it returns
                // the record's Guid.
                retVal = (object)this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 returns 0 when the ID query value is missing, so a request
                // without ID targets inner ID 0. A value that is not a number throws a
                // FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string value = null;

                value = context.Request.Form["ID"];
                if (value != null)
                {
                    changes["P1999_14_217"] = value;
                }

                value = context.Request.Form["Name"];
                if (value != null)
                {
                    changes["P1999_14_220" + Lang] = value;
                }

                value = context.Request.Form["Style"];
                if (value != null)
                {
                    changes["P1999_14_413"] = value;
                }

                value = context.Request.Form["ParentID"];
                if (value != null)
                {
                    changes["P1999_14_219"] = value;
                }

                value = context.Request.Form["Picture"];
                if (value != null)
                {
                    changes["P1999_14_221" + Lang] = value;
                }

                value = context.Request.Form["MetaKeywords"];
                if (value != null)
                {
                    changes["P1999_14_224" + Lang] = value;
                }

                value = context.Request.Form["MetaDescription"];
                if (value != null)
                {
                    changes["P1999_14_225" + Lang] = value;
                }

                value = context.Request.Form["IsRecommended"];
                if (value != null)
                {
                    changes["P1999_14_229"] = value;
                }

                value = context.Request.Form["IsHeld"];
                if (value != null)
                {
                    changes["P1999_14_230"] = value;
                }

                value = context.Request.Form["IsDisplay"];
                if (value != null)
                {
                    changes["P1999_14_412"] = value;
                }

                value = context.Request.Form["PageGenerate"];
                if (value != null)
                {
                    changes["P1999_14_407"] = value;
                }

                value = context.Request.Form["PageTemplate"];
                if (value != null)
                {
                    changes["P1999_14_408"] = value;
                }

                value = context.Request.Form["PageID"];
                if (value != null)
                {
                    changes["P1999_14_409"] = value;
                }

                value = context.Request.Form["PageExtension"];
                if (value != null)
                {
                    changes["P1999_14_410"] = value;
                }

                value = context.Request.Form["PageUrl"];
                if (value != null)
                {
                    changes["P1999_14_411"] = value;
                }

                // The form's ID field, when sent, is stored under the ID key as a change; the
                // record itself is chosen by the query string ID.
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.Delete(id);
            }
            else if (operation == "Display")
            {
                // The ID query value holds one or more inner IDs joined by '|'. For example,
                // "3|7|" splits into "3", "7" and "", so Display runs for 3 and 7 and the empty
                // trailing entry is skipped. A missing ID value makes Split throw a
                // NullReferenceException.
                string[] ids = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    // IDs are handled one at a time with no rollback. If one ID fails, the
                    // exception stops the loop and the IDs before it keep their new state.
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Display(Convert.ToInt32(ids[i]));
                    }
                }
            }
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
            }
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
            }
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
            }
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
            }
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
            }
            else if (operation == "Move")
            {
                // From and To are inner IDs; a missing value becomes 0 through Convert.ToInt32.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.Move(from, to);
            }
            else if (operation == "MoveRecommend")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveRecommend(from, to);
            }
            else if (operation == "MoveHold")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveHold(from, to);
            }
            else if (operation == "List")
            {
                string value = null;

                // -1 is the value List treats as "all records", so a request without Page or
                // PageSize returns everything.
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

                // Condition and Sort are passed to List exactly as received, or as null when
                // absent.
                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                retVal = (object)this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws when the ID value is null or not in a Guid format.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                retVal = this.GetInnerIDFromGuid(guid);
            }
            else
            {
                // Any operation not listed above raises an exception whose message is the
                // "lang_header_param" key.
                throw new Exception("lang_header_param");
            }

            return retVal;
        }

        /// <summary>
        /// Upload entry point. Only the UploadPicture operation is accepted; uploadFile is passed
        /// by reference so UploadPicture can rewrite the path the file is saved to.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
            {
                this.UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }
        #endregion

        #region 私有方法

        /// <summary>
        /// Refreshes pages for a record and all its ancestors. It loads the record, passes its
        /// PageID, PageExtension, PageGenerate and PageTemplate fields to the base SmartUpdate,
        /// then follows the parent key upward, doing the same for each parent. It ends with one
        /// call whose arguments are all null. The id can be an inner int ID or a Guid, because Add
        /// passes the new Guid.
        /// </summary>
        private void SmartUpdate(object id)
        {
            // The data layer's CheckRight flag is switched off before the lookups, and it stays
            // off after this method.
            this.Dal.CheckRight = false;
            var item = this.Dal.Get(id);

            base.SmartUpdate("AlbumCategory", item["P1999_14_409"], item["P1999_14_410"], item["P1999_14_407"],
                item["P1999_14_408"], false);

            // The walk stops only when a parent field holds exactly Guid.Empty. Every other value
            // is cast to Guid and loaded as the next record. For example, a category under a root
            // category makes two base calls before the closing call: one for the category and one
            // for the root.
            while (!object.Equals(item["P1999_14_219"], Guid.Empty))
            {
                item = this.Dal.Get((Guid)item["P1999_14_219"]);
                base.SmartUpdate("AlbumCategory", item["P1999_14_409"], item["P1999_14_410"], item["P1999_14_407"],
                    item["P1999_14_408"], false);
            }
            // The closing call with all-null arguments follows the per-record calls; whatever it
            // does is decided by the base SmartUpdate.
            base.SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// Returns true only when the file, after the manager maps it to a physical path, resolves
        /// inside this instance's album_category data folder. Delete and UploadPicture rely on it
        /// before removing any file.
        /// </summary>
        private bool IsInUploadFolder(string file)
        {
            // Path.GetFullPath collapses "." and ".." segments. Trimming and then re-adding one
            // separator gives the folder exactly one trailing separator, so a sibling folder such
            // as "album_category2" cannot pass the prefix test.
            string folder = Path.GetFullPath(this.Manager.MapPath(this.Manager.GetDataPath(InstanceID, Lang) + "album_category/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case. For example, "/data/album_category/5_a.jpg" maps under
            // the folder and returns true, while "/data/album_category/../x.jpg" resolves to the
            // parent folder and returns false.
            return Path.GetFullPath(this.Manager.MapPath(file)).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Select Method
        /// <summary>
        /// 获得Guid的元素数据库内部ID
        /// </summary>
        /// <param name="guid">元素Guid。</param>
        /// <returns>成功则返回数据库内部ID，如果不成功则返回-1。</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 获得数据库内部ID的元素Guid
        /// </summary>
        /// <param name="id">元素数据库内部ID。</param>
        /// <returns>成功则返回元素Guid，如果不成功则返回Guid.Empty。</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获得元素
        /// </summary>
        /// <param name="id">元素ID。</param>
        /// <returns>成功则返回元素的信息，如果不成功则返回null。</returns>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// </exception>
        public Dictionary<string, object> Get(object id)
        {

            // The right check needs a Guid, so the inner ID is first turned into the record's
            // Guid, and ValidateRight receives that Guid.
            if (base.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }
        #endregion

        #region Add Method
        /// <summary>
        /// 添加元素
        /// </summary>
        /// <param name="item">元素信息。</param>
        ///  <returns>成功则返回ID，如果不成功则返回Guid.Empty。</returns>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// lang_dup_key
        /// </exception>
        public Guid Add(Dictionary<string, object> item)

        {
            // Adding has no existing record, so rights are checked against Guid.Empty.
            if (base.CheckRight)
            {
                base.ValidateRight("Add", Guid.Empty);
            }

            // A missing ID key, or one whose value prints as an empty string, gets a freshly
            // generated Guid. A null value here would throw on ToString, so callers must leave the
            // key out rather than set it to null.
            if (!item.ContainsKey("P1999_14_217")
                || item["P1999_14_217"].ToString() == string.Empty)
            {
                item["P1999_14_217"] = Guid.NewGuid();
            }
            else if (!(item["P1999_14_217"] is Guid))
            {
                // Text IDs are parsed into a Guid, and a malformed string throws a
                // FormatException. Guid values pass through unchanged.
                item["P1999_14_217"] = new Guid(item["P1999_14_217"].ToString());
            }
            // The optional text fields that follow must hold strings or null, since they are cast
            // with (string). A null or empty value is stored as DBNull.Value, which lets the
            // column be cleared instead of set to "".
            if (item.ContainsKey("P1999_14_413"))
            {
                string value = (string)item["P1999_14_413"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1999_14_413"] = DBNull.Value;
                }
            }
            // The parent value is normalised by its text form. An empty string or the all-zero
            // Guid text both become DBNull.Value, meaning no parent. Any other text must parse as
            // a Guid or a FormatException is thrown.
            if (item.ContainsKey("P1999_14_219"))
            {
                string value = item["P1999_14_219"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    item["P1999_14_219"] = DBNull.Value;
                }
                else
                {
                    item["P1999_14_219"] = new Guid(value);
                }
            }
            // The Lang-suffixed meta keys are looked up under the current language, so values
            // stored under another language's suffix are left as they are.
            if (item.ContainsKey("P1999_14_224" + Lang))
            {
                string value = (string)item["P1999_14_224" + Lang];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1999_14_224" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1999_14_225" + Lang))
            {
                string value = (string)item["P1999_14_225" + Lang];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1999_14_225" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1999_14_407"))
            {
                string value = (string)item["P1999_14_407"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1999_14_407"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1999_14_408"))
            {
                string value = (string)item["P1999_14_408"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1999_14_408"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1999_14_409"))
            {
                string value = (string)item["P1999_14_409"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1999_14_409"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1999_14_410"))
            {
                string value = (string)item["P1999_14_410"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1999_14_410"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1999_14_411"))
            {
                string value = (string)item["P1999_14_411"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1999_14_411"] = DBNull.Value;
                }
            }

            // The dictionary is modified in place above, so the caller's dictionary also ends up
            // holding the generated Guid and the DBNull replacements.
            this.Dal.Add(item);


            // Pages are refreshed only when a PageID entry was supplied, even if its value became
            // DBNull. The new Guid is passed as the id, which SmartUpdate hands to Dal.Get.
            if (item.ContainsKey("P1999_14_409"))
            {
                this.SmartUpdate(item["P1999_14_217"]);
            }

            // The ID key always holds a Guid at this point, because of the normalisation above, so
            // the cast cannot fail.
            return (Guid)item["P1999_14_217"];
        }

        #endregion

        #region 固定方法

        #region Modif Method
        /// <summary>
        /// 修改元素
        /// </summary>
        /// <param name="id">元素ID。</param>
        /// <param name="changes">所有要修改的属性。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// lang_dup_key
        /// </exception>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // Rights are checked against the Guid of the record being changed, looked up from its
            // inner ID.
            if (base.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Modify", guid);
            }
            // Unlike Add, Modify never generates a Guid. An ID change is only parsed from text
            // when one was supplied.
            if (changes.ContainsKey("P1999_14_217") && !(changes["P1999_14_217"] is Guid))
            {
                changes["P1999_14_217"] = new Guid(changes["P1999_14_217"].ToString());
            }
            if (changes.ContainsKey("P1999_14_413"))
            {
                string value = (string)changes["P1999_14_413"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1999_14_413"] = DBNull.Value;
                }
            }
            // The parent key follows the same rule as in Add: empty or all-zero Guid text means no
            // parent (DBNull), and anything else must parse as a Guid.
            if (changes.ContainsKey("P1999_14_219"))
            {
                string value = changes["P1999_14_219"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    changes["P1999_14_219"] = DBNull.Value;
                }
                else
                {
                    changes["P1999_14_219"] = new Guid(value);
                }
            }
            if (changes.ContainsKey("P1999_14_224" + Lang))
            {
                string value = (string)changes["P1999_14_224" + Lang];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1999_14_224" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1999_14_225" + Lang))
            {
                string value = (string)changes["P1999_14_225" + Lang];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1999_14_225" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1999_14_407"))
            {
                string value = (string)changes["P1999_14_407"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1999_14_407"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1999_14_408"))
            {
                string value = (string)changes["P1999_14_408"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1999_14_408"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1999_14_409"))
            {
                string value = (string)changes["P1999_14_409"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1999_14_409"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1999_14_410"))
            {
                string value = (string)changes["P1999_14_410"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1999_14_410"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1999_14_411"))
            {
                string value = (string)changes["P1999_14_411"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1999_14_411"] = DBNull.Value;
                }
            }

            // Only the keys present in changes are passed on; fields not in the dictionary keep
            // their stored values.
            this.Dal.Modify(id, changes);

            // SmartUpdate runs after the write, so the pages are refreshed from the updated record
            // and its current parent chain.
            this.SmartUpdate(id);
        }
        #endregion

        #region Delete Method
        /// <summary>
        /// 删除元素
        /// </summary>
        /// <param name="id">元素ID。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// lang_cant_del
        /// </exception>
        public void Delete(int id)
        {
            // When CheckRight is on, rights are checked twice: here for Delete, and again for Get
            // inside this.Get.
            if (base.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Delete", guid);
            }

            Dictionary<string, object> item = this.Get(id);
            string picture = item["P1999_14_221"].ToString();
            // The picture file is removed only when its value is a rooted virtual path ("/..."),
            // resolves inside the upload folder, and exists on disk. External URLs and paths
            // elsewhere on the site are left alone.
            if (picture.StartsWith("/") && IsInUploadFolder(picture) && File.Exists(this.Manager.MapPath(picture)))
            {
                File.Delete(this.Manager.MapPath(picture));
            }


            // SmartUpdate reads the record and its parents through Dal.Get, so it has to run while
            // the row still exists, before Dal.Delete removes it.
            this.SmartUpdate(id);

            this.Dal.Delete(id);
        }
        #endregion

        #region Display Method
        /// <summary>
        /// 审核元素
        /// </summary>
        /// <param name="id">元素ID。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// </exception>
        public void Display(int id)
        {
            if (base.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Display", guid);
            }

            // Only the flag that the IsDisplay form field maps to is written. The other fields
            // stay untouched, and SmartUpdate then refreshes the record's pages.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_14_412"] = true;
            this.Dal.Modify(id, changes);

            this.SmartUpdate(id);
        }
        #endregion

        #region UnDisplay Method
        /// <summary>
        /// 取消审核元素
        /// </summary>
        /// <param name="id">元素ID。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// </exception>
        public void UnDisplay(int id)
        {
            if (base.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("UnDisplay", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_14_412"] = false;
            this.Dal.Modify(id, changes);

            this.SmartUpdate(id);
        }
        #endregion

        #region Recommend Method
        /// <summary>
        /// 推荐元素
        /// </summary>
        /// <param name="id">元素ID。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// </exception>
        public void Recommend(int id)
        {
            if (base.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Recommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Recommend and UnRecommend write true and false into the same key that the
            // IsRecommended form field maps to.
            changes["P1999_14_229"] = true;
            this.Dal.Modify(id, changes);

            this.SmartUpdate(id);
        }
        #endregion

        #region UnRecommend Method
        /// <summary>
        /// 取消推荐元素
        /// </summary>
        /// <param name="id">元素ID。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// </exception>
        public void UnRecommend(int id)
        {
            if (base.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("UnRecommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_14_229"] = false;
            this.Dal.Modify(id, changes);

            this.SmartUpdate(id);
        }
        #endregion

        #region Hold Method
        /// <summary>
        /// 置顶元素
        /// </summary>
        /// <param name="id">元素ID。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// </exception>
        public void Hold(int id)
        {
            if (base.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("Hold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Hold and UnHold write true and false into the same key that the IsHeld form field
            // maps to.
            changes["P1999_14_230"] = true;
            this.Dal.Modify(id, changes);

            this.SmartUpdate(id);
        }
        #endregion

        #region UnHold Method
        /// <summary>
        /// 取消置顶元素
        /// </summary>
        /// <param name="id">元素ID。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// </exception>
        public void UnHold(int id)
        {
            if (base.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                base.ValidateRight("UnHold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1999_14_230"] = false;
            this.Dal.Modify(id, changes);

            this.SmartUpdate(id);
        }
        #endregion

        #region Move Method
        /// <summary>
        /// 移动元素
        /// </summary>
        /// <param name="from">原始元素ID。</param>
        /// <param name="to">目标元素ID。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// </exception>
        public void Move(int from, int to)
        {
            // Reordering is checked with Guid.Empty rather than the moved record's Guid, so the
            // check is for the Move action itself and not for one record.
            if (base.CheckRight)
            {
                base.ValidateRight("Move", Guid.Empty);
            }

            this.Dal.Move(from, to);

            // Only the moved record's own chain is refreshed. The record at the target position is
            // not passed to SmartUpdate.
            this.SmartUpdate(from);
        }
        #endregion

        #region MoveRecommend Method
        /// <summary>
        /// 移动元素
        /// </summary>
        /// <param name="from">原始元素ID。</param>
        /// <param name="to">目标元素ID。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// </exception>
        public void MoveRecommend(int from, int to)
        {
            if (base.CheckRight)
            {
                base.ValidateRight("MoveRecommend", Guid.Empty);
            }

            // Same flow as Move, but the data layer reorders within the recommended ordering;
            // MoveHold below does the same for the held ordering.
            this.Dal.MoveRecommend(from, to);

            this.SmartUpdate(from);
        }
        #endregion

        #region MoveHold Method
        /// <summary>
        /// 移动元素
        /// </summary>
        /// <param name="from">原始元素ID。</param>
        /// <param name="to">目标元素ID。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// </exception>
        public void MoveHold(int from, int to)
        {
            if (base.CheckRight)
            {
                base.ValidateRight("MoveHold", Guid.Empty);
            }

            this.Dal.MoveHold(from, to);

            this.SmartUpdate(from);
        }
        #endregion

        #region List Method
        /// <summary>
        /// 获得元素列表。
        /// </summary>
        /// <param name="page">要显示的页码，如果为-1，则显示所有记录。</param>
        /// <param name="pageSize">每页条数，如果为-1，则显示所有记录。</param>
        /// <param name="condition">查询限定条件，不含WHERE关键字，如果为空或空串，则忽略该限定条件；属性代表数据表的字段名，比如某列属性Name，那么该限定条件可以是Name = 'lee'。如果希望使用收藏夹的查询条件，写法为 favorites = '收藏夹目录标识ID'，比如某收藏夹的标识符为~recommend，那么favorites = '~recommend'。</param>
        /// <param name="sort">排序方式，不含ORDER关键字，如果为空或空串，则对查询顺序不指定排序方式；属性代表数据表的字段名和一种排序方法(ASC或DESC)，比如根据某一列属性Name进行降序排序，那么该属性可以为Name DESC。如果多于一个属性，则属性之间通过","隔开，比如根据属性Name及Age均为升序排序，那么该属性为Name ASC，Age ASC。</param>
        /// <returns>成功则返回记录集，如果不成功则返回null。</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // Rights are checked for the List action as a whole (Guid.Empty) before the query goes
            // to the data layer.
            if (base.CheckRight)
            {
                base.ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }
        #endregion

        #region GetRecordCount Method
        /// <summary>
        /// 获得数据总数
        /// </summary>
        /// <param name="condition">查询限定条件，不含WHERE关键字，如果为空或空串，则忽略该限定条件；属性代表数据表的字段名，比如某列属性Name，那么该限定条件可以是Name = 'lee'。如果希望使用收藏夹的查询条件，写法为 favorites = '收藏夹目录标识ID'，比如某收藏夹的标识符为~recommend，那么favorites = '~recommend'。</param>
        /// <returns>成功则返回信息的总条数，如果不成功则返回-1。</returns>
        public int GetRecordCount(string condition)
        {
            // Goes straight to the data layer without a right check, unlike List.
            return this.Dal.GetRecordCount(condition);
        }
        #endregion

        #region UploadPicture Method
        /// <summary>
        /// 上传元素图片
        /// </summary>
        /// <param name="fieldName">上传域标识名称。</param>
        /// <param name="uploadFile">上传文件。</param>
        /// <param name="isLast">是否为最后一个被上传的文件。</param>
        /// <exception cref="Exception">
        /// lang_ilgh_obj_err
        /// </exception>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            // The ID query value is read and converted separately for the right check, so a
            // missing ID checks rights against the Guid of inner ID 0.
            if (base.CheckRight)
            {
                base.ValidateRight("UploadPicture", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            // A call with isLast false decides where the incoming file will be saved by rewriting
            // uploadFile as a virtual path inside the data folder. A call with isLast true treats
            // uploadFile as the stored file and updates the record.
            if (!isLast)
            {
                string uploadFolderVirtualPath = this.Manager.GetDataPath(InstanceID, Lang)
                    + "album_category/";

                this.Manager.MakeSureFolderExist(this.Manager.MapPath(uploadFolderVirtualPath));

                // Convert.ToBoolean returns false for a missing value, so the client's own file
                // name is kept unless UploadFileNameBySystem is explicitly true.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // The system name is the inner ID, an underscore, a 14-digit local timestamp
                    // (yyyyMMddHHmmss) and the original extension. For example, ID 12 and
                    // "photo.JPG" give "<data path>album_category/12_<timestamp>.JPG"; two uploads
                    // for one ID within the same second get the same name.
                    uploadFile = uploadFolderVirtualPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss")
                        + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Path.GetFileName keeps only the final name part of the client's path, so the
                    // file always lands directly in the album_category folder.
                    uploadFile = uploadFolderVirtualPath + Path.GetFileName(uploadFile);
                }
            }
            else
            {

                // The record is read through Dal, so the right check done at the top of this
                // method is the only one here.
                Dictionary<string, object> item = this.Dal.Get(id);
                string oldPic = item["P1999_14_221"].ToString();

                // The old picture is deleted only when it differs from the new path (ignoring
                // case), is a rooted virtual path inside the upload folder, and exists.
                // Re-uploading under the same name therefore keeps the file that was just written.
                if (!oldPic.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && oldPic.StartsWith("/")
                    && IsInUploadFolder(oldPic)
                    && File.Exists(this.Manager.MapPath(oldPic)))
                {
                    File.Delete(this.Manager.MapPath(oldPic));
                }

                // A watermark is applied to the saved file on disk only when AddWaterMark is
                // explicitly true; a missing flag converts to false.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    this.Manager.AddWaterMark(this.Manager.MapPath(uploadFile), Lang);
                }

                // The new path is stored under the current language's picture key, so other
                // languages keep their own picture values.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1999_14_221" + Lang] = uploadFile;
                this.Dal.Modify(id, changes);

                // SmartUpdate runs after the picture is saved, so the refreshed pages see the new
                // path.
                this.SmartUpdate(id);
            }
        }
        #endregion
        #endregion

    }
}
