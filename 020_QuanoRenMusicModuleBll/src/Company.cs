/*
 * Business-layer object for company records that turns HTTP requests into data-layer calls.
 * ExecuteService reads the Operation query value and, for Add and Modify, copies posted form
 * fields into a dictionary keyed by storage column names. The Name, Description and Address keys
 * get the Lang suffix. Add, Modify, Delete, Get and List each call ValidateRight when CheckRight
 * is set, and Add and Modify turn empty strings into DBNull before calling the Dal property. After
 * writes, the private SmartUpdate reads the stored page fields back and hands them to the base
 * class. Logo uploads arrive through NortefenUpload and are handled by UploadLogo in two phases
 * selected by isLast.
 */
namespace QuanoRen.MusicModule.Bll
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Web;
    using QuanoRen;
    using QuanoRen.MusicModule.Dal;

    public class Company : DbObjectBase, QuanoRen.MusicModule.ICompany
    {
        /// <summary>
        /// Arguments go straight to the base constructor, which supplies the Lang, CheckRight,
        /// InstanceID, Manager and DalBase members used throughout this class.
        /// </summary>
        public Company(int instanceID, string lang, bool checkRight, string database)
            :base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Dispatches on the Operation query-string value. Add returns the new record's Guid, List
        /// returns a DataTable, GetInnerIDFromGuid returns an int, and Modify and Delete return
        /// null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                String value = null;

                // A form field is copied only when it was posted, so an absent field leaves its
                // key out of the dictionary rather than adding a null; Add later turns empty
                // strings into DBNull.
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    // Language-dependent text gets the Lang suffix on its key, so the same form
                    // field writes a different column for each language.
                    item["P1999_18_282" + Lang] = value;
                }

                value = context.Request.Form["Description"];
                if (value != null)
                {
                    item["P1999_18_283" + Lang] = value;
                }

                value = context.Request.Form["Address"];
                if (value != null)
                {
                    item["P1999_18_284" + Lang] = value;
                }

                value = context.Request.Form["FoundedDate"];
                if (value != null)
                {
                    item["P1999_18_285"] = value;
                }

                value = context.Request.Form["Phone"];
                if (value != null)
                {
                    item["P1999_18_286"] = value;
                }

                value = context.Request.Form["Logo"];
                if (value != null)
                {
                    item["P1999_18_287"] = value;
                }

                value = context.Request.Form["PageGenerate"];
                if (value != null)
                {
                    item["P1999_18_418"] = value;
                }

                value = context.Request.Form["PageTemplate"];
                if (value != null)
                {
                    item["P1999_18_419"] = value;
                }

                value = context.Request.Form["PageID"];
                if (value != null)
                {
                    item["P1999_18_420"] = value;
                }

                value = context.Request.Form["PageExtension"];
                if (value != null)
                {
                    item["P1999_18_421"] = value;
                }

                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 returns 0 when ID is missing from the query string, so the
                // update then targets inner ID 0.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                String value = null;

                // Changes are built the same way as in Add, so only fields present in the posted
                // form are passed on to be changed.
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    changes["P1999_18_282" + Lang] = value;
                }

                value = context.Request.Form["Description"];
                if (value != null)
                {
                    changes["P1999_18_283" + Lang] = value;
                }

                value = context.Request.Form["Address"];
                if (value != null)
                {
                    changes["P1999_18_284" + Lang] = value;
                }

                value = context.Request.Form["FoundedDate"];
                if (value != null)
                {
                    changes["P1999_18_285"] = value;
                }

                value = context.Request.Form["Phone"];
                if (value != null)
                {
                    changes["P1999_18_286"] = value;
                }

                value = context.Request.Form["Logo"];
                if (value != null)
                {
                    changes["P1999_18_287"] = value;
                }

                value = context.Request.Form["PageGenerate"];
                if (value != null)
                {
                    changes["P1999_18_418"] = value;
                }

                value = context.Request.Form["PageTemplate"];
                if (value != null)
                {
                    changes["P1999_18_419"] = value;
                }

                value = context.Request.Form["PageID"];
                if (value != null)
                {
                    changes["P1999_18_420"] = value;
                }

                value = context.Request.Form["PageExtension"];
                if (value != null)
                {
                    changes["P1999_18_421"] = value;
                }

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID holds inner IDs separated by '|'. For example "3|5|" splits into "3", "5" and
                // "", the empty piece is skipped, and records 3 and 5 are deleted one at a time,
                // each with its own rights check.
                string ids = context.Request.QueryString["ID"];
                string[] idArray = ids.Split('|');
                for (int i = 0; i < idArray.Length; i++)
                {
                    if (!String.IsNullOrEmpty(idArray[i]))
                    {
                        this.Delete(Convert.ToInt32(idArray[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;

                // Page and PageSize default to -1 when not supplied, and the value is passed
                // unchanged to the data layer.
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
                result = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws ArgumentNullException when ID is missing and
                // FormatException when it is not a valid Guid string.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(id);
            }
            else
            {
                // Any unrecognized or missing Operation ends here; the exception message is a text
                // key, not readable text.
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// Upload entry point overridden from the base class. Only the UploadLogo operation is
        /// accepted, and any other operation throws the same exception as ExecuteService.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];

            if (operation == "UploadLogo")
            {
                UploadLogo(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// Reads the record and passes the values stored under keys 420, 421, 418 and 419 to
        /// base.SmartUpdate, using the type name "Company".
        /// </summary>
        private void SmartUpdate(object id)
        {
            // Rights checking on the data layer is switched off before the read and is not
            // switched back on here. Later Dal calls through this instance therefore also run
            // without it.
            this.Dal.CheckRight = false;
            Dictionary<string, object> item = this.Dal.Get(id);
            base.SmartUpdate("Company", item["P1999_18_420"], item["P1999_18_421"],
                item["P1999_18_418"], item["P1999_18_419"], false);
            // The second base call passes null for all six arguments.
            base.SmartUpdate(null, null, null, null, null, null);
        }

        #region ICompany 成员
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// When CheckRight is set, the inner ID is first mapped to its Guid so that the right is
        /// checked against that specific record.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        /// <summary>
        /// Returns the record's Guid, which is either taken from key 280 or generated here.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // Key 280 holds the record Guid. A missing or empty value gets a new Guid, a string is
            // parsed (FormatException if malformed), and an existing Guid is kept.
            if (!item.ContainsKey("P1999_18_280") ||
                item["P1999_18_280"].ToString() == String.Empty)
            {
                item["P1999_18_280"] = Guid.NewGuid();
            }
            else if (!(item["P1999_18_280"] is Guid))
            {
                item["P1999_18_280"] = new Guid(item["P1999_18_280"].ToString());
            }

            // Empty or null optional fields are stored as DBNull. The casts expect string values,
            // as ExecuteService supplies, and throw InvalidCastException for other types. Name
            // (282) and Logo (287) are not normalized and pass through as given.
            if (item.ContainsKey("P1999_18_283" + Lang) &&
                String.IsNullOrEmpty((string)item["P1999_18_283" + Lang]))
            {
                item["P1999_18_283" + Lang] = DBNull.Value;
            }

            if (item.ContainsKey("P1999_18_284" + Lang) &&
                String.IsNullOrEmpty((string)item["P1999_18_284" + Lang]))
            {
                item["P1999_18_284" + Lang] = DBNull.Value;
            }

            if (item.ContainsKey("P1999_18_285") &&
                String.IsNullOrEmpty((string)item["P1999_18_285"]))
            {
                item["P1999_18_285"] = DBNull.Value;
            }

            if (item.ContainsKey("P1999_18_286") &&
                String.IsNullOrEmpty((string)item["P1999_18_286"]))
            {
                item["P1999_18_286"] = DBNull.Value;
            }
            if (item.ContainsKey("P1999_18_418"))
            {
                object value = item["P1999_18_418"];
                if (String.IsNullOrEmpty((string)value))
                {
                    item["P1999_18_418"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1999_18_419"))
            {
                object value = item["P1999_18_419"];
                if (String.IsNullOrEmpty((string)value))
                {
                    item["P1999_18_419"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1999_18_420"))
            {
                object value = item["P1999_18_420"];
                if (String.IsNullOrEmpty((string)value))
                {
                    item["P1999_18_420"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1999_18_421"))
            {
                object value = item["P1999_18_421"];
                if (String.IsNullOrEmpty((string)value))
                {
                    item["P1999_18_421"] = DBNull.Value;
                }
            }
            this.Dal.Add(item);
            // SmartUpdate runs only when the caller supplied key 420, even if that key was just
            // set to DBNull. It is given the new record's Guid as the id to read.
            if (item.ContainsKey("P1999_18_420"))
            {
                SmartUpdate(item["P1999_18_280"]);
            }
            return (Guid)item["P1999_18_280"];
        }

        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // Same empty-to-DBNull normalization as Add, applied only to keys present in changes.
            if (changes.ContainsKey("P1999_18_283" + Lang) &&
                String.IsNullOrEmpty((string)changes["P1999_18_283" + Lang]))
            {
                changes["P1999_18_283" + Lang] = DBNull.Value;
            }

            if (changes.ContainsKey("P1999_18_284" + Lang) &&
                String.IsNullOrEmpty((string)changes["P1999_18_284" + Lang]))
            {
                changes["P1999_18_284" + Lang] = DBNull.Value;
            }

            if (changes.ContainsKey("P1999_18_285") &&
                String.IsNullOrEmpty((string)changes["P1999_18_285"]))
            {
                changes["P1999_18_285"] = DBNull.Value;
            }

            if (changes.ContainsKey("P1999_18_286") &&
                String.IsNullOrEmpty((string)changes["P1999_18_286"]))
            {
                changes["P1999_18_286"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1999_18_418"))
            {
                object value = changes["P1999_18_418"];
                if (String.IsNullOrEmpty((string)value))
                {
                    changes["P1999_18_418"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1999_18_419"))
            {
                object value = changes["P1999_18_419"];
                if (String.IsNullOrEmpty((string)value))
                {
                    changes["P1999_18_419"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1999_18_420"))
            {
                object value = changes["P1999_18_420"];
                if (String.IsNullOrEmpty((string)value))
                {
                    changes["P1999_18_420"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1999_18_421"))
            {
                object value = changes["P1999_18_421"];
                if (String.IsNullOrEmpty((string)value))
                {
                    changes["P1999_18_421"] = DBNull.Value;
                }
            }
            this.Dal.Modify(id, changes);
            // Unlike Add, Modify always runs SmartUpdate, so the base class receives the stored
            // page fields even when no page field changed.
            SmartUpdate(id);
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // SmartUpdate runs while the record still exists, because it must read the record's
            // page fields from the data layer.
            SmartUpdate(id);
            this.Dal.Delete(id);
        }

        public DataTable List(int page, int pageSize,
               string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            // page, pageSize, condition and sort pass through unchanged; when called from
            // ExecuteService, condition and sort come straight from the query string.
            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Returns the data layer's count for the condition directly, without calling
        /// ValidateRight.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Handles two phases selected by isLast. With isLast false it picks the target path by
        /// rewriting uploadFile. With isLast true it treats uploadFile as the saved file and
        /// records it on the company. Both phases take the record's inner ID from the ID query
        /// value.
        /// </summary>
        public void UploadLogo(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                // The right is checked on every call, against the Guid of the record named by the
                // ID query value.
                ValidateRight("UploadLogo", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;

            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                // Files go into a company/ subfolder of the instance's data path, which is created
                // if it does not exist.
                string subFolder = this.Manager.GetDataPath(InstanceID, null) + "company/";
                this.Manager.MakeSureFolderExist(Manager.MapPath(subFolder));

                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // System naming produces <id>_<yyyyMMddHHmmss><ext>: for ID 7 and an upload
                    // named logo.png, this is company/7_ followed by the 14-digit timestamp and
                    // .png. Otherwise the client's file name is kept, with any client directory
                    // stripped by Path.GetFileName.
                    uploadFile = subFolder + id + "_" +
                        System.DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = subFolder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                Dictionary<string, object> item = this.Dal.Get(id);

                // Key 287 holds the current logo path. DBNull.ToString gives an empty string,
                // which fails the StartsWith checks below, so nothing is deleted in that case.
                string previousFile = item["P1999_18_287"].ToString();
                string logoFolder = this.Manager.GetDataPath(InstanceID, null) + "company/";
                // The old file is deleted only if all of these hold: it differs from the new path
                // ignoring case; it sits directly in the company folder, with no '/' or '\\' after
                // the folder prefix; it begins with '/'; and it exists on disk. A logo stored
                // anywhere else is left in place.
                if (!previousFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) &&
                    previousFile.StartsWith(logoFolder, StringComparison.InvariantCultureIgnoreCase) &&
                    previousFile.Substring(logoFolder.Length).IndexOfAny(new char[] { '/', '\\' }) < 0 &&
                    previousFile.StartsWith("/") && System.IO.File.Exists(Manager.MapPath(previousFile)))
                {
                    System.IO.File.Delete(Manager.MapPath(previousFile));
                }

                // Watermarking is optional per request and is applied to the saved file before its
                // path is recorded.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    this.Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }

                // Only the logo key is written, and SmartUpdate then refreshes the page data for
                // the record.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes.Add("P1999_18_287", uploadFile);
                this.Dal.Modify(id, changes);
                SmartUpdate(id);
            }
        }

        #endregion

        /// <summary>
        /// Typed view of the base class's DalBase; the cast throws InvalidCastException if DalBase
        /// holds a different data-layer type.
        /// </summary>
        private QuanoRen.MusicModule.Dal.ICompany Dal
        {
            get
            {
                return (QuanoRen.MusicModule.Dal.ICompany)DalBase;
            }
        }
    }
}
