/*
 * Serves HTTP requests for product category records: add, modify, delete, move, list, looking up
 * an inner ID from a Guid, and uploading a picture. The Name, Picture and meta fields use column
 * keys with the current Lang appended, so each language has its own values. After each change, a
 * private SmartUpdate calls the base SmartUpdate for the changed category and then for each parent
 * found by following the parent key. Picture files live under the instance's data path in a
 * product_category folder. A file is deleted only when its path resolves inside that folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.IO;
using QuanoRen.HostModule.Dal;
using QuanoRen;

namespace QuanoRen.HostModule.Bll
{
    public class ProductCategory : DbObjectBase, IProductCategory
    {
        public ProductCategory(int instanceID, string lang, bool checkRight, string database) :
            base(instanceID, lang, checkRight, database)
        {
        }

        #region IService Members

        /// <summary>
        /// Dispatches on the Operation query value and throws lang_header_param for any value it
        /// does not handle. Add returns the new Guid, List a DataTable, GetInnerIDFromGuid an int,
        /// and the other branches null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;
            string operation = context.Request.QueryString["Operation"];
            switch (operation)
            {
                case "Add":
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string formItem = null;

                    formItem = context.Request.Form["ParentID"];
                    if (formItem != null) { item["P1900_5_83"] = formItem; }

                    formItem = context.Request.Form["Name"];
                    // The key gets this.Lang appended, so the Name posted under one language is
                    // stored apart from the Names of other languages. Picture and both meta fields
                    // follow the same rule.
                    if (formItem != null) { item["P1900_5_84" + this.Lang] = formItem; }

                    formItem = context.Request.Form["Kind"];
                    if (formItem != null) { item["P1900_5_85"] = formItem; }

                    formItem = context.Request.Form["Picture"];
                    if (formItem != null) { item["P1900_5_86" + this.Lang] = formItem; }

                    formItem = context.Request.Form["MetaKeywords"];
                    if (formItem != null) { item["P1900_5_87" + this.Lang] = formItem; }

                    formItem = context.Request.Form["MetaDescription"];
                    if (formItem != null) { item["P1900_5_88" + this.Lang] = formItem; }

                    formItem = context.Request.Form["IsRecommended"];
                    if (formItem != null) { item["P1900_5_94"] = formItem; }

                    formItem = context.Request.Form["IsHeld"];
                    if (formItem != null) { item["P1900_5_95"] = formItem; }


                    // Only fields present in the form are placed in the dictionary, and Add gives
                    // the ID a new Guid when none was posted.
                    returnValue = this.Add(item);
                    break;

                case "Modify":
                    int id2 = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string formItem2 = null;

                    formItem2 = context.Request.Form["ParentID"];
                    if (formItem2 != null) { changes["P1900_5_83"] = formItem2; }

                    formItem2 = context.Request.Form["Name"];
                    if (formItem2 != null) { changes["P1900_5_84" + this.Lang] = formItem2; }

                    formItem2 = context.Request.Form["Kind"];
                    if (formItem2 != null) { changes["P1900_5_85"] = formItem2; }

                    formItem2 = context.Request.Form["Picture"];
                    if (formItem2 != null) { changes["P1900_5_86" + this.Lang] = formItem2; }

                    formItem2 = context.Request.Form["MetaKeywords"];
                    if (formItem2 != null) { changes["P1900_5_87" + this.Lang] = formItem2; }

                    formItem2 = context.Request.Form["MetaDescription"];
                    if (formItem2 != null) { changes["P1900_5_88" + this.Lang] = formItem2; }

                    formItem2 = context.Request.Form["IsRecommended"];
                    if (formItem2 != null) { changes["P1900_5_94"] = formItem2; }

                    formItem2 = context.Request.Form["IsHeld"];
                    if (formItem2 != null) { changes["P1900_5_95"] = formItem2; }


                    this.Modify(id2, changes);
                    break;

                case "Delete":
                    // Unlike the invoice Delete, only one numeric ID is accepted here. A missing
                    // ID converts to 0.
                    int id3 = Convert.ToInt32(context.Request.QueryString["ID"]);
                    this.Delete(id3);
                    break;

                case "Move":
                    // The From and To values go unchanged to the Dal's Move. Missing values
                    // convert to 0.
                    int from = Convert.ToInt32(context.Request.QueryString["From"]);
                    int to = Convert.ToInt32(context.Request.QueryString["To"]);
                    this.Move(from, to);
                    break;

                case "List":
                    string numericString = null;

                    int page = -1;
                    numericString = context.Request.QueryString["Page"];
                    if (numericString != null) { page = Convert.ToInt32(numericString); }

                    int pageSize = -1;
                    numericString = context.Request.QueryString["PageSize"];
                    if (numericString != null) { pageSize = Convert.ToInt32(numericString); }

                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];
                    returnValue = this.List(page, pageSize, condition, sort);
                    break;

                case "GetInnerIDFromGuid":
                    // The ID must be a Guid string here. A missing or malformed value makes the
                    // Guid constructor throw.
                    Guid guid = new Guid(context.Request.QueryString["ID"]);
                    returnValue = this.GetInnerIDFromGuid(guid);
                    break;

                default:
                    throw new Exception("lang_header_param");
            }

            return returnValue;
        }

        /// <summary>
        /// The upload hook reads Operation from the current request, not from a parameter.
        /// UploadPicture is the only accepted value, and any other throws lang_header_param.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];

            switch (operation)
            {
                case "UploadPicture":
                    this.UploadPicture(fieldName, ref uploadFile, isLast);
                    break;

                default:
                    throw new Exception("lang_header_param");
            }

        }
        #endregion
        #region IDal Manually Coded Members

        /// <summary>
        /// Takes either a Guid or an inner ID, because Add passes the new Guid while the other
        /// callers pass an int. Any other type fails the (int) cast. The Dal.Get calls here run no
        /// rights check.
        /// </summary>
        private void SmartUpdate(object id)
        {
            int innerID = 0;
            if (id is Guid)
            {
                innerID = this.Dal.GetInnerIDFromGuid((Guid)id);
            }
            else
            {
                innerID = (int)id;
            }
            base.SmartUpdate("ProductCategory", innerID, null, null, null, false);
            Dictionary<string, object> item = this.Dal.Get(innerID);
            // Follows the parent key from row to row and calls the base SmartUpdate for each
            // ancestor. The walk stops when the value read equals Guid.Empty. For a chain A→B→C,
            // where A is the changed row, the calls cover A, then B, then C, and end when C's
            // parent reads Guid.Empty.
            while (!object.Equals(item["P1900_5_83"], Guid.Empty))
            {
                innerID = this.Dal.GetInnerIDFromGuid((Guid)item["P1900_5_83"]);
                base.SmartUpdate("ProductCategory", innerID, null, null, null,false);
                item = this.Dal.Get(innerID);
            }
            // After the walk, the base SmartUpdate is called once more with every argument set to
            // null.
            base.SmartUpdate(null, null, null, null, null, null);
        }

        #endregion

        #region IDalBase Members

        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        #region IDal Members

        public Dictionary<string, object> Get(object id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        /// <summary>
        /// Works like the invoice Add: the ID is generated or parsed, then the parent key and the
        /// language-specific meta keys are converted. Once the row is stored, SmartUpdate runs with
        /// the new Guid before that Guid is returned.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

            //自动为空的项赋值

            //创建实体的时候默认给一个ID 或者当它传递的ID为空时，给它赋默认值
            if (!item.ContainsKey("P1900_5_81") || item["P1900_5_81"].ToString() == string.Empty)
            {
                // A missing key or one that prints as empty gets a fresh Guid. A non-Guid value is
                // parsed, and an invalid string throws.
                item["P1900_5_81"] = Guid.NewGuid();
            }
            else if (!(item["P1900_5_81"] is Guid))//当ID不为空时并且传递过来的是字符类型，则将其类型转换为Guid类型
            {
                item["P1900_5_81"] = new Guid(item["P1900_5_81"].ToString());

            }

            string guidStr;
            //自动类型转换，多见于创建实体。前台传来的数字、逻辑真假一般总是字符串类型，需要转换为所定义的数据库类型
            if (item.ContainsKey("P1900_5_83"))//存在父目录
            {
                // When a parent is given, an empty string or the text form of Guid.Empty is stored
                // as DBNull.Value. Any other value must parse as a Guid, or the constructor
                // throws.
                guidStr = item["P1900_5_83"].ToString();
                if (guidStr == string.Empty || guidStr == Guid.Empty.ToString())
                {
                    item["P1900_5_83"] = DBNull.Value;
                }
                else//转化为guid类型
                {
                    item["P1900_5_83"] = new Guid(guidStr);
                }
            }

            //将空字符串变为DBNull
            if (item.ContainsKey("P1900_5_87"+this.Lang))
            {
                // Empty meta keywords and descriptions for the current language are stored as
                // DBNull.Value, not as empty strings.
                string temp = (string)item["P1900_5_87" + this.Lang];
                if (String.IsNullOrEmpty(temp))//判断字符串是否不存在
                {
                    item["P1900_5_87" + this.Lang] = DBNull.Value;
                }
            }

            //将空字符串变为DBNull
            if (item.ContainsKey("P1900_5_88" + this.Lang))
            {
                string temp = (string)item["P1900_5_88" + this.Lang];
                if (String.IsNullOrEmpty(temp))//判断字符串是否不存在
                {
                    item["P1900_5_88" + this.Lang] = DBNull.Value;
                }
            }

            //Add
            this.Dal.Add(item);
            // SmartUpdate has to run after Dal.Add, because it reads the new row back through
            // Dal.Get.
            this.SmartUpdate(item["P1900_5_81"]);
            //Return new Guid
            return (Guid)item["P1900_5_81"];
        }

        /// <summary>
        /// Converts only the parent key and the language-specific meta keys, and only when they are
        /// present. Once the Dal has stored the changes, SmartUpdate runs for this row and its
        /// parents.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                // get guid from innerid
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                //validate manage right
                this.ValidateRight("Modify", guid);
            }

            //自动类型转换

            string guidStr;
            //进行转换
            if (changes.ContainsKey("P1900_5_83"))
            {
                guidStr = changes["P1900_5_83"].ToString();
                if (guidStr == string.Empty || guidStr == Guid.Empty.ToString())
                {
                    changes["P1900_5_83"] = DBNull.Value;
                }
                else//转化为guid类型
                {
                    changes["P1900_5_83"] = new Guid(guidStr);
                }
            }

            //将空字符串变为DBNull
            if (changes.ContainsKey("P1900_5_87"+this.Lang))
            {
                string temp = (string)changes["P1900_5_87" + this.Lang];
                if (String.IsNullOrEmpty(temp))//判断字符串是否不存在
                {
                    changes["P1900_5_87" + this.Lang] = DBNull.Value;
                }
            }

            //将空字符串变为DBNull
            if (changes.ContainsKey("P1900_5_88" + this.Lang))
            {
                string temp = (string)changes["P1900_5_88" + this.Lang];
                if (String.IsNullOrEmpty(temp))//判断字符串是否不存在
                {
                    changes["P1900_5_88" + this.Lang] = DBNull.Value;
                }
            }

            //Modify
            this.Dal.Modify(id, changes);
            this.SmartUpdate(id);
        }

        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                // get guid from innerid
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                //validate manage right
                this.ValidateRight("Delete", guid);
            }

            // Get repeats the rights check when CheckRight is set. The picture file is deleted
            // only when three things hold: the stored path starts with '/', it resolves inside the
            // category picture folder, and the mapped file exists.
            Dictionary<string, object> item = this.Get(id);
            string picture = item["P1900_5_86"].ToString();
            if (picture.StartsWith("/") && IsInPictureFolder(picture) && File.Exists(this.Manager.MapPath(picture)))
            {
                File.Delete(this.Manager.MapPath(picture));
            } 
            // SmartUpdate runs before the row is deleted, because it reads this row and its
            // parents through Dal.Get.
            this.SmartUpdate(id);
            this.Dal.Delete(id);
        }

        /// <summary>
        /// SmartUpdate runs for the row at From only after the Dal has moved it. The rights check
        /// uses Guid.Empty instead of a row Guid.
        /// </summary>
        public void Move(int from, int to)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Move", Guid.Empty);
            }

            this.Dal.Move(from, to);
            this.SmartUpdate(from);
        }

        /// <summary>
        /// Forwards paging, filter and sort unchanged, after the "List" rights check.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Returns the Dal's count directly, with no rights check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        #endregion

        #endregion

        /// <summary>
        /// Called in two phases through NortefenUpload, and in both the row ID is read from the
        /// request's ID query value. While isLast is false, uploadFile is rewritten through ref to
        /// the target path under the category picture folder, and that folder is created if it does
        /// not exist. When isLast is true, uploadFile holds the final path. The old picture is
        /// removed, a watermark may be added, and the new path is stored.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("UploadPicture", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }
            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                string path = this.Manager.GetDataPath(this.InstanceID, this.Lang) + 
                    "product_category/";
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(path));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // With UploadFileNameBySystem true, the name is built from the row ID, a
                    // 14-digit local timestamp and the original extension. For example, row 12
                    // with "photo.JPG" becomes path + "12_" + timestamp + ".JPG". Otherwise the
                    // uploaded file name is kept, so an earlier file with the same name is
                    // replaced.
                    uploadFile = path + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                    
                }
                else
                {
                    uploadFile = path + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                Dictionary<string, object> item = this.Dal.Get(id);
                string oldPicture = item["P1900_5_86"].ToString();

                // The old file is kept when its path equals the new one, ignoring case, so
                // re-uploading under the same name does not delete the new file. It is also kept
                // when it is not site-rooted, lies outside the picture folder, or does not exist.
                if (!oldPicture.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && oldPicture.StartsWith("/") && IsInPictureFolder(oldPicture) &&
                    File.Exists(this.Manager.MapPath(oldPicture)))
                {
                    File.Delete(this.Manager.MapPath(oldPicture));
                }
                // A watermark is applied only when the AddWaterMark query value is "true".
                // Convert.ToBoolean treats a missing value as false.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    this.Manager.AddWaterMark(this.Manager.MapPath(uploadFile), this.Lang);
                }

                Dictionary<string, object> modify = new Dictionary<string, object>();
                // The path is written to this language's picture key, and SmartUpdate runs after
                // that write.
                modify["P1900_5_86" + this.Lang] = uploadFile;
                this.Dal.Modify(id, modify);
                this.SmartUpdate(id);
            }
        }

        /// <summary>
        /// Both paths are mapped and expanded to full paths, which resolves any ".." parts, and the
        /// folder is given exactly one trailing separator. The separator keeps a sibling folder
        /// such as product_category2 from passing the prefix test. The comparison ignores case.
        /// </summary>
        private bool IsInPictureFolder(string picture)
        {
            string pictureFolder = Path.GetFullPath(this.Manager.MapPath(this.Manager.GetDataPath(this.InstanceID, this.Lang) +
                "product_category/")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(this.Manager.MapPath(picture)).StartsWith(pictureFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Casts DalBase to the product category Dal interface, so it provides Move as well as the
        /// usual members.
        /// </summary>
        private QuanoRen.HostModule.Dal.IProductCategory Dal
        {
            get { return (QuanoRen.HostModule.Dal.IProductCategory)this.DalBase; }
        }

    }
}
