/*
 * Turns web service requests for company records into calls on a data-access object, and keeps
 * generated pages in step after writes. ExecuteService reads the Operation query value and builds
 * a key/value dictionary from the posted form fields. It passes that dictionary to Add, Modify,
 * Delete, List or GetInnerIDFromGuid, while NortefenUpload sends logo uploads to UploadLogo. Each
 * public write calls ValidateRight first when CheckRight is set, then swaps empty optional strings
 * for DBNull.Value before calling Dal. After a write, the private SmartUpdate rereads the stored
 * row and passes its page keys to the base class.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

using QuanoRen;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Serialization;
using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.Bll
{
    /// <summary>
    /// Instance id, language, rights flag and database all go to DbObjectBase. Lang is appended to
    /// the keys of language-specific fields.
    /// </summary>
    public class Company : DbObjectBase, ICompany
    {
        public Company(int instanceID,string lang, bool checkRight, string database)
            : base(instanceID,lang, checkRight, database)
        {
        }
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            // Operation picks the branch. A missing or unknown value falls through to the final
            // else and throws.
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                // Only posted fields get a key, so Add sees just what the form sent. The Name,
                // Description and Address keys carry the Lang suffix: with Lang "en", Name goes to
                // "P1998_15_187en". The other fields use plain keys.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;

                value = context.Request.Form["Name"];
                if (value != null) item["P1998_15_187" + Lang] = value;
                value = context.Request.Form["Description"];
                if (value != null) item["P1998_15_188" + Lang] = value;
                value = context.Request.Form["Address"];
                if (value != null) item["P1998_15_189" + Lang] = value;
                value = context.Request.Form["FoundedDate"];
                if (value != null) item["P1998_15_190"] = value;
                value = context.Request.Form["Phone"];
                if (value != null) item["P1998_15_191"] = value;
                value = context.Request.Form["Logo"];
                if (value != null) item["P1998_15_192"] = value;

                value = context.Request.Form["PageGenerate"];
                if (value != null) item["P1998_15_280"] = value;

                value = context.Request.Form["PageTemplate"];
                if (value != null) item["P1998_15_281"] = value;

                value = context.Request.Form["PageID"];
                if (value != null) item["P1998_15_282"] = value;

                value = context.Request.Form["PageExtension"];
                if (value != null) item["P1998_15_283"] = value;

                // Add returns the record's Guid, which becomes the service result.
                result = Add(item);

            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException on
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);

                // Uses the same field-to-key mapping as Add. A field left out of the form adds no
                // key, so Modify is handed only the posted fields.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;

                value = context.Request.Form["Name"];
                if (value != null) changes["P1998_15_187" + Lang] = value;
                value = context.Request.Form["Description"];
                if (value != null) changes["P1998_15_188" + Lang] = value;
                value = context.Request.Form["Address"];
                if (value != null) changes["P1998_15_189" + Lang] = value;
                value = context.Request.Form["FoundedDate"];
                if (value != null) changes["P1998_15_190"] = value;
                value = context.Request.Form["Phone"];
                if (value != null) changes["P1998_15_191"] = value;
                value = context.Request.Form["Logo"];
                if (value != null) changes["P1998_15_192"] = value;

                value = context.Request.Form["PageGenerate"];
                if (value != null) changes["P1998_15_280"] = value;

                value = context.Request.Form["PageTemplate"];
                if (value != null) changes["P1998_15_281"] = value;

                value = context.Request.Form["PageID"];
                if (value != null) changes["P1998_15_282"] = value;

                value = context.Request.Form["PageExtension"];
                if (value != null) changes["P1998_15_283"] = value;

                Modify(id, changes);

            }
            else if (operation == "Delete")
            {
                // ID holds one or more inner ids joined by '|'. For "3||5|" the split gives "3",
                // "", "5" and "", and only 3 and 5 are deleted. Each id gets its own Delete call,
                // so a failure partway leaves the earlier ids already deleted.
                string idStr = context.Request.QueryString["ID"];
                
                string[] idArr = idStr.Split('|');
                for (int i = 0; i < idArr.Length; i++)
                {

                    if (!string.IsNullOrEmpty(idArr[i]))
                    {
                        Delete(Convert.ToInt32(idArr[i]));

                    }
                }

            }
            else if (operation == "List")
            {
                string value = null;

                // When Page or PageSize is absent, List receives -1. Condition and Sort go through
                // as raw strings, and are null when absent.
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
                // The Guid constructor throws on null or badly formed text.
                Guid guid = new Guid(context.Request.QueryString["ID"]);

                result = GetInnerIDFromGuid(guid);

            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;

        }

        /// <summary>
        /// Only the UploadLogo operation is accepted. uploadFile is passed by ref so that
        /// UploadLogo can rewrite the target path and hand it back.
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
        /// Rereads the stored row, so the page values come from the database rather than from the
        /// caller's dictionary. Dal.CheckRight is set to false and is not set back here. The first
        /// base call gets the PageID, PageExtension, PageGenerate and PageTemplate values (keys
        /// _282, _283, _280, _281) with false. A second call with all nulls always follows it.
        /// </summary>
        private void SmartUpdate(object id)
        {
            Dal.CheckRight = false;
            Dictionary<string, object> item = Dal.Get(id);

            base.SmartUpdate("Company", item["P1998_15_282"], item["P1998_15_283"], item["P1998_15_280"], item["P1998_15_281"],false);
            base.SmartUpdate(null, null, null, null, null,null);
        }

        #region ICompany Members

        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// When CheckRight is set, the inner id is first mapped to its Guid, because ValidateRight
        /// takes a Guid. Otherwise the row is read directly.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid guid=Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }


            return Dal.Get(id);
        }

        /// <summary>
        /// Rights are checked against Guid.Empty because the new record has no Guid yet. Returns
        /// the Guid stored under P1998_15_185.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // A missing or empty key gets a fresh Guid, and any other non-Guid value, such as a
            // string, is parsed. The Guid constructor throws on bad text. This runs before Dal.Add
            // so that the stored row and the returned value carry the same Guid.
            if (!item.ContainsKey("P1998_15_185")||item["P1998_15_185"].ToString() == string.Empty)
            {
                item["P1998_15_185"] = Guid.NewGuid();
            }
            else if (!(item["P1998_15_185"] is Guid))
            {
                item["P1998_15_185"] = new Guid(item["P1998_15_185"].ToString());
            }
            


            // Empty optional strings become DBNull.Value so that Dal receives a database null. The
            // (string) cast expects string values under these keys. The Name key (_187) and the
            // Logo key (_192) are not converted and keep empty strings.
            if (item.ContainsKey("P1998_15_188" + Lang))
            {
                string temp=(string)item["P1998_15_188"+Lang];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_15_188" + Lang] = DBNull.Value;
                }            
            }
            if (item.ContainsKey("P1998_15_189" + Lang))
            {
                string temp=(string)item["P1998_15_189"+Lang];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_15_189" + Lang] = DBNull.Value;
                }            
            }
            if (item.ContainsKey("P1998_15_190"))
            {
                string temp=(string)item["P1998_15_190"];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_15_190"] = DBNull.Value;
                }            
            }
            if (item.ContainsKey("P1998_15_191"))
            {
                string temp=(string)item["P1998_15_191"];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_15_191"] = DBNull.Value;
                }            
            }

            if (item.ContainsKey("P1998_15_280"))
            {
                string temp=(string)item["P1998_15_280"];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_15_280"] = DBNull.Value;
                }            
            }
            if (item.ContainsKey("P1998_15_281"))
            {
                string temp=(string)item["P1998_15_281"];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_15_281"] = DBNull.Value;
                }            
            }
            if (item.ContainsKey("P1998_15_282"))
            {
                string temp=(string)item["P1998_15_282"];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_15_282"] = DBNull.Value;
                }            
            }
            if (item.ContainsKey("P1998_15_283"))
            {
                string temp=(string)item["P1998_15_283"];
                if (string.IsNullOrEmpty(temp))
                {
                    item["P1998_15_283"] = DBNull.Value;
                }            
            }

            Dal.Add(item);

            // SmartUpdate runs only when the PageID key is present, even if that key was just set
            // to DBNull. It is given the Guid rather than an inner id, which Dal.Get accepts
            // because it takes an object.
            if (item.ContainsKey("P1998_15_282"))
            {
                SmartUpdate(item["P1998_15_185"]);
            }



            return (Guid)item["P1998_15_185"];
        }

        /// <summary>
        /// Follows the same empty-to-DBNull rule as Add for the same keys. Lang-suffixed keys are
        /// matched with the current Lang only.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }



            if (changes.ContainsKey("P1998_15_188" + Lang))
            {
                string temp=(string)changes["P1998_15_188"+Lang];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_15_188" + Lang] = DBNull.Value;
                }            
            }
            if (changes.ContainsKey("P1998_15_189" + Lang))
            {
                string temp=(string)changes["P1998_15_189"+Lang];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_15_189" + Lang] = DBNull.Value;
                }            
            }
            if (changes.ContainsKey("P1998_15_190"))
            {
                string temp=(string)changes["P1998_15_190"];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_15_190"] = DBNull.Value;
                }            
            }
            if (changes.ContainsKey("P1998_15_191"))
            {
                string temp=(string)changes["P1998_15_191"];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_15_191"] = DBNull.Value;
                }            
            }

            if (changes.ContainsKey("P1998_15_280"))
            {
                string temp=(string)changes["P1998_15_280"];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_15_280"] = DBNull.Value;
                }            
            }
            if (changes.ContainsKey("P1998_15_281"))
            {
                string temp=(string)changes["P1998_15_281"];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_15_281"] = DBNull.Value;
                }            
            }
            if (changes.ContainsKey("P1998_15_282"))
            {
                string temp=(string)changes["P1998_15_282"];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_15_282"] = DBNull.Value;
                }            
            }
            if (changes.ContainsKey("P1998_15_283"))
            {
                string temp=(string)changes["P1998_15_283"];
                if (string.IsNullOrEmpty(temp))
                {
                    changes["P1998_15_283"] = DBNull.Value;
                }            
            }
            Dal.Modify(id, changes);

            // Follows Dal.Modify so that it reads the updated page values. Unlike in Add, it runs
            // on every Modify, whichever keys changed.
            SmartUpdate(id);
            
        }

        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Must run before Dal.Delete, because SmartUpdate reads the row through Dal.Get.
            SmartUpdate(id);

            Dal.Delete(id);

            
        }

        
        /// <summary>
        /// page, pageSize, condition and sort reach Dal unchanged. Rights are checked against
        /// Guid.Empty because no single record is involved.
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
        /// Unlike List, this makes no rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        #endregion

        /// <summary>
        /// Runs twice per upload. With isLast false it chooses the path the file is written to and
        /// returns it through uploadFile. With isLast true, uploadFile holds that path and the
        /// record is updated. Both the rights check and the record id read ID from the query
        /// string.
        /// </summary>
        public void UploadLogo(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadLogo", Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                string path = Manager.GetDataPath(InstanceID, null) + "company/";
                Manager.MakeSureFolderExist(Manager.MapPath(path));

                // Convert.ToBoolean returns false for a missing value. With system naming, id 7
                // and "logo.PNG" give the folder plus "7_", a 14-digit yyyyMMddHHmmss stamp and
                // ".PNG". Otherwise Path.GetFileName drops any client directory, so only
                // "logo.png" is kept after the folder.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = path + id+ "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = path + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                // Reads the previous logo path before it is overwritten below.
                Dictionary<string, object> oldItem = Dal.Get(id);
                string oldFile = oldItem["P1998_15_192"].ToString();

                // The old file is deleted only under three conditions: its path differs from the
                // new one (ignoring case), it sits directly in the company folder, and it has a
                // file name. A re-upload to the same name therefore keeps the file, and paths
                // outside that folder are never deleted.
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    string logoFolder = Manager.GetDataPath(InstanceID, null) + "company/";
                    if (oldFile.Equals(logoFolder + Path.GetFileName(oldFile), StringComparison.InvariantCultureIgnoreCase) && Path.GetFileName(oldFile) != string.Empty)
                    {
                        if (File.Exists(Manager.MapPath(oldFile)))
                        {
                            File.Delete(Manager.MapPath(oldFile));
                        }
                    }
                }

                // A missing AddWaterMark value converts to false. When true, the watermark is
                // applied to the file at its mapped physical path.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }

                // Only the logo key changes, and it is written straight through Dal, so Modify's
                // rights check and DBNull handling are skipped. SmartUpdate then rereads the row.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1998_15_192"] = uploadFile;
                Dal.Modify(id, changes);

                SmartUpdate(id);
            }

        }

        /// <summary>
        /// Casts the inherited DalBase to this module's company interface on each access. The cast
        /// throws InvalidCastException if DalBase is of another type.
        /// </summary>
        private QuanoRen.MovieModule.Dal.ICompany Dal
        {
            get
            {
                return (QuanoRen.MovieModule.Dal.ICompany)DalBase;
            }
        }
    }
}
