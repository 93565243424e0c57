/*
 * Manages advertisement records behind a single HTTP entry point. ExecuteService reads the
 * Operation query value, builds a column-keyed dictionary or a list of IDs from the form and query
 * string, and passes them to the matching data method. Each data method calls ValidateRight first
 * when CheckRight is set, then delegates storage to the Dal property. After most writes, a
 * Position object made by Manager regenerates the owning position's cache file, so that output
 * reflects the change. Image uploads arrive through NortefenUpload in two phases, and settlement
 * prices clicks or display days from the position record and writes an Income entry.
 */
using System;
using System.Collections.Generic;
using QuanoRen;
using System.Web;
using System.IO;
using System.Data;

namespace QuanoRen.AdModule.Bll
{
    /// <summary>
    /// 广告
    /// </summary>
    public class Ad : DbObjectBase, IAd
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="instanceID">实例ID</param>
        /// <param name="lang">语言</param>
        /// <param name="checkRight">是否进行权限验证</param>
        /// <param name="database">数据库</param>
        public Ad(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        //===更多的Bll必须实现的方法===
        #region override ExecuteService

        /// <summary>
        /// 提供统一的Http接口，服务端方法如下：
        /// （如果权限验证有效，则都受到用户权限控制）
        ///	1. Add：
        ///		请求参数：Form中的对应字段及值（没有的则认为取空值）
        ///		返回结果：新添加对象的ID
        ///	2、Modify：
        ///		请求参数：ID、Form中的对应字段及值（不能为空）
        ///	3、Delete：
        ///		请求参数：ID
        ///	4、Recycle：
        ///     请求参数：ID
        ///	5、Recover：
        ///     请求参数：ID
        ///	6、Check：
        ///     请求参数：ID
        ///	7、List：
        ///		请求参数：Page、PageSize
        ///		返回结果：指定数据的ID、Alias、Name、Type列表
        ///	8、Move：
        ///     请求参数：From、To
        ///	9、GetInnerIDFromGuid：
        ///     请求参数：ID
        ///     返回结果：对应ID
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override object ExecuteService(HttpContext context)
        {
            // res stays null for every operation that returns nothing, so only Add, List and
            // GetInnerIDFromGuid hand the caller a value.
            object res = null;
            // The operation name is matched case-sensitively. An unknown or missing value falls
            // through to the final throw.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                // PositionID is copied without a null check, so the key is always present. Add
                // later converts it to a Guid, and a missing form value makes that conversion
                // throw.
                item["P1651_5_30"] = context.Request.Form["PositionID"];
                // Each optional field is copied only when the form carries it. Absent fields leave
                // their key out for the data layer to handle, while an empty string is still
                // copied.
                value = context.Request.Form["Title"];
                if (value != null)
                {
                    item["P1651_5_31"] = value;
                }
                value = context.Request.Form["Image"];
                if (value != null)
                {
                    item["P1651_5_32"] = value;
                }
                value = context.Request.Form["Width"];
                if (value != null)
                {
                    item["P1651_5_33"] = value;
                }
                value = context.Request.Form["Height"];
                if (value != null)
                {
                    item["P1651_5_34"] = value;
                }
                value = context.Request.Form["URL"];
                if (value != null)
                {
                    item["P1651_5_35"] = value;
                }
                value = context.Request.Form["Code"];
                if (value != null)
                {
                    item["P1651_5_36"] = value;
                }
                value = context.Request.Form["StartTime"];
                if (value != null)
                {
                    item["P1651_5_37"] = value;
                }
                value = context.Request.Form["EndTime"];
                if (value != null)
                {
                    item["P1651_5_38"] = value;
                }
                value = context.Request.Form["Charge"];
                if (value != null)
                {
                    item["P1651_5_43"] = value;
                }
                value = context.Request.Form["Creator"];
                if (value != null)
                {
                    item["P1651_5_44"] = value;
                }
                value = context.Request.Form["CreatorID"];
                if (value != null)
                {
                    item["P1651_5_45"] = value;
                }
                value = context.Request.Form["CreateTime"];
                if (value != null)
                {
                    item["P1651_5_46"] = value;
                }
                value = context.Request.Form["Updator"];
                if (value != null)
                {
                    item["P1651_5_47"] = value;
                }
                value = context.Request.Form["UpdatorID"];
                if (value != null)
                {
                    item["P1651_5_48"] = value;
                }
                value = context.Request.Form["UpdateTime"];
                if (value != null)
                {
                    item["P1651_5_49"] = value;
                }
                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    item["P1651_5_39"] = value;
                }
                value = context.Request.Form["IsDeleted"];
                if (value != null)
                {
                    item["P1651_5_40"] = value;
                }
                // Add returns the record's Guid, not its numeric inner ID.
                res = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 rather than throwing.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;
                // PositionID is not read on this path, so an HTTP Modify never sends a change to
                // the position key.
                value = context.Request.Form["Title"];
                if (value != null)
                {
                    changes["P1651_5_31"] = value;
                }
                value = context.Request.Form["Image"];
                if (value != null)
                {
                    changes["P1651_5_32"] = value;
                }
                value = context.Request.Form["Width"];
                if (value != null)
                {
                    changes["P1651_5_33"] = value;
                }
                value = context.Request.Form["Height"];
                if (value != null)
                {
                    changes["P1651_5_34"] = value;
                }
                value = context.Request.Form["URL"];
                if (value != null)
                {
                    changes["P1651_5_35"] = value;
                }
                value = context.Request.Form["Code"];
                if (value != null)
                {
                    changes["P1651_5_36"] = value;
                }
                value = context.Request.Form["StartTime"];
                if (value != null)
                {
                    changes["P1651_5_37"] = value;
                }
                value = context.Request.Form["EndTime"];
                if (value != null)
                {
                    changes["P1651_5_38"] = value;
                }
                value = context.Request.Form["Charge"];
                if (value != null)
                {
                    changes["P1651_5_43"] = value;
                }
                value = context.Request.Form["Creator"];
                if (value != null)
                {
                    changes["P1651_5_44"] = value;
                }
                value = context.Request.Form["CreatorID"];
                if (value != null)
                {
                    changes["P1651_5_45"] = value;
                }
                value = context.Request.Form["CreateTime"];
                if (value != null)
                {
                    changes["P1651_5_46"] = value;
                }
                value = context.Request.Form["Updator"];
                if (value != null)
                {
                    changes["P1651_5_47"] = value;
                }
                value = context.Request.Form["UpdatorID"];
                if (value != null)
                {
                    changes["P1651_5_48"] = value;
                }
                value = context.Request.Form["UpdateTime"];
                if (value != null)
                {
                    changes["P1651_5_49"] = value;
                }
                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    changes["P1651_5_39"] = value;
                }
                value = context.Request.Form["IsDeleted"];
                if (value != null)
                {
                    changes["P1651_5_40"] = value;
                }
                // Modify returns nothing, so res stays null here.
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // ID may list several inner IDs separated by '|'. Empty segments are skipped, so
                // "3||7|" deletes 3 and 7. A missing ID makes Split fail on null.
                String id = context.Request.QueryString["ID"];
                String[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        // Each ID is handled in its own call, so if one fails partway, the earlier
                        // IDs are already deleted.
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Recycle")
            {
                // Same '|'-separated ID handling as Delete, one Recycle call per non-empty
                // segment.
                String id = context.Request.QueryString["ID"];
                String[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        this.Recycle(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Recover")
            {
                // Same '|'-separated ID handling as Delete, one Recover call per non-empty
                // segment.
                String id = context.Request.QueryString["ID"];
                String[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        this.Recover(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Check")
            {
                // Same '|'-separated ID handling as Delete, one Check call per non-empty segment.
                String id = context.Request.QueryString["ID"];
                String[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!String.IsNullOrEmpty(ids[i]))
                    {
                        this.Check(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Move")
            {
                // Both values are inner IDs. A missing one converts to 0.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (operation == "List")
            {
                String value = null;
                // -1 is passed when Page or PageSize is absent. SettleCpc passes the same -1, -1
                // pair when it lists clicks.
                int page = -1;
                value = context.Request.QueryString["Page"];
                if (value != null)
                {
                    page = Convert.ToInt32(value);
                }
                int pageSize = -1;
                value = context.Request.QueryString["PageSize"];
                if (value != null)
                {
                    pageSize = Convert.ToInt32(value);
                }
                // Condition and Sort go to the data layer as given and may be null.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                res = this.List(page, pageSize, condition, sort);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // The Guid constructor throws on a missing or malformed ID.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                res = GetInnerIDFromGuid(guid);
            }
            else if (operation == "SettleCpc")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                SettleCpc(id);
            }
            else if (operation == "SettleCpt")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // The query key is spelled StarTime. When it is missing or empty, the MinValue and
                // MaxValue defaults leave SettleCpt to narrow the range to the ad's own period and
                // the current time.
                DateTime starTime = DateTime.MinValue;
                if (!String.IsNullOrEmpty(context.Request.QueryString["StarTime"]))
                {
                    starTime = Convert.ToDateTime(context.Request.QueryString["StarTime"]);
                }
                DateTime endTime = DateTime.MaxValue;
                if (!String.IsNullOrEmpty(context.Request.QueryString["EndTime"]))
                {
                    endTime = Convert.ToDateTime(context.Request.QueryString["EndTime"]);
                }
                SettleCpt(id, starTime, endTime);
            }
            else
            {
                // Any unmatched operation throws with this fixed message text.
                throw new Exception("lang_header_param");
            }

            return res;
        }

        #endregion 

        #region override NortefenUpload

        /// <summary>
        /// 使用QuanoRen自带的上传方法注意事项：
        /// 1、在进行上传的时候，先调用QuanoRen.Upload()方法，传进文件流、文件名等参数。其中第一次调用
        /// 的IsLast参数是false；在全部文件流传完时，调用IlgharUpload()方法，传空文件流、文件名等参数，
        /// 并把IsLast参数设为true。
        /// 2、在本IlgharUpload()方法中，当IsLast参数为false时，需要把UploadFile参数改为存储路径，这样，
        /// QuanoRen会自动的把正在上传的文件保存到指定路径。
        /// 3、此时，UploadFile参数表示新文件存储在服务器上的绝对路径（开头没有"/"）
        /// 4、在IsLast参数为true时，需判断文件在存储时的路径与现在的路径有无不同，如果不同需要进行文件
        /// 移动操作。
        /// 5、在IsLast参数为true时，需把UploadFile参数改为文件对外的相对路径（开头有"/"）
        /// 5、在IsLast参数为true时，需调用表对象的OnlyModify()方法，传进ID和改变的参数进行修改操作。
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="uploadFile"></param>
        /// <param name="isLast"></param>
        public override void NortefenUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            // The method signature carries no request, so the operation comes from
            // HttpContext.Current. UploadImage is the only accepted value.
            String operation = HttpContext.Current.Request.QueryString["Operation"];
            if(operation=="UploadImage")
            {
                // uploadFile is passed by ref so the path UploadImage rewrites flows back to the
                // caller.
                UploadImage(fieldName, ref uploadFile, isLast);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
        }

        #endregion

        #region IDbObject Members

        /// <summary>
        /// 再QuanoRen框架中，数据一般存储在数据库中。数据在数据库中的存储，一般使用自动增长的
        /// ID进行自增性，并使用GUID做系统统一的标识（称为InnerID和Guid）。本方法可以根据Guid来
        /// 获取对应的InnerID。
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 再QuanoRen框架中，数据一般存储在数据库中。数据在数据库中的存储，一般使用自动增长的
        /// ID进行自增性，并使用GUID做系统统一的标识（称为InnerID和Guid）。本方法可以根据InnerID来
        /// 获取对应的Guid。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获取广告
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns></returns>
        public Dictionary<string, object> Get(object id)
        {
            // The Guid is looked up first so the right is validated against this specific record.
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            Dictionary<String, Object> result = this.Dal.Get(id);
         
            return result;
        }

        /// <summary>
        /// 添加
        /// 注意：调用这个方法的请求必须带有预订义的HTTP Header
        /// </summary>
        /// <param name="item">广告数据</param>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // The record Guid is generated when it is missing or empty, and parsed when it is
            // given as text. Either way, the final cast to Guid in the return succeeds.
            if (!item.ContainsKey("P1651_5_28") || item["P1651_5_28"].ToString() == String.Empty)
            {
                item["P1651_5_28"] = Guid.NewGuid();
            }
            else if (!(item["P1651_5_28"] is Guid))
            {
                item["P1651_5_28"] = new Guid(item["P1651_5_28"].ToString());
            }

            // The position key must be present here. Text is parsed to a Guid, and a null or
            // malformed value throws.
            if (!(item["P1651_5_30"] is Guid))
            {
                item["P1651_5_30"] = new Guid(item["P1651_5_30"].ToString());
            }

            // An empty value under the key the EndTime field fills is stored as a database null.
            // SettleCpt applies an end limit only when this value comes back as a DateTime.
            if (item.ContainsKey("P1651_5_38") && String.IsNullOrEmpty(item["P1651_5_38"].ToString()))
            {
                item["P1651_5_38"] = DBNull.Value;
            }

            // When a user is logged in, the creator name and ID replace whatever the form sent.
            // The user's ID text is parsed as a Guid.
            Dictionary<string, string>_user = Manager.User;
            if (_user != null)
            {
                item["P1651_5_44"] = _user["Name"];
                item["P1651_5_45"] = new Guid(_user["ID"]);
            }
            // A non-empty creation time is converted. A missing or empty one becomes the current
            // time.
            if (item.ContainsKey("P1651_5_46") && item["P1651_5_46"].ToString() != string.Empty)
            {
                item["P1651_5_46"] = Convert.ToDateTime(item["P1651_5_46"]);
            }
            else
            {
                item["P1651_5_46"] = DateTime.Now;
            }
            // A present update time is converted even when empty, and Convert.ToDateTime throws on
            // empty text. Only a missing key defaults to now.
            if (item.ContainsKey("P1651_5_49"))
            {
                item["P1651_5_49"] = Convert.ToDateTime(item["P1651_5_49"]);
            }
            else
            {
                item["P1651_5_49"] = DateTime.Now;
            }
            // The row is stored before the cache rebuild so the regenerated cache includes the new
            // ad.
            this.Dal.Add(item);

            using (IPosition p = (IPosition)Manager.CreateObject("Position", InstanceID, Lang, false))
            {
                // GenerateCacheFile takes an inner ID, so the position Guid is translated first.
                int posID = p.GetInnerIDFromGuid((Guid)item["P1651_5_30"]);
                p.GenerateCacheFile(posID);
            }

            return (Guid)item["P1651_5_28"];
        }
        /// <summary>
        /// 修改
        /// 注意：调用这个方法的请求必须带有预订义的HTTP Header
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="changes">广告数据</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            // Unlike Add, the position key is optional here and only converted when supplied.
            if (changes.ContainsKey("P1651_5_30") && !(changes["P1651_5_30"] is Guid))
            {
                changes["P1651_5_30"] = new Guid(changes["P1651_5_30"].ToString());
            }
            

            if (changes.ContainsKey("P1651_5_38") && String.IsNullOrEmpty(changes["P1651_5_38"].ToString()))
            {
                changes["P1651_5_38"] = DBNull.Value;
            }

            // Only the updater name and ID are stamped. Creator fields are left as stored.
            Dictionary<string, string> _user = Manager.User;
            if (_user != null)
            {
                changes["P1651_5_47"] = _user["Name"];
                changes["P1651_5_48"] = new Guid(_user["ID"]);
            }
            // No default update time is filled in here, unlike Add.
            if (changes.ContainsKey("P1651_5_49"))
            {
                changes["P1651_5_49"] = Convert.ToDateTime(changes["P1651_5_49"]);
            }
            this.Dal.Modify(id, changes);

            using (IPosition p = (IPosition)Manager.CreateObject("Position", InstanceID, Lang, false))
            {
                // The stored record is read after the update, so the cache is rebuilt for the
                // position the ad now holds.
                Dictionary<string, object> data = this.Dal.Get(id);
                int posID = p.GetInnerIDFromGuid((Guid)data["P1651_5_30"]);
                p.GenerateCacheFile(posID);
            }
        }
        /// <summary>
        /// 删除
        /// 注意：调用这个方法的请求必须带有预订义的HTTP Header
        /// </summary>
        /// <param name="id">id</param>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // The record is read before the row is deleted because its image path and position are
            // still needed afterwards.
            Dictionary<string, object> data = this.Dal.Get(id);
            string image = data["P1651_5_32"].ToString();
            // The file is removed only when the path is site-relative, lies inside this instance's
            // ad upload folder and exists. Outside URLs and files elsewhere are kept.
            if (image.StartsWith("/") && IsInAdUploadDir(image) && System.IO.File.Exists(Manager.MapPath(image)))
            {
                System.IO.File.Delete(Manager.MapPath(image));
            }

            this.Dal.Delete(id);

            // The cache rebuild runs only when Lang is non-empty.
            if (!String.IsNullOrEmpty(Lang))
            {
                using (IPosition p = (IPosition)Manager.CreateObject("Position", InstanceID, Lang, false))
                {
                    int posID = p.GetInnerIDFromGuid((Guid)data["P1651_5_30"]);
                    p.GenerateCacheFile(posID);
                }
            }
        }

        /// <summary>
        /// Recycles
        /// </summary>
        /// <param name="id">id</param>
        public void Recycle(int id)
        {
            if (this.CheckRight)
            {
                ValidateRight("Recycle", Guid.Empty);
            }

            Dictionary<String, Object> changes = new Dictionary<string, object>();
            // Recycle only sets the deleted flag, keeping the row; Recover clears the same flag
            // again.
            changes["P1651_5_40"] = true;
            this.Dal.Modify(id, changes);

            if (!String.IsNullOrEmpty(Lang))
            {
                using (IPosition p = (IPosition)Manager.CreateObject("Position", InstanceID, Lang, false))
                {
                    Dictionary<string, object> data = this.Dal.Get(id);
                    int posID = p.GetInnerIDFromGuid((Guid)data["P1651_5_30"]);
                    p.GenerateCacheFile(posID);
                }
            }
        }

        /// <summary>
        /// Recovers
        /// </summary>
        /// <param name="id"></param>
        public void Recover(int id)
        {
            if (this.CheckRight)
            {
                // The right check here uses Guid.Empty instead of the record's Guid.
                ValidateRight("Recover", Guid.Empty);
            }

            Dictionary<String, Object> changes = new Dictionary<string, object>();
            changes["P1651_5_40"] = false;
            this.Dal.Modify(id, changes);

            using (IPosition p = (IPosition)Manager.CreateObject("Position", InstanceID, Lang, false))
            {
                Dictionary<string, object> data = this.Dal.Get(id);
                int posID = p.GetInnerIDFromGuid((Guid)data["P1651_5_30"]);
                p.GenerateCacheFile(posID);
            }
        }
        /// <summary>
        /// Checks
        /// </summary>
        /// <param name="id"></param>
        public void Check(int id)
        {
            if (this.CheckRight)
            {
                ValidateRight("Check", Guid.Empty);
            }

            Dictionary<String, Object> changes = new Dictionary<string, object>();
            // Check only sets the flag on. Nothing here clears it, apart from Modify with an
            // IsChecked value.
            changes["P1651_5_39"] = true;
            this.Dal.Modify(id, changes);

            using (IPosition p = (IPosition)Manager.CreateObject("Position", InstanceID, Lang, false))
            {
                Dictionary<string, object> data = this.Dal.Get(id);
                int posID = p.GetInnerIDFromGuid((Guid)data["P1651_5_30"]);
                p.GenerateCacheFile(posID);
            }
        }

        /// <summary>
        /// Moves
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void Move(int from, int to)
        {
            if (this.CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }

            // The position used for the rebuild is read from the record at the from ID after the
            // move.
            this.Dal.Move(from, to);

            using (IPosition p = (IPosition)Manager.CreateObject("Position", InstanceID, Lang, false))
            {
                Dictionary<string, object> data = this.Dal.Get(from);
                int posID = p.GetInnerIDFromGuid((Guid)data["P1651_5_30"]);
                p.GenerateCacheFile(posID);
            }
        }
        /// <summary>
        /// Lists
        /// </summary>
        /// <param name="page">n</param>
        /// <param name="pageSize">size</param>
        /// <param name="condition">c</param>
        /// <param name="sort">s</param>
        /// <returns></returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            // Paging, filter and sort are all passed to the data layer unchanged.
            DataTable data = this.Dal.List(page, pageSize, condition, sort);

            return data;
        }

        /// <summary>
        /// 获取广告列表的记录总数
        /// </summary>
        /// <param name="condition">过滤条件</param>
        /// <returns></returns>
        public int GetRecordCount(String condition)
        {
            // No right check is made for the count.
            return this.Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// 分页显示按CPT统计的广告数据
        /// </summary>
        /// <param name="page">当前页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="condition">过滤条件</param>
        /// <param name="sort">排序方法</param>
        /// <returns></returns>
        public DataTable ListCpt(int page, int pageSize, string condition, string sort)
        {
            if (this.CheckRight)
            {
                ValidateRight("ListCpt", Guid.Empty);
            }

            // Same pass-through pattern as List, with its own right name.
            DataTable data = this.Dal.ListCpt(page, pageSize, condition, sort);

            return data;
        }

        /// <summary>
        /// 获取 CPT 统计的广告列表的记录总数
        /// </summary>
        /// <param name="condition">过滤条件</param>
        /// <returns></returns>
        public int GetCptRecordCount(String condition)
        {
            // No right check is made for the CPT count.
            return this.Dal.GetCptRecordCount(condition);
        }
        #endregion
        #region Template methods
        
        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="uploadFile"></param>
        /// <param name="isLast"></param>
        public void UploadImage(string fieldName, ref string uploadFile, bool isLast)
        {
            if (this.CheckRight)
            {
                // The right check runs in both upload phases, against the Guid of the ad named by
                // the query ID.
                ValidateRight("UploadImage", this.Dal.GetGuidFromInnerID(Convert.ToInt32(HttpContext.Current.Request.QueryString["ID"])));
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            if (!isLast)
            {
                // The upload folder is the instance data path plus "ad/", created if missing.
                // IsInAdUploadDir checks against the same folder.
                string uploadDir = Manager.GetDataPath(InstanceID, null) + "ad/";
                Manager.MakeSureFolderExist(Manager.MapPath(uploadDir));
                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                {
                    // With system naming, ID 12 and a.png give the folder, then 12_, the
                    // fourteen-digit timestamp and .png. Only the client's extension is kept.
                    uploadFile = uploadDir + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                }
                else
                {
                    // Path.GetFileName drops any directory part the client sent, so the file
                    // always lands in the ad folder.
                    uploadFile = uploadDir + Path.GetFileName(uploadFile);
                }
            }
            else
            {
                // In the final phase the record is read before it is modified to learn the
                // previous image path and the position.
                Dictionary<string, object> adData = this.Dal.Get(id);
                string oldFile = adData["P1651_5_32"].ToString();
                // The old file is deleted only when it differs from the new path, compared
                // case-insensitively. A re-upload under the same name therefore keeps the file
                // just written.
                if (!oldFile.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase)
                    && oldFile.StartsWith("/") && IsInAdUploadDir(oldFile) && File.Exists(Manager.MapPath(oldFile)))
                {
                    File.Delete(Manager.MapPath(oldFile));
                }

                //logo加水印
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                {
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);
                }

                //修改数据结果
                Dictionary<String, Object> changes = new Dictionary<string, object>();
                // The path stored is the final uploadFile value, which the caller supplies in the
                // last phase.
                changes["P1651_5_32"] = uploadFile;
                this.Dal.Modify(id, changes);

                using (IPosition p = (IPosition)Manager.CreateObject("Position", InstanceID, Lang, false))
                {
                    int posID = p.GetInnerIDFromGuid((Guid)adData["P1651_5_30"]);
                    p.GenerateCacheFile(posID);
                }
            }
        }

        /// <summary>
        /// 判断路径是否位于广告上传目录中
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool IsInAdUploadDir(string path)
        {
            // GetFullPath collapses segments such as ".." before comparing. The added trailing
            // separator makes the match stop at a folder boundary, so a sibling folder like ad2
            // does not match.
            string dir = Path.GetFullPath(Manager.MapPath(Manager.GetDataPath(InstanceID, null) + "ad/"));
            dir = dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Manager.MapPath(path));
            // The comparison ignores case, matching file systems that ignore it too.
            return full.StartsWith(dir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 进行广告对广告主的每次点击按 CPC 计费的结算
        /// </summary>
        /// <param name="id">广告对广告主的每次点击管理ID</param>
        public void SettleCpc(int id)
        {
            if (this.CheckRight)
            {
                ValidateRight("SettleCpc", this.Dal.GetGuidFromInnerID(id));
            }

            Dictionary<string, object> adData = this.Dal.Get(id);
            using (IClick click = (IClick)Manager.CreateObject("Click", InstanceID, Lang, false))
            {
                //未结算的点击即仍保留的点击记录，结算后删除
                DataTable clicks = click.List(-1, -1, "P1651_6_62=" + id, "P1651_6_56 ASC");
                if (clicks.Rows.Count == 0)
                {
                    // With no clicks left, nothing is written.
                    return;
                }
                Dictionary<string, object> position = GetPosition(adData);
                // The per-click price comes from the position, and the amount is price times
                // count. For example, 0.5 with 40 clicks gives 20.
                decimal price = Convert.ToDecimal(position["P1651_4_27"]);
                AddIncome(adData, position, "CPC", (DateTime)clicks.Rows[0]["P1651_6_56"],
                    (DateTime)clicks.Rows[clicks.Rows.Count - 1]["P1651_6_56"], clicks.Rows.Count, price, price * clicks.Rows.Count);
                // Clicks are deleted only after the income is recorded, so they are not counted
                // again. If AddIncome throws, all clicks remain.
                foreach (DataRow row in clicks.Rows)
                {
                    click.Delete((int)row["P1651_6_54"]);
                }
            }
        }

        /// <summary>
        /// 进行广告在一端时间内被展示次数按 CPT 计费的结算
        /// </summary>
        /// <param name="id">广告对广告主的每次点击管理ID</param>
        public void SettleCpt(int id, DateTime startTime, DateTime endTime)
        {
            if (this.CheckRight)
            {
                ValidateRight("SettleCpt", this.Dal.GetGuidFromInnerID(id));
            }

            Dictionary<string, object> adData = this.Dal.Get(id);
            //结算区间为广告展示期与所给区间的交集，且不超过现在
            if (adData["P1651_5_37"] is DateTime && (DateTime)adData["P1651_5_37"] > startTime)
            {
                startTime = (DateTime)adData["P1651_5_37"];
            }
            if (adData["P1651_5_38"] is DateTime && (DateTime)adData["P1651_5_38"] < endTime)
            {
                endTime = (DateTime)adData["P1651_5_38"];
            }
            if (endTime > DateTime.Now)
            {
                endTime = DateTime.Now;
            }
            // Days counts whole days and truncates, so 2.9 days gives 2. Anything under one day
            // settles nothing.
            int days = (endTime - startTime).Days;
            if (days <= 0)
            {
                return;
            }
            Dictionary<string, object> position = GetPosition(adData);
            decimal price = Convert.ToDecimal(position["P1651_4_25"]);
            // The amount is price × days ÷ the position's divisor field. For example, 300 × 10 ÷
            // 30 = 100, computed in decimal. A zero divisor throws.
            AddIncome(adData, position, "CPT", startTime, endTime, days, price, price * days / Convert.ToInt32(position["P1651_4_26"]));
        }

        private Dictionary<string, object> GetPosition(Dictionary<string, object> adData)
        {
            using (IPosition p = (IPosition)Manager.CreateObject("Position", InstanceID, Lang, false))
            {
                // The position is loaded by its Guid from the ad record.
                return p.Get((Guid)adData["P1651_5_30"]);
            }
        }

        /// <summary>
        /// 记录一笔结算收入：广告、方式、区间、数量（点击数或天数）、单价、金额
        /// </summary>
        private void AddIncome(Dictionary<string, object> adData, Dictionary<string, object> position, string kind,
            DateTime startTime, DateTime endTime, int quantity, decimal price, decimal amount)
        {
            // Builds one income row from the ad's Guid and title, the settlement kind, period,
            // quantity, two position fields, unit price and amount.
            Dictionary<string, object> income = new Dictionary<string, object>();
            income["P1651_7_72"] = adData["P1651_5_28"];
            income["P1651_7_73"] = adData["P1651_5_31"];
            income["P1651_7_74"] = kind;
            income["P1651_7_75"] = startTime;
            income["P1651_7_76"] = endTime;
            income["P1651_7_77"] = quantity;
            income["P1651_7_82"] = position["P1651_4_10"];
            income["P1651_7_83"] = position["P1651_4_13"];
            income["P1651_7_78"] = price;
            income["P1651_7_84"] = amount;
            income["P1651_7_80"] = DateTime.Now;
            // The settling user's name is recorded, or an empty string when no user is logged in.
            income["P1651_7_79"] = Manager.User == null ? string.Empty : Manager.User["Name"];
            using (IIncome i = (IIncome)Manager.CreateObject("Income", InstanceID, Lang, false))
            {
                i.Add(income);
            }
        }

        #endregion
        #region Properties
        #region Dal
        /// <summary>
        /// Hides the inherited Dal and casts DalBase to the ad data interface.
        /// </summary>
        private new QuanoRen.AdModule.Dal.IAd Dal
        {
            get
            {
                return (QuanoRen.AdModule.Dal.IAd)DalBase;
            }
        }
        #endregion
        #endregion
    }
}
