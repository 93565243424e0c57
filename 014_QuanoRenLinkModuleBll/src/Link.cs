/*
 * Serves link records and their link-to-tag rows between HTTP requests and a data-access object
 * reached through the Dal property. ExecuteService reads the Operation query-string value, copies
 * posted form fields into a dictionary keyed by storage column names, and calls the matching
 * public method. Those methods check rights when CheckRight is set, normalize blank values to
 * DBNull, stamp the current user and times, and write through the Dal. Most writes then call
 * SmartUpdate, which reads the record back and refreshes pages for the link, its category and
 * region ancestors, and its tags. Logo uploads run through NortefenUpload into UploadLogo in two
 * phases selected by isLast, and the nested Tag class follows the same dispatch pattern for
 * link-tag rows.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace QuanoRen.LinkModule.Bll
{
    /// <summary>
    /// Implements ILink over the Dal. Add, Modify, Delete, List, the flag toggles, the Move
    /// methods, UploadLogo and Replace call ValidateRight with an action name before touching the
    /// Dal when CheckRight is true. The Increment and Get counters, the ID conversions and
    /// GetRecordCount go straight to the Dal.
    /// </summary>
    public class Link:DbObjectBase, ILink
    {
        /// <summary>
        /// All four values go to DbObjectBase unchanged; the InstanceID, Lang and CheckRight
        /// members read throughout this class are inherited from there.
        /// </summary>
        public Link(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Dispatch uses exact, case-sensitive string comparison, so "add" does not match "Add" and
        /// falls through to the final throw with the message "lang_header_param". Only the Add,
        /// List, Get counter, GetInnerIDFromGuid and Exists branches assign result. Every other
        /// branch returns null.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only posted fields are copied, because Request.Form returns null for an absent
                // field, and that leaves its key out of the dictionary. A field posted empty is
                // copied as "", and Add later turns "" into DBNull for the keys it normalizes.
                // Keys built with Lang appended (Name, CategoryName, RegionName, Description,
                // TagNames) differ per language: with Lang "en", Name lands under "P1884_1_4en".
                Dictionary<string, object> item = new Dictionary<string, Object>();
                string value = null;
                value = context.Request.Form["Name"];
                if (value != null) item["P1884_1_4" + Lang] = value;
                value = context.Request.Form["Style"];
                if (value != null) item["P1884_1_98"] = value;
                value = context.Request.Form["CategoryID"];
                if (value != null) item["P1884_1_3"] = value;
                value = context.Request.Form["CategoryName"];
                if (value != null) item["P1884_1_36" + Lang] = value;
                value = context.Request.Form["CategoryPageGenerate"];
                if (value != null) item["P1884_1_99"] = value;
                value = context.Request.Form["CategoryPageTemplate"];
                if (value != null) item["P1884_1_100"] = value;
                value = context.Request.Form["CategoryPageID"];
                if (value != null) item["P1884_1_101"] = value;
                value = context.Request.Form["CategoryPageExtension"];
                if (value != null) item["P1884_1_102"] = value;
                value = context.Request.Form["RegionID"];
                if (value != null) item["P1884_1_22"] = value;
                value = context.Request.Form["RegionName"];
                if (value != null) item["P1884_1_38" + Lang] = value;
                value = context.Request.Form["RegionPageGenerate"];
                if (value != null) item["P1884_1_103"] = value;
                value = context.Request.Form["RegionPageTemplate"];
                if (value != null) item["P1884_1_104"] = value;
                value = context.Request.Form["RegionPageID"];
                if (value != null) item["P1884_1_105"] = value;
                value = context.Request.Form["RegionPageExtension"];
                if (value != null) item["P1884_1_106"] = value;
                value = context.Request.Form["URL"];
                if (value != null) item["P1884_1_5"] = value;
                value = context.Request.Form["Logo"];
                if (value != null) item["P1884_1_6"] = value;
                value = context.Request.Form["Webmaster"];
                if (value != null) item["P1884_1_26"] = value;
                value = context.Request.Form["QQ"];
                if (value != null) item["P1884_1_24"] = value;
                value = context.Request.Form["Email"];
                if (value != null) item["P1884_1_25"] = value;
                value = context.Request.Form["Phone"];
                if (value != null) item["P1884_1_27"] = value;
                value = context.Request.Form["AlexaRank"];
                if (value != null) item["P1884_1_28"] = value;
                value = context.Request.Form["AlexaWeek"];
                if (value != null) item["P1884_1_29"] = value;
                value = context.Request.Form["AlexaToday"];
                if (value != null) item["P1884_1_30"] = value;
                value = context.Request.Form["AlexaUpdate"];
                if (value != null) item["P1884_1_31"] = value;
                value = context.Request.Form["Description"];
                if (value != null) item["P1884_1_34" + Lang] = value;
                value = context.Request.Form["In"];
                if (value != null) item["P1884_1_9"] = value;
                value = context.Request.Form["Out"];
                if (value != null) item["P1884_1_23"] = value;
                value = context.Request.Form["Up"];
                if (value != null) item["P1884_1_18"] = value;
                value = context.Request.Form["Down"];
                if (value != null) item["P1884_1_19"] = value;
                value = context.Request.Form["Error"];
                if (value != null) item["P1884_1_20"] = value;
                value = context.Request.Form["IsRecommended"];
                if (value != null) item["P1884_1_10"] = value;
                value = context.Request.Form["IsHeld"];
                if (value != null) item["P1884_1_11"] = value;
                value = context.Request.Form["IsChecked"];
                if (value != null) item["P1884_1_13"] = value;
                value = context.Request.Form["IsDeleted"];
                if (value != null) item["P1884_1_12"] = value;
                value = context.Request.Form["TagNames"];
                if (value != null) item["P1884_1_40" + Lang] = value;
                value = context.Request.Form["TagPageGenerates"];
                if (value != null) item["P1884_1_107"] = value;
                value = context.Request.Form["TagPageTemplates"];
                if (value != null) item["P1884_1_108"] = value;
                value = context.Request.Form["TagPageIDs"];
                if (value != null) item["P1884_1_109"] = value;
                value = context.Request.Form["TagPageExtensions"];
                if (value != null) item["P1884_1_110"] = value;
                value = context.Request.Form["PageGenerate"];
                if (value != null) item["P1884_1_93"] = value;
                value = context.Request.Form["PageTemplate"];
                if (value != null) item["P1884_1_94"] = value;
                value = context.Request.Form["PageID"];
                if (value != null) item["P1884_1_95"] = value;
                value = context.Request.Form["PageExtension"];
                if (value != null) item["P1884_1_96"] = value;
                value = context.Request.Form["PageUrl"];
                if (value != null) item["P1884_1_97"] = value;
                // CreateTime goes to P1884_1_8. Add parses a non-empty value with
                // Convert.ToDateTime and otherwise uses the current time, so omitting this field
                // is allowed.
                value = context.Request.Form["CreateTime"];
                if (value != null) item["P1884_1_8"] = value;

                // Add returns the new record's Guid, which becomes the service result.
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // The record is addressed by its integer inner ID. Convert.ToInt32 of a missing ID
                // string yields 0, while non-numeric text throws FormatException before any form
                // field is read.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // The field-to-key mapping matches the Add branch, so a partial form changes only
                // the posted fields. The one difference is the last field, which is UpdateTime
                // instead of CreateTime.
                Dictionary<string, object> changes = new Dictionary<string, Object>();
                string value = null;
                value = context.Request.Form["Name"];
                if (value != null) changes["P1884_1_4" + Lang] = value;
                value = context.Request.Form["Style"];
                if (value != null) changes["P1884_1_98"] = value;
                value = context.Request.Form["CategoryID"];
                if (value != null) changes["P1884_1_3"] = value;
                value = context.Request.Form["CategoryName"];
                if (value != null) changes["P1884_1_36" + Lang] = value;
                value = context.Request.Form["CategoryPageGenerate"];
                if (value != null) changes["P1884_1_99"] = value;
                value = context.Request.Form["CategoryPageTemplate"];
                if (value != null) changes["P1884_1_100"] = value;
                value = context.Request.Form["CategoryPageID"];
                if (value != null) changes["P1884_1_101"] = value;
                value = context.Request.Form["CategoryPageExtension"];
                if (value != null) changes["P1884_1_102"] = value;
                value = context.Request.Form["RegionID"];
                if (value != null) changes["P1884_1_22"] = value;
                value = context.Request.Form["RegionName"];
                if (value != null) changes["P1884_1_38" + Lang] = value;
                value = context.Request.Form["RegionPageGenerate"];
                if (value != null) changes["P1884_1_103"] = value;
                value = context.Request.Form["RegionPageTemplate"];
                if (value != null) changes["P1884_1_104"] = value;
                value = context.Request.Form["RegionPageID"];
                if (value != null) changes["P1884_1_105"] = value;
                value = context.Request.Form["RegionPageExtension"];
                if (value != null) changes["P1884_1_106"] = value;
                value = context.Request.Form["URL"];
                if (value != null) changes["P1884_1_5"] = value;
                value = context.Request.Form["Logo"];
                if (value != null) changes["P1884_1_6"] = value;
                value = context.Request.Form["Webmaster"];
                if (value != null) changes["P1884_1_26"] = value;
                value = context.Request.Form["QQ"];
                if (value != null) changes["P1884_1_24"] = value;
                value = context.Request.Form["Email"];
                if (value != null) changes["P1884_1_25"] = value;
                value = context.Request.Form["Phone"];
                if (value != null) changes["P1884_1_27"] = value;
                value = context.Request.Form["AlexaRank"];
                if (value != null) changes["P1884_1_28"] = value;
                value = context.Request.Form["AlexaWeek"];
                if (value != null) changes["P1884_1_29"] = value;
                value = context.Request.Form["AlexaToday"];
                if (value != null) changes["P1884_1_30"] = value;
                value = context.Request.Form["AlexaUpdate"];
                if (value != null) changes["P1884_1_31"] = value;
                value = context.Request.Form["Description"];
                if (value != null) changes["P1884_1_34" + Lang] = value;
                value = context.Request.Form["In"];
                if (value != null) changes["P1884_1_9"] = value;
                value = context.Request.Form["Out"];
                if (value != null) changes["P1884_1_23"] = value;
                value = context.Request.Form["Up"];
                if (value != null) changes["P1884_1_18"] = value;
                value = context.Request.Form["Down"];
                if (value != null) changes["P1884_1_19"] = value;
                value = context.Request.Form["Error"];
                if (value != null) changes["P1884_1_20"] = value;
                value = context.Request.Form["IsRecommended"];
                if (value != null) changes["P1884_1_10"] = value;
                value = context.Request.Form["IsHeld"];
                if (value != null) changes["P1884_1_11"] = value;
                value = context.Request.Form["IsChecked"];
                if (value != null) changes["P1884_1_13"] = value;
                value = context.Request.Form["IsDeleted"];
                if (value != null) changes["P1884_1_12"] = value;
                value = context.Request.Form["TagNames"];
                if (value != null) changes["P1884_1_40" + Lang] = value;
                value = context.Request.Form["TagPageGenerates"];
                if (value != null) changes["P1884_1_107"] = value;
                value = context.Request.Form["TagPageTemplates"];
                if (value != null) changes["P1884_1_108"] = value;
                value = context.Request.Form["TagPageIDs"];
                if (value != null) changes["P1884_1_109"] = value;
                value = context.Request.Form["TagPageExtensions"];
                if (value != null) changes["P1884_1_110"] = value;
                value = context.Request.Form["PageGenerate"];
                if (value != null) changes["P1884_1_93"] = value;
                value = context.Request.Form["PageTemplate"];
                if (value != null) changes["P1884_1_94"] = value;
                value = context.Request.Form["PageID"];
                if (value != null) changes["P1884_1_95"] = value;
                value = context.Request.Form["PageExtension"];
                if (value != null) changes["P1884_1_96"] = value;
                value = context.Request.Form["PageUrl"];
                if (value != null) changes["P1884_1_97"] = value;
                // UpdateTime feeds P1884_1_15, which Modify converts with Convert.ToDateTime. When
                // UpdateTime is not posted, the key is absent and Modify leaves the stored value
                // untouched.
                value = context.Request.Form["UpdateTime"];
                if (value != null) changes["P1884_1_15"] = value;

                // Modify returns nothing, so result stays null for this operation.
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // Takes a pipe-separated batch of inner IDs. For example, "3||7|" splits into "3",
                // "", "7" and "", the empty pieces are skipped, and records 3 and 7 are deleted
                // one at a time, each with its own rights check and SmartUpdate. A non-numeric
                // piece throws FormatException after earlier IDs were already processed, so a
                // batch can be applied partly. The ID parameter must be present for Split to run.
                string i = context.Request.QueryString["ID"];
                foreach (string id in i.Split('|'))
                    if (!string.IsNullOrEmpty(id))
                        Delete(Convert.ToInt32(id));
            }
            else if (operation == "Recycle")
            {
                // Same batch pattern as Delete: Recycle sets P1884_1_12 to true for each listed
                // ID.
                string i = context.Request.QueryString["ID"];
                foreach (string id in i.Split('|'))
                    if (!string.IsNullOrEmpty(id))
                        Recycle(Convert.ToInt32(id));
            }
            else if (operation == "Recover")
            {
                // Same batch pattern: Recover sets P1884_1_12 back to false for each listed ID.
                string i = context.Request.QueryString["ID"];
                foreach (string id in i.Split('|'))
                    if (!string.IsNullOrEmpty(id))
                        Recover(Convert.ToInt32(id));
            }
            else if (operation == "Check")
            {
                // Same batch pattern: Check sets P1884_1_13 to true for each listed ID.
                string i = context.Request.QueryString["ID"];
                foreach (string id in i.Split('|'))
                    if (!string.IsNullOrEmpty(id))
                        Check(Convert.ToInt32(id));
            }
            else if (operation == "UnCheck")
            {
                // Same batch pattern: UnCheck sets P1884_1_13 to false for each listed ID.
                string i = context.Request.QueryString["ID"];
                foreach (string id in i.Split('|'))
                    if (!string.IsNullOrEmpty(id))
                        UnCheck(Convert.ToInt32(id));
            }
            else if (operation == "Recommend")
            {
                // Same batch pattern: Recommend sets P1884_1_10 to true for each listed ID.
                string i = context.Request.QueryString["ID"];
                foreach (string id in i.Split('|'))
                    if (!string.IsNullOrEmpty(id))
                        Recommend(Convert.ToInt32(id));
            }
            else if (operation == "UnRecommend")
            {
                // Same batch pattern: UnRecommend sets P1884_1_10 to false for each listed ID.
                string i = context.Request.QueryString["ID"];
                foreach (string id in i.Split('|'))
                    if (!string.IsNullOrEmpty(id))
                        UnRecommend(Convert.ToInt32(id));
            }
            else if (operation == "Hold")
            {
                // Same batch pattern: Hold sets P1884_1_11 to true for each listed ID.
                string i = context.Request.QueryString["ID"];
                foreach (string id in i.Split('|'))
                    if (!string.IsNullOrEmpty(id))
                        Hold(Convert.ToInt32(id));
            }
            else if (operation == "UnHold")
            {
                // Same batch pattern: UnHold sets P1884_1_11 to false for each listed ID.
                string i = context.Request.QueryString["ID"];
                foreach (string id in i.Split('|'))
                    if (!string.IsNullOrEmpty(id))
                        UnHold(Convert.ToInt32(id));
            }
            else if (operation == "MoveRecommend")
            {
                // From and To are inner IDs handed to the Dal's MoveRecommend. A missing value
                // converts to 0 rather than failing.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveRecommend(from, to);
            }
            else if (operation == "MoveHold")
            {
                // Same parameters as MoveRecommend, but passed to MoveHold.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveHold(from, to);
            }
            else if (operation == "List")
            {
                // Page and PageSize default to -1 when absent, and a present but non-numeric value
                // throws FormatException. Condition and Sort are passed through unchanged and are
                // null when absent.
                string s = null;
                int page = -1;
                s = context.Request.QueryString["Page"];
                if (s != null)
                    page = Convert.ToInt32(s);
                int pageSize = -1;
                s = context.Request.QueryString["PageSize"];
                if (s != null)
                    pageSize = Convert.ToInt32(s);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementIn")
            {
                // The Referrer value is handed to the Dal as is, including null when absent. This
                // branch sends back no result.
                string referrer = context.Request.QueryString["Referrer"];
                IncrementIn(referrer);
            }
            else if (operation == "IncrementOut")
            {
                // Each Increment branch takes one inner ID from the query string and returns null.
                // A missing ID converts to 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementOut(id);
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
            else if (operation == "IncrementError")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementError(id);
            }
            else if (operation == "GetOut")
            {
                // Each Get counter branch returns the int read by the Dal for one inner ID.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetOut(id);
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
            else if (operation == "GetError")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetError(id);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws FormatException for text that is not a Guid and
                // ArgumentNullException when ID is missing.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(id);
            }
            else if (operation == "Exists")
            {
                // Unlike the other branches, Exists reads its inputs from the posted form rather
                // than the query string. Exception stays -1 when empty or absent; otherwise it
                // must be numeric text.
                string url = context.Request.Form["URL"];
                int exception = -1;
                if (!string.IsNullOrEmpty(context.Request.Form["Exception"]))
                    exception = Convert.ToInt32(context.Request.Form["Exception"]);
                result = Exists(url, exception);
            }
            else if (operation == "Replace")
            {
                // Property, From and To come from the posted form and reach the Dal unchanged,
                // with null for any absent field.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];
                Replace(property, from, to);
            }
            else
                throw new Exception("lang_header_param");
            // result is null for every write branch, so callers can only distinguish success from
            // an exception.
            return result;
        }

        /// <summary>
        /// Only the UploadLogo operation is accepted; any other Operation value throws the same
        /// exception as ExecuteService. Because uploadFile is passed by ref, UploadLogo's rewrite
        /// of the path reaches this method's caller.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = System.Web.HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadLogo")
            {
                UploadLogo(fieldName, ref uploadFile, isLast);
            }
            else
                throw new Exception("lang_header_param");
        }

        #region Smart Update
        /// <summary>
        /// Refreshes pages derived from one link. Every base call passes values in the same order:
        /// page ID, extension, generate and template, taken for the link from the keys fed by
        /// PageID, PageExtension, PageGenerate and PageTemplate. With justObject false it also
        /// walks the category chain, the region chain and each listed tag, and it always ends with
        /// an all-null base call. The id may be an inner int or the record Guid, since Add passes
        /// the Guid and the other callers pass ints.
        /// </summary>
        private void SmartUpdate(object id, bool justObject) {
            (Dal as IDalBase).CheckRight = false;
            // Rights checking on the Dal is switched off just before this read, so the lookup runs
            // regardless of the caller's rights. The flag stays false on this Dal object after the
            // method returns.
            Dictionary<string, object> link = Dal.Get(id);
            // This call refreshes the link's own page from the link's own four values and passes
            // justObject through.
            base.SmartUpdate("Link", link["P1884_1_95"], link["P1884_1_96"], link["P1884_1_93"], link["P1884_1_94"], justObject);
            if (!justObject) {
                // The category branch runs only when the link's P1884_1_101 holds a value. Add and
                // Modify store DBNull there whenever the posted value was blank.
                if (!Convert.IsDBNull(link["P1884_1_101"])) {
                    base.SmartUpdate("Category", link["P1884_1_101"], link["P1884_1_102"], link["P1884_1_99"], link["P1884_1_100"], false);
                    // The Category object is created through Manager with checkRight false, and
                    // the using block disposes it once the ancestor walk ends.
                    using (ICategory category = (ICategory)Manager.CreateObject("Category", InstanceID, Lang, false)) {
                        Dictionary<string, object> i = category.Get(link["P1884_1_101"]);
                        // Walks up the parents until a record's P1884_2_53 equals Guid.Empty. For
                        // a chain C, B, A where only A's parent field is Guid.Empty, the walk
                        // loads C first, then loads and refreshes B and then A from their own
                        // P1884_2_113, P1884_2_114, P1884_2_111 and P1884_2_112 values. C itself
                        // was refreshed above from the copies stored on the link.
                        while (!object.Equals(i["P1884_2_53"], Guid.Empty)) {
                            i = category.Get(i["P1884_2_53"]);
                            base.SmartUpdate("Category", i["P1884_2_113"], i["P1884_2_114"], i["P1884_2_111"], i["P1884_2_112"], false);
                        }
                    }
                }

                // Mirrors the category branch for regions: the link's P1884_1_105 must hold a
                // value, and the walk runs through P1884_3_65 until it equals Guid.Empty.
                if (!Convert.IsDBNull(link["P1884_1_105"])) {
                    base.SmartUpdate("Region", link["P1884_1_105"], link["P1884_1_106"], link["P1884_1_103"], link["P1884_1_104"], false);
                    // A Region object is created with checkRight false and disposed after its
                    // walk.
                    using (IRegion region = (IRegion)Manager.CreateObject("Region", InstanceID, Lang, false)) {
                        Dictionary<string, object> r = region.Get(link["P1884_1_105"]);
                        while (!object.Equals(r["P1884_3_65"], Guid.Empty)) {
                            r = region.Get(r["P1884_3_65"]);
                            // Each ancestor region is refreshed from its own P1884_3_124,
                            // P1884_3_125, P1884_3_122 and P1884_3_123 values, in the same page
                            // ID, extension, generate and template order.
                            base.SmartUpdate("Region", r["P1884_3_124"], r["P1884_3_125"], r["P1884_3_122"], r["P1884_3_123"], false);
                        }
                    }
                }

                // DBNull.ToString() returns "", so a link with no stored tag IDs skips the whole
                // tag block.
                if (link["P1884_1_109"].ToString().Length>0) {
                    // The four tag values are parallel pipe-separated lists matched by position.
                    // For example, IDs "a||b" split into "a", "" and "b": index 1 is skipped, and
                    // indexes 0 and 2 use the pieces at the same positions in the other three
                    // lists. Each of those lists must split into at least as many pieces as the ID
                    // list, or the indexing throws IndexOutOfRangeException.
                    string[] tagIDs = link["P1884_1_109"].ToString().Split('|');
                    string[] tagPageExtensions = link["P1884_1_110"].ToString().Split('|');
                    string[] tagPageGenerates = link["P1884_1_107"].ToString().Split('|');
                    string[] tagPageTemplates = link["P1884_1_108"].ToString().Split('|');
                    for (int i=0; i<tagIDs.Length; i++){
                        if (tagIDs[i] == "") continue;
                        base.SmartUpdate("Tag", tagIDs[i], tagPageExtensions[i], tagPageGenerates[i], tagPageTemplates[i], false);
                    }
                }
            }
            // The closing call passes null for all six arguments. It runs after all per-object
            // refreshes, and also when justObject is true.
            base.SmartUpdate(null, null, null, null, null, null);
        }
        #endregion

        #region ILink Members

        /// <summary>
        /// Maps a record Guid to its integer inner ID with no rights check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Maps an inner ID back to its Guid with no rights check; Get, Modify and the flag methods
        /// use the Dal's version of this to scope ValidateRight to one record.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// With CheckRight set, the inner ID is first turned into the record's Guid so that
        /// ValidateRight judges that specific record. The returned dictionary is keyed by the same
        /// column names used in Add.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight) {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }

        /// <summary>
        /// Mutates the caller's dictionary in place. Afterwards it holds the record Guid under
        /// P1884_1_1, DBNull for blank values, Guid objects for P1884_1_3 and P1884_1_22, user
        /// stamps when a user is known, and both times. The returned Guid is the one stored under
        /// P1884_1_1.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight) {
                // No record exists yet, so ValidateRight receives Guid.Empty instead of a record
                // Guid.
                ValidateRight("Add", Guid.Empty);
            }
            // An absent key or an empty string gets a fresh Guid, and an existing Guid object is
            // kept as is. Any other value is parsed from its ToString text, so non-Guid text
            // throws FormatException before anything is written.
            if (!item.ContainsKey("P1884_1_1") || item["P1884_1_1"].ToString() == string.Empty)
                item["P1884_1_1"] = Guid.NewGuid();
            else if (!(item["P1884_1_1"] is System.Guid))
                item["P1884_1_1"] = new Guid(item["P1884_1_1"].ToString());
            // Blank-to-DBNull rule used for most keys below: the value is cast with (string), so
            // it must be a string or null, and any other type such as an int throws
            // InvalidCastException. Null and "" become DBNull.Value, non-blank strings are kept as
            // given, and absent keys stay absent.
            if (item.ContainsKey("P1884_1_98")) {
                string _98 = (string)item["P1884_1_98"];
                if (_98 == null || _98 == string.Empty) {
                    item["P1884_1_98"] = DBNull.Value;
                }
            }
            // Goes through ToString, so either a Guid or its text is accepted. "" or the text of
            // Guid.Empty becomes DBNull, and anything else is parsed into a Guid, with
            // FormatException for text that is not one.
            if (item.ContainsKey("P1884_1_3")) {
                string _3 = item["P1884_1_3"].ToString();
                if (_3 == string.Empty || _3 == Guid.Empty.ToString()) {
                    item["P1884_1_3"] = DBNull.Value;
                } else {
                    item["P1884_1_3"] = new Guid(_3);
                }
            }
            // Uses the same Lang suffix as ExecuteService, so a dictionary built for another
            // language would leave this key unnormalized.
            if (item.ContainsKey("P1884_1_36" + Lang)) {
                string _36 = (string)item["P1884_1_36" + Lang];
                if (_36 == null || _36 == string.Empty) {
                    item["P1884_1_36" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_99")) {
                string _99 = (string)item["P1884_1_99"];
                if (_99 == null || _99 == string.Empty) {
                    item["P1884_1_99"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_100")) {
                string _100 = (string)item["P1884_1_100"];
                if (_100 == null || _100 == string.Empty) {
                    item["P1884_1_100"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_101")) {
                string _101 = (string)item["P1884_1_101"];
                if (_101 == null || _101 == string.Empty) {
                    item["P1884_1_101"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_102")) {
                string _102 = (string)item["P1884_1_102"];
                if (_102 == null || _102 == string.Empty) {
                    item["P1884_1_102"] = DBNull.Value;
                }
            }
            // Same Guid rule as P1884_1_3, applied to the key fed by the RegionID form field.
            if (item.ContainsKey("P1884_1_22")) {
                string _22 = item["P1884_1_22"].ToString();
                if (_22 == string.Empty || _22 == Guid.Empty.ToString()) {
                    item["P1884_1_22"] = DBNull.Value;
                } else {
                    item["P1884_1_22"] = new Guid(_22);
                }
            }
            if (item.ContainsKey("P1884_1_38" + Lang)) {
                string _38 = (string)item["P1884_1_38" + Lang];
                if (_38 == null || _38 == string.Empty) {
                    item["P1884_1_38" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_103")) {
                string _103 = (string)item["P1884_1_103"];
                if (_103 == null || _103 == string.Empty) {
                    item["P1884_1_103"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_104")) {
                string _104 = (string)item["P1884_1_104"];
                if (_104 == null || _104 == string.Empty) {
                    item["P1884_1_104"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_105")) {
                string _105 = (string)item["P1884_1_105"];
                if (_105 == null || _105 == string.Empty) {
                    item["P1884_1_105"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_106")) {
                string _106 = (string)item["P1884_1_106"];
                if (_106 == null || _106 == string.Empty) {
                    item["P1884_1_106"] = DBNull.Value;
                }
            }
            // The value fed by the URL form field follows the blank-to-DBNull rule. Values such as
            // those from Webmaster, QQ, Email, Phone and the Alexa counters other than P1884_1_31
            // are not normalized here, so "" is stored as "".
            if (item.ContainsKey("P1884_1_5")) {
                string _5 = (string)item["P1884_1_5"];
                if (_5 == null || _5 == string.Empty) {
                    item["P1884_1_5"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_6")) {
                string _6 = (string)item["P1884_1_6"];
                if (_6 == null || _6 == string.Empty) {
                    item["P1884_1_6"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_31")) {
                string _31 = (string)item["P1884_1_31"];
                if (_31 == null || _31 == string.Empty) {
                    item["P1884_1_31"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_34" + Lang)) {
                string _34 = (string)item["P1884_1_34" + Lang];
                if (_34 == null || _34 == string.Empty) {
                    item["P1884_1_34" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_40" + Lang)) {
                string _40 = (string)item["P1884_1_40" + Lang];
                if (_40 == null || _40 == string.Empty) {
                    item["P1884_1_40" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_107")) {
                string _107 = (string)item["P1884_1_107"];
                if (_107 == null || _107 == string.Empty) {
                    item["P1884_1_107"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_108")) {
                string _108 = (string)item["P1884_1_108"];
                if (_108 == null || _108 == string.Empty) {
                    item["P1884_1_108"] = DBNull.Value;
                }
            }
            // Storing DBNull here makes SmartUpdate's later ToString yield "", so a link saved
            // with a blank tag-ID list refreshes no tag pages.
            if (item.ContainsKey("P1884_1_109")) {
                string _109 = (string)item["P1884_1_109"];
                if (_109 == null || _109 == string.Empty) {
                    item["P1884_1_109"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_110")) {
                string _110 = (string)item["P1884_1_110"];
                if (_110 == null || _110 == string.Empty) {
                    item["P1884_1_110"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_93")) {
                string _93 = (string)item["P1884_1_93"];
                if (_93 == null || _93 == string.Empty) {
                    item["P1884_1_93"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_94")) {
                string _94 = (string)item["P1884_1_94"];
                if (_94 == null || _94 == string.Empty) {
                    item["P1884_1_94"] = DBNull.Value;
                }
            }
            // Normalizing P1884_1_95 to DBNull does not remove the key, so the later ContainsKey
            // test still runs SmartUpdate for a blank page ID.
            if (item.ContainsKey("P1884_1_95")) {
                string _95 = (string)item["P1884_1_95"];
                if (_95 == null || _95 == string.Empty) {
                    item["P1884_1_95"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_96")) {
                string _96 = (string)item["P1884_1_96"];
                if (_96 == null || _96 == string.Empty) {
                    item["P1884_1_96"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1884_1_97")) {
                string _97 = (string)item["P1884_1_97"];
                if (_97 == null || _97 == string.Empty) {
                    item["P1884_1_97"] = DBNull.Value;
                }
            }

            // When Manager.User returns a dictionary, its "Name" and "ID" entries overwrite any
            // caller values for P1884_1_41 and P1884_1_7, and "ID" must be Guid text or the
            // constructor throws. With no user, these keys are left as supplied.
            Dictionary<string, string> user = Manager.User;
            if (user != null) {
                item["P1884_1_41"] = user["Name"];
                item["P1884_1_7"] = new Guid(user["ID"]);
            }

            // Convert.ToString gives "" for both null and DBNull, so those fall back to
            // DateTime.Now, like an absent key. Other values must be parseable by
            // Convert.ToDateTime.
            if (item.ContainsKey("P1884_1_8") && Convert.ToString(item["P1884_1_8"]) != string.Empty)
                item["P1884_1_8"] = Convert.ToDateTime(item["P1884_1_8"]);
            else
                item["P1884_1_8"] = DateTime.Now;
            // P1884_1_15 is always set to the current local time on Add, overwriting any caller
            // value.
            item["P1884_1_15"] = DateTime.Now;
            // The row is written before SmartUpdate because SmartUpdate reads the record back
            // through Dal.Get.
            Dal.Add(item);
            // Runs only when the caller supplied P1884_1_95 at all, and it passes the Guid rather
            // than an inner ID.
            if (item.ContainsKey("P1884_1_95")) SmartUpdate(item["P1884_1_1"], false);

            // The cast cannot fail, because P1884_1_1 was forced to a Guid above.
            return (System.Guid)item["P1884_1_1"];
        }

        /// <summary>
        /// Applies a partial change to the record with this inner ID, using the same key rules as
        /// Add. It generates no Guid and never touches P1884_1_1. It stamps the modifier into its
        /// own keys and always finishes with SmartUpdate.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight) {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            // The blank-to-DBNull and Guid rules below match Add key for key, so keys the caller
            // omitted remain unchanged in the database.
            if (changes.ContainsKey("P1884_1_98")) {
                string _98 = (string)changes["P1884_1_98"];
                if (_98 == null || _98 == string.Empty) {
                    changes["P1884_1_98"] = DBNull.Value;
                }
            }
            // Same Guid rule as in Add: "" or the text of Guid.Empty clears the value, and other
            // text must parse as a Guid.
            if (changes.ContainsKey("P1884_1_3")) {
                string _3 = changes["P1884_1_3"].ToString();
                if (_3 == string.Empty || _3 == Guid.Empty.ToString()) {
                    changes["P1884_1_3"] = DBNull.Value;
                } else {
                    changes["P1884_1_3"] = new Guid(_3);
                }
            }
            if (changes.ContainsKey("P1884_1_36" + Lang)) {
                string _36 = (string)changes["P1884_1_36" + Lang];
                if (_36 == null || _36 == string.Empty) {
                    changes["P1884_1_36" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_99")) {
                string _99 = (string)changes["P1884_1_99"];
                if (_99 == null || _99 == string.Empty) {
                    changes["P1884_1_99"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_100")) {
                string _100 = (string)changes["P1884_1_100"];
                if (_100 == null || _100 == string.Empty) {
                    changes["P1884_1_100"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_101")) {
                string _101 = (string)changes["P1884_1_101"];
                if (_101 == null || _101 == string.Empty) {
                    changes["P1884_1_101"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_102")) {
                string _102 = (string)changes["P1884_1_102"];
                if (_102 == null || _102 == string.Empty) {
                    changes["P1884_1_102"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_22")) {
                string _22 = changes["P1884_1_22"].ToString();
                if (_22 == string.Empty || _22 == Guid.Empty.ToString()) {
                    changes["P1884_1_22"] = DBNull.Value;
                } else {
                    changes["P1884_1_22"] = new Guid(_22);
                }
            }
            if (changes.ContainsKey("P1884_1_38" + Lang)) {
                string _38 = (string)changes["P1884_1_38" + Lang];
                if (_38 == null || _38 == string.Empty) {
                    changes["P1884_1_38" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_103")) {
                string _103 = (string)changes["P1884_1_103"];
                if (_103 == null || _103 == string.Empty) {
                    changes["P1884_1_103"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_104")) {
                string _104 = (string)changes["P1884_1_104"];
                if (_104 == null || _104 == string.Empty) {
                    changes["P1884_1_104"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_105")) {
                string _105 = (string)changes["P1884_1_105"];
                if (_105 == null || _105 == string.Empty) {
                    changes["P1884_1_105"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_106")) {
                string _106 = (string)changes["P1884_1_106"];
                if (_106 == null || _106 == string.Empty) {
                    changes["P1884_1_106"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_5")) {
                string _5 = (string)changes["P1884_1_5"];
                if (_5 == null || _5 == string.Empty) {
                    changes["P1884_1_5"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_6")) {
                string _6 = (string)changes["P1884_1_6"];
                if (_6 == null || _6 == string.Empty) {
                    changes["P1884_1_6"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_31")) {
                string _31 = (string)changes["P1884_1_31"];
                if (_31 == null || _31 == string.Empty) {
                    changes["P1884_1_31"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_34" + Lang)) {
                string _34 = (string)changes["P1884_1_34" + Lang];
                if (_34 == null || _34 == string.Empty) {
                    changes["P1884_1_34" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_40" + Lang)) {
                string _40 = (string)changes["P1884_1_40" + Lang];
                if (_40 == null || _40 == string.Empty) {
                    changes["P1884_1_40" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_107")) {
                string _107 = (string)changes["P1884_1_107"];
                if (_107 == null || _107 == string.Empty) {
                    changes["P1884_1_107"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_108")) {
                string _108 = (string)changes["P1884_1_108"];
                if (_108 == null || _108 == string.Empty) {
                    changes["P1884_1_108"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_109")) {
                string _109 = (string)changes["P1884_1_109"];
                if (_109 == null || _109 == string.Empty) {
                    changes["P1884_1_109"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_110")) {
                string _110 = (string)changes["P1884_1_110"];
                if (_110 == null || _110 == string.Empty) {
                    changes["P1884_1_110"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_93")) {
                string _93 = (string)changes["P1884_1_93"];
                if (_93 == null || _93 == string.Empty) {
                    changes["P1884_1_93"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_94")) {
                string _94 = (string)changes["P1884_1_94"];
                if (_94 == null || _94 == string.Empty) {
                    changes["P1884_1_94"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_95")) {
                string _95 = (string)changes["P1884_1_95"];
                if (_95 == null || _95 == string.Empty) {
                    changes["P1884_1_95"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_96")) {
                string _96 = (string)changes["P1884_1_96"];
                if (_96 == null || _96 == string.Empty) {
                    changes["P1884_1_96"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1884_1_97")) {
                string _97 = (string)changes["P1884_1_97"];
                if (_97 == null || _97 == string.Empty) {
                    changes["P1884_1_97"] = DBNull.Value;
                }
            }

            // The modifier is stamped into P1884_1_42 and P1884_1_14, separate from the creator
            // keys Add writes, so a change never overwrites who created the record.
            Dictionary<string, string> user = Manager.User;
            if (user != null) {
                changes["P1884_1_42"] = user["Name"];
                changes["P1884_1_14"] = new Guid(user["ID"]);
            }

            // Unlike Add, Modify does not fill P1884_1_15 itself; the value is converted only when
            // the caller supplied it.
            if (changes.ContainsKey("P1884_1_15"))
                changes["P1884_1_15"] = Convert.ToDateTime(changes["P1884_1_15"]);
            // The write happens first and SmartUpdate follows it in all cases, whichever keys
            // changed, since the refresh reads the stored record.
            Dal.Modify(id, changes);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Removes the record's logo file from disk and then the row itself. The logo file is
        /// deleted only when its path starts with "/", resolves inside the instance's logo folder
        /// and exists.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight) {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            // This is the class's own Get, so with CheckRight set ValidateRight runs a second
            // time, with the "Get" action.
            Dictionary<string, object> link = Get(id);
            string logo = link["P1884_1_6"].ToString();
            // Stored logo values not starting with "/" are never mapped to disk, and a DBNull logo
            // gives "", which fails this test.
            if (logo.StartsWith("/")) {
                string file = Manager.MapPath(logo);
                if (IsInLogoFolder(logo) && System.IO.File.Exists(file)) System.IO.File.Delete(file);
            }
            // SmartUpdate runs before Dal.Delete because it loads the record through Dal.Get, and
            // after deletion there would be no record left to read.
            SmartUpdate(id, false);
            Dal.Delete(id);
        }

        /// <summary>
        /// Page, page size, condition and sort reach the Dal unchanged, and the rights check is not
        /// tied to any record.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight) {
                ValidateRight("List", Guid.Empty);
            }
            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Counts through the Dal with no rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Writes only P1884_1_12 = true, the key fed by the IsDeleted form field; the row itself
        /// remains. Like the other toggles, it adds no user or time stamps, unlike Modify.
        /// </summary>
        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, Object>();
            item["P1884_1_12"] = true;
            Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Reverses Recycle by writing P1884_1_12 = false, then refreshes pages as Recycle does.
        /// </summary>
        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, Object>();
            item["P1884_1_12"] = false;
            Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Writes only P1884_1_13 = true, the key fed by IsChecked, then refreshes pages; UnCheck
        /// writes false.
        /// </summary>
        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, Object>();
            item["P1884_1_13"] = true;
            Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, Object>();
            item["P1884_1_13"] = false;
            Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Writes only P1884_1_10 = true, the key fed by IsRecommended; UnRecommend writes false.
        /// </summary>
        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, Object>();
            item["P1884_1_10"] = true;
            Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, Object>();
            item["P1884_1_10"] = false;
            Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// Writes only P1884_1_11 = true, the key fed by IsHeld; UnHold writes false.
        /// </summary>
        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, Object>();
            item["P1884_1_11"] = true;
            Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, Object>();
            item["P1884_1_11"] = false;
            Dal.Modify(id, item);
            SmartUpdate(id, false);
        }

        /// <summary>
        /// The rights check uses Guid.Empty rather than either record. After the Dal moves the
        /// value, only the record given as from is refreshed; the to record gets no SmartUpdate
        /// here.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }
            Dal.MoveRecommend(from, to);
            SmartUpdate(from, false);
        }

        /// <summary>
        /// Same shape as MoveRecommend, using the Dal's MoveHold, and only the from record is
        /// refreshed.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveHold", Guid.Empty);
            }
            Dal.MoveHold(from, to);
            SmartUpdate(from, false);
        }

        /// <summary>
        /// Runs in two phases selected by isLast, with the record ID always taken from the current
        /// request's query string. With isLast false it chooses the destination path and writes it
        /// back through uploadFile. With isLast true it stores uploadFile as the new logo and
        /// deletes the previous file when that is allowed.
        /// </summary>
        public void UploadLogo(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // The ID is read here and again below; a missing ID converts to 0 in both places.
                ValidateRight("UploadLogo", Dal.GetGuidFromInnerID(Convert.ToInt32(System.Web.HttpContext.Current.Request.QueryString["ID"])));
            }
            System.Web.HttpRequest r = System.Web.HttpContext.Current.Request;
            int id = Convert.ToInt32(r.QueryString["ID"]);
            if (!isLast) {
                // The destination folder is the instance data path plus "logo/", created on disk
                // if it does not exist yet.
                string savePath = Manager.GetDataPath(InstanceID) + "logo/";
                Manager.MakeSureFolderExist(Manager.MapPath(savePath));
                // Convert.ToBoolean accepts "true" or "false" in any letter case, treats a missing
                // value as false and throws FormatException on other text. For system naming, with
                // ID 12 and an incoming ".png" file, the name becomes the folder plus "12_", a
                // 14-digit timestamp and ".png", so two uploads for one ID within the same second
                // share a name. Otherwise the client's file name is kept with any directory part
                // stripped by GetFileName.
                if (Convert.ToBoolean(r.QueryString["UploadFileNameBySystem"])) {
                    uploadFile = savePath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss")
                    + System.IO.Path.GetExtension(uploadFile);
                } else
                    uploadFile = savePath + System.IO.Path.GetFileName(uploadFile);
            } else {
                // Here uploadFile holds the final path chosen in the first phase. The old value is
                // read without Get, so no second rights check runs.
                Dictionary<string, object> link = Dal.Get(id);
                string oldFile = link["P1884_1_6"].ToString();
                // The old file is kept when it equals the new path ignoring case. For example, an
                // old path ending "logo/a.png" and a new path ending "logo/A.PNG" are treated as
                // the same file, so the just-uploaded logo is not deleted.
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && oldFile.StartsWith("/") && IsInLogoFolder(oldFile)) {
                    if (System.IO.File.Exists(Manager.MapPath(oldFile))) {
                        System.IO.File.Delete(Manager.MapPath(oldFile));
                    }
                }
                // Only the logo key is written, followed by a page refresh for this link.
                Dictionary<string, object> item = new Dictionary<string, object>();
                item["P1884_1_6"] = uploadFile;
                Dal.Modify(id, item);
                SmartUpdate(id, false);
            }
        }

        /// <summary>
        /// Tells whether a stored "/"-rooted logo path resolves inside this instance's logo folder.
        /// Delete and UploadLogo use it before removing a file.
        /// </summary>
        private bool IsInLogoFolder(string logo)
        {
            // Trailing slashes are trimmed and exactly one DirectorySeparatorChar is appended, so
            // the folder written with or without a final slash becomes the same prefix. A sibling
            // folder such as "logo2" cannot pass the prefix test.
            string logoFolder = System.IO.Path.GetFullPath(Manager.MapPath(Manager.GetDataPath(InstanceID) + "logo/")).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments before comparing, so a path like
            // "/x/logo/../other.png" resolves outside the folder and yields false. The comparison
            // ignores case.
            return System.IO.Path.GetFullPath(Manager.MapPath(logo)).StartsWith(logoFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The Increment and Get counter methods below pass straight to the Dal; CheckRight is not
        /// consulted and no SmartUpdate follows.
        /// </summary>
        public void IncrementIn(string referrer)
        {
            Dal.IncrementIn(referrer);
        }

        public void IncrementOut(int id)
        {
            Dal.IncrementOut(id);
        }

        public void IncrementUp(int id)
        {
            Dal.IncrementUp(id);
        }

        public void IncrementDown(int id)
        {
            Dal.IncrementDown(id);
        }

        public void IncrementError(int id)
        {
            Dal.IncrementError(id);
        }

        public int GetOut(int id)
        {
            return Dal.GetOut(id);
        }

        public int GetUp(int id)
        {
            return Dal.GetUp(id);
        }

        public int GetDown(int id)
        {
            return Dal.GetDown(id);
        }

        public int GetError(int id)
        {
            return Dal.GetError(id);
        }

        /// <summary>
        /// The rights check is not tied to a record, and the three strings reach the Dal unchanged.
        /// No SmartUpdate follows, unlike the other writes in this class.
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
        /// For a non-blank URL, the exception value from ExecuteService (-1 when none was posted)
        /// is passed to the Dal unchanged.
        /// </summary>
        public bool Exists(string url, int exception)
        {
            if (string.IsNullOrEmpty(url))
                return true; // blank url shouldn't be saved again
            return Dal.Exists(url, exception);
        }

        #endregion

        /// <summary>
        /// Casts the inherited DalBase on every access, so an InvalidCastException surfaces at
        /// first use if DalBase is not a link Dal.
        /// </summary>
        QuanoRen.LinkModule.Dal.ILink Dal
        {
            get { return (QuanoRen.LinkModule.Dal.ILink)DalBase; }
        }

        /// <summary>
        /// Handles link-to-tag rows stored under P1884_7 keys, with the same Operation dispatch as
        /// Link for Add, Delete and List. Unlike Link, it never calls SmartUpdate, stamps no users
        /// or times, and refuses Modify.
        /// </summary>
        public class Tag : DbObjectBase, LinkModule.Link.ITag
        {
            public Tag(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }
            /// <summary>
            /// Unknown Operation values throw the same "lang_header_param" exception as Link; only
            /// Add and List return a value.
            /// </summary>
            public override object ExecuteService(System.Web.HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, Object>();
                    // LinkID and TagID are copied without a null test; Add converts both to Guid,
                    // so each must be posted as Guid text.
                    item["P1884_7_45"] = context.Request.Form["LinkID"];
                    item["P1884_7_46"] = context.Request.Form["TagID"];

                    result = Add(item);
                }
                else if (operation == "Delete")
                {
                    // When ID is present it is a pipe-separated list of inner IDs, and empty
                    // pieces are skipped as in Link. When ID is absent, a single row is removed by
                    // its LinkID and TagID pair.
                    string value = context.Request.QueryString["ID"];
                    if (value != null)
                    {
                        string i = value;
                        foreach (string id in i.Split('|'))
                            if (!string.IsNullOrEmpty(id))
                                Delete(Convert.ToInt32(id));
                    }
                    else
                    {
                        // Both pair values must be valid Guid text, or the Guid constructor throws
                        // before anything is deleted.
                        Guid linkID = new Guid(context.Request.QueryString["LinkID"]);
                        Guid tagID = new Guid(context.Request.QueryString["TagID"]);
                        Delete(linkID, tagID);
                    }
                }
                else if (operation == "List")
                {
                    // Same defaults as Link's List: -1 for absent Page or PageSize, null for
                    // absent Condition or Sort.
                    string s = null;
                    int page = -1;
                    s = context.Request.QueryString["Page"];
                    if (s != null)
                        page = Convert.ToInt32(s);
                    int pageSize = -1;
                    s = context.Request.QueryString["PageSize"];
                    if (s != null)
                        pageSize = Convert.ToInt32(s);
                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    result = List(page, pageSize, condition, sort);
                }
                else
                    throw new Exception("lang_header_param");
                return result;
            }

            #region ITag Members

            /// <summary>
            /// Maps a row Guid to its inner ID with no rights check.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                return Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// Maps an inner ID to its row Guid with no rights check.
            /// </summary>
            public Guid GetGuidFromInnerID(object id)
            {
                return Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// With CheckRight set, the rights check is scoped to this row's Guid, found from the
            /// inner ID.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                if (CheckRight) {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Get", guid);
                }
                return Dal.Get(id);
            }

            /// <summary>
            /// Fills a missing or empty P1884_7_43 with a new Guid, as Link.Add does for its own
            /// key. The keys P1884_7_45 and P1884_7_46 must both be present, since their indexers
            /// throw KeyNotFoundException otherwise. Non-Guid values are parsed from text.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }
                if (!item.ContainsKey("P1884_7_43") || item["P1884_7_43"].ToString() == string.Empty)
                    item["P1884_7_43"] = Guid.NewGuid();
                else if (!(item["P1884_7_43"] is System.Guid))
                    item["P1884_7_43"] = new Guid(item["P1884_7_43"].ToString());
                if (!(item["P1884_7_45"] is System.Guid))
                    item["P1884_7_45"] = new Guid(item["P1884_7_45"].ToString());
                if (!(item["P1884_7_46"] is System.Guid))
                        item["P1884_7_46"] = new Guid(item["P1884_7_46"].ToString());
                
                Dal.Add(item);
                return (System.Guid)item["P1884_7_43"];
            }

            /// <summary>
            /// Rows can only be added or deleted; any change attempt throws NotSupportedException.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// The rights check is scoped to the row's Guid before the delete by inner ID.
            /// </summary>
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
            /// No single row Guid is resolved for a pair, so the rights check receives Guid.Empty.
            /// </summary>
            public void Delete(Guid linkID, Guid tagID)
            {
                if (CheckRight) {
                    ValidateRight("Delete", Guid.Empty);
                }
                Dal.Delete(linkID, tagID);
            }

            /// <summary>
            /// Parameters pass to the Dal unchanged after a rights check not tied to a row.
            /// </summary>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight) {
                    ValidateRight("List", Guid.Empty);
                }
                return Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// Counts through the Dal with no rights check.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// Takes no condition, unlike List, and runs with no rights check.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return Dal.FilterList(page, pageSize, sort);
            }

            /// <summary>
            /// Counterpart count for FilterList, with no condition and no rights check.
            /// </summary>
            public int GetFilterRecordCount()
            {
                return Dal.GetFilterRecordCount();
            }
            #endregion

            /// <summary>
            /// Casts the inherited DalBase to the tag Dal on every access, so a mismatched DalBase
            /// fails with InvalidCastException at first use.
            /// </summary>
            QuanoRen.LinkModule.Dal.Link.ITag Dal
            {
                get { return (QuanoRen.LinkModule.Dal.Link.ITag)DalBase; }
            }

        }
    }
}
