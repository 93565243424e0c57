/*
 * Handles file records for an article module instance. ExecuteService reads the Operation query
 * value and the request form, puts the values into dictionaries and routes them to Add, Modify,
 * Delete, List or the ID/Guid lookups. When CheckRight is set, each of those methods calls
 * ValidateRight before it calls the data layer through DalBase. Uploads come in through
 * NortefenUpload, which passes them to Upload in two calls: the first chooses the target path, and
 * the second, with isLast set, stores that path in the record's P2194_8_118 field. Deleting a
 * record or replacing its file removes the old file from disk, but only when IsInUploadFolder
 * finds it under the configured upload folder.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using QuanoRen;
using QuanoRen.ArticleModule.Dal;


namespace QuanoRen.ArticleModule.Bll
{
    public class File : DbObjectBase, IFile
    {
        QuanoRen.ArticleModule.Dal.IFile Dal
        {
            get { return (QuanoRen.ArticleModule.Dal.IFile)DalBase; }
        }

        public File(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        #region IBasic Members

        /// <summary>
        /// Dispatches on the Operation query value. A missing or unknown value throws an exception
        /// with the message lang_header_param. The result is the new Guid for Add, a DataTable for
        /// List and the converted value for the two lookups; Modify and Delete return null.
        /// </summary>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            object returnValue = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                string value = null;
                value = context.Request.Form["Name"];
                if (value != null)
                    item["P2194_8_117" + Lang] = value;
                value = context.Request.Form["URL"];
                if (value != null)
                    item["P2194_8_118"] = value;


                returnValue = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 returns 0 for a missing ID and throws FormatException for text
                // that is not a number.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();

                string value = null;
                value = context.Request.Form["Name"];
                if (value != null)
                    changes["P2194_8_117" + Lang] = value;
                value = context.Request.Form["URL"];
                if (value != null)
                    changes["P2194_8_118"] = value;


                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string idString = context.Request.QueryString["ID"];
                // ID may hold several IDs joined by '|'. For example, "3|7|" deletes 3 and 7 and
                // skips the empty trailing entry. Each ID goes through Delete on its own, so the
                // rights check and file removal happen once per record.
                string[] ids = idString.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;
                // Page and PageSize stay -1 when they are absent and are passed to the data layer
                // unchanged.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                    page = Convert.ToInt32(value);

                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                    pageSize = Convert.ToInt32(value);

                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                returnValue = List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // Here ID is a Guid string; new Guid throws when it is missing or badly formed.
                Guid guid = new Guid(context.Request.QueryString["ID"]);

                returnValue = GetInnerIDFromGuid(guid);
            }
            else if (operation == "GetGuidFromInnerID")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                returnValue = GetGuidFromInnerID(id);
            }
            else
                throw new Exception("lang_header_param");

            return returnValue;
        }

        /// <summary>
        /// Only Operation=Upload is accepted; any other value throws the same lang_header_param
        /// exception as ExecuteService.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = System.Web.HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "Upload")
            {
                Upload(fieldName, ref uploadFile, isLast);
                return;
            }
            throw new Exception("lang_header_param");
        }

        #endregion

        #region IDbObject Members

        public int GetInnerIDFromGuid(Guid guid)
        {
            return DalBase.GetInnerIDFromGuid(guid);
        }
        public Guid GetGuidFromInnerID(object id)
        {
            return DalBase.GetGuidFromInnerID(id);
        }
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                // Rights are checked against the record's Guid, so the integer id is first
                // converted with an extra data-layer lookup.
                Guid guid = DalBase.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return DalBase.Get(id);
        }
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
                ValidateRight("Add", Guid.Empty);

            // Makes sure P2194_8_115 holds a Guid. A missing or empty value gets a new Guid, a
            // value of another type such as a string is parsed (and throws if badly formed), and
            // an existing Guid is kept.
            if (!item.ContainsKey("P2194_8_115") || item["P2194_8_115"].ToString() == string.Empty)
                item["P2194_8_115"] = Guid.NewGuid();
            else
                if (!(item["P2194_8_115"] is Guid))
                    item["P2194_8_115"] = new Guid(item["P2194_8_115"].ToString());
            // The author fields are filled only when Manager.User returns a user, and that user's
            // ID entry must parse as a Guid.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                item["P2194_8_120"] = user["Name"];
                item["P2194_8_119"] = new Guid(user["ID"]);
            }
            // The creation time uses the server's local clock.
            item["P2194_8_121"] = DateTime.Now;
            DalBase.Add(item);
            return (Guid)item["P2194_8_115"];
        }
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = DalBase.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            DalBase.Modify(id, changes);
        }
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = DalBase.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Deletes uploaded file.
            Dictionary<string, object> item = DalBase.Get(id);

            // The record must contain P2194_8_118. The file is deleted only if the value is a
            // root-relative path, resolves inside the upload folder and exists on disk, so
            // external URLs and paths outside the folder are left alone.
            string uploadFile = item["P2194_8_118"].ToString();
            if (uploadFile.StartsWith("/") && IsInUploadFolder(uploadFile) && System.IO.File.Exists(Manager.MapPath(uploadFile)))
                System.IO.File.Delete(Manager.MapPath(uploadFile));


            // The row is deleted last because the file path above is read from it.
            DalBase.Delete(id);
        }
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
                ValidateRight("List", Guid.Empty);

            return DalBase.List(page, pageSize, condition, sort);
        }
        public int GetRecordCount(string condition)
        {
            return DalBase.GetRecordCount(condition);
        }

        #endregion

        #region IFile Members

        /// <summary>
        /// Runs twice for each upload. With isLast false, it rewrites uploadFile into the
        /// server-relative target path. With isLast true, uploadFile holds that path, the
        /// previously stored file is deleted if it is a different file, and P2194_8_118 is updated.
        /// </summary>
        public void Upload(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
                ValidateRight("Upload", DalBase.GetGuidFromInnerID(Convert.ToInt32(System.Web.HttpContext.Current.Request.QueryString["ID"])));


            System.Web.HttpRequest request = System.Web.HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                Dictionary<string, string> basicSettings = null;
                using (InstanceConfig instanceConfig = new InstanceConfig(this.InstanceID, Lang, false, null))
                {
                    basicSettings = instanceConfig.GetBasicSettings();
                }
                // Trimming and then appending ensures exactly one trailing slash: both "/up" and
                // "/up/" become "/up/". The folder is then created if it does not exist.
                string uploadFolder = basicSettings["P2194_7_115"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(uploadFolder));
                // Convert.ToBoolean treats a missing value as false and throws on text other than
                // true or false.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // The system name is the id, an underscore, a 14-digit yyyyMMddHHmmss
                    // timestamp and the original extension. For example, record 5 with a .pdf
                    // upload gives "/up/5_" plus the timestamp plus ".pdf". The other branch keeps
                    // only the client's file name and drops any directory part.
                    uploadFile = uploadFolder + id + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = uploadFolder + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                Dictionary<string, object> item = DalBase.Get(id);
                string fileStored = item["P2194_8_118"].ToString();
                // The case-insensitive comparison stops a re-upload to the same path from deleting
                // the file just written. The remaining checks are the same as in Delete.
                if (!fileStored.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && fileStored.StartsWith("/") && IsInUploadFolder(fileStored) && System.IO.File.Exists(Manager.MapPath(fileStored)))
                    System.IO.File.Delete(Manager.MapPath(fileStored));

                // Only the path field is changed; the record's other fields are untouched.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P2194_8_118"] = uploadFile;
                DalBase.Modify(id, changes);
            }
        }

        /// <summary>
        /// Reads the upload folder from the instance settings on every call and maps both paths to
        /// full physical paths, which also resolves segments such as "..". A trailing separator is
        /// added to the folder before the prefix test, so a folder "/up" does not match a sibling
        /// such as "/upload".
        /// </summary>
        private bool IsInUploadFolder(string path)
        {
            Dictionary<string, string> basicSettings = null;
            using (InstanceConfig instanceConfig = new InstanceConfig(this.InstanceID, Lang, false, null))
            {
                basicSettings = instanceConfig.GetBasicSettings();
            }
            string uploadFolder = Path.GetFullPath(Manager.MapPath(basicSettings["P2194_7_115"].ToString().TrimEnd('/') + "/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(Manager.MapPath(path)).StartsWith(uploadFolder, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
