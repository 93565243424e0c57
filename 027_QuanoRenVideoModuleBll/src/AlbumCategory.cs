/*
 * Album categories are managed here as a business layer over the data access object, and each HTTP
 * request is dispatched by its "Operation" query value to add, modify, delete, flag, reorder, list
 * or upload-picture methods. Add and Modify copy only the submitted form fields into a dictionary
 * and turn empty strings into DBNull before the data layer stores them. After every write, the
 * private SmartUpdate reads the affected record and calls base.SmartUpdate with its page fields,
 * then again for each parent up the chain. Rights are checked through ValidateRight first, but
 * only when CheckRight is true.
 */
using System;
using System.Collections.Generic;
using QuanoRen.VideoModule.Dal;
using System.Data;

using System.Web.Security;
using System.Web;
using System.IO;

namespace QuanoRen.VideoModule.Bll
{
    /// <summary>
    /// Every public operation follows the same order: an optional ValidateRight, a change through
    /// the data layer, then SmartUpdate on the affected ID so page data is passed on for that
    /// record and its ancestors.
    /// </summary>
    public class AlbumCategory : DbObjectBase, IAlbumCategory
    {
        /// <summary>
        /// Casts the base class's DalBase to the category-specific interface, which is needed for
        /// Move, MoveRecommend and MoveHold; generic calls cast the same object to IDalBase
        /// instead.
        /// </summary>
        private QuanoRen.VideoModule.Dal.IAlbumCategory Dal
        {
            get { return (QuanoRen.VideoModule.Dal.IAlbumCategory) DalBase; }
        }

        /// <summary>
        /// Passes all four arguments straight to DbObjectBase; Lang, InstanceID and CheckRight used
        /// below come from that base.
        /// </summary>
        public AlbumCategory(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Returns the new record's Guid for "Add", a DataTable for "List" and an int for
        /// "GetInnerIDFromGuid"; every other known operation returns null, and an unknown or
        /// missing operation throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object retValue = null;
            // A missing Operation parameter gives null, which matches no branch and ends in the
            // exception at the bottom.
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                // A form field is copied only when it was posted, so the dictionary holds only
                // submitted keys; an empty posted value is still copied and is turned into DBNull
                // later in Add.
                string tmp = null;
                tmp = context.Request.Form["ID"];
if(tmp != null)
{ 
                item["P1989_14_223"] = tmp;
}
                tmp = context.Request.Form["Name"];
if(tmp != null)
{ 
                // Name, Picture, MetaKeywords and MetaDescription go under keys with Lang
                // appended, so each language stores its own value; the other fields use a fixed
                // key.
                item["P1989_14_226" + Lang] = tmp;
}
                tmp = context.Request.Form["Style"];
if(tmp != null)
{ 
                item["P1989_14_374"] = tmp;
}
                tmp = context.Request.Form["ParentID"];
if(tmp != null)
{ 
                item["P1989_14_225"] = tmp;
}
                tmp = context.Request.Form["Picture"];
if(tmp != null)
{ 
                item["P1989_14_227" + Lang] = tmp;
}
                tmp = context.Request.Form["MetaKeywords"];
if(tmp != null)
{ 
                item["P1989_14_230" + Lang] = tmp;
}
                tmp = context.Request.Form["MetaDescription"];
if(tmp != null)
{ 
                item["P1989_14_231" + Lang] = tmp;
}
                tmp = context.Request.Form["IsRecommended"];
if(tmp != null)
{ 
                item["P1989_14_235"] = tmp;
}
                tmp = context.Request.Form["IsHeld"];
if(tmp != null)
{ 
                item["P1989_14_236"] = tmp;
}
                tmp = context.Request.Form["IsDisplay"];
if(tmp != null)
{ 
                item["P1989_14_373"] = tmp;
}
                tmp = context.Request.Form["PageGenerate"];
if(tmp != null)
{ 
                item["P1989_14_368"] = tmp;
}
                tmp = context.Request.Form["PageTemplate"];
if(tmp != null)
{ 
                item["P1989_14_369"] = tmp;
}
                tmp = context.Request.Form["PageID"];
if(tmp != null)
{ 
                item["P1989_14_370"] = tmp;
}
                tmp = context.Request.Form["PageExtension"];
if(tmp != null)
{ 
                item["P1989_14_371"] = tmp;
}
                tmp = context.Request.Form["PageUrl"];
if(tmp != null)
{ 
                item["P1989_14_372"] = tmp;
}

                // Add fills in a new Guid when no ID was posted and returns the stored one.
                retValue = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 returns 0 for a missing (null) parameter and throws
                // FormatException on non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                // Uses the same field-to-key mapping as Add, but a field left out of the post is
                // left out of changes, so Modify updates only the posted columns.
                string tmp = null;
                tmp = context.Request.Form["ID"];
if(tmp != null)
{ 
                changes["P1989_14_223"] = tmp;
}
                tmp = context.Request.Form["Name"];
if(tmp != null)
{ 
                changes["P1989_14_226" + Lang] = tmp;
}
                tmp = context.Request.Form["Style"];
if(tmp != null)
{ 
                changes["P1989_14_374"] = tmp;
}
                tmp = context.Request.Form["ParentID"];
if(tmp != null)
{ 
                changes["P1989_14_225"] = tmp;
}
                tmp = context.Request.Form["Picture"];
if(tmp != null)
{ 
                changes["P1989_14_227" + Lang] = tmp;
}
                tmp = context.Request.Form["MetaKeywords"];
if(tmp != null)
{ 
                changes["P1989_14_230" + Lang] = tmp;
}
                tmp = context.Request.Form["MetaDescription"];
if(tmp != null)
{ 
                changes["P1989_14_231" + Lang] = tmp;
}
                tmp = context.Request.Form["IsRecommended"];
if(tmp != null)
{ 
                changes["P1989_14_235"] = tmp;
}
                tmp = context.Request.Form["IsHeld"];
if(tmp != null)
{ 
                changes["P1989_14_236"] = tmp;
}
                tmp = context.Request.Form["IsDisplay"];
if(tmp != null)
{ 
                changes["P1989_14_373"] = tmp;
}
                tmp = context.Request.Form["PageGenerate"];
if(tmp != null)
{ 
                changes["P1989_14_368"] = tmp;
}
                tmp = context.Request.Form["PageTemplate"];
if(tmp != null)
{ 
                changes["P1989_14_369"] = tmp;
}
                tmp = context.Request.Form["PageID"];
if(tmp != null)
{ 
                changes["P1989_14_370"] = tmp;
}
                tmp = context.Request.Form["PageExtension"];
if(tmp != null)
{ 
                changes["P1989_14_371"] = tmp;
}
                tmp = context.Request.Form["PageUrl"];
if(tmp != null)
{ 
                changes["P1989_14_372"] = tmp;
}

                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // Delete reads the record before removing it so its picture file can be deleted
                // too.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (operation == "Display")
            {
                // ID may list several records separated by '|'; for "3|5|" the split gives "3",
                // "5" and "", and the empty entry is skipped below. A missing ID makes Split throw
                // on null.
                string[] idList = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < idList.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idList[i]))
                    {
                        Display(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "UnDisplay")
            {
                string[] idList = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < idList.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idList[i]))
                    {
                        UnDisplay(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "Recommend")
            {
                string[] idList = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < idList.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idList[i]))
                    {
                        Recommend(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "UnRecommend")
            {
                string[] idList = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < idList.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idList[i]))
                    {
                        UnRecommend(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "Hold")
            {
                string[] idList = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < idList.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idList[i]))
                    {
                        Hold(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "UnHold")
            {
                string[] idList = context.Request.QueryString["ID"].Split('|');
                for (int i = 0; i < idList.Length; i++)
                {
                    if (!string.IsNullOrEmpty(idList[i]))
                    {
                        UnHold(Convert.ToInt32(idList[i]));
                    }
                }
            }
            else if (operation == "Move")
            {
                // From and To are passed unchanged to the data layer's reordering; only the From
                // record's chain is refreshed afterwards.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (operation == "MoveRecommend")
            {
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
                string tmp = null;
                // -1 stands for a Page or PageSize that was not supplied and is passed through to
                // the data layer as is.
                int page = -1;
                tmp = context.Request.QueryString["Page"];
                if(tmp!=null)
                {
                    page = Convert.ToInt32(tmp);
                }
                int pageSize = -1;
                tmp = context.Request.QueryString["PageSize"];
                if(tmp!=null)
                {
                    pageSize= Convert.ToInt32(tmp);
                }
                // Condition and Sort are passed to the data layer unchanged and may be null.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                retValue = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on a missing or malformed ID.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                retValue = GetInnerIDFromGuid(guid);
            }
            else
            {
                // The thrown message is the same text key used by NortefenUpload for a bad
                // Operation.
                throw new Exception("lang_header_param");
            }

            return retValue;
        }


        /// <summary>
        /// Only the "UploadPicture" operation is accepted; isLast tells UploadPicture whether to
        /// pick the target path or to finish after the file is saved.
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

        /// <summary>
        /// Sends page data for the record and every ancestor to base.SmartUpdate, starting with the
        /// record itself and following the parent key P1989_14_225 upward.
        /// </summary>
        private void SmartUpdate(object id)
        {
            ((IDalBase) Dal).CheckRight = false;

            // The DAL's CheckRight is switched off first, so the reads in this method and along
            // the parent chain are done with that flag false.
            Dictionary<string, object> item = ((IDalBase) Dal).Get(id);
            // Passes the P1989_14_370, P1989_14_371, P1989_14_368 and P1989_14_369 values, which
            // Add and Modify store as DBNull when they were posted empty.
            base.SmartUpdate("AlbumCategory", item["P1989_14_370"], item["P1989_14_371"], item["P1989_14_368"], item["P1989_14_369"], false);

            // The walk stops at the first record whose parent value equals Guid.Empty; with a
            // chain child → parent → root, three records are passed before the loop ends.
            while (!object.Equals(item["P1989_14_225"], Guid.Empty))
            {
                item = ((IDalBase) Dal).Get((Guid) item["P1989_14_225"]);
                base.SmartUpdate("AlbumCategory", item["P1989_14_370"], item["P1989_14_371"], item["P1989_14_368"], item["P1989_14_369"], false);
            }

            // The all-null call comes after every record in the chain has been passed.
            base.SmartUpdate(null, null, null, null, null, null);
        }

        public int GetInnerIDFromGuid(Guid guid)
        {
            return ((IDalBase) Dal).GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return ((IDalBase) Dal).GetGuidFromInnerID(id);
        }

        /// <summary>
        /// When CheckRight is on, the inner ID is resolved to its Guid so rights are checked
        /// against that record.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase) Dal).GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return ((IDalBase) Dal).Get(id);
        }

        /// <summary>
        /// Normalises item in place and returns its Guid; the dictionary passed in is changed, so
        /// callers see the generated ID and the DBNull substitutions.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty ID gets a fresh Guid; a string ID is parsed and throws
            // FormatException if it is not Guid text.
            if (!item.ContainsKey("P1989_14_223") || item["P1989_14_223"].ToString() == String.Empty)
            {
                item["P1989_14_223"] = Guid.NewGuid();
            }
            else
            {
                if (!(item["P1989_14_223"] is Guid))
                {
                    item["P1989_14_223"] = new Guid(item["P1989_14_223"].ToString());
                }
            }

            // The string cast here and in the blocks below throws InvalidCastException for a
            // non-string value, so callers must pass strings for these keys or leave them out.
            if (item.ContainsKey("P1989_14_374"))
            {
                string tmp = (string)item["P1989_14_374"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P1989_14_374"] = DBNull.Value;
                }
            }

            // An empty parent or one equal to Guid.Empty's string form is stored as DBNull,
            // meaning no parent; any other value must parse as a Guid.
            if (item.ContainsKey("P1989_14_225"))
            {
                string tmp = item["P1989_14_225"].ToString();
                if (tmp == String.Empty || tmp == Guid.Empty.ToString())
                {
                    item["P1989_14_225"] = DBNull.Value;
                }
                else
                {
                    item["P1989_14_225"] = new Guid(tmp);
                }
            }

            // Empty strings become DBNull for the Lang-suffixed keys too, so they are written as
            // database nulls rather than as empty text.
            if (item.ContainsKey("P1989_14_230" + Lang))
            {
                string tmp = (string)item["P1989_14_230" + Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P1989_14_230" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_14_231" + Lang))
            {
                string tmp = (string)item["P1989_14_231" + Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P1989_14_231" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_14_368"))
            {
                string tmp = (string)item["P1989_14_368"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P1989_14_368"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_14_369"))
            {
                string tmp = (string)item["P1989_14_369"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P1989_14_369"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_14_370"))
            {
                string tmp = (string)item["P1989_14_370"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P1989_14_370"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_14_371"))
            {
                string tmp = (string)item["P1989_14_371"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P1989_14_371"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_14_372"))
            {
                string tmp = (string)item["P1989_14_372"];
                if (String.IsNullOrEmpty(tmp))
                {
                    item["P1989_14_372"] = DBNull.Value;
                }
            }

            ((IDalBase) Dal).Add(item);

            // SmartUpdate runs only when the P1989_14_370 key was present, even if it was just
            // turned into DBNull; it gets the Guid, which Dal.Get is expected to accept like an
            // inner ID.
            if (item.ContainsKey("P1989_14_370"))
            {
                SmartUpdate(item["P1989_14_223"]);
            }

            // The cast succeeds because the ID was turned into a Guid above.
            return (Guid) item["P1989_14_223"];
        }

        /// <summary>
        /// Applies the same value normalisation as Add to changes, in place, but never creates a
        /// new ID; only posted keys are written.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase) Dal).GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // A posted ID string is parsed into a Guid before it is written; a Guid value is kept
            // as is.
            if (changes.ContainsKey("P1989_14_223") && !(changes["P1989_14_223"] is Guid))
            {
                changes["P1989_14_223"] = new Guid(changes["P1989_14_223"].ToString());
            }

            if (changes.ContainsKey("P1989_14_374"))
            {
                string tmp = (string)changes["P1989_14_374"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P1989_14_374"] = DBNull.Value;
                }
            }

            // Clearing the parent here (empty or Guid.Empty text) stores DBNull, so the record
            // becomes top-level.
            if (changes.ContainsKey("P1989_14_225"))
            {
                string tmp = changes["P1989_14_225"].ToString();
                if (tmp == String.Empty || tmp == Guid.Empty.ToString())
                {
                    changes["P1989_14_225"] = DBNull.Value;
                }
                else
                {
                    changes["P1989_14_225"] = new Guid(tmp);
                }
            }

            if (changes.ContainsKey("P1989_14_230" + Lang))
            {
                string tmp = (string)changes["P1989_14_230" + Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P1989_14_230" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_14_231" + Lang))
            {
                string tmp = (string)changes["P1989_14_231" + Lang];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P1989_14_231" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_14_368"))
            {
                string tmp = (string)changes["P1989_14_368"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P1989_14_368"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_14_369"))
            {
                string tmp = (string)changes["P1989_14_369"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P1989_14_369"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_14_370"))
            {
                string tmp = (string)changes["P1989_14_370"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P1989_14_370"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_14_371"))
            {
                string tmp = (string)changes["P1989_14_371"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P1989_14_371"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_14_372"))
            {
                string tmp = (string)changes["P1989_14_372"];
                if (String.IsNullOrEmpty(tmp))
                {
                    changes["P1989_14_372"] = DBNull.Value;
                }
            }

            ((IDalBase) Dal).Modify(id, changes);
            // Runs after the write so SmartUpdate reads the updated values, including a changed
            // parent.
            SmartUpdate(id);
        }

        /// <summary>
        /// Checks rights, removes the stored picture file, refreshes the chain, and only then
        /// deletes the row.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase) Dal).GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Get repeats the rights check when CheckRight is on, then returns the full record.
            Dictionary<string, object> item = Get(id);

            // The file is deleted only when the path is site-rooted ("/..."), lies inside this
            // instance's album_category folder, and exists.
            string uploadFile = item["P1989_14_227"].ToString();
            if (uploadFile.StartsWith("/") && IsInPictureFolder(uploadFile) && File.Exists(Manager.MapPath(uploadFile)))
            {
                File.Delete(Manager.MapPath(uploadFile));
            }

            // SmartUpdate must come before the delete because it reads the record and its parent
            // chain from the data layer.
            SmartUpdate(id);
            ((IDalBase) Dal).Delete(id);
        }

        public void Display(int id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase) Dal).GetGuidFromInnerID(id);
                ValidateRight("Display", guid);
            }


            // Only the P1989_14_373 key is sent, so Modify changes that one column and leaves the
            // rest of the record alone.
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_14_373"] = true;

            ((IDalBase) Dal).Modify(id, item);

            SmartUpdate(id);
        }

        public void UnDisplay(int id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase) Dal).GetGuidFromInnerID(id);
                ValidateRight("UnDisplay", guid);
            }


            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_14_373"] = false;

            ((IDalBase) Dal).Modify(id, item);

            SmartUpdate(id);
        }

        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase) Dal).GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }


            // Recommend, UnRecommend, Hold and UnHold work like Display, each setting a single
            // flag column to true or false.
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_14_235"] = true;

            ((IDalBase) Dal).Modify(id, item);

            SmartUpdate(id);
        }

        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase) Dal).GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }


            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_14_235"] = false;

            ((IDalBase) Dal).Modify(id, item);

            SmartUpdate(id);
        }

        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase) Dal).GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }


            Dictionary<string, object> item = new Dictionary<string, object>();
            // Hold and UnHold set the P1989_14_236 column, the same key the "IsHeld" form field
            // maps to in Add.
            item["P1989_14_236"] = true;

            ((IDalBase) Dal).Modify(id, item);

            SmartUpdate(id);
        }

        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid guid = ((IDalBase) Dal).GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }


            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P1989_14_236"] = false;

            ((IDalBase) Dal).Modify(id, item);

            SmartUpdate(id);
        }

        /// <summary>
        /// The rights check uses Guid.Empty because a move involves two records rather than one.
        /// </summary>
        public void Move(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }

            Dal.Move(from, to);

            // Only the chain of the From record is refreshed; the To record's chain is not passed
            // to SmartUpdate here.
            SmartUpdate(from);
        }

        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }

            Dal.MoveRecommend(from, to);

            SmartUpdate(from);
        }

        public void MoveHold(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveHold", Guid.Empty);
            }
            Dal.MoveHold(from, to);

            SmartUpdate(from);
        }

        /// <summary>
        /// Unlike the write operations, List does not call SmartUpdate; it only checks rights and
        /// returns the data layer's table.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return ((IDalBase) Dal).List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            return ((IDalBase) Dal).GetRecordCount(condition);
        }

        /// <summary>
        /// Called once with isLast false to choose the server path for the file, then again with
        /// isLast true after the file is saved, to store that path on the record.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // The ID query value is read here and again below; a missing ID gives 0 from
                // Convert.ToInt32.
                ValidateRight("UploadPicture", GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;

            int id = Convert.ToInt32(request.QueryString["ID"]);
            // On the first pass uploadFile comes in as the client's file name and goes out as the
            // server path, which is why it is passed by ref.
            if (!isLast)
            {
                string folder = Manager.GetDataPath(InstanceID, Lang) + "album_category/";
                Manager.MakeSureFolderExist(Manager.MapPath(folder));
                // With UploadFileNameBySystem true, record 7 uploading "photo.jpg" gets a name of
                // "7_", fourteen timestamp digits and ".jpg"; otherwise the client's name is kept.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Path.GetFileName keeps only the last part of the client's name, so
                    // "C:\pics\a.png" becomes "a.png" on Windows.
                    uploadFile = folder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                // The old picture is read from the record before the new path is stored, so it can
                // be removed.
                Dictionary<string, object> item = ((IDalBase) Dal).Get(id);
                string oldPicture = item["P1989_14_227"].ToString();
                // The old file is kept when it has the same path as the new one (ignoring case),
                // since the new file is stored there.
                if (!oldPicture.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && oldPicture.StartsWith("/") && IsInPictureFolder(oldPicture) && File.Exists(Manager.MapPath(oldPicture)))
                {
                    File.Delete(Manager.MapPath(oldPicture));
                }

                // The watermark is applied to the saved file on disk, after any old picture has
                // been removed.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }

                // Only the Lang-suffixed picture key is written, so other languages keep their own
                // picture.
                Dictionary<string, object> tmp = new Dictionary<string, object>();
                tmp["P1989_14_227" + Lang] = uploadFile;
                ((IDalBase) Dal).Modify(id, tmp);
                SmartUpdate(id);
            }
        }

        /// <summary>
        /// Reports whether a site path maps to a file inside this instance's album_category folder,
        /// so file deletions stay within that folder.
        /// </summary>
        private bool IsInPictureFolder(string path)
        {
            // A trailing separator is added so a sibling folder like "album_category2" does not
            // count as a match by prefix.
            string folder = Path.GetFullPath(Manager.MapPath(Manager.GetDataPath(InstanceID, Lang) + "album_category/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments first, so "/x/album_category/../a.jpg" is
            // compared as the folder above it and fails the check.
            return Path.GetFullPath(Manager.MapPath(path)).StartsWith(folder, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
