/*
 * Serves album records over HTTP and through a typed API. ExecuteService reads the Operation query
 * value, copies form or query fields into a dictionary under fixed property keys, and calls the
 * matching public method. That method checks rights when CheckRight is true and then passes the
 * data to the Dal property. After a change, most methods call the private SmartUpdate, which reads
 * the stored record back and asks the base class to refresh the album page and, when asked, the
 * category, person and tag pages the record lists. Uploads take two passes through NortefenUpload:
 * the first picks the target path from the instance's basic settings, and the second replaces the
 * old file, can watermark and thumbnail it, and saves the new path. The nested Person and Tag
 * classes keep album-to-person and album-to-tag links using the same dispatch and rights pattern.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace QuanoRen.PictureModule.Bll
{
    /// <summary>
    /// Album business object. It holds no fields of its own: storage goes through the Dal property,
    /// a typed view of DalBase from DbObjectBase. Rights are checked through ValidateRight only
    /// when CheckRight is true.
    /// </summary>
    public class Album : DbObjectBase,IAlbum
    {
        /// <summary>
        /// Passes every argument straight to DbObjectBase. The Lang value used below to build
        /// language-dependent keys comes from the base.
        /// </summary>
        public Album(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Dispatches on the Operation query value. Only Add, List, GetHitCount, GetUp, GetDown and
        /// GetInnerIDFromGuid put a value in the returned object; every other known operation
        /// returns null. An unknown or missing Operation throws an Exception whose message is
        /// lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            // Add reads its fields from the posted form. A field absent from the form leaves its
            // key out of the dictionary, so Add neither normalizes nor stores it. A field posted
            // empty is kept as an empty string, and Add later turns it into DBNull.
            if (operation == "Add")
            {
                // Construct the item.
                Dictionary<string, object> item = new Dictionary<string,object>();

                string value = null;

                value = context.Request.Form["Name"];
                // Language-dependent fields append Lang to the key. The same form field therefore
                // lands under a different key for each language, for example Name under P2218_1_87
                // followed by the current Lang text.
                if (value != null) item["P2218_1_87" + Lang] = value;

                value = context.Request.Form["Style"];
                if (value != null) item["P2218_1_345"] = value;

                value = context.Request.Form["CategoryID"];
                // CategoryID arrives as text here. Add turns it into a Guid, or into DBNull when
                // it is empty or equals Guid.Empty.
                if (value != null) item["P2218_1_105"] = value;

                value = context.Request.Form["CategoryName"];
                if (value != null) item["P2218_1_110" + Lang] = value;

                value = context.Request.Form["CategoryPageGenerate"];
                if (value != null) item["P2218_1_283"] = value;

                value = context.Request.Form["CategoryPageTemplate"];
                if (value != null) item["P2218_1_284"] = value;

                value = context.Request.Form["CategoryPageID"];
                if (value != null) item["P2218_1_285"] = value;

                value = context.Request.Form["CategoryPageExtension"];
                if (value != null) item["P2218_1_286"] = value;

                value = context.Request.Form["Description"];
                if (value != null) item["P2218_1_88" + Lang] = value;

                // Picture and Thumbnail paths can also be set directly through Add. The upload
                // operations write the same two keys once a file has arrived. Delete later removes
                // these files only when they lie inside the configured upload folders.
                value = context.Request.Form["Picture"];
                if (value != null) item["P2218_1_89"] = value;

                value = context.Request.Form["Thumbnail"];
                if (value != null) item["P2218_1_90"] = value;

                value = context.Request.Form["MetaKeywords"];
                if (value != null) item["P2218_1_100" + Lang] = value;

                value = context.Request.Form["MetaDescription"];
                if (value != null) item["P2218_1_101" + Lang] = value;

                // Counters and flags are put in the item as the posted strings. Add does no
                // conversion on them before calling Dal.Add.
                value = context.Request.Form["HitCount"];
                if (value != null) item["P2218_1_95"] = value;

                value = context.Request.Form["Up"];
                if (value != null) item["P2218_1_98"] = value;

                value = context.Request.Form["Down"];
                if (value != null) item["P2218_1_99"] = value;

                value = context.Request.Form["IsRecommended"];
                if (value != null) item["P2218_1_106"] = value;

                value = context.Request.Form["IsHeld"];
                if (value != null) item["P2218_1_107"] = value;

                value = context.Request.Form["IsChecked"];
                if (value != null) item["P2218_1_102"] = value;

                value = context.Request.Form["IsDeleted"];
                if (value != null) item["P2218_1_103"] = value;

                // The tag and person fields below are '|' separated lists that SmartUpdate splits
                // and reads by shared index. Entry i of the IDs, extensions, generate values and
                // templates must therefore describe the same page, and every list needs at least
                // as many entries as its ID list.
                value = context.Request.Form["TagNames"];
                if (value != null) item["P2218_1_112" + Lang] = value;

                value = context.Request.Form["TagPageGenerates"];
                if (value != null) item["P2218_1_291"] = value;

                value = context.Request.Form["TagPageTemplates"];
                if (value != null) item["P2218_1_292"] = value;

                value = context.Request.Form["TagPageIDs"];
                if (value != null) item["P2218_1_293"] = value;

                value = context.Request.Form["TagPageExtensions"];
                if (value != null) item["P2218_1_294"] = value;

                value = context.Request.Form["PersonNames"];
                if (value != null) item["P2218_1_114" + Lang] = value;

                value = context.Request.Form["PersonPageGenerates"];
                if (value != null) item["P2218_1_287"] = value;

                value = context.Request.Form["PersonPageTemplates"];
                if (value != null) item["P2218_1_288"] = value;

                value = context.Request.Form["PersonPageIDs"];
                if (value != null) item["P2218_1_289"] = value;

                value = context.Request.Form["PersonPageExtensions"];
                if (value != null) item["P2218_1_290"] = value;

                // PageGenerate, PageTemplate, PageID and PageExtension are the four values
                // SmartUpdate hands to the base for the album's own page. Add refreshes pages only
                // when PageID was posted.
                value = context.Request.Form["PageGenerate"];
                if (value != null) item["P2218_1_278"] = value;

                value = context.Request.Form["PageTemplate"];
                if (value != null) item["P2218_1_279"] = value;

                value = context.Request.Form["PageID"];
                if (value != null) item["P2218_1_280"] = value;

                value = context.Request.Form["PageExtension"];
                if (value != null) item["P2218_1_281"] = value;

                value = context.Request.Form["PageUrl"];
                if (value != null) item["P2218_1_282"] = value;

                // CreateTime is optional. Add substitutes DateTime.Now when it is absent or posted
                // empty.
                value = context.Request.Form["CreateTime"];
                if (value != null) item["P2218_1_91"] = value;

                // Call the real method.
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException on text
                // that is not a number.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                // Construct the changes.
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string value = null;

                value = context.Request.Form["Name"];
                if (value != null) changes["P2218_1_87" + Lang] = value;

                value = context.Request.Form["Style"];
                if (value != null) changes["P2218_1_345"] = value;

                value = context.Request.Form["CategoryID"];
                if (value != null) changes["P2218_1_105"] = value;

                value = context.Request.Form["CategoryName"];
                if (value != null) changes["P2218_1_110" + Lang] = value;

                value = context.Request.Form["CategoryPageGenerate"];
                if (value != null) changes["P2218_1_283"] = value;

                value = context.Request.Form["CategoryPageTemplate"];
                if (value != null) changes["P2218_1_284"] = value;

                value = context.Request.Form["CategoryPageID"];
                if (value != null) changes["P2218_1_285"] = value;

                value = context.Request.Form["CategoryPageExtension"];
                if (value != null) changes["P2218_1_286"] = value;

                value = context.Request.Form["Description"];
                if (value != null) changes["P2218_1_88" + Lang] = value;

                value = context.Request.Form["Picture"];
                if (value != null) changes["P2218_1_89"] = value;

                value = context.Request.Form["Thumbnail"];
                if (value != null) changes["P2218_1_90"] = value;

                value = context.Request.Form["MetaKeywords"];
                if (value != null) changes["P2218_1_100" + Lang] = value;

                value = context.Request.Form["MetaDescription"];
                if (value != null) changes["P2218_1_101" + Lang] = value;

                value = context.Request.Form["HitCount"];
                if (value != null) changes["P2218_1_95"] = value;

                value = context.Request.Form["Up"];
                if (value != null) changes["P2218_1_98"] = value;

                value = context.Request.Form["Down"];
                if (value != null) changes["P2218_1_99"] = value;

                value = context.Request.Form["IsRecommended"];
                if (value != null) changes["P2218_1_106"] = value;

                value = context.Request.Form["IsHeld"];
                if (value != null) changes["P2218_1_107"] = value;

                value = context.Request.Form["IsChecked"];
                if (value != null) changes["P2218_1_102"] = value;

                value = context.Request.Form["IsDeleted"];
                if (value != null) changes["P2218_1_103"] = value;

                value = context.Request.Form["TagNames"];
                if (value != null) changes["P2218_1_112" + Lang] = value;

                value = context.Request.Form["TagPageGenerates"];
                if (value != null) changes["P2218_1_291"] = value;

                value = context.Request.Form["TagPageTemplates"];
                if (value != null) changes["P2218_1_292"] = value;

                value = context.Request.Form["TagPageIDs"];
                if (value != null) changes["P2218_1_293"] = value;

                value = context.Request.Form["TagPageExtensions"];
                if (value != null) changes["P2218_1_294"] = value;

                value = context.Request.Form["PersonNames"];
                if (value != null) changes["P2218_1_114" + Lang] = value;

                value = context.Request.Form["PersonPageGenerates"];
                if (value != null) changes["P2218_1_287"] = value;

                value = context.Request.Form["PersonPageTemplates"];
                if (value != null) changes["P2218_1_288"] = value;

                value = context.Request.Form["PersonPageIDs"];
                if (value != null) changes["P2218_1_289"] = value;

                value = context.Request.Form["PersonPageExtensions"];
                if (value != null) changes["P2218_1_290"] = value;

                value = context.Request.Form["PageGenerate"];
                if (value != null) changes["P2218_1_278"] = value;

                value = context.Request.Form["PageTemplate"];
                if (value != null) changes["P2218_1_279"] = value;

                value = context.Request.Form["PageID"];
                if (value != null) changes["P2218_1_280"] = value;

                value = context.Request.Form["PageExtension"];
                if (value != null) changes["P2218_1_281"] = value;

                value = context.Request.Form["PageUrl"];
                if (value != null) changes["P2218_1_282"] = value;

                // Modify takes UpdateTime instead of CreateTime. When UpdateTime is not posted,
                // the update-time key is simply not part of the changes, and Modify does not fill
                // it in.
                value = context.Request.Form["UpdateTime"];
                if (value != null) changes["P2218_1_92"] = value;

                // Call the real method.
                Modify(id, changes);

            }
            else if (operation == "Delete")
            {
                // The ID value is a '|' separated list, so one request can act on many records.
                // Empty entries are skipped, so '3|8|' deletes 3 and then 8. Each ID gets its own
                // call, so if one ID fails, the records before it in the list are already gone.
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i])) Delete(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "Recycle")
            {
                // Recycle, Recover, Check, UnCheck, Recommend, UnRecommend, Hold and UnHold all
                // use the same '|' list format as Delete. Each calls its method once per non-empty
                // ID, in list order.
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i])) Recycle(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "Recover")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i])) Recover(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "Check")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i])) Check(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "UnCheck")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i])) UnCheck(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "Recommend")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i])) Recommend(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "UnRecommend")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i])) UnRecommend(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "Hold")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i])) Hold(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "UnHold")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i])) UnHold(Convert.ToInt32(ids[i]));
                }
            }
            else if (operation == "MoveRecommend")
            {
                // From and To are both read as integers and passed to MoveRecommend. The
                // reordering itself happens in Dal, and only the From record's pages are refreshed
                // afterwards.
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
                string value = null;

                // Page and PageSize stay -1 when they are not supplied, and Condition and Sort may
                // be null. All four reach Dal.List unchanged.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null) page = Convert.ToInt32(value);
                
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null) pageSize = Convert.ToInt32(value);

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementHitCount")
            {
                // The counter operations take one numeric ID each and call methods that go to Dal
                // without calling ValidateRight.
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
            else if (operation == "GetInnerIDFromGuid")
            {
                // ID must be Guid text that the Guid constructor accepts. Other text throws
                // FormatException, and a missing ID throws ArgumentNullException.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(id);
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
            else if (operation == "CreateAllThumbnail")
            {
                // Takes no arguments and regenerates thumbnails for every album that has a local
                // picture file.
                CreateAllThumbnail();
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// Upload hook that receives the file path by reference. It routes on Operation to
        /// UploadPicture or UploadThumbnail and throws lang_header_param for any other Operation.
        /// The called method may rewrite uploadFile, and the caller then sees the new path.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            HttpContext current = HttpContext.Current;

            string operation = current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
            {
                UploadPicture(fieldName, ref uploadFile, isLast);
                return;
            }
            else if (operation == "UploadThumbnail")
            {
                UploadThumbnail(fieldName, ref uploadFile, isLast);
                return;
            }

            throw new Exception("lang_header_param");
        }

        /// <summary>
        /// Refreshes the pages tied to one album. The id may be the inner integer ID or, as Add
        /// passes it, the record's Guid. The album page is always refreshed. When justObject is
        /// false, the method also refreshes the category page, each ancestor category page, and
        /// each listed person and tag page.
        /// </summary>
        private void SmartUpdate(object id, bool justObject)
        {
            // Right checks are turned off on the Dal before the record is read, so the refresh
            // does not depend on the caller's Get right. The flag stays false on this Dal for
            // later calls on the same object.
            Dal.CheckRight = false;

            Dictionary<string, object> item = Dal.Get(id);

            // The album page takes PageID, PageExtension, PageGenerate and PageTemplate in that
            // order. This is the only call that receives the caller's justObject value; every
            // other page call below passes false.
            base.SmartUpdate("Album", item["P2218_1_280"], item["P2218_1_281"],
                item["P2218_1_278"], item["P2218_1_279"], justObject);

            // Everything in this block reads values that Add and Modify stored as DBNull when they
            // were posted empty.
            if (!justObject)
            {
                // AlbumCategory Page.
                if (!Convert.IsDBNull(item["P2218_1_285"]))
                {
                    // Runs only when a CategoryPageID is stored; an empty one saved as DBNull
                    // skips the whole category block.
                    base.SmartUpdate("AlbumCategory", item["P2218_1_285"], item["P2218_1_286"],
                        item["P2218_1_283"], item["P2218_1_284"], false);

                    // Category records are read through a separate AlbumCategory object created
                    // with right checks off. The using block disposes it once the walk up the
                    // parents ends.
                    using (IAlbumCategory category = (IAlbumCategory)Manager.CreateObject("AlbumCategory", InstanceID, Lang, false))
                    {
                        Dictionary<string, object> temp = category.Get(item["P2218_1_285"]);
                        // Walks up the parent chain starting from the category read above. If C
                        // has parent B, B has parent A, and A's parent is Guid.Empty, the loop
                        // refreshes B and then A, while C was covered by the call before it.
                        while (!Guid.Empty.Equals(temp["P2218_7_200"]))
                        {
                            temp = category.Get(temp["P2218_7_200"]);
                            base.SmartUpdate("AlbumCategory", temp["P2218_7_321"], temp["P2218_7_322"],
                                temp["P2218_7_319"], temp["P2218_7_320"], false);
                        }
                    }
                }

                // Person Page.
                if (item["P2218_1_289"].ToString().Length > 0)
                {
                    // A DBNull PersonPageIDs becomes an empty string through ToString, so the
                    // block is skipped. The four lists are split on '|' and read by the same
                    // index, so a shorter extension, generate or template list throws
                    // IndexOutOfRangeException.
                    string[] ids = item["P2218_1_289"].ToString().Split(new char[] { '|' });
                    string[] exts = item["P2218_1_290"].ToString().Split(new char[] { '|' });
                    string[] generates = item["P2218_1_287"].ToString().Split(new char[] { '|' });
                    string[] templates = item["P2218_1_288"].ToString().Split(new char[] { '|' });

                    for (int i = 0; i < ids.Length; i++)
                    {
                        // Empty IDs, such as the one after a trailing '|', are skipped, while the
                        // other lists keep the same index.
                        if (ids[i]=="") continue;

                        base.SmartUpdate("Person", ids[i], exts[i], generates[i], templates[i], false);
                    }
                }

                // Tag Page.
                if (item["P2218_1_293"].ToString().Length > 0)
                {
                    // Tag pages follow the same parallel-list rule as person pages, using the
                    // TagPage keys.
                    string[] ids = item["P2218_1_293"].ToString().Split(new char[] { '|' });
                    string[] exts = item["P2218_1_294"].ToString().Split(new char[] { '|' });
                    string[] generates = item["P2218_1_291"].ToString().Split(new char[] { '|' });
                    string[] templates = item["P2218_1_292"].ToString().Split(new char[] { '|' });

                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (ids[i]=="") continue;

                        base.SmartUpdate("Tag", ids[i], exts[i], generates[i], templates[i], false);
                    }
                }
            }

            // This all-null call is made on every path, including when justObject is true, and
            // always after every page call above.
            base.SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// Passes straight through to Dal with no rights check; ExecuteService returns its integer
        /// to the client.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Passes straight through to Dal. Get and the mutators use the same Dal call to find the
        /// record Guid for ValidateRight.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// With CheckRight on, the inner ID is first mapped to the record's Guid so the right can
        /// be checked on that record. Delete calls this method too, so the check can run twice
        /// there.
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
        /// Normalizes the caller's dictionary in place, stores it, and refreshes pages. Afterwards
        /// the dictionary holds the Guid, the DBNull values, the user stamps and both times.
        /// Returns the record Guid.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                // No record exists yet, so the right is checked against Guid.Empty.
                ValidateRight("Add", Guid.Empty);
            }

            // P2218_1_85 holds the record Guid. A missing or empty value gets a new Guid, text is
            // parsed (bad text throws FormatException), and a Guid is kept as is.
            if (!item.ContainsKey("P2218_1_85") ||
                item["P2218_1_85"].ToString() == string.Empty)
            {
                item["P2218_1_85"] = Guid.NewGuid();
            }
            else if (!(item["P2218_1_85"] is Guid))
            {
                item["P2218_1_85"] = new Guid(item["P2218_1_85"].ToString());
            }

            // Set empty string to DBNull.
            string value;
            // The string keys handled below must hold a string or null. The (string) cast throws
            // InvalidCastException for any other type, such as a Guid put in by a direct caller.
            if (item.ContainsKey("P2218_1_345"))
            {
                value = (string)item["P2218_1_345"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_345"] = DBNull.Value;
            }
            // The category key accepts a Guid or its text. Empty text and Guid.Empty both become
            // DBNull, and anything else is parsed, so invalid text throws FormatException.
            if (item.ContainsKey("P2218_1_105"))
            {
                value = item["P2218_1_105"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString()) item["P2218_1_105"] = DBNull.Value;
                else item["P2218_1_105"] = new Guid(value);
            }
            if (item.ContainsKey("P2218_1_110" + Lang))
            {
                value = (string)item["P2218_1_110" + Lang];
                if (string.IsNullOrEmpty(value)) item["P2218_1_110" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_283"))
            {
                value = (string)item["P2218_1_283"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_283"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_284"))
            {
                value = (string)item["P2218_1_284"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_284"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_285"))
            {
                value = (string)item["P2218_1_285"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_285"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_286"))
            {
                value = (string)item["P2218_1_286"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_286"] = DBNull.Value;
            }
            // Description uses one combined test instead of the value variable, with the same
            // outcome as the blocks around it.
            if (item.ContainsKey("P2218_1_88" + Lang) &&
                string.IsNullOrEmpty((string)item["P2218_1_88" + Lang]))
            {
                item["P2218_1_88" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_100" + Lang))
            {
                value = (string)item["P2218_1_100" + Lang];
                if (string.IsNullOrEmpty(value)) item["P2218_1_100" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_101" + Lang))
            {
                value = (string)item["P2218_1_101" + Lang];
                if (string.IsNullOrEmpty(value)) item["P2218_1_101" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_112" + Lang))
            {
                value = (string)item["P2218_1_112" + Lang];
                if (string.IsNullOrEmpty(value)) item["P2218_1_112" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_291"))
            {
                value = (string)item["P2218_1_291"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_291"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_292"))
            {
                value = (string)item["P2218_1_292"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_292"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_293"))
            {
                value = (string)item["P2218_1_293"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_293"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_294"))
            {
                value = (string)item["P2218_1_294"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_294"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_114" + Lang))
            {
                value = (string)item["P2218_1_114" + Lang];
                if (string.IsNullOrEmpty(value)) item["P2218_1_114" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_287"))
            {
                value = (string)item["P2218_1_287"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_287"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_288"))
            {
                value = (string)item["P2218_1_288"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_288"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_289"))
            {
                value = (string)item["P2218_1_289"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_289"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_290"))
            {
                value = (string)item["P2218_1_290"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_290"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_278"))
            {
                value = (string)item["P2218_1_278"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_278"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_279"))
            {
                value = (string)item["P2218_1_279"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_279"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_280"))
            {
                value = (string)item["P2218_1_280"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_280"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_281"))
            {
                value = (string)item["P2218_1_281"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_281"] = DBNull.Value;
            }
            if (item.ContainsKey("P2218_1_282"))
            {
                value = (string)item["P2218_1_282"];
                if (string.IsNullOrEmpty(value)) item["P2218_1_282"] = DBNull.Value;
            }

            // When Manager.User returns a dictionary, the creator name and creator ID keys are
            // overwritten from it. Its ID entry must parse as a Guid.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                item["P2218_1_115"] = user["Name"];
                item["P2218_1_93"] = new Guid(user["ID"]);
            }

            // A posted create time is parsed with Convert.ToDateTime, which follows the current
            // culture and throws FormatException on bad text. A missing or empty value uses
            // DateTime.Now.
            if (item.ContainsKey("P2218_1_91") && Convert.ToString(item["P2218_1_91"]) != string.Empty)
            {
                item["P2218_1_91"] = Convert.ToDateTime(item["P2218_1_91"]);
            }
            else
            {
                item["P2218_1_91"] = DateTime.Now;
            }

            // The update time is always set on Add. A new record's update time is therefore the
            // insert time, even when an earlier create time was posted.
            item["P2218_1_92"] = DateTime.Now;

            Dal.Add(item);

            // Update the page.
            if (item.ContainsKey("P2218_1_280"))
            {
                // Pages are refreshed only when a PageID key was supplied, even if it was then set
                // to DBNull. SmartUpdate receives the Guid, not an inner ID, and reads the record
                // back after Dal.Add.
                SmartUpdate(item["P2218_1_85"],false);
            }

            // Both branches at the top leave a Guid under this key, so the cast holds.
            return (Guid)item["P2218_1_85"];
        }

        /// <summary>
        /// Writes only the keys present in changes and never touches the record Guid. Empty strings
        /// are normalized as in Add, and the modifier is stamped from Manager.User. Pages are
        /// refreshed after the write, even when changes is empty.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // Set empty string to DBNull.
            string value;
            if (changes.ContainsKey("P2218_1_345"))
            {
                value = (string)changes["P2218_1_345"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_345"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_105"))
            {
                value = changes["P2218_1_105"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString()) changes["P2218_1_105"] = DBNull.Value;
                else changes["P2218_1_105"] = new Guid(value);
            }
            if (changes.ContainsKey("P2218_1_110" + Lang))
            {
                value = (string)changes["P2218_1_110" + Lang];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_110" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_283"))
            {
                value = (string)changes["P2218_1_283"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_283"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_284"))
            {
                value = (string)changes["P2218_1_284"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_284"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_285"))
            {
                value = (string)changes["P2218_1_285"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_285"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_286"))
            {
                value = (string)changes["P2218_1_286"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_286"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_88" + Lang) &&
                string.IsNullOrEmpty((string)changes["P2218_1_88" + Lang]))
            {
                changes["P2218_1_88" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_100" + Lang))
            {
                value = (string)changes["P2218_1_100" + Lang];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_100" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_101" + Lang))
            {
                value = (string)changes["P2218_1_101" + Lang];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_101" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_112" + Lang))
            {
                value = (string)changes["P2218_1_112" + Lang];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_112" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_291"))
            {
                value = (string)changes["P2218_1_291"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_291"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_292"))
            {
                value = (string)changes["P2218_1_292"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_292"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_293"))
            {
                value = (string)changes["P2218_1_293"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_293"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_294"))
            {
                value = (string)changes["P2218_1_294"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_294"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_114" + Lang))
            {
                value = (string)changes["P2218_1_114" + Lang];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_114" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_287"))
            {
                value = (string)changes["P2218_1_287"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_287"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_288"))
            {
                value = (string)changes["P2218_1_288"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_288"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_289"))
            {
                value = (string)changes["P2218_1_289"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_289"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_290"))
            {
                value = (string)changes["P2218_1_290"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_290"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_278"))
            {
                value = (string)changes["P2218_1_278"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_278"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_279"))
            {
                value = (string)changes["P2218_1_279"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_279"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_280"))
            {
                value = (string)changes["P2218_1_280"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_280"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_281"))
            {
                value = (string)changes["P2218_1_281"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_281"] = DBNull.Value;
            }
            if (changes.ContainsKey("P2218_1_282"))
            {
                value = (string)changes["P2218_1_282"];
                if (string.IsNullOrEmpty(value)) changes["P2218_1_282"] = DBNull.Value;
            }

            // Modify stamps P2218_1_116 and P2218_1_94, not the keys Add uses, so the creator
            // stamp written by Add stays as it was.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                changes["P2218_1_116"] = user["Name"];
                changes["P2218_1_94"] = new Guid(user["ID"]);
            }

            // Unlike Add, no current time is supplied when the update time is absent; the key is
            // only parsed when present.
            if (changes.ContainsKey("P2218_1_92"))
            {
                changes["P2218_1_92"] = Convert.ToDateTime(changes["P2218_1_92"]);
            }

            // Update the page.
            Dal.Modify(id, changes);
            // SmartUpdate runs after Dal.Modify so it reads the new page, category, person and tag
            // values. Pages named only by values this change removed are not refreshed.
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Removes the album's thumbnail and picture files, refreshes the pages, and then deletes
        /// the record.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Delete the old thumbnail and picture.
            Dictionary<string, object> item = Get(id);
            Dictionary<string, string> dictionary = null;
            // Basic settings are read with right checks off. They supply the two upload folders
            // that IsInUploadFolder compares against.
            using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
            {
                dictionary = instanceConfig.GetBasicSettings();
            }
            // A file is deleted only when its path starts with '/', resolves inside a configured
            // upload folder, and exists. External URLs and empty paths are left alone. The
            // thumbnail goes first, then the picture.
            string filePath = item["P2218_1_90"].ToString();
            if (filePath.StartsWith("/") && IsInUploadFolder(filePath, dictionary) && File.Exists(Manager.MapPath(filePath)))
            {
                File.Delete(Manager.MapPath(filePath));
            }
            filePath = item["P2218_1_89"].ToString();
            if (filePath.StartsWith("/") && IsInUploadFolder(filePath, dictionary) && File.Exists(Manager.MapPath(filePath)))
            {
                File.Delete(Manager.MapPath(filePath));
            }

            // SmartUpdate must come before Dal.Delete because it reads the record through Dal.Get,
            // which needs the row to still exist.
            SmartUpdate(id,false);

            Dal.Delete(id);
        }

        /// <summary>
        /// Sets key P2218_1_103, the key the IsDeleted form field maps to, to true. The row and its
        /// files stay; only the flag changes before pages are refreshed.
        /// </summary>
        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2218_1_103"] = true;
            Dal.Modify(id, changes);

            SmartUpdate(id,false);
        }

        /// <summary>
        /// Sets the same key back to false. Like Recycle, it checks the right on the record's Guid
        /// and then refreshes pages.
        /// </summary>
        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2218_1_103"] = false;
            Dal.Modify(id, changes);

            SmartUpdate(id,false);
        }

        /// <summary>
        /// Sets P2218_1_102, the IsChecked form key, to true and refreshes pages. UnCheck below
        /// writes false to the same key.
        /// </summary>
        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2218_1_102"] = true;
            Dal.Modify(id, changes);

            SmartUpdate(id,false);
        }

        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2218_1_102"] = false;
            Dal.Modify(id, changes);

            SmartUpdate(id,false);
        }

        /// <summary>
        /// Sets P2218_1_106, the IsRecommended form key, to true. UnRecommend writes false the same
        /// way.
        /// </summary>
        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2218_1_106"] = true;
            Dal.Modify(id, changes);

            SmartUpdate(id,false);
        }

        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2218_1_106"] = false;
            Dal.Modify(id, changes);

            SmartUpdate(id,false);
        }

        /// <summary>
        /// Sets P2218_1_107, the IsHeld form key, to true. UnHold writes false the same way.
        /// </summary>
        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2218_1_107"] = true;
            Dal.Modify(id, changes);

            SmartUpdate(id,false);
        }

        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2218_1_107"] = false;
            Dal.Modify(id, changes);

            SmartUpdate(id,false);
        }

        /// <summary>
        /// The right is checked against Guid.Empty, not against a record. Dal.MoveRecommend does
        /// the move, and only the pages of the record with ID from are refreshed, not those of to.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }

            Dal.MoveRecommend(from, to);

            SmartUpdate(from,false);
        }

        /// <summary>
        /// Same pattern as MoveRecommend, using Dal.MoveHold.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveHold", Guid.Empty);
            }

            Dal.MoveHold(from, to);

            SmartUpdate(from,false);
        }

        /// <summary>
        /// Returns Dal.List's table as is. Condition and sort go through unchanged after the rights
        /// check.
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
        /// Passes straight through to Dal with no rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Abort callback that Image.GetThumbnailImage requires; returning false never asks it to
        /// stop.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Tells whether a site-relative path lies inside one of the two upload folders in the
        /// settings. Delete and the upload methods use it to limit which files they remove.
        /// </summary>
        private bool IsInUploadFolder(string filePath, Dictionary<string, string> settings)
        {
            // GetFullPath resolves '..' segments, so a path that climbs out of a folder resolves
            // outside it and fails the prefix test.
            string full = Path.GetFullPath(Manager.MapPath(filePath));
            foreach (string key in new string[] { "P2218_9_14", "P2218_9_13" })
            {
                // Each folder setting, P2218_9_14 (used for pictures) and P2218_9_13 (used for
                // thumbnails), is mapped the same way. A missing setting throws
                // KeyNotFoundException.
                string root = Path.GetFullPath(Manager.MapPath(settings[key].TrimEnd(new char[] { '/' }) + "/"));
                root = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // Case is ignored in the comparison.
                if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Handles two phases chosen by isLast. With isLast false, it decides where the file will
        /// be saved by rewriting uploadFile. With isLast true, it treats uploadFile as the stored
        /// file and records it on the album.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                // The album is taken from the ID query value, and the right is checked on that
                // album's Guid.
                ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;

            // A missing ID becomes 0 through Convert.ToInt32.
            int id = Convert.ToInt32(request.QueryString["ID"]);

            Dictionary<string, string> dictionary = null;
            using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
            {
                dictionary = instanceConfig.GetBasicSettings();
            }

            if (!isLast)
            {
                // Create temp directory.
                String tempDir = dictionary["P2218_9_14"].TrimEnd(new char[] { '/' }) + "/";
                // The picture folder is setting P2218_9_14 with exactly one trailing slash. It is
                // created on disk if it is absent.
                Manager.MakeSureFolderExist(Manager.MapPath(tempDir));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // For example, ID 42 with a .jpg upload into folder /upload gives /upload/42_,
                    // then the 14-digit yyyyMMddHHmmss time, then .jpg.
                    uploadFile = tempDir + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Otherwise the client's file name is kept, with any directory part removed by
                    // Path.GetFileName.
                    uploadFile = tempDir + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                //
                // 所有计算都尽量在内存中进行, 和数据库最多交互2次(当有缩略图时达到最大2次),
                // 不要在这里使用其它业务层数据访问层, 它们可能会与业务层重复访问数据库.
                //

                // Delete old file first.
                Dictionary<string, object> item = Dal.Get(id);
                // The old picture is removed only when its path differs from the new one. When a
                // re-upload reuses the same name, the path is the file just written and must stay.
                string oldFile = item["P2218_1_89"].ToString();
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && oldFile.StartsWith("/") && IsInUploadFolder(oldFile, dictionary) && File.Exists(Manager.MapPath(oldFile)))
                {
                    File.Delete(Manager.MapPath(oldFile));
                }

                Dictionary<string, object> changes = new Dictionary<string, object>();
                // Picture and thumbnail paths share one changes dictionary so that Dal.Modify runs
                // once.
                changes["P2218_1_89"] = uploadFile;

                // Add watermark.
                string uploadFilePath = Manager.MapPath(uploadFile);
                // A missing flag reads as false because Convert.ToBoolean returns false for null,
                // while text other than true or false throws FormatException. The watermark is
                // applied before the thumbnail is made, so the thumbnail shows it.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(uploadFilePath, Lang);
                }

                // MakeThumbnail.
                if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
                {
                    // 获取缩略图宽高.
                    int width = Convert.ToInt32(dictionary["P2218_9_4"]);
                    // Width and height come from settings P2218_9_4 and P2218_9_5 and become the
                    // exact thumbnail size.
                    int height = Convert.ToInt32(dictionary["P2218_9_5"]);

                    // 获取缩略图文件名和路径.
                    string thumbnail = dictionary["P2218_9_13"];
                    // The thumbnail keeps the picture's file name inside the thumbnail folder, so
                    // /upload/42_x.jpg becomes 42_x.jpg under that folder.
                    string direcotry = thumbnail.TrimEnd(new char[] { '/' }) + "/";
                    Manager.MakeSureFolderExist(Manager.MapPath(direcotry));
                    string fileName = System.IO.Path.GetFileName(uploadFile);

                    // Delete old file first.
                    oldFile = item["P2218_1_90"].ToString();
                    // The old thumbnail is deleted unless it is the very path about to be written.
                    if (!oldFile.Equals(direcotry + fileName, StringComparison.InvariantCultureIgnoreCase)
                        && oldFile.StartsWith("/") && IsInUploadFolder(oldFile, dictionary) && File.Exists(Manager.MapPath(oldFile)))
                    {
                        File.Delete(Manager.MapPath(oldFile));
                    }

                    // The image is loaded from the file after watermarking, and its RawFormat is
                    // reused so the thumbnail is saved in the source's format.
                    Image image = Image.FromFile(uploadFilePath);
                    ImageFormat format = image.RawFormat;
                    Image.GetThumbnailImageAbort dummyCallback =
                        new Image.GetThumbnailImageAbort(ThumbnailCallback);
                    Image thumbnailImage = image.GetThumbnailImage(width, height,
                        dummyCallback, IntPtr.Zero);
                    // The thumbnail is saved before the source image is disposed.
                    thumbnailImage.Save(Manager.MapPath(direcotry + fileName), format);
                    image.Dispose();

                    changes["P2218_1_90"] = direcotry + fileName;
                }

                // One write stores the picture path and, when a thumbnail was made, the thumbnail
                // path; SmartUpdate then reads both back.
                Dal.Modify(id, changes);

                // Update the page.
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// Runs the same two phases as UploadPicture, for the thumbnail alone. The first phase
        /// picks a path in folder P2218_9_13. The second deletes the old thumbnail, can watermark
        /// the new file, and stores its path under P2218_1_90. No resizing is done.
        /// </summary>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                ValidateRight("UploadThumbnail", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;

            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                // Create temp directory.
                Dictionary<string, string> dictionary = null;
                using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    dictionary = instanceConfig.GetBasicSettings();
                }

                // Folder and naming rules match UploadPicture, but use the thumbnail folder
                // setting.
                String tempDir = dictionary["P2218_9_13"].TrimEnd(new char[] { '/' }) + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(tempDir));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = tempDir + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = tempDir + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                //
                // 所有计算都尽量在内存中进行, 和数据库最多交互2次(当有缩略图时达到最大2次),
                // 不要在这里使用其它业务层数据访问层, 它们可能会与业务层重复访问数据库.
                //

                // Delete old file first.
                Dictionary<string, object> item = Dal.Get(id);
                // Each call takes one branch, so the settings are loaded in whichever branch runs.
                Dictionary<string, string> dictionary = null;
                using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    dictionary = instanceConfig.GetBasicSettings();
                }
                string oldFile = item["P2218_1_90"].ToString();
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && oldFile.StartsWith("/") && IsInUploadFolder(oldFile, dictionary) && File.Exists(Manager.MapPath(oldFile)))
                {
                    File.Delete(Manager.MapPath(oldFile));
                }

                // Add watermark.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    // The watermark is applied to the uploaded thumbnail file itself.
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }

                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P2218_1_90"] = uploadFile;
                // The write happens after the old file is removed and the watermark is applied,
                // and SmartUpdate follows it.
                Dal.Modify(id, changes);

                // Update the page.
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// The counter increments go straight to Dal with no rights check.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Dal.IncrementHitCount(id);
        }

        public void IncrementUp(int id)
        {
            Dal.IncrementUp(id);
        }

        public void IncrementDown(int id)
        {
            Dal.IncrementDown(id);
        }

        /// <summary>
        /// The counter getters return Dal's integer directly, with no rights check.
        /// </summary>
        public int GetHitCount(int id)
        {
            return Dal.GetHitCount(id);
        }

        public int GetUp(int id)
        {
            return Dal.GetUp(id);
        }

        public int GetDown(int id)
        {
            return Dal.GetDown(id);
        }

        /// <summary>
        /// The right is checked once against Guid.Empty. Which records change and how the text is
        /// replaced is left to Dal.Replace.
        /// </summary>
        public void Replace(string property, string from, string to)
        {
            if (CheckRight)
            {
                ValidateRight("Replace", Guid.Empty);
            }

            Dal.Replace(property, from, to);
        }

        /// <summary>
        /// Rebuilds every album's thumbnail from its picture at the configured size. Thumbnails not
        /// yet named for their album are renamed, and the new path is written to the record. No
        /// page refresh is made here.
        /// </summary>
        public void CreateAllThumbnail()
        {
            if (this.CheckRight)
            {
                ValidateRight("CreateAllThumbnail", Guid.Empty);
            }

            Dictionary<string, string> dictionary;
            int width, height;
            // The settings object is disposed once width and height are read; the dictionary is
            // still used afterwards for the folder.
            using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
            {
                dictionary = instanceConfig.GetBasicSettings();

                width = Convert.ToInt32(dictionary["P2218_9_4"]);
                height = Convert.ToInt32(dictionary["P2218_9_5"]);
            }

            string thumbnail = dictionary["P2218_9_13"].TrimEnd(new char[] { '/' }) + "/";

            Manager.MakeSureFolderExist(Manager.MapPath(thumbnail));
            // One changes dictionary is cleared and reused for each row that needs a new name.
            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Reads all albums with -1 page and size and no condition or sort, the same values
            // ExecuteService passes when Page and PageSize are absent.
            DataTable dt = Dal.List(-1, -1, null, null);
            foreach (DataRow row in dt.Rows)
            {
                string filePath = row["P2218_1_89"].ToString();

                // Only deal files in attachment folder.
                if (!filePath.StartsWith("/") || !File.Exists(Manager.MapPath(filePath))) continue;

                // Rows are skipped when the picture is not an existing file under a path starting
                // with '/', or when the thumbnail path does not start with '/'. An album with an
                // empty thumbnail path therefore gets no thumbnail here.
                string newFilePath = row["P2218_1_90"].ToString();
                if (!newFilePath.StartsWith("/")) continue;

                // The row's inner ID column must hold an int for this cast.
                int id = (int)row["P2218_1_86"];
                // A thumbnail whose path starts with the folder plus this ID keeps its name and is
                // overwritten. Any other thumbnail gets a new name, the ID, a timestamp and the
                // picture's extension, saved to the record first. With ID 7 and folder /thumb/,
                // /thumb/7_a.jpg stays, while /img/a.jpg becomes /thumb/7_ plus the time and
                // extension.
                if (!newFilePath.StartsWith(thumbnail + id))
                {
                    newFilePath = thumbnail + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(filePath);
                    changes.Clear();
                    changes["P2218_1_90"] = newFilePath;
                    Dal.Modify(id, changes);
                }

                // Both images are disposed on every row.
                using (Image image = Image.FromFile(Manager.MapPath(filePath)))
                {
                    ImageFormat format = image.RawFormat;
                    Image.GetThumbnailImageAbort dummyCallback =
                        new Image.GetThumbnailImageAbort(ThumbnailCallback);
                    using (Image thumbnailImage = image.GetThumbnailImage(width, height, dummyCallback, IntPtr.Zero))
                    {
                        thumbnailImage.Save(Manager.MapPath(newFilePath), format);
                    }
                }
            }
        }

        #region Child

        /// <summary>
        /// Typed view of DalBase. The cast through object compiles for any interface, so a DalBase
        /// of another type throws InvalidCastException when first used.
        /// </summary>
        private QuanoRen.PictureModule.Dal.IAlbum Dal
        {
            get
            {
                return (QuanoRen.PictureModule.Dal.IAlbum)(object)DalBase;
            }
        }

        #endregion

        /// <summary>
        /// Link records between an album and a person, keyed by Guids. ExecuteService offers Add,
        /// Delete and List; Modify is not supported.
        /// </summary>
        public class Person : DbObjectBase, QuanoRen.PictureModule.Album.IPerson
        {
            public Person(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // Both values are stored as posted, and Add must be able to parse them as
                    // Guids.
                    item["P2218_15_119"] = context.Request.Form["AlbumID"];
                    item["P2218_15_120"] = context.Request.Form["PersonID"];
                    result = Add(item);
                }
                else if (operation == "Delete")
                {
                    string id = context.Request.QueryString["ID"];
                    // When ID is present, it is a '|' list of inner link IDs. Without it, the link
                    // is removed by the AlbumID and PersonID pair, both of which must be valid
                    // Guid text.
                    if (id != null)
                    {
                        string[] ids = id.Split('|');
                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(ids[i])) Delete(Convert.ToInt32(ids[i]));
                        }
                    }
                    else
                    {
                        Guid albumID = new Guid(context.Request.QueryString["AlbumID"]);
                        Guid personID = new Guid(context.Request.QueryString["PersonID"]);
                        Delete(albumID,personID);
                    }
                }
                else if (operation == "List")
                {
                    string value = null;

                    // Same -1 defaults and unchanged Condition and Sort as the album List.
                    int page = -1;
                    value = context.Request.QueryString["Page"];
                    if (value != null) page = Convert.ToInt32(value);

                    int pageSize = -1;
                    value = context.Request.QueryString["PageSize"];
                    if (value != null) pageSize = Convert.ToInt32(value);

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

            public int GetInnerIDFromGuid(Guid guid)
            {
                return Dal.GetInnerIDFromGuid(guid);
            }

            public Guid GetGuidFromInnerID(object id)
            {
                return Dal.GetGuidFromInnerID(id);
            }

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
            /// P2218_15_117 is the link's own Guid, created when it is missing or empty. The album
            /// and person keys are converted to Guid when given as text. Returns the link Guid, and
            /// no page refresh is made.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                if (!item.ContainsKey("P2218_15_117") ||
                    item["P2218_15_117"].ToString() == string.Empty)
                {
                    item["P2218_15_117"] = Guid.NewGuid();
                }
                else if (!(item["P2218_15_117"] is Guid))
                {
                    item["P2218_15_117"] = new Guid(item["P2218_15_117"].ToString());
                }

                // Both keys must be present, since they are read without a ContainsKey test.
                if (!(item["P2218_15_119"] is Guid))
                {
                    item["P2218_15_119"] = new Guid(item["P2218_15_119"].ToString());
                }

                if (!(item["P2218_15_120"] is Guid))
                {
                    item["P2218_15_120"] = new Guid(item["P2218_15_120"].ToString());
                }

                Dal.Add(item);

                return (Guid)item["P2218_15_117"];
            }

            /// <summary>
            /// Links are only added or deleted, never edited; this always throws
            /// NotSupportedException.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                Dal.Delete(id);
            }

            /// <summary>
            /// Removing by pair checks the right against Guid.Empty because no single record is
            /// known here.
            /// </summary>
            public void Delete(Guid albumID, Guid personID)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                Dal.Delete(albumID,personID);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }

                return Dal.List(page, pageSize, condition, sort);
            }

            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// Passes through with no condition parameter and no rights check. GetFilterRecordCount
            /// pairs with it for paging.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return Dal.GetFilterRecordCount();
            }

            #region Child

            /// <summary>
            /// Same double cast as the album Dal property, to the person-link interface.
            /// </summary>
            private QuanoRen.PictureModule.Dal.Album.IPerson Dal
            {
                get
                {
                    return (QuanoRen.PictureModule.Dal.Album.IPerson)(object)DalBase;
                }
            }

            #endregion
        }

        /// <summary>
        /// Same shape as Person, for album-to-tag links. P2218_2_77 is the link Guid, P2218_2_79
        /// the album and P2218_2_80 the tag.
        /// </summary>
        public class Tag : DbObjectBase, QuanoRen.PictureModule.Album.ITag
        {
            public Tag(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // AlbumID and TagID are stored as posted, and Add parses them as Guids.
                    item["P2218_2_79"] = context.Request.Form["AlbumID"];
                    item["P2218_2_80"] = context.Request.Form["TagID"];
                    result = Add(item);
                }
                else if (operation == "Delete")
                {
                    // Either a '|' list of inner link IDs, or, when ID is absent, an AlbumID and
                    // TagID pair given as Guid text.
                    string id = context.Request.QueryString["ID"];
                    if (id != null)
                    {
                        string[] ids = id.Split('|');
                        for (int i = 0; i < ids.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(ids[i])) Delete(Convert.ToInt32(ids[i]));
                        }
                    }
                    else
                    {
                        Guid albumID = new Guid(context.Request.QueryString["AlbumID"]);
                        Guid tagID= new Guid(context.Request.QueryString["TagID"]);
                        Delete(albumID,tagID);
                    }
                }
                else if (operation == "List")
                {
                    string value = null;

                    int page = -1;
                    value = context.Request.QueryString["Page"];
                    if (value != null) page = Convert.ToInt32(value);

                    int pageSize = -1;
                    value = context.Request.QueryString["PageSize"];
                    if (value != null) pageSize = Convert.ToInt32(value);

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

            public int GetInnerIDFromGuid(Guid guid)
            {
                return Dal.GetInnerIDFromGuid(guid);
            }

            public Guid GetGuidFromInnerID(object id)
            {
                return Dal.GetGuidFromInnerID(id);
            }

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
            /// Creates the link Guid when it is missing or empty and converts the album and tag
            /// values to Guid. Stores the item and returns the link Guid.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                if (!item.ContainsKey("P2218_2_77") ||
                    item["P2218_2_77"].ToString() == string.Empty)
                {
                    item["P2218_2_77"] = Guid.NewGuid();
                }
                else if (!(item["P2218_2_77"] is Guid))
                {
                    item["P2218_2_77"] = new Guid(item["P2218_2_77"].ToString());
                }

                if (!(item["P2218_2_79"] is Guid))
                {
                    item["P2218_2_79"] = new Guid(item["P2218_2_79"].ToString());
                }

                if (!(item["P2218_2_80"] is Guid))
                {
                    item["P2218_2_80"] = new Guid(item["P2218_2_80"].ToString());
                }

                Dal.Add(item);

                return (Guid)item["P2218_2_77"];
            }

            /// <summary>
            /// Tag links cannot be edited; this always throws NotSupportedException.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                Dal.Delete(id);
            }

            /// <summary>
            /// Deletes by album and tag pair after a right check against Guid.Empty.
            /// </summary>
            public void Delete(Guid albumID, Guid tagID)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                Dal.Delete(albumID,tagID);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }

                return Dal.List(page, pageSize, condition, sort);
            }

            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return Dal.GetFilterRecordCount();
            }

            #region Child

            /// <summary>
            /// Same double cast as above, to the tag-link interface.
            /// </summary>
            private QuanoRen.PictureModule.Dal.Album.ITag Dal
            {
                get
                {
                    return (QuanoRen.PictureModule.Dal.Album.ITag)(object)DalBase;
                }
            }

            #endregion
        }
    }
}
