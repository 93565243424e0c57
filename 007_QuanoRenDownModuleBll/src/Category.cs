/*
 * Turns HTTP requests into record operations on a category-style table. ExecuteService reads the
 * Operation query value, copies the submitted form fields into a dictionary keyed by storage
 * column names, and passes it to the public methods. Those methods check rights when CheckRight is
 * set, normalize values and call the Dal. After most writes, SmartUpdate reloads the record and
 * each parent up the P1894_2_89 chain, then hands their page settings to the base-class
 * SmartUpdate overload. Picture uploads run in two phases through NortefenUpload and
 * UploadPicture, and an old picture file is removed from disk only when IsUploadedFile places it
 * under the instance's download_category folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;

namespace QuanoRen.DownModule.Bll
{
    /// <summary>
    /// Most public write methods follow the same order: optional ValidateRight, value
    /// normalization, the Dal call, then SmartUpdate on the affected id. That order matters because
    /// SmartUpdate reads the stored record back.
    /// </summary>
    public class Category : DbObjectBase, ICategory
    {
        #region Constructors

        /// <summary>
        /// Passes all four arguments to DbObjectBase unchanged; this class declares no fields of
        /// its own.
        /// </summary>
        public Category(int instanceID, string lang, Boolean checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #endregion
        #region Service Method

        /// <summary>
        /// Dispatches on the Operation query value. Only Add, List and GetInnerIDFromGuid put a
        /// result in obj, so every other recognized operation returns null. An unrecognized or
        /// missing Operation throws with the text lang_header_param.
        /// </summary>
        public override Object ExecuteService(HttpContext context)
        {
            Object obj = null;
            String operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only form fields present in the request are copied, so an absent field leaves
                // its key out and Add applies its own defaults. A field sent empty is kept as an
                // empty string, which Add turns into DBNull for the keys it normalizes. Keys built
                // with this.Lang carry a language suffix: Lang "en" sends Name to "P1894_2_90en".
                Dictionary<string, Object> item = new Dictionary<string, object>();
                String value = null;
                value = context.Request.Form["ID"];
                if (value != null)
                    item["P1894_2_87"] = value;
                value = context.Request.Form["ParentID"];
                if (value != null)
                    item["P1894_2_89"] = value;
                value = context.Request.Form["Name"];
                if (value != null)
                    item["P1894_2_90" + this.Lang] = value;
                value = context.Request.Form["Style"];
                if (value != null)
                    item["P1894_2_201"] = value;
                value = context.Request.Form["Picture"];
                if (value != null)
                    item["P1894_2_91" + this.Lang] = value;
                value = context.Request.Form["MetaKeywords"];
                if (value != null)
                    item["P1894_2_92" + this.Lang] = value;
                value = context.Request.Form["MetaDescription"];
                if (value != null)
                    item["P1894_2_93" + this.Lang] = value;
                value = context.Request.Form["IsRecommended"];
                if (value != null)
                    item["P1894_2_99"] = value;
                value = context.Request.Form["IsHeld"];
                if (value != null)
                    item["P1894_2_100"] = value;
                value = context.Request.Form["IsDisplay"];
                if (value != null)
                    item["P1894_2_200"] = value;
                value = context.Request.Form["PageGenerate"];
                if (value != null)
                    item["P1894_2_195"] = value;
                value = context.Request.Form["PageTemplate"];
                if (value != null)
                    item["P1894_2_196"] = value;
                value = context.Request.Form["PageID"];
                if (value != null)
                    item["P1894_2_197"] = value;
                value = context.Request.Form["PageExtension"];
                if (value != null)
                    item["P1894_2_198"] = value;
                value = context.Request.Form["PageUrl"];
                if (value != null)
                    item["P1894_2_199"] = value;
                obj = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // The record to change comes from the query-string ID, while a form ID field is a
                // separate value that goes into P1894_2_87. Convert.ToInt32 on a missing query ID
                // yields 0 rather than throwing.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Because fields are added only when submitted, Modify receives only the columns
                // the client actually sent.
                Dictionary<String, Object> changes = new Dictionary<string, object>();
                String value = null;
                value = context.Request.Form["ID"];
                if (value != null)
                    changes["P1894_2_87"] = value;
                value = context.Request.Form["ParentID"];
                if (value != null)
                    changes["P1894_2_89"] = value;
                value = context.Request.Form["Name"];
                if (value != null)
                    changes["P1894_2_90" + this.Lang] = value;
                value = context.Request.Form["Style"];
                if (value != null)
                    changes["P1894_2_201"] = value;
                value = context.Request.Form["Picture"];
                if (value != null)
                    changes["P1894_2_91" + this.Lang] = value;
                value = context.Request.Form["MetaKeywords"];
                if (value != null)
                    changes["P1894_2_92" + this.Lang] = value;
                value = context.Request.Form["MetaDescription"];
                if (value != null)
                    changes["P1894_2_93" + this.Lang] = value;
                value = context.Request.Form["IsRecommended"];
                if (value != null)
                    changes["P1894_2_99"] = value;
                value = context.Request.Form["IsHeld"];
                if (value != null)
                    changes["P1894_2_100"] = value;
                value = context.Request.Form["IsDisplay"];
                if (value != null)
                    changes["P1894_2_200"] = value;
                value = context.Request.Form["PageGenerate"];
                if (value != null)
                    changes["P1894_2_195"] = value;
                value = context.Request.Form["PageTemplate"];
                if (value != null)
                    changes["P1894_2_196"] = value;
                value = context.Request.Form["PageID"];
                if (value != null)
                    changes["P1894_2_197"] = value;
                value = context.Request.Form["PageExtension"];
                if (value != null)
                    changes["P1894_2_198"] = value;
                value = context.Request.Form["PageUrl"];
                if (value != null)
                    changes["P1894_2_199"] = value;
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // Delete takes a single numeric id; unlike the flag operations below, it does not
                // accept a pipe-separated list.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.Delete(id);
            }
            else if (operation == "Display")
            {
                // ID holds one or more ids joined by '|', and empty segments are skipped. For
                // example, "3|7||9" splits into four parts and yields three Display calls, for 3,
                // 7 and 9. A missing ID leaves s null, so Split throws.
                String s = context.Request.QueryString["ID"];
                String[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                    if (! String.IsNullOrEmpty(ids[i]))
                        this.Display(Convert.ToInt32(ids[i]));
            }
            else if (operation == "UnDisplay")
            {
                // Uses the same pipe-separated parsing as Display. Each id is handled in its own
                // call, so an exception on one id leaves the earlier ids already changed.
                String s = context.Request.QueryString["ID"];
                String[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                    if (! String.IsNullOrEmpty(ids[i]))
                        this.UnDisplay(Convert.ToInt32(ids[i]));
            }
            else if (operation == "Recommend")
            {
                String s = context.Request.QueryString["ID"];
                String[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                    if (! String.IsNullOrEmpty(ids[i]))
                        this.Recommend(Convert.ToInt32(ids[i]));
            }
            else if (operation == "UnRecommend")
            {
                String s = context.Request.QueryString["ID"];
                String[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                    if (! String.IsNullOrEmpty(ids[i]))
                        this.UnRecommend(Convert.ToInt32(ids[i]));
            }
            else if (operation == "Hold")
            {
                String s = context.Request.QueryString["ID"];
                String[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                    if (! String.IsNullOrEmpty(ids[i]))
                        this.Hold(Convert.ToInt32(ids[i]));
            }
            else if (operation == "UnHold")
            {
                String s = context.Request.QueryString["ID"];
                String[] ids = s.Split('|');
                for (int i = 0; i < ids.Length; i++)
                    if (! String.IsNullOrEmpty(ids[i]))
                        this.UnHold(Convert.ToInt32(ids[i]));
            }
            else if (operation == "Move")
            {
                // From and To go to the Dal as integers; afterwards only the From record's
                // ancestor chain is refreshed.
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
                String value = null;
                // When Page or PageSize is absent, -1 is passed to the Dal as is. Condition and
                // Sort are forwarded unchanged and are null when absent.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                    page = Convert.ToInt32(value);
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                    pageSize = Convert.ToInt32(value);
                String condition = context.Request.QueryString["Condition"];
                String sort = context.Request.QueryString["Sort"];
                obj = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on a missing or malformed ID, so this operation
                // needs the text form of a Guid.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                obj = this.GetInnerIDFromGuid(guid);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return obj;
        }

        #endregion
        #region Attachment Method

        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // The operation is read from the current request because this override receives no
            // context parameter; only UploadPicture is accepted.
            String operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
                this.UploadPicture(fieldName, ref uploadFile, isLast);
            else
                throw new Exception("lang_header_param");
        }

        #endregion

        #region SmartUpdater Method

        /// <summary>
        /// Refreshes generated pages for a record and all its ancestors. Each loaded record's
        /// P1894_2_197, P1894_2_198, P1894_2_195 and P1894_2_196 values go to the base overload
        /// under "Category". For a record whose parent is a root, the base overload is called three
        /// times with values and then once with all nulls.
        /// </summary>
        private void SmartUpdate(Object id)
        {
            // Rights are switched off on the Dal before reading, so loading the record and its
            // ancestors does not go through the Dal's right checks.
            this.Dal.CheckRight = false;

            Dictionary<string, Object> item = this.Dal.Get(id);
            SmartUpdate("Category", item["P1894_2_197"], item["P1894_2_198"], item["P1894_2_195"], item["P1894_2_196"], false);
            // The walk continues while P1894_2_89 is not equal to Guid.Empty, and each loaded
            // parent becomes the next item.
            while (!Object.Equals(item["P1894_2_89"], Guid.Empty))
            {
                item = this.Dal.Get((Guid)item["P1894_2_89"]);
                SmartUpdate("Category", item["P1894_2_197"], item["P1894_2_198"], item["P1894_2_195"], item["P1894_2_196"], false);
            }
            SmartUpdate(null, null, null, null, null, null);
        }

        #endregion

        #region CRUD Method

        /// <summary>
        /// GetInnerIDFromGuid, GetGuidFromInnerID and GetRecordCount call the Dal without any
        /// ValidateRight check, unlike Get and List.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(Object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Right checks are made against the record's Guid, so the inner id is first resolved to a
        /// Guid before ValidateRight.
        /// </summary>
        public Dictionary<string, Object> Get(Object id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            return this.Dal.Get(id);
        }

        /// <summary>
        /// Normalizes the incoming dictionary in place and returns the Guid stored in P1894_2_87,
        /// either the supplied one or a new one. The string-valued keys below must hold strings or
        /// null, because the (String) casts throw for other types. Null or empty values become
        /// DBNull.Value.
        /// </summary>
        public Guid Add(Dictionary<String, Object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            // A supplied non-empty value is kept if it is already a Guid; otherwise it is parsed
            // from its text, which throws on malformed input. A missing or empty value gets
            // Guid.NewGuid().
            if (item.ContainsKey("P1894_2_87") && item["P1894_2_87"].ToString() != String.Empty)
            {
                if (!(item["P1894_2_87"] is Guid))
                    item["P1894_2_87"] = new Guid(item["P1894_2_87"].ToString());
            }
            else
            {
                item["P1894_2_87"] = Guid.NewGuid();
            }
            if (item.ContainsKey("P1894_2_201"))
            {
                String value;
                value = (String)item["P1894_2_201"];
                if (String.IsNullOrEmpty(value))
                {
                    item["P1894_2_201"] = DBNull.Value;
                }
            }
            // An empty parent, or the text of Guid.Empty, is stored as DBNull.Value, so the record
            // gets no parent. Any other text must parse as a Guid.
            if (item.ContainsKey("P1894_2_89"))
            {
                String s = item["P1894_2_89"].ToString();
                if (s == String.Empty || s == Guid.Empty.ToString())
                    item["P1894_2_89"] = DBNull.Value;
                else
                    item["P1894_2_89"] = new Guid(s);
            }
            // Only the current language's key is normalized, so values under other language
            // suffixes pass through unchanged.
            if (item.ContainsKey("P1894_2_92" + this.Lang))
            {
                String value;
                value = (String)item["P1894_2_92" + this.Lang];
                if (String.IsNullOrEmpty(value))
                {
                    item["P1894_2_92" + this.Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_2_93" + this.Lang))
            {
                String value;
                value = (String)item["P1894_2_93" + this.Lang];
                if (String.IsNullOrEmpty(value))
                {
                    item["P1894_2_93" + this.Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_2_195"))
            {
                String value;
                value = (String)item["P1894_2_195"];
                if (String.IsNullOrEmpty(value))
                {
                    item["P1894_2_195"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_2_196"))
            {
                String value;
                value = (String)item["P1894_2_196"];
                if (String.IsNullOrEmpty(value))
                {
                    item["P1894_2_196"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_2_197"))
            {
                String value;
                value = (String)item["P1894_2_197"];
                if (String.IsNullOrEmpty(value))
                {
                    item["P1894_2_197"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_2_198"))
            {
                String value;
                value = (String)item["P1894_2_198"];
                if (String.IsNullOrEmpty(value))
                {
                    item["P1894_2_198"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1894_2_199"))
            {
                String value;
                value = (String)item["P1894_2_199"];
                if (String.IsNullOrEmpty(value))
                {
                    item["P1894_2_199"] = DBNull.Value;
                }
            }
            // The record is written before SmartUpdate because SmartUpdate reads it back from the
            // Dal by its Guid. Pages are refreshed only when the item carries P1894_2_197, even if
            // that value was just turned into DBNull.
            this.Dal.Add(item);
            if (item.ContainsKey("P1894_2_197"))
                SmartUpdate(item["P1894_2_87"]);
            return (Guid)item["P1894_2_87"];
        }

        /// <summary>
        /// Applies the same normalization as Add, except that P1894_2_87 is never generated here;
        /// only a supplied value is converted to a Guid.
        /// </summary>
        public void Modify(int id, Dictionary<String, Object> changes)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            if (changes.ContainsKey("P1894_2_87") && !(changes["P1894_2_87"] is Guid))
                changes["P1894_2_87"] = new Guid(changes["P1894_2_87"].ToString());
            if (changes.ContainsKey("P1894_2_201"))
            {
                String value;
                value = (String)changes["P1894_2_201"];
                if (String.IsNullOrEmpty(value))
                {
                    changes["P1894_2_201"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_2_89"))
            {
                String s = changes["P1894_2_89"].ToString();
                if (s == String.Empty || s == Guid.Empty.ToString())
                    changes["P1894_2_89"] = DBNull.Value;
                else
                    changes["P1894_2_89"] = new Guid(s);
            }
            if (changes.ContainsKey("P1894_2_92" + this.Lang))
            {
                String value;
                value = (String)changes["P1894_2_92" + this.Lang];
                if (String.IsNullOrEmpty(value))
                {
                    changes["P1894_2_92" + this.Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_2_93" + this.Lang))
            {
                String value;
                value = (String)changes["P1894_2_93" + this.Lang];
                if (String.IsNullOrEmpty(value))
                {
                    changes["P1894_2_93" + this.Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_2_195"))
            {
                String value;
                value = (String)changes["P1894_2_195"];
                if (String.IsNullOrEmpty(value))
                {
                    changes["P1894_2_195"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_2_196"))
            {
                String value;
                value = (String)changes["P1894_2_196"];
                if (String.IsNullOrEmpty(value))
                {
                    changes["P1894_2_196"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_2_197"))
            {
                String value;
                value = (String)changes["P1894_2_197"];
                if (String.IsNullOrEmpty(value))
                {
                    changes["P1894_2_197"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_2_198"))
            {
                String value;
                value = (String)changes["P1894_2_198"];
                if (String.IsNullOrEmpty(value))
                {
                    changes["P1894_2_198"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1894_2_199"))
            {
                String value;
                value = (String)changes["P1894_2_199"];
                if (String.IsNullOrEmpty(value))
                {
                    changes["P1894_2_199"] = DBNull.Value;
                }
            }
            this.Dal.Modify(id, changes);
            // SmartUpdate runs after every Modify, whatever keys changed.
            SmartUpdate(id);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Get repeats the right check when CheckRight is set. A picture is deleted from disk
            // only when IsUploadedFile places it inside the upload folder and the file exists.
            Dictionary<string, object> item = Get(id);
            String picture = item["P1894_2_91"].ToString();
            if (IsUploadedFile(picture) && File.Exists(this.Manager.MapPath(picture)))
                File.Delete(this.Manager.MapPath(picture));
            // SmartUpdate runs before Dal.Delete so the record and its parent chain can still be
            // read to refresh their pages.
            SmartUpdate(id);
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Sets P1894_2_200 to true for one record and refreshes its chain; the P1894_2_200 key is
        /// the same one the IsDisplay form field fills. UnDisplay, Recommend, UnRecommend, Hold and
        /// UnHold follow the same pattern.
        /// </summary>
        public void Display(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Display", guid);
            }

            Dictionary<string, Object> changes = new Dictionary<string, object>();
            changes["P1894_2_200"] = true;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        public void UnDisplay(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnDisplay", guid);
            }

            Dictionary<string, Object> changes = new Dictionary<string, object>();
            changes["P1894_2_200"] = false;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// Recommend and UnRecommend toggle P1894_2_99, the key the IsRecommended form field fills
        /// in Add and Modify.
        /// </summary>
        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }

            Dictionary<string, Object> changes = new Dictionary<string, object>();
            changes["P1894_2_99"] = true;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }

            Dictionary<string, Object> changes = new Dictionary<string, object>();
            changes["P1894_2_99"] = false;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// Hold and UnHold toggle P1894_2_100, the key the IsHeld form field fills in Add and
        /// Modify.
        /// </summary>
        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }

            Dictionary<string, Object> changes = new Dictionary<string, object>();
            changes["P1894_2_100"] = true;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }

            Dictionary<string, Object> changes = new Dictionary<string, object>();
            changes["P1894_2_100"] = false;
            this.Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// Rights are checked against Guid.Empty rather than either record's Guid. After the Dal
        /// reorders, only the from record's chain is refreshed.
        /// </summary>
        public void Move(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }
            this.Dal.Move(from, to);
            SmartUpdate(from);
        }

        /// <summary>
        /// MoveRecommend and MoveHold differ from Move only in the Dal method they call.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }
            this.Dal.MoveRecommend(from, to);
            SmartUpdate(from);
        }

        public void MoveHold(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveHold", Guid.Empty);
            }
            this.Dal.MoveHold(from, to);
            SmartUpdate(from);
        }

        /// <summary>
        /// Checks rights with Guid.Empty and returns the Dal's DataTable unchanged, with the same
        /// -1 and null conventions ExecuteService passes in.
        /// </summary>
        public DataTable List(int page, int pageSize, String condition, String sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(String condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        #endregion
        #region Attachment CRUD Method

        /// <summary>
        /// Runs in two phases selected by isLast. With isLast false, it rewrites uploadFile to a
        /// path in the instance's download_category data folder, creating that folder if needed.
        /// With isLast true, it takes uploadFile as the stored path, removes the previous picture,
        /// optionally adds a watermark, saves the new path and refreshes pages.
        /// </summary>
        public void UploadPicture(String fieldName, ref String uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadPicture", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                String category_path = this.Manager.GetDataPath(this.InstanceID, this.Lang) + "download_category/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(category_path));
                // With UploadFileNameBySystem true, id 42 and uploadFile "photo.JPG", the name
                // becomes "42_" plus a 14-digit local timestamp plus ".JPG". Otherwise only the
                // client's file name is kept, with any directory part dropped. A missing flag
                // converts to false.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = category_path + String.Format("{0}_{1}{2}", id, DateTime.Now.ToString("yyyyMMddHHmmss"), Path.GetExtension(uploadFile));
                else
                    uploadFile = category_path + Path.GetFileName(uploadFile);
            }
            else
            {
                Dictionary<string, Object> item = this.Dal.Get(id);
                String picture = item["P1894_2_91"].ToString();
                // The old file is kept when its path matches the new one ignoring case, so
                // uploading a file under the same name does not delete the file just written.
                if (!picture.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && IsUploadedFile(picture) && File.Exists(this.Manager.MapPath(picture)))
                    File.Delete(this.Manager.MapPath(picture));
                // The watermark is applied to the mapped disk path, not to the site path stored in
                // the record.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                    this.Manager.AddWaterMark(this.Manager.MapPath(uploadFile), this.Lang);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                // The new site path is saved under the language-suffixed key, and SmartUpdate then
                // refreshes the record's chain.
                changes["P1894_2_91" + this.Lang] = uploadFile;
                this.Dal.Modify(id, changes);
                SmartUpdate(id);
            }
        }
        #endregion
        #region private

        /// <summary>
        /// 是否为栏目图片上传目录下的站内文件：只删除上传的文件
        /// </summary>
        private bool IsUploadedFile(String file)
        {
            // The root is normalized with GetFullPath and given exactly one trailing separator.
            // This stops a prefix test from matching a sibling folder such as download_category2,
            // and any ".." segments are resolved before comparing.
            String root = Path.GetFullPath(this.Manager.MapPath(this.Manager.GetDataPath(this.InstanceID, this.Lang) + "download_category/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Only site-rooted paths starting with "/" qualify, and the folder comparison ignores
            // case.
            return file.StartsWith("/") && Path.GetFullPath(this.Manager.MapPath(file)).StartsWith(root, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Exposes the base DalBase as the category Dal interface; the cast throws
        /// InvalidCastException if the base holds a different implementation.
        /// </summary>
        private QuanoRen.DownModule.Dal.ICategory Dal
        {
            get
            {
                return (QuanoRen.DownModule.Dal.ICategory)base.DalBase;
            }
        }

        #endregion
    }
}
