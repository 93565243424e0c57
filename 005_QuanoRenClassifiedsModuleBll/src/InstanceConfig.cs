/*
 * Keeps per-instance, per-language settings in an XML file named instance.config under the
 * instance's data folder. The constructor loads that file into XmlDoc. ExecuteService copies known
 * form fields into a dictionary keyed by codes such as P2616_5_116. It passes that dictionary to
 * SetBasicSettings, which edits the BasicSettings element in memory, and then calls Save to write
 * the whole document back. GetBasicSettings reads the same element and fills each missing child
 * with a built-in default, so a setting cleared to empty is removed from the XML and reads back as
 * its default.
 */
namespace QuanoRen.ClassifiedsModule.Bll
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Web;

    public class InstanceConfig : XmlObjectBase, IInstanceConfig
    {
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database): base(instanceID, lang, checkRight)
        {
            // The data path for this instance and Lang is mapped to a physical folder and created
            // if absent. The file name is appended by plain concatenation, so the mapped folder
            // string must end with a separator for the file to land inside it.
            string folder = Manager.MapPath(Manager.GetDataPath(instanceID, Lang));
            Manager.MakeSureFolderExist(folder);

            string xmlFile = folder + "instance.config";
            // On first use, a document holding only an empty configuration root is written to disk
            // at once. Every later construction then finds a file, and SetBasicSettings has a
            // DocumentElement to append BasicSettings to.
            if (!File.Exists(xmlFile))
            {
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                Save();
            }
            else
            {
                // An existing file replaces the document wholesale, and a malformed file makes
                // XmlDocument.Load throw, so construction fails.
                XmlDoc.Load(xmlFile);
            }
        }

        /// <summary>
        /// Dispatches on the Operation query value. Only SetBasicSettings is handled, and it
        /// returns null; any other value, including a missing one, throws.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "SetBasicSettings")
            {
                // Only form fields that are present are copied, so an absent field leaves its
                // stored element untouched. A present but empty field reaches SetBasicSettings as
                // an empty string and removes the element. Example: posting only
                // InfoThumbnailWidth=120 yields one entry, P2616_5_116 = "120".
                Dictionary<string, string> value = new Dictionary<string, string>();

                string tmp = null;

                tmp = context.Request.Form["InfoThumbnailWidth"];
                if (tmp != null)
                {
                    value["P2616_5_116"] = tmp;
                }

                tmp = context.Request.Form["InfoThumbnailHeight"];
                if (tmp != null)
                {
                    value["P2616_5_117"] = tmp;
                }

                tmp = context.Request.Form["InfoThumbnailFolder"];
                if (tmp != null)
                {
                    value["P2616_5_119"] = tmp;
                }

                // InfoThumbnailFolder maps to P2616_5_119 and InfoPictureFolder to P2616_5_118.
                // This is the same pairing that GetBasicSettings and SetBasicSettings use, so the
                // keys must be kept in step across all three methods.
                tmp = context.Request.Form["InfoPictureFolder"];
                if (tmp != null)
                {
                    value["P2616_5_118"] = tmp;
                }

                tmp = context.Request.Form["EnableComment"];
                if (tmp != null)
                {
                    value["P2616_5_120"] = tmp;
                }

                tmp = context.Request.Form["CheckComment"];
                if (tmp != null)
                {
                    value["P2616_5_121"] = tmp;
                }




                // SetBasicSettings only edits the in-memory document, and Save is what persists
                // it, so the two calls must stay in this order.
                SetBasicSettings(value);
                Save();
            }
            else
            {
                // Unknown or missing operations throw instead of returning null, so a caller can
                // tell a rejected request from a successful SetBasicSettings.
                throw new Exception("lang_header_param");
            }


            return result;
        }

        /// <summary>
        /// Returns all six settings as strings under fixed keys, whether or not they are stored.
        /// The rights check runs only when CheckRight is set and is made against Guid.Empty rather
        /// than a record.
        /// </summary>
        public Dictionary<string, string> GetBasicSettings()
        {
            if (CheckRight)
            {
                ValidateRight("GetBasicSettings", Guid.Empty);
            }

            Dictionary<string, string> result = new Dictionary<string, string>();

            // The XPath //BasicSettings matches the first such element anywhere in the document.
            // SetBasicSettings uses the same lookup, so both methods work on one node.
            XmlNode basicSettingsNode = XmlDoc.SelectSingleNode("//BasicSettings");
            if (basicSettingsNode == null)
            {
                // With no BasicSettings element, every key gets its default: 100 by 90 for the
                // thumbnail size, EnableComment "true", CheckComment "false", and two folders
                // under the instance's data path. The folder defaults are built with a null
                // language argument, while the folder that holds instance.config uses Lang.
                result["P2616_5_116"] = "100";
                result["P2616_5_117"] = "90";
                result["P2616_5_119"] = Manager.GetDataPath(InstanceID, null) + "info/small/";
                result["P2616_5_118"] = Manager.GetDataPath(InstanceID, null) + "info/big/";
                result["P2616_5_120"] = "true";
                result["P2616_5_121"] = "false";
            }
            else
            {
                // Each child is looked up on its own, so a partly filled element mixes stored
                // values with defaults. Stored values are returned as raw InnerText with no
                // parsing, so a width saved as "abc" comes back as "abc".
                XmlNode tmp = null;

                tmp = basicSettingsNode.SelectSingleNode("InfoThumbnailWidth");
                if (tmp == null)
                {
                    result["P2616_5_116"] = "100";
                }
                else
                {
                    result["P2616_5_116"] = tmp.InnerText;
                }

                tmp = basicSettingsNode.SelectSingleNode("InfoThumbnailHeight");
                if (tmp == null)
                {
                    result["P2616_5_117"] = "90";
                }
                else
                {
                    result["P2616_5_117"] = tmp.InnerText;
                }

                tmp = basicSettingsNode.SelectSingleNode("InfoThumbnailFolder");
                if (tmp == null)
                {
                    result["P2616_5_119"] = Manager.GetDataPath(InstanceID, null) + "info/small/";
                }
                else
                {
                    result["P2616_5_119"] = tmp.InnerText;
                }

                tmp = basicSettingsNode.SelectSingleNode("InfoPictureFolder");
                if (tmp == null)
                {
                    result["P2616_5_118"] = Manager.GetDataPath(InstanceID, null) + "info/big/";
                }
                else
                {


                    result["P2616_5_118"] = tmp.InnerText;
                }


                tmp = basicSettingsNode.SelectSingleNode("EnableComment");
                if (tmp == null)
                {
                    result["P2616_5_120"] = "true";
                }
                else
                {
                    result["P2616_5_120"] = tmp.InnerText;
                }

                tmp = basicSettingsNode.SelectSingleNode("CheckComment");
                if (tmp == null)
                {
                    result["P2616_5_121"] = "false";
                }
                else
                {
                    result["P2616_5_121"] = tmp.InnerText;
                }
            }


            return result;
        }

        /// <summary>
        /// Writes only the keys present in value, and absent keys leave their elements alone. A
        /// null or empty value removes the element, so the next GetBasicSettings returns that
        /// setting's default. Keys other than the six known ones are ignored. Nothing is written to
        /// disk here; callers must call Save afterwards.
        /// </summary>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            if (CheckRight)
            {
                ValidateRight("SetBasicSettings", Guid.Empty);
            }

            XmlNode tmp = null;

            XmlNode basicSettingsNode = XmlDoc.SelectSingleNode("//BasicSettings");
            // The element is created under the document root when missing, which relies on the
            // constructor having ensured a root element exists.
            if (basicSettingsNode == null)
            {
                basicSettingsNode = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(basicSettingsNode);
            }

            if (value.ContainsKey("P2616_5_116"))
            {
                tmp = basicSettingsNode.SelectSingleNode("InfoThumbnailWidth");
                // The child is created first even when an empty value removes it at once. Clearing
                // a setting that was never stored therefore ends with no element, just as before.
                if (tmp == null)
                {
                    tmp = XmlDoc.CreateElement("InfoThumbnailWidth");
                    basicSettingsNode.AppendChild(tmp);
                }
                if (string.IsNullOrEmpty(value["P2616_5_116"]))
                {
                    basicSettingsNode.RemoveChild(tmp);
                }
                else
                {
                    tmp.InnerText = value["P2616_5_116"];
                }
            }
            if (value.ContainsKey("P2616_5_117"))
            {
                tmp = basicSettingsNode.SelectSingleNode("InfoThumbnailHeight");

                if (tmp == null)
                {
                    tmp = XmlDoc.CreateElement("InfoThumbnailHeight");
                    basicSettingsNode.AppendChild(tmp);
                }
                if (string.IsNullOrEmpty(value["P2616_5_117"]))
                {
                    basicSettingsNode.RemoveChild(tmp);
                }
                else
                {
                    tmp.InnerText = value["P2616_5_117"];
                }
            }
            if (value.ContainsKey("P2616_5_119"))
            {
                tmp = basicSettingsNode.SelectSingleNode("InfoThumbnailFolder");
                if (tmp == null)
                {
                    tmp = XmlDoc.CreateElement("InfoThumbnailFolder");
                    basicSettingsNode.AppendChild(tmp);
                }
                if (string.IsNullOrEmpty(value["P2616_5_119"]))
                {
                    basicSettingsNode.RemoveChild(tmp);
                }
                else
                {
                    tmp.InnerText = value["P2616_5_119"];
                }
            }
            if (value.ContainsKey("P2616_5_118"))
            {
                tmp = basicSettingsNode.SelectSingleNode("InfoPictureFolder");
                if (tmp == null)
                {
                    tmp = XmlDoc.CreateElement("InfoPictureFolder");
                    basicSettingsNode.AppendChild(tmp);
                }
                if (string.IsNullOrEmpty(value["P2616_5_118"]))
                {
                    basicSettingsNode.RemoveChild(tmp);
                }
                else
                {
                    tmp.InnerText = value["P2616_5_118"];
                }
            }

            if (value.ContainsKey("P2616_5_120"))
            {
                tmp = basicSettingsNode.SelectSingleNode("EnableComment");
                if (tmp == null)
                {
                    tmp = XmlDoc.CreateElement("EnableComment");
                    basicSettingsNode.AppendChild(tmp);
                }
                if (string.IsNullOrEmpty(value["P2616_5_120"]))
                {
                    basicSettingsNode.RemoveChild(tmp);
                }
                else
                {
                    tmp.InnerText = value["P2616_5_120"];
                }
            }
            if (value.ContainsKey("P2616_5_121"))
            {
                tmp = basicSettingsNode.SelectSingleNode("CheckComment");
                if (tmp == null)
                {
                    tmp = XmlDoc.CreateElement("CheckComment");
                    basicSettingsNode.AppendChild(tmp);
                }
                if (string.IsNullOrEmpty(value["P2616_5_121"]))
                {
                    basicSettingsNode.RemoveChild(tmp);
                }
                else
                {
                    tmp.InnerText = value["P2616_5_121"];
                }
            }
        }

        /// <summary>
        /// Recomputes and recreates the folder on every call, then overwrites instance.config with
        /// the whole in-memory document, including anything changed since the last save.
        /// </summary>
        public void Save()
        {
            string folder = Manager.MapPath(Manager.GetDataPath(InstanceID, Lang));
            Manager.MakeSureFolderExist(folder);
            XmlDoc.Save(folder + "instance.config");
        }
    }   
}
