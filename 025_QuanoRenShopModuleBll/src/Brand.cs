/*
 * Serves brand records over HTTP: ExecuteService reads the Operation query parameter, turns the
 * posted form fields into a column dictionary and sends it to Add, Modify, Delete, List or
 * GetInnerIDFromGuid. Each of these checks rights through ValidateRight when CheckRight is set,
 * then calls the data access object. Add and Modify turn empty text values into DBNull before
 * writing. Add, Modify and Delete also call SmartUpdate, which rereads the stored record and hands
 * four of its fields to the base class's SmartUpdate. Logo upload takes two calls: earlier chunks
 * choose the target path under the instance's brand/ data folder, and the final call replaces the
 * old logo file and stores the new path.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Data;

namespace QuanoRen.ShopModule.Bll
{
    /// <summary>
    /// 品牌
    /// </summary>
    public class Brand : DbObjectBase, IBrand
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID">业务对象实例ID</param>
        /// <param name="lang">语言</param>
        /// <param name="checkRight">是否检查权限</param>
        /// <param name="database">数据库</param>
        public Brand(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {
        }

        #region 对象服务

        /// <summary>
        /// Picks the action from the Operation query parameter and returns whatever that action
        /// yields: a Guid for Add, a DataTable for List, an int for GetInnerIDFromGuid, and null
        /// for Modify and Delete. Any other Operation value, including a missing one, throws an
        /// Exception whose message is the resource key lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null; //返回值

            string operation = context.Request.QueryString["Operation"]; //操作代码
            if (operation == "Add")
            {
                //添加
                Dictionary<string, object> item = new Dictionary<string, object>(); //新加项
                // Only fields actually posted are put in the item, so an absent field leaves its
                // column to the database default. Name and Description keys get the current Lang
                // appended, so each language's text goes to its own column.
                string value = null;
                value = context.Request.Form["Name"];
                if (value != null)
                    item["P1896_11_250" + this.Lang] = value;
                value = context.Request.Form["Logo"];
                if (value != null)
                    item["P1896_11_251"] = value;
                value = context.Request.Form["URL"];
                if (value != null)
                    item["P1896_11_252"] = value;
                value = context.Request.Form["Description"];
                if (value != null)
                    item["P1896_11_253" + this.Lang] = value;
                value = context.Request.Form["PageGenerate"];
                if (value != null)
                    item["P1896_11_431"] = value;
                value = context.Request.Form["PageTemplate"];
                if (value != null)
                    item["P1896_11_432"] = value;
                value = context.Request.Form["PageID"];
                if (value != null)
                    item["P1896_11_433"] = value;
                value = context.Request.Form["PageExtension"];
                if (value != null)
                    item["P1896_11_434"] = value;

                // Add creates the record guid itself when none is supplied, so the value returned
                // here is the new record's guid.
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                //修改
                int id = Convert.ToInt32(context.Request.QueryString["ID"]); //编号
                // Uses the same field-to-column mapping as Add, but the dictionary holds only
                // changes; columns whose form field is absent keep their stored values.
                Dictionary<string, object> changes = new Dictionary<string, object>(); //更改项
                string value = null;
                value = context.Request.Form["Name"];
                if (value != null)
                    changes["P1896_11_250" + this.Lang] = value;
                value = context.Request.Form["Logo"];
                if (value != null)
                    changes["P1896_11_251"] = value;
                value = context.Request.Form["URL"];
                if (value != null)
                    changes["P1896_11_252"] = value;
                value = context.Request.Form["Description"];
                if (value != null)
                    changes["P1896_11_253" + this.Lang] = value;
                value = context.Request.Form["PageGenerate"];
                if (value != null)
                    changes["P1896_11_431"] = value;
                value = context.Request.Form["PageTemplate"];
                if (value != null)
                    changes["P1896_11_432"] = value;
                value = context.Request.Form["PageID"];
                if (value != null)
                    changes["P1896_11_433"] = value;
                value = context.Request.Form["PageExtension"];
                if (value != null)
                    changes["P1896_11_434"] = value;

                // Modify returns nothing, so result stays null for this operation.
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                //删除
                string valueForIDNameProperty = context.Request.QueryString["ID"]; //删除安编号

                // The ID parameter may list several records separated by '|'. For example "3|7|"
                // splits into "3", "7" and "", the empty entry is skipped, and records 3 and 7 are
                // deleted one after another, each with its own rights check and SmartUpdate.
                string[] id = valueForIDNameProperty.Split('|');
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                        this.Delete(Convert.ToInt32(id[i]));
                }
            }
            else if (operation == "List")
            {
                // When Page or PageSize is absent, -1 is passed on to the data layer unchanged.
                // Condition and Sort are handed over exactly as received, or null when missing.
                string value = null;
                //列表
                int page = -1; //页码
                value = context.Request.QueryString["Page"];
                if (value != null)
                    page = Convert.ToInt32(value);
                int pageSize = -1; //每页记录数量
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                    pageSize = Convert.ToInt32(value);

                //条件
                string condition = context.Request.QueryString["Condition"];

                //排序
                string sort = context.Request.QueryString["Sort"];

                result = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                //根据全球唯一标识获取业务对象库存编号
                Guid ID = new Guid(context.Request.QueryString["ID"]);
                // The ID parameter must be guid text here; the Guid constructor throws on any
                // other format.
                result = this.GetInnerIDFromGuid(ID);
            }
            else
            {
                //中文解释：参数设定错误
                throw new Exception("lang_header_param");
            }

            // Every branch either sets result or throws, so execution reaches here only after a
            // recognised operation has run.
            return result;
        }

        /// <summary>
        /// Dispatches upload chunks by the Operation query parameter. UploadLogo is the only
        /// operation accepted; any other value throws the same lang_header_param exception as
        /// ExecuteService.
        /// </summary>
        public override void NortefenUpload(string fieldName, ref string uploadFile,
            bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];

            if (operation == "UploadLogo")
            {
                //logo
                this.UploadLogo(fieldName, ref uploadFile, isLast);
            }
            else
            {
                //中文解释：参数设定错误
                throw new Exception("lang_header_param");
            }
        }
        #endregion

        #region 增删改查方法

        #region SmartMethod
        /// <summary>
        /// 智能更新所有使用了该实体的表
        /// </summary>
        /// <param name="id"></param>
        private void SmartUpdate(object id)
        {
            //调用智能更新
            this.Dal.CheckRight = false;
            // Reads the full stored record. Rights checking on the data access object is switched
            // off first, so this read is not blocked, and it is not switched back on here.
            Dictionary<string, object> record = this.Dal.Get(id);
            // Passes the values under P1896_11_433, P1896_11_434, P1896_11_431 and P1896_11_432
            // (the PageID, PageExtension, PageGenerate and PageTemplate form fields) together with
            // the entity name to the base class's SmartUpdate overload.
            base.SmartUpdate("Brand", record["P1896_11_433"], record["P1896_11_434"], record["P1896_11_431"], record["P1896_11_432"]);
            // Then runs the parameterless base SmartUpdate after the brand-specific call above.
            base.SmartUpdate();
        }
        #endregion
        #region API方法

        /// <summary>
        /// 根据编号取得全球唯一标识
        /// </summary>
        /// <param name="guid">从数据库取得的全球唯一标识</param>
        /// <returns>业务对象库存编号</returns>
        public int GetInnerIDFromGuid(System.Guid guid)
        {
            // Maps a record guid to its numeric inner ID, with no rights check.
            return ((QuanoRen.IDalBase)this.Dal).GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 获得记录的全球唯一标识
        /// </summary>
        /// <param name="id">业务对象库存编号</param>
        /// <returns>从数据库取得的全球唯一标识</returns>
        public System.Guid GetGuidFromInnerID(object id)
        {
            // Maps an inner ID to the record guid, with no rights check; Get, Modify and Delete
            // use the same lookup to find the guid they check rights against.
            return ((QuanoRen.IDalBase)this.Dal).GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 根据编号获取一条记录
        /// </summary>
        /// <param name="id">编号</param>
        /// <returns>记录</returns>
        public Dictionary<string, object> Get(object id)
        {
            // 校验权限
            if (this.CheckRight)
            {
                //先取出唯一标识
                System.Guid guid = ((QuanoRen.IDalBase)this.Dal).GetGuidFromInnerID(id);

                //校验权限
                this.ValidateRight("Get", guid);
            }

            // 获取记录
            return ((QuanoRen.IDalBase)this.Dal).Get(id);
        }

        /// <summary>
        /// 添加记录
        /// </summary>
        /// <param name="item">记录</param>
        /// <returns>唯一标识</returns>
        public Guid Add(Dictionary<string, object> item)
        {
            // 校验权限
            if (this.CheckRight)
            {
                //校验权限
                this.ValidateRight("Add", Guid.Empty);
            }

            // 确保唯一标识存在
            if (!item.ContainsKey("P1896_11_248") || item["P1896_11_248"].ToString() == string.Empty)
                item["P1896_11_248"] = Guid.NewGuid(); // 添加唯一标识
            else if (!(item["P1896_11_248"] is System.Guid))
                item["P1896_11_248"] = new Guid(item["P1896_11_248"].ToString());

            // Normalises the optional text columns: a null or empty string becomes DBNull.Value,
            // so the column is written as database NULL rather than "". For example a posted URL
            // of "" is stored as NULL. Each cast assumes the value is a string.
            if (item.ContainsKey("P1896_11_252"))
            {
                string value = (string)item["P1896_11_252"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_11_252"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1896_11_253" + this.Lang))
            {
                string value = (string)item["P1896_11_253" + this.Lang];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_11_253" + this.Lang] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1896_11_431"))
            {
                string value = (string)item["P1896_11_431"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_11_431"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1896_11_432"))
            {
                string value = (string)item["P1896_11_432"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_11_432"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1896_11_433"))
            {
                string value = (string)item["P1896_11_433"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_11_433"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1896_11_434"))
            {
                string value = (string)item["P1896_11_434"];
                if (string.IsNullOrEmpty(value))
                {
                    item["P1896_11_434"] = DBNull.Value;
                }
            }


            // 添加
            ((QuanoRen.IDalBase)this.Dal).Add(item);
            // SmartUpdate runs only when the item carries the P1896_11_433 entry, which
            // ExecuteService adds when PageID is posted, even if that entry was just set to
            // DBNull. It receives the new record's guid as its id and must run after the insert,
            // because it reads the stored record back.
            if (item.ContainsKey("P1896_11_433"))
                SmartUpdate(item["P1896_11_248"]);
            // 返回唯一标识
            return (System.Guid)item["P1896_11_248"];
        }


        /// <summary>
        /// 修改记录
        /// </summary>
        /// <param name="id">编号</param>
        /// <param name="changes">更改项</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            // 校验权限
            if (this.CheckRight)
            {
                //先取出唯一标识
                System.Guid guid = ((QuanoRen.IDalBase)this.Dal).GetGuidFromInnerID(id);

                //校验权限
                this.ValidateRight("Modify", guid);
            }

            // Applies the same empty-to-DBNull rule as Add, but only to the columns present in
            // changes.
            if (changes.ContainsKey("P1896_11_252"))
            {
                string value = (string)changes["P1896_11_252"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_11_252"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1896_11_253" + this.Lang))
            {
                string value = (string)changes["P1896_11_253" + this.Lang];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_11_253" + this.Lang] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1896_11_431"))
            {
                string value = (string)changes["P1896_11_431"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_11_431"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1896_11_432"))
            {
                string value = (string)changes["P1896_11_432"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_11_432"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1896_11_433"))
            {
                string value = (string)changes["P1896_11_433"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_11_433"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1896_11_434"))
            {
                string value = (string)changes["P1896_11_434"];
                if (string.IsNullOrEmpty(value))
                {
                    changes["P1896_11_434"] = DBNull.Value;
                }
            }

            // 修改
            ((QuanoRen.IDalBase)this.Dal).Modify(id, changes);
            // Unlike Add, Modify always calls SmartUpdate, after the write, so the values reread
            // are the updated ones.
            SmartUpdate(id);
        }


        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="id">编号</param>
        public void Delete(int id)
        {
            // 校验权限
            if (this.CheckRight)
            {
                //先取出唯一标识
                System.Guid guid = ((QuanoRen.IDalBase)this.Dal).GetGuidFromInnerID(id);

                //校验权限
                this.ValidateRight("Delete", guid);
            }

            // SmartUpdate runs before the delete because it reads the record through Dal.Get, and
            // that read needs the record to still exist.
            SmartUpdate(id);
            // 删除
            ((QuanoRen.IDalBase)this.Dal).Delete(id);
        }



        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="page">第几页</param>
        /// <param name="pageSize">每页包含多少条记录</param>
        /// <param name="condition">条件</param>
        /// <param name="sort">排序</param>
        /// <returns>列表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // 校验权限
            if (this.CheckRight)
            {
                // List is checked against Guid.Empty because it concerns no single record.
                this.ValidateRight("List", Guid.Empty);
            }

            // 获取列表
            return ((QuanoRen.IDalBase)this.Dal).List(
                page, //页码
                pageSize, //页面大小
                condition, //条件
                sort //排序
            );
        }

        /// <summary>
        /// 获取记录总数
        /// </summary>
        /// <param name="condition">条件</param>
        /// <returns>记录总数</returns>
        public int GetRecordCount(string condition)
        {
            // Unlike List, this count runs with no rights check.
            return ((QuanoRen.IDalBase)this.Dal).GetRecordCount(condition);
        }

        /// <summary>
        /// 上传Logo
        /// </summary>
        /// <param name="fieldName">域名称</param>
        /// <param name="uploadFile">上传的文件路径</param>
        /// <param name="isLast">是否最后一个chunk</param>
        public void UploadLogo(string fieldName, ref string uploadFile,
            bool isLast)
        {
            // 校验权限
            if (this.CheckRight)
            {
                //校验权限
                this.ValidateRight("UploadLogo", ((QuanoRen.IDalBase)this.Dal).GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            // The record's inner ID comes from the ID query parameter of the current request, not
            // from an argument. The rights check above reads the same parameter.
            HttpRequest request = HttpContext.Current.Request; //HTTP请求
            //获取GUID
            int id = Convert.ToInt32(request.QueryString["ID"]);

            // Non-final chunks only settle the target path: the folder is created if needed and
            // uploadFile is rewritten by ref so the caller writes the data there. For example,
            // with ID 5 and UploadFileNameBySystem true, a client file "x.png" becomes savePath +
            // "5_" + a 14-digit yyyyMMddHHmmss timestamp + ".png". When the flag is missing,
            // Convert.ToBoolean(null) gives false and only the client file name is kept.
            if (!isLast)
            {
                //获取保存路径
                string savePath = this.Manager.GetDataPath(this.InstanceID, null) + @"brand/"; //保存路径
                this.Manager.MakeSureFolderExist(this.Manager.MapPath(savePath));
                //判断是否用程序重新定义名称
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    uploadFile = savePath + id + @"_" + DateTime.Now.ToString("yyyyMMddHHmmss") + System.IO.Path.GetExtension(uploadFile);
                }
                else
                {
                    uploadFile = savePath + System.IO.Path.GetFileName(uploadFile);
                }
            }
            else
            {
                // 读取要修改的记录
                Dictionary<string, object> oldRecord = this.Dal.Get((object)id);

                //删除旧的Logo
                string oldFile = oldRecord["P1896_11_251"].ToString();
                // The brand folder path is worked out again in the final call, because the path
                // chosen for earlier chunks is not kept between calls.
                string savePath = this.Manager.GetDataPath(this.InstanceID, null) + @"brand/"; //保存路径
                // The previous logo is deleted only when it differs from the new path (ignoring
                // case), lies under this instance's brand/ folder, contains no "..", and exists on
                // disk. A logo stored elsewhere or given as an external reference is left in
                // place.
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (oldFile.StartsWith(savePath, StringComparison.InvariantCultureIgnoreCase) && !oldFile.Contains("..") && File.Exists(this.Manager.MapPath(oldFile)))
                    {
                        File.Delete(this.Manager.MapPath(oldFile));
                    }
                }

                // The watermark is applied only in the final call, to the file already saved at
                // the mapped uploadFile path, using the current language.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    // 增加水印
                    this.Manager.AddWaterMark(this.Manager.MapPath(uploadFile), this.Lang);
                }

                // Only the logo column is written, straight through the data layer, so this update
                // bypasses Modify: there is no empty-to-DBNull step and no SmartUpdate.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1896_11_251"] = uploadFile;

                ((QuanoRen.IDalBase)this.Dal).Modify(id, changes);
            }
        }
        #endregion

        #region 数据访问对象

        /// <summary>
        /// 获取数据访问对象
        /// </summary>
        private QuanoRen.ShopModule.Dal.IBrand Dal
        {
            // Casts the base class's DalBase to the brand-specific data access interface; this
            // only works if the base was given a Dal.IBrand.
            get { return (QuanoRen.ShopModule.Dal.IBrand)this.DalBase; }
        }
        #endregion

        #endregion
    }
}
