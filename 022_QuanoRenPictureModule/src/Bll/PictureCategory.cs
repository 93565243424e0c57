/*
 * Serves picture-category records over HTTP and does the work behind each request. ExecuteService
 * reads the "Operation" query-string value, copies the submitted form or query fields into a
 * dictionary keyed by P2218_3_ column names (some with the current Lang appended), and dispatches
 * to the matching public method. Most of those methods run a ValidateRight check when CheckRight
 * is on, turn empty text into DBNull.Value and Guid text into Guid values, and write through the
 * Dal property. After writing, most call the private SmartUpdate, which walks from the changed
 * record up its P2218_3_127 parent chain, feeding each record's page fields to the base
 * SmartUpdate. Picture upload comes through NortefenUpload in two passes: a first pass picks the
 * target path under the instance's picture_category folder, and the last pass removes the replaced
 * file, optionally adds a watermark, and stores the new path.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;

namespace QuanoRen.PictureModule.Bll
{
    /// <summary>
    /// Business layer for picture categories; every data read and write goes through the Dal
    /// property, which is the inherited DalBase cast to the data-layer interface.
    /// </summary>
    public class PictureCategory : DbObjectBase, IPictureCategory
    {
        public PictureCategory(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// The value returned depends on the operation: a Guid for Add, a DataTable for List, an
        /// int for GetInnerIDFromGuid and null for all others. A missing or unknown Operation ends
        /// in the final else and throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only form fields that were actually posted get a key, so Add can tell a field
                // that was not sent apart from one sent empty. For example, a missing ID means Add
                // generates a new Guid, while an empty Style becomes DBNull.Value.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string p;
                p = context.Request.Form["ID"];
                if (p != null)
                {
                    item["P2218_3_125"] = p;
                }
                p = context.Request.Form["Name"];
                if (p != null)
                {
                    // Name, Picture, MetaKeywords and MetaDescription are stored per language:
                    // with Lang "en", Name goes under "P2218_3_128en". The other fields use the
                    // bare key.
                    item["P2218_3_128" + this.Lang] = p;
                }
                p = context.Request.Form["Style"];
                if (p != null)
                {
                    item["P2218_3_318"] = p;
                }
                p = context.Request.Form["ParentID"];
                if (p != null)
                {
                    item["P2218_3_127"] = p;
                }
                p = context.Request.Form["Picture"];
                if (p != null)
                {
                    item["P2218_3_129" + this.Lang] = p;
                }
                p = context.Request.Form["MetaKeywords"];
                if (p != null)
                {
                    item["P2218_3_132" + this.Lang] = p;
                }
                p = context.Request.Form["MetaDescription"];
                if (p != null)
                {
                    item["P2218_3_133" + this.Lang] = p;
                }
                p = context.Request.Form["IsRecommended"];
                if (p != null)
                {
                    item["P2218_3_137"] = p;
                }
                p = context.Request.Form["IsHeld"];
                if (p != null)
                {
                    item["P2218_3_138"] = p;
                }
                p = context.Request.Form["IsDisplay"];
                if (p != null)
                {
                    item["P2218_3_317"] = p;
                }
                p = context.Request.Form["PageGenerate"];
                if (p != null)
                {
                    item["P2218_3_312"] = p;
                }
                p = context.Request.Form["PageTemplate"];
                if (p != null)
                {
                    item["P2218_3_313"] = p;
                }
                p = context.Request.Form["PageID"];
                if (p != null)
                {
                    item["P2218_3_314"] = p;
                }
                p = context.Request.Form["PageExtension"];
                if (p != null)
                {
                    item["P2218_3_315"] = p;
                }
                p = context.Request.Form["PageUrl"];
                if (p != null)
                {
                    item["P2218_3_316"] = p;
                }
                // Add returns the record's Guid, either the posted one or a newly generated one,
                // and that Guid is the response value.
                returnValue = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // The record to change is named by the query-string ID as an inner int. A form
                // field called ID, if posted, is instead a new value for P2218_3_125.
                // Convert.ToInt32 turns a missing query value into 0 and throws FormatException on
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string p;
                p = context.Request.Form["ID"];
                if (p != null)
                {
                    changes["P2218_3_125"] = p;
                }
                p = context.Request.Form["Name"];
                if (p != null)
                {
                    changes["P2218_3_128" + this.Lang] = p;
                }
                p = context.Request.Form["Style"];
                if (p != null)
                {
                    changes["P2218_3_318"] = p;
                }
                p = context.Request.Form["ParentID"];
                if (p != null)
                {
                    changes["P2218_3_127"] = p;
                }
                p = context.Request.Form["Picture"];
                if (p != null)
                {
                    changes["P2218_3_129" + this.Lang] = p;
                }
                p = context.Request.Form["MetaKeywords"];
                if (p != null)
                {
                    changes["P2218_3_132" + this.Lang] = p;
                }
                p = context.Request.Form["MetaDescription"];
                if (p != null)
                {
                    changes["P2218_3_133" + this.Lang] = p;
                }
                p = context.Request.Form["IsRecommended"];
                if (p != null)
                {
                    changes["P2218_3_137"] = p;
                }
                p = context.Request.Form["IsHeld"];
                if (p != null)
                {
                    changes["P2218_3_138"] = p;
                }
                p = context.Request.Form["IsDisplay"];
                if (p != null)
                {
                    changes["P2218_3_317"] = p;
                }
                p = context.Request.Form["PageGenerate"];
                if (p != null)
                {
                    changes["P2218_3_312"] = p;
                }
                p = context.Request.Form["PageTemplate"];
                if (p != null)
                {
                    changes["P2218_3_313"] = p;
                }
                p = context.Request.Form["PageID"];
                if (p != null)
                {
                    changes["P2218_3_314"] = p;
                }
                p = context.Request.Form["PageExtension"];
                if (p != null)
                {
                    changes["P2218_3_315"] = p;
                }
                p = context.Request.Form["PageUrl"];
                if (p != null)
                {
                    changes["P2218_3_316"] = p;
                }
                // Modify returns nothing, so returnValue stays null for this operation.
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.Delete(id);
            }
            else if (operation == "Display")
            {
                // ID holds several inner ids joined by '|'. Empty pieces are skipped, so "3|7|"
                // acts on 3 and 7. Without an ID parameter, ids is null and Split throws.
                string ids = context.Request.QueryString["ID"];
                string[] idlist = ids.Split('|');
                for (int i = 0; i < idlist.Length; i++)
                {
                    if (!String.IsNullOrEmpty(idlist[i]))
                    {
                        // Each id runs its own rights check, write and SmartUpdate. If one id
                        // fails, the loop stops, and the ids before it stay changed.
                        this.Display(Convert.ToInt32(idlist[i]));
                    }
                }
            }
            else if (operation == "UnDisplay")
            {
                string ids = context.Request.QueryString["ID"];
                string[] idlist = ids.Split('|');
                for (int i = 0; i < idlist.Length; i++)
                {
                    if (!String.IsNullOrEmpty(idlist[i]))
                    {
                        this.UnDisplay(Convert.ToInt32(idlist[i]));
                    }
                }
            }
            else if (operation == "Recommend")
            {
                string ids = context.Request.QueryString["ID"];
                string[] idlist = ids.Split('|');
                for (int i = 0; i < idlist.Length; i++)
                {
                    if (!String.IsNullOrEmpty(idlist[i]))
                    {
                        this.Recommend(Convert.ToInt32(idlist[i]));
                    }
                }
            }
            else if (operation == "UnRecommend")
            {
                string ids = context.Request.QueryString["ID"];
                string[] idlist = ids.Split('|');
                for (int i = 0; i < idlist.Length; i++)
                {
                    if (!String.IsNullOrEmpty(idlist[i]))
                    {
                        this.UnRecommend(Convert.ToInt32(idlist[i]));
                    }
                }
            }
            else if (operation == "Hold")
            {
                string ids = context.Request.QueryString["ID"];
                string[] idlist = ids.Split('|');
                for (int i = 0; i < idlist.Length; i++)
                {
                    if (!String.IsNullOrEmpty(idlist[i]))
                    {
                        this.Hold(Convert.ToInt32(idlist[i]));
                    }
                }
            }
            else if (operation == "UnHold")
            {
                string ids = context.Request.QueryString["ID"];
                string[] idlist = ids.Split('|');
                for (int i = 0; i < idlist.Length; i++)
                {
                    if (!String.IsNullOrEmpty(idlist[i]))
                    {
                        this.UnHold(Convert.ToInt32(idlist[i]));
                    }
                }
            }
            else if (operation == "Move")
            {
                // From and To are passed unchanged to the Dal's Move. Missing values convert to 0.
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
                string temp = null;
                // Page and PageSize default to -1 when absent and reach Dal.List unchanged.
                // Condition and Sort may be null.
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
                returnValue = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on a missing ID or on text that is not in a Guid
                // format.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                returnValue = this.GetInnerIDFromGuid(guid);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return returnValue;
        }

        /// <summary>
        /// Receives each upload pass from the base class. The only Operation accepted is
        /// "UploadPicture"; any other value throws the same exception as ExecuteService.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
            {
                this.UploadPicture(fieldName, ref uploadFile, isLast);
                return;
            }
            throw new Exception("lang_header_param");
        }

        /// <summary>
        /// Refreshes the pages tied to a record and to every ancestor. It reads P2218_3_314,
        /// P2218_3_315, P2218_3_312 and P2218_3_313 and passes them to the base SmartUpdate.
        /// Dal.CheckRight is switched off first, so these internal reads do not require rights on
        /// the parent records. For example, for category C whose parent B has Guid.Empty as its
        /// P2218_3_127, the base SmartUpdate runs for C, then for B, then once with all nulls.
        /// </summary>
        private void SmartUpdate(object id)
        {
            this.Dal.CheckRight = false;
            Dictionary<string, object> entity = this.Dal.Get(id);
            base.SmartUpdate("PictureCategory", entity["P2218_3_314"], entity["P2218_3_315"], entity["P2218_3_312"], entity["P2218_3_313"], false);
            // object.Equals compares the boxed Guid by value. The walk stops at the first record
            // whose parent field equals Guid.Empty.
            while (!object.Equals(entity["P2218_3_127"], Guid.Empty))
            {
                entity = this.Dal.Get((Guid)entity["P2218_3_127"]);
                base.SmartUpdate("PictureCategory", entity["P2218_3_314"], entity["P2218_3_315"], entity["P2218_3_312"], entity["P2218_3_313"], false);
            }

            // This final all-null call is made once, after the whole chain has been passed.
            base.SmartUpdate(null, null, null, null, null, null);
        }

        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// When CheckRight is on, the Guid that GetGuidFromInnerID returns for the id is what
        /// ValidateRight receives as the owner of the record.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            //id可以是InnerID和Guid
            if (this.CheckRight)
            {
                Guid createdBy;
                createdBy = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", createdBy);
            }
            return this.Dal.Get(id);
        }

        #region IPictureCategory Members

        /// <summary>
        /// No record exists yet, so the rights check passes Guid.Empty instead of an owner.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }
            // Makes sure P2218_3_125 holds a real Guid before the insert: a missing key or empty
            // text gets a new Guid, and other text is parsed. The cast in the return statement
            // depends on this, and Guid parsing throws on malformed text.
            if (!item.ContainsKey("P2218_3_125") || item["P2218_3_125"].ToString() == String.Empty)
            {
                item["P2218_3_125"] = Guid.NewGuid();
            }
            else if (!(item["P2218_3_125"] is Guid))
            {
                item["P2218_3_125"] = new Guid(item["P2218_3_125"].ToString());
            }

            if (item.ContainsKey("P2218_3_318"))
            {
                // These keys are cast to string, so a caller must put strings or null under them.
                // Any other type throws InvalidCastException, and null or "" is stored as
                // DBNull.Value.
                string temp = (string)item["P2218_3_318"];
                if (String.IsNullOrEmpty(temp))
                {
                    item["P2218_3_318"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_3_127"))
            {
                // The parent is read through ToString, so a Guid or a string both work. Empty text
                // or the text of Guid.Empty is stored as DBNull.Value, and anything else is parsed
                // into a Guid.
                string temp = item["P2218_3_127"].ToString();
                if (temp == String.Empty || temp == Guid.Empty.ToString())
                {
                    item["P2218_3_127"] = DBNull.Value;
                }
                else
                {
                    item["P2218_3_127"] = new Guid(temp);
                }
            }

            if (item.ContainsKey("P2218_3_132" + this.Lang))
            {
                string temp = (string)item["P2218_3_132" + this.Lang];
                if (String.IsNullOrEmpty(temp))
                {
                    item["P2218_3_132" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_3_133" + this.Lang))
            {
                string temp = (string)item["P2218_3_133" + this.Lang];
                if (String.IsNullOrEmpty(temp))
                {
                    item["P2218_3_133" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_3_312"))
            {
                string temp = (string)item["P2218_3_312"];
                if (String.IsNullOrEmpty(temp))
                {
                    item["P2218_3_312"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_3_313"))
            {
                string temp = (string)item["P2218_3_313"];
                if (String.IsNullOrEmpty(temp))
                {
                    item["P2218_3_313"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_3_314"))
            {
                string temp = (string)item["P2218_3_314"];
                if (String.IsNullOrEmpty(temp))
                {
                    item["P2218_3_314"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_3_315"))
            {
                string temp = (string)item["P2218_3_315"];
                if (String.IsNullOrEmpty(temp))
                {
                    item["P2218_3_315"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2218_3_316"))
            {
                string temp = (string)item["P2218_3_316"];
                if (String.IsNullOrEmpty(temp))
                {
                    item["P2218_3_316"] = DBNull.Value;
                }
            }

            // Dal.Add receives the dictionary after all the normalising above, so the Guid key is
            // always set by this point.
            this.Dal.Add(item);

            // Pages are refreshed after an insert only when P2218_3_314 was supplied. SmartUpdate
            // gets the Guid here, not an inner id.
            if (item.ContainsKey("P2218_3_314"))
            {
                this.SmartUpdate(item["P2218_3_125"]);
            }

            return (Guid)item["P2218_3_125"];
        }

        /// <summary>
        /// Uses the same value rules as Add, with two differences: no Guid is generated for
        /// P2218_3_125 (it is only converted if given), and SmartUpdate always runs after the
        /// write.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid createdBy;
                createdBy = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", createdBy);
            }
            // A P2218_3_125 value that is not already a Guid is parsed from its text and throws if
            // the text is malformed.
            if (changes.ContainsKey("P2218_3_125") && !(changes["P2218_3_125"] is Guid))
            {
                changes["P2218_3_125"] = new Guid(changes["P2218_3_125"].ToString());
            }

            if (changes.ContainsKey("P2218_3_318"))
            {
                string temp = (string)changes["P2218_3_318"];
                if (String.IsNullOrEmpty(temp))
                {
                    changes["P2218_3_318"] = DBNull.Value;
                }
            }

            // This follows the parent rule used in Add: empty text or the Guid.Empty text clears
            // the parent to DBNull.Value.
            if (changes.ContainsKey("P2218_3_127"))
            {
                string temp = changes["P2218_3_127"].ToString();
                if (temp == String.Empty || temp == Guid.Empty.ToString())
                {
                    changes["P2218_3_127"] = DBNull.Value;
                }
                else
                {
                    changes["P2218_3_127"] = new Guid(temp);
                }
            }

            if (changes.ContainsKey("P2218_3_132" + this.Lang))
            {
                string temp = (string)changes["P2218_3_132" + this.Lang];
                if (String.IsNullOrEmpty(temp))
                {
                    changes["P2218_3_132" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_3_133" + this.Lang))
            {
                string temp = (string)changes["P2218_3_133" + this.Lang];
                if (String.IsNullOrEmpty(temp))
                {
                    changes["P2218_3_133" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_3_312"))
            {
                string temp = (string)changes["P2218_3_312"];
                if (String.IsNullOrEmpty(temp))
                {
                    changes["P2218_3_312"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_3_313"))
            {
                string temp = (string)changes["P2218_3_313"];
                if (String.IsNullOrEmpty(temp))
                {
                    changes["P2218_3_313"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_3_314"))
            {
                string temp = (string)changes["P2218_3_314"];
                if (String.IsNullOrEmpty(temp))
                {
                    changes["P2218_3_314"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_3_315"))
            {
                string temp = (string)changes["P2218_3_315"];
                if (String.IsNullOrEmpty(temp))
                {
                    changes["P2218_3_315"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2218_3_316"))
            {
                string temp = (string)changes["P2218_3_316"];
                if (String.IsNullOrEmpty(temp))
                {
                    changes["P2218_3_316"] = DBNull.Value;
                }
            }

            // The write happens before SmartUpdate, so the page refresh reads the values as they
            // are after this change.
            this.Dal.Modify(id, changes);
            
            this.SmartUpdate(id);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid createdBy;
                createdBy = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", createdBy);
            }
            // When CheckRight is on, Get runs a second rights check under "Get". The caller
            // therefore needs both "Delete" and "Get" rights.
            Dictionary<string, object> category = this.Get(id);
            string uploadFile = category["P2218_3_129"].ToString();
            // The old picture file is removed only when its path starts with "/", resolves inside
            // this instance's picture_category folder, and exists on disk. A picture stored under
            // any other path is left in place.
            if (uploadFile.StartsWith("/") && this.IsInUploadFolder(uploadFile) && System.IO.File.Exists(this.Manager.MapPath(uploadFile)))
            {
                System.IO.File.Delete(this.Manager.MapPath(uploadFile));
            }
            // SmartUpdate must run before Dal.Delete, because it loads the record by id to find
            // its page fields and its parents.
            this.SmartUpdate(id);
            this.Dal.Delete(id);
        }

        public void Display(int id)
        {
            if (this.CheckRight)
            {
                Guid createdBy;
                createdBy = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Display", createdBy);
            }
            // Only the P2218_3_317 key is written, so the other columns of the record keep their
            // values.
            Dictionary<string, object> temp = new Dictionary<string, object>();
            temp["P2218_3_317"] = true;
            this.Dal.Modify(id, temp);
            this.SmartUpdate(id);
        }

        public void UnDisplay(int id)
        {
            if (this.CheckRight)
            {
                Guid createdBy;
                createdBy = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnDisplay", createdBy);
            }
            // This writes false to the same P2218_3_317 key that Display sets to true.
            Dictionary<string, object> temp = new Dictionary<string, object>();
            temp["P2218_3_317"] = false;
            this.Dal.Modify(id, temp);
            this.SmartUpdate(id);
        }

        public void Recommend(int id)
        {
            if (this.CheckRight)
            {
                Guid createdBy;
                createdBy = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recommend", createdBy);
            }
            Dictionary<string, object> temp = new Dictionary<string, object>();
            // Writes only P2218_3_137. UnRecommend writes false to the same key.
            temp["P2218_3_137"] = true;
            this.Dal.Modify(id, temp);
            this.SmartUpdate(id);
        }

        public void UnRecommend(int id)
        {
            if (this.CheckRight)
            {
                Guid createdBy;
                createdBy = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnRecommend", createdBy);
            }
            Dictionary<string, object> temp = new Dictionary<string, object>();
            temp["P2218_3_137"] = false;
            this.Dal.Modify(id, temp);
            this.SmartUpdate(id);
        }

        public void Hold(int id)
        {
            if (this.CheckRight)
            {
                Guid createdBy;
                createdBy = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Hold", createdBy);
            }
            Dictionary<string, object> temp = new Dictionary<string, object>();
            // Writes only P2218_3_138. UnHold writes false to the same key.
            temp["P2218_3_138"] = true;
            this.Dal.Modify(id, temp);
            this.SmartUpdate(id);
        }

        public void UnHold(int id)
        {
            if (this.CheckRight)
            {
                Guid createdBy;
                createdBy = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnHold", createdBy);
            }
            Dictionary<string, object> temp = new Dictionary<string, object>();
            temp["P2218_3_138"] = false;
            this.Dal.Modify(id, temp);
            this.SmartUpdate(id);
        }

        /// <summary>
        /// The rights check passes Guid.Empty because a move is not tied to one owner. Only the
        /// record at from is refreshed afterwards, not the one at to.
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

        public void MoveRecommend(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("MoveRecommend", Guid.Empty);
            }
            // The refresh follows the same pattern as Move: Dal.MoveRecommend does the work, then
            // only from goes through SmartUpdate.
            this.Dal.MoveRecommend(from, to);
            this.SmartUpdate(from);
        }

        public void MoveHold(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("MoveHold", Guid.Empty);
            }
            this.Dal.MoveHold(from, to);
            this.SmartUpdate(from);
        }

        /// <summary>
        /// The paging and filter arguments go to Dal.List unchanged; the only extra step here is
        /// the optional "List" rights check.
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
        /// Unlike List, this count runs no rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Called once with isLast false to choose the stored path, and again with isLast true once
        /// the file is in place. The rights check resolves the query-string ID to its Guid and
        /// passes that to ValidateRight.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadPicture", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                // The picture_category folder under the instance's data path is created if it is
                // missing before any path inside it is returned.
                string dataPath = Manager.GetDataPath(this.InstanceID, this.Lang) + "picture_category/";
                Manager.MakeSureFolderExist(Manager.MapPath(dataPath));
                // Convert.ToBoolean treats a missing flag as false and throws on text other than
                // true or false. With the flag on, id 12 uploading "a.JPG" gets "<dataPath>12_"
                // plus a yyyyMMddHHmmss timestamp plus ".JPG".
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = dataPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                }
                else
                {
                    // GetFileName keeps only the file name from the client path, so the file
                    // always lands directly in picture_category.
                    uploadFile = dataPath + System.IO.Path.GetFileName(uploadFile);
                }
            }
            else
            {
                // The stored picture is read without a language suffix and checked with the same
                // rules as in Delete. The old file is deleted only when its path differs from the
                // new one, ignoring case, so re-uploading to the same name does not remove the new
                // file.
                Dictionary<string, object> picture = this.Dal.Get(id);
                string temp = picture["P2218_3_129"].ToString();
                if (!temp.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && temp.StartsWith("/") && this.IsInUploadFolder(temp) && System.IO.File.Exists(this.Manager.MapPath(temp)))
                {
                    System.IO.File.Delete(this.Manager.MapPath(temp));
                }

                // The watermark is applied to the file on disk at the mapped path before the path
                // is saved.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    this.Manager.AddWaterMark(this.Manager.MapPath(uploadFile), this.Lang);
                }

                Dictionary<string, object> item = new Dictionary<string, object>();
                // The new path is saved under the Lang-suffixed picture key, and SmartUpdate then
                // refreshes the pages of the record and its ancestors.
                item["P2218_3_129" + this.Lang] = uploadFile;
                this.Dal.Modify(id, item);
                this.SmartUpdate(id);
            }
        }

        #endregion

        private bool IsInUploadFolder(string path)
        {
            // The root is built as a full path ending in exactly one separator, so a sibling such
            // as "picture_category2" cannot pass the prefix test. GetFullPath also resolves ".."
            // segments before the comparison.
            string root = System.IO.Path.GetFullPath(this.Manager.MapPath(this.Manager.GetDataPath(this.InstanceID, this.Lang) + "picture_category/")).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            // The comparison ignores case. True means the mapped path lies at or below the upload
            // root.
            return System.IO.Path.GetFullPath(this.Manager.MapPath(path)).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Casts DalBase on each access. If DalBase is not this interface type, the cast throws
        /// InvalidCastException.
        /// </summary>
        private global::QuanoRen.PictureModule.Dal.IPictureCategory Dal
        {
            get
            {
                return (global::QuanoRen.PictureModule.Dal.IPictureCategory)this.DalBase;
            }
        }
    }
}
