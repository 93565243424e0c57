/*
 * Keeps one instance's settings in an XML file named instance.config, with a BasicSettings group
 * and a HostServerSettings group under the configuration root. ExecuteService and NortefenUpload
 * read the Operation query value and pass posted form fields or an upload to the matching setter,
 * which rewrites elements of the shared XmlDoc. The getters fill in a fixed default for any
 * missing element. Basic settings reach disk only through Save. SetHostServerSettings reloads the
 * file, edits it, sends all host values to each listed server over HTTP and then writes the file
 * itself. Passwords are stored through Encrypt and read back through Decrypt, and _oldPassword
 * carries the host password from before a change into the token that EncryptPassword builds.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using QuanoRen;
using QuanoRen.MemberModule;
using QuanoRen.SystemModule;

namespace QuanoRen.HostModule.Bll
{
    /// <summary>
    /// 基本设置类
    /// </summary>
    public class InstanceConfig : XmlObjectBase, IInstanceConfig
    {
        /// <summary>
        /// Holds the decrypted host password as it was before the current SetHostServerSettings
        /// call changed it, so that EncryptPassword signs the sync requests with the old password.
        /// Null means no change is pending, and EncryptPassword then falls back to the Password
        /// element in XmlDoc. string.Empty means no password element existed before the change.
        /// </summary>
        private string _oldPassword;

        /// <summary>
        /// Ties the object to the data folder that instanceID and the current language select, and
        /// loads that folder's instance.config into XmlDoc. A missing file is created at once with
        /// an empty configuration root, so later lookups always have a DocumentElement to append
        /// groups to.
        /// </summary>
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight)
        {
            // 获得要访问的配置文件的位置
            string folder = Manager.MapPath(Manager.GetDataPath(instanceID, Lang));
            // The folder must exist before the first Save can write into it.
            Manager.MakeSureFolderExist(folder);
            string filename = folder + "instance.config";

            if (!File.Exists(filename))
            {
                // Seeds a document whose only element is the configuration root; every setter
                // appends its group element to this root.
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
                // Writes the empty document right away, so the next construction for the same
                // folder takes the Load branch.
                this.Save();
            }
            else
            {
                // An existing file is loaded as it is and no element is checked here; the getters
                // supply defaults for anything missing.
                XmlDoc.Load(filename);
            }
        }

        /// <summary>
        /// 服务调用
        /// </summary>
        /// <param name="context">Http上下文</param>
        /// <returns>即将返回结果</returns>
        public override object ExecuteService(HttpContext context)
        {
            // 即将返回的结果
            object result = null;

            // 操作
            string operation = context.Request.QueryString["Operation"];

            // 获得基本设置
            if (operation == "SetBasicSettings")
            {
                // Only posted form fields become keys, so SetBasicSettings leaves every other
                // stored element untouched. A field posted with an empty value becomes an empty
                // entry, which removes its element, and GetBasicSettings then reports the default
                // again.
                Dictionary<string, string> value = new Dictionary<string, string>();

                // 分析要重新设置的属性
                string o = null;

                // Each form field name maps to a fixed P1900_1_ key, and the setter maps the key
                // back to an element name. For example, posting TaxRate=0.17 alone yields the
                // one-entry dictionary {P1900_1_6: 0.17}, and only the TaxRate element changes.
                o = context.Request.Form["ProductThumbnailWidth"];
                if (o != null)
                {
                    value["P1900_1_1"] = o;
                }
                o = context.Request.Form["ProductThumbnailHeight"];
                if (o != null)
                {
                    value["P1900_1_2"] = o;
                }
                o = context.Request.Form["ProductDefaultThumbnail"];
                if (o != null)
                {
                    value["P1900_1_3"] = o;
                }
                o = context.Request.Form["ProductThumbnailFolder"];
                if (o != null)
                {
                    value["P1900_1_4"] = o;
                }
                o = context.Request.Form["ProductPictureFolder"];
                if (o != null)
                {
                    value["P1900_1_5"] = o;
                }
                o = context.Request.Form["TaxRate"];
                if (o != null)
                {
                    value["P1900_1_6"] = o;
                }
                o = context.Request.Form["TempFileFolder"];
                if (o != null)
                {
                    value["P1900_1_7"] = o;
                }
                o = context.Request.Form["CMSFolder"];
                if (o != null)
                {
                    value["P1900_1_8"] = o;
                }
                o = context.Request.Form["DataFolder"];
                if (o != null)
                {
                    value["P1900_1_9"] = o;
                }
                o = context.Request.Form["WebSiteFolder"];
                if (o != null)
                {
                    value["P1900_1_10"] = o;
                }
                // AutoOrder and ForbiddenDomain use keys P1900_1_30 and P1900_1_31 rather than the
                // next numbers in the run; GetBasicSettings and SetBasicSettings must use the same
                // keys.
                o = context.Request.Form["AutoOrder"];
                if (o != null)
                {
                    value["P1900_1_30"] = o;
                }
                o = context.Request.Form["ForbiddenDomain"];
                if (o != null)
                {
                    value["P1900_1_31"] = o;
                }

                // SetBasicSettings only edits the in-memory XmlDoc, so the Save that follows is
                // what writes the change; without it the file keeps its old values.
                this.SetBasicSettings(value);
                this.Save();
            }
            // 设置服务器信息
            else if (operation == "SetHostServerSettings")
            {
                // Built the same way as the basic settings: absent fields are skipped and empty
                // fields remove their element.
                Dictionary<string, string> value = new Dictionary<string, string>();

                // 分析要重新设置的属性
                string o = null;

                o = context.Request.Form["Port"];
                if (o != null)
                {
                    value["P1900_1_11"] = o;
                }
                // The password arrives as plain form text. SetHostServerSettings encrypts it
                // before storing it and keeps the previous one for the sync requests.
                o = context.Request.Form["Password"];
                if (o != null)
                {
                    value["P1900_1_12"] = o;
                }
                o = context.Request.Form["ServiceUrl"];
                if (o != null)
                {
                    value["P1900_1_13"] = o;
                }
                o = context.Request.Form["AnonymousUserPassword"];
                if (o != null)
                {
                    value["P1900_1_14"] = o;
                }
                o = context.Request.Form["DurationToCheckAppPool"];
                if (o != null)
                {
                    value["P1900_1_15"] = o;
                }
                o = context.Request.Form["PeriodToCheckExpiration"];
                if (o != null)
                {
                    value["P1900_1_25"] = o;
                }
                // The DayToCheckExpiration form field maps to P1900_1_26. SetHostServerSettings
                // stores that key in an element named DateToCheckExpiration, and
                // GetHostServerSettings reads it back from the same element.
                o = context.Request.Form["DayToCheckExpiration"];
                if (o != null)
                {
                    value["P1900_1_26"] = o;
                }
                o = context.Request.Form["HourToCheckExpiration"];
                if (o != null)
                {
                    value["P1900_1_27"] = o;
                }
                o = context.Request.Form["MinuteToCheckExpiration"];
                if (o != null)
                {
                    value["P1900_1_28"] = o;
                }
                o = context.Request.Form["ActionToDoAfterHostExpired"];
                if (o != null)
                {
                    value["P1900_1_17"] = o;
                }
                o = context.Request.Form["RedirectUrl"];
                if (o != null)
                {
                    value["P1900_1_18"] = o;
                }
                o = context.Request.Form["DurationToDeleteFromIISAfterHostExpired"];
                if (o != null)
                {
                    value["P1900_1_19"] = o;
                }
                o = context.Request.Form["DurationToDeleteFolderAfterHostDelete"];
                if (o != null)
                {
                    value["P1900_1_20"] = o;
                }
                o = context.Request.Form["DurationToCheckDeleteFromIISList"];
                if (o != null)
                {
                    value["P1900_1_21"] = o;
                }
                o = context.Request.Form["DurationToCheckDeleteFolderList"];
                if (o != null)
                {
                    value["P1900_1_23"] = o;
                }

                // No Save follows here. SetHostServerSettings reloads the file at its start, which
                // replaces whatever XmlDoc held, and it writes the file itself after syncing the
                // servers.
                this.SetHostServerSettings(value);
            }
            else
            {
                // 执行中的动作不可识别
                throw new Exception("lang_header_param");
            }

            // result is never assigned, so both handled operations return null; an unknown
            // Operation throws before this point.
            return result;
        }

        /// <summary>
        /// Ilghar上传
        /// </summary>
        /// <param name="fieldName">字段名称</param>
        /// <param name="uploadFile">上传路径</param>
        /// <param name="isLast">是否最后</param>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // Reads the operation from the current request rather than from a parameter, so this
            // works only inside an HTTP request that carries the Operation query value. Any other
            // value throws lang_header_param.
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if(operation == "UploadProductDefaultThumbnail")
            {
                // uploadFile is passed by reference so that the caller receives the destination
                // path this method chooses.
                this.UploadProductDefaultThumbnail(fieldName, ref uploadFile, isLast);
            }
            else
            {
                // 执行中的动作不可识别
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// 获得基本设置
        /// </summary>
        /// <returns>基本设置</returns>
        public Dictionary<string, string> GetBasicSettings()
        {
            // Rights are checked only when the object was created with checkRight true.
            if (this.CheckRight)
            {
                this.ValidateRight("GetBasicSettings", Guid.Empty);
            }

            // Always returns all twelve basic keys, filled from XmlDoc or from defaults, so
            // callers can index any of them without a ContainsKey test.
            Dictionary<string, string> value = new Dictionary<string,string>();

            // Reads the in-memory XmlDoc without reloading the file, so the result includes
            // unsaved SetBasicSettings edits. The descendant XPath picks the first BasicSettings
            // element anywhere in the document.
            XmlNode xnBasicSettings = XmlDoc.SelectSingleNode("//BasicSettings");
            if (xnBasicSettings == null)
            {
                // With no group at all, every key gets its default. These defaults must stay equal
                // to the per-element defaults below, or the result would depend on whether any
                // basic setting was ever saved.
                value["P1900_1_1"] = "100";
                value["P1900_1_2"] = "90";
                value["P1900_1_3"] = string.Empty;
                // Folder defaults are the instance data path for a null language plus a fixed
                // subfolder. For example, a data path D gives D + product/small/ for thumbnails
                // and D + product/big/ for pictures.
                value["P1900_1_4"] = Manager.GetDataPath(InstanceID, null) + "product/small/";
                value["P1900_1_5"] = Manager.GetDataPath(InstanceID, null) + "product/big/";
                value["P1900_1_6"] = "0";
                value["P1900_1_7"] = Manager.GetDataPath(InstanceID, null) + "tempfile/";
                value["P1900_1_8"] = Manager.GetDataPath(InstanceID, null) + "cms/";
                value["P1900_1_9"] = Manager.GetDataPath(InstanceID, null) + "data/";
                value["P1900_1_10"] = Manager.GetDataPath(InstanceID, null) + "website/";
                // AutoOrder is kept as text, so its default is the string false and not a boolean.
                value["P1900_1_30"] = "false";
                value["P1900_1_31"] = string.Empty;
            }
            else
            {
                XmlNode xnSetting = null;

                // Each element is looked up by name directly under the group. A missing element
                // falls back to the same default as the no-group case, while an element that is
                // present but empty returns an empty string.
                xnSetting = xnBasicSettings.SelectSingleNode("ProductThumbnailWidth");
                if (xnSetting == null)
                {
                    value["P1900_1_1"] = "100";
                }
                else
                {
                    value["P1900_1_1"] = xnSetting.InnerText;
                }

                xnSetting = xnBasicSettings.SelectSingleNode("ProductThumbnailHeight");
                if (xnSetting == null)
                {
                    value["P1900_1_2"] = "90";
                }
                else
                {
                    value["P1900_1_2"] = xnSetting.InnerText;
                }

                xnSetting = xnBasicSettings.SelectSingleNode("ProductDefaultThumbnail");
                if (xnSetting == null)
                {
                    value["P1900_1_3"] = string.Empty;
                }
                else
                {
                    value["P1900_1_3"] = xnSetting.InnerText;
                }

                xnSetting = xnBasicSettings.SelectSingleNode("ProductThumbnailFolder");
                if (xnSetting == null)
                {
                    value["P1900_1_4"] = Manager.GetDataPath(InstanceID, null) + "product/small/";
                }
                else
                {
                    value["P1900_1_4"] = xnSetting.InnerText;
                }

                xnSetting = xnBasicSettings.SelectSingleNode("ProductPictureFolder");
                if (xnSetting == null)
                {
                    value["P1900_1_5"] = Manager.GetDataPath(InstanceID, null) + "product/big/";
                }
                else
                {
                    value["P1900_1_5"] = xnSetting.InnerText;
                }

                xnSetting = xnBasicSettings.SelectSingleNode("TaxRate");
                if (xnSetting == null)
                {
                    value["P1900_1_6"] = "0";
                }
                else
                {
                    value["P1900_1_6"] = xnSetting.InnerText;
                }

                xnSetting = xnBasicSettings.SelectSingleNode("TempFileFolder");
                if (xnSetting == null)
                {
                    value["P1900_1_7"] = Manager.GetDataPath(InstanceID, null) + "tempfile/";
                }
                else
                {
                    value["P1900_1_7"] = xnSetting.InnerText;
                }

                xnSetting = xnBasicSettings.SelectSingleNode("CMSFolder");
                if (xnSetting == null)
                {
                    value["P1900_1_8"] = Manager.GetDataPath(InstanceID, null) + "cms/";
                }
                else
                {
                    value["P1900_1_8"] = xnSetting.InnerText;
                }

                xnSetting = xnBasicSettings.SelectSingleNode("DataFolder");
                if (xnSetting == null)
                {
                    value["P1900_1_9"] = Manager.GetDataPath(InstanceID, null) + "data/";
                }
                else
                {
                    value["P1900_1_9"] = xnSetting.InnerText;
                }

                xnSetting = xnBasicSettings.SelectSingleNode("WebSiteFolder");
                if (xnSetting == null)
                {
                    value["P1900_1_10"] = Manager.GetDataPath(InstanceID, null) + "website/";
                }
                else
                {
                    value["P1900_1_10"] = xnSetting.InnerText;
                }

                xnSetting = xnBasicSettings.SelectSingleNode("AutoOrder");
                if (xnSetting == null)
                {
                    value["P1900_1_30"] = "false";
                }
                else
                {
                    value["P1900_1_30"] = xnSetting.InnerText;
                }

                xnSetting = xnBasicSettings.SelectSingleNode("ForbiddenDomain");
                if (xnSetting == null)
                {
                    value["P1900_1_31"] = string.Empty;
                }
                else
                {
                    value["P1900_1_31"] = xnSetting.InnerText;
                }
            }

            // The dictionary is built new on each call, so changing it does not touch XmlDoc until
            // it is passed to SetBasicSettings.
            return value;
        }

        /// <summary>
        /// 设置基本设置
        /// </summary>
        /// <param name="value">基本设置</param>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            // Rights are checked before any change. This method edits XmlDoc only, so the caller
            // must call Save to write the file, as ExecuteService does.
            if (this.CheckRight)
            {
                this.ValidateRight("SetBasicSettings", Guid.Empty);
            }

            // One variable is reused for every element. It is typed as object, so each use casts
            // it back to XmlNode.
            object xn = null;

            // 如果配置文件中没有基本设置相关的节点，那么需要创建它，并把它挂在configuration元素里
            XmlNode xnBasicSettings = XmlDoc.SelectSingleNode("//BasicSettings");
            // Creating the group first lets every branch below append to it. The group itself is
            // never removed here, even when all of its children are.
            if (xnBasicSettings == null)
            {
                xnBasicSettings = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(xnBasicSettings);
            }

            

            // 订单缩略图宽度
            if (value.ContainsKey("P1900_1_1"))
            {
                // Every branch follows the same pattern. A key absent from value is skipped. A
                // null or empty value removes the element, creating it first if needed, so the net
                // effect is no element. Any other text replaces the element's content. Example:
                // {P1900_1_1: 120} sets ProductThumbnailWidth to 120, and {P1900_1_1: ''} deletes
                // it, after which GetBasicSettings reports 100.
                xn = xnBasicSettings.SelectSingleNode("ProductThumbnailWidth");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("ProductThumbnailWidth");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                // No number check is made, so the width is stored as whatever text was given.
                if (string.IsNullOrEmpty(value["P1900_1_1"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_1"];
                }
            }
            // 订单缩略图高度
            if (value.ContainsKey("P1900_1_2"))
            {
                xn = xnBasicSettings.SelectSingleNode("ProductThumbnailHeight");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("ProductThumbnailHeight");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                if (string.IsNullOrEmpty(value["P1900_1_2"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_2"];
                }
            }
            // 订单默认缩略图
            if (value.ContainsKey("P1900_1_3"))
            {
                xn = xnBasicSettings.SelectSingleNode("ProductDefaultThumbnail");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("ProductDefaultThumbnail");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                if (string.IsNullOrEmpty(value["P1900_1_3"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_3"];
                }
            }
            // 订单缩略图文件夹
            if (value.ContainsKey("P1900_1_4"))
            {
                xn = xnBasicSettings.SelectSingleNode("ProductThumbnailFolder");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("ProductThumbnailFolder");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                if (string.IsNullOrEmpty(value["P1900_1_4"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_4"];
                }
            }
            // 订单的图片
            if (value.ContainsKey("P1900_1_5"))
            {
                xn = xnBasicSettings.SelectSingleNode("ProductPictureFolder");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("ProductPictureFolder");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                if (string.IsNullOrEmpty(value["P1900_1_5"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_5"];
                }
            }
            // 默认税率
            if (value.ContainsKey("P1900_1_6"))
            {
                // TaxRate is stored as given; GetBasicSettings reports 0 when the element is
                // absent.
                xn = xnBasicSettings.SelectSingleNode("TaxRate");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("TaxRate");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                if (string.IsNullOrEmpty(value["P1900_1_6"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_6"];
                }
            }
            // 临时文件
            if (value.ContainsKey("P1900_1_7"))
            {
                xn = xnBasicSettings.SelectSingleNode("TempFileFolder");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("TempFileFolder");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                if (string.IsNullOrEmpty(value["P1900_1_7"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_7"];
                }
            }
            // CMS使用的文件夹
            if (value.ContainsKey("P1900_1_8"))
            {
                xn = xnBasicSettings.SelectSingleNode("CMSFolder");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("CMSFolder");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                if (string.IsNullOrEmpty(value["P1900_1_8"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_8"];
                }
            }

            // 当前虚拟主机使用的数据文件夹
            if (value.ContainsKey("P1900_1_9"))
            {
                // Changing DataFolder only changes the stored text; no folder is created or moved
                // here.
                xn = xnBasicSettings.SelectSingleNode("DataFolder");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("DataFolder");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                if (string.IsNullOrEmpty(value["P1900_1_9"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_9"];
                }
            }


            // 当前虚拟主机使用的站点文件夹
            if (value.ContainsKey("P1900_1_10"))
            {
                xn = xnBasicSettings.SelectSingleNode("WebSiteFolder");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("WebSiteFolder");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                if (string.IsNullOrEmpty(value["P1900_1_10"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_10"];
                }
            }

            // 当前虚拟主机自主订单未完毕时自动取消
            if (value.ContainsKey("P1900_1_30"))
            {
                // AutoOrder text is stored as given, and nothing here checks that it reads true or
                // false.
                xn = xnBasicSettings.SelectSingleNode("AutoOrder");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("AutoOrder");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                if (string.IsNullOrEmpty(value["P1900_1_30"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_30"];
                }
            }

            // 禁止访问的域名列表
            if (value.ContainsKey("P1900_1_31"))
            {
                xn = xnBasicSettings.SelectSingleNode("ForbiddenDomain");
                if (xn == null)
                {
                    xn = XmlDoc.CreateElement("ForbiddenDomain");
                    xnBasicSettings.AppendChild((XmlNode)xn);
                }
                if (string.IsNullOrEmpty(value["P1900_1_31"]))
                {
                    xnBasicSettings.RemoveChild((XmlNode)xn);
                }
                else
                {
                    ((XmlNode)xn).InnerText = value["P1900_1_31"];
                }
            }
        }

        /// <summary>
        /// 获得服务器设置
        /// </summary>
        /// <returns>服务器设置</returns>
        public Dictionary<string, string> GetHostServerSettings()
        {
            // Rights are checked only when the object was created with checkRight true.
            if (this.CheckRight)
            {
                this.ValidateRight("GetHostServerSettings", Guid.Empty);
            }

            // 获得要访问的配置文件的位置
            string filename = Manager.MapPath(Manager.GetDataPath(InstanceID, null) + "instance.config");

            // 如果配置文件不存在，那么使用空的配置
            if (!File.Exists(filename))
            {
                // The reload replaces everything in XmlDoc, including unsaved basic-setting edits.
                // With no file, the document becomes an empty configuration and every value below
                // is a default. The path is built from the data path for a null language, whereas
                // the constructor and Save use Lang.
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
            }
            else
            {
                // An existing file is read anew on every call, so a change that another object
                // wrote to the same path is seen here.
                XmlDoc.Load(filename);
            }

            // 其他辅助变量
            Dictionary<string, string> value = new Dictionary<string, string>();


            // Like the basic getter, this always returns all fifteen host keys.
            XmlNode xnHostServerSettings = XmlDoc.SelectSingleNode("//HostServerSettings");
            if (xnHostServerSettings == null)
            {
                // Defaults: port 8888, an empty password and service URL, a fixed anonymous
                // password text and 1 for the app pool check. The expiration check defaults to
                // period Day with day 1, hour 7 and minute 30. The remaining defaults are the Stop
                // action, an empty redirect, and 30, 30, 5 and 5 for the delete durations and list
                // checks.
                value["P1900_1_11"] = "8888";
                value["P1900_1_12"] = string.Empty;
                value["P1900_1_13"] = string.Empty;
                value["P1900_1_14"] = "ANONYMOUS_USER_PASSWORD";
                value["P1900_1_15"] = "1";
                value["P1900_1_25"] = "Day";
                value["P1900_1_26"] = "1";
                value["P1900_1_27"] = "7";
                value["P1900_1_28"] = "30";
                value["P1900_1_17"] = "Stop";
                value["P1900_1_18"] = string.Empty;
                value["P1900_1_19"] = "30";
                value["P1900_1_20"] = "30";
                value["P1900_1_21"] = "5";
                value["P1900_1_23"] = "5";
            }
            else
            {
                XmlNode xnSetting = null;
                xnSetting = xnHostServerSettings.SelectSingleNode("Port");
                if (xnSetting == null)
                {
                    value["P1900_1_11"] = "8888";
                }
                else
                {
                    value["P1900_1_11"] = xnSetting.InnerText;
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("Password");
                if (xnSetting == null)
                {
                    value["P1900_1_12"] = string.Empty;
                }
                else
                {
                    // Stored passwords are decrypted on read. A value that Decrypt cannot parse or
                    // decode comes back as an empty string rather than an error.
                    value["P1900_1_12"] = this.Decrypt(xnSetting.InnerText);
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("ServiceUrl");
                if (xnSetting == null)
                {
                    value["P1900_1_13"] = string.Empty;
                }
                else
                {
                    value["P1900_1_13"] = xnSetting.InnerText;
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("AnonymousUserPassword");
                if (xnSetting == null)
                {
                    value["P1900_1_14"] = "ANONYMOUS_USER_PASSWORD";
                }
                else
                {
                    // An absent element gives the fixed default text, but an element holding
                    // undecryptable text gives an empty string, so the two cases differ.
                    value["P1900_1_14"] = this.Decrypt(xnSetting.InnerText);
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("DurationToCheckAppPool");
                if (xnSetting == null)
                {
                    value["P1900_1_15"] = "1";
                }
                else
                {
                    value["P1900_1_15"] = xnSetting.InnerText;
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("PeriodToCheckExpiration");
                if (xnSetting == null)
                {
                    value["P1900_1_25"] = "Day";
                }
                else
                {
                    value["P1900_1_25"] = xnSetting.InnerText;
                }

                // The element is named DateToCheckExpiration, although the form field is
                // DayToCheckExpiration. Getter and setter use the same element name, so renaming
                // it on one side alone would stop the stored value from being read.
                xnSetting = xnHostServerSettings.SelectSingleNode("DateToCheckExpiration");
                if (xnSetting == null)
                {
                    value["P1900_1_26"] = "1";
                }
                else
                {
                    value["P1900_1_26"] = xnSetting.InnerText;
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("HourToCheckExpiration");
                if (xnSetting == null)
                {
                    value["P1900_1_27"] = "7";
                }
                else
                {
                    value["P1900_1_27"] = xnSetting.InnerText;
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("MinuteToCheckExpiration");
                if (xnSetting == null)
                {
                    value["P1900_1_28"] = "30";
                }
                else
                {
                    value["P1900_1_28"] = xnSetting.InnerText;
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("ActionToDoAfterHostExpired");
                if (xnSetting == null)
                {
                    value["P1900_1_17"] = "Stop";
                }
                else
                {
                    value["P1900_1_17"] = xnSetting.InnerText;
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("RedirectUrl");
                if (xnSetting == null)
                {
                    value["P1900_1_18"] = string.Empty;
                }
                else
                {
                    value["P1900_1_18"] = xnSetting.InnerText;
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("DurationToDeleteFromIISAfterHostExpired");
                if (xnSetting == null)
                {
                    value["P1900_1_19"] = "30";
                }
                else
                {
                    value["P1900_1_19"] = xnSetting.InnerText;
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("DurationToDeleteFolderAfterHostDelete");
                if (xnSetting == null)
                {
                    value["P1900_1_20"] = "30";
                }
                else
                {
                    value["P1900_1_20"] = xnSetting.InnerText;
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("DurationToCheckDeleteFromIISList");
                if (xnSetting == null)
                {
                    value["P1900_1_21"] = "5";
                }
                else
                {
                    value["P1900_1_21"] = xnSetting.InnerText;
                }

                xnSetting = xnHostServerSettings.SelectSingleNode("DurationToCheckDeleteFolderList");
                if (xnSetting == null)
                {
                    value["P1900_1_23"] = "5";
                }
                else
                {
                    value["P1900_1_23"] = xnSetting.InnerText;
                }
            }

            return value;
        }

        /// <summary>
        /// 设置服务器设置
        /// </summary>
        /// <param name="value">服务器设置</param>
        public void SetHostServerSettings(Dictionary<string, string> value)
        {
            // Rights are checked before the file is touched.
            if (this.CheckRight)
            {
                this.ValidateRight("SetHostServerSettings", Guid.Empty);
            }

            // 获得要访问的配置文件的位置
            string filename = Manager.MapPath(Manager.GetDataPath(InstanceID, null) + "instance.config");

            // 如果配置文件不存在，那么使用空的配置
            if (!File.Exists(filename))
            {
                // As in the getter, the document is reloaded from the null-language path, and any
                // unsaved edits in XmlDoc are dropped. With no file, the configuration starts
                // empty and is written at the end of this method.
                XmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
            }
            else
            {
                XmlDoc.Load(filename);
            }

            // port is the port the HTTP sync uses to reach the servers. 8888 applies when no Port
            // element exists yet.
            string port = "8888";
            // Cleared first so that a value left over from an earlier call cannot reach
            // EncryptPassword when this call carries no password.
            _oldPassword = null;

            XmlNode xnSetting = null;

            XmlNode xnHostServerSettings = XmlDoc.SelectSingleNode("//HostServerSettings");
            if (xnHostServerSettings == null)
            {
                xnHostServerSettings = XmlDoc.CreateElement("HostServerSettings");
                XmlDoc.DocumentElement.AppendChild(xnHostServerSettings);
            }
            // the servers listen on the port set before this change, also when the port is not among the changes
            if (xnHostServerSettings.SelectSingleNode("Port") != null) port = xnHostServerSettings.SelectSingleNode("Port").InnerText;

            // A new port is written to the XML and sent in the request body, but the request
            // itself still goes to the old port. Example: a stored Port of 9000 with value
            // {P1900_1_11: 9100} gives URLs with :9000 and a body starting P1900_1_11=9100.
            if (value.ContainsKey("P1900_1_11"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("Port");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("Port");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                else
                {
                    port = xnSetting.InnerText;
                }
                // An empty port removes the element, after which the sync body sends the default
                // 8888.
                if (string.IsNullOrEmpty(value["P1900_1_11"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_11"];
                }
            }

            // _oldPassword is captured before the new value is written, so the sync requests below
            // are signed with the password that was stored before this call.
            if (value.ContainsKey("P1900_1_12"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("Password");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("Password");
                    xnHostServerSettings.AppendChild(xnSetting);
                    // No earlier password element means the earlier signing password was empty, so
                    // this is string.Empty rather than null.
                    _oldPassword = string.Empty;
                }
                else
                {
                    // Decrypt returns an empty string on failure, so an unreadable old value also
                    // signs with an empty password.
                    _oldPassword = Decrypt(xnSetting.InnerText);
                }
                if (string.IsNullOrEmpty(value["P1900_1_12"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    // Encrypt uses a new random key and IV each time, so saving the same password
                    // twice stores different text.
                    xnSetting.InnerText = Encrypt(value["P1900_1_12"]);
                }
            }

            // A ServiceUrl key in value also triggers the rewrite rule update further down, even
            // when the URL is unchanged or empty.
            if (value.ContainsKey("P1900_1_13"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("ServiceUrl");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("ServiceUrl");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_13"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_13"];
                }
            }

            // Stored encrypted like the host password. No old value is kept for it, because it
            // plays no part in signing the requests.
            if (value.ContainsKey("P1900_1_14"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("AnonymousUserPassword");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("AnonymousUserPassword");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_14"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = this.Encrypt(value["P1900_1_14"]);
                }
            }

            if (value.ContainsKey("P1900_1_15"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("DurationToCheckAppPool");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("DurationToCheckAppPool");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_15"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_15"];
                }
            }



            if (value.ContainsKey("P1900_1_25"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("PeriodToCheckExpiration");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("PeriodToCheckExpiration");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_25"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_25"];
                }
            }


            if (value.ContainsKey("P1900_1_26"))
            {

                // DateToCheckExpiration is the element GetHostServerSettings reads for P1900_1_26.
                xnSetting = xnHostServerSettings.SelectSingleNode("DateToCheckExpiration");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("DateToCheckExpiration");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_26"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_26"];
                }
            }


            if (value.ContainsKey("P1900_1_27"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("HourToCheckExpiration");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("HourToCheckExpiration");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_27"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_27"];
                }
            }


            if (value.ContainsKey("P1900_1_28"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("MinuteToCheckExpiration");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("MinuteToCheckExpiration");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_28"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_28"];
                }
            }


            // The action text is stored as given. RedirectUrl is stored separately, and nothing
            // here ties it to a particular action.
            if (value.ContainsKey("P1900_1_17"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("ActionToDoAfterHostExpired");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("ActionToDoAfterHostExpired");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_17"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_17"];
                }
            }


            if (value.ContainsKey("P1900_1_18"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("RedirectUrl");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("RedirectUrl");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_18"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_18"];
                }
            }


            if (value.ContainsKey("P1900_1_19"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("DurationToDeleteFromIISAfterHostExpired");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("DurationToDeleteFromIISAfterHostExpired");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_19"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_19"];
                }
            }


            if (value.ContainsKey("P1900_1_20"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("DurationToDeleteFolderAfterHostDelete");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("DurationToDeleteFolderAfterHostDelete");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_20"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_20"];
                }
            }


            if (value.ContainsKey("P1900_1_21"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("DurationToCheckDeleteFromIISList");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("DurationToCheckDeleteFromIISList");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_21"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_21"];
                }
            }


            if (value.ContainsKey("P1900_1_23"))
            {

                xnSetting = xnHostServerSettings.SelectSingleNode("DurationToCheckDeleteFolderList");
                if (xnSetting == null)
                {
                    xnSetting = XmlDoc.CreateElement("DurationToCheckDeleteFolderList");
                    xnHostServerSettings.AppendChild(xnSetting);
                }
                if (string.IsNullOrEmpty(value["P1900_1_23"]))
                {
                    xnHostServerSettings.RemoveChild(xnSetting);
                }
                else
                {
                    xnSetting.InnerText = value["P1900_1_23"];
                }
            }



            // 添加默认匿名用户
            if (value.ContainsKey("P1900_1_13"))
            {
                // Expects at least one channel row whose P2131_3_56 equals InstanceID, and the
                // first match supplies the channel ID. With no match, drs[0] throws before any
                // rewrite change or sync happens, and the file is not saved.
                DataRow[] drs = Manager.Channels.Select("P2131_3_56=" + InstanceID);
                object anonymousChannelID = drs[0]["P2131_3_55"];
                // The rewrite object is created for instance 0 without rights checks and is
                // disposed at the end of this block.
                using (IRewrite rewrite = (IRewrite)Manager.CreateObject("Rewrite", 0, Lang, false))
                {

                    // Deletes every existing ServiceUrl rule for this channel first, so repeated
                    // saves replace the rule instead of adding more.
                    DataTable dtRewrite = rewrite.List(-1, -1, "P2131_45_378=" + anonymousChannelID + " AND P2131_45_379='ServiceUrl'", null);
                    foreach (DataRow drRewrite in dtRewrite.Rows)
                    {
                        rewrite.Delete((int)drRewrite["P2131_45_375"]);
                    }

                    Dictionary<string, object> valueRewrite = new Dictionary<string, object>();
                    // Dots are escaped with a backslash, so a.b becomes a\.b. An empty ServiceUrl
                    // still adds a rule with empty text, even though the ServiceUrl element itself
                    // was removed above.
                    valueRewrite["P2131_45_376"] = value["P1900_1_13"].Replace(".", @"\.");
                    valueRewrite["P2131_45_378"] = anonymousChannelID;
                    valueRewrite["P2131_45_379"] = "ServiceUrl";
                    rewrite.Add(valueRewrite);
                }
            }

            // 服务器端同步
            {
                // The server list object is created for this instance without rights checks, and
                // it is disposed before the file is saved.
                using (IServer server = (IServer)Manager.CreateObject("Server", InstanceID, Lang, false))
                {

                    StringBuilder param;

                    // The body is built from the XML as it stands after the edits above, not from
                    // value, so all fifteen host settings are sent on every call, including
                    // unchanged ones. Missing elements are sent empty, except Port, which falls
                    // back to 8888.
                    param = new StringBuilder();
                    xnSetting = xnHostServerSettings.SelectSingleNode("Port");
                    if (xnSetting == null)
                    {
                        param.Append("P1900_1_11=8888");
                    }
                    else
                    {
                        // UrlEncodeUnicode escapes each value, so an ampersand or equals sign
                        // inside it cannot split the form body; non-ASCII characters become %u
                        // escapes.
                        param.Append("P1900_1_11=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("Password");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_12=");
                    }
                    else
                    {
                        // Passwords go into the body decrypted, not in the stored Encrypt format;
                        // a password element that cannot be decrypted is sent empty.
                        param.Append("&P1900_1_12=" + System.Web.HttpUtility.UrlEncodeUnicode(Decrypt(xnSetting.InnerText)));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("ServiceUrl");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_13=");
                    }
                    else
                    {
                        param.Append("&P1900_1_13=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("AnonymousUserPassword");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_14=");
                    }
                    else
                    {
                        param.Append("&P1900_1_14=" + System.Web.HttpUtility.UrlEncodeUnicode(Decrypt(xnSetting.InnerText)));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("DurationToCheckAppPool");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_15=");
                    }
                    else
                    {
                        param.Append("&P1900_1_15=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("PeriodToCheckExpiration");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_25=");
                    }
                    else
                    {
                        param.Append("&P1900_1_25=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("DateToCheckExpiration");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_26=");
                    }
                    else
                    {
                        param.Append("&P1900_1_26=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("HourToCheckExpiration");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_27=");
                    }
                    else
                    {
                        param.Append("&P1900_1_27=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("MinuteToCheckExpiration");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_28=");
                    }
                    else
                    {
                        param.Append("&P1900_1_28=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("ActionToDoAfterHostExpired");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_17=");
                    }
                    else
                    {
                        param.Append("&P1900_1_17=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("RedirectUrl");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_18=");
                    }
                    else
                    {
                        param.Append("&P1900_1_18=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("DurationToDeleteFromIISAfterHostExpired");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_19=");
                    }
                    else
                    {
                        param.Append("&P1900_1_19=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("DurationToDeleteFolderAfterHostDelete");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_20=");
                    }
                    else
                    {
                        param.Append("&P1900_1_20=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("DurationToCheckDeleteFromIISList");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_21=");
                    }
                    else
                    {
                        param.Append("&P1900_1_21=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }
                    xnSetting = xnHostServerSettings.SelectSingleNode("DurationToCheckDeleteFolderList");
                    if (xnSetting == null)
                    {
                        param.Append("&P1900_1_23=");
                    }
                    else
                    {
                        param.Append("&P1900_1_23=" + System.Web.HttpUtility.UrlEncodeUnicode(xnSetting.InnerText));
                    }

                    // server.List(-1, -1, null, null) is used without a filter, and the P1900_2_35
                    // field of each row supplies the host part of that server's URL.
                    DataTable dtHosts = server.List(-1, -1, null, null);
                    foreach (DataRow drHost in dtHosts.Rows)
                    {
                        string url = "http://" + drHost["P1900_2_35"] + ":" + port + "/?Object=Config&Operation=SetBasicSettings";
                        // Requests go out one at a time. An exception from any server stops the
                        // loop, leaves _oldPassword set and skips the file save below, while the
                        // rewrite rule and the servers reached before it already hold the new
                        // values.
                        SendToServer(url, param);
                    }
                    // every server was sent the old password's token; later calls use the new one
                    _oldPassword = null;
                }
            }

            // Writes to the null-language path read at the start of this method, and only after
            // every server call returned without an exception.
            this.XmlDoc.Save(filename);
        }


        /// <summary>
        /// 默认商品缩略图上传
        /// </summary>
        /// <param name="fieldName">字段名称</param>
        /// <param name="uploadFile">上传路径</param>
        /// <param name="isLast">是否最后</param>
        public void UploadProductDefaultThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            // Rights are checked on both calls, before any path is chosen or stored.
            if (this.CheckRight)
            {
                this.ValidateRight("UploadProductDefaultThumbnail", Guid.Empty);
            }

            // With isLast false, the method only sets uploadFile to a destination path and
            // returns. With isLast true, it stores uploadFile as the default thumbnail and saves.
            if (!isLast)
            {
                Dictionary<string, string> basicSettings = this.GetBasicSettings();
                // The destination is the thumbnail folder setting with exactly one trailing slash.
                // TrimEnd removes every trailing slash before one is added, so x/small// becomes
                // x/small/.
                string destFolder = basicSettings["P1900_1_4"].ToString().TrimEnd('/') + "/";
                // MapPath turns the virtual folder into a physical one, so the folder exists on
                // disk.
                Manager.MakeSureFolderExist(Manager.MapPath(destFolder));
                // Convert.ToBoolean gives false for a missing UploadFileNameBySystem value and
                // throws for any text other than true or false in any letter case.
                if (System.Convert.ToBoolean(System.Web.HttpContext.Current.Request.QueryString["UploadFileNameBySystem"]))
                {
                    // System naming keeps only the original extension, so photo.PNG becomes
                    // default.PNG in the thumbnail folder. This branch does not check the
                    // extension.
                    uploadFile = destFolder + "default" + Path.GetExtension(uploadFile);
                }
                else
                {
                    // User naming keeps the original file name without its client path. Only jpg,
                    // jpeg, gif, png and bmp are allowed, compared in lower case, so Logo.PNG
                    // passes and Logo.svg throws lang_header_param.
                    uploadFile = destFolder + Path.GetFileName(uploadFile);
                    string ext = Path.GetExtension(uploadFile).ToLowerInvariant();
                    if (ext != ".jpg" && ext != ".jpeg" && ext != ".gif" && ext != ".png" && ext != ".bmp")
                    {
                        throw new Exception("lang_header_param");
                    }
                }
                return;
            }

            // Works on the in-memory XmlDoc and creates the group and element when needed, just as
            // SetBasicSettings does for P1900_1_3.
            XmlNode xnBasicSettings = XmlDoc.SelectSingleNode("//BasicSettings");
            if (xnBasicSettings == null)
            {
                xnBasicSettings = XmlDoc.CreateElement("BasicSettings");
                XmlDoc.DocumentElement.AppendChild(xnBasicSettings);
            }

            XmlNode xn = xnBasicSettings.SelectSingleNode("ProductDefaultThumbnail");
            if (xn == null)
            {
                xn = XmlDoc.CreateElement("ProductDefaultThumbnail");
                xnBasicSettings.AppendChild(xn);
            }
            // Stores uploadFile exactly as passed; this call does no folder or extension check.
            xn.InnerText = uploadFile;

            // Unlike SetBasicSettings, this path saves at once.
            this.Save();
        }

        /// <summary>
        /// 将当前的XmlDocument对象保存到文件中
        /// </summary>
        public void Save()
        {
            // 获得要访问的配置文件的位置
            string folder = Manager.MapPath(Manager.GetDataPath(InstanceID, Lang));
            // 确保主机数据的文件夹存在
            Manager.MakeSureFolderExist(folder);
            // 保存当前的XmlDocument对象的内容
            XmlDoc.Save(folder + "instance.config");
        }

        /// <summary>
        /// 向IIS服务发送数据
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="data">数据</param>
        /// <returns>返回</returns>
        internal string SendToServer(string url, StringBuilder data)
        {
            // Raises the page timeout to an hour and sets the request timeout to -1, which means
            // no limit, so a slow server holds up the current request. HttpContext.Current must be
            // set.
            HttpContext.Current.Server.ScriptTimeout = 3600;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = -1;
            // 需要避免使用127.0.0.1访问引起的Referer不一致问题，以及IIS日志中X-Forwarded-For可能被劫持的问题
            if (HttpContext.Current.Request.Url.Host.StartsWith("127.0.0.1"))
                request.UserAgent = EncryptPassword("127.0.0.1");
            else
                request.UserAgent = EncryptPassword(Dns.GetHostAddresses("")[0].ToString());
            request.Referer = HttpContext.Current.Request.Url.ToString();
            byte[] bytes;
            Stream reqStream;
            // A non-null body is posted as form data; null data sends a plain GET with no body.
            if (data != null)
            {
                bytes = System.Text.Encoding.UTF8.GetBytes(data.ToString());
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must be the byte count, not the character count, because UTF-8
                // uses several bytes for each non-ASCII character.
                request.ContentLength = bytes.Length;
                reqStream = request.GetRequestStream();
                reqStream.Write(bytes, 0, bytes.Length);
                reqStream.Close();
            }
            else
            {
                request.Method = "GET";
            }

            HttpWebResponse response = null;
            StreamReader sr = null;
            string result = string.Empty;
            // GetResponse throws WebException for connection failures and error status codes, and
            // the exception passes up to SetHostServerSettings, ending its loop.
            response = (HttpWebResponse)request.GetResponse();
            sr = new StreamReader(response.GetResponseStream());
            result = sr.ReadToEnd();
            sr.Close();
            sr = null;
            response.Close();
            response = null;
            request = null;
            // A body starting with lang_ is an error key from the server. The prefix is cut off
            // and the rest is thrown, so lang_header_param becomes an exception with the message
            // header_param. Any other body is returned unchanged, and SetHostServerSettings does
            // not read it.
            if (result.StartsWith("lang_"))
            {
                throw new Exception(result.Substring(5));
            }

            return result;
        }

        /// <summary>
        /// 加密口令，使用BASE64，然后加上移动值move和解密口令。
        /// </summary>
        /// <param name="move">移动值</param>
        /// <returns>加密口令</returns>
        internal string EncryptPassword(string move)
        {
            string pwd = string.Empty;
            // Prefers the old password captured by SetHostServerSettings. Otherwise the current
            // Password element is decrypted, and with neither one the password is empty.
            if (this._oldPassword != null)
            {
                pwd = _oldPassword;

            }
            else
            {
                XmlNode xn = XmlDoc.SelectSingleNode("//HostServerSettings/Password");
                if (xn != null)
                {
                    pwd = this.Decrypt(xn.InnerText);
                }
            }

            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            string encryptedPassword = Convert.ToBase64String(provider.ComputeHash(System.Text.Encoding.UTF8.GetBytes(move + pwd)));
            provider.Clear();

            return encryptedPassword;
        }

        /// <summary>
        /// 加密数据
        /// </summary>
        /// <param name="src">源数据</param>
        /// <returns>加密后数据</returns>
        public string Encrypt(string src)
        {
            // A new DES provider generates a random key and IV. Both are written into the result,
            // so Decrypt needs nothing else to reverse it.
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, provider.CreateEncryptor(), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cs, Encoding.UTF8);
            sw.Write(src);
            // Closing the writer also closes the CryptoStream, which flushes the final padded
            // block into ms. ToArray must come after this, or the last block would be missing.
            // MemoryStream.ToArray still works on the closed stream.
            sw.Close();

            // The format is the Base64 key with = turned into $, then !, then the Base64 IV with =
            // turned into @, then #, then the Base64 ciphertext. Base64 never contains !, #, $ or
            // @, so Decrypt can split on the first ! and the next #. An 8-byte DES key encodes to
            // 12 characters ending in one padding sign, so the key part ends in $.
            string result = Convert.ToBase64String(provider.Key).Replace('=', '$')
                + '!' + Convert.ToBase64String(provider.IV).Replace('=', '@')
                + '#' + Convert.ToBase64String(ms.ToArray());

            cs.Close();
            ms.Close();
            provider.Clear();

            return result;
        }

        /// <summary>
        /// 解密数据
        /// </summary>
        /// <param name="src">源数据</param>
        /// <returns>解密后数据</returns>
        public string Decrypt(string src)
        {
            string result = string.Empty;
            // Any failure, including a null src, a missing ! or #, bad Base64 or a wrong key,
            // lands in the empty catch and yields the empty string.
            try
            {
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                int splitIndex = src.IndexOf('!');
                // splitIndex is -1 when ! is missing, and Substring(0, -1) then throws, which the
                // catch turns into an empty result.
                byte[] key = Convert.FromBase64String(src.Substring(0, splitIndex).Replace('$', '='));
                int splitIndex2 = src.IndexOf('#', splitIndex + 1);
                // The IV sits between the ! and the first # after it, and its length is
                // splitIndex2 minus splitIndex minus 1. Example: with ! at index 12 and # at index
                // 25, the IV is the 12 characters starting at index 13.
                byte[] iv = Convert.FromBase64String(src.Substring(splitIndex + 1, splitIndex2 - splitIndex -1).Replace('@', '='));

                // The ciphertext part keeps its normal = padding, because Encrypt replaced no
                // signs in it.
                MemoryStream ms = new MemoryStream(Convert.FromBase64String(src.Substring(splitIndex2 + 1)));
                // The decryptor uses the key and IV taken from src, not the random ones the new
                // provider generated.
                CryptoStream cs = new CryptoStream(ms, provider.CreateDecryptor(key, iv), CryptoStreamMode.Read);
                StreamReader sw = new StreamReader(cs, Encoding.UTF8);
                // A wrong key usually fails the padding check and throws here, which gives an
                // empty result.
                result = sw.ReadToEnd();
                sw.Close();

                cs.Close();
                ms.Close();
                provider.Clear();
            }
            catch
            {
            }
            return result;
        }
    }
}
