/*
 * Keeps the music module's settings for one instance and language in an XML file named
 * instance.config under that instance's data path, and hands them out as a dictionary keyed by
 * codes such as P1999_1_2. The constructor loads that file, or creates and saves one holding only
 * an empty configuration root. GetBasicSettings reads the BasicSettings element and fills in
 * defaults for any missing child. SetBasicSettings writes back only the keys it is given and
 * removes children whose value is empty. ExecuteService and NortefenUpload route web requests into
 * these methods. Every change is made to the shared XmlDoc and reaches disk only through Save.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;
using System.Collections.Generic;
using QuanoRen;

namespace QuanoRen.MusicModule.Bll
{
    /// <summary>
    /// Settings object for one instance; the XmlDoc, InstanceID, Lang and CheckRight members it
    /// reads all come from XmlObjectBase, and the constructor fills XmlDoc before any other member
    /// runs.
    /// </summary>
    public class InstanceConfig : XmlObjectBase, IInstanceConfig
    {
        /// <summary>
        /// Loads the settings document for instanceID and lang, or creates it; the database
        /// argument is not read here.
        /// </summary>
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            // The relative data path depends on both the instance and the language, so each
            // language keeps its own instance.config; it is mapped to a physical folder and
            // created if absent.
            string dataPath = Manager.MapPath(Manager.GetDataPath(instanceID, Lang));
            Manager.MakeSureFolderExist(dataPath);
            // The file name is appended with no separator, so the mapped folder path has to end in
            // one for the file to land inside the folder.
            string dataFile = dataPath + "instance.config";

            if (!File.Exists(dataFile))
            {
                // A new file holds only the configuration root; the BasicSettings section is added
                // later, the first time something is written.
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                // Writing the empty document at once means the next construction takes the load
                // branch instead of rebuilding it.
                Save();
            }
            else
            {
                XmlDoc.Load(dataFile);
            }
        }

        #region IObject 成员
        /// <summary>
        /// Handles the SetBasicSettings operation named in the query string; any other or missing
        /// operation throws, and the result is null whenever the method returns.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object obj = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "SetBasicSettings")
            {
                // Only form fields that are present are copied, so a field left out of the post
                // keeps its stored value, because SetBasicSettings skips keys that are missing. A
                // field posted empty is copied as an empty string, which removes its element; for
                // example, posting AlbumThumbnailWidth as "" makes the next GetBasicSettings
                // return "100" for P1999_1_4.
                Dictionary<string, string> dictionary = new Dictionary<string, string>();

                string temp = null;
                temp = context.Request.Form["FirstLetter"];
                if (temp != null)
                {
                    dictionary["P1999_1_1"] = temp;
                }
                temp = context.Request.Form["PlayFolder"];
                if (temp != null)
                {
                    dictionary["P1999_1_2"] = temp;
                }
                temp = context.Request.Form["DownloadFolder"];
                if (temp != null)
                {
                    dictionary["P1999_1_3"] = temp;
                }
                temp = context.Request.Form["AlbumThumbnailFolder"];
                if (temp != null)
                {
                    dictionary["P1999_1_10"] = temp;
                }
                temp = context.Request.Form["AlbumPictureFolder"];
                if (temp != null)
                {
                    dictionary["P1999_1_11"] = temp;
                }
                temp = context.Request.Form["PersonThumbnailFolder"];
                if (temp != null)
                {
                    dictionary["P1999_1_12"] = temp;
                }
                temp = context.Request.Form["PersonPictureFolder"];
                if (temp != null)
                {
                    dictionary["P1999_1_13"] = temp;
                }
                temp = context.Request.Form["AlbumThumbnailWidth"];
                if (temp != null)
                {
                    dictionary["P1999_1_4"] = temp;
                }
                temp = context.Request.Form["AlbumThumbnailHeight"];
                if (temp != null)
                {
                    dictionary["P1999_1_5"] = temp;
                }
                temp = context.Request.Form["PersonThumbnailWidth"];
                if (temp != null)
                {
                    dictionary["P1999_1_6"] = temp;
                }
                temp = context.Request.Form["PersonThumbnailHeight"];
                if (temp != null)
                {
                    dictionary["P1999_1_7"] = temp;
                }
                temp = context.Request.Form["AlbumDefaultThumbnail"];
                if (temp != null)
                {
                    dictionary["P1999_1_8"] = temp;
                }
                temp = context.Request.Form["PersonDefaultThumbnail"];
                if (temp != null)
                {
                    dictionary["P1999_1_9"] = temp;
                }
                temp = context.Request.Form["EnableComment"];
                if (temp != null)
                {
                    dictionary["P1999_1_434"] = temp;
                }
                temp = context.Request.Form["CheckComment"];
                if (temp != null)
                {
                    dictionary["P1999_1_435"] = temp;
                }

                // When CheckRight is set, the rights check inside SetBasicSettings can throw, and
                // then Save below is never reached and the file is left unchanged.
                SetBasicSettings(dictionary);

                // SetBasicSettings changes only the in-memory document, so this Save is what makes
                // the posted values persist.
                Save();
            }
            else
            {
                // Reached for any operation value other than SetBasicSettings, including a missing
                // one.
                throw new Exception("lang_header_param");
            }

            return obj;
        }

        /// <summary>
        /// Chooses the upload handler from the Operation value of the current request's query
        /// string, not from a passed-in context, and passes the ref file path straight through so
        /// the handler can rewrite it.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadAlbumDefaultThumbnail")
            {
                UploadAlbumDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else if (operation == "UploadPersonDefaultThumbnail")
            {
                UploadPersonDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }
        #endregion

        #region IConfig 成员

        /// <summary>
        /// Always returns all fifteen keys, whether or not the file has a BasicSettings section.
        /// Values are returned as stored strings; widths, heights and the comment flags are not
        /// parsed here.
        /// </summary>
        public Dictionary<string, string> GetBasicSettings()
        {
            if (CheckRight)
            {
                ValidateRight("GetBasicSettings", Guid.Empty);
            }

            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            // The // path matches a BasicSettings element at any depth, and the first one in
            // document order is used; SetBasicSettings and the upload methods find the same
            // element with the same path.
            XmlNode sectionNode = XmlDoc.SelectSingleNode("//BasicSettings");
            // With no section at all, every key gets its default, the same values the else branch
            // uses for single missing children.
            if (sectionNode == null)
            {
                dictionary["P1999_1_1"] = String.Empty;
                // Folder defaults call GetDataPath with a null language, so they are shared by
                // every language, while the config file itself sits under the language-specific
                // path; each default is a fixed suffix such as play/ added to that shared path.
                dictionary["P1999_1_2"] = Manager.GetDataPath(InstanceID, null) + "play/";
                dictionary["P1999_1_3"] = Manager.GetDataPath(InstanceID, null) + "download/";
                dictionary["P1999_1_10"] = Manager.GetDataPath(InstanceID, null) + "album/small/";
                dictionary["P1999_1_11"] = Manager.GetDataPath(InstanceID, null) + "album/big/";
                dictionary["P1999_1_12"] = Manager.GetDataPath(InstanceID, null) + "person/small/";
                dictionary["P1999_1_13"] = Manager.GetDataPath(InstanceID, null) + "person/big/";
                // Default album and person thumbnail sizes are "100" wide and "90" high, stored as
                // text like the values read from the file.
                dictionary["P1999_1_4"] = "100";
                dictionary["P1999_1_5"] = "90";
                dictionary["P1999_1_6"] = "100";
                dictionary["P1999_1_7"] = "90";
                dictionary["P1999_1_8"] = String.Empty;
                dictionary["P1999_1_9"] = String.Empty;
                // Comments default to enabled ("true") and to not being checked ("false").
                dictionary["P1999_1_434"] = "true";
                dictionary["P1999_1_435"] = "false";
            }
            else
            {
                // Each child is looked up on its own, so a file that stores only some settings
                // returns stored text for those and defaults for the rest. A present element's
                // text is returned as-is, even when it is empty or does not parse as a number or a
                // boolean.
                XmlNode node = null;
                node = sectionNode.SelectSingleNode("FirstLetter");
                if (node == null)
                {
                    dictionary["P1999_1_1"] = String.Empty;
                }
                else
                {
                    dictionary["P1999_1_1"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("PlayFolder");
                if (node == null)
                {
                    dictionary["P1999_1_2"] = Manager.GetDataPath(InstanceID, null) + "play/";
                }
                else
                {
                    dictionary["P1999_1_2"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("DownloadFolder");
                if (node == null)
                {
                    dictionary["P1999_1_3"] = Manager.GetDataPath(InstanceID, null) + "download/";
                }
                else
                {
                    dictionary["P1999_1_3"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("AlbumThumbnailFolder");
                if (node == null)
                {
                    dictionary["P1999_1_10"] = Manager.GetDataPath(InstanceID, null) + "album/small/";
                }
                else
                {
                    dictionary["P1999_1_10"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("AlbumPictureFolder");
                if (node == null)
                {
                    dictionary["P1999_1_11"] = Manager.GetDataPath(InstanceID, null) + "album/big/";
                }
                else
                {
                    dictionary["P1999_1_11"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("PersonThumbnailFolder");
                if (node == null)
                {
                    dictionary["P1999_1_12"] = Manager.GetDataPath(InstanceID, null) + "person/small/";
                }
                else
                {
                    dictionary["P1999_1_12"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("PersonPictureFolder");
                if (node == null)
                {
                    dictionary["P1999_1_13"] = Manager.GetDataPath(InstanceID, null) + "person/big/";
                }
                else
                {
                    dictionary["P1999_1_13"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("AlbumThumbnailWidth");
                if (node == null)
                {
                    dictionary["P1999_1_4"] = "100";
                }
                else
                {
                    dictionary["P1999_1_4"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("AlbumThumbnailHeight");
                if (node == null)
                {
                    dictionary["P1999_1_5"] = "90";
                }
                else
                {
                    dictionary["P1999_1_5"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("PersonThumbnailWidth");
                if (node == null)
                {
                    dictionary["P1999_1_6"] = "100";
                }
                else
                {
                    dictionary["P1999_1_6"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("PersonThumbnailHeight");
                if (node == null)
                {
                    dictionary["P1999_1_7"] = "90";
                }
                else
                {
                    dictionary["P1999_1_7"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("AlbumDefaultThumbnail");
                if (node == null)
                {
                    dictionary["P1999_1_8"] = String.Empty;
                }
                else
                {
                    dictionary["P1999_1_8"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("PersonDefaultThumbnail");
                if (node == null)
                {
                    dictionary["P1999_1_9"] = String.Empty;
                }
                else
                {
                    dictionary["P1999_1_9"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("EnableComment");
                if (node == null)
                {
                    dictionary["P1999_1_434"] = "true";
                }
                else
                {
                    dictionary["P1999_1_434"] = node.InnerText;
                }
                node = sectionNode.SelectSingleNode("CheckComment");
                if (node == null)
                {
                    dictionary["P1999_1_435"] = "false";
                }
                else
                {
                    dictionary["P1999_1_435"] = node.InnerText;
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Partial update of the in-memory document: only keys present in value are touched, and
        /// unknown keys are ignored. A null or empty value deletes the matching element, so the
        /// next read falls back to its default. Save has to be called afterwards for the change to
        /// reach the file.
        /// </summary>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            if (CheckRight)
            {
                ValidateRight("SetBasicSettings", Guid.Empty);
            }

            XmlNode node = null;

            // The section is created under DocumentElement when missing; the constructor always
            // leaves a root element, so DocumentElement is not null here.
            XmlNode sectionNode = XmlDoc.SelectSingleNode("//BasicSettings");
            if (sectionNode == null)
            {
                sectionNode = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(sectionNode);
            }
            // Each key follows the same pattern: find or create the child element, then either
            // remove it on null or empty input or set its text. A child that has just been created
            // is removed again at once when the value is empty, so no empty elements are written.
            if (value.ContainsKey("P1999_1_1"))
            {
                node = sectionNode.SelectSingleNode("FirstLetter");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("FirstLetter");
                    sectionNode.AppendChild(node);
                }
                // IsNullOrEmpty also covers a null stored in the dictionary, so both null and ""
                // clear the setting rather than writing an empty element.
                if (String.IsNullOrEmpty(value["P1999_1_1"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_1"];
                }
            }
            if (value.ContainsKey("P1999_1_2"))
            {
                node = sectionNode.SelectSingleNode("PlayFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PlayFolder");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_2"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_2"];
                }
            }
            if (value.ContainsKey("P1999_1_3"))
            {
                node = sectionNode.SelectSingleNode("DownloadFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("DownloadFolder");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_3"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_3"];
                }
            }
            if (value.ContainsKey("P1999_1_10"))
            {
                node = sectionNode.SelectSingleNode("AlbumThumbnailFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("AlbumThumbnailFolder");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_10"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_10"];
                }
            }
            if (value.ContainsKey("P1999_1_11"))
            {
                node = sectionNode.SelectSingleNode("AlbumPictureFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("AlbumPictureFolder");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_11"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_11"];
                }
            }
            if (value.ContainsKey("P1999_1_12"))
            {
                node = sectionNode.SelectSingleNode("PersonThumbnailFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonThumbnailFolder");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_12"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_12"];
                }
            }
            if (value.ContainsKey("P1999_1_13"))
            {
                node = sectionNode.SelectSingleNode("PersonPictureFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonPictureFolder");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_13"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_13"];
                }
            }
            // Width and height values are stored as given, with no check that they are numbers.
            if (value.ContainsKey("P1999_1_4"))
            {
                node = sectionNode.SelectSingleNode("AlbumThumbnailWidth");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("AlbumThumbnailWidth");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_4"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_4"];
                }
            }
            if (value.ContainsKey("P1999_1_5"))
            {
                node = sectionNode.SelectSingleNode("AlbumThumbnailHeight");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("AlbumThumbnailHeight");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_5"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_5"];
                }
            }
            if (value.ContainsKey("P1999_1_6"))
            {
                node = sectionNode.SelectSingleNode("PersonThumbnailWidth");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonThumbnailWidth");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_6"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_6"];
                }
            }
            if (value.ContainsKey("P1999_1_7"))
            {
                node = sectionNode.SelectSingleNode("PersonThumbnailHeight");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonThumbnailHeight");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_7"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_7"];
                }
            }
            if (value.ContainsKey("P1999_1_8"))
            {
                node = sectionNode.SelectSingleNode("AlbumDefaultThumbnail");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("AlbumDefaultThumbnail");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_8"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_8"];
                }
            }
            if (value.ContainsKey("P1999_1_9"))
            {
                node = sectionNode.SelectSingleNode("PersonDefaultThumbnail");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonDefaultThumbnail");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_9"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_9"];
                }
            }
            // The comment flags are likewise stored as raw text; any non-empty string is written
            // as the flag's value.
            if (value.ContainsKey("P1999_1_434"))
            {
                node = sectionNode.SelectSingleNode("EnableComment");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("EnableComment");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_434"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_434"];
                }
            }
            if (value.ContainsKey("P1999_1_435"))
            {
                node = sectionNode.SelectSingleNode("CheckComment");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("CheckComment");
                    sectionNode.AppendChild(node);
                }
                if (String.IsNullOrEmpty(value["P1999_1_435"]))
                {
                    sectionNode.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1999_1_435"];
                }
            }
        }

        /// <summary>
        /// Two-phase handler. With isLast false it only works out where the uploaded album default
        /// thumbnail should go and writes that path back through uploadFile. With isLast true it
        /// records whatever uploadFile holds in the AlbumDefaultThumbnail element and saves.
        /// </summary>
        public void UploadAlbumDefaultThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadAlbumDefaultThumbnail", Guid.Empty);
            }

            // Reads the current settings, including defaults, so the album thumbnail folder
            // (P1999_1_10) is known even when the file has never stored it.
            if (!isLast)
            {
                Dictionary<string, string> dictionary = GetBasicSettings();
                // TrimEnd removes all trailing slashes and one is added back, so the folder always
                // ends in exactly one; for example "a/b//" becomes "a/b/" and "a/b" also becomes
                // "a/b/".
                string thumbnailFolder = dictionary["P1999_1_10"].ToString().TrimEnd('/') + "/";
                // The target folder is created before a path inside it is handed back.
                Manager.MakeSureFolderExist(Manager.MapPath(thumbnailFolder));

                // Convert.ToBoolean gives false for a missing parameter and accepts "true" or
                // "false" in any case; other text such as "1" throws a FormatException.
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    // The system-chosen name keeps the uploaded extension as it is, so "photo.PNG"
                    // becomes the folder plus "default.PNG"; this branch does not check the
                    // extension.
                    uploadFile = thumbnailFolder + "default" + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Only the bare file name of the upload is kept, and it must have an allowed
                    // image extension or an exception is thrown.
                    uploadFile = thumbnailFolder + GetThumbnailFileName(uploadFile);
                }
            }
            else
            {
                // The path is written straight into the XML rather than through SetBasicSettings,
                // so an empty uploadFile is stored as an empty element instead of being removed.
                XmlNode sectionNode = XmlDoc.SelectSingleNode("//BasicSettings");
                if (sectionNode == null)
                {
                    sectionNode = XmlDoc.CreateElement("BasicSettings");
                    XmlDoc.DocumentElement.AppendChild(sectionNode);
                }

                XmlNode node = sectionNode.SelectSingleNode("AlbumDefaultThumbnail");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("AlbumDefaultThumbnail");
                    sectionNode.AppendChild(node);
                }
                node.InnerText = uploadFile;

                // Unlike SetBasicSettings, this phase saves at once, so the new default thumbnail
                // is on disk when the method returns.
                Save();
            }
        }

        /// <summary>
        /// Same two-phase flow as the album version, but it takes the person thumbnail folder
        /// (P1999_1_12) and records the result in PersonDefaultThumbnail.
        /// </summary>
        public void UploadPersonDefaultThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadPersonDefaultThumbnail", Guid.Empty);
            }

            if (!isLast)
            {
                Dictionary<string, string> dictionary = GetBasicSettings();
                // Normalised to exactly one trailing slash, the same way as the album folder.
                string thumbnailFolder = dictionary["P1999_1_12"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(thumbnailFolder));

                // Same rule as the album upload: a missing parameter means false, and text other
                // than true or false throws.
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = thumbnailFolder + "default" + Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = thumbnailFolder + GetThumbnailFileName(uploadFile);
                }
            }
            else
            {
                // Creates the section when missing, so this branch works even on a file that has
                // never had its basic settings saved.
                XmlNode sectionNode = XmlDoc.SelectSingleNode("//BasicSettings");
                if (sectionNode == null)
                {
                    sectionNode = XmlDoc.CreateElement("BasicSettings");
                    XmlDoc.DocumentElement.AppendChild(sectionNode);
                }

                XmlNode node = sectionNode.SelectSingleNode("PersonDefaultThumbnail");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonDefaultThumbnail");
                    sectionNode.AppendChild(node);
                }
                node.InnerText = uploadFile;

                Save();
            }
        }

        /// <summary>
        /// Removes any directory part and accepts only .jpg, .jpeg, .gif, .png or .bmp, compared
        /// case-insensitively. For example "C:\\x\\a.JPG" yields "a.JPG" with its case kept,
        /// "a.txt" throws, and "dir/" throws because its file name is empty.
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
        /// Rebuilds the same path the constructor used from InstanceID and Lang, so it overwrites
        /// the file that was loaded.
        /// </summary>
        public void Save()
        {
            string dataPath = Manager.MapPath(Manager.GetDataPath(InstanceID, Lang));
            // The folder is ensured again before writing, so a save still succeeds when the data
            // folder does not exist at that moment.
            Manager.MakeSureFolderExist(dataPath);
            string dataFile = dataPath + "instance.config";
            XmlDoc.Save(dataFile);
        }

        #endregion
    }
}
