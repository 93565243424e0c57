/*
 * Keeps per-instance, per-language article settings in an instance.config XML file in the
 * instance's data folder. The constructor loads that file; when the file is missing, it creates a
 * document with an empty configuration root and saves it. GetBasicSettings reads the BasicSettings
 * element and fills in defaults for missing values. SetBasicSettings edits the document only in
 * memory, so Save must follow to persist the change, as ExecuteService does.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using QuanoRen;

namespace QuanoRen.ArticleModule.Bll
{
    public class InstanceConfig : XmlObjectBase, IInstanceConfig
    {
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            // The folder is created first, so that the Save call for a missing file can write.
            string folder = Manager.MapPath(Manager.GetDataPath(instanceID, Lang));
            Manager.MakeSureFolderExist(folder);

            string file = folder + "instance.config";

            // A missing file is created at once, so later reads and Save calls find a document
            // with a configuration root element.
            if (!System.IO.File.Exists(file))
            {
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                Save();
            }
            else
            {
                XmlDoc.Load(file);
            }
        }

        #region 服务调用
        /// <summary>
        /// Only SetBasicSettings is served. Only posted fields are copied, so unsent settings keep
        /// their stored values, while an empty posted value removes that setting.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object ret = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "SetBasicSettings")
            {
                Dictionary<string, string> value = new Dictionary<string, string>();

                string field = null;
                field = context.Request.Form["ArticleThumbnailFolder"];
                if (field != null)
                {
                    value["P2194_7_114"] = field;
                }
                field = context.Request.Form["FileFolder"];
                if (field != null)
                {
                    value["P2194_7_115"] = field;
                }
                field = context.Request.Form["EnableComment"];
                if (field != null)
                {
                    value["P2194_7_110"] = field;
                }
                field = context.Request.Form["CheckComment"];
                if (field != null)
                {
                    value["P2194_7_113"] = field;
                }

                SetBasicSettings(value);
                // Save is needed here because SetBasicSettings changes only the in-memory
                // document.
                Save();
            }
            else
            {
                // Any other Operation, including a missing one, throws with the text key
                // lang_header_param.
                throw new Exception("lang_header_param");
            }

            return ret;
        }
        #endregion

        #region 公共方法
        /// <summary>
        /// Always returns all four settings, each holding either the stored element text or a
        /// default. Folder defaults use the data path with a null language, and the two comment
        /// flags default to "true" and "false".
        /// </summary>
        public Dictionary<string, string> GetBasicSettings()
        {
            if (CheckRight)
            {
                ValidateRight("GetBasicSettings", Guid.Empty);
            }

            Dictionary<string, string> ret = new Dictionary<string, string>();

            // The XPath takes the first BasicSettings element at any depth.
            XmlNode node = XmlDoc.SelectSingleNode("//BasicSettings");
            if (node == null)
            {
                ret["P2194_7_114"] = Manager.GetDataPath(InstanceID, null) + "article_thumbnail/";
                ret["P2194_7_115"] = Manager.GetDataPath(InstanceID, null) + "file/";
                ret["P2194_7_110"] = "true";
                ret["P2194_7_113"] = "false";
            }
            else
            {
                XmlNode subnode = null;

                subnode = node.SelectSingleNode("ArticleThumbnailFolder");
                if (subnode == null)
                {
                    ret["P2194_7_114"] = Manager.GetDataPath(InstanceID, null) + "article_thumbnail/";
                }
                else
                {
                    ret["P2194_7_114"] = subnode.InnerText;
                }

                subnode = node.SelectSingleNode("FileFolder");
                if (subnode == null)
                {
                    ret["P2194_7_115"] = Manager.GetDataPath(InstanceID, null) + "file/";
                }
                else
                {
                    ret["P2194_7_115"] = subnode.InnerText;
                }

                subnode = node.SelectSingleNode("EnableComment");
                if (subnode == null)
                {
                    ret["P2194_7_110"] = "true";
                }
                else
                {
                    ret["P2194_7_110"] = subnode.InnerText;
                }

                subnode = node.SelectSingleNode("CheckComment");
                if (subnode == null)
                {
                    ret["P2194_7_113"] = "false";
                }
                else
                {
                    ret["P2194_7_113"] = subnode.InnerText;
                }
            }

            return ret;
        }

        /// <summary>
        /// For each key present, the child element is created if needed, and an empty value then
        /// removes it, so a later GetBasicSettings returns the default. Example: EnableComment set
        /// to "" drops the element, which then reads back as "true".
        /// </summary>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            if (CheckRight)
            {
                ValidateRight("SetBasicSettings", Guid.Empty);
            }

            XmlNode subnode = null;
            XmlNode node = XmlDoc.SelectSingleNode("//BasicSettings");
            if (node == null)
            {
                // A missing BasicSettings element is created under the root element.
                node = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(node);
            }

            if (value.ContainsKey("P2194_7_114"))
            {
                subnode = node.SelectSingleNode("ArticleThumbnailFolder");
                if (subnode == null)
                {
                    subnode = XmlDoc.CreateElement("ArticleThumbnailFolder");
                    node.AppendChild(subnode);
                }

                if (string.IsNullOrEmpty(value["P2194_7_114"]))
                {
                    node.RemoveChild(subnode);
                }
                else
                {
                    subnode.InnerText = value["P2194_7_114"];
                }
            }

            if (value.ContainsKey("P2194_7_115"))
            {
                subnode = node.SelectSingleNode("FileFolder");
                if (subnode == null)
                {
                    subnode = XmlDoc.CreateElement("FileFolder");
                    node.AppendChild(subnode);
                }

                if (string.IsNullOrEmpty(value["P2194_7_115"]))
                {
                    node.RemoveChild(subnode);
                }
                else
                {
                    subnode.InnerText = value["P2194_7_115"];
                }
            }

            if (value.ContainsKey("P2194_7_110"))
            {
                subnode = node.SelectSingleNode("EnableComment");
                if (subnode == null)
                {
                    subnode = XmlDoc.CreateElement("EnableComment");
                    node.AppendChild(subnode);
                }

                if (string.IsNullOrEmpty(value["P2194_7_110"]))
                {
                    node.RemoveChild(subnode);
                }
                else
                {
                    subnode.InnerText = value["P2194_7_110"];
                }
            }

            if (value.ContainsKey("P2194_7_113"))
            {
                subnode = node.SelectSingleNode("CheckComment");
                if (subnode == null)
                {
                    subnode = XmlDoc.CreateElement("CheckComment");
                    node.AppendChild(subnode);
                }

                if (string.IsNullOrEmpty(value["P2194_7_113"]))
                {
                    node.RemoveChild(subnode);
                }
                else
                {
                    subnode.InnerText = value["P2194_7_113"];
                }
            }
        }

        /// <summary>
        /// Writes to the same instance.config path the constructor reads, creating the folder first
        /// if it no longer exists.
        /// </summary>
        public void Save()
        {
            string folder = Manager.MapPath(Manager.GetDataPath(InstanceID, Lang));
            Manager.MakeSureFolderExist(folder);

            XmlDoc.Save(folder + "instance.config");
        }
        #endregion
    }
}
