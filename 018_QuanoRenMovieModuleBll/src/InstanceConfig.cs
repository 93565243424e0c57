/*
 * Keeps one XML settings document per instance and language, stored as instance.config under the
 * folder that Manager.GetDataPath(instanceID, Lang) returns, mapped through Manager.MapPath. The
 * constructor loads that file, or creates and saves an empty configuration root the first time.
 * Settings travel as a dictionary keyed by P1998_1_* codes. GetBasicSettings turns the
 * BasicSettings element into that dictionary and fills defaults for anything missing.
 * SetBasicSettings writes a dictionary back into the element, and Save writes the document to
 * disk. The two thumbnail uploads run twice through NortefenUpload: the first call picks the
 * target path, and the last call records that path and saves.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.IO;

namespace QuanoRen.MovieModule.Bll
{
    /// <summary>
    /// Holds the XML document inherited from XmlObjectBase and translates between its BasicSettings
    /// child elements and P1998_1_* dictionary keys. Each key maps to one fixed element name, for
    /// example P1998_1_2 to PlayFolder and P1998_1_10 to MovieThumbnailFolder.
    /// </summary>
    public class InstanceConfig : XmlObjectBase, IInstanceConfig
    {
        /// <summary>
        /// The base constructor runs first, so InstanceID, Lang and XmlDoc are ready before the
        /// file path is built from them. The folder is created if needed, so the later Save and
        /// Load calls have a directory to work in.
        /// </summary>
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            string path = Manager.MapPath(Manager.GetDataPath(instanceID, Lang));
            Manager.MakeSureFolderExist(path);
            // The file name is appended directly, so the mapped folder is expected to end with a
            // separator; Save builds the same path in the same way.
            string filename = path + "instance.config";
            // On the first run for an instance and language, the document starts as a bare
            // configuration root and is saved at once, so later loads always find a file.
            if (!File.Exists(filename))
            {
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                Save();
            }
            else
            {
                // An existing file is loaded as it is, and no check is made for a BasicSettings
                // element; the getters and setters create or default it on demand.
                XmlDoc.Load(filename);
            }
        }

        /// <summary>
        /// Handles the request that the query string's Operation names; SetBasicSettings is the
        /// only operation handled, and any other value throws. It always returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnObject = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "SetBasicSettings")
            {
                // Only form fields present in the request are copied into the dictionary. A field
                // that is absent leaves its stored element untouched, while a field sent empty
                // removes the element in SetBasicSettings, so the default applies again on the
                // next read.
                Dictionary<string, string> values = new Dictionary<string, string>();
                string valueStr = null;
                valueStr = context.Request.Form["FirstLetter"];
                if (valueStr != null)
                    values["P1998_1_1"] = valueStr;
                valueStr = context.Request.Form["PlayFolder"];
                if (valueStr != null)
                    values["P1998_1_2"] = valueStr;
                valueStr = context.Request.Form["DownloadFolder"];
                if (valueStr != null)
                    values["P1998_1_3"] = valueStr;
                valueStr = context.Request.Form["MovieThumbnailFolder"];
                if (valueStr != null)
                    values["P1998_1_10"] = valueStr;
                valueStr = context.Request.Form["MoviePictureFolder"];
                if (valueStr != null)
                    values["P1998_1_11"] = valueStr;
                valueStr = context.Request.Form["PersonThumbnailFolder"];
                if (valueStr != null)
                    values["P1998_1_12"] = valueStr;
                valueStr = context.Request.Form["PersonPictureFolder"];
                if (valueStr != null)
                    values["P1998_1_13"] = valueStr;
                valueStr = context.Request.Form["MovieThumbnailWidth"];
                if (valueStr != null)
                    values["P1998_1_4"] = valueStr;
                valueStr = context.Request.Form["MovieThumbnailHeight"];
                if (valueStr != null)
                    values["P1998_1_5"] = valueStr;
                valueStr = context.Request.Form["PersonThumbnailWidth"];
                if (valueStr != null)
                    values["P1998_1_6"] = valueStr;
                valueStr = context.Request.Form["PersonThumbnailHeight"];
                if (valueStr != null)
                    values["P1998_1_7"] = valueStr;
                valueStr = context.Request.Form["MovieDefaultThumbnail"];
                if (valueStr != null)
                    values["P1998_1_8"] = valueStr;
                valueStr = context.Request.Form["PersonDefaultThumbnail"];
                if (valueStr != null)
                    values["P1998_1_9"] = valueStr;
                valueStr = context.Request.Form["EnableComment"];
                if (valueStr != null)
                    values["P1998_1_296"] = valueStr;
                valueStr = context.Request.Form["CheckComment"];
                if (valueStr != null)
                    values["P1998_1_297"] = valueStr;
                // SetBasicSettings changes only the in-memory document; Save must follow, or the
                // change is lost when this object is dropped.
                SetBasicSettings(values);
                Save();
            }
            else
                throw new Exception("lang_header_param");

            return returnObject;
        }

        /// <summary>
        /// The upload handler calls this, presumably once per phase: isLast false to choose where
        /// the file goes, and isLast true once the file is stored. The query string's Operation
        /// picks which default thumbnail is being uploaded.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadMovieDefaultThumbnail")
            {
                UploadMovieDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else if (operation == "UploadPersonDefaultThumbnail")
            {
                UploadPersonDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
                throw new Exception("lang_header_param");
        }
        /// <summary>
        /// Builds a fresh dictionary with all fifteen P1998_1_* keys, so callers can index any of
        /// them without a ContainsKey check. Each value is the matching element's text, or a
        /// default when the element is missing.
        /// </summary>
        public Dictionary<string, string> GetBasicSettings()
        {
            if (CheckRight)
            {
                // Guid.Empty is passed because these settings belong to the instance as a whole,
                // not to one record.
                ValidateRight("GetBasicSettings", Guid.Empty);
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            // The descendant search finds a BasicSettings element at any depth, while
            // SetBasicSettings and the uploads add it directly under the root.
            System.Xml.XmlNode settings = XmlDoc.SelectSingleNode("//BasicSettings");
            // With no BasicSettings element at all, every key gets its default. The folders sit
            // under Manager.GetDataPath(InstanceID, null), so they do not depend on Lang.
            // Thumbnails default to 100 by 90, comments default to enabled and unchecked, and the
            // text values default to empty.
            if (settings == null)
            {
                values["P1998_1_1"] = string.Empty;
                values["P1998_1_2"] = Manager.GetDataPath(InstanceID, null) + "play/";
                values["P1998_1_3"] = Manager.GetDataPath(InstanceID, null) + "download/";
                values["P1998_1_10"] = Manager.GetDataPath(InstanceID, null) + "movie/small/";
                values["P1998_1_11"] = Manager.GetDataPath(InstanceID, null) + "movie/big/";
                values["P1998_1_12"] = Manager.GetDataPath(InstanceID, null) + "person/small/";
                values["P1998_1_13"] = Manager.GetDataPath(InstanceID, null) + "person/big/";
                values["P1998_1_4"] = "100";
                values["P1998_1_5"] = "90";
                values["P1998_1_6"] = "100";
                values["P1998_1_7"] = "90";
                values["P1998_1_8"] = string.Empty;
                values["P1998_1_9"] = string.Empty;
                values["P1998_1_296"] = "true";
                values["P1998_1_297"] = "false";
            }
            else
            {
                // Each element is read on its own, so a partly filled element mixes stored and
                // default values. For example, a document holding only PlayFolder returns that
                // text for P1998_1_2 and the data path plus "download/" for P1998_1_3.
                XmlNode node = null;
                node = settings.SelectSingleNode("FirstLetter");
                if (node == null)
                {
                    values["P1998_1_1"] = string.Empty;
                }
                else
                    values["P1998_1_1"] = node.InnerText;
                node = settings.SelectSingleNode("PlayFolder");
                if (node == null)
                {
                    values["P1998_1_2"] = Manager.GetDataPath(InstanceID, null) + "play/";
                }
                else
                    values["P1998_1_2"] = node.InnerText;
                node = settings.SelectSingleNode("DownloadFolder");
                if (node == null)
                {
                    values["P1998_1_3"] = Manager.GetDataPath(InstanceID, null) + "download/";
                }
                else
                    values["P1998_1_3"] = node.InnerText;
                node = settings.SelectSingleNode("MovieThumbnailFolder");
                if (node == null)
                {
                    values["P1998_1_10"] = Manager.GetDataPath(InstanceID, null) + "movie/small/";
                }
                else
                    values["P1998_1_10"] = node.InnerText;
                node = settings.SelectSingleNode("MoviePictureFolder");
                if (node == null)
                {
                    values["P1998_1_11"] = Manager.GetDataPath(InstanceID, null) + "movie/big/";
                }
                else
                    values["P1998_1_11"] = node.InnerText;
                node = settings.SelectSingleNode("PersonThumbnailFolder");
                if (node == null)
                {
                    values["P1998_1_12"] = Manager.GetDataPath(InstanceID, null) + "person/small/";
                }
                else
                    values["P1998_1_12"] = node.InnerText;
                node = settings.SelectSingleNode("PersonPictureFolder");
                if (node == null)
                {
                    values["P1998_1_13"] = Manager.GetDataPath(InstanceID, null) + "person/big/";
                }
                else
                    values["P1998_1_13"] = node.InnerText;
                // Sizes and flags come back as stored strings and are not parsed here; any text
                // saved through SetBasicSettings is returned unchanged.
                node = settings.SelectSingleNode("MovieThumbnailWidth");
                if (node == null)
                {
                    values["P1998_1_4"] = "100";
                }
                else
                    values["P1998_1_4"] = node.InnerText;
                node = settings.SelectSingleNode("MovieThumbnailHeight");
                if (node == null)
                {
                    values["P1998_1_5"] = "90";
                }
                else
                    values["P1998_1_5"] = node.InnerText;
                node = settings.SelectSingleNode("PersonThumbnailWidth");
                if (node == null)
                {
                    values["P1998_1_6"] = "100";
                }
                else
                    values["P1998_1_6"] = node.InnerText;
                node = settings.SelectSingleNode("PersonThumbnailHeight");
                if (node == null)
                {
                    values["P1998_1_7"] = "90";
                }
                else
                    values["P1998_1_7"] = node.InnerText;
                node = settings.SelectSingleNode("MovieDefaultThumbnail");
                if (node == null)
                {
                    values["P1998_1_8"] = string.Empty;
                }
                else
                    values["P1998_1_8"] = node.InnerText;
                node = settings.SelectSingleNode("PersonDefaultThumbnail");
                if (node == null)
                {
                    values["P1998_1_9"] = string.Empty;
                }
                else
                    values["P1998_1_9"] = node.InnerText;
                node = settings.SelectSingleNode("EnableComment");
                if (node == null)
                {
                    values["P1998_1_296"] = "true";
                }
                else
                    values["P1998_1_296"] = node.InnerText;
                node = settings.SelectSingleNode("CheckComment");
                if (node == null)
                {
                    values["P1998_1_297"] = "false";
                }
                else
                    values["P1998_1_297"] = node.InnerText;
            }

            return values;
        }

        /// <summary>
        /// Applies only the keys present in value, each to its fixed element under BasicSettings.
        /// Keys the method does not know are ignored, and the document is not saved here.
        /// </summary>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            if (CheckRight)
            {
                ValidateRight("SetBasicSettings", Guid.Empty);
            }
            XmlNode node = null;
            // BasicSettings is created under the root element on first write, so that later
            // lookups of its child elements have a parent.
            XmlNode settings = XmlDoc.SelectSingleNode("//BasicSettings");
            if (settings == null)
            {
                settings = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(settings);
            }
            // Each key follows the same steps: find or create its element, then remove it if the
            // new value is null or empty, or set its text otherwise. Removing the element, rather
            // than storing an empty string, makes GetBasicSettings return the default again. For
            // example, an empty P1998_1_2 drops PlayFolder, and the next read gives the data path
            // plus "play/".
            if (value.ContainsKey("P1998_1_1"))
            {
                node = settings.SelectSingleNode("FirstLetter");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("FirstLetter");
                    settings.AppendChild(node);
                }
                // The element may have just been created only to be removed; the outcome is the
                // same either way, since no element remains.
                if (string.IsNullOrEmpty(value["P1998_1_1"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_1"];
                }
            }
            if (value.ContainsKey("P1998_1_2"))
            {
                node = settings.SelectSingleNode("PlayFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PlayFolder");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_2"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_2"];
                }
            }
            if (value.ContainsKey("P1998_1_3"))
            {
                node = settings.SelectSingleNode("DownloadFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("DownloadFolder");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_3"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_3"];
                }
            }
            if (value.ContainsKey("P1998_1_10"))
            {
                node = settings.SelectSingleNode("MovieThumbnailFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("MovieThumbnailFolder");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_10"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_10"];
                }
            }
            if (value.ContainsKey("P1998_1_11"))
            {
                node = settings.SelectSingleNode("MoviePictureFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("MoviePictureFolder");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_11"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_11"];
                }
            }
            if (value.ContainsKey("P1998_1_12"))
            {
                node = settings.SelectSingleNode("PersonThumbnailFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonThumbnailFolder");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_12"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_12"];
                }
            }
            if (value.ContainsKey("P1998_1_13"))
            {
                node = settings.SelectSingleNode("PersonPictureFolder");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonPictureFolder");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_13"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_13"];
                }
            }
            if (value.ContainsKey("P1998_1_4"))
            {
                node = settings.SelectSingleNode("MovieThumbnailWidth");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("MovieThumbnailWidth");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_4"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_4"];
                }
            }
            if (value.ContainsKey("P1998_1_5"))
            {
                node = settings.SelectSingleNode("MovieThumbnailHeight");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("MovieThumbnailHeight");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_5"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_5"];
                }
            }
            if (value.ContainsKey("P1998_1_6"))
            {
                node = settings.SelectSingleNode("PersonThumbnailWidth");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonThumbnailWidth");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_6"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_6"];
                }
            }
            if (value.ContainsKey("P1998_1_7"))
            {
                node = settings.SelectSingleNode("PersonThumbnailHeight");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonThumbnailHeight");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_7"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_7"];
                }
            }
            if (value.ContainsKey("P1998_1_8"))
            {
                node = settings.SelectSingleNode("MovieDefaultThumbnail");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("MovieDefaultThumbnail");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_8"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_8"];
                }
            }
            if (value.ContainsKey("P1998_1_9"))
            {
                node = settings.SelectSingleNode("PersonDefaultThumbnail");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonDefaultThumbnail");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_9"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_9"];
                }
            }
            if (value.ContainsKey("P1998_1_296"))
            {
                node = settings.SelectSingleNode("EnableComment");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("EnableComment");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_296"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_296"];
                }
            }
            if (value.ContainsKey("P1998_1_297"))
            {
                node = settings.SelectSingleNode("CheckComment");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("CheckComment");
                    settings.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value["P1998_1_297"]))
                {
                    settings.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value["P1998_1_297"];
                }
            }
        }

        /// <summary>
        /// First phase: rewrites uploadFile into the final path inside the movie thumbnail folder
        /// (P1998_1_10). Last phase: stores that path as MovieDefaultThumbnail and saves the
        /// document. The caller must pass the path from the first phase back in on the last call.
        /// </summary>
        public void UploadMovieDefaultThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadMovieDefaultThumbnail", Guid.Empty);
            }
            if (!isLast)
            {
                // With CheckRight set, this read runs its own GetBasicSettings right check on top
                // of the one above.
                Dictionary<string, string> values = GetBasicSettings();
                // Ensures exactly one trailing slash: both "pics" and "pics/" become "pics/".
                string folder = values["P1998_1_10"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(folder));

                // Convert.ToBoolean treats a missing value as false and accepts only "true" or
                // "false" in any case; other text throws a FormatException.
                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    // A file name chosen by the system keeps only the uploaded extension:
                    // "C:\in\a.PNG" becomes the folder plus "default.PNG", so each new upload with
                    // the same extension replaces the last one.
                    uploadFile = folder + "default" + System.IO.Path.GetExtension(uploadFile);
                }
                else
                {
                    // Otherwise the uploaded file name is kept, after GetThumbnailFileName has
                    // checked its extension against the allowed image types.
                    uploadFile = folder + GetThumbnailFileName(uploadFile);
                }
            }
            else
            {
                // The last phase writes the element directly instead of calling SetBasicSettings,
                // so no empty-value removal applies and uploadFile is stored as it is.
                XmlNode settings = XmlDoc.SelectSingleNode("//BasicSettings");
                if (settings == null)
                {
                    settings = XmlDoc.CreateElement("BasicSettings");
                    XmlDoc.DocumentElement.AppendChild(settings);
                }
                XmlNode node = settings.SelectSingleNode("MovieDefaultThumbnail");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("MovieDefaultThumbnail");
                    settings.AppendChild(node);
                }
                node.InnerText = uploadFile;
                // Saving here makes the upload take effect without a separate call to
                // SetBasicSettings.
                Save();
            }
        }

        /// <summary>
        /// Same two-phase flow as the movie upload, but the file goes into the person thumbnail
        /// folder (P1998_1_12) and is recorded as PersonDefaultThumbnail.
        /// </summary>
        public void UploadPersonDefaultThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadPersonDefaultThumbnail", Guid.Empty);
            }
            if (!isLast)
            {
                Dictionary<string, string> values = GetBasicSettings();
                // Both "faces" and "faces/" become "faces/" before the folder is created and the
                // file name is appended.
                string folder = values["P1998_1_12"].ToString().TrimEnd('/') + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(folder));

                if (Convert.ToBoolean(HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = folder + "default" + System.IO.Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = folder + GetThumbnailFileName(uploadFile);
                }
            }
            else
            {
                XmlNode settings = XmlDoc.SelectSingleNode("//BasicSettings");
                if (settings == null)
                {
                    settings = XmlDoc.CreateElement("BasicSettings");
                    XmlDoc.DocumentElement.AppendChild(settings);
                }
                XmlNode node = settings.SelectSingleNode("PersonDefaultThumbnail");
                if (node == null)
                {
                    node = XmlDoc.CreateElement("PersonDefaultThumbnail");
                    settings.AppendChild(node);
                }
                node.InnerText = uploadFile;
                Save();
            }
        }


        /// <summary>
        /// Reduces a client path to its bare file name and throws unless the extension is jpg,
        /// jpeg, gif, png or bmp, compared without regard to case.
        /// </summary>
        private static string GetThumbnailFileName(string name)
        {
            // Backslashes become slashes, so Windows client paths split too. With no slash,
            // LastIndexOf gives -1 and the whole string is kept: "C:\img\Poster.JPG" gives
            // "Poster.JPG", and "Poster.JPG" stays as it is.
            string fileName = Path.GetFileName(name.Replace('\\', '/').Substring(name.Replace('\\', '/').LastIndexOf('/') + 1));
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            // An empty name, or a name such as "notes.txt", throws; "Poster.JPG" passes because
            // its extension is lowercased to ".jpg" first.
            if (string.IsNullOrEmpty(fileName) || (ext != ".jpg" && ext != ".jpeg" && ext != ".gif" && ext != ".png" && ext != ".bmp"))
                throw new Exception("lang_header_param");
            return fileName;
        }

        /// <summary>
        /// Writes the whole in-memory document over instance.config in the same folder the
        /// constructor used. The folder is created again in case it was removed after construction.
        /// </summary>
        public void Save()
        {
            string path = Manager.MapPath(Manager.GetDataPath(InstanceID, Lang));
            Manager.MakeSureFolderExist(path);
            XmlDoc.Save(path + "instance.config");
        }
    }
}
