/*
 * Keeps one shop instance's basic settings in an XML file named instance.config inside the
 * instance's data folder, and creates that file with an empty configuration root the first time it
 * is missing. Requests come in through ExecuteService, which maps posted form fields to P1896_1_*
 * keys for SetBasicSettings, and through NortefenUpload, which forwards to
 * UploadGoodsDefaultThumbnail. GetBasicSettings reads the same BasicSettings element back and
 * fills any missing entry with a default. Every method works on the XmlDoc inherited from the base
 * class. Edits stay in memory until Save writes the whole document to a path built the same way
 * the constructor builds it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using System.IO;

namespace QuanoRen.ShopModule.Bll
{
    public class InstanceConfig : XmlObjectBase, IInstanceConfig
    {
        /// <summary>
        /// The data folder is created before the file check so that the later Save can write into
        /// it. When no file exists, a document holding only a configuration root is loaded and
        /// saved at once. Later loads then find a file, and SetBasicSettings always has a
        /// DocumentElement to append BasicSettings to.
        /// </summary>
        public InstanceConfig(int instanceID, string lang, bool checkRight,string database)
            : base(instanceID, lang, checkRight)
        {
            string basedPath = Manager.MapPath(Manager.GetDataPath(instanceID, base.Lang));
            Manager.MakeSureFolderExist(basedPath);
            // The path is formed by plain concatenation, so this relies on basedPath already
            // ending with a separator.
            string filePath = basedPath + "instance.config";
            if (!System.IO.File.Exists(filePath))
            {
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                Save();
            }
            else
            {
                XmlDoc.Load(filePath);
            }
        }

        #region XmlObjectBase 成员

        /// <summary>
        /// Only the SetBasicSettings operation is handled. Any other Operation value, or a missing
        /// one, throws with the message key lang_header_param. The returned result is always null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string action = context.Request.QueryString["Operation"];
            if (action == "SetBasicSettings")
            {
                // Only fields present in the posted form go into the dictionary, so absent fields
                // leave their stored elements untouched. A field posted empty arrives as an empty
                // string and removes its element, so later reads fall back to the default.
                // Example: posting only TaxRate= deletes the TaxRate element, and GetBasicSettings
                // then reports "0".
                Dictionary<string, string> config = new Dictionary<string, string>();
                string value = null;
                value = context.Request.Form["GoodsThumbnailFolder"];
                if (value != null) { config["P1896_1_4"] = value; }
                value = context.Request.Form["GoodsPictureFolder"];
                if (value != null) { config["P1896_1_5"] = value; }
                value = context.Request.Form["FileFolder"];
                if (value != null) { config["P1896_1_8"] = value; }
                value = context.Request.Form["TempFileFolder"];
                if (value != null) { config["P1896_1_7"] = value; }
                value = context.Request.Form["GoodsThumbnailWidth"];
                if (value != null) { config["P1896_1_1"] = value; }
                value = context.Request.Form["GoodsThumbnailHeight"];
                if (value != null) { config["P1896_1_2"] = value; }
                value = context.Request.Form["GoodsDefaultThumbnail"];
                if (value != null) { config["P1896_1_3"] = value; }
                value = context.Request.Form["TaxRate"];
                if (value != null) { config["P1896_1_6"] = value; }
                value = context.Request.Form["EnableComment"];
                if (value != null) { config["P1896_1_413"] = value; }
                value = context.Request.Form["CheckComment"];
                if (value != null) { config["P1896_1_414"] = value; }
                // SetBasicSettings changes only the in-memory document. The Save call that follows
                // is what makes the change reach instance.config.
                this.SetBasicSettings(config);
                this.Save();
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// The upload handler may be called more than once per upload, with isLast telling the
        /// passes apart. Every call is passed on unchanged with the same ref uploadFile, so the
        /// path rewritten in the first pass is the value seen in the last. Any other Operation
        /// throws lang_header_param.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string action = HttpContext.Current.Request.QueryString["Operation"];
            if (action == "UploadGoodsDefaultThumbnail")
            {
                this.UploadGoodsDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        #endregion

        #region IInstanceConfig 成员

        /// <summary>
        /// Always returns all ten P1896_1_* keys. The full default set is used when there is no
        /// BasicSettings element, and a per-entry default is used when only that child is missing.
        /// Values are the raw InnerText strings, with no parsing or range checks, so a stored width
        /// of "abc" is returned as "abc".
        /// </summary>
        public Dictionary<string, string> GetBasicSettings()
        {
            if (this.CheckRight)
            {
                this.ValidateRight("GetBasicSettings", Guid.Empty);
            }

            Dictionary<string, string> result = new Dictionary<string, string>();
            // The "//" query matches the first BasicSettings element at any depth in the document,
            // not only a direct child of the root.
            XmlNode nBasicSettings = XmlDoc.SelectSingleNode("//BasicSettings");
            if (nBasicSettings == null)
            {
                // Default folders pass null instead of Lang as the language argument to
                // GetDataPath, unlike the constructor and Save.
                result["P1896_1_4"] = Manager.GetDataPath(InstanceID, null) + "goods/small/";
                result["P1896_1_5"] = Manager.GetDataPath(InstanceID, null) + "goods/big/";
                result["P1896_1_8"] = Manager.GetDataPath(InstanceID, null) + "file/";
                result["P1896_1_7"] = Manager.GetDataPath(InstanceID, null) + "tempfile/";
                result["P1896_1_1"] = "100";
                result["P1896_1_2"] = "90";
                // An empty string means no default thumbnail has been set. It matches what
                // SetBasicSettings leaves behind when it removes an empty GoodsDefaultThumbnail.
                result["P1896_1_3"] = string.Empty;
                result["P1896_1_6"] = "0";
                result["P1896_1_413"] = "true";
                result["P1896_1_414"] = "false";
            }
            else
            {
                XmlNode element = null;
                element = nBasicSettings.SelectSingleNode("GoodsThumbnailFolder");
                if (element == null)
                {
                    result["P1896_1_4"] = Manager.GetDataPath(InstanceID, null) + "goods/small/";
                }
                else
                {
                    result["P1896_1_4"] = element.InnerText;
                }

                element = nBasicSettings.SelectSingleNode("GoodsPictureFolder");
                if (element == null)
                {
                    result["P1896_1_5"] = Manager.GetDataPath(InstanceID, null) + "goods/big/";
                }
                else
                {
                    result["P1896_1_5"] = element.InnerText;
                };

                element = nBasicSettings.SelectSingleNode("FileFolder");
                if (element == null)
                {
                    result["P1896_1_8"] = Manager.GetDataPath(InstanceID, null) + "file/";
                }
                else
                {
                    result["P1896_1_8"] = element.InnerText;
                };

                element = nBasicSettings.SelectSingleNode("TempFileFolder");
                if (element == null)
                {
                    result["P1896_1_7"] = Manager.GetDataPath(InstanceID, null) + "tempfile/";
                }
                else
                {
                    result["P1896_1_7"] = element.InnerText;
                };

                element = nBasicSettings.SelectSingleNode("GoodsThumbnailWidth");
                if (element == null)
                {
                    result["P1896_1_1"] = "100";
                }
                else
                {
                    result["P1896_1_1"] = element.InnerText;
                };

                element = nBasicSettings.SelectSingleNode("GoodsThumbnailHeight");
                if (element == null)
                {
                    result["P1896_1_2"] = "90";
                }
                else
                {
                    result["P1896_1_2"] = element.InnerText;
                };

                element = nBasicSettings.SelectSingleNode("GoodsDefaultThumbnail");
                if (element == null)
                {
                    result["P1896_1_3"] = string.Empty;
                }
                else
                {
                    result["P1896_1_3"] = element.InnerText;
                };

                element = nBasicSettings.SelectSingleNode("TaxRate");
                if (element == null)
                {
                    result["P1896_1_6"] = "0";
                }
                else
                {
                    result["P1896_1_6"] = element.InnerText;
                };

                element = nBasicSettings.SelectSingleNode("EnableComment");
                if (element == null)
                {
                    result["P1896_1_413"] = "true";
                }
                else
                {
                    result["P1896_1_413"] = element.InnerText;
                };

                element = nBasicSettings.SelectSingleNode("CheckComment");
                if (element == null)
                {
                    result["P1896_1_414"] = "false";
                }
                else
                {
                    result["P1896_1_414"] = element.InnerText;
                };
            }
            return result;
        }

        /// <summary>
        /// For each of the ten recognised keys present in value, the matching child element is
        /// found or created, then either given the new text or removed when the value is null or
        /// empty. Keys that are not in the dictionary keep their current elements, and unrecognised
        /// keys are ignored. Nothing is saved here, so callers must call Save afterwards.
        /// </summary>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("SetBasicSettings", Guid.Empty);
            }

            XmlNode element = null;
            XmlNode nBasicSettings = XmlDoc.SelectSingleNode("//BasicSettings");
            if (nBasicSettings == null)
            {
                // The new BasicSettings element goes under DocumentElement. This needs the root
                // element that the constructor guarantees by loading or creating the file.
                nBasicSettings = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(nBasicSettings);
            }
            //GoodsThumbnailFolder
            if (value.ContainsKey("P1896_1_4"))
            {
                element = nBasicSettings.SelectSingleNode("GoodsThumbnailFolder");
                if (element == null)
                {
                    element = XmlDoc.CreateElement("GoodsThumbnailFolder");
                    nBasicSettings.AppendChild(element);
                }
                // An element created just above is removed again when the value is empty, so the
                // net effect is always that the element is absent and GetBasicSettings reports the
                // default. Example: "" for this key gives the GetDataPath-based goods/small/
                // folder on the next read.
                if (string.IsNullOrEmpty(value["P1896_1_4"]))
                {
                    nBasicSettings.RemoveChild(element);
                }
                else
                {
                    element.InnerText = value["P1896_1_4"];
                }
            }

            //GoodsPictureFolder
            if (value.ContainsKey("P1896_1_5"))
            {
                element = nBasicSettings.SelectSingleNode("GoodsPictureFolder");
                if (element == null)
                {
                    element = XmlDoc.CreateElement("GoodsPictureFolder");
                    nBasicSettings.AppendChild(element);
                }
                if (string.IsNullOrEmpty(value["P1896_1_5"]))
                {
                    nBasicSettings.RemoveChild(element);
                }
                else
                {
                    element.InnerText = value["P1896_1_5"];
                }
            }

            //FileFolder
            if (value.ContainsKey("P1896_1_8"))
            {
                element = nBasicSettings.SelectSingleNode("FileFolder");
                if (element == null)
                {
                    element = XmlDoc.CreateElement("FileFolder");
                    nBasicSettings.AppendChild(element);
                }
                if (string.IsNullOrEmpty(value["P1896_1_8"]))
                {
                    nBasicSettings.RemoveChild(element);
                }
                else
                {
                    element.InnerText = value["P1896_1_8"];
                }
            }

            //TempFileFolder
            if (value.ContainsKey("P1896_1_7"))
            {
                element = nBasicSettings.SelectSingleNode("TempFileFolder");
                if (element == null)
                {
                    element = XmlDoc.CreateElement("TempFileFolder");
                    nBasicSettings.AppendChild(element);
                }
                if (string.IsNullOrEmpty(value["P1896_1_7"]))
                {
                    nBasicSettings.RemoveChild(element);
                }
                else
                {
                    element.InnerText = value["P1896_1_7"];
                }
            }

            //GoodsThumbnailWidth
            if (value.ContainsKey("P1896_1_1"))
            {
                element = nBasicSettings.SelectSingleNode("GoodsThumbnailWidth");
                if (element == null)
                {
                    element = XmlDoc.CreateElement("GoodsThumbnailWidth");
                    nBasicSettings.AppendChild(element);
                }
                // Width and height are stored as given without numeric checks. For example, "0" is
                // kept, because only null or empty values cause removal.
                if (string.IsNullOrEmpty(value["P1896_1_1"]))
                {
                    nBasicSettings.RemoveChild(element);
                }
                else
                {
                    element.InnerText = value["P1896_1_1"];
                }
            }

            //GoodsThumbnailHeight
            if (value.ContainsKey("P1896_1_2"))
            {
                element = nBasicSettings.SelectSingleNode("GoodsThumbnailHeight");
                if (element == null)
                {
                    element = XmlDoc.CreateElement("GoodsThumbnailHeight");
                    nBasicSettings.AppendChild(element);
                }
                if (string.IsNullOrEmpty(value["P1896_1_2"]))
                {
                    nBasicSettings.RemoveChild(element);
                }
                else
                {
                    element.InnerText = value["P1896_1_2"];
                }
            }

            //GoodsDefaultThumbnail
            if (value.ContainsKey("P1896_1_3"))
            {
                element = nBasicSettings.SelectSingleNode("GoodsDefaultThumbnail");
                if (element == null)
                {
                    element = XmlDoc.CreateElement("GoodsDefaultThumbnail");
                    nBasicSettings.AppendChild(element);
                }
                if (string.IsNullOrEmpty(value["P1896_1_3"]))
                {
                    nBasicSettings.RemoveChild(element);
                }
                else
                {
                    element.InnerText = value["P1896_1_3"];
                }
            }

            //TaxRate
            if (value.ContainsKey("P1896_1_6"))
            {
                element = nBasicSettings.SelectSingleNode("TaxRate");
                if (element == null)
                {
                    element = XmlDoc.CreateElement("TaxRate");
                    nBasicSettings.AppendChild(element);
                }
                if (string.IsNullOrEmpty(value["P1896_1_6"]))
                {
                    nBasicSettings.RemoveChild(element);
                }
                else
                {
                    element.InnerText = value["P1896_1_6"];
                }
            }

            //EnableComment
            if (value.ContainsKey("P1896_1_413"))
            {
                element = nBasicSettings.SelectSingleNode("EnableComment");
                if (element == null)
                {
                    element = XmlDoc.CreateElement("EnableComment");
                    nBasicSettings.AppendChild(element);
                }
                if (string.IsNullOrEmpty(value["P1896_1_413"]))
                {
                    nBasicSettings.RemoveChild(element);
                }
                else
                {
                    element.InnerText = value["P1896_1_413"];
                }
            }

            //CheckComment
            if (value.ContainsKey("P1896_1_414"))
            {
                element = nBasicSettings.SelectSingleNode("CheckComment");
                if (element == null)
                {
                    element = XmlDoc.CreateElement("CheckComment");
                    nBasicSettings.AppendChild(element);
                }
                if (string.IsNullOrEmpty(value["P1896_1_414"]))
                {
                    nBasicSettings.RemoveChild(element);
                }
                else
                {
                    element.InnerText = value["P1896_1_414"];
                }
            }
        }

        /// <summary>
        /// Works in two passes that share only the ref uploadFile. With isLast false, it turns the
        /// client file name into a target path inside the configured thumbnail folder. With isLast
        /// true, it records uploadFile as GoodsDefaultThumbnail and saves. The rights check runs on
        /// both passes when CheckRight is set.
        /// </summary>
        public void UploadGoodsDefaultThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadGoodsDefaultThumbnail", Guid.Empty);
            }

            if (!isLast)
            {
                Dictionary<string, string> config = this.GetBasicSettings();
                // The thumbnail folder (P1896_1_4) is normalised to exactly one trailing slash.
                // Both "files/small" and "files/small/" become "files/small/", and the folder is
                // created on disk if needed.
                string filePath = config["P1896_1_4"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(filePath));
                // Convert.ToBoolean returns false for a missing query value and throws
                // FormatException for text other than true or false. Example: with true and
                // photo.PNG, uploadFile becomes the folder plus "default.PNG", keeping the
                // original extension's case.
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = filePath + "default" + Path.GetExtension(uploadFile);
                }
                else
                {
                    // The extension is lower-cased before the comparison, so "A.JPG" passes.
                    // Path.GetFileName keeps only the final name part, so a client path ending in
                    // \pics\a.png becomes the folder plus "a.png".
                    string ext = Path.GetExtension(uploadFile).ToLowerInvariant();
                    if (ext != ".jpg" && ext != ".jpeg" && ext != ".gif" && ext != ".png" && ext != ".bmp")
                        throw new Exception("lang_header_param");
                    uploadFile = filePath + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                // The final pass writes the element directly instead of going through
                // SetBasicSettings. An empty uploadFile is therefore stored as empty text rather
                // than removing the element. Unlike SetBasicSettings, this pass saves the document
                // itself.
                XmlNode nBasicSettings = XmlDoc.SelectSingleNode("//BasicSettings");
                if (nBasicSettings == null)
                {
                    nBasicSettings = XmlDoc.CreateElement("BasicSettings");
                    XmlDoc.DocumentElement.AppendChild(nBasicSettings);
                }

                XmlNode element = nBasicSettings.SelectSingleNode("GoodsDefaultThumbnail");
                if (element == null)
                {
                    element = XmlDoc.CreateElement("GoodsDefaultThumbnail");
                    nBasicSettings.AppendChild(element);
                }
                element.InnerText = uploadFile;
                this.Save();
            }
        }
        #endregion


        /// <summary>
        /// The folder is ensured again before writing, so saving still works if the folder was
        /// deleted after construction. XmlDoc.Save overwrites instance.config with the whole
        /// in-memory document, including any unsaved changes made by earlier calls.
        /// </summary>
        public void Save()
        {
            string basedPath = Manager.MapPath(Manager.GetDataPath(InstanceID, base.Lang));
            Manager.MakeSureFolderExist(basedPath);
            XmlDoc.Save(basedPath + "instance.config");
        }
    }
}
