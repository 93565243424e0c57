/*
 * Handles requests for classified info records and keeps their generated pages current.
 * ExecuteService reads the Operation query value, copies the posted form fields it knows into a
 * dictionary under column keys, and calls the matching public method. Add and Modify first
 * normalise that dictionary: empty text becomes DBNull, ID text becomes a Guid, time text becomes
 * a DateTime, and the user and client address are stamped. They then pass it to the data layer,
 * which they reach through the Dal property. Most methods that change a record then call
 * SmartUpdate, which refreshes the record's pages and those of its category and region chains.
 * NortefenUpload sends the two upload phases to UploadPicture or UploadThumbnail, which name the
 * file, remove replaced files and can add a watermark or make a thumbnail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.IO;
using System.Drawing;

using QuanoRen.ClassifiedsModule.Dal;

namespace QuanoRen.ClassifiedsModule.Bll
{
    /// <summary>
    /// InstanceID, Lang, CheckRight, Manager, ValidateRight and DalBase come from DbObjectBase. The
    /// CheckRight flag set at construction decides whether each guarded public method calls
    /// ValidateRight before it touches data.
    /// </summary>
    public class Info : DbObjectBase, IInfo
    {
        /// <summary>
        /// All four arguments go to DbObjectBase unchanged. Passing false for checkRight turns off
        /// every ValidateRight call below that is wrapped in an if (this.CheckRight) test.
        /// </summary>
        public Info(int instanceID, String lang, Boolean checkRight, String database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        /// <summary>
        /// Returns the new Guid for Add, the converted ID for the two lookup operations, a
        /// DataTable for List and an int for GetHitCount. Every other operation returns null. The
        /// ID, From and To query values must be numeric where they go through Convert.ToInt32;
        /// non-numeric text throws a FormatException.
        /// </summary>
        public override Object ExecuteService(HttpContext context)
        {
            Object ret = null;

            // The comparisons below use ==, so they are case-sensitive. An Operation of "add" or a
            // missing Operation (null) reaches the final else and throws.
            String operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // A field is copied only when it is present in the posted form, so an absent field
                // leaves its key out and Add then applies its own default. A field that is present
                // but empty is kept as an empty string, which Add turns into DBNull for most keys.
                Dictionary<String, Object> item = new Dictionary<String, Object>();
                // The same variable v is reused for every field. Each assignment is tested on its
                // own line, so one missing field never blocks the others.
                String v = null;
                v = context.Request.Form["RegionID"]; if (v != null) { item["P2616_1_6"] = v; }
                // Language-dependent text keys carry this.Lang as a suffix. With Lang "en", for
                // example, RegionName is stored under "P2616_1_7en", and Add and Modify look up
                // that same suffixed key when they normalise it.
                v = context.Request.Form["RegionName"]; if (v != null) { item["P2616_1_7" + this.Lang] = v; }
                v = context.Request.Form["RegionPageGenerate"]; if (v != null) { item["P2616_1_10"] = v; }
                v = context.Request.Form["RegionPageTemplate"]; if (v != null) { item["P2616_1_9"] = v; }
                v = context.Request.Form["RegionPageID"]; if (v != null) { item["P2616_1_12"] = v; }
                v = context.Request.Form["RegionPageExtension"]; if (v != null) { item["P2616_1_11"] = v; }
                // CategoryID goes to P2616_1_13, which Add and Modify parse into a Guid or DBNull.
                // CategoryPageID goes to P2616_1_17, which SmartUpdate uses to find the category
                // pages to refresh.
                v = context.Request.Form["CategoryID"]; if (v != null) { item["P2616_1_13"] = v; }
                v = context.Request.Form["CategoryName"]; if (v != null) { item["P2616_1_14" + this.Lang] = v; }
                v = context.Request.Form["CategoryPageGenerate"]; if (v != null) { item["P2616_1_15"] = v; }
                v = context.Request.Form["CategoryPageTemplate"]; if (v != null) { item["P2616_1_16"] = v; }
                v = context.Request.Form["CategoryPageID"]; if (v != null) { item["P2616_1_17"] = v; }
                v = context.Request.Form["CategoryPageExtension"]; if (v != null) { item["P2616_1_18"] = v; }
                v = context.Request.Form["Title"]; if (v != null) { item["P2616_1_19" + this.Lang] = v; }
                v = context.Request.Form["Style"]; if (v != null) { item["P2616_1_20"] = v; }
                v = context.Request.Form["Name"]; if (v != null) { item["P2616_1_21" + this.Lang] = v; }
                v = context.Request.Form["QQ"]; if (v != null) { item["P2616_1_22"] = v; }
                v = context.Request.Form["Email"]; if (v != null) { item["P2616_1_23"] = v; }
                v = context.Request.Form["Phone"]; if (v != null) { item["P2616_1_24"] = v; }
                v = context.Request.Form["Mobile"]; if (v != null) { item["P2616_1_25"] = v; }
                v = context.Request.Form["Thumbnail"]; if (v != null) { item["P2616_1_26"] = v; }
                v = context.Request.Form["Picture"]; if (v != null) { item["P2616_1_27"] = v; }
                v = context.Request.Form["Content"]; if (v != null) { item["P2616_1_28" + this.Lang] = v; }
                // ExpirationTime and RefreshTime stay strings here. Add turns them into DateTime
                // values, but an empty ExpirationTime becomes DBNull while an empty RefreshTime
                // becomes the current time.
                v = context.Request.Form["ExpirationTime"]; if (v != null) { item["P2616_1_30"] = v; }
                v = context.Request.Form["RefreshTime"]; if (v != null) { item["P2616_1_31"] = v; }
                // Add and Modify never convert HitCount, Recommend, Hold, IsDeleted or the flag
                // fields that follow. These reach the data layer as the posted strings.
                v = context.Request.Form["HitCount"]; if (v != null) { item["P2616_1_32"] = v; }
                v = context.Request.Form["Recommend"]; if (v != null) { item["P2616_1_33"] = v; }
                v = context.Request.Form["Hold"]; if (v != null) { item["P2616_1_34"] = v; }
                // Add and Modify read IsChecked under P2616_1_35. When the rights check is on, any
                // value other than empty, "0" or "false" in any case also requires the Check
                // right.
                v = context.Request.Form["IsChecked"]; if (v != null) { item["P2616_1_35"] = v; }
                v = context.Request.Form["IsDeleted"]; if (v != null) { item["P2616_1_36"] = v; }
                // Add keeps the posted CreatorID only when Manager.User is null. Otherwise it
                // overwrites both CreatorID and Creator with the logged-in user's ID and name.
                v = context.Request.Form["CreatorID"]; if (v != null) { item["P2616_1_37"] = v; }
                v = context.Request.Form["Creator"]; if (v != null) { item["P2616_1_38"] = v; }
                v = context.Request.Form["CreateTime"]; if (v != null) { item["P2616_1_39"] = v; }
                // Add passes UpdatorID and Updator through as posted. Modify parses a posted
                // UpdatorID into a Guid, or stamps the current user's ID and name when none is
                // posted.
                v = context.Request.Form["UpdatorID"]; if (v != null) { item["P2616_1_41"] = v; }
                v = context.Request.Form["Updator"]; if (v != null) { item["P2616_1_42"] = v; }
                v = context.Request.Form["UpdateTime"]; if (v != null) { item["P2616_1_43"] = v; }
                // The four Page* fields go to the keys P2616_1_45 to P2616_1_48. SmartUpdate
                // passes these keys to base.SmartUpdate in the order PageID, PageExtension,
                // PageGenerate, PageTemplate.
                v = context.Request.Form["PageGenerate"]; if (v != null) { item["P2616_1_45"] = v; }
                v = context.Request.Form["PageTemplate"]; if (v != null) { item["P2616_1_46"] = v; }
                v = context.Request.Form["PageID"]; if (v != null) { item["P2616_1_47"] = v; }
                v = context.Request.Form["PageExtension"]; if (v != null) { item["P2616_1_48"] = v; }
                v = context.Request.Form["PageUrl"]; if (v != null) { item["P2616_1_49"] = v; }
                v = context.Request.Form["MetaKeywords"]; if (v != null) { item["P2616_1_50" + this.Lang] = v; }
                v = context.Request.Form["MetaDescription"]; if (v != null) { item["P2616_1_51" + this.Lang] = v; }
                // IsRecommended and IsHeld go to P2616_1_114 and P2616_1_115, the same keys that
                // Recommend/UnRecommend and Hold/UnHold set to true or false.
                v = context.Request.Form["IsRecommended"]; if (v != null) { item["P2616_1_114"] = v; }
                v = context.Request.Form["IsHeld"]; if (v != null) { item["P2616_1_115"] = v; }

                // Add changes this dictionary in place and returns the record's Guid stored under
                // P2616_1_2, which becomes the response value.
                ret = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Modify takes the inner integer ID, not the Guid. Convert.ToInt32 of a missing
                // (null) ID gives 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // The mapping matches Add exactly. Only the posted fields end up in changes, so a
                // partial form updates only those columns.
                Dictionary<String, Object> changes = new Dictionary<String, Object>();
                String v = null;
                v = context.Request.Form["RegionID"]; if (v != null) { changes["P2616_1_6"] = v; }
                v = context.Request.Form["RegionName"]; if (v != null) { changes["P2616_1_7" + this.Lang] = v; }
                v = context.Request.Form["RegionPageGenerate"]; if (v != null) { changes["P2616_1_10"] = v; }
                v = context.Request.Form["RegionPageTemplate"]; if (v != null) { changes["P2616_1_9"] = v; }
                v = context.Request.Form["RegionPageID"]; if (v != null) { changes["P2616_1_12"] = v; }
                v = context.Request.Form["RegionPageExtension"]; if (v != null) { changes["P2616_1_11"] = v; }
                v = context.Request.Form["CategoryID"]; if (v != null) { changes["P2616_1_13"] = v; }
                v = context.Request.Form["CategoryName"]; if (v != null) { changes["P2616_1_14" + this.Lang] = v; }
                v = context.Request.Form["CategoryPageGenerate"]; if (v != null) { changes["P2616_1_15"] = v; }
                v = context.Request.Form["CategoryPageTemplate"]; if (v != null) { changes["P2616_1_16"] = v; }
                v = context.Request.Form["CategoryPageID"]; if (v != null) { changes["P2616_1_17"] = v; }
                v = context.Request.Form["CategoryPageExtension"]; if (v != null) { changes["P2616_1_18"] = v; }
                v = context.Request.Form["Title"]; if (v != null) { changes["P2616_1_19" + this.Lang] = v; }
                v = context.Request.Form["Style"]; if (v != null) { changes["P2616_1_20"] = v; }
                v = context.Request.Form["Name"]; if (v != null) { changes["P2616_1_21" + this.Lang] = v; }
                v = context.Request.Form["QQ"]; if (v != null) { changes["P2616_1_22"] = v; }
                v = context.Request.Form["Email"]; if (v != null) { changes["P2616_1_23"] = v; }
                v = context.Request.Form["Phone"]; if (v != null) { changes["P2616_1_24"] = v; }
                v = context.Request.Form["Mobile"]; if (v != null) { changes["P2616_1_25"] = v; }
                v = context.Request.Form["Thumbnail"]; if (v != null) { changes["P2616_1_26"] = v; }
                v = context.Request.Form["Picture"]; if (v != null) { changes["P2616_1_27"] = v; }
                v = context.Request.Form["Content"]; if (v != null) { changes["P2616_1_28" + this.Lang] = v; }
                v = context.Request.Form["ExpirationTime"]; if (v != null) { changes["P2616_1_30"] = v; }
                v = context.Request.Form["RefreshTime"]; if (v != null) { changes["P2616_1_31"] = v; }
                v = context.Request.Form["HitCount"]; if (v != null) { changes["P2616_1_32"] = v; }
                v = context.Request.Form["Recommend"]; if (v != null) { changes["P2616_1_33"] = v; }
                v = context.Request.Form["Hold"]; if (v != null) { changes["P2616_1_34"] = v; }
                v = context.Request.Form["IsChecked"]; if (v != null) { changes["P2616_1_35"] = v; }
                v = context.Request.Form["IsDeleted"]; if (v != null) { changes["P2616_1_36"] = v; }
                v = context.Request.Form["CreatorID"]; if (v != null) { changes["P2616_1_37"] = v; }
                v = context.Request.Form["Creator"]; if (v != null) { changes["P2616_1_38"] = v; }
                v = context.Request.Form["CreateTime"]; if (v != null) { changes["P2616_1_39"] = v; }
                v = context.Request.Form["UpdatorID"]; if (v != null) { changes["P2616_1_41"] = v; }
                v = context.Request.Form["Updator"]; if (v != null) { changes["P2616_1_42"] = v; }
                v = context.Request.Form["UpdateTime"]; if (v != null) { changes["P2616_1_43"] = v; }
                v = context.Request.Form["PageGenerate"]; if (v != null) { changes["P2616_1_45"] = v; }
                v = context.Request.Form["PageTemplate"]; if (v != null) { changes["P2616_1_46"] = v; }
                v = context.Request.Form["PageID"]; if (v != null) { changes["P2616_1_47"] = v; }
                v = context.Request.Form["PageExtension"]; if (v != null) { changes["P2616_1_48"] = v; }
                v = context.Request.Form["PageUrl"]; if (v != null) { changes["P2616_1_49"] = v; }
                v = context.Request.Form["MetaKeywords"]; if (v != null) { changes["P2616_1_50" + this.Lang] = v; }
                v = context.Request.Form["MetaDescription"]; if (v != null) { changes["P2616_1_51" + this.Lang] = v; }
                v = context.Request.Form["IsRecommended"]; if (v != null) { changes["P2616_1_114"] = v; }
                v = context.Request.Form["IsHeld"]; if (v != null) { changes["P2616_1_115"] = v; }

                // Modify returns nothing, so ret stays null for this operation.
                this.Modify(id, changes);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The ID here must be Guid text. Malformed text makes the Guid constructor throw a
                // FormatException before the data layer is reached.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                ret = this.GetInnerIDFromGuid(id);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                ret = this.GetGuidFromInnerID(id);
            }
            else if (operation == "Delete")
            {
                // Several IDs can be sent at once, joined with '|'. For example, "3|7||9" splits
                // into "3", "7", "" and "9", and the empty piece is skipped by the check below.
                string idString = context.Request.QueryString["ID"];
                string[] ids = idString.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        // For each non-empty ID at index one or higher, the current data-layer
                        // work is ended and a new one begun before the delete. The new work gets
                        // the same instance, language and right flag, with String.Empty as the
                        // last argument. The test is on the index, so with "|5" the delete of 5
                        // already runs in restarted work.
                        if (i > 0)
                        {
                            this.Dal.EndWork();
                            this.Dal.BeginWork(this.InstanceID, this.Lang, this.CheckRight, String.Empty);
                        }
                        // Delete removes the record's uploaded files and refreshes its pages
                        // before it deletes the row.
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Recycle")
            {
                // Unlike Delete, this loop and the similar loops below run every ID in the same
                // data-layer work without restarting it between items.
                string idString = context.Request.QueryString["ID"];
                string[] ids = idString.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        // Recycle sets the P2616_1_36 key (the IsDeleted field) to true, so the
                        // row stays and Recover can later set it back to false.
                        this.Recycle(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Recover")
            {
                string idString = context.Request.QueryString["ID"];
                string[] ids = idString.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        this.Recover(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Check")
            {
                string idString = context.Request.QueryString["ID"];
                string[] ids = idString.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        // Check and UnCheck set P2616_1_35 to true or false for each ID in the
                        // list. Each change is followed by its own SmartUpdate.
                        this.Check(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "UnCheck")
            {
                string idString = context.Request.QueryString["ID"];
                string[] ids = idString.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        this.UnCheck(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Recommend")
            {
                string idString = context.Request.QueryString["ID"];
                string[] ids = idString.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        // Recommend and UnRecommend set P2616_1_114 for each listed ID. The
                        // MoveRecommend operation further down takes exactly two IDs instead of a
                        // list.
                        this.Recommend(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "UnRecommend")
            {
                string idString = context.Request.QueryString["ID"];
                string[] ids = idString.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        this.UnRecommend(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Hold")
            {
                string idString = context.Request.QueryString["ID"];
                string[] ids = idString.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        // Hold and UnHold set P2616_1_115 for each listed ID, in the same way the
                        // recommend pair sets P2616_1_114.
                        this.Hold(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "UnHold")
            {
                string idString = context.Request.QueryString["ID"];
                string[] ids = idString.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        this.UnHold(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "MoveRecommend")
            {
                // From and To are inner integer IDs. A missing value converts to 0 and is passed
                // to the data layer as 0.
                int fromID = Convert.ToInt32(context.Request.QueryString["From"]);
                int toID = Convert.ToInt32(context.Request.QueryString["To"]);
                // The data layer does the move. Only the From record's pages are then refreshed.
                this.MoveRecommend(fromID, toID);
            }
            else if (operation == "MoveHold")
            {
                int fromID = Convert.ToInt32(context.Request.QueryString["From"]);
                int toID = Convert.ToInt32(context.Request.QueryString["To"]);
                this.MoveHold(fromID, toID);
            }
            else if (operation == "List")
            {
                String v = null;

                // Page and PageSize default to -1 when absent. They are passed to Dal.List
                // unchanged, and this method does no range check.
                int page = -1;
                v = context.Request.QueryString["Page"];
                if (v != null) { page = Convert.ToInt32(v); }

                int pageSize = -1;
                v = context.Request.QueryString["PageSize"];
                if (v != null) { pageSize = Convert.ToInt32(v); }

                // Condition and Sort are read raw from the query string and are null when absent.
                // They go to Dal.List without any change here.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                ret = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                this.IncrementHitCount(id);
            }
            else if (operation == "GetHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                ret = this.GetHitCount(id);
            }
            else if (operation == "Replace")
            {
                // Unlike the other operations, Replace reads its three arguments from the posted
                // form rather than the query string.
                String property = context.Request.Form["Property"];
                String from = context.Request.Form["From"];
                String to = context.Request.Form["To"];
                this.Replace(property, from, to);
            }
            else
            {
                // An unknown or missing operation ends here with an exception, so the caller gets
                // no partial result.
                throw new Exception("lang_header_param");
            }

            return ret;
        }

        /// <summary>
        /// Routes an upload step by the Operation query value. The handler may rewrite uploadFile
        /// through the ref parameter, and isLast selects which of its two phases runs.
        /// </summary>
        public override void NortefenUpload(String fieldName, ref String uploadFile, Boolean isLast)
        {
            // The operation comes from HttpContext.Current, so this method needs a live HTTP
            // request. It does not receive a context argument the way ExecuteService does.
            String operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
            {
                this.UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else if (operation == "UploadThumbnail")
            {
                this.UploadThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// Reloads the record, refreshes its own page, and unless justObject is set also refreshes
        /// its category and region pages together with every ancestor of each. It always ends with
        /// a call to base.SmartUpdate that passes null for every argument. Because it reloads the
        /// record, callers must run it after their data change and before any delete.
        /// </summary>
        private void SmartUpdate(Object id, Boolean justObject)
        {
            { this.Dal.CheckRight = false; }
            // Dal.CheckRight is switched off just before this reload, and this method does not
            // switch it back on.
            Dictionary<String, Object> item = this.Dal.Get(id);
            // The arguments are the "Info" type name, then the values stored for PageID,
            // PageExtension, PageGenerate and PageTemplate.
            base.SmartUpdate("Info", item["P2616_1_47"], item["P2616_1_48"], item["P2616_1_45"], item["P2616_1_46"], justObject);
            if (!justObject)
            {
                // The category pages are refreshed only when CategoryPageID (P2616_1_17) is not
                // DBNull. Add and Modify store DBNull there when the posted value is empty.
                if (!Convert.IsDBNull(item["P2616_1_17"]))
                {
                    // The category page uses the record's copies of CategoryPageID,
                    // CategoryPageExtension, CategoryPageGenerate and CategoryPageTemplate.
                    base.SmartUpdate("Category", item["P2616_1_17"], item["P2616_1_18"],
                        item["P2616_1_15"], item["P2616_1_16"], false);

                    // The category object is created with its rights check off, and the using
                    // block disposes it after the walk.
                    using (ICategory category = (ICategory)this.Manager.CreateObject("Category", this.InstanceID, this.Lang, false))
                    {
                        // The starting category is looked up by the value stored under P2616_1_17.
                        Dictionary<String, Object> categoryItem = category.Get(item["P2616_1_17"]);
                        // Walks up the category chain until a category's P2616_3_73 equals
                        // Guid.Empty. For example, with C whose parent is B, whose parent is A,
                        // and A's P2616_3_73 empty: C was refreshed above, and the loop fetches
                        // and refreshes B, then A, then stops.
                        while (!Object.Equals(categoryItem["P2616_3_73"], Guid.Empty))
                        {
                            categoryItem = category.Get(categoryItem["P2616_3_73"]);
                            base.SmartUpdate("Category", categoryItem["P2616_3_82"], categoryItem["P2616_3_83"],
                                categoryItem["P2616_3_80"], categoryItem["P2616_3_81"], false);
                        }
                    }
                }

                // The region pages follow the same pattern and are skipped when RegionPageID
                // (P2616_1_12) is DBNull.
                if (!Convert.IsDBNull(item["P2616_1_12"]))
                {
                    // The region page uses the record's RegionPageID, RegionPageExtension,
                    // RegionPageGenerate and RegionPageTemplate values.
                    base.SmartUpdate("Region", item["P2616_1_12"], item["P2616_1_11"],
                        item["P2616_1_10"], item["P2616_1_9"], false);

                    using (IRegion region = (IRegion)this.Manager.CreateObject("Region", this.InstanceID, this.Lang, false))
                    {
                        Dictionary<String, Object> regionItem = region.Get(item["P2616_1_12"]);
                        // Walks the region chain through P2616_2_56 until it reaches Guid.Empty,
                        // refreshing each parent region it fetches. This mirrors the category loop
                        // above.
                        while (!Object.Equals(regionItem["P2616_2_56"], Guid.Empty))
                        {
                            regionItem = region.Get(regionItem["P2616_2_56"]);
                            base.SmartUpdate("Region", regionItem["P2616_2_59"], regionItem["P2616_2_60"],
                                regionItem["P2616_2_57"], regionItem["P2616_2_58"], false);
                        }
                    }
                }
            }
            // This final call with every argument null runs whether justObject was true or false.
            base.SmartUpdate(null, null, null, null, null, null);
        }


        /// <summary>
        /// This is a plain pass-through to the data layer and does no rights check.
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
        /// When rights are checked, the inner ID is first mapped to its Guid, because ValidateRight
        /// works on Guids. The record is then read only if that check returns without throwing.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        /// <summary>
        /// Changes the caller's dictionary in place, so the caller sees the converted values
        /// afterward. It returns the record's Guid. Text values must be strings: the (String) casts
        /// below throw an InvalidCastException for other types, while a null passes IsNullOrEmpty
        /// and becomes DBNull.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                // Adding is checked against Guid.Empty because no record Guid exists yet.
                this.ValidateRight("Add", Guid.Empty);
                //审核状态由有审核权限者设定
                string isChecked = item.ContainsKey("P2616_1_35") ? Convert.ToString(item["P2616_1_35"]) : "";
                // For example, "", "0" and "FALSE" need no extra right, but "1" or "true" also
                // needs the Check right.
                if (isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase)) this.ValidateRight("Check", Guid.Empty);
            }

            // P2616_1_2 gets no value from the form mapping. A caller may supply its own Guid or
            // Guid text, and otherwise a new Guid is generated.
            if (!item.ContainsKey("P2616_1_2") || item["P2616_1_2"].ToString() == String.Empty)
            {
                item["P2616_1_2"] = Guid.NewGuid();
            }
            else if (!(item["P2616_1_2"] is Guid))
            {
                item["P2616_1_2"] = new Guid(item["P2616_1_2"].ToString());
            }


            // RegionID text that is empty or equal to Guid.Empty's text becomes DBNull. Any other
            // text is parsed as a Guid, and malformed text throws a FormatException.
            if (item.ContainsKey("P2616_1_6"))
            {
                string tmp = item["P2616_1_6"].ToString();
                if (tmp == String.Empty || tmp == Guid.Empty.ToString())
                {
                    item["P2616_1_6"] = DBNull.Value;
                }
                else
                {
                    item["P2616_1_6"] = new Guid(tmp);
                }
            }

            // This test and the similar blocks below treat an empty or null string as "no value"
            // and store DBNull. Non-empty text is left unchanged.
            if (item.ContainsKey("P2616_1_7" + this.Lang))
            {
                string value = ((String)item["P2616_1_7" + this.Lang]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_7" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_10"))
            {
                string value = ((String)item["P2616_1_10"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_10"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_9"))
            {
                string value = ((String)item["P2616_1_9"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_9"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_12"))
            {
                string value = ((String)item["P2616_1_12"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_12"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_11"))
            {
                string value = ((String)item["P2616_1_11"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_11"] = DBNull.Value;
                }
            }

            // CategoryID is handled the same way as RegionID above: empty text becomes DBNull, and
            // anything else is parsed as a Guid.
            if (item.ContainsKey("P2616_1_13"))
            {
                string tmp = item["P2616_1_13"].ToString();
                if (tmp == String.Empty || tmp == Guid.Empty.ToString())
                {
                    item["P2616_1_13"] = DBNull.Value;
                }
                else
                {
                    item["P2616_1_13"] = new Guid(tmp);
                }
            }

            if (item.ContainsKey("P2616_1_14" + this.Lang))
            {
                string value = ((String)item["P2616_1_14" + this.Lang]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_14" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_15"))
            {
                string value = ((String)item["P2616_1_15"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_15"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_16"))
            {
                string value = ((String)item["P2616_1_16"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_16"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_17"))
            {
                string value = ((String)item["P2616_1_17"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_17"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_18"))
            {
                string value = ((String)item["P2616_1_18"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_18"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_20"))
            {
                string value = ((String)item["P2616_1_20"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_20"] = DBNull.Value;
                }
            }

            // An existing DateTime is kept. Null or empty becomes DBNull, and other text is parsed
            // with Convert.ToDateTime under the current culture.
            if (item.ContainsKey("P2616_1_30") && !(item["P2616_1_30"] is DateTime))
            {
                if (item["P2616_1_30"] == null || item["P2616_1_30"].ToString() == String.Empty)
                {
                    item["P2616_1_30"] = DBNull.Value;
                }
                else
                {
                    item["P2616_1_30"] = Convert.ToDateTime(item["P2616_1_30"]);
                }
            }

            // Unlike ExpirationTime, an empty or null RefreshTime is set to the current time
            // rather than DBNull.
            if (item.ContainsKey("P2616_1_31") && !(item["P2616_1_31"] is DateTime))
            {
                if (item["P2616_1_31"] == null || item["P2616_1_31"].ToString() == String.Empty)
                {
                    item["P2616_1_31"] = DateTime.Now;
                }
                else
                {
                    item["P2616_1_31"] = Convert.ToDateTime(item["P2616_1_31"]);
                }
            }

            // The language-suffixed MetaKeywords and MetaDescription keys follow the same
            // empty-to-DBNull rule as the other text fields.
            if (item.ContainsKey("P2616_1_50" + this.Lang))
            {
                string value = ((String)item["P2616_1_50" + this.Lang]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_50" + this.Lang] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_51" + this.Lang))
            {
                string value = ((String)item["P2616_1_51" + this.Lang]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_51" + this.Lang] = DBNull.Value;
                }
            }

            // The Page* keys are normalised here as well. Whether P2616_1_47 is present at all
            // later decides whether Add calls SmartUpdate.
            if (item.ContainsKey("P2616_1_45"))
            {
                string value = ((String)item["P2616_1_45"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_45"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_46"))
            {
                string value = ((String)item["P2616_1_46"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_46"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_47"))
            {
                string value = ((String)item["P2616_1_47"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_47"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_48"))
            {
                string value = ((String)item["P2616_1_48"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_48"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P2616_1_49"))
            {
                string value = ((String)item["P2616_1_49"]);
                if (String.IsNullOrEmpty(value))
                {
                    item["P2616_1_49"] = DBNull.Value;
                }
            }


            // Applies the creator rule described above. If there is no user and no usable
            // CreatorID, both creator keys stay as posted, or absent if not posted.
            if (this.Manager.User == null && item.ContainsKey("P2616_1_37") && !String.IsNullOrEmpty((string)item["P2616_1_37"]))
            {
                item["P2616_1_37"] = new Guid(item["P2616_1_37"].ToString());
            }
            else
            {
                Dictionary<String, String> user = this.Manager.User;
                if (user != null)
                {
                    item["P2616_1_38"] = user["Name"];
                    item["P2616_1_37"] = new Guid(user["ID"]);
                }
            }

            // A posted CreateTime is parsed. A missing or empty one becomes the current time.
            if (item.ContainsKey("P2616_1_39") && Convert.ToString(item["P2616_1_39"]) != String.Empty)
            {
                item["P2616_1_39"] = Convert.ToDateTime(item["P2616_1_39"]);
            }
            else
            {
                item["P2616_1_39"] = DateTime.Now;
            }
            // P2616_1_40 and P2616_1_44 are both filled from HttpContext.Current, so Add needs a
            // live request even when it is called from code outside ExecuteService.
            item["P2616_1_40"] = HttpContext.Current.Request.UserHostAddress;

            // The update time follows the same rule as the create time, so a new record gets both
            // times set when neither is posted.
            if (item.ContainsKey("P2616_1_43") && Convert.ToString(item["P2616_1_43"]) != String.Empty)
            {
                item["P2616_1_43"] = Convert.ToDateTime(item["P2616_1_43"]);
            }
            else
            {
                item["P2616_1_43"] = DateTime.Now;
            }
            item["P2616_1_44"] = HttpContext.Current.Request.UserHostAddress;

            // The data layer receives the fully normalised dictionary, including the Guid key, the
            // times and the client address.
            this.Dal.Add(item);

            // The pages are refreshed only when a PageID key was supplied, even if its value is
            // DBNull. The new Guid, not an inner ID, is passed as the id.
            if (item.ContainsKey("P2616_1_47"))
            {
                this.SmartUpdate(item["P2616_1_2"], false);
            }

            // The cast always succeeds, because P2616_1_2 was set to a Guid above.
            return (Guid)item["P2616_1_2"];
        }

        /// <summary>
        /// Takes the inner ID and applies the same empty-to-DBNull, Guid and time conversions as
        /// Add, and also changes the dictionary in place. It never sets the creator fields or
        /// P2616_1_2, and it always refreshes the pages afterward.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                // The record Guid is looked up first so that both the Modify right and any Check
                // right are validated against this record.
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Modify", guid);
                //审核状态由有审核权限者设定
                string isChecked = changes.ContainsKey("P2616_1_35") ? Convert.ToString(changes["P2616_1_35"]) : "";
                if (isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase)) this.ValidateRight("Check", guid);
            }

            // RegionID and CategoryID follow the same Guid-or-DBNull rule as in Add, so a posted
            // empty value clears the link.
            if (changes.ContainsKey("P2616_1_6"))
            {
                string tmp = changes["P2616_1_6"].ToString();
                if (tmp == String.Empty || tmp == Guid.Empty.ToString())
                {
                    changes["P2616_1_6"] = DBNull.Value;
                }
                else
                {
                    changes["P2616_1_6"] = new Guid(tmp);
                }
            }

            if (changes.ContainsKey("P2616_1_7" + this.Lang))
            {
                string value = ((String)changes["P2616_1_7" + this.Lang]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_7" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_10"))
            {
                string value = ((String)changes["P2616_1_10"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_10"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_9"))
            {
                string value = ((String)changes["P2616_1_9"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_9"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_12"))
            {
                string value = ((String)changes["P2616_1_12"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_12"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_11"))
            {
                string value = ((String)changes["P2616_1_11"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_11"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_13"))
            {
                string tmp = changes["P2616_1_13"].ToString();
                if (tmp == String.Empty || tmp == Guid.Empty.ToString())
                {
                    changes["P2616_1_13"] = DBNull.Value;
                }
                else
                {
                    changes["P2616_1_13"] = new Guid(tmp);
                }
            }

            if (changes.ContainsKey("P2616_1_14" + this.Lang))
            {
                string value = ((String)changes["P2616_1_14" + this.Lang]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_14" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_15"))
            {
                string value = ((String)changes["P2616_1_15"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_15"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_16"))
            {
                string value = ((String)changes["P2616_1_16"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_16"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_17"))
            {
                string value = ((String)changes["P2616_1_17"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_17"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_18"))
            {
                string value = ((String)changes["P2616_1_18"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_18"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_20"))
            {
                string value = ((String)changes["P2616_1_20"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_20"] = DBNull.Value;
                }
            }

            // ExpirationTime and RefreshTime follow the same rules as in Add: empty becomes DBNull
            // for the first and the current time for the second.
            if (changes.ContainsKey("P2616_1_30") && !(changes["P2616_1_30"] is DateTime))
            {
                if (changes["P2616_1_30"] == null || changes["P2616_1_30"].ToString() == String.Empty)
                {
                    changes["P2616_1_30"] = DBNull.Value;
                }
                else
                {
                    changes["P2616_1_30"] = Convert.ToDateTime(changes["P2616_1_30"]);
                }
            }

            if (changes.ContainsKey("P2616_1_31") && !(changes["P2616_1_31"] is DateTime))
            {
                if (changes["P2616_1_31"] == null || changes["P2616_1_31"].ToString() == String.Empty)
                {
                    changes["P2616_1_31"] = DateTime.Now;
                }
                else
                {
                    changes["P2616_1_31"] = Convert.ToDateTime(changes["P2616_1_31"]);
                }
            }

            if (changes.ContainsKey("P2616_1_50" + this.Lang))
            {
                string value = ((String)changes["P2616_1_50" + this.Lang]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_50" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_51" + this.Lang))
            {
                string value = ((String)changes["P2616_1_51" + this.Lang]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_51" + this.Lang] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_45"))
            {
                string value = ((String)changes["P2616_1_45"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_45"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_46"))
            {
                string value = ((String)changes["P2616_1_46"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_46"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_47"))
            {
                string value = ((String)changes["P2616_1_47"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_47"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_48"))
            {
                string value = ((String)changes["P2616_1_48"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_48"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P2616_1_49"))
            {
                string value = ((String)changes["P2616_1_49"]);
                if (String.IsNullOrEmpty(value))
                {
                    changes["P2616_1_49"] = DBNull.Value;
                }
            }


            // Unlike Add's creator handling, a posted UpdatorID is parsed even when a user is
            // logged in, and it wins over the user. With no posted ID and no user, the updater
            // columns are left unchanged.
            if (changes.ContainsKey("P2616_1_41"))
            {
                changes["P2616_1_41"] = new Guid(changes["P2616_1_41"].ToString());
            }
            else
            {
                Dictionary<String, String> user = this.Manager.User;
                if (user != null)
                {
                    changes["P2616_1_42"] = user["Name"];
                    changes["P2616_1_41"] = new Guid(user["ID"]);
                }
            }

            // UpdateTime is converted only when it was posted; otherwise it keeps its stored
            // value. A posted empty string reaches Convert.ToDateTime and throws a
            // FormatException, whereas Add substitutes the current time.
            if (changes.ContainsKey("P2616_1_43"))
            {
                changes["P2616_1_43"] = Convert.ToDateTime(changes["P2616_1_43"]);
            }

            // The client address is stamped on every modification, whatever fields were posted.
            changes["P2616_1_44"] = HttpContext.Current.Request.UserHostAddress;

            // The data must be saved before SmartUpdate, because SmartUpdate reloads the record
            // and builds its pages from the stored values.
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// Recycling only sets the P2616_1_36 flag to true. The row and its files stay in place,
        /// unlike Delete.
        /// </summary>
        public void Recycle(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recycle", guid);
            }

            Dictionary<String, Object> changes = new Dictionary<string, object>();
            changes["P2616_1_36"] = true;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// Recover clears the same flag to false, which reverses Recycle.
        /// </summary>
        public void Recover(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recover", guid);
            }

            Dictionary<String, Object> changes = new Dictionary<string, object>();
            changes["P2616_1_36"] = false;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id, false);
        }
        

        /// <summary>
        /// Removes the record's thumbnail and picture files, but only those inside the configured
        /// upload folders. It then refreshes the pages and finally deletes the row.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Delete", guid);
            }

            Dictionary<String, String> config = null;
            // The instance settings supply the upload folders that IsUploadedFile compares
            // against. The config object is disposed as soon as they have been read.
            using (InstanceConfig instanceConfig = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                config = instanceConfig.GetBasicSettings();
            }

            Dictionary<String, Object> item = this.Dal.Get(id);
            // DBNull.ToString() gives "", which does not start with "/", so IsUploadedFile returns
            // false and no file is touched when the field is empty.
            String fileName = item["P2616_1_26"].ToString();
            if (this.IsUploadedFile(fileName, config) && File.Exists(this.Manager.MapPath(fileName)))
            {
                File.Delete(this.Manager.MapPath(fileName));
            }
            fileName = item["P2616_1_27"].ToString();
            if (this.IsUploadedFile(fileName, config) && File.Exists(this.Manager.MapPath(fileName)))
            {
                File.Delete(this.Manager.MapPath(fileName));
            }

            // SmartUpdate runs before Dal.Delete because it reloads the record with Dal.Get. Once
            // the row is gone, that reload would have nothing to read.
            this.SmartUpdate(id, false);
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Check needs the Check right on this record and sets P2616_1_35 to true. This is the same
        /// key whose posted value makes Add and Modify demand that right.
        /// </summary>
        public void Check(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }
            Dictionary<String, Object> changes = new Dictionary<string, object>();
            changes["P2616_1_35"] = true;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id, false);
        }

        public void UnCheck(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnCheck", guid);
            }
            Dictionary<String, Object> changes = new Dictionary<string, object>();
            changes["P2616_1_35"] = false;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// Recommend sets P2616_1_114, the key the IsRecommended form field fills. P2616_1_33,
        /// filled by the Recommend field, is not touched here.
        /// </summary>
        public void Recommend(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Recommend", guid);
            }
            Dictionary<String, Object> changes = new Dictionary<string, object>();
            changes["P2616_1_114"] = true;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id, false);
        }

        public void UnRecommend(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnRecommend", guid);
            }
            Dictionary<String, Object> changes = new Dictionary<string, object>();
            changes["P2616_1_114"] = false;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// Hold sets P2616_1_115, the key the IsHeld form field fills. P2616_1_34 is left
        /// unchanged.
        /// </summary>
        public void Hold(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Hold", guid);
            }
            Dictionary<String, Object> changes = new Dictionary<string, object>();
            changes["P2616_1_115"] = true;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id, false);
        }

        public void UnHold(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("UnHold", guid);
            }
            Dictionary<String, Object> changes = new Dictionary<string, object>();
            changes["P2616_1_115"] = false;
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id, false);
        }

        /// <summary>
        /// The right is checked against Guid.Empty rather than either record. After the data layer
        /// moves the entries, only the From record's pages are refreshed.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("MoveRecommend", Guid.Empty);
            }

            this.Dal.MoveRecommend(from, to);
            this.SmartUpdate(from, false);
        }

        /// <summary>
        /// This works the same way as MoveRecommend but calls Dal.MoveHold.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("MoveHold", Guid.Empty);
            }

            this.Dal.MoveHold(from, to);
            this.SmartUpdate(from, false);
        }

        /// <summary>
        /// When rights are checked, List needs only the general List right. The paging and filter
        /// values are not checked here.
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
        /// Unlike List, this count does not call ValidateRight even when CheckRight is on.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }


        /// <summary>
        /// GetThumbnailImage requires an abort delegate. This one always returns false, meaning
        /// thumbnail creation is never aborted.
        /// </summary>
        private Boolean ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Returns true only for a root-relative path that resolves inside one of the two
        /// configured upload folders: P2616_5_118, used for pictures, or P2616_5_119, used for
        /// thumbnails. Both paths are compared after Path.GetFullPath, so ".." segments are
        /// resolved first, and the comparison ignores case.
        /// </summary>
        private Boolean IsUploadedFile(String fileName, Dictionary<String, String> config)
        {
            // Empty names, DBNull values turned into "", and names that are not root-relative all
            // return false here. The caller therefore never deletes them.
            if (!fileName.StartsWith("/"))
            {
                return false;
            }
            String fullName = Path.GetFullPath(this.Manager.MapPath(fileName));
            foreach (String key in new String[] { "P2616_5_118", "P2616_5_119" })
            {
                // Each folder is normalised so that it ends in exactly one directory separator.
                // For example, a folder set to "/upload/pic" matches "/upload/pic/a.jpg" but not
                // "/upload/pic2/a.jpg".
                String folder = Path.GetFullPath(this.Manager.MapPath(config[key].ToString().TrimEnd('/') + "/"))
                    .TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (fullName.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Runs twice per upload. With isLast false it sets the target path in uploadFile. With
        /// isLast true it works on the saved file: it removes the old picture, adds an optional
        /// watermark, makes an optional thumbnail, stores the paths and refreshes the pages.
        /// </summary>
        public void UploadPicture(String fieldName, ref String uploadFile, Boolean isLast)
        {
            if (this.CheckRight)
            {
                // The rights check uses the record named by the ID query value, and so does the
                // rest of the method.
                this.ValidateRight("UploadPicture", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            //<summary>Get item ID</summary>
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);

            //<summary>Get basic settings</summary>
            Dictionary<String, String> config = null;
            // The settings are read again on each phase, because the two phases are separate
            // calls.
            using (InstanceConfig instanceConfig = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                config = instanceConfig.GetBasicSettings();
            }

            if (!isLast)
            {
                //<summary>Before upload</summary>
                String folder = config["P2616_5_118"].ToString().TrimEnd('/') + "/";
                // The picture folder from P2616_5_118 is given a trailing "/" and created if
                // missing, before the file name is built from it.
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(folder));
                // Convert.ToBoolean of a missing flag gives false, while text other than "true" or
                // "false" throws a FormatException. With the flag on, record 42 uploading "a.jpg"
                // gets folder + "42_" + a fourteen-digit timestamp + ".jpg".
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = folder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Path.GetFileName keeps only the client's file name and drops any directory
                    // part. A later upload with the same name therefore targets the same path.
                    uploadFile = folder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                //<summary>After upload</summary>
                Dictionary<String, Object> item = this.Dal.Get(id);

                //<summary>Delete uploaded file if exist</summary>
                string fileName = item["P2616_1_27"].ToString();
                // The old picture is deleted only when its path differs from the new one, ignoring
                // case, and it lies in a configured folder. This keeps a re-upload to the same
                // name from deleting the file just written.
                if (!fileName.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && this.IsUploadedFile(fileName, config)
                    && File.Exists(this.Manager.MapPath(fileName)))
                {
                    System.IO.File.Delete(this.Manager.MapPath(fileName));
                }

                // Only the picture key is changed by default. The thumbnail key is added below
                // only when a thumbnail is made.
                Dictionary<String, Object> changes = new Dictionary<string, object>();
                changes["P2616_1_27"] = uploadFile;

                // The watermark is applied to this file before the thumbnail is read from it, so a
                // thumbnail made in the same call includes the watermark.
                String fileFullName = this.Manager.MapPath(uploadFile);

                //<summary>If need add water mark</summary>
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    this.Manager.AddWaterMark(fileFullName, this.Lang);
                }

                //<summary>If need make thumbnail</summary>
                if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
                {
                    //<summary>Get thumbnail width</summary>
                    int width = Convert.ToInt32(config["P2616_5_116"]);

                    //<summary>Get thumbnail height</summary>
                    int height = Convert.ToInt32(config["P2616_5_117"]);

                    //<summary>Get file name</summary>
                    String thumbnailFileName = Path.GetFileName(uploadFile);

                    //<summary>Get thumbnail path</summary>
                    String thumbnailFolder = config["P2616_5_119"].ToString().TrimEnd('/') + "/";
                    // The thumbnail uses the picture's file name inside the thumbnail folder
                    // P2616_5_119. Its size comes from P2616_5_116 and P2616_5_117.
                    this.Manager.MakeSureFolderExist(this.Manager.MapPath(thumbnailFolder));

                    //<summary>Delete original thumbnail if exist</summary>
                    fileName = item["P2616_1_26"].ToString();
                    // The old thumbnail is removed only when it differs from the new thumbnail
                    // path and lies in a configured folder.
                    if (!fileName.Equals(thumbnailFolder + thumbnailFileName, StringComparison.InvariantCultureIgnoreCase)
                        && this.IsUploadedFile(fileName, config)
                        && File.Exists(this.Manager.MapPath(fileName)))
                    {
                        System.IO.File.Delete(this.Manager.MapPath(fileName));
                    }

                    //<summary>Create thumbnail</summary>
                    System.Drawing.Image image = System.Drawing.Image.FromFile(fileFullName);
                    System.Drawing.Imaging.ImageFormat format = image.RawFormat;
                    Image.GetThumbnailImageAbort myCallback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                    // GetThumbnailImage scales the image to exactly width by height, so a source
                    // with a different aspect ratio comes out stretched.
                    Image bmp = image.GetThumbnailImage(width, height, myCallback, IntPtr.Zero);
                    // The thumbnail is saved in the source image's own format, taken from
                    // RawFormat above.
                    bmp.Save(this.Manager.MapPath(thumbnailFolder + thumbnailFileName), format);
                    image.Dispose();

                    //<summary>Update thumbnail</summary>
                    changes["P2616_1_26"] = thumbnailFolder + thumbnailFileName;
                }
                
                //<summary>Save uploaded info into DB</summary>
                this.Dal.Modify(id, changes);

                //<summary>Smart update</summary>
                this.SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// Uses the same two-phase pattern as UploadPicture, but targets the thumbnail folder and
        /// the thumbnail key. It never resizes the file; it can only watermark it.
        /// </summary>
        public void UploadThumbnail(String fieldName, ref String uploadFile, Boolean isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadThumbnail", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            //<summary>Get item ID</summary>
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);

            //<summary>Get basic settings</summary>
            Dictionary<String, String> config = null;
            using (InstanceConfig instanceConfig = new InstanceConfig(this.InstanceID, this.Lang, false, null))
            {
                config = instanceConfig.GetBasicSettings();
            }

            if (!isLast)
            {
                //<summary>Before upload</summary>
                String thumbnailFolder = config["P2616_5_119"].ToString().TrimEnd('/') + "/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(thumbnailFolder));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // This uses the same system naming as pictures, so a picture and a thumbnail
                    // uploaded in the same second with the same extension get the same file name,
                    // each in its own folder.
                    uploadFile = thumbnailFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = thumbnailFolder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                //<summary>After upload</summary>
                Dictionary<String, Object> item = this.Dal.Get(id);

                //<summary>Delete uploaded file if exist</summary>
                string fileName = item["P2616_1_26"].ToString();
                // The previous thumbnail is deleted under the same conditions that UploadPicture
                // applies to the old picture.
                if (!fileName.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && this.IsUploadedFile(fileName, config)
                    && File.Exists(this.Manager.MapPath(fileName)))
                {
                    System.IO.File.Delete(this.Manager.MapPath(fileName));
                }

                //<summary>If need add water mark</summary>
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    // Unlike UploadPicture, the path is mapped inline here, because no full name
                    // is needed for a thumbnail step.
                    this.Manager.AddWaterMark(this.Manager.MapPath(uploadFile), this.Lang);
                }
                
                //<summary>Save uploaded info into DB</summary>
                Dictionary<String, Object> changes = new Dictionary<string, object>();
                changes["P2616_1_26"] = uploadFile;
                // Only the thumbnail path is saved. The picture key is left unchanged.
                this.Dal.Modify(id, changes);

                //<summary>Smart update</summary>
                this.SmartUpdate(id, false);
            }
        }


        /// <summary>
        /// The hit count calls go straight to the data layer with no rights check, so anyone who
        /// can reach ExecuteService can use them.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            this.Dal.IncrementHitCount(id);
        }

        public int GetHitCount(int id)
        {
            return this.Dal.GetHitCount(id);
        }

        /// <summary>
        /// The property name and the from and to strings go to the data layer unchanged. No
        /// record-level right applies, only the general Replace right.
        /// </summary>
        public void Replace(String property, String from, String to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Replace", Guid.Empty);
            }

            this.Dal.Replace(property, from, to);
        }

        /// <summary>
        /// Casts the inherited DalBase to the data-layer IInfo interface on every access. If
        /// DalBase is some other type, each access throws an InvalidCastException.
        /// </summary>
        private QuanoRen.ClassifiedsModule.Dal.IInfo Dal
        {
            get
            {
                return (QuanoRen.ClassifiedsModule.Dal.IInfo)this.DalBase;
            }
        }
    }
}
