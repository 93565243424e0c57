/*
 * Keeps per-instance basic settings in an XML file named instance.config, inside the data folder
 * that Manager resolves for the instance and language. The constructor loads that file, or creates
 * it with an empty configuration root. After that, GetBasicSettings and SetBasicSettings read and
 * edit the BasicSettings element in the in-memory XmlDoc. Changes reach disk only when Save is
 * called, which ExecuteService does right after SetBasicSettings. Each setting is addressed by a
 * "P2086_8_" key that maps to one child element name. The same mapping is written out separately
 * in ExecuteService, GetBasicSettings and SetBasicSettings.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using System.IO;
using QuanoRen;

namespace QuanoRen.MemberModule.Bll
{
    public class InstanceConfig : XmlObjectBase, IInstanceConfig
    {
		#region 构造和析构
        public InstanceConfig(int instanceID, string lang, bool checkRight, string database)
			:base(instanceID,lang,checkRight)
		{
			// The folder comes from GetDataPath for this instance and language, mapped to a
			// physical path. "instance.config" is appended with no separator in between, so the
			// mapped folder must end in one. Save builds the same path.
			string physicalFolder = base.Manager.MapPath(base.Manager.GetDataPath(instanceID,base.Lang));
			base.Manager.MakeSureFolderExist(physicalFolder);

			string filePath = physicalFolder + @"instance.config";

			if (!File.Exists(filePath))
			{
				// A missing file is seeded with an empty configuration root and written out at
				// once. This way later loads find the file, and SetBasicSettings has a
				// DocumentElement to append to.
				base.XmlDoc.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8"" ?><configuration></configuration>");
				this.Save();
			}
			else
			{
				base.XmlDoc.Load(filePath);
			}
        }
		#endregion

		/// <summary>
		/// Accepts only the SetBasicSettings operation and always returns null. Any other or
		/// missing Operation throws an Exception with the message "lang_header_param".
		/// </summary>
		public override object ExecuteService(HttpContext context)
		{
			object result = null;

			string operation = context.Request.QueryString["Operation"];
			if(operation == "SetBasicSettings")
			{
				const string key1 = "P2086_8_1";
				const string key2 = "P2086_8_2";
				const string key4 = "P2086_8_4";
				const string key5 = "P2086_8_5";
				const string key7 = "P2086_8_7";
				const string key6 = "P2086_8_6";
				const string key9 = "P2086_8_9";
				const string key8 = "P2086_8_8";
                const string key204 = "P2086_8_204";
                const string key205 = "P2086_8_205";
                const string key201 = "P2086_8_201";
                const string key202 = "P2086_8_202";
                const string key203 = "P2086_8_203";

				// Only form fields that were sent are copied. Absent fields leave their stored
				// settings untouched, while a field sent empty makes SetBasicSettings remove its
				// element, so later reads fall back to the default.
				Dictionary<string, string> setting = new Dictionary<string, string>();
				string inputValue = null;
				// 修改

				// 处理P2086(member_manage)-会员管理(instance_setting)表普通字段
                inputValue = context.Request.Form["FindPasswordMailSubject"];
				if (inputValue != null)
				{
					setting[key1] = inputValue;
				}
				inputValue = context.Request.Form["FindPasswordMailContent"];
				if (inputValue != null)
				{
					setting[key2] = inputValue;
				}
				inputValue = context.Request.Form["DefaultRoleID"];
				if (inputValue != null)
				{
					setting[key4] = inputValue;
				}
				inputValue = context.Request.Form["SendRegisterMail"];
				if (inputValue != null)
				{
					setting[key5] = inputValue;
				}
				// The pairings of form field, key and element do not follow key order:
				// RegisterMailSubject goes to P2086_8_7 and RegisterMailBody to P2086_8_6.
				// GetBasicSettings and SetBasicSettings repeat the same pairings, so any change
				// must be made in all three places.
				inputValue = context.Request.Form["RegisterMailSubject"];
				if (inputValue != null)
				{
					setting[key7] = inputValue;
				}
				inputValue = context.Request.Form["RegisterMailBody"];
				if (inputValue != null)
				{
					setting[key6] = inputValue;
				}
				inputValue = context.Request.Form["RegisterAgreement"];
				if (inputValue != null)
				{
					setting[key9] = inputValue;
				}
				inputValue = context.Request.Form["IsNeedToCheck"];
				if (inputValue != null)
				{
					setting[key8] = inputValue;
				}

                // Thumbnail width and height, both folders and TaxRate are stored exactly as sent,
                // as text, with no range or format check.
                inputValue = context.Request.Form["ServiceThumbnailWidth"];
                if (inputValue != null)
                {
                    setting[key204] = inputValue;
                }

                inputValue = context.Request.Form["ServiceThumbnailHeight"];
                if (inputValue != null)
                {
                    setting[key205] = inputValue;
                }

                inputValue = context.Request.Form["ServiceThumbnailFolder"];
                if (inputValue != null)
                {
                    setting[key201] = inputValue;
                }

                inputValue = context.Request.Form["ServicePictureFolder"];
                if (inputValue != null)
                {
                    setting[key202] = inputValue;
                }

                inputValue = context.Request.Form["TaxRate"];
                if (inputValue != null)
                {
                    setting[key203] = inputValue;
                }

				// SetBasicSettings only edits the in-memory document, so Save must follow for the
				// change to reach instance.config. The ValidateRight call inside SetBasicSettings
				// runs before either step.
				this.SetBasicSettings(setting);

				this.Save();
			}
			else
			{
				throw new Exception("lang_header_param");
			}

			return result; 
		}

        /// <summary>
        /// Always returns all 13 keys, as strings. Each value is read from its child element of the
        /// first BasicSettings node found anywhere in the document. Any missing element is filled
        /// with a default, and defaults are never written back to the document.
        /// </summary>
        public Dictionary<string, string> GetBasicSettings()
        {
            #region 验证操作的合法性

            if (base.CheckRight)
            {
                base.ValidateRight("GetBasicSettings", Guid.Empty);
            }

            #endregion

			const string key1 = "P2086_8_1";
			const string key2 = "P2086_8_2";
			const string key4 = "P2086_8_4";
			const string key5 = "P2086_8_5";
			const string key7 = "P2086_8_7";
			const string key6 = "P2086_8_6";
			const string key9 = "P2086_8_9";
			const string key8 = "P2086_8_8";
            const string key204 = "P2086_8_204";
            const string key205 = "P2086_8_205";
            const string key201 = "P2086_8_201";
            const string key202 = "P2086_8_202";
            const string key203 = "P2086_8_203";

            Dictionary<string, string> setting = new Dictionary<string, string>();
			
            //<member_manage>, instance_setting
            XmlNode root = base.XmlDoc.SelectSingleNode("//BasicSettings");
			// With no BasicSettings node at all, every key gets the same default that is used
			// below for a single missing element. Text keys get empty text and P2086_8_4 gets the
			// text of Guid.Empty. P2086_8_5 and P2086_8_8 get "false", thumbnail width and height
			// get "100" and "90", and P2086_8_203 gets "0".
			if (root == null)
			{
				setting[key1] = string.Empty;
				setting[key2] = string.Empty;
				setting[key4] = Guid.Empty.ToString();
				setting[key5] = "false";
                setting[key7] = string.Empty;
                setting[key6] = string.Empty;
                setting[key9] = string.Empty;
                setting[key8] = "false";

                setting[key204] = "100";
                setting[key205] = "90";
                // The default folders come from GetDataPath with a null language, unlike the
                // config file path, which uses Lang. The folder name is then appended, for example
                // "service/small/" for thumbnails.
                setting[key201] = base.Manager.GetDataPath(base.InstanceID,null) + "service/small/";
                setting[key202] = base.Manager.GetDataPath(base.InstanceID, null) + "service/big/";
                setting[key203] = "0";
			}
			else
			{
				XmlNode node = null;
				// SelectSingleNode with a bare element name searches only the direct children of
				// the BasicSettings node.
				node = root.SelectSingleNode("FindPasswordMailSubject");
				if (node == null)
				{
					setting[key1] = string.Empty;
				}
				else
				{
					setting[key1] = node.InnerText;
				}
				node = root.SelectSingleNode("FindPasswordMailContent");
				if (node == null)
				{
					setting[key2] = string.Empty;
				}
				else
				{
					setting[key2] = node.InnerText;
				}
				node = root.SelectSingleNode("DefaultRoleID");
				if (node == null)
				{
					setting[key4] = Guid.Empty.ToString();
				}
				else
				{
					setting[key4] = node.InnerText;
				}
				node = root.SelectSingleNode("SendRegisterMail");
				if (node == null)
				{
					setting[key5] = "false";
				}
				else
				{
					// InnerText is returned exactly as stored, so a flag such as SendRegisterMail
					// is not parsed or checked as a boolean here.
					setting[key5] = node.InnerText;
				}
				node = root.SelectSingleNode("RegisterMailSubject");
				if (node == null)
				{
					setting[key7] = string.Empty;
				}
				else
				{
					setting[key7] = node.InnerText;
				}
				node = root.SelectSingleNode("RegisterMailBody");
				if (node == null)
				{
					setting[key6] = string.Empty;
				}
				else
				{
					setting[key6] = node.InnerText;
				}
				node = root.SelectSingleNode("RegisterAgreement");
				if (node == null)
				{
					setting[key9] = string.Empty;
				}
				else
				{
					setting[key9] = node.InnerText;
				}
				node = root.SelectSingleNode("IsNeedToCheck");
				if (node == null)
				{
					setting[key8] = "false";
				}
				else
				{
					setting[key8] = node.InnerText;
				}
                node = root.SelectSingleNode("ServiceThumbnailWidth");
                if (node == null)
                {
                    setting[key204] = "100";
                }
                else
                {
                    setting[key204] = node.InnerText;
                }
                node = root.SelectSingleNode("ServiceThumbnailHeight");
                if (node == null)
                {
                    setting[key205] = "90";
                }
                else
                {
                    setting[key205] = node.InnerText;
                }
                node = root.SelectSingleNode("ServiceThumbnailFolder");
                if (node == null)
                {
                    setting[key201] = base.Manager.GetDataPath(base.InstanceID, null) + "service/small/";
                }
                else
                {
                    setting[key201] = node.InnerText;
                }
                node = root.SelectSingleNode("ServicePictureFolder");
                if (node == null)
                {
                    setting[key202] = base.Manager.GetDataPath(base.InstanceID, null) + "service/big/";
                }
                else
                {
                    setting[key202] = node.InnerText;
                }
                node = root.SelectSingleNode("TaxRate");
                if (node == null)
                {
                    setting[key203] = "0";
                }
                else
                {
                    setting[key203] = node.InnerText;
                }
			}

            return setting;
        }

        /// <summary>
        /// Applies only the keys present in value. For each one, the matching child element is
        /// found or created, then either set to the new text or removed when the text is null or
        /// empty, so GetBasicSettings falls back to its default. Keys missing from value, and keys
        /// it does not know, are ignored. The document changes in memory only, and Save writes it.
        /// </summary>
        public void SetBasicSettings(Dictionary<string, string> value)
        {
            #region 验证操作的合法性

            if (base.CheckRight)
            {
                base.ValidateRight("SetBasicSettings", Guid.Empty);
            }

            #endregion

			const string key1 = "P2086_8_1";
			const string key2 = "P2086_8_2";
			const string key4 = "P2086_8_4";
			const string key5 = "P2086_8_5";
			const string key7 = "P2086_8_7";
			const string key6 = "P2086_8_6";
			const string key9 = "P2086_8_9";
			const string key8 = "P2086_8_8";
            const string key204 = "P2086_8_204";
            const string key205 = "P2086_8_205";
            const string key201 = "P2086_8_201";
            const string key202 = "P2086_8_202";
            const string key203 = "P2086_8_203";

			//<member_manage>, instance_setting
            XmlNode root = null;
            XmlNode node = null;
			// The BasicSettings element is created under DocumentElement if absent, even when
			// value holds no known key. An empty call therefore still adds an empty element.
			root = base.XmlDoc.SelectSingleNode("//BasicSettings");
			if (root == null)
			{
                root = base.XmlDoc.CreateElement("BasicSettings");
				base.XmlDoc.DocumentElement.AppendChild(root);
			}
			if (value.ContainsKey(key1))
			{
				// The element is created before the empty check. An empty value for an element
				// that did not exist therefore adds it and then removes it, leaving the document
				// as it was.
				node = root.SelectSingleNode("FindPasswordMailSubject");
				if (node == null)
				{
					node = base.XmlDoc.CreateElement("FindPasswordMailSubject");
					root.AppendChild(node);
				}
				if (string.IsNullOrEmpty(value[key1]))
				{
					root.RemoveChild(node);
				}
				else
				{
					node.InnerText = value[key1];
				}
			}
			if (value.ContainsKey(key2))
			{
				node = root.SelectSingleNode("FindPasswordMailContent");
				if (node == null)
				{
					node = base.XmlDoc.CreateElement("FindPasswordMailContent");
					root.AppendChild(node);
				}
				if (string.IsNullOrEmpty(value[key2]))
				{
					root.RemoveChild(node);
				}
				else
				{
					node.InnerText = value[key2];
				}
			}
			if (value.ContainsKey(key4))
			{
				node = root.SelectSingleNode("DefaultRoleID");
				if (node == null)
				{
					node = base.XmlDoc.CreateElement("DefaultRoleID");
					root.AppendChild(node);
				}
				if (string.IsNullOrEmpty(value[key4]))
				{
					root.RemoveChild(node);
				}
				else
				{
					node.InnerText = value[key4];
				}
			}
			if (value.ContainsKey(key5))
			{
				node = root.SelectSingleNode("SendRegisterMail");
				if (node == null)
				{
					node = base.XmlDoc.CreateElement("SendRegisterMail");
					root.AppendChild(node);
				}
				if (string.IsNullOrEmpty(value[key5]))
				{
					root.RemoveChild(node);
				}
				else
				{
					node.InnerText = value[key5];
				}
			}
			if (value.ContainsKey(key7))
			{
				node = root.SelectSingleNode("RegisterMailSubject");
				if (node == null)
				{
					node = base.XmlDoc.CreateElement("RegisterMailSubject");
					root.AppendChild(node);
				}
				if (string.IsNullOrEmpty(value[key7]))
				{
					root.RemoveChild(node);
				}
				else
				{
					node.InnerText = value[key7];
				}
			}
			if (value.ContainsKey(key6))
			{
				node = root.SelectSingleNode("RegisterMailBody");
				if (node == null)
				{
					node = base.XmlDoc.CreateElement("RegisterMailBody");
					root.AppendChild(node);
				}
				if (string.IsNullOrEmpty(value[key6]))
				{
					root.RemoveChild(node);
				}
				else
				{
					// Setting InnerText replaces any earlier content with a single text node.
					// Markup characters such as < and & in a mail body are escaped when the
					// document is saved.
					node.InnerText = value[key6];
				}
			}
			if (value.ContainsKey(key9))
			{
				node = root.SelectSingleNode("RegisterAgreement");
				if (node == null)
				{
					node = base.XmlDoc.CreateElement("RegisterAgreement");
					root.AppendChild(node);
				}
				if (string.IsNullOrEmpty(value[key9]))
				{
					root.RemoveChild(node);
				}
				else
				{
					node.InnerText = value[key9];
				}
			}
			if (value.ContainsKey(key8))
			{
				node = root.SelectSingleNode("IsNeedToCheck");
				if (node == null)
				{
					node = base.XmlDoc.CreateElement("IsNeedToCheck");
					root.AppendChild(node);
				}
				if (string.IsNullOrEmpty(value[key8]))
				{
					root.RemoveChild(node);
				}
				else
				{
					node.InnerText = value[key8];
				}
			}
            if (value.ContainsKey(key204))
            {
                node = root.SelectSingleNode("ServiceThumbnailWidth");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("ServiceThumbnailWidth");
                    root.AppendChild(node);
                }
                // Example: value {"P2086_8_204": ""} removes ServiceThumbnailWidth.
                // GetBasicSettings then returns "100" for that key, not empty text.
                if (string.IsNullOrEmpty(value[key204]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value[key204];
                }
            }
            if (value.ContainsKey(key205))
            {
                node = root.SelectSingleNode("ServiceThumbnailHeight");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("ServiceThumbnailHeight");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value[key205]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value[key205];
                }
            }
            if (value.ContainsKey(key201))
            {
                node = root.SelectSingleNode("ServiceThumbnailFolder");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("ServiceThumbnailFolder");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value[key201]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value[key201];
                }
            }
            if (value.ContainsKey(key202))
            {
                node = root.SelectSingleNode("ServicePictureFolder");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("ServicePictureFolder");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value[key202]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value[key202];
                }
            }
            if (value.ContainsKey(key203))
            {
                node = root.SelectSingleNode("TaxRate");
                if (node == null)
                {
                    node = base.XmlDoc.CreateElement("TaxRate");
                    root.AppendChild(node);
                }
                if (string.IsNullOrEmpty(value[key203]))
                {
                    root.RemoveChild(node);
                }
                else
                {
                    node.InnerText = value[key203];
                }
            }
        }
	
	
		/// <summary>
		/// Rebuilds the same path as the constructor and ensures the folder exists before writing.
		/// It then overwrites instance.config with the whole in-memory document.
		/// </summary>
		public void Save()
		{
			string physicalFolder = this.Manager.MapPath(base.Manager.GetDataPath(base.InstanceID,base.Lang));
			this.Manager.MakeSureFolderExist(physicalFolder);

			string filePath = physicalFolder + @"instance.config";

			XmlDoc.Save(filePath);
		}
    }
}
