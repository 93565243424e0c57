/*
 * Turns HTTP requests into data-layer calls for two kinds of records: an outer record, and a
 * nested Detail record that links to a parent through the ReturnID form field. For each kind,
 * ExecuteService reads the Operation query value and dispatches to Add, Modify, Delete or List. It
 * first copies posted form fields into a dictionary under fixed keys. Add and Modify then
 * normalize that dictionary, turning Guid keys into Guid values and empty text into DBNull.Value.
 * When CheckRight is set, each call passes through ValidateRight before the work is forwarded to a
 * data-access object cast from base.DalBase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Caching;
using QuanoRen;
using QuanoRen.ShopModule.Dal;
using QuanoRen.ShopModule;

namespace QuanoRen.ShopModule.Bll
{
    /// <summary>
    /// 类名：Return
    /// </summary>
    public class Return : DbObjectBase, IReturn
    {
        /// <summary>
        /// The class holds no state of its own. Everything, including CheckRight, Manager and the
        /// DalBase object behind the Dal property, comes from the base constructor these four
        /// arguments go to.
        /// </summary>
        public Return(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) { }

        #region 响应客户端服务的方法
        /// <summary>
        /// 处理客户端的服务请求
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object obj = null;
            // Operation comes from the query string while field values come from the posted form,
            // so a request needs both. A missing or unknown Operation falls through to the final
            // else and throws an exception with the message lang_header_param.
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add") //添加
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();

                // Number and OrderID are always written, holding null when not posted, so Add
                // always finds these two keys. The remaining fields get a key only when they are
                // present in the form.
                dict["P1896_21_352"] = context.Request.Form["Number"];
                dict["P1896_21_351"] = context.Request.Form["OrderID"];
                string temp = null;
                // A field left out of the form leaves its key absent, whereas a field posted empty
                // keeps an empty string, which Add later turns into DBNull.Value.
                if ((temp = context.Request.Form["Name"]) != null) { dict["P1896_21_353"] = temp; }
                if ((temp = context.Request.Form["Email"]) != null) { dict["P1896_21_354"] = temp; }
                if ((temp = context.Request.Form["Phone"]) != null) { dict["P1896_21_355"] = temp; }
                if ((temp = context.Request.Form["Mobile"]) != null) { dict["P1896_21_356"] = temp; }
                if ((temp = context.Request.Form["QQ"]) != null) { dict["P1896_21_357"] = temp; }
                if ((temp = context.Request.Form["WW"]) != null) { dict["P1896_21_358"] = temp; }
                if ((temp = context.Request.Form["MSN"]) != null) { dict["P1896_21_359"] = temp; }
                if ((temp = context.Request.Form["Zip"]) != null) { dict["P1896_21_360"] = temp; }
                if ((temp = context.Request.Form["Address"]) != null) { dict["P1896_21_361"] = temp; }
                if ((temp = context.Request.Form["Time"]) != null) { dict["P1896_21_362"] = temp; }
                if ((temp = context.Request.Form["Memo"]) != null) { dict["P1896_21_363"] = temp; }

                // The Guid returned by Add becomes the service response.
                obj = Add(dict);
            }
            else if (operation == "Modify") //修改
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException on
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> dict = new Dictionary<string, object>();

                //修改时只允许修改"用户姓名"、"Email"、"电话"、"手机"、"QQ"、"旺旺"、"MSN"、"邮编"、"地址"、"申请时间"和"备注"栏

                string temp = null;
                // Only posted fields get keys, so Modify changes only those columns. Number and
                // OrderID are never placed in this dictionary.
                if ((temp = context.Request.Form["Name"]) != null) { dict["P1896_21_353"] = temp; }
                if ((temp = context.Request.Form["Email"]) != null) { dict["P1896_21_354"] = temp; }
                if ((temp = context.Request.Form["Phone"]) != null) { dict["P1896_21_355"] = temp; }
                if ((temp = context.Request.Form["Mobile"]) != null) { dict["P1896_21_356"] = temp; }
                if ((temp = context.Request.Form["QQ"]) != null) { dict["P1896_21_357"] = temp; }
                if ((temp = context.Request.Form["WW"]) != null) { dict["P1896_21_358"] = temp; }
                if ((temp = context.Request.Form["MSN"]) != null) { dict["P1896_21_359"] = temp; }
                if ((temp = context.Request.Form["Zip"]) != null) { dict["P1896_21_360"] = temp; }
                if ((temp = context.Request.Form["Address"]) != null) { dict["P1896_21_361"] = temp; }
                if ((temp = context.Request.Form["Time"]) != null) { dict["P1896_21_362"] = temp; }
                if ((temp = context.Request.Form["Memo"]) != null) { dict["P1896_21_363"] = temp; }

                // Modify returns nothing, so obj stays null and this operation responds with null.
                Modify(id, dict);
            }
            else if (operation == "Delete") //删除
            {
                // ID may carry several numeric IDs joined by '|'. For example, "3|7|" splits into
                // "3", "7" and "", so records 3 and 7 are deleted and the empty piece left by the
                // trailing separator is skipped.
                string ids = context.Request.QueryString["ID"];
                string[] id = ids.Split('|');
                for (int i = 0; i < id.Length; i++)
                {
                    if (!string.IsNullOrEmpty(id[i]))
                    {
                        // Each ID goes through its own Delete call, with its own rights check and
                        // data call. If one throws, the IDs before it are already deleted and the
                        // later ones are not attempted.
                        Delete(Convert.ToInt32(id[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string temp = null;
                // -1 stands for an absent Page or PageSize and reaches Dal.List unchanged.
                // Condition and Sort are passed as raw query text, or as null when absent.
                int page = -1;
                if ((temp = context.Request.QueryString["Page"]) != null)
                {
                    page = Convert.ToInt32(temp);
                }

                int pageSize = -1;
                if ((temp = context.Request.QueryString["PageSize"]) != null)
                {
                    pageSize = Convert.ToInt32(temp);
                }

                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];

                obj = List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return obj;
        }
        #endregion

        /// <summary>
        /// 根据guid获取id
        /// </summary>
        /// <param name="guid">guid</param>
        public int GetInnerIDFromGuid(Guid guid)
        {
            // Goes straight to the data layer, without the CheckRight branch that Get, Modify and
            // Delete use.
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 根据id获取guid
        /// </summary>
        /// <param name="id">id</param>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        #region IReturn 成员

        /// <summary>
        /// 查看申请
        /// </summary>
        /// <param name="id">id</param>
        public Dictionary<string, object>  Get(object id)
        {
            // ValidateRight takes the record's Guid, so with CheckRight set the inner id is first
            // mapped to its Guid. With CheckRight off, Dal.Get runs directly.
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                
                //检查当前用户的权限
                ValidateRight("Get", guid);
            }
            return Dal.Get(id);
        }

        /// <summary>
        /// 提交申请
        /// </summary>
        /// <param name="item">申请对象</param>
        public Guid Add(Dictionary<string, object> item)
        {
            //提交初始时，需要提供订单orderID、货号Number
            if (this.CheckRight)
            {
                //检查当前用户的权限
                ValidateRight("Add", Guid.Empty);
            }

            //系统字段的非空验证
            //若未提供guid，则为申请对象对象生成新的guid，系统强制以guid作为申请单的ID，不允许另外指定ID
            if (!item.ContainsKey("P1896_21_349") || item["P1896_21_349"].ToString() == string.Empty)
            {
                // The P1896_21_349 key is the record's Guid identity. An absent or empty value
                // gets a fresh Guid, and a string value is parsed by Guid's string constructor,
                // which throws FormatException on malformed text. Either way the key holds a Guid
                // before Dal.Add, and the cast in the return statement relies on that.
                item["P1896_21_349"] = Guid.NewGuid();
            }
            else if (!(item["P1896_21_349"] is Guid))
            {
                item["P1896_21_349"] = new Guid(item["P1896_21_349"].ToString());
            }

            // The P1896_21_351 key, filled from OrderID, must already be a Guid or text that Guid
            // can parse. Unlike P1896_21_349 it has no empty fallback, so an empty string throws
            // FormatException here.
            if (!(item["P1896_21_351"] is Guid))
            {
                item["P1896_21_351"] = new Guid(item["P1896_21_351"].ToString());
            }

            //自定义字段的非空验证
            if (item.ContainsKey("P1896_21_353"))
            {
                // Each optional text key must hold a string or null, because the cast throws
                // InvalidCastException for any other type. Null or "" is replaced by DBNull.Value,
                // so the data layer receives a database null instead of an empty string.
                string _str = (string)item["P1896_21_353"];
                if (string.IsNullOrEmpty(_str))
                {
                    item["P1896_21_353"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1896_21_354"))
            {
                string _str = (string)item["P1896_21_354"];
                if (string.IsNullOrEmpty(_str))
                {
                    item["P1896_21_354"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1896_21_355"))
            {
                string _str = (string)item["P1896_21_355"];
                if (string.IsNullOrEmpty(_str))
                {
                    item["P1896_21_355"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1896_21_356"))
            {
                string _str = (string)item["P1896_21_356"];
                if (string.IsNullOrEmpty(_str))
                {
                    item["P1896_21_356"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1896_21_357"))
            {
                string _str = (string)item["P1896_21_357"];
                if (string.IsNullOrEmpty(_str))
                {
                    item["P1896_21_357"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1896_21_358"))
            {
                string _str = (string)item["P1896_21_358"];
                if (string.IsNullOrEmpty(_str))
                {
                    item["P1896_21_358"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1896_21_359"))
            {
                string _str = (string)item["P1896_21_359"];
                if (string.IsNullOrEmpty(_str))
                {
                    item["P1896_21_359"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1896_21_360"))
            {
                string _str = (string)item["P1896_21_360"];
                if (string.IsNullOrEmpty(_str))
                {
                    item["P1896_21_360"] = DBNull.Value;
                }
            }

            if (item.ContainsKey("P1896_21_361"))
            {
                string _str = (string)item["P1896_21_361"];
                if (string.IsNullOrEmpty(_str))
                {
                    item["P1896_21_361"] = DBNull.Value;
                }
            }

            // The same normalization covers every optional key from P1896_21_353 to P1896_21_363
            // except P1896_21_362, the Time field. An empty Time value therefore reaches Dal.Add
            // as an empty string.
            if (item.ContainsKey("P1896_21_363"))
            {
                string _str = (string)item["P1896_21_363"];
                if (string.IsNullOrEmpty(_str))
                {
                    item["P1896_21_363"] = DBNull.Value;
                }
            }

            //如果当前用户已登录,则将"会员名"和"会员ID"设置为当前会员
            Dictionary<string, string> ua = base.Manager.User;
            // When base.Manager.User returns a dictionary, its Name entry and its ID entry (parsed
            // into a Guid) overwrite keys P1896_21_364 and P1896_21_365, even if the caller
            // supplied them. When it returns null, those keys stay as the caller gave them.
            if (ua != null)
            {
                item["P1896_21_364"] = ua["Name"];
                item["P1896_21_365"] = new Guid(ua["ID"]);
            }

            //其它的自定义字段免去非空验证
            Dal.Add(item);
            // The cast is valid because P1896_21_349 was turned into a Guid above. Dal.Add
            // receives the same dictionary, so the caller's dictionary also ends up holding the
            // normalized values.
            return (Guid)item["P1896_21_349"];
        }

        /// <summary>
        /// 修改申请
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="changes">修改内容</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (this.CheckRight)
            {
                // The Guid lookup precedes ValidateRight because the check is made against the
                // record's Guid rather than its inner int id.
                Guid guid = Dal.GetGuidFromInnerID(id);
                
                //检查当前用户的权限
                ValidateRight("Modify", guid);
            }

            // The empty-to-DBNull rules match Add, including the exception for P1896_21_362.
            // Modify does not convert P1896_21_349 or P1896_21_351 and does not stamp the current
            // user's name and ID, so any other keys in changes go to Dal.Modify as given.
            if (changes.ContainsKey("P1896_21_353"))
            {
                string _str = (string)changes["P1896_21_353"];
                if (string.IsNullOrEmpty(_str))
                {
                    changes["P1896_21_353"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1896_21_354"))
            {
                string _str = (string)changes["P1896_21_354"];
                if (string.IsNullOrEmpty(_str))
                {
                    changes["P1896_21_354"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1896_21_355"))
            {
                string _str = (string)changes["P1896_21_355"];
                if (string.IsNullOrEmpty(_str))
                {
                    changes["P1896_21_355"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1896_21_356"))
            {
                string _str = (string)changes["P1896_21_356"];
                if (string.IsNullOrEmpty(_str))
                {
                    changes["P1896_21_356"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1896_21_357"))
            {
                string _str = (string)changes["P1896_21_357"];
                if (string.IsNullOrEmpty(_str))
                {
                    changes["P1896_21_357"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1896_21_358"))
            {
                string _str = (string)changes["P1896_21_358"];
                if (string.IsNullOrEmpty(_str))
                {
                    changes["P1896_21_358"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1896_21_359"))
            {
                string _str = (string)changes["P1896_21_359"];
                if (string.IsNullOrEmpty(_str))
                {
                    changes["P1896_21_359"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1896_21_360"))
            {
                string _str = (string)changes["P1896_21_360"];
                if (string.IsNullOrEmpty(_str))
                {
                    changes["P1896_21_360"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1896_21_361"))
            {
                string _str = (string)changes["P1896_21_361"];
                if (string.IsNullOrEmpty(_str))
                {
                    changes["P1896_21_361"] = DBNull.Value;
                }
            }

            if (changes.ContainsKey("P1896_21_363"))
            {
                string _str = (string)changes["P1896_21_363"];
                if (string.IsNullOrEmpty(_str))
                {
                    changes["P1896_21_363"] = DBNull.Value;
                }
            }

            //不需要修改任何系统内置的关于申请的二级缓存和三级缓存

            Dal.Modify(id, changes);
        }

        /// <summary>
        /// 删除申请
        /// </summary>
        /// <param name="id">id</param>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                // Same order as Modify: the int id is mapped to its Guid, checked, and only then
                // deleted.
                Guid guid = Dal.GetGuidFromInnerID(id);
                
                //检查当前用户的权限
                ValidateRight("Delete", guid);
            }

            Dal.Delete(id);
        }

        /// <summary>
        /// 获取分页数据
        /// </summary>
        /// <param name="page">页号</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="condition">条件字符串</param>
        /// <param name="sort">排序字符串</param>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            // No single record is involved, so the check is made with Guid.Empty. The paging
            // values, including the -1 defaults, pass to Dal.List unchanged.
            if (this.CheckRight)
            {
                //检查当前用户的权限
                ValidateRight("List", Guid.Empty);
            }

            return Dal.List(page, pageSize, condition, sort);
        }

        #endregion

        /// <summary>
        /// 获取记录数
        /// </summary>
        public int GetRecordCount(string condition)
        {
            // Unlike List, this calls Dal with no CheckRight branch.
            return Dal.GetRecordCount(condition);
        }

        private QuanoRen.ShopModule.Dal.IReturn Dal
        {
            // base.DalBase is cast on every access. If it holds an object of another type, the
            // first data call throws InvalidCastException, so every method in this class depends
            // on this cast.
            get { return (QuanoRen.ShopModule.Dal.IReturn)base.DalBase; }
        }

        /// <summary>
        /// Repeats the outer class's dispatch, rights checks and normalization with its own key
        /// set. Each row records its parent's Guid under P1896_35_371.
        /// </summary>
        public class Detail : DbObjectBase, QuanoRen.ShopModule.Return.IDetail
        {
            public Detail(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database) { }

            #region 响应客户端服务的方法
            /// <summary>
            /// 处理客户端的服务请求
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object obj = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add") //添加
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();

                    // ReturnID is always written, holding null when not posted. GoodsNumber,
                    // GoodsName and Amount get keys only when posted.
                    dict["P1896_35_371"] = context.Request.Form["ReturnID"];
                    string temp = null;
                    if ((temp = context.Request.Form["GoodsNumber"]) != null) { dict["P1896_35_372"] = temp; }
                    if ((temp = context.Request.Form["GoodsName"]) != null) { dict["P1896_35_373"] = temp; }
                    if ((temp = context.Request.Form["Amount"]) != null) { dict["P1896_35_374"] = temp; }

                    // The returned row Guid is the service response.
                    obj = Add(dict);
                }
                else if (operation == "Modify") //修改
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string, object> dict = new Dictionary<string, object>();

                    string temp = null;
                    if ((temp = context.Request.Form["GoodsNumber"]) != null) { dict["P1896_35_372"] = temp; }
                    if ((temp = context.Request.Form["GoodsName"]) != null) { dict["P1896_35_373"] = temp; }
                    if ((temp = context.Request.Form["Amount"]) != null) { dict["P1896_35_374"] = temp; }
                    
                    Modify(id, dict);
                }
                else if (operation == "Delete") //删除
                {
                    // Unlike the outer Delete, this accepts a single numeric ID. Text containing
                    // '|' makes Convert.ToInt32 throw FormatException, and a missing ID becomes 0.
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Delete(id);
                }
                else if (operation == "List")
                {
                    string temp = null;
                    // As in the outer List branch, -1 marks an absent Page or PageSize.
                    int page = -1;
                    if ((temp = context.Request.QueryString["Page"]) != null)
                    {
                        page = Convert.ToInt32(temp);
                    }

                    int pageSize = -1;
                    if ((temp = context.Request.QueryString["PageSize"]) != null)
                    {
                        pageSize = Convert.ToInt32(temp);
                    }

                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];

                    obj = List(page, pageSize, condition, sort);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }

                return obj;
            }
            #endregion

            /// <summary>
            /// 根据guid获取id
            /// </summary>
            /// <param name="guid">guid</param>
            public int GetInnerIDFromGuid(Guid guid)
            {
                // Goes straight to the data layer with no rights check.
                return Dal.GetInnerIDFromGuid(guid);
            }

            /// <summary>
            /// 根据id获取guid
            /// </summary>
            /// <param name="id">id</param>
            public Guid GetGuidFromInnerID(object id)
            {
                return Dal.GetGuidFromInnerID(id);
            }

            #region IDetail 成员

            /// <summary>
            /// 查看申请明细信息
            /// </summary>
            /// <param name="id">id</param>
            public Dictionary<string, object> Get(object id)
            {
                if (this.CheckRight)
                {
                    // ValidateRight takes the row's Guid, so the int id is mapped to its Guid
                    // first, and only when CheckRight is set.
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    //检查当前用户的权限
                    ValidateRight("Get", guid);
                }
                return Dal.Get(id);
            }

            /// <summary>
            /// 添加申请明细信息
            /// </summary>
            /// <param name="item">申请明细信息对象</param>
            public Guid Add(Dictionary<string, object> item)
            {
                if (this.CheckRight)
                {
                    //检查当前用户的权限
                    ValidateRight("Add", Guid.Empty);
                }

                //系统字段的非空验证
                //若未提供guid，则为对象生成新的guid，系统强制以guid作为对象的ID，不允许另外指定ID
                if (!item.ContainsKey("P1896_35_369") || item["P1896_35_369"].ToString() == string.Empty)
                {
                    // P1896_35_369 is the row's Guid identity. An absent or empty value gets a new
                    // Guid, and text is parsed, throwing FormatException when malformed, so the
                    // cast in the return statement always finds a Guid.
                    item["P1896_35_369"] = Guid.NewGuid();
                }
                else if (!(item["P1896_35_369"] is Guid))
                {
                    item["P1896_35_369"] = new Guid(item["P1896_35_369"].ToString());
                }

                // The parent key P1896_35_371 must be a Guid or text that Guid can parse. An empty
                // or null ReturnID throws here before the data layer is reached.
                if (!(item["P1896_35_371"] is Guid))
                {
                    item["P1896_35_371"] = new Guid(item["P1896_35_371"].ToString());
                }

                //自定义字段的非空验证
                if (item.ContainsKey("P1896_35_373"))
                {
                    // Only P1896_35_373 is normalized to DBNull.Value. P1896_35_372 and
                    // P1896_35_374 pass through as posted, so an empty Amount string reaches
                    // Dal.Add unchanged.
                    string _str = (string)item["P1896_35_373"];
                    if (string.IsNullOrEmpty(_str))
                    {
                        item["P1896_35_373"] = DBNull.Value;
                    }
                }

                //其它的自定义字段免去非空验证
                Dal.Add(item);
                return (Guid)item["P1896_35_369"];
            }

            /// <summary>
            /// 修改申请明细信息
            /// </summary>
            /// <param name="id">id</param>
            /// <param name="changes">修改内容</param>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                if (this.CheckRight)
                {
                    // The Guid lookup comes before ValidateRight for the same reason as in Get.
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    //检查当前用户的权限
                    ValidateRight("Modify", guid);
                }

                // As in Add, only P1896_35_373 is turned into DBNull.Value, and it must be a
                // string or null for the cast to succeed.
                if (changes.ContainsKey("P1896_35_373"))
                {
                    string _str = (string)changes["P1896_35_373"];
                    if (string.IsNullOrEmpty(_str))
                    {
                        changes["P1896_35_373"] = DBNull.Value;
                    }
                }

                //不需要修改任何系统内置的关于申请明细信息的二级缓存和三级缓存

                Dal.Modify(id, changes);
            }

            /// <summary>
            /// 删除申请明细信息
            /// </summary>
            /// <param name="id">id</param>
            public void Delete(int id)
            {
                if (this.CheckRight)
                {
                    // The row is mapped to its Guid and checked before Dal.Delete removes it.
                    Guid guid = Dal.GetGuidFromInnerID(id);

                    //检查当前用户的权限
                    ValidateRight("Delete", guid);
                }

                Dal.Delete(id);
            }

            /// <summary>
            /// 获取申请明细信息的分页数据
            /// </summary>
            /// <param name="page">页号</param>
            /// <param name="pageSize">每页大小</param>
            /// <param name="condition">条件字符串</param>
            /// <param name="sort">排序字符串</param>
            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (this.CheckRight)
                {
                    //检查当前用户的权限
                    ValidateRight("List", Guid.Empty);
                }

                // Page, page size, condition and sort go to the data layer exactly as received.
                return Dal.List(page, pageSize, condition, sort);
            }

            #endregion

            /// <summary>
            /// 获取记录数
            /// </summary>
            public int GetRecordCount(string condition)
            {
                // Unlike List, this calls Dal with no CheckRight branch.
                return Dal.GetRecordCount(condition);
            }

            private QuanoRen.ShopModule.Dal.Return.IDetail Dal
            {
                // base.DalBase is cast to the detail data interface on each access. An object of
                // another type throws InvalidCastException at the first data call.
                get { return (QuanoRen.ShopModule.Dal.Return.IDetail)base.DalBase; }
            }
        }
    }
}
