/*
 * Serves HTTP requests for one kind of record by dispatching on the Operation query value to Add,
 * Modify, Delete, List or GetInnerIDFromGuid, with uploads going through NortefenUpload to Upload.
 * When CheckRight is set, each public data method except GetInnerIDFromGuid, GetGuidFromInnerID
 * and GetRecordCount first calls ValidateRight, then hands the work to the data layer reached
 * through the Dal property. Get, Delete and Upload also handle a zip file named after the record's
 * P1900_13_240 value. That file sits in the folder held in the instance's basic settings under
 * P1900_1_9. Before the file is reported, deleted or named, IsInFolder checks that its mapped path
 * lies inside that mapped folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Caching;
using QuanoRen;
using System.IO;
using System.Security.Principal;
using System.Web.Security;

namespace QuanoRen.HostModule.Bll
{
    public class Data : DbObjectBase, IData
    {
        #region Properties
        /// <summary>
        /// Casts DalBase on every access, so a data layer that does not implement Dal.IData throws
        /// InvalidCastException here.
        /// </summary>
        private Dal.IData Dal
        {
            get
            {
                return (Dal.IData)DalBase;
            }
        }

        #endregion

        #region Constructor
        public Data(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {

        }

        #endregion

        #region Execute Service
        /// <summary>
        /// Add returns a Guid, List a DataTable and GetInnerIDFromGuid an int, while Modify and
        /// Delete return null. Any other Operation throws with the message key "lang_header_param".
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only form fields present in the request are copied, so absent fields leave no
                // key. The keys for Name, Description and Language get Lang appended, so with Lang
                // "en" the Name goes under "P1900_13_241en".
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["ID"];
                if (value != null) item["P1900_13_238"] = value;
                value = context.Request.Form["Number"];
                if (value != null) item["P1900_13_240"] = value;
                value = context.Request.Form["Name"];
                if (value != null) item["P1900_13_241" + Lang] = value;
                value = context.Request.Form["Description"];
                if (value != null) item["P1900_13_242" + Lang] = value;
                value = context.Request.Form["Database"];
                if (value != null) item["P1900_13_243"] = value;
                value = context.Request.Form["Language"];
                if (value != null) item["P1900_13_244" + Lang] = value;
                value = context.Request.Form["CMSVersion"];
                if (value != null) item["P1900_13_247"] = value;
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                int id;
                // Convert.ToInt32 turns a missing ID into 0, and a non-numeric ID throws
                // FormatException.
                id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Uses the same field-to-key mapping as Add, so columns whose form field is absent
                // do not appear in changes.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["ID"];
                if (value != null) changes["P1900_13_238"] = value;
                value = context.Request.Form["Number"];
                if (value != null) changes["P1900_13_240"] = value;
                value = context.Request.Form["Name"];
                if (value != null) changes["P1900_13_241" + Lang] = value;
                value = context.Request.Form["Description"];
                if (value != null) changes["P1900_13_242" + Lang] = value;
                value = context.Request.Form["Database"];
                if (value != null) changes["P1900_13_243"] = value;
                value = context.Request.Form["Language"];
                if (value != null) changes["P1900_13_244" + Lang] = value;
                value = context.Request.Form["CMSVersion"];
                if (value != null) changes["P1900_13_247"] = value;
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string idString;
                idString = context.Request.QueryString["ID"];
                // Several IDs may be joined with '|', and empty pieces are skipped, so "3||7|"
                // deletes 3 and then 7. Each ID is deleted on its own, so an exception partway
                // leaves the earlier deletions done.
                string[] id = idString.Split('|');
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                        Delete(Convert.ToInt32(id[i]));
                }
            }
            else if (operation == "List")
            {
                string value;
                // The value -1 marks a page or page size not supplied and is passed to List
                // unchanged.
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
            else if (operation == "GetInnerIDFromGuid")
            {
                Guid guid;
                // The Guid constructor throws FormatException if ID is not a valid GUID string.
                guid = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(guid);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }

        #endregion

        #region Upload
        /// <summary>
        /// Accepts only Operation=Upload and otherwise throws the same "lang_header_param" message
        /// as ExecuteService.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "Upload")
            {
                Upload(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }
        #endregion

        #region GetInnerIDFromGuid
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        #endregion

        #region GetGuidFromInnerID
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        #endregion

        #region Get
        /// <summary>
        /// The rights check needs the record's Guid, so the inner id is resolved first. The result
        /// then gets P1900_13_246 set to the relative zip path when that file exists inside the
        /// folder, or to an empty string otherwise.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid articleID = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", articleID);
            }
            Dictionary<string, object> result = Dal.Get(id);
            Dictionary<string, string> inst;
            // The config is disposed as soon as the settings dictionary is read, and only the
            // dictionary is used afterwards.
            using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
            {
                inst = config.GetBasicSettings();
            }
            // Trimming the trailing '/' before adding one avoids a doubled slash: "/files/" and a
            // P1900_13_240 value of 12 give "/files/12.zip".
            string instancePath = inst["P1900_1_9"].ToString().TrimEnd('/');
            string idPath = instancePath + "/" + result["P1900_13_240"] + ".zip";
            // Both paths are mapped to physical paths first, so IsInFolder compares like with
            // like.
            if (IsInFolder(Manager.MapPath(instancePath + "/"), Manager.MapPath(idPath)) && File.Exists(Manager.MapPath(idPath)))
            {
                result["P1900_13_246"] = idPath;
            }
            else
            {
                result["P1900_13_246"] = string.Empty;
            }

            return result;
        }


        #endregion

        #region Add
        /// <summary>
        /// Makes sure P1900_13_238 holds a Guid before the data layer sees it. A missing or empty
        /// value gets a new Guid, a string is parsed and throws FormatException if invalid, and an
        /// existing Guid is kept. The same Guid is returned.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                // The check uses Guid.Empty because no record exists yet.
                ValidateRight("Add", Guid.Empty);
            }

            if (!item.ContainsKey("P1900_13_238") || item["P1900_13_238"].ToString() == string.Empty)
            { item["P1900_13_238"] = Guid.NewGuid(); }
            else
            {
                if (!(item["P1900_13_238"] is Guid))
                    item["P1900_13_238"] = new Guid(item["P1900_13_238"].ToString());
            }

            Dal.Add(item);

            return (Guid)item["P1900_13_238"];
        }

        #endregion

        #region Modify
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid articleID = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", articleID);
            }

            Dal.Modify(id, changes);
        }

        #endregion

        #region Delete
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid articleID = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", articleID);
            }



            // The record is read before it is deleted, because the zip name comes from its
            // P1900_13_240 value.
            Dictionary<string, object> ins = Dal.Get(id);
            Dictionary<string, string> inst;

            using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
            {
                inst = config.GetBasicSettings();
            }
            string instancePath = inst["P1900_1_9"].ToString().TrimEnd('/');
            string idPath = instancePath + "/" + ins["P1900_13_240"] + ".zip";
            if (IsInFolder(Manager.MapPath(instancePath + "/"), Manager.MapPath(idPath)) && File.Exists(Manager.MapPath(idPath)))
            {
                File.Delete(Manager.MapPath(idPath));
            }

            // The record is removed only after the file step, so an exception while deleting the
            // file leaves the record in place.
            Dal.Delete(id);
        }

        #endregion

        #region List
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return Dal.List(page, pageSize, condition, sort);
        }

        #endregion

        #region GetRecordCount
        /// <summary>
        /// Passes the condition straight to the data layer without a rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        #endregion

        #region Upload
        /// <summary>
        /// The rights check runs on every call, but further work happens only when isLast is false.
        /// Then uploadFile is set by ref to the record's relative zip path, and any existing file
        /// at that path is deleted.
        /// </summary>
        public void Upload(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("Upload", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            if (!isLast)
            {
                HttpRequest request = HttpContext.Current.Request;
                int id = Convert.ToInt32(request.QueryString["ID"]);
                Dictionary<string, string> inst;

                using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    inst = config.GetBasicSettings();
                }

                Dictionary<String, Object> ins = Dal.Get(id);


                string instancePath = inst["P1900_1_9"].ToString().TrimEnd('/') + "/";

                // The folder is created before mapping and checking, so the target directory
                // exists for the returned path.
                Manager.MakeSureFolderExist(Manager.MapPath(instancePath));
                uploadFile = instancePath + ins["P1900_13_240"] + ".zip";
                // A zip path that resolves outside the folder throws instead of being returned.
                if (!IsInFolder(Manager.MapPath(instancePath), Manager.MapPath(uploadFile)))
                {
                    throw new Exception("lang_header_param");
                }
                if (File.Exists(Manager.MapPath(uploadFile)))
                {
                    File.Delete(Manager.MapPath(uploadFile));
                }
            }
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath, and a separator is appended to the folder.
        /// Without it, folder "C:\data\files" would match "C:\data\files2\1.zip". The prefix
        /// comparison ignores case.
        /// </summary>
        private static bool IsInFolder(string folder, string file)
        {
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(file);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
