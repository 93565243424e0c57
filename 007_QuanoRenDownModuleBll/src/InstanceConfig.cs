/*
 * Keeps per-instance, per-language basic settings (folders, thumbnail size, default thumbnail,
 * comment flags) in an XML file named instance.config under the instance's data folder. The
 * constructor loads that file into XmlDoc, or creates and saves a document holding only an empty
 * configuration root. GetBasicSettings reads the BasicSettings element into a dictionary keyed by
 * P1894_13_* keys and fills defaults for anything missing, while SetBasicSettings writes the same
 * keys back into the in-memory document only. Save writes the document to disk. ExecuteService and
 * NortefenUpload pick a method from the Operation query value and save after changing settings.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.IO;

namespace QuanoRen.DownModule.Bll {
    public class InstanceConfig : XmlObjectBase, IInstanceConfig {
        /// <summary>
        /// The folder path is built from the instance ID and Lang, so each language has its own
        /// instance.config. The folder is created before the file is read or written. A missing
        /// file is replaced by a document with only the configuration root, saved at once.
        /// GetBasicSettings then returns all defaults, because no BasicSettings element exists yet.
        /// </summary>
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight) {
            string folderPath = this.Manager.MapPath(this.Manager.GetDataPath(instanceID, this.Lang));
            this.Manager.MakeSureFolderExist(folderPath);
            string xmlPath = folderPath + "instance.config";
            if (!File.Exists(xmlPath)) {
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                this.Save();
            } else {
                XmlDoc.Load(xmlPath);
            }
        }

        /// <summary>
        /// SetBasicSettings is the only operation accepted. Any other Operation value, including a
        /// missing one, throws an Exception with message "lang_header_param". The returned result
        /// is always null.
        /// </summary>
        public override object ExecuteService(HttpContext context) {
            object result = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "SetBasicSettings") {
                // Each form field maps to one settings key. A field absent from the form (null)
                // adds no key, so SetBasicSettings leaves that stored value unchanged. A field
                // sent empty adds an empty value, which removes the stored element, and
                // GetBasicSettings then falls back to that key's default.
                Dictionary<string, string> value = new Dictionary<string, string>();
                string s = null;
                s = context.Request.Form["DownloadFolder"];
                if (s != null) {
                    value["P1894_13_1"] = s;
                }
                s = context.Request.Form["UpdateFolder"];
                if (s != null) {
                    value["P1894_13_6"] = s;
                }
                s = context.Request.Form["DownloadThumbnailFolder"];
                if (s != null) {
                    value["P1894_13_7"] = s;
                }
                s = context.Request.Form["DownloadPictureFolder"];
                if (s != null) {
                    value["P1894_13_5"] = s;
                }
                s = context.Request.Form["UpdatePictureFolder"];
                if (s != null) {
                    value["P1894_13_8"] = s;
                }
                s = context.Request.Form["DownloadThumbnailWidth"];
                if (s != null) {
                    value["P1894_13_2"] = s;
                }
                s = context.Request.Form["DownloadThumbnailHeight"];
                if (s != null) {
                    value["P1894_13_3"] = s;
                }
                s = context.Request.Form["DownloadDefaultThumbnail"];
                if (s != null) {
                    value["P1894_13_4"] = s;
                }
                s = context.Request.Form["EnableComment"];
                if (s != null) {
                    value["P1894_13_222"] = s;
                }
                s = context.Request.Form["CheckComment"];
                if (s != null) {
                    value["P1894_13_223"] = s;
                }
                // SetBasicSettings changes only the in-memory XmlDoc. Save is what writes
                // instance.config, so without it the change would not reach the file.
                this.SetBasicSettings(value);
                this.Save();
            } else {
                throw new Exception("lang_header_param");
            }
            return result;
        }

        /// <summary>
        /// UploadDownloadDefaultThumbnail is the only operation handled, and anything else throws
        /// "lang_header_param". uploadFile is passed by ref so the called method can replace the
        /// target path the caller uses.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast) {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadDownloadDefaultThumbnail") {
                this.UploadDownloadDefaultThumbnail(fieldName, ref uploadFile, isLast);
            } else {
                throw new Exception("lang_header_param");
            }
        }

        #region IInstanceProperty Members
        /// <summary>
        /// Returns a dictionary that always holds all ten keys. If there is no BasicSettings
        /// element, every key gets its default. Otherwise each child element that is missing gets
        /// its own default, and each present child supplies its InnerText unchanged, even when that
        /// text is empty. Folder defaults use GetDataPath(InstanceID, null), not Lang. For example,
        /// with data path D, DownloadFolder defaults to D + "download/" and DownloadThumbnailFolder
        /// to D + "download/small/".
        /// </summary>
        public Dictionary<string, string> GetBasicSettings() {
            if (this.CheckRight) {
                this.ValidateRight("GetBasicSettings", Guid.Empty);
            }
            Dictionary<string, string> value = new Dictionary<string, string>();
            // "//BasicSettings" matches the first such element anywhere in the document.
            // SetBasicSettings and the upload method use the same lookup, so all three work on one
            // element.
            XmlNode node = XmlDoc.SelectSingleNode("//BasicSettings");
            if (node == null) {
                value["P1894_13_1"] = this.Manager.GetDataPath(this.InstanceID, null) + "download/";
                value["P1894_13_6"] = this.Manager.GetDataPath(this.InstanceID, null) + "update/";
                value["P1894_13_7"] = this.Manager.GetDataPath(this.InstanceID, null) + "download/small/";
                value["P1894_13_5"] = this.Manager.GetDataPath(this.InstanceID, null) + "download/big/";
                value["P1894_13_8"] = this.Manager.GetDataPath(this.InstanceID, null) + "update/big/";
                // The width and height defaults are the strings "100" and "90". Values are kept
                // and returned as text and are never parsed here.
                value["P1894_13_2"] = "100";
                value["P1894_13_3"] = "90";
                value["P1894_13_4"] = string.Empty;
                value["P1894_13_222"] = "true";
                value["P1894_13_223"] = "false";
            } else {
                XmlNode subNode = null;
                subNode = node.SelectSingleNode("DownloadFolder");
                if (subNode == null) {
                    value["P1894_13_1"] = this.Manager.GetDataPath(this.InstanceID, null) + "download/";
                } else {
                    value["P1894_13_1"] = subNode.InnerText;
                }
                subNode = node.SelectSingleNode("UpdateFolder");
                if (subNode == null) {
                    value["P1894_13_6"] = this.Manager.GetDataPath(this.InstanceID, null) + "update/";
                } else {
                    value["P1894_13_6"] = subNode.InnerText;
                }
                subNode = node.SelectSingleNode("DownloadThumbnailFolder");
                if (subNode == null) {
                    value["P1894_13_7"] = this.Manager.GetDataPath(this.InstanceID, null) + "download/small/";
                } else {
                    value["P1894_13_7"] = subNode.InnerText;
                }
                subNode = node.SelectSingleNode("DownloadPictureFolder");
                if (subNode == null) {
                    value["P1894_13_5"] = this.Manager.GetDataPath(this.InstanceID, null) + "download/big/";
                } else {
                    value["P1894_13_5"] = subNode.InnerText;
                }
                subNode = node.SelectSingleNode("UpdatePictureFolder");
                if (subNode == null) {
                    value["P1894_13_8"] = this.Manager.GetDataPath(this.InstanceID, null) + "update/big/";
                } else {
                    value["P1894_13_8"] = subNode.InnerText;
                }
                subNode = node.SelectSingleNode("DownloadThumbnailWidth");
                if (subNode == null) {
                    value["P1894_13_2"] = "100";
                } else {
                    value["P1894_13_2"] = subNode.InnerText;
                }
                subNode = node.SelectSingleNode("DownloadThumbnailHeight");
                if (subNode == null) {
                    value["P1894_13_3"] = "90";
                } else {
                    value["P1894_13_3"] = subNode.InnerText;
                }
                subNode = node.SelectSingleNode("DownloadDefaultThumbnail");
                if (subNode == null) {
                    value["P1894_13_4"] = string.Empty;
                } else {
                    value["P1894_13_4"] = subNode.InnerText;
                }
                subNode = node.SelectSingleNode("EnableComment");
                if (subNode == null) {
                    value["P1894_13_222"] = "true";
                } else {
                    value["P1894_13_222"] = subNode.InnerText;
                }
                subNode = node.SelectSingleNode("CheckComment");
                if (subNode == null) {
                    value["P1894_13_223"] = "false";
                } else {
                    value["P1894_13_223"] = subNode.InnerText;
                }
            }
            return value;
        }

        /// <summary>
        /// Merges the given keys into the BasicSettings element, creating it under the root if it
        /// is absent. For each key: if the key is absent, the child is left alone; if the value is
        /// non-empty, it becomes the child's InnerText and the child is created when needed; if the
        /// value is null or empty, the child is removed. For example, {"P1894_13_2": ""} removes
        /// DownloadThumbnailWidth, and a later GetBasicSettings returns "100" for that key. Nothing
        /// is saved here; callers must call Save.
        /// </summary>
        public void SetBasicSettings(Dictionary<string, string> value) {
            if (this.CheckRight) {
                this.ValidateRight("SetBasicSettings", Guid.Empty);
            }
            XmlNode node = null;
            XmlNode pNode = XmlDoc.SelectSingleNode("//BasicSettings");
            if (pNode == null) {
                pNode = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(pNode);
            }
            if (value.ContainsKey("P1894_13_1")) {
                node = pNode.SelectSingleNode("DownloadFolder");
                if (node == null) {
                    node = XmlDoc.CreateElement("DownloadFolder");
                    pNode.AppendChild(node);
                }
                // Because the child was just created if it was missing, RemoveChild always finds
                // it under pNode. An empty value therefore ends with no element at all rather than
                // an empty element.
                if (string.IsNullOrEmpty(value["P1894_13_1"])) {
                    pNode.RemoveChild(node);
                } else {
                    node.InnerText = value["P1894_13_1"];
                }
            }
            if (value.ContainsKey("P1894_13_6")) {
                node = pNode.SelectSingleNode("UpdateFolder");
                if (node == null) {
                    node = XmlDoc.CreateElement("UpdateFolder");
                    pNode.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1894_13_6"])) {
                    pNode.RemoveChild(node);
                } else {
                    node.InnerText = value["P1894_13_6"];
                }
            }
            if (value.ContainsKey("P1894_13_7")) {
                node = pNode.SelectSingleNode("DownloadThumbnailFolder");
                if (node == null) {
                    node = XmlDoc.CreateElement("DownloadThumbnailFolder");
                    pNode.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1894_13_7"])) {
                    pNode.RemoveChild(node);
                } else {
                    node.InnerText = value["P1894_13_7"];
                }
            }
            if (value.ContainsKey("P1894_13_5")) {
                node = pNode.SelectSingleNode("DownloadPictureFolder");
                if (node == null) {
                    node = XmlDoc.CreateElement("DownloadPictureFolder");
                    pNode.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1894_13_5"])) {
                    pNode.RemoveChild(node);
                } else {
                    node.InnerText = value["P1894_13_5"];
                }
            }
            if (value.ContainsKey("P1894_13_8")) {
                node = pNode.SelectSingleNode("UpdatePictureFolder");
                if (node == null) {
                    node = XmlDoc.CreateElement("UpdatePictureFolder");
                    pNode.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1894_13_8"])) {
                    pNode.RemoveChild(node);
                } else {
                    node.InnerText = value["P1894_13_8"];
                }
            }
            if (value.ContainsKey("P1894_13_2")) {
                node = pNode.SelectSingleNode("DownloadThumbnailWidth");
                if (node == null) {
                    node = XmlDoc.CreateElement("DownloadThumbnailWidth");
                    pNode.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1894_13_2"])) {
                    pNode.RemoveChild(node);
                } else {
                    node.InnerText = value["P1894_13_2"];
                }
            }
            if (value.ContainsKey("P1894_13_3")) {
                node = pNode.SelectSingleNode("DownloadThumbnailHeight");
                if (node == null) {
                    node = XmlDoc.CreateElement("DownloadThumbnailHeight");
                    pNode.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1894_13_3"])) {
                    pNode.RemoveChild(node);
                } else {
                    node.InnerText = value["P1894_13_3"];
                }
            }
            if (value.ContainsKey("P1894_13_4")) {
                node = pNode.SelectSingleNode("DownloadDefaultThumbnail");
                if (node == null) {
                    node = XmlDoc.CreateElement("DownloadDefaultThumbnail");
                    pNode.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1894_13_4"])) {
                    pNode.RemoveChild(node);
                } else {
                    node.InnerText = value["P1894_13_4"];
                }
            }
            if (value.ContainsKey("P1894_13_222")) {
                node = pNode.SelectSingleNode("EnableComment");
                if (node == null) {
                    node = XmlDoc.CreateElement("EnableComment");
                    pNode.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1894_13_222"])) {
                    pNode.RemoveChild(node);
                } else {
                    node.InnerText = value["P1894_13_222"];
                }
            }
            if (value.ContainsKey("P1894_13_223")) {
                node = pNode.SelectSingleNode("CheckComment");
                if (node == null) {
                    node = XmlDoc.CreateElement("CheckComment");
                    pNode.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1894_13_223"])) {
                    pNode.RemoveChild(node);
                } else {
                    node.InnerText = value["P1894_13_223"];
                }
            }
        }

        /// <summary>
        /// Works in two phases chosen by isLast. When isLast is false, it only picks the target
        /// path: it reads the thumbnail folder from GetBasicSettings, makes sure the folder exists,
        /// rewrites uploadFile through ref and returns without touching the XML. When isLast is
        /// true, it stores whatever uploadFile holds as DownloadDefaultThumbnail and saves the file
        /// at once.
        /// </summary>
        public void UploadDownloadDefaultThumbnail(string fieldName, ref string uploadFile, bool isLast) {
            if (this.CheckRight) {
                this.ValidateRight("UploadDownloadDefaultThumbnail", Guid.Empty);
            }
            if (!isLast) {
                Dictionary<string, string> basicSettings = GetBasicSettings();
                // Leaves exactly one trailing slash, so "files/small" and "files/small//" both
                // become "files/small/".
                string downloadFolder = basicSettings["P1894_13_7"].ToString().TrimEnd('/') + "/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(downloadFolder));
                // Convert.ToBoolean returns false for a null string, so a missing
                // UploadFileNameBySystem keeps the client's file name. A value other than true or
                // false, in any letter case, throws FormatException.
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"])) {
                    // The generated name is "default", then a 14-digit local timestamp from the
                    // yyyyMMddHHmmss format, then the original extension. For example, an upload
                    // named "logo.PNG" becomes the folder + "default" + 14 digits + ".PNG". Two
                    // uploads in the same second get the same name.
                    uploadFile = downloadFolder +
                        "default" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                } else {
                    // Path.GetFileName drops any directory part sent by the client, so only the
                    // bare file name is appended to the folder. ToLowerInvariant makes the
                    // extension check case-insensitive. Any extension other than jpg, jpeg, gif,
                    // png or bmp throws "lang_header_param".
                    uploadFile = downloadFolder + Path.GetFileName(uploadFile);
                    string extension = Path.GetExtension(uploadFile).ToLowerInvariant();
                    if (extension != ".jpg" && extension != ".jpeg" && extension != ".gif" && extension != ".png" && extension != ".bmp") {
                        throw new Exception("lang_header_param");
                    }
                }
                return;
            }
            // Uses the same create-if-missing steps as SetBasicSettings, so the first upload on a
            // fresh config builds both BasicSettings and its DownloadDefaultThumbnail child.
            XmlNode node = XmlDoc.SelectSingleNode("//BasicSettings");
            if (node == null) {
                node = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(node);
            }
            XmlNode subNode = node.SelectSingleNode("DownloadDefaultThumbnail");
            if (subNode == null) {
                subNode = XmlDoc.CreateElement("DownloadDefaultThumbnail");
                node.AppendChild(subNode);
            }
            subNode.InnerText = uploadFile;
            this.Save();
        }
        #endregion

        /// <summary>
        /// Writes to the same path the constructor reads: the data path for InstanceID and Lang,
        /// plus "instance.config". The folder check is repeated before each write.
        /// </summary>
        public void Save() {
            string folderPath = this.Manager.MapPath(this.Manager.GetDataPath(this.InstanceID, this.Lang));
            this.Manager.MakeSureFolderExist(folderPath);
            XmlDoc.Save(folderPath + "instance.config");
        }
    }
}
