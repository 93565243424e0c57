/*
 * Keeps one video-module instance's settings for one language in an XML file named
 * instance.config, and serves the web requests that read them, change them and upload default
 * thumbnails. The constructor loads that file into the shared XmlDoc, or creates and saves an
 * empty one. GetBasicSettings and SetBasicSettings read and edit a BasicSettings element in
 * memory; the getter fills a default for each missing child. Those edits reach disk only through
 * Save, which ExecuteService calls after setting. Each thumbnail upload runs in two calls: a call
 * with isLast false picks the destination path, and a later call with isLast true records it in
 * the XML and saves.
 */
namespace QuanoRen.VideoModule.Bll
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.IO;
    using System.Xml;
    using QuanoRen.VideoModule.Interface;

    /// <summary>
    /// Instance
    /// </summary>
    public class InstanceConfig : XmlObjectBase, IInstanceConfig
    {
        #region Constructors

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="instanceID">实例ID</param>
        /// <param name="lang">语言</param>
        /// <param name="checkRight">是否检测权限</param>
        /// <param name="database">数据库名称</param>
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            // The folder is resolved from the data path for this instance and language, and
            // created before the existence test, so that the Save in the new-file branch has a
            // folder to write into.
            string path = this.Manager.MapPath(this.Manager.GetDataPath(instanceID, this.Lang));
            this.Manager.MakeSureFolderExist(path);

            // The file name is appended with no separator, so the mapped folder path must already
            // end in one; Save builds the name the same way, so reads and writes use the same
            // file.
            string fullFileName = path + "instance.config";
            if (!File.Exists(fullFileName))
            {
                // A new document gets only an empty configuration root. SetBasicSettings and the
                // upload methods append BasicSettings under DocumentElement, so this root has to
                // exist before any of them runs.
                base.XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");

                // The new file is written at once, so later instances for the same ID and language
                // take the load branch instead of starting over.
                this.Save();
            }
            else
            {
                // XmlDocument.Load throws on a malformed file, and nothing here catches it, so a
                // damaged config file makes construction fail.
                base.XmlDoc.Load(fullFileName);
            }
        }
        #endregion

        #region Methods:Public

        #region ExecuteService

        /// <summary>
        /// 执行服务
        /// </summary>
        /// <param name="context">HttpContext</param>
        /// <returns>Object</returns>
        public override object ExecuteService(System.Web.HttpContext context)
        {
            // Nothing ever assigns this, so the method returns null whenever it does not throw.
            object obj = null;

            // The Operation query value picks the action, and SetBasicSettings is the only one
            // handled. Upload operations come in through NortefenUpload instead.
            string operation = context.Request.QueryString["Operation"];

            if (operation == "SetBasicSettings")
            {
                // Only the form fields that were actually posted go into the dictionary. A missing
                // field stays out, so SetBasicSettings leaves its XML element alone. A field
                // posted empty goes in as "", and SetBasicSettings then deletes that element. For
                // example, posting PlayFolder="" removes PlayFolder, and the next GetBasicSettings
                // returns the data path plus "play/".
                Dictionary<string, string> value = new Dictionary<string, string>();

                string tempValue = null;

                // Each form field name matches the XML element name that SetBasicSettings writes
                // for the same key, here FirstLetter under P1989_1_1.
                tempValue = context.Request.Form["FirstLetter"];
                if (tempValue != null) value["P1989_1_1"] = tempValue;

                // These folder fields are stored as the posted text, without checks on format or
                // on whether the folder exists. The upload methods later trim and append a slash
                // and create the folder when they need it.
                tempValue = context.Request.Form["PlayFolder"];
                if (tempValue != null) value["P1989_1_2"] = tempValue;
                tempValue = context.Request.Form["DownloadFolder"];
                if (tempValue != null) value["P1989_1_3"] = tempValue;
                tempValue = context.Request.Form["VideoThumbnailFolder"];
                if (tempValue != null) value["P1989_1_13"] = tempValue;
                tempValue = context.Request.Form["VideoPictureFolder"];
                if (tempValue != null) value["P1989_1_14"] = tempValue;
                tempValue = context.Request.Form["AlbumThumbnailFolder"];
                if (tempValue != null) value["P1989_1_15"] = tempValue;
                tempValue = context.Request.Form["AlbumPictureFolder"];
                if (tempValue != null) value["P1989_1_16"] = tempValue;
                tempValue = context.Request.Form["PersonThumbnailFolder"];
                if (tempValue != null) value["P1989_1_17"] = tempValue;
                tempValue = context.Request.Form["PersonPictureFolder"];
                if (tempValue != null) value["P1989_1_18"] = tempValue;

                // Widths, heights and default thumbnail paths are copied as raw text. No numeric
                // check happens on this path, so a value such as "abc" is saved as it was sent.
                tempValue = context.Request.Form["VideoThumbnailWidth"];
                if (tempValue != null) value["P1989_1_4"] = tempValue;
                tempValue = context.Request.Form["VideoThumbnailHeight"];
                if (tempValue != null) value["P1989_1_5"] = tempValue;
                tempValue = context.Request.Form["AlbumThumbnailWidth"];
                if (tempValue != null) value["P1989_1_6"] = tempValue;
                tempValue = context.Request.Form["AlbumThumbnailHeight"];
                if (tempValue != null) value["P1989_1_7"] = tempValue;
                tempValue = context.Request.Form["PersonThumbnailWidth"];
                if (tempValue != null) value["P1989_1_8"] = tempValue;
                tempValue = context.Request.Form["PersonThumbnailHeight"];
                if (tempValue != null) value["P1989_1_9"] = tempValue;
                tempValue = context.Request.Form["VideoDefaultThumbnail"];
                if (tempValue != null) value["P1989_1_10"] = tempValue;
                tempValue = context.Request.Form["AlbumDefaultThumbnail"];
                if (tempValue != null) value["P1989_1_11"] = tempValue;
                tempValue = context.Request.Form["PersonDefaultThumbnail"];
                if (tempValue != null) value["P1989_1_12"] = tempValue;

                // The comment flags are stored as whatever text was posted. An empty post removes
                // the element, and GetBasicSettings then reads EnableComment as "true" and
                // CheckComment as "false".
                tempValue = context.Request.Form["EnableComment"];
                if (tempValue != null) value["P1989_1_395"] = tempValue;
                tempValue = context.Request.Form["CheckComment"];
                if (tempValue != null) value["P1989_1_396"] = tempValue;

                // SetBasicSettings does its own right check when CheckRight is set, and changes
                // only the in-memory document.
                this.SetBasicSettings(value);

                // Without this Save the changes made by SetBasicSettings would exist only in
                // memory and be lost along with this object.
                this.Save();
            }
            else
            {
                // Any other Operation value, including none at all, throws with this message key
                // and leaves the document unchanged.
                throw new Exception("lang_header_param");
            }

            return obj;
        }
        #endregion

        #region NortefenUpload
        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="fieldName">控件名称</param>
        /// <param name="uploadFile">文件名</param>
        /// <param name="isLast">是否最后</param>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // Operation is read from the current request rather than passed in, so this only works
            // while an HTTP request is being handled.
            string operation = HttpContext.Current.Request.QueryString["Operation"];

            if (operation == "UploadVideoDefaultThumbnail")
            {
                // uploadFile is passed by ref so the path that the handler chooses or records
                // flows back to the upload caller.
                this.UploadVideoDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else if (operation == "UploadAlbumDefaultThumbnail")
            {
                // Same two-phase handling, but for the album default thumbnail.
                this.UploadAlbumDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else if (operation == "UploadPersonDefaultThumbnail")
            {
                // Same two-phase handling, but for the person default thumbnail.
                this.UploadPersonDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
            {
                // Unrecognised upload operations throw the same message key that ExecuteService
                // uses.
                throw new Exception("lang_header_param");
            }
        }
        #endregion

        /// <summary>
        /// 获取基本设置
        /// </summary>
        /// <returns>Dictionary</returns>
        public Dictionary<string, string> GetBasicSettings()
        {
            // The right check comes before any read, so a caller without the right gets no
            // settings, defaults included.
            if (this.CheckRight)
            {
                this.ValidateRight("GetBasicSettings", Guid.Empty);
            }

            // A new dictionary is built on each call, so callers such as the upload methods can
            // read it or change it without touching the XML.
            Dictionary<string, string> value = new Dictionary<string, string>();

            // The leading // searches the whole document, so the first BasicSettings element at
            // any depth is used. SetBasicSettings creates it directly under the root.
            XmlNode node = this.XmlDoc.SelectSingleNode("//BasicSettings");

            // With no BasicSettings section, the full set of defaults is returned. Both branches
            // return the same twenty keys, so callers can index any of them without checking it
            // exists first.
            if (node == null)
            {
                // An empty FirstLetter is the default in both branches.
                value["P1989_1_1"] = string.Empty;

                // The default folders use GetDataPath with a null language instead of this.Lang,
                // unlike the config file's own location. For a data path D, the play folder
                // becomes D + "play/" and the video thumbnail folder becomes D + "video/small/".
                value["P1989_1_2"] = this.Manager.GetDataPath(this.InstanceID, null) + "play/";
                value["P1989_1_3"] = this.Manager.GetDataPath(this.InstanceID, null) + "download/";
                value["P1989_1_13"] = this.Manager.GetDataPath(this.InstanceID, null) + "video/small/";
                value["P1989_1_14"] = this.Manager.GetDataPath(this.InstanceID, null) + "video/big/";
                value["P1989_1_15"] = this.Manager.GetDataPath(this.InstanceID, null) + "album/small/";
                value["P1989_1_16"] = this.Manager.GetDataPath(this.InstanceID, null) + "album/big/";
                value["P1989_1_17"] = this.Manager.GetDataPath(this.InstanceID, null) + "person/small/";
                value["P1989_1_18"] = this.Manager.GetDataPath(this.InstanceID, null) + "person/big/";

                // The default thumbnail size is 100 wide by 90 high for videos, albums and persons
                // alike. It is returned as text, the same as stored values.
                value["P1989_1_4"] = "100";
                value["P1989_1_5"] = "90";
                value["P1989_1_6"] = "100";
                value["P1989_1_7"] = "90";
                value["P1989_1_8"] = "100";
                value["P1989_1_9"] = "90";
                // An empty string means no default thumbnail has been set for that kind of item.
                value["P1989_1_10"] = string.Empty;
                value["P1989_1_11"] = string.Empty;
                value["P1989_1_12"] = string.Empty;

                // Comments are on by default and do not need checking by default.
                value["P1989_1_395"] = "true";
                value["P1989_1_396"] = "false";
            }
            else
            {
                // This one variable is reused for each child lookup below.
                XmlNode xNode = null;

                // Each lookup has no leading slashes, so only direct children of the section
                // count. An element that exists but is empty returns "", not the default.
                xNode = node.SelectSingleNode("FirstLetter");
                if (xNode == null)
                {
                    value["P1989_1_1"] = string.Empty;
                }
                else
                {
                    value["P1989_1_1"] = xNode.InnerText;
                }

                // A missing folder element falls back to the same data-path default as the
                // no-section branch, so the two branches always agree.
                xNode = node.SelectSingleNode("PlayFolder");
                if (xNode == null)
                {
                    value["P1989_1_2"] = this.Manager.GetDataPath(this.InstanceID, null) + "play/";
                }
                else
                {
                    value["P1989_1_2"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("DownloadFolder");
                if (xNode == null)
                {
                    value["P1989_1_3"] = this.Manager.GetDataPath(this.InstanceID, null) + "download/";
                }
                else
                {
                    value["P1989_1_3"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("VideoThumbnailFolder");
                if (xNode == null)
                {
                    value["P1989_1_13"] = this.Manager.GetDataPath(this.InstanceID, null) + "video/small/";
                }
                else
                {
                    value["P1989_1_13"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("VideoPictureFolder");
                if (xNode == null)
                {
                    value["P1989_1_14"] = this.Manager.GetDataPath(this.InstanceID, null) + "video/big/";
                }
                else
                {
                    value["P1989_1_14"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("AlbumThumbnailFolder");
                if (xNode == null)
                {
                    value["P1989_1_15"] = this.Manager.GetDataPath(this.InstanceID, null) + "album/small/";
                }
                else
                {
                    value["P1989_1_15"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("AlbumPictureFolder");
                if (xNode == null)
                {
                    value["P1989_1_16"] = this.Manager.GetDataPath(this.InstanceID, null) + "album/big/";
                }
                else
                {
                    value["P1989_1_16"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("PersonThumbnailFolder");
                if (xNode == null)
                {
                    value["P1989_1_17"] = this.Manager.GetDataPath(this.InstanceID, null) + "person/small/";
                }
                else
                {
                    value["P1989_1_17"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("PersonPictureFolder");
                if (xNode == null)
                {
                    value["P1989_1_18"] = this.Manager.GetDataPath(this.InstanceID, null) + "person/big/";
                }
                else
                {
                    value["P1989_1_18"] = xNode.InnerText;
                }

                // Dimension values come back as stored text, so callers must parse them and cope
                // with text that is not a number.
                xNode = node.SelectSingleNode("VideoThumbnailWidth");
                if (xNode == null)
                {
                    value["P1989_1_4"] = "100";
                }
                else
                {
                    value["P1989_1_4"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("VideoThumbnailHeight");
                if (xNode == null)
                {
                    value["P1989_1_5"] = "90";
                }
                else
                {
                    value["P1989_1_5"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("AlbumThumbnailWidth");
                if (xNode == null)
                {
                    value["P1989_1_6"] = "100";
                }
                else
                {
                    value["P1989_1_6"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("AlbumThumbnailHeight");
                if (xNode == null)
                {
                    value["P1989_1_7"] = "90";
                }
                else
                {
                    value["P1989_1_7"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("PersonThumbnailWidth");
                if (xNode == null)
                {
                    value["P1989_1_8"] = "100";
                }
                else
                {
                    value["P1989_1_8"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("PersonThumbnailHeight");
                if (xNode == null)
                {
                    value["P1989_1_9"] = "90";
                }
                else
                {
                    value["P1989_1_9"] = xNode.InnerText;
                }
                // A missing default-thumbnail element reads as "", the same as in the no-section
                // branch.
                xNode = node.SelectSingleNode("VideoDefaultThumbnail");
                if (xNode == null)
                {
                    value["P1989_1_10"] = string.Empty;
                }
                else
                {
                    value["P1989_1_10"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("AlbumDefaultThumbnail");
                if (xNode == null)
                {
                    value["P1989_1_11"] = string.Empty;
                }
                else
                {
                    value["P1989_1_11"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("PersonDefaultThumbnail");
                if (xNode == null)
                {
                    value["P1989_1_12"] = string.Empty;
                }
                else
                {
                    value["P1989_1_12"] = xNode.InnerText;
                }

                // A missing EnableComment element reads as "true", so clearing it turns comments
                // back on; storing "false" is the way to keep them off.
                xNode = node.SelectSingleNode("EnableComment");
                if (xNode == null)
                {
                    value["P1989_1_395"] = "true";
                }
                else
                {
                    value["P1989_1_395"] = xNode.InnerText;
                }
                xNode = node.SelectSingleNode("CheckComment");
                if (xNode == null)
                {
                    value["P1989_1_396"] = "false";
                }
                else
                {
                    value["P1989_1_396"] = xNode.InnerText;
                }
            }

            // The returned map always holds keys P1989_1_1 to P1989_1_18 plus P1989_1_395 and
            // P1989_1_396.
            return value;
        }

        /// <summary>
        /// 设置基本设置
        /// </summary>
        /// <param name="value">Dictionary</param>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            // The right check runs before the document is touched, so a failed check leaves it
            // unchanged.
            if (this.CheckRight)
            {
                this.ValidateRight("SetBasicSettings", Guid.Empty);
            }

            // This handle is reused for each setting, and each block below assigns it again.
            XmlNode firstNode = null;

            // The section is looked up the same way as in GetBasicSettings. If it is missing, it
            // is created under the root, which the constructor guarantees exists.
            XmlNode node = this.XmlDoc.SelectSingleNode("//BasicSettings");

            if (node == null)
            {
                node = this.XmlDoc.CreateElement("BasicSettings");
                this.XmlDoc.DocumentElement.AppendChild(node);
            }

            // Only keys present in the dictionary are applied, and any key outside the twenty
            // handled here is ignored. An absent key leaves its element untouched, which allows
            // partial updates.
            if (value.ContainsKey("P1989_1_1"))
            {
                // The element is created before the empty test. An empty value for a missing
                // element therefore creates it and removes it straight away, which changes
                // nothing. An empty value for an existing element deletes it.
                firstNode = node.SelectSingleNode("FirstLetter");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("FirstLetter");
                    node.AppendChild(firstNode);
                }
                // IsNullOrEmpty treats a null value the same as "". Either one removes the
                // element, so the next read falls back to the default.
                if (string.IsNullOrEmpty(value["P1989_1_1"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_1"];
                }
            }

            // The folder settings follow the same create, then remove or set pattern. An empty
            // value brings the data-path default back on the next read.
            if (value.ContainsKey("P1989_1_2"))
            {
                firstNode = node.SelectSingleNode("PlayFolder");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("PlayFolder");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_2"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_2"];
                }
            }
            if (value.ContainsKey("P1989_1_3"))
            {
                firstNode = node.SelectSingleNode("DownloadFolder");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("DownloadFolder");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_3"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_3"];
                }
            }
            if (value.ContainsKey("P1989_1_13"))
            {
                firstNode = node.SelectSingleNode("VideoThumbnailFolder");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("VideoThumbnailFolder");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_13"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_13"];
                }
            }
            if (value.ContainsKey("P1989_1_14"))
            {
                firstNode = node.SelectSingleNode("VideoPictureFolder");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("VideoPictureFolder");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_14"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_14"];
                }
            }
            if (value.ContainsKey("P1989_1_15"))
            {
                firstNode = node.SelectSingleNode("AlbumThumbnailFolder");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("AlbumThumbnailFolder");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_15"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_15"];
                }
            }
            if (value.ContainsKey("P1989_1_16"))
            {
                firstNode = node.SelectSingleNode("AlbumPictureFolder");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("AlbumPictureFolder");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_16"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_16"];
                }
            }
            if (value.ContainsKey("P1989_1_17"))
            {
                firstNode = node.SelectSingleNode("PersonThumbnailFolder");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("PersonThumbnailFolder");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_17"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_17"];
                }
            }
            if (value.ContainsKey("P1989_1_18"))
            {
                firstNode = node.SelectSingleNode("PersonPictureFolder");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("PersonPictureFolder");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_18"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_18"];
                }
            }

            // Dimensions are written as given. For example, {"P1989_1_4": ""} removes
            // VideoThumbnailWidth, and the getter then returns "100".
            if (value.ContainsKey("P1989_1_4"))
            {
                firstNode = node.SelectSingleNode("VideoThumbnailWidth");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("VideoThumbnailWidth");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_4"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_4"];
                }
            }
            if (value.ContainsKey("P1989_1_5"))
            {
                firstNode = node.SelectSingleNode("VideoThumbnailHeight");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("VideoThumbnailHeight");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_5"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_5"];
                }
            }
            if (value.ContainsKey("P1989_1_6"))
            {
                firstNode = node.SelectSingleNode("AlbumThumbnailWidth");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("AlbumThumbnailWidth");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_6"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_6"];
                }
            }
            if (value.ContainsKey("P1989_1_7"))
            {
                firstNode = node.SelectSingleNode("AlbumThumbnailHeight");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("AlbumThumbnailHeight");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_7"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_7"];
                }
            }
            if (value.ContainsKey("P1989_1_8"))
            {
                firstNode = node.SelectSingleNode("PersonThumbnailWidth");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("PersonThumbnailWidth");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_8"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_8"];
                }
            }
            if (value.ContainsKey("P1989_1_9"))
            {
                firstNode = node.SelectSingleNode("PersonThumbnailHeight");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("PersonThumbnailHeight");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_9"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_9"];
                }
            }
            // Clearing a default thumbnail removes its element, and the getter returns "" for it
            // again. No file on disk is deleted here.
            if (value.ContainsKey("P1989_1_10"))
            {
                firstNode = node.SelectSingleNode("VideoDefaultThumbnail");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("VideoDefaultThumbnail");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_10"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_10"];
                }
            }
            if (value.ContainsKey("P1989_1_11"))
            {
                firstNode = node.SelectSingleNode("AlbumDefaultThumbnail");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("AlbumDefaultThumbnail");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_11"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_11"];
                }
            }
            if (value.ContainsKey("P1989_1_12"))
            {
                firstNode = node.SelectSingleNode("PersonDefaultThumbnail");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("PersonDefaultThumbnail");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_12"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_12"];
                }
            }

            // The comment flags are written as text. Because a removed EnableComment reads as
            // "true", turning comments off needs a non-empty value such as "false".
            if (value.ContainsKey("P1989_1_395"))
            {
                firstNode = node.SelectSingleNode("EnableComment");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("EnableComment");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_395"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_395"];
                }
            }
            // This is the last setting handled. Nothing here saves, so callers must call Save for
            // the changes to persist.
            if (value.ContainsKey("P1989_1_396"))
            {
                firstNode = node.SelectSingleNode("CheckComment");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("CheckComment");
                    node.AppendChild(firstNode);
                }
                if (string.IsNullOrEmpty(value["P1989_1_396"]))
                {
                    node.RemoveChild(firstNode);
                }
                else
                {
                    firstNode.InnerText = value["P1989_1_396"];
                }
            }
        }

        /// <summary>
        /// 上传默认视频缩略图
        /// </summary>
        /// <param name="fieldName">控件名称</param>
        /// <param name="uploadFile">文件名</param>
        /// <param name="isLast">是否最后</param>
        public void UploadVideoDefaultThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            // The right check runs on both phases of the upload, not just the first.
            if (this.CheckRight)
            {
                this.ValidateRight("UploadVideoDefaultThumbnail", Guid.Empty);
            }

            // In the first phase, with isLast false, the method only rewrites uploadFile into the
            // target path. In the later phase, with isLast true, it stores whatever uploadFile
            // holds on that call and saves.
            if (!isLast)
            {
                // The destination comes from the current settings, so either the configured
                // VideoThumbnailFolder or its data-path default is used.
                Dictionary<string, string> temp = this.GetBasicSettings();

                // Trimming all trailing slashes and then adding one leaves exactly one: both
                // "a/b//" and "a/b" become "a/b/".
                string path = temp["P1989_1_13"].ToString().TrimEnd('/');
                path += "/";
                // The physical folder is created before the file is written, which covers a folder
                // that was configured but never created.
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(path));

                // Convert.ToBoolean returns false for a missing value, accepts "true" in any
                // letter case, and throws on other text.
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    // A name chosen by the system is "default" plus the original extension, with
                    // its case kept, so "Cat.PNG" becomes path + "default.PNG". The extension is
                    // not checked in this branch.
                    uploadFile = path + "default" + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Otherwise the uploaded file keeps its own name, which must pass the
                    // image-extension check or the upload throws.
                    uploadFile = path + GetThumbnailFileName(uploadFile);
                }
            }
            else
            {
                // The section and element are created when missing, so the final phase works even
                // on a fresh document.
                XmlNode node = this.XmlDoc.SelectSingleNode("//BasicSettings");

                if (node == null)
                {
                    node = this.XmlDoc.CreateElement("BasicSettings");
                    this.XmlDoc.DocumentElement.AppendChild(node);
                }

                XmlNode firstNode = node.SelectSingleNode("VideoDefaultThumbnail");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("VideoDefaultThumbnail");
                    node.AppendChild(firstNode);
                }
                // The path is stored as given, without the empty check that SetBasicSettings uses,
                // so an empty value leaves an empty element in place.
                firstNode.InnerText = uploadFile;

                // This saves at once, unlike SetBasicSettings, so a finished upload is persisted
                // without a separate Save call.
                this.Save();
            }
        }

        /// <summary>
        /// 上传默认相册缩略图
        /// </summary>
        /// <param name="fieldName">控件名称</param>
        /// <param name="uploadFile">文件名</param>
        /// <param name="isLast">是否最后</param>
        public void UploadAlbumDefaultThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            // This follows the same two-phase flow as the video upload, with rights checked under
            // the album operation name.
            if (this.CheckRight)
            {
                this.ValidateRight("UploadAlbumDefaultThumbnail", Guid.Empty);
            }

            if (!isLast)
            {
                // The album default thumbnail goes into the album thumbnail folder, taken from the
                // configured value or its default.
                Dictionary<string, string> temp = this.GetBasicSettings();

                // The path is trimmed and given one trailing slash, as in the video upload.
                string path = temp["P1989_1_15"].ToString().TrimEnd('/');
                path += "/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(path));

                // The same query flag decides between the "default" name and the checked original
                // name.
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = path + "default" + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = path + GetThumbnailFileName(uploadFile);
                }
            }
            else
            {
                // The final phase writes AlbumDefaultThumbnail and then saves, creating the
                // section and element if they are missing.
                XmlNode node = this.XmlDoc.SelectSingleNode("//BasicSettings");

                if (node == null)
                {
                    node = this.XmlDoc.CreateElement("BasicSettings");
                    this.XmlDoc.DocumentElement.AppendChild(node);
                }

                XmlNode firstNode = node.SelectSingleNode("AlbumDefaultThumbnail");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("AlbumDefaultThumbnail");
                    node.AppendChild(firstNode);
                }
                firstNode.InnerText = uploadFile;

                this.Save();
            }
        }

        /// <summary>
        /// 上传默认明星缩略图
        /// </summary>
        /// <param name="fieldName">控件名称</param>
        /// <param name="uploadFile">文件名</param>
        /// <param name="isLast">是否最后</param>
        public void UploadPersonDefaultThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            // This follows the same two-phase flow again, for the person default thumbnail.
            if (this.CheckRight)
            {
                this.ValidateRight("UploadPersonDefaultThumbnail", Guid.Empty);
            }

            if (!isLast)
            {
                // The target is the person thumbnail folder from the settings, either configured
                // or defaulted under the data path.
                Dictionary<string, string> temp = this.GetBasicSettings();

                string path = temp["P1989_1_17"].ToString().TrimEnd('/');
                path += "/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(path));

                // The same naming choice applies: "default" plus the original extension, or the
                // original name after the extension check.
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = path + "default" + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = path + GetThumbnailFileName(uploadFile);
                }
            }
            else
            {
                // The final phase records PersonDefaultThumbnail and saves straight away.
                XmlNode node = this.XmlDoc.SelectSingleNode("//BasicSettings");

                if (node == null)
                {
                    node = this.XmlDoc.CreateElement("BasicSettings");
                    this.XmlDoc.DocumentElement.AppendChild(node);
                }

                XmlNode firstNode = node.SelectSingleNode("PersonDefaultThumbnail");
                if (firstNode == null)
                {
                    firstNode = this.XmlDoc.CreateElement("PersonDefaultThumbnail");
                    node.AppendChild(firstNode);
                }
                firstNode.InnerText = uploadFile;

                this.Save();
            }
        }

        /// <summary>
        /// The directory part is dropped and only the file name is kept. The extension check
        /// ignores case, but the name comes back in its original case: "x/Cat.JPG" yields
        /// "Cat.JPG". Names that are empty, have no extension, or have an extension other than jpg,
        /// jpeg, gif, png or bmp throw.
        /// </summary>
        private static string GetThumbnailFileName(string name)
        {
            string fileName = Path.GetFileName(name);
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            if (string.IsNullOrEmpty(fileName) || (ext != ".jpg" && ext != ".jpeg" && ext != ".gif" && ext != ".png" && ext != ".bmp"))
                throw new Exception("lang_header_param");
            return fileName;
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            // The folder path is rebuilt just as the constructor builds it, and the folder is
            // created again, so saving still works if it has been removed since.
            string path = this.Manager.MapPath(this.Manager.GetDataPath(this.InstanceID, this.Lang));
            this.Manager.MakeSureFolderExist(path);

            // The whole in-memory document overwrites instance.config, so any edit made to the
            // file on disk after this object loaded it is lost.
            base.XmlDoc.Save(path + "instance.config");
        }
        #endregion
    }
}
