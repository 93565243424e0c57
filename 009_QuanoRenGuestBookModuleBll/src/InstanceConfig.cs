/*
 * Keeps per-instance settings in an XML file named instance.config inside the data folder that
 * Manager computes from the instance id and language. The constructor loads that file into XmlDoc,
 * first creating and saving an empty configuration root if the file does not exist.
 * GetBasicSettings and SetBasicSettings read and edit the BasicSettings element in memory, and
 * Save writes XmlDoc back to the same path. ExecuteService handles the single SetBasicSettings
 * operation by applying the form values and then saving.
 */
using System;
using System.Xml;
using System.IO;
using System.Web;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using QuanoRen;
using QuanoRen.GuestBookModule;
using QuanoRen.GuestBookModule.Dal;
using QuanoRen.GuestBookModule.Interface;

namespace QuanoRen.GuestBookModule.Bll
{
    /// <summary>
    /// 实现应用程序级配置的接口
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Reflection required")]
    public class InstanceConfig : XmlObjectBase, IInstanceConfig 
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID"></param>
        /// <param name="lang"></param>
        /// <param name="checkRight"></param>
        /// <param name="database"></param>
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            // The file name is joined by plain concatenation, so the directory string must already
            // end with a separator.
            string dataDirectory = Manager.MapPath(Manager.GetDataPath
                (instanceID, Lang));
            Manager.MakeSureFolderExist(dataDirectory);
            string filename = dataDirectory + "instance.config";
            // A missing file gets an empty configuration root that is saved at once, so the file
            // exists for later loads; an existing file is loaded as is.
            if (!File.Exists(filename))
            {
                XmlDoc.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8"" ?><configuration></configuration>");
                this.Save();
            }
            else
            {
                XmlDoc.Load(filename);
            }
        }

        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "SetBasicSettings")
            {
                Dictionary<string, string> value = new Dictionary<string, string>();
                string param = null;
                param = context.Request.Form["IsNeedToCheck"];
                if (param != null)
                    value["P2401_4_30"]= param;
                param = context.Request.Form["EnableHtmlEditor"];
                if (param != null)
                    value["P2401_4_31"]= param;
                // SetBasicSettings only changes XmlDoc in memory, so Save must follow for the
                // change to reach the file.
                this.SetBasicSettings(value);
                this.Save();
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return returnValue;
        }

        /// <summary>
        /// 获取基本选项
        /// </summary>
        /// <returns>基本选项</returns>
        public Dictionary<string, string> GetBasicSettings()
        {
            if (CheckRight)
                ValidateRight("GetBasicSettings", Guid.Empty);
            Dictionary<string, string> returnValue = new Dictionary<string, string>();
            // Both values are returned as stored text, not parsed. A missing BasicSettings element
            // or child yields "false", so an untouched file gives "false" for both keys.
            XmlNode xmlNode = XmlDoc.SelectSingleNode("//BasicSettings");
            if (xmlNode == null)
            {
                returnValue["P2401_4_30"] = "false";
                returnValue["P2401_4_31"] = "false";
            }
            else
            {
                XmlNode xmlNode2 = null;
                xmlNode2 = xmlNode.SelectSingleNode("IsNeedToCheck");
                if (xmlNode2 == null)
                {
                    returnValue["P2401_4_30"] = "false";
                }
                else
                {
                    returnValue["P2401_4_30"] = xmlNode2.InnerText;
                }
                xmlNode2 = xmlNode.SelectSingleNode("EnableHtmlEditor");
                if (xmlNode2 == null)
                {
                    returnValue["P2401_4_31"] = "false";
                }
                else
                {
                    returnValue["P2401_4_31"] = xmlNode2.InnerText;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// 设置基本选项
        /// </summary>
        /// <param name="value">基本选项</param>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            if (CheckRight)
                ValidateRight("SetBasicSettings", Guid.Empty);
            XmlNode xmlNode;
            // "//BasicSettings" matches the first such element anywhere in the document; if none
            // exists, one is appended under the root element.
            XmlNode basicSettingsNode = XmlDoc.SelectSingleNode("//BasicSettings");
            if (basicSettingsNode == null)
            {
                basicSettingsNode = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(basicSettingsNode);
            }
            // Only keys present in value are touched. For each, the child element is found or
            // created; an empty or null value then removes it again, so GetBasicSettings reports
            // "false", while other text replaces its content.
            if (value.ContainsKey("P2401_4_30"))
            {
                xmlNode = basicSettingsNode.SelectSingleNode("IsNeedToCheck");
                if (xmlNode == null)
                {
                    xmlNode = XmlDoc.CreateElement("IsNeedToCheck");
                    basicSettingsNode.AppendChild(xmlNode);
                }
                if (string.IsNullOrEmpty(value["P2401_4_30"]))
                {
                    basicSettingsNode.RemoveChild(xmlNode);
                }
                else
                {
                    xmlNode.InnerText = value["P2401_4_30"];
                }
            }
            // The same rule applies to the second key; for example, a value of "true" sets the
            // element text to "true".
            if (value.ContainsKey("P2401_4_31"))
            {
                xmlNode = basicSettingsNode.SelectSingleNode("EnableHtmlEditor");
                if (xmlNode == null)
                {
                    xmlNode = XmlDoc.CreateElement("EnableHtmlEditor");
                    basicSettingsNode.AppendChild(xmlNode);
                }
                if (string.IsNullOrEmpty(value["P2401_4_31"]))
                {
                    basicSettingsNode.RemoveChild(xmlNode);
                }
                else
                {
                    xmlNode.InnerText = value["P2401_4_31"];
                }
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            // The path is recomputed from InstanceID and Lang on every save, and the folder is
            // created if needed; the file is then overwritten with the whole document.
            string dataDirectory = Manager.MapPath(Manager.GetDataPath
                (InstanceID, Lang));
            Manager.MakeSureFolderExist(dataDirectory);
            string path = dataDirectory + "instance.config";
            XmlDoc.Save(path);
        }
    }
}
