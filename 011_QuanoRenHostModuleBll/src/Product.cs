/*
 * Exposes host product records and their bindings as named operations. ExecuteService reads the
 * Operation query value, copies form or query fields into dictionaries keyed by column names, and
 * calls the matching public method. Most writing methods follow the same steps: an optional
 * ValidateRight check, normalizing the dictionary (empty text to DBNull, GUID text to Guid), a
 * write through the Dal property, and then SmartUpdate, which refreshes the product and every
 * category above it. Uploads take two calls: the call with isLast false picks the stored path
 * through the ref argument, and the call with isLast true records it and removes replaced files.
 * The nested Binding class uses the same dispatch and right-check pattern for binding rows, with
 * no file handling and no SmartUpdate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using System.Xml.XPath;
using QuanoRen.MemberModule.Dal;

namespace QuanoRen.HostModule.Bll
{
    /// <summary>
    /// Business object for product rows. Every data access goes through the Dal property, which
    /// casts the DalBase set up by DbObjectBase, and rights are checked only when the CheckRight
    /// flag passed to the constructor is true.
    /// </summary>
    public class Product : DbObjectBase, IProduct
    {
        public Product(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Dispatches one request by its Operation query value and returns the called method's
        /// result. Add returns the new Guid, the read operations return their value, List returns a
        /// DataTable, and every other operation leaves the result null.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object result = null;
            // Values are matched exactly and case-sensitively, so "add" falls through to the final
            // exception.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only form fields that are present are copied, so an absent field leaves its
                // column out of the dictionary and Add never sees that key.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["ID"];
                if (value != null)
                {
                    item["P1900_8_96"] = value;
                }
                // Number is copied even when absent, so the key P1900_8_98 always exists and may
                // hold null.
                item["P1900_8_98"] = context.Request.Form["Number"];
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    // Keys built with the Lang suffix pick the per-language column, so the same
                    // Name field lands in a different column for each language the object was
                    // created with.
                    item["P1900_8_99" + Lang] = value;
                }
                value = context.Request.Form["CategoryID"];
                if (value != null)
                {
                    item["P1900_8_100"] = value;
                }
                value = context.Request.Form["CategoryInnerID"];
                if (value != null)
                {
                    item["P1900_8_138"] = value;
                }
                value = context.Request.Form["CategoryName"];
                if (value != null)
                {
                    item["P1900_8_139" + Lang] = value;
                }
                value = context.Request.Form["Description"];
                if (value != null)
                {
                    item["P1900_8_101" + Lang] = value;
                }
                value = context.Request.Form["Picture"];
                if (value != null)
                {
                    item["P1900_8_102"] = value;
                }
                value = context.Request.Form["Thumbnail"];
                if (value != null)
                {
                    item["P1900_8_103"] = value;
                }
                value = context.Request.Form["Kind"];
                if (value != null)
                {
                    item["P1900_8_104"] = value;
                }
                value = context.Request.Form["Price"];
                if (value != null)
                {
                    item["P1900_8_105"] = value;
                }
                value = context.Request.Form["UnitID"];
                if (value != null)
                {
                    item["P1900_8_106"] = value;
                }
                value = context.Request.Form["UnitName"];
                if (value != null)
                {
                    item["P1900_8_137" + Lang] = value;
                }
                value = context.Request.Form["OS"];
                if (value != null)
                {
                    item["P1900_8_107"] = value;
                }
                value = context.Request.Form["SpaceSize"];
                if (value != null)
                {
                    item["P1900_8_108"] = value;
                }
                value = context.Request.Form["MaxConnections"];
                if (value != null)
                {
                    item["P1900_8_109"] = value;
                }
                value = context.Request.Form["MaxBandwidth"];
                if (value != null)
                {
                    item["P1900_8_110"] = value;
                }
                value = context.Request.Form["ServerBindingsCount"];
                if (value != null)
                {
                    item["P1900_8_111"] = value;
                }
                value = context.Request.Form["Script"];
                if (value != null)
                {
                    item["P1900_8_112"] = value;
                }
                value = context.Request.Form["CanTry"];
                if (value != null)
                {
                    item["P1900_8_113"] = value;
                }
                value = context.Request.Form["TrialDay"];
                if (value != null)
                {
                    item["P1900_8_114"] = value;
                }
                value = context.Request.Form["CMSID"];
                if (value != null)
                {
                    item["P1900_8_124"] = value;
                }
                value = context.Request.Form["DataID"];
                if (value != null)
                {
                    item["P1900_8_125"] = value;
                }
                value = context.Request.Form["MetaKeywords"];
                if (value != null)
                {
                    item["P1900_8_115" + Lang] = value;
                }
                value = context.Request.Form["MetaDescription"];
                if (value != null)
                {
                    item["P1900_8_116" + Lang] = value;
                }
                value = context.Request.Form["Recommend"];
                if (value != null)
                {
                    item["P1900_8_117"] = value;
                }
                value = context.Request.Form["Hold"];
                if (value != null)
                {
                    item["P1900_8_118"] = value;
                }
                value = context.Request.Form["HitCount"];
                if (value != null)
                {
                    item["P1900_8_119"] = value;
                }
                value = context.Request.Form["Up"];
                if (value != null)
                {
                    item["P1900_8_126"] = value;
                }
                value = context.Request.Form["Down"];
                if (value != null)
                {
                    item["P1900_8_127"] = value;
                }
                value = context.Request.Form["IsDisplay"];
                if (value != null)
                {
                    item["P1900_8_120"] = value;
                }
                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    item["P1900_8_132"] = value;
                }
                value = context.Request.Form["IsDeleted"];
                if (value != null)
                {
                    item["P1900_8_135"] = value;
                }
                value = context.Request.Form["IsRecommended"];
                if (value != null)
                {
                    item["P1900_8_122"] = value;
                }
                value = context.Request.Form["IsHeld"];
                if (value != null)
                {
                    item["P1900_8_123"] = value;
                }
                // The Add call converts the ID and several reference fields to Guid and fills the
                // audit columns before writing.
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // The row to change is named by the integer inner ID from the query string, while
                // a form ID field, if sent, becomes a new value for P1900_8_96 that Modify turns
                // into a Guid.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["ID"];
                if (value != null)
                {
                    changes["P1900_8_96"] = value;
                }
                value = context.Request.Form["Number"];
                if (value != null)
                {
                    changes["P1900_8_98"] = value;
                }
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    changes["P1900_8_99" + Lang] = value;
                }
                value = context.Request.Form["CategoryID"];
                if (value != null)
                {
                    changes["P1900_8_100"] = value;
                }
                value = context.Request.Form["CategoryInnerID"];
                if (value != null)
                {
                    changes["P1900_8_138"] = value;
                }
                value = context.Request.Form["CategoryName"];
                if (value != null)
                {
                    changes["P1900_8_139" + Lang] = value;
                }
                value = context.Request.Form["Description"];
                if (value != null)
                {
                    changes["P1900_8_101" + Lang] = value;
                }
                value = context.Request.Form["Picture"];
                if (value != null)
                {
                    changes["P1900_8_102"] = value;
                }
                value = context.Request.Form["Thumbnail"];
                if (value != null)
                {
                    changes["P1900_8_103"] = value;
                }
                value = context.Request.Form["Kind"];
                if (value != null)
                {
                    changes["P1900_8_104"] = value;
                }
                value = context.Request.Form["Price"];
                if (value != null)
                {
                    changes["P1900_8_105"] = value;
                }
                value = context.Request.Form["UnitID"];
                if (value != null)
                {
                    changes["P1900_8_106"] = value;
                }
                value = context.Request.Form["UnitName"];
                if (value != null)
                {
                    changes["P1900_8_137" + Lang] = value;
                }
                value = context.Request.Form["OS"];
                if (value != null)
                {
                    changes["P1900_8_107"] = value;
                }
                value = context.Request.Form["SpaceSize"];
                if (value != null)
                {
                    changes["P1900_8_108"] = value;
                }
                value = context.Request.Form["MaxConnections"];
                if (value != null)
                {
                    changes["P1900_8_109"] = value;
                }
                value = context.Request.Form["MaxBandwidth"];
                if (value != null)
                {
                    changes["P1900_8_110"] = value;
                }
                value = context.Request.Form["ServerBindingsCount"];
                if (value != null)
                {
                    changes["P1900_8_111"] = value;
                }
                value = context.Request.Form["Script"];
                if (value != null)
                {
                    changes["P1900_8_112"] = value;
                }
                value = context.Request.Form["CanTry"];
                if (value != null)
                {
                    changes["P1900_8_113"] = value;
                }
                value = context.Request.Form["TrialDay"];
                if (value != null)
                {
                    changes["P1900_8_114"] = value;
                }
                value = context.Request.Form["CMSID"];
                if (value != null)
                {
                    changes["P1900_8_124"] = value;
                }
                value = context.Request.Form["DataID"];
                if (value != null)
                {
                    changes["P1900_8_125"] = value;
                }
                value = context.Request.Form["MetaKeywords"];
                if (value != null)
                {
                    changes["P1900_8_115" + Lang] = value;
                }
                value = context.Request.Form["MetaDescription"];
                if (value != null)
                {
                    changes["P1900_8_116" + Lang] = value;
                }
                value = context.Request.Form["Recommend"];
                if (value != null)
                {
                    changes["P1900_8_117"] = value;
                }
                value = context.Request.Form["Hold"];
                if (value != null)
                {
                    changes["P1900_8_118"] = value;
                }
                value = context.Request.Form["HitCount"];
                if (value != null)
                {
                    changes["P1900_8_119"] = value;
                }
                value = context.Request.Form["Up"];
                if (value != null)
                {
                    changes["P1900_8_126"] = value;
                }
                value = context.Request.Form["Down"];
                if (value != null)
                {
                    changes["P1900_8_127"] = value;
                }
                value = context.Request.Form["IsDisplay"];
                if (value != null)
                {
                    changes["P1900_8_120"] = value;
                }
                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    changes["P1900_8_132"] = value;
                }
                value = context.Request.Form["IsDeleted"];
                if (value != null)
                {
                    changes["P1900_8_135"] = value;
                }
                value = context.Request.Form["IsRecommended"];
                if (value != null)
                {
                    changes["P1900_8_122"] = value;
                }
                value = context.Request.Form["IsHeld"];
                if (value != null)
                {
                    changes["P1900_8_123"] = value;
                }
                // UpdateTime is read only in this branch; Add always sets P1900_8_134 to the
                // current time itself, and Modify converts this value with Convert.ToDateTime.
                value = context.Request.Form["UpdateTime"];
                if (value != null)
                {
                    changes["P1900_8_134"] = value;
                }
                // Modify returns nothing, so this branch sends back a null result.
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID holds inner IDs joined by '|'; empty pieces are skipped, so "3||7|" acts on 3
                // and then 7. Each ID is handled and saved on its own, so a bad piece stops the
                // loop after earlier IDs are already deleted.
                string ids = context.Request.QueryString["ID"];
                string[] arrIds = ids.Split('|');
                for (int i = 0; i < arrIds.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrIds[i]))
                    {
                        Delete(Convert.ToInt32(arrIds[i]));
                    }
                }
            }
            else if (operation == "Recycle")
            {
                // Same '|'-separated ID list as Delete; each ID is marked as recycled through
                // P1900_8_135.
                string ids = context.Request.QueryString["ID"];
                string[] arrIds = ids.Split('|');
                for (int i = 0; i < arrIds.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrIds[i]))
                    {
                        Recycle(Convert.ToInt32(arrIds[i]));
                    }
                }
            }
            else if (operation == "Recover")
            {
                // Same ID list pattern; each ID has P1900_8_135 cleared again.
                string ids = context.Request.QueryString["ID"];
                string[] arrIds = ids.Split('|');
                for (int i = 0; i < arrIds.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrIds[i]))
                    {
                        Recover(Convert.ToInt32(arrIds[i]));
                    }
                }
            }
            else if (operation == "Check")
            {
                // Same ID list pattern, setting P1900_8_132 for each ID.
                string ids = context.Request.QueryString["ID"];
                string[] arrIds = ids.Split('|');
                for (int i = 0; i < arrIds.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrIds[i]))
                    {
                        Check(Convert.ToInt32(arrIds[i]));
                    }
                }
            }
            else if (operation == "UnCheck")
            {
                // Same ID list pattern, clearing P1900_8_132 for each ID.
                string ids = context.Request.QueryString["ID"];
                string[] arrIds = ids.Split('|');
                for (int i = 0; i < arrIds.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrIds[i]))
                    {
                        UnCheck(Convert.ToInt32(arrIds[i]));
                    }
                }
            }
            else if (operation == "Recommend")
            {
                // Same ID list pattern, setting P1900_8_122 for each ID.
                string ids = context.Request.QueryString["ID"];
                string[] arrIds = ids.Split('|');
                for (int i = 0; i < arrIds.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrIds[i]))
                    {
                        Recommend(Convert.ToInt32(arrIds[i]));
                    }
                }
            }
            else if (operation == "UnRecommend")
            {
                // Same ID list pattern, clearing P1900_8_122 for each ID.
                string ids = context.Request.QueryString["ID"];
                string[] arrIds = ids.Split('|');
                for (int i = 0; i < arrIds.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrIds[i]))
                    {
                        UnRecommend(Convert.ToInt32(arrIds[i]));
                    }
                }
            }
            else if (operation == "Hold")
            {
                // Same ID list pattern, setting P1900_8_123 for each ID.
                string ids = context.Request.QueryString["ID"];
                string[] arrIds = ids.Split('|');
                for (int i = 0; i < arrIds.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrIds[i]))
                    {
                        Hold(Convert.ToInt32(arrIds[i]));
                    }
                }
            }
            else if (operation == "UnHold")
            {
                // Same ID list pattern, clearing P1900_8_123 for each ID.
                string ids = context.Request.QueryString["ID"];
                string[] arrIds = ids.Split('|');
                for (int i = 0; i < arrIds.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrIds[i]))
                    {
                        UnHold(Convert.ToInt32(arrIds[i]));
                    }
                }
            }
            else if (operation == "MoveRecommend")
            {
                // From and To are both required integers; Convert.ToInt32 turns a missing value
                // into 0 rather than failing.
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
                // Page and PageSize default to -1 when absent; CreateAllThumbnail passes this same
                // -1 pair when it reads all rows.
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
                // Condition and Sort go to the DAL as raw text, unchanged by this layer.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }
            else if (operation == "IncrementHitCount")
            {
                // The three Increment operations and the three Get counters take a single integer
                // ID and do no right check at this layer.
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
                // The ID must be GUID text; malformed text makes the Guid constructor throw a
                // FormatException before any lookup.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(id);
            }
            else if (operation == "Replace")
            {
                // Replace takes its three arguments from the form body, not the query string.
                string property = context.Request.Form["Property"];
                string from = context.Request.Form["From"];
                string to = context.Request.Form["To"];
                Replace(property, from, to);
            }
            else if (operation == "CreateAllThumbnail")
            {
                // Rebuilds thumbnails for all products in a single request; see
                // CreateAllThumbnail.
                CreateAllThumbnail();
            }
            else
            {
                // Any unknown or missing Operation ends here with the same message text that
                // NortefenUpload uses.
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// Routes an upload call to one of the three upload methods by the Operation query value.
        /// The ref uploadFile is passed straight through, so the path the chosen method writes
        /// during the isLast false call becomes the caller's target path.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadPicture")
            {
                UploadPicture(fieldName, ref uploadFile, isLast);
            }
            else if (operation == "UploadThumbnail")
            {
                UploadThumbnail(fieldName, ref uploadFile, isLast);
            }
            else if (operation == "UploadWebSite")
            {
                UploadWebSite(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// Refreshes the product through base.SmartUpdate and then each category up its parent
        /// chain. The id must be a boxed Guid or a boxed int: a Guid is turned into an inner ID,
        /// and anything else is unboxed as int, so a long or a string would throw
        /// InvalidCastException.
        /// </summary>
        private void SmartUpdate(object id)
        {
            int innerID = 0;
            if (id is Guid)
            {
                innerID = Dal.GetInnerIDFromGuid((Guid)id);
            }
            else
            {
                innerID = (int)id;
            }
            // The product row itself is refreshed first, before its category is read.
            base.SmartUpdate("Product", innerID, null, null, null, false);
            // The row must still exist here, which is why Delete calls SmartUpdate before
            // Dal.Delete.
            Dictionary<string, object> dtProduct = Dal.Get(innerID);
            // Categories are walked only when P1900_8_100 holds a non-empty Guid; Add and Modify
            // store DBNull instead of Guid.Empty for an empty category.
            if ((Guid)dtProduct["P1900_8_100"] != Guid.Empty)
            {
                // P1900_8_138 carries the category's inner ID, which is used both for this refresh
                // and for the first Get below.
                base.SmartUpdate("ProductCategory", dtProduct["P1900_8_138"], null, null, null, false);

                // The category object is created with checkRight false, so walking the chain needs
                // no rights beyond those already checked for the product.
                using (IProductCategory productCategory =
                        (IProductCategory)Manager.CreateObject("ProductCategory", InstanceID, Lang, false))
                {
                    Dictionary<string, object> productCategoryRow =
                            productCategory.Get((int)dtProduct["P1900_8_138"]);
                    // Climbs the chain through P1900_5_83 until a category whose value equals
                    // Guid.Empty, refreshing each ancestor in turn. For a category whose parent is
                    // the root, the loop runs once.
                    while (!object.Equals(productCategoryRow["P1900_5_83"], Guid.Empty))
                    {
                        innerID = productCategory.GetInnerIDFromGuid((Guid)productCategoryRow["P1900_5_83"]);
                        base.SmartUpdate("ProductCategory", innerID, null, null, null, false);
                        productCategoryRow = productCategory.Get(innerID);
                    }
                }
            }
            // The closing call with all-null arguments follows the per-row refreshes; what it does
            // is decided by the base class.
            base.SmartUpdate(null, null, null, null, null, null);
        }

        /// <summary>
        /// Plain pass-through to the DAL lookup; no right check is made.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Plain pass-through to the DAL lookup; no right check is made.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Returns one product row as a dictionary. For rows whose P1900_8_104 equals "WebSite", it
        /// also fills P1900_8_140 with the site archive path.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                // The right is checked against the row's Guid, so the inner ID is resolved before
                // the row is read.
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            Dictionary<string, object> dtProduct = Dal.Get(id);
            // object.Equals compares the stored value with the string "WebSite" exactly, so a
            // different case or a DBNull skips the archive lookup.
            if (object.Equals(dtProduct["P1900_8_104"], "WebSite"))
            {
                Dictionary<string, string> dtBasic = null;
                using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    dtBasic = instanceConfig.GetBasicSettings();
                }
                // The archive path is the P1900_1_10 folder plus the P1900_8_98 value plus ".zip";
                // with a folder of "/sites" or "/sites/" and a value of A1, both give
                // "/sites/A1.zip". UploadWebSite and Delete build the same path.
                string uploadFile = dtBasic["P1900_1_10"].ToString().TrimEnd('/') + "/" +
                        dtProduct["P1900_8_98"] + ".zip";
                if (File.Exists(Manager.MapPath(uploadFile)))
                {
                    dtProduct["P1900_8_140"] = uploadFile;
                }
                else
                {
                    // An empty string, not DBNull, tells callers that the archive file does not
                    // exist on disk.
                    dtProduct["P1900_8_140"] = string.Empty;
                }
            }
            return dtProduct;
        }

        /// <summary>
        /// Inserts a product and returns its Guid. The dictionary is changed in place: the ID is
        /// made a Guid, reference columns become Guid or DBNull, empty text columns become DBNull,
        /// and audit columns are filled before Dal.Add.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty ID gets a fresh Guid; any other value that is not already a Guid
            // must parse as GUID text, or the Guid constructor throws.
            if (!item.ContainsKey("P1900_8_96") || item["P1900_8_96"].ToString() == string.Empty)
            {
                item["P1900_8_96"] = Guid.NewGuid();
            }
            else if (!(item["P1900_8_96"] is Guid))
            {
                item["P1900_8_96"] = new Guid(item["P1900_8_96"].ToString());
            }

            // For reference columns, both an empty string and the text of Guid.Empty become
            // DBNull; any other text must parse as a GUID. ToString means the value must not be
            // null.
            if (item.ContainsKey("P1900_8_100"))
            {
                string value = item["P1900_8_100"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    item["P1900_8_100"] = DBNull.Value;
                }
                else
                {
                    item["P1900_8_100"] = new Guid(value);
                }
            }
            // Text columns are cast with (string), so each present value must be a string or null;
            // null and "" both become DBNull, and other strings are kept as they are.
            if (item.ContainsKey("P1900_8_139" + Lang))
            {
                string str = (string)item["P1900_8_139" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1900_8_139" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1900_8_137" + Lang))
            {
                string str = (string)item["P1900_8_137" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1900_8_137" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1900_8_101" + Lang))
            {
                string str = (string)item["P1900_8_101" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1900_8_101" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1900_8_102"))
            {
                string str = (string)item["P1900_8_102"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1900_8_102"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1900_8_103"))
            {
                string str = (string)item["P1900_8_103"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1900_8_103"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1900_8_104"))
            {
                string str = (string)item["P1900_8_104"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1900_8_104"] = DBNull.Value;
                }
            }
            // P1900_8_106, filled from UnitID in ExecuteService, follows the same Guid-or-DBNull
            // rule as P1900_8_100.
            if (item.ContainsKey("P1900_8_106"))
            {
                string value = item["P1900_8_106"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    item["P1900_8_106"] = DBNull.Value;
                }
                else
                {
                    item["P1900_8_106"] = new Guid(value);
                }
            }
            if (item.ContainsKey("P1900_8_107"))
            {
                string str = (string)item["P1900_8_107"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1900_8_107"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1900_8_112"))
            {
                string str = (string)item["P1900_8_112"];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1900_8_112"] = DBNull.Value;
                }
            }
            // P1900_8_124 and P1900_8_125, filled from CMSID and DataID, follow the same
            // Guid-or-DBNull rule.
            if (item.ContainsKey("P1900_8_124"))
            {
                string value = item["P1900_8_124"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    item["P1900_8_124"] = DBNull.Value;
                }
                else
                {
                    item["P1900_8_124"] = new Guid(value);
                }
            }
            if (item.ContainsKey("P1900_8_125"))
            {
                string value = item["P1900_8_125"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    item["P1900_8_125"] = DBNull.Value;
                }
                else
                {
                    item["P1900_8_125"] = new Guid(value);
                }
            }
            if (item.ContainsKey("P1900_8_115" + Lang))
            {
                string str = (string)item["P1900_8_115" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1900_8_115" + Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1900_8_116" + Lang))
            {
                string str = (string)item["P1900_8_116" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    item["P1900_8_116" + Lang] = DBNull.Value;
                }
            }

            // When a user is signed in, their name and ID are recorded, and the ID text must parse
            // as a GUID; with no user, these two columns are left to whatever the caller supplied.
            Dictionary<string, string> operatorInfo = Manager.User;
            if (operatorInfo != null)
            {
                item["P1900_8_128"] = operatorInfo["Name"];
                item["P1900_8_129"] = new Guid(operatorInfo["ID"]);
            }
            // The two timestamps are set from separate DateTime.Now calls, so they can differ by a
            // few ticks.
            item["P1900_8_133"] = DateTime.Now;
            item["P1900_8_134"] = DateTime.Now;

            // The row must exist before SmartUpdate, which resolves the Guid to an inner ID
            // through the DAL.
            Dal.Add(item);

            // A Guid is passed here, so SmartUpdate takes its Guid branch; Modify and the others
            // pass an int.
            SmartUpdate(item["P1900_8_96"]);

            return (Guid)item["P1900_8_96"];
        }

        /// <summary>
        /// Updates only the columns present in changes, applying the same conversions as Add to the
        /// keys it handles, then refreshes the product and its category chain.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // Unlike Add, an empty ID is not replaced; any value that is not already a Guid must
            // parse as GUID text.
            if (changes.ContainsKey("P1900_8_96") && !(changes["P1900_8_96"] is Guid))
            {
                changes["P1900_8_96"] = new Guid(changes["P1900_8_96"].ToString());
            }

            // Clearing the category with "" or the text of Guid.Empty stores DBNull, so
            // SmartUpdate then skips the category walk.
            if (changes.ContainsKey("P1900_8_100"))
            {
                string value = changes["P1900_8_100"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    changes["P1900_8_100"] = DBNull.Value;
                }
                else
                {
                    changes["P1900_8_100"] = new Guid(value);
                }
            }
            if (changes.ContainsKey("P1900_8_101" + Lang))
            {
                string str = (string)changes["P1900_8_101" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1900_8_101" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1900_8_102"))
            {
                string str = (string)changes["P1900_8_102"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1900_8_102"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1900_8_103"))
            {
                string str = (string)changes["P1900_8_103"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1900_8_103"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1900_8_104"))
            {
                string str = (string)changes["P1900_8_104"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1900_8_104"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1900_8_106"))
            {
                string value = changes["P1900_8_106"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    changes["P1900_8_106"] = DBNull.Value;
                }
                else
                {
                    changes["P1900_8_106"] = new Guid(value);
                }
            }
            if (changes.ContainsKey("P1900_8_107"))
            {
                string str = (string)changes["P1900_8_107"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1900_8_107"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1900_8_112"))
            {
                string str = (string)changes["P1900_8_112"];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1900_8_112"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1900_8_124"))
            {
                string value = changes["P1900_8_124"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    changes["P1900_8_124"] = DBNull.Value;
                }
                else
                {
                    changes["P1900_8_124"] = new Guid(value);
                }
            }
            if (changes.ContainsKey("P1900_8_125"))
            {
                string value = changes["P1900_8_125"].ToString();
                if (value == string.Empty || value == Guid.Empty.ToString())
                {
                    changes["P1900_8_125"] = DBNull.Value;
                }
                else
                {
                    changes["P1900_8_125"] = new Guid(value);
                }
            }
            if (changes.ContainsKey("P1900_8_115" + Lang))
            {
                string str = (string)changes["P1900_8_115" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1900_8_115" + Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1900_8_116" + Lang))
            {
                string str = (string)changes["P1900_8_116" + Lang];
                if (string.IsNullOrEmpty(str))
                {
                    changes["P1900_8_116" + Lang] = DBNull.Value;
                }
            }
            // Convert.ToDateTime parses the UpdateTime text with the current culture, so a badly
            // formed value throws before anything is written.
            if (changes.ContainsKey("P1900_8_134"))
            {
                changes["P1900_8_134"] = Convert.ToDateTime(changes["P1900_8_134"]);
            }

            // The write happens before SmartUpdate so that the refresh sees the new values,
            // including a changed category.
            Dal.Modify(id, changes);

            SmartUpdate(id);
        }

        /// <summary>
        /// Removes a product's thumbnail, picture and, for "WebSite" rows, its archive from disk,
        /// then refreshes the chain and deletes the row.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // The row is read first because its file paths are needed before it is gone.
            Dictionary<string, object> dtProduct = Dal.Get(id);
            string uploadFile = string.Empty;
            uploadFile = dtProduct["P1900_8_103"].ToString();
            // A file is removed only when its path is site-rooted (starts with "/"), resolves
            // inside the configured folder, and exists; other values, such as external URLs, are
            // left alone.
            if (uploadFile.StartsWith("/") && IsInFolder(uploadFile, "P1900_1_4") && File.Exists(Manager.MapPath(uploadFile)))
            {
                File.Delete(Manager.MapPath(uploadFile));
            }
            uploadFile = dtProduct["P1900_8_102"].ToString();
            if (uploadFile.StartsWith("/") && IsInFolder(uploadFile, "P1900_1_5") && File.Exists(Manager.MapPath(uploadFile)))
            {
                File.Delete(Manager.MapPath(uploadFile));
            }
            // The archive path is rebuilt exactly as Get builds it, from P1900_1_10 and
            // P1900_8_98.
            if (object.Equals(dtProduct["P1900_8_104"], "WebSite"))
            {
                Dictionary<string, string> dtBasic = null;
                using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    dtBasic = instanceConfig.GetBasicSettings();
                }
                uploadFile = dtBasic["P1900_1_10"].ToString().TrimEnd('/') + "/" + dtProduct["P1900_8_98"] + ".zip";
                if (IsInFolder(uploadFile, "P1900_1_10") && File.Exists(Manager.MapPath(uploadFile)))
                {
                    File.Delete(Manager.MapPath(uploadFile));
                }
            }

            // SmartUpdate reads the row through Dal.Get, so it must run while the row still
            // exists.
            SmartUpdate(id);

            Dal.Delete(id);
        }

        /// <summary>
        /// Marks the row as recycled by setting P1900_8_135, the column ExecuteService fills from
        /// IsDeleted, without removing anything from disk.
        /// </summary>
        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1900_8_135"] = true;

            Dal.Modify(id, changes);

            SmartUpdate(id);
        }

        /// <summary>
        /// Clears P1900_8_135 again, undoing Recycle.
        /// </summary>
        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1900_8_135"] = false;

            Dal.Modify(id, changes);

            SmartUpdate(id);
        }

        /// <summary>
        /// Sets P1900_8_132, the column ExecuteService fills from IsChecked.
        /// </summary>
        public void Check(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1900_8_132"] = true;

            Dal.Modify(id, changes);

            SmartUpdate(id);
        }

        /// <summary>
        /// Clears P1900_8_132, undoing Check.
        /// </summary>
        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1900_8_132"] = false;

            Dal.Modify(id, changes);

            SmartUpdate(id);
        }

        /// <summary>
        /// Sets P1900_8_122, the column ExecuteService fills from IsRecommended.
        /// </summary>
        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1900_8_122"] = true;

            Dal.Modify(id, changes);

            SmartUpdate(id);
        }

        /// <summary>
        /// Clears P1900_8_122, undoing Recommend.
        /// </summary>
        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1900_8_122"] = false;

            Dal.Modify(id, changes);

            SmartUpdate(id);
        }

        /// <summary>
        /// Sets P1900_8_123, the column ExecuteService fills from IsHeld.
        /// </summary>
        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1900_8_123"] = true;

            Dal.Modify(id, changes);

            SmartUpdate(id);
        }

        /// <summary>
        /// Clears P1900_8_123, undoing Hold.
        /// </summary>
        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1900_8_123"] = false;

            Dal.Modify(id, changes);

            SmartUpdate(id);
        }

        /// <summary>
        /// The right is checked without a row Guid, and the reordering itself is left to the DAL.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }

            Dal.MoveRecommend(from, to);

            // Only the from row is refreshed; the to row is not passed to SmartUpdate.
            SmartUpdate(from);
        }

        /// <summary>
        /// Same pattern as MoveRecommend, applied to the hold ordering, with only from refreshed
        /// afterwards.
        /// </summary>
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
        /// Returns the DAL's page as a DataTable after a list-level right check.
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
        /// Passes straight through to the DAL; no right check is made here.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// GetThumbnailImage requires an abort delegate; this one always returns false, so it never
        /// asks for an abort.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Tells whether a site-relative file lies inside the folder stored under folderKey in the
        /// basic settings. Both paths are mapped to disk and made absolute with Path.GetFullPath,
        /// so ".." segments are resolved before the comparison.
        /// </summary>
        private bool IsInFolder(string file, string folderKey)
        {
            Dictionary<string, string> dtBasic = null;
            using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
            {
                dtBasic = instanceConfig.GetBasicSettings();
            }
            // The folder is given exactly one trailing separator, so a folder "/pic" does not
            // match a file "/pictures/a.jpg" whose mapped path only shares the text prefix.
            string folder = Path.GetFullPath(Manager.MapPath(dtBasic[folderKey].TrimEnd('/') + "/")).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            // The comparison ignores case, which matches how Windows file paths compare.
            return Path.GetFullPath(Manager.MapPath(file)).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Two-phase picture upload for the product whose inner ID is in the ID query value. The
        /// isLast false call sets uploadFile to the target path; the isLast true call replaces the
        /// old picture, may add a watermark and a thumbnail, and stores the paths.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // The ID query value is read here and again below; both reads must give the same
                // integer.
                ValidateRight("UploadPicture", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;

            int id = Convert.ToInt32(request.QueryString["ID"]);

            Dictionary<string, string> dtBasic = null;
            using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
            {
                dtBasic = instanceConfig.GetBasicSettings();
            }

            // First phase: only the target path is chosen, and no row is changed yet.
            if (!isLast)
            {
                string pictureFolder = dtBasic["P1900_1_5"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(pictureFolder));
                // With UploadFileNameBySystem true, the name becomes the ID, "_", a 14-digit local
                // timestamp, and the original extension, e.g. "/pics/12_" plus the digits plus
                // ".jpg". Two uploads for the same ID within one second get the same name.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = pictureFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") +
                            Path.GetExtension(uploadFile);
                }
                else
                {
                    // Otherwise the client's file name is kept, but Path.GetFileName drops any
                    // directory part, so the file always lands directly in the picture folder.
                    uploadFile = pictureFolder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                // Second phase: uploadFile now holds the path chosen in the first phase.
                Dictionary<string, object> dtProduct = Dal.Get(id);

                string originalPicture = dtProduct["P1900_8_102"].ToString();
                // The old picture is removed only if it is a different path, ignoring case, so
                // re-uploading to the same name never deletes the new file; it must also be
                // site-rooted, inside P1900_1_5, and exist.
                if (!originalPicture.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) &&
                        originalPicture.StartsWith("/") && IsInFolder(originalPicture, "P1900_1_5") && File.Exists(Manager.MapPath(originalPicture)))
                {
                    File.Delete(Manager.MapPath(originalPicture));
                }

                Dictionary<string, object> item = new Dictionary<string, object>();
                // Only P1900_8_102, and P1900_8_103 when a thumbnail is made, are written, so
                // other columns keep their values.
                item["P1900_8_102"] = uploadFile;
                string pictureFile = Manager.MapPath(uploadFile);
                // The watermark is applied to the saved picture before any thumbnail is made, so
                // the thumbnail is scaled from the watermarked image.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(pictureFile, Lang);
                }
                // Thumbnail width and height come from P1900_1_1 and P1900_1_2 in the settings,
                // and the thumbnail takes the picture's own file name inside the P1900_1_4 folder.
                if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
                {
                    int thumbnailWidth = Convert.ToInt32(dtBasic["P1900_1_1"]);
                    int thumbnailHeight = Convert.ToInt32(dtBasic["P1900_1_2"]);
                    string fileName = Path.GetFileName(uploadFile);
                    string thumbnailFolder = dtBasic["P1900_1_4"].ToString().TrimEnd('/') + "/";
                    Manager.MakeSureFolderExist(Manager.MapPath(thumbnailFolder));
                    string originalThumbnail = dtProduct["P1900_8_103"].ToString();
                    // The old thumbnail is kept if it already has the new thumbnail's path,
                    // ignoring case, since the save below overwrites it.
                    if (!originalThumbnail.Equals(thumbnailFolder + fileName, StringComparison.InvariantCultureIgnoreCase) &&
                            originalThumbnail.StartsWith("/") && IsInFolder(originalThumbnail, "P1900_1_4") && File.Exists(Manager.MapPath(originalThumbnail)))
                    {
                        File.Delete(Manager.MapPath(originalThumbnail));
                    }
                    // The thumbnail is saved in the picture's own format, read from RawFormat, and
                    // scaled to exactly the configured size, whatever the picture's aspect ratio.
                    Image image = Image.FromFile(pictureFile);
                    ImageFormat imageFormat = image.RawFormat;
                    Image.GetThumbnailImageAbort myCallback = ThumbnailCallback;
                    Image t = image.GetThumbnailImage(thumbnailWidth, thumbnailHeight, myCallback, IntPtr.Zero);
                    t.Save(Manager.MapPath(thumbnailFolder + fileName), imageFormat);
                    image.Dispose();
                    // The stored thumbnail path is site-relative, matching what the isLast false
                    // call would build.
                    item["P1900_8_103"] = thumbnailFolder + fileName;
                }
                // SmartUpdate must follow the write so the refresh sees the new picture path.
                Dal.Modify(id, item);

                SmartUpdate(id);
            }
        }

        /// <summary>
        /// Two-phase thumbnail upload, matching UploadPicture but using the P1900_1_4 folder and
        /// column P1900_8_103, with no scaling.
        /// </summary>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadThumbnail", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;

            int id = Convert.ToInt32(request.QueryString["ID"]);

            // First phase: builds the target path with the same naming rules as UploadPicture.
            if (!isLast)
            {
                Dictionary<string, string> dtBasic = null;
                using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    dtBasic = instanceConfig.GetBasicSettings();
                }

                string thumbnailFolder = dtBasic["P1900_1_4"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(thumbnailFolder));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = thumbnailFolder + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") +
                            Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = thumbnailFolder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                Dictionary<string, object> dtProduct = Dal.Get(id);

                string originalThumbnail = dtProduct["P1900_8_103"].ToString();
                // The old thumbnail is deleted only when it differs from the new path and is
                // site-rooted, inside P1900_1_4, and exists.
                if (!originalThumbnail.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) &&
                        originalThumbnail.StartsWith("/") && IsInFolder(originalThumbnail, "P1900_1_4") && File.Exists(Manager.MapPath(originalThumbnail)))
                {
                    File.Delete(Manager.MapPath(originalThumbnail));
                }

                // The uploaded file is watermarked in place when AddWaterMark is true.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }

                Dictionary<string, object> item = new Dictionary<string, object>();
                // Only the thumbnail column is written, so the picture column is left as it is.
                item["P1900_8_103"] = uploadFile;
                Dal.Modify(id, item);

                SmartUpdate(id);
            }
        }

        /// <summary>
        /// Prepares a site archive upload. Only the isLast false call does work; the isLast true
        /// call writes nothing, since Get and Delete find the archive by its fixed name.
        /// </summary>
        public void UploadWebSite(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadWebSite", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            // The target is chosen here, and the client's file name is ignored.
            if (!isLast)
            {
                HttpRequest request = HttpContext.Current.Request;

                int id = Convert.ToInt32(request.QueryString["ID"]);
                Dictionary<string, string> dtBasic = null;
                using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    dtBasic = instanceConfig.GetBasicSettings();
                }
                Dictionary<string, object> dtProduct = Dal.Get(id);

                string fileFolder = dtBasic["P1900_1_10"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(fileFolder));
                // The archive is always named from P1900_8_98 plus ".zip", so each product has one
                // archive, and a new upload replaces it.
                uploadFile = fileFolder + dtProduct["P1900_8_98"] + ".zip";
                // P1900_8_98 is part of the path, so a value containing ".." or separators could
                // leave the folder; such a path is rejected with an exception before anything is
                // deleted.
                if (!IsInFolder(uploadFile, "P1900_1_10"))
                {
                    throw new Exception("lang_header_param");
                }
                // An existing archive is deleted before the new upload is written, so a failed
                // upload leaves no archive behind.
                if (File.Exists(Manager.MapPath(uploadFile)))
                {
                    File.Delete(Manager.MapPath(uploadFile));
                }
            }
        }

        /// <summary>
        /// The three Increment methods pass straight to the DAL with no right check and no
        /// SmartUpdate.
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
        /// The three Get counters return the DAL's value with no right check.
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
        /// Bulk text replacement in a column named by property; the DAL does the work, and no
        /// SmartUpdate follows.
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
        /// Rebuilds the thumbnail of every product that has a local picture on disk, using the
        /// configured size. Rows whose thumbnail path does not start with the thumbnail folder plus
        /// the row ID get a new timestamped name recorded first.
        /// </summary>
        public void CreateAllThumbnail()
        {
            if (CheckRight)
            {
                ValidateRight("CreateAllThumbnail", Guid.Empty);
            }

            int thumbnailWidth;
            int thumbnailHeight;
            Dictionary<string, string> dtBasic = null;
            // The size is read inside the using block, but dtBasic stays usable after the config
            // object is disposed because only the dictionary is kept.
            using (InstanceConfig instanceConfig = new InstanceConfig(InstanceID, Lang, false, null))
            {
                dtBasic = instanceConfig.GetBasicSettings();
                thumbnailWidth = Convert.ToInt32(dtBasic["P1900_1_1"]);
                thumbnailHeight = Convert.ToInt32(dtBasic["P1900_1_2"]);
            }
            string thumbnailFolder = dtBasic["P1900_1_4"].ToString().TrimEnd('/') + "/";
            Manager.MakeSureFolderExist(Manager.MapPath(thumbnailFolder));

            // One dictionary is reused for every row and cleared before each write, so no row
            // inherits another row's values.
            Dictionary<string, object> item = new Dictionary<string, object>();
            // The -1 pair is the same one ExecuteService passes when Page and PageSize are absent;
            // every returned row is visited.
            DataTable dt = Dal.List(-1, -1, null, null);
            foreach (DataRow dr in dt.Rows)
            {
                string picture = dr["P1900_8_102"].ToString();
                // Rows with no picture, a non-local picture, or a missing file are skipped.
                if (picture.StartsWith("/") && File.Exists(Manager.MapPath(picture)))
                {
                    string thumbnail = dr["P1900_8_103"].ToString();
                    // Only rows whose current thumbnail is already site-rooted are rebuilt; an
                    // empty thumbnail value leaves the row skipped.
                    if (thumbnail.StartsWith("/"))
                    {
                        int id = (int)dr["P1900_8_97"];
                        // P1900_8_97 holds the row's integer inner ID, which is also the key that
                        // Dal.Modify takes. When the current name lacks the ID prefix, a new name
                        // is built the same way UploadPicture names system files.
                        if (!thumbnail.StartsWith(thumbnailFolder + id))
                        {
                            thumbnail = thumbnailFolder + id +
                                    "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(picture);
                            item.Clear();
                            item["P1900_8_103"] = thumbnail;
                            Dal.Modify(id, item);
                        }
                        // Both images are in using blocks, so file handles are released after each
                        // row even when Save throws.
                        using (Image image = Image.FromFile(Manager.MapPath(picture)))
                        {
                            ImageFormat imageFormat = image.RawFormat;
                            Image.GetThumbnailImageAbort myCallback = ThumbnailCallback;
                            using (Image t = image.GetThumbnailImage(thumbnailWidth, thumbnailHeight, myCallback, IntPtr.Zero))
                            {
                                t.Save(Manager.MapPath(thumbnail), imageFormat);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Typed view of DalBase; every Dal call in Product goes through this cast.
        /// </summary>
        private QuanoRen.HostModule.Dal.IProduct Dal
        {
            get { return (QuanoRen.HostModule.Dal.IProduct)DalBase; }
        }

        /// <summary>
        /// Business object for rows linking a product to a binding. Keys P1900_7_143 and
        /// P1900_7_144 hold the product and binding Guids and P1900_7_145 the amount, as
        /// ExecuteService fills them.
        /// </summary>
        public class Binding : DbObjectBase, QuanoRen.HostModule.Product.IBinding
        {
            public Binding(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            /// <summary>
            /// Same dispatch pattern as Product.ExecuteService, with Add, Modify, Set, Delete and
            /// List, and the same exception for unknown operations.
            /// </summary>
            public override object ExecuteService(System.Web.HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // All four fields are copied even when absent; ProductID and BindingID must be
                    // present and parse as GUIDs, because Add converts them with ToString and the
                    // Guid constructor.
                    item["P1900_7_143"] = context.Request.Form["ProductID"];
                    item["P1900_7_144"] = context.Request.Form["BindingID"];
                    item["P1900_7_145"] = context.Request.Form["Amount"];
                    item["P1900_7_146"] = context.Request.Form["IsPresent"];
                    result = Add(item);
                }
                else if (operation == "Modify")
                {
                    // Only Amount and IsPresent can be changed; the product and binding of an
                    // existing row stay fixed.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string value = null;
                    value = context.Request.Form["Amount"];
                    if (value != null)
                    {
                        changes["P1900_7_145"] = value;
                    }
                    value = context.Request.Form["IsPresent"];
                    if (value != null)
                    {
                        changes["P1900_7_146"] = value;
                    }
                    Modify(id, changes);
                }
                else if (operation == "Set")
                {
                    // Set takes both GUIDs and an integer amount, all three required; the DAL
                    // decides how the row is created or updated.
                    Guid productID = new Guid(context.Request.Form["ProductID"]);
                    Guid bindingID = new Guid(context.Request.Form["BindingID"]);
                    int amount = Convert.ToInt32(context.Request.Form["Amount"]);
                    Set(productID, bindingID, amount);
                }
                else if (operation == "Delete")
                {
                    // With an ID list, rows are deleted by inner ID as in Product; without one,
                    // the ProductID and BindingID query values choose the row.
                    string id = context.Request.QueryString["ID"];
                    if (id != null)
                    {
                        string[] arrIds = id.Split('|');
                        for (int i = 0; i < arrIds.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(arrIds[i]))
                            {
                                Delete(Convert.ToInt32(arrIds[i]));
                            }
                        }
                    }
                    else
                    {
                        // Both query values must be GUID text, or the Guid constructor throws
                        // before any delete.
                        Guid productID = new Guid(context.Request.QueryString["ProductID"]);
                        Guid bindingID = new Guid(context.Request.QueryString["BindingID"]);
                        Delete(productID, bindingID);
                    }
                }
                else if (operation == "List")
                {
                    string value = null;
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
            /// Inserts a binding row and returns its Guid, giving it a fresh Guid when the ID key
            /// is missing or empty.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                // Same ID rule as Product.Add: a missing or empty value gets a new Guid, and other
                // text must parse as a GUID.
                if (!item.ContainsKey("P1900_7_141") || item["P1900_7_141"].ToString() == string.Empty)
                {
                    item["P1900_7_141"] = Guid.NewGuid();
                }
                else if (!(item["P1900_7_141"] is Guid))
                {
                    item["P1900_7_141"] = new Guid(item["P1900_7_141"].ToString());
                }

                // Both keys must exist and be non-null, or the indexer or ToString throws; text
                // values must parse as GUIDs.
                if (!(item["P1900_7_143"] is Guid))
                {
                    item["P1900_7_143"] = new Guid(item["P1900_7_143"].ToString());
                }
                if (!(item["P1900_7_144"] is Guid))
                {
                    item["P1900_7_144"] = new Guid(item["P1900_7_144"].ToString());
                }

                Dal.Add(item);

                return (Guid)item["P1900_7_141"];
            }

            /// <summary>
            /// Writes changes as they are; no conversion or refresh follows.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Modify", guid);
                }

                Dal.Modify(id, changes);
            }

            /// <summary>
            /// The right is checked without a row Guid, since the row is named by the product and
            /// binding pair.
            /// </summary>
            public void Set(Guid productID, Guid bindingID, int amount)
            {
                if (CheckRight)
                {
                    ValidateRight("Set", Guid.Empty);
                }

                Dal.Set(productID, bindingID, amount);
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
            /// Deletes by product and binding pair, with the right checked against Guid.Empty
            /// because no single row Guid is known here.
            /// </summary>
            public void Delete(Guid productID, Guid bindingID)
            {
                if (CheckRight)
                {
                    ValidateRight("Delete", Guid.Empty);
                }

                Dal.Delete(productID, bindingID);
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
            /// Typed view of DalBase for binding rows; every Dal call in Binding goes through this
            /// cast.
            /// </summary>
            private QuanoRen.HostModule.Dal.Product.IBinding Dal
            {
                get { return (QuanoRen.HostModule.Dal.Product.IBinding)DalBase; }
            }
        }
    }
}
