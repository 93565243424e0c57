/*
 * Stores advertisement types as numbered folders under the module's common/<lang>/type directory,
 * each holding a type.config XML file with ID, Name, Description, DataFileName, DataTemplate and
 * InvokeCode elements, plus optional template.swf and resource files. The numbered folder name is
 * the type's inner ID, and the Guid in type.config links copies of one type across languages.
 * ExecuteService and NortefenUpload read the Operation query value and dispatch to Add, Modify,
 * Delete, List, GetInnerIDFromGuid or UploadTemplate, mapping form fields to P1651_1_4 through
 * P1651_1_8 keys. Get copies a type into the current language on demand; Modify and Delete consult
 * the Position object for types in use. The nested Resource class manages files and subfolders
 * inside one type's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Web;
using System.Xml;
using System.Text.RegularExpressions;

namespace QuanoRen.AdModule.Bll
{
    public partial class Type : ObjectBase, IType
    {
        public Type(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight) { }

        /// <summary>
        /// Routes a service request by the Operation query value; only Add and List return a value,
        /// while Modify and Delete return null, and any other operation throws the
        /// lang_header_param key.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object retValue = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                // Only form fields that were actually posted become keys, so Add writes an empty
                // element for any missing field.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    item["P1651_1_4"] = value;
                }
                value = context.Request.Form["Description"];
                if (value != null)
                {
                    item["P1651_1_5"] = value;
                }
                value = context.Request.Form["DataFileName"];
                if (value != null)
                {
                    item["P1651_1_6"] = value;
                }

                value = context.Request.Form["DataTemplate"];
                if (value != null)
                {
                    item["P1651_1_7"] = value;
                }
                value = context.Request.Form["InvokeCode"];
                if (value != null)
                {
                    item["P1651_1_8"] = value;
                }
                retValue = Add(item);
            }
            else if (operation == "Modify")
            {
                // The inner ID comes from the query string, while the changed values come from the
                // posted form.
                int innerID = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Keys are only added for posted fields, so Modify leaves every unposted element
                // in type.config untouched.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    changes["P1651_1_4"] = value;
                }
                value = context.Request.Form["Description"];
                if (value != null)
                {
                    changes["P1651_1_5"] = value;
                }
                value = context.Request.Form["DataFileName"];
                if (value != null)
                {
                    changes["P1651_1_6"] = value;
                }

                value = context.Request.Form["DataTemplate"];
                if (value != null)
                {
                    changes["P1651_1_7"] = value;
                }
                value = context.Request.Form["InvokeCode"];
                if (value != null)
                {
                    changes["P1651_1_8"] = value;
                }
                Modify(innerID, changes);
            }
            else if (operation == "Delete")
            {
                // ID holds one or more inner IDs joined by '|', e.g. "3|5|" deletes types 3 and 5
                // and skips the empty trailing piece; each Delete can throw, leaving later IDs
                // undeleted.
                string id = context.Request.QueryString["ID"];
                string[] arrID = id.Split('|');
                for (int i = 0; i < arrID.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrID[i]))
                    {
                        Delete(Convert.ToInt32(arrID[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                retValue = HandleCommonList(context);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on a missing or malformed ID, so only well-formed
                // Guid strings reach the lookup.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                retValue=GetInnerIDFromGuid(guid);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return retValue;

        }

        /// <summary>
        /// Upload hook: forwards to UploadTemplate only for the UploadTemplate operation and throws
        /// the lang_header_param key for anything else.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];
            if (operation == "UploadTemplate")
            {
                UploadTemplate(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        /// <summary>
        /// 通过一个Guid获取一个内部id(唯一区别于数据库id)
        /// (提供内部id主要是因为有时候可能没有数据库的配合)
        /// </summary>
        /// <param name="guid">广告类型的全局唯一id</param>
        /// <returns>返回此类型存储在文件系统中的目录名(即引用此类型的编码),0表示没有找到(此时不应抛异常)</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Only the current language's folder is scanned, so a type that exists only under
            // another language yields 0 here.
            string parent = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type");
            if (!Directory.Exists(parent))
            {
                // Creating the folder up front lets the directory scan below run on a fresh
                // install instead of failing.
                Manager.MakeSureFolderExist(parent);
            }
            string[] dirs = Directory.GetDirectories(parent, "*", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < dirs.Length; i++)
            {
                // Strips the parent path and its separator to get the bare folder name, e.g.
                // ".../type/12" becomes "12".
                string dirName = dirs[i].Substring(parent.Length + 1);
                // Only purely numeric folder names count as types, so other folders are ignored.
                if (Regex.IsMatch(dirName, @"^\d+$", RegexOptions.Compiled))
                {
                    string commonConfigFile = dirs[i] + "\\type.config";
                    if (File.Exists(commonConfigFile))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(commonConfigFile);
                        // Reads the first ID element anywhere in the document; this assumes every
                        // type.config written by Add carries one.
                        Guid id = new Guid(doc.SelectSingleNode("//ID").InnerText);
                        if (id == guid)
                        {
                            // Returns on the first match, so if two folders shared a Guid the
                            // first one listed by GetDirectories wins.
                            return Convert.ToInt32(dirName);
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// 通过一个类型内码获取此类型的guid
        /// </summary>
        /// <param name="id">类型内码,如果此id无效应抛出异常</param>
        /// <returns>返回此类型配置文件中的guid，如果没有找到，应抛出异常</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            // The id object is appended to the path as text, so an int 7 and the string "7"
            // resolve to the same folder.
            string configFile = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/"
                    + this.Lang + "/type/" + id + "/type.config");
            if (!File.Exists(configFile))
            {
                // A missing config throws a localisation key with the module namespace attached in
                // Data, the same pattern the other methods use.
                Exception ex = new Exception("lang_ad_type_config_not_exist");
                ex.Data.Add("Namespace", "QuanoRen.AdModule");
                throw ex;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(configFile);
            XmlNode node = doc.SelectSingleNode("//ID");
            return new Guid(node.InnerText);
        }

        ///<summary>
        /// 逻辑：
        ///  1、如果没有,则选择所有，否则如果是Guid类型的，则选择对应Guid的，
        ///     如果不是Guid类型的，则用做内部ID，随后
        ///  2、是否存在对应的对应名称
        ///  3、如果所选择内容的语言与当前语言不一样，则根据当前语言复制一份后，新的语言生效(方便用户迅速修改)
        ///  4、无任何选择或者上面操作后，得到结果：即必定为当前语言的非常具体的类型
        ///  5、读取相关信息后返回
        /// </summary>
        /// <param name="id">如果为Guid类型，则用来选择Guid对应的一行数据；
        ///                  如果不是Guid类型，则当作内部ID来选择一行数据</param>
        /// <returns></returns>
        public Dictionary<string, object> Get(Object id)
        {
            // Right checks run before any file access, passing an empty Guid rather than a
            // specific type.
            if (CheckRight)
            {
                ValidateRight("Get", Guid.Empty);
            }
            XmlDocument doc = new XmlDocument();
            XmlNode node = null;
            string innerID = null;
            string lang = null;
            string SrcDir = null;
            // Three paths lead to innerID, lang and SrcDir: a Guid searches every language, any
            // other non-zero value is an inner ID, and "0" leaves innerID null, which ends in the
            // exception further down.
            if (id is Guid)
            {//选择所有语言，直接用guid比较
                // AllDirectories reaches common/<lang>/type/<id>/type.config for every language,
                // and also any type.config deeper inside a type's resource folders.
                string[] allConfigFiles = Directory.GetFiles(
                    Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common"), 
                    "type.config", 
                    SearchOption.AllDirectories);
                foreach (string filePath in allConfigFiles)
                {
                    doc.Load(filePath);
                    node = doc.SelectSingleNode("//ID");
                    // Each match overwrites the found values, so a match in the current language
                    // stops the loop, and otherwise the last match listed is used.
                    if (object.Equals(id,new Guid(node.InnerText)))
                    {
                        SrcDir = Path.GetDirectoryName(filePath);//源路径
                        // Walking up two folders from common/<lang>/type/<id> reaches the <lang>
                        // folder, whose name is the language.
                        lang = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(SrcDir)));
                        innerID = Path.GetFileName(SrcDir);
                        if (lang == this.Lang)
                        {//即当前语言下
                            break;
                        }
                    }
                }
            }
            else if (id.ToString() != "0")
            {
                innerID = id.ToString();
                // When this folder exists, lang stays null, so no copy happens and the current
                // language's config is read directly.
                string curLangSrcDir = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + innerID);
                if (!Directory.Exists(curLangSrcDir))
                {//并不存在当前语言下的对应数据                 
                    //找到对应目录
                    string[] allConfigFiles = Directory.GetFiles(
                        Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common"), 
                        "type.config",
                        SearchOption.AllDirectories);
                    foreach (string filePath in allConfigFiles)
                    {
                        string CurPath = Path.GetDirectoryName(filePath);
                        // Matching is by folder name only, so the first language folder listed
                        // with that number is taken as the source.
                        if (innerID == Path.GetFileName(CurPath))
                        {
                            SrcDir = CurPath;
                            lang = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(SrcDir)));
                            break;
                        }
                    }
                    //如果找到的这个数据的语言不是当前语言,则需要复制数据
                }
            }
            //找到以后,与当前语言比较,如果语言不一样则复制一份后继续
            if (lang != null && lang != this.Lang)
            {
                string DstDir = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + innerID);
                // If the number is taken in this language, the next free number is used, e.g.
                // source 3 with folders 3 and 4 already present becomes 5; the copy keeps the
                // source Guid.
                int newID = Convert.ToInt32(innerID);
                while (Directory.Exists(DstDir))
                {//当前语言下此内码已被其他类型占用,换用新内码
                    newID++;
                    innerID = newID.ToString();
                    DstDir = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + innerID);
                }
                List<string> files = new List<string>();
                // Collects all non-hidden, non-system files under the source folder, including
                // resource subfolders, so the copy carries the whole type.
                FindAllFile(files, SrcDir);
                foreach (string file in files)
                {
                    // Rebuilds each path relative to the source folder under DstDir, e.g.
                    // SrcDir\img\a.png becomes DstDir\img\a.png.
                    string name = DstDir + file.Substring(SrcDir.Length);
                    Manager.MakeSureFolderExist(Path.GetDirectoryName(name));
                    File.Copy(file, name);
                }
            }
            //复制之后就之余当前语言下的数据了
            if (innerID==null) 
            {
                Exception ex = new Exception("lang_ad_type_directory_not_exist");
                ex.Data.Add("Namespace", "QuanoRen.AdModule");
                throw ex;
            }
            // From here innerID always names a folder in the current language, either the original
            // or the fresh copy.
            string tmpDir = Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + innerID;
            string configFile = Manager.MapPath(tmpDir + @"\type.config");
            doc.Load(configFile);
            Dictionary<string, object> retValue = new Dictionary<string, object>();
            // The returned inner ID is the current-language folder number, which can differ from
            // the id passed in after a copy.
            retValue["P1651_1_3"] = Convert.ToInt32(innerID);//内码
            node = doc.SelectSingleNode("//ID");
            retValue["P1651_1_2"] = new Guid(node.InnerText);//guid
            // Absent elements are returned as empty strings so callers always find all five text
            // keys.
            node = doc.SelectSingleNode("//Name");
            if (node != null)
            {
                retValue["P1651_1_4"] = node.InnerText;
            }
            else
            {
                retValue["P1651_1_4"] = string.Empty;
            }
            node = doc.SelectSingleNode("//Description");
            if (node != null)
            {
                retValue["P1651_1_5"] = node.InnerText;
            }
            else
            {
                retValue["P1651_1_5"] = string.Empty;
            }
            node = doc.SelectSingleNode("//DataFileName");
            if (node != null)
            {
                retValue["P1651_1_6"] = node.InnerText;
            }
            else
            {
                retValue["P1651_1_6"] = string.Empty;
            }
            node = doc.SelectSingleNode("//DataTemplate");
            if (node != null)
            {
                retValue["P1651_1_7"] = node.InnerText;
            }
            else
            {
                retValue["P1651_1_7"] = string.Empty;
            }
            node = doc.SelectSingleNode("//InvokeCode");
            if (node != null)
            {
                retValue["P1651_1_8"] = node.InnerText;
            }
            else
            {
                retValue["P1651_1_8"] = string.Empty;
            }
            // P1651_1_9 holds the template's virtual path, not the mapped disk path, or empty when
            // no template.swf has been uploaded.
            if (File.Exists(Manager.MapPath(tmpDir + "/template.swf")))
            {//如果有模板，返回模板的文件名
                retValue["P1651_1_9"] = tmpDir + "/template.swf";
            }
            else
            {
                retValue["P1651_1_9"] = string.Empty;
            }
            return retValue;
        }

        /// <summary>
        /// Creates a new type folder in the current language and returns the Guid generated for it.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", System.Guid.Empty);
            }
            string parent = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type");
            if (!Directory.Exists(parent))
            {
                Manager.MakeSureFolderExist(parent);
            }
            int name = 0;
            // Finds the highest numeric folder name and adds one, e.g. folders 1, 2, 7 and "tmp"
            // give 8, and an empty folder gives 1; gaps such as 3 to 6 are not reused.
            string[] dirs = Directory.GetDirectories(parent, "*", SearchOption.TopDirectoryOnly);

            foreach (string dir in dirs)
            {
                string dirName = dir.Substring(parent.Length + 1);
                if (Regex.IsMatch(dirName, @"^\d+$", RegexOptions.Compiled))
                {
                    //记录字符串数字产生的最大值
                    int value = Convert.ToInt32(dirName);
                    if (value > name)
                    {
                        name = value;
                    }
                }
            }
            name = name + 1;//在其基础上加1产生一个新编码
            XmlDocument doc = new XmlDocument();
            // Element order written here is ID, Name, Description, DataFileName, DataTemplate,
            // InvokeCode; the readers locate each element by name, not by position.
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration></configuration>");
            XmlNode node = null;
            // A fresh Guid per type is what later ties its per-language copies together in Get and
            // Delete.
            Guid guid = Guid.NewGuid();
            node = doc.CreateElement("ID");
            node.InnerText = guid.ToString();
            doc.DocumentElement.AppendChild(node);
            node = doc.CreateElement("Name");
            if (item.ContainsKey("P1651_1_4"))
            {
                node.InnerText = item["P1651_1_4"].ToString();
            }
            doc.DocumentElement.AppendChild(node);
            node = doc.CreateElement("Description");
            if (item.ContainsKey("P1651_1_5"))
            {
                node.InnerText = item["P1651_1_5"].ToString();
            }
            doc.DocumentElement.AppendChild(node);
            node = doc.CreateElement("DataFileName");
            if (item.ContainsKey("P1651_1_6"))
            {
                node.InnerText = item["P1651_1_6"].ToString();
            }
            doc.DocumentElement.AppendChild(node);
            node = doc.CreateElement("DataTemplate");
            if (item.ContainsKey("P1651_1_7"))
            {
                node.InnerText = item["P1651_1_7"].ToString();
            }
            doc.DocumentElement.AppendChild(node);
            node = doc.CreateElement("InvokeCode");
            if (item.ContainsKey("P1651_1_8"))
            {
                node.InnerText = item["P1651_1_8"].ToString();
            }
            doc.DocumentElement.AppendChild(node);
            // The folder is created before saving because XmlDocument.Save does not create missing
            // folders.
            Manager.MakeSureFolderExist(parent + "\\" + name); //确保目录存在
            doc.Save(parent + "\\" + name + "\\type.config");
            return guid;
        }

        /// <summary>
        /// Edits only the current language's copy of the type; other language folders sharing the
        /// Guid are not changed.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                ValidateRight("Modify", System.Guid.Empty);
            }
            string filePath = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") 
                + "common/" + this.Lang + "/type/" + id + "/type.config");
            if (!File.Exists(filePath))
            {
                Exception ex = new Exception("lang_ad_type_config_not_exist");
                ex.Data.Add("Namespace", "QuanoRen.AdModule");
                throw ex;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            XmlNode node = null;
            if (changes.ContainsKey("P1651_1_4"))
            {
                node = doc.SelectSingleNode("//Name");
                // Missing elements are created and appended, so configs lacking a field still
                // accept a change to it.
                if (node == null)
                {
                    node = doc.CreateElement("Name");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1651_1_4"].ToString();
            }
            if (changes.ContainsKey("P1651_1_5"))
            {
                node = doc.SelectSingleNode("//Description");
                if (node == null)
                {
                    node = doc.CreateElement("Description");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1651_1_5"].ToString();
            }
            if (changes.ContainsKey("P1651_1_6"))
            {
                node = doc.SelectSingleNode("//DataFileName");
                if (node == null)
                {
                    node = doc.CreateElement("DataFileName");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1651_1_6"].ToString();
            }
            if (changes.ContainsKey("P1651_1_7"))
            {
                node = doc.SelectSingleNode("//DataTemplate");
                if (node == null)
                {
                    node = doc.CreateElement("DataTemplate");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1651_1_7"].ToString();
            }
            if (changes.ContainsKey("P1651_1_8"))
            {
                node = doc.SelectSingleNode("//InvokeCode");
                if (node == null)
                {
                    node = doc.CreateElement("InvokeCode");
                    doc.DocumentElement.AppendChild(node);
                }
                node.InnerText = changes["P1651_1_8"].ToString();
            }
            // The config is saved before positions are refreshed so cache generation can read the
            // new values.
            doc.Save(filePath);
			
			// Lists every position whose P1651_4_12 equals this type's Guid (page and size -1 mean
			// no paging) and calls GenerateCacheFile with each row's P1651_4_11 value.
			using (IPosition instance = (IPosition)Manager.CreateObject("Position", this.InstanceID, this.Lang, false))
			{
				DataTable dt = instance.List(-1, -1, "P1651_4_12=" + doc.SelectSingleNode("//ID").InnerText, null);
				foreach (DataRow row in dt.Rows)
				{
					instance.GenerateCacheFile(Convert.ToInt32(row["P1651_4_11"]));
				}
			}
        }

        public void Delete(int id)
        {
            #region 确保没有被引用（即使删除也不会好）
            // Looking up the Guid first means a missing type.config throws before the right check,
            // and the right check receives this type's Guid rather than an empty one.
            Guid typeID = GetGuidFromInnerID(id);
            if (CheckRight)
            {
                ValidateRight("Delete", typeID);
            }
            //首先判断类型是否已被引用
            using (IPosition instance = (IPosition)Manager.CreateObject("Position", this.InstanceID, this.Lang))
            {
                // Fetches at most one referencing position; any row at all blocks the delete with
                // the lang_ad_type_cant_delete key.
                DataTable dt = instance.List(1, 1, "P1651_4_12=" + typeID, null);
                if (dt.Rows.Count > 0)
                {
                    Exception ex = new Exception("lang_ad_type_cant_delete");
                    ex.Data.Add("Namespace", "QuanoRen.AdModule");
                    throw ex;
                }
            }
            #endregion

            //删除此类型(同一Guid)在各语言下的目录
            string parent = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common");
            // Scans every type.config under common so the copies Get made in other languages are
            // removed too.
            string[] dirs = Directory.GetFiles(parent, "type.config", SearchOption.AllDirectories);

            foreach (string dir in dirs)
            {
                string sdir = Path.GetDirectoryName(dir);
                XmlDocument doc = new XmlDocument();
                doc.Load(dir);
                // Deletion is by Guid match, not folder number, so a copy renumbered during Get is
                // still found.
                if (typeID == new Guid(doc.SelectSingleNode("//ID").InnerText))
                {
                    Manager.DeleteFolder(sdir, true);
                }
            }

        }
        /// <summary>
        /// Builds a table from the current language's numeric type folders that contain a
        /// type.config, in the order GetDirectories returns them.
        /// </summary>
        public DataTable List(int page, int pageSize, Dictionary<string, object> condition, Dictionary<string, string> sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", System.Guid.Empty);
            }
            string parent = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type");
            if (!Directory.Exists(parent))
            {
                Manager.MakeSureFolderExist(parent);
            }
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("P1651_1_2", typeof(Guid));
            dataTable.Columns.Add("P1651_1_3", typeof(int));
            dataTable.Columns.Add("P1651_1_4", typeof(string));
            dataTable.Columns.Add("P1651_1_5", typeof(string));
            dataTable.Columns.Add("P1651_1_6", typeof(string));
            dataTable.Columns.Add("P1651_1_7", typeof(string));
            dataTable.Columns.Add("P1651_1_8", typeof(string));
            int currentRecord = 0;
            int AvailableRecord = 0;
            // Rows to skip before the requested page, e.g. page 3 with pageSize 10 gives 20.
            int start = (page - 1) * pageSize;
            //列出所有目录，从目录名判断条件(筛选、分页)
            string[] dirs = Directory.GetDirectories(parent, "*", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < dirs.Length; i++)
            {
                string name = dirs[i].Substring(parent.Length + 1);
                if (Regex.IsMatch(name, @"^\d+$", RegexOptions.Compiled))
                {
                    string commonConfigFile = dirs[i] + "\\type.config";
                    if (File.Exists(commonConfigFile))
                    {
                        int id = Convert.ToInt32(name);
                        XmlDocument doc = new XmlDocument();
                        doc.Load(commonConfigFile);
                        XmlNode node = null;
                        Guid iD = new Guid(doc.SelectSingleNode("//ID").InnerText);
                        // The only supported filter is P1651_1_2; a string value is converted to a
                        // Guid and stored back into the caller's dictionary, and a malformed
                        // string throws.
                        if (condition != null && condition.ContainsKey("P1651_1_2"))
                        {
                            if (!(condition["P1651_1_2"] is Guid))
                            {
                                condition["P1651_1_2"] = new Guid(condition["P1651_1_2"].ToString());
                            }
                            if ((Guid)condition["P1651_1_2"] != iD)
                            {
                                continue;
                            }
                        }
                        // A pageSize of -1 turns paging off and returns every matching row;
                        // skipping counts only rows that passed the Guid filter.
                        if (pageSize != -1)
                        {
                            //根据服务器上存储的顺序读取
                            if (currentRecord < start)
                            {
                                currentRecord++;
                                continue;
                            }
                            // Stops after pageSize rows have been added, e.g. page 2 size 10 skips
                            // 10 matches and then adds the next 10.
                            if (AvailableRecord == pageSize)
                            {
                                break;
                            }                            
                        }
                        DataRow dataRow = dataTable.NewRow();
                        dataRow["P1651_1_2"] = iD;
                        dataRow["P1651_1_3"] = id;
                        node = doc.SelectSingleNode("//Name");
                        if (node == null)
                        {
                            dataRow["P1651_1_4"] = string.Empty;
                        }
                        else
                        {
                            dataRow["P1651_1_4"] = node.InnerText;
                        }
                        node = doc.SelectSingleNode("//Description");
                        if (node == null)
                        {
                            dataRow["P1651_1_5"] = string.Empty;
                        }
                        else
                        {
                            dataRow["P1651_1_5"] = node.InnerText;
                        }
                        node = doc.SelectSingleNode("//DataFileName");
                        if (node == null)
                        {
                            dataRow["P1651_1_6"] = string.Empty;
                        }
                        else
                        {
                            dataRow["P1651_1_6"] = node.InnerText;
                        }

                        node = doc.SelectSingleNode("//DataTemplate");
                        if (node == null)
                        {
                            dataRow["P1651_1_7"] = string.Empty;
                        }
                        else
                        {
                            dataRow["P1651_1_7"] = node.InnerText;
                        }
                        node = doc.SelectSingleNode("//InvokeCode");
                        if (node == null)
                        {
                            dataRow["P1651_1_8"] = string.Empty;
                        }
                        else
                        {
                            dataRow["P1651_1_8"] = node.InnerText;
                        }
                        dataTable.Rows.Add(dataRow);
                        AvailableRecord++;
                    }
                }
            }
            return dataTable;
        }
        /// <summary>
        /// Parses a text condition such as "P1651_1_2=&lt;guid&gt; and X=1" into key/value pairs
        /// split on " and " or " AND " and then on '='.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            Dictionary<string, object> condition2 = null;
            if (!string.IsNullOrEmpty(condition))
            {
                condition2 = new Dictionary<string, object>();
                string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string express in conditions)
                {
                    string[] keyValue = express.Split(new char[] { '=' });
                    // A part without '=' throws IndexOutOfRange, and a repeated key keeps its last
                    // value.
                    condition2[keyValue[0]] = keyValue[1];
                }
            }
            return List(page, pageSize, condition2, null);
        }

        /// <summary>
        /// Counts by listing without paging, so every matching type.config is loaded.
        /// </summary>
        public int GetRecordCount(Dictionary<string, object> condition)
        {
            DataTable dt = List(-1, -1, condition, null);
            return dt.Rows.Count;
        }

        public int GetRecordCount(string condition)
        {
            Dictionary<string, object> condition2 = null;
            if (!string.IsNullOrEmpty(condition))
            {
                condition2 = new Dictionary<string, object>();
                string[] conditions = condition.Split(new string[] { " and ", " AND " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string express in conditions)
                {
                    string[] keyValue = express.Split(new char[] { '=' });
                    condition2[keyValue[0]] = keyValue[1];
                }
            }
            return GetRecordCount(condition2);
        }

        /// <summary>
        /// Called by the upload pipeline; when isLast is false it sets the destination virtual path
        /// in uploadFile, and when isLast is true it does nothing.
        /// </summary>
        public void UploadTemplate(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadTemplate", Guid.Empty);
            }
            HttpRequest request = HttpContext.Current.Request;
            int typeID = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                string virtualPath = Manager.GetModulePath("QuanoRen.AdModule")
                    + "common/" + this.Lang + "/type/" + typeID + "/";
                // Ensures common/<lang>/type/<ID>/ exists before the upload writes into it.
                Manager.MakeSureFolderExist(Manager.MapPath(virtualPath));
                // Convert.ToBoolean on a missing value yields false, so the client's file name is
                // kept by default; true stores the file as template.swf, the name Get reports as
                // the template.
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = virtualPath + "template.swf";
                }
                else
                {
                    // GetFileName drops any client-supplied folder part, keeping the upload inside
                    // the type folder.
                    uploadFile = virtualPath + Path.GetFileName(uploadFile);
                }
            }
        }

        /// <summary>
        /// Recursively appends full paths of every file under path that is neither hidden nor
        /// system; subfolders are recursed into regardless of their own attributes.
        /// </summary>
        public void FindAllFile(List<String> files, string path)
        {
            DirectoryInfo root = new DirectoryInfo(path);
            FileInfo[] fileInfos = root.GetFiles();
            for (int i = 0; i < fileInfos.Length; i++)
            {
                if ((fileInfos[i].Attributes & FileAttributes.System) != FileAttributes.System
                    && (fileInfos[i].Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    files.Add(fileInfos[i].FullName);
                }
            }
            DirectoryInfo[] dirs = root.GetDirectories("*.*");
            foreach (DirectoryInfo dir in dirs)
            {
                FindAllFile(files, dir.FullName);
            }
        }
        /// <summary>
        /// Manages the contents of one type folder in the current language: listing, deleting and
        /// uploading files, and listing, adding and deleting subfolders.
        /// </summary>
        public class Resource : ObjectBase, AdModule.Type.IResource
        {
            public Resource(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight)
            { }

            /// <summary>
            /// Dispatches DeleteFile, DeleteFolder and AddFolder from query values TypeID,
            /// FolderName and FileName; all return null and any other operation throws the
            /// lang_header_param key.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object retValue = null;
                string operation = context.Request.QueryString["Operation"];
                if (operation == "DeleteFile")
                {
                    int typeID = Convert.ToInt32(context.Request.QueryString["TypeID"]);
                    string folderName = context.Request.QueryString["FolderName"];
                    string fileName = context.Request.QueryString["FileName"];
                    DeleteFile(typeID, folderName, fileName);
                }
                else if (operation == "DeleteFolder")
                {
                    int typeID = Convert.ToInt32(context.Request.QueryString["TypeID"]);
                    string folderName = context.Request.QueryString["FolderName"];
                    DeleteFolder(typeID, folderName);
                }
                else if (operation == "AddFolder")
                {
                    int typeID = Convert.ToInt32(context.Request.QueryString["TypeID"]);
                    string folderName = context.Request.QueryString["FolderName"];
                    AddFolder(typeID, folderName);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
                return retValue;

            }

            /// <summary>
            /// Accepts only the Upload operation; other operations throw the lang_header_param key.
            /// </summary>
            public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
            {
                string operation = HttpContext.Current.Request.QueryString["Operation"];
                if (operation == "Upload")
                {
                    Upload(fieldName, ref uploadFile, isLast);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }
            }

            /// <summary>
            /// Lists file names directly inside the given subfolder, with an empty folderName
            /// meaning the type folder itself.
            /// </summary>
            public DataTable ListFile(int typeID, string folderName)
            {
                if (CheckRight)
                {
                    ValidateRight("ListFile", System.Guid.Empty);
                }
                DataTable result = new DataTable();
                result.Columns.Add("P1651_2_1");
                string path = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + typeID + "/" + folderName);
                if (!Directory.Exists(path))
				{
					Exception ex = new Exception("lang_ad_type_path_cant_find");
					ex.Data.Add("Namespace", "QuanoRen.AdModule");
					// Data keys 1 and 2 carry the type ID and folder name alongside the message
					// key.
					ex.Data.Add(1, typeID);
					ex.Data.Add(2, folderName);
                    throw ex;
				}
                string[] files = Directory.GetFiles(path, "*", SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
					string fileName = Path.GetFileName(file);
					// The config and template files are hidden from the listing, e.g. a type
					// folder holding type.config, template.swf and a.png yields only a.png.
					if (fileName == "type.config" || fileName == "template.swf") continue;
                    DataRow dr = result.NewRow();
                    dr["P1651_2_1"] = fileName;
                    result.Rows.Add(dr);
                }
                return result;

            }

            public void DeleteFile(int typeID, string folderName, string fileName)
            {
                if (CheckRight)
                {
                    ValidateRight("DeleteFile", System.Guid.Empty);
                }
                // The type folder is used as the boundary that IsInside checks the target path
                // against.
                string root = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + typeID);
                string path = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + typeID + "/" + folderName + "/" + fileName);
                // The target must resolve inside the type folder and be an existing file;
                // otherwise the same not-found key is thrown.
                if (!IsInside(root, path) || !File.Exists(path))
				{
					Exception ex = new Exception("lang_ad_type_path_cant_find");
					ex.Data.Add("Namespace", "QuanoRen.AdModule");
					ex.Data.Add(1, typeID);
					ex.Data.Add(2, folderName+"/"+fileName);
                    throw ex;
				}
                File.Delete(path);
            }

            public DataTable ListFolder(int typeID)
            {
                if (CheckRight)
                {
                    ValidateRight("ListFolder", System.Guid.Empty);
                }
                DataTable result = new DataTable();
                result.Columns.Add("P1651_2_1");
                string path = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + typeID);
                if (!Directory.Exists(path))
                {
                    Exception ex = new Exception("lang_ad_type_path_cant_find");
                    ex.Data.Add("Namespace", "QuanoRen.AdModule");
                    ex.Data.Add(1, typeID);
                    ex.Data.Add(2, string.Empty);
                    throw ex;
                }
                // AllDirectories returns nested folders too, at every depth.
                string[] dirs = Directory.GetDirectories(path, "*", SearchOption.AllDirectories);
                foreach (string dir in dirs)
                {
                    // Returns paths relative to the type folder with forward slashes, e.g.
                    // .../type/3/img/a becomes "/img/a".
                    string dirName = dir.Substring(path.Length).Replace('\\', '/');
                    DataRow dr = result.NewRow();
                    dr["P1651_2_1"] = dirName;
                    result.Rows.Add(dr);
                }
                return result;
            }

            public void DeleteFolder(int typeID, string folderName)
            {
                if (CheckRight)
                {
                    ValidateRight("DeleteFolder", System.Guid.Empty);
                }
                string root = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + typeID);
                string path = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + typeID + "/" + folderName);
                // A folderName that resolves to the type folder itself still passes this check,
                // since IsInside treats an equal path as inside.
                if (!IsInside(root, path) || !Directory.Exists(path))
                {
                    Exception ex = new Exception("lang_ad_type_path_cant_find");
                    ex.Data.Add("Namespace", "QuanoRen.AdModule");
                    ex.Data.Add(1, typeID);
                    ex.Data.Add(2, folderName);
                    throw ex;
                }
                Manager.DeleteFolder(path, true);
            }

            /// <summary>
            /// Requires the type folder to exist and then creates folderName beneath it, including
            /// any intermediate folders the path names.
            /// </summary>
            public void AddFolder(int typeID, string folderName)
            {
                if (CheckRight)
                {
                    ValidateRight("AddFolder", System.Guid.Empty);
                }
                string path = Manager.MapPath(Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + typeID + "/");
                if (!Directory.Exists(path))
                {
                    Exception ex = new Exception("lang_ad_type_path_cant_find");
                    ex.Data.Add("Namespace", "QuanoRen.AdModule");
                    ex.Data.Add(1, typeID);
                    ex.Data.Add(2, string.Empty);
                    throw ex;
                }
                Manager.MakeSureFolderExist(path + folderName);
            }

            /// <summary>
            /// Like UploadTemplate, only the isLast false call sets the destination path; TypeID
            /// and FolderName come from the query string.
            /// </summary>
            public void Upload(string fieldName, ref string uploadFile, bool isLast)
            {
                if (CheckRight)
                {
                    ValidateRight("Upload", Guid.Empty);
                }
                HttpRequest request = HttpContext.Current.Request;
                int typeID = Convert.ToInt32(request.QueryString["TypeID"]);
                string folderName = request.QueryString["FolderName"];
                if (!isLast)
                {
                    string parent = Manager.GetModulePath("QuanoRen.AdModule") + "common/" + this.Lang + "/type/" + typeID;
                    // Leading slashes are trimmed so Path.Combine joins the name rather than
                    // treating it as rooted, e.g. "/img" becomes img under the type folder.
                    string path = Path.Combine(parent, folderName == null ? "" : folderName.TrimStart('/'));
                    // The target folder must already exist and resolve inside the type folder;
                    // uploads never create folders here.
                    if (!IsInside(Manager.MapPath(parent), Manager.MapPath(path)) || !Directory.Exists(Manager.MapPath(path)))
                    {
                        Exception ex = new Exception("lang_ad_type_path_cant_find");
                        ex.Data.Add("Namespace", "QuanoRen.AdModule");
                        ex.Data.Add(1, typeID);
                        ex.Data.Add(2, folderName);
                        throw ex;
                    }
                    if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    {
                        // System naming uses a 14-digit local timestamp plus the original
                        // extension.
                        uploadFile = path + "/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                    }
                    else
                    {
                        uploadFile = path + "/" + Path.GetFileName(uploadFile);
                    }
                }
            }

            /// <summary>
            /// Decides whether path lies within root after both are made absolute, compared without
            /// regard to case.
            /// </summary>
            private static bool IsInside(string root, string path)
            {
                // The trailing separator keeps sibling prefixes apart, e.g. root ...\type\3\ does
                // not match ...\type\30\, while a path equal to root still matches.
                string fullRoot = Path.GetFullPath(root).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
