/*
 * Serves member prices over HTTP. A price belongs to a goods item, an optional goods spec and a
 * member role. ExecuteService reads the Operation query parameter and calls Add, Modify, Set,
 * Delete or List, each of which checks rights when CheckRight is set and then calls the data
 * access object. Records can be reached by numeric inner ID or by the goods/spec/role triple that
 * Set and the second Delete overload use, where an absent spec is passed as Guid.Empty. Before
 * inserting, Add makes sure the record guid, goods ID and spec ID are Guid values rather than
 * text.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Data;

namespace QuanoRen.ShopModule.Bll
{
    /// <summary>
    ///产品会员价
    /// </summary>
    public class MemberPrice : DbObjectBase, IMemberPrice
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID">业务对象实例ID</param>
        /// <param name="lang">语言</param>
        /// <param name="checkRight">是否检查权限</param>
        /// <param name="database">数据库</param>
        public MemberPrice(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database)
        {
        }

        #region 对象服务

        /// <summary>
        /// Returns the new record's Guid for Add and a DataTable for List. Modify, Set and Delete
        /// return null, and an unknown or missing Operation throws the lang_header_param exception.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null; //返回值

            string operation = context.Request.QueryString["Operation"]; //操作代码
            if (operation == "Add")
            {
                //添加
                Dictionary<string, object> item = new Dictionary<string, object>(); //新加项
                // value is used only for the optional GoodsSpecID field. The goods, role and price
                // keys below are always added, even when the posted field is absent.
                string value = null;
                // GoodsID arrives as text. Add converts it to a Guid before inserting, so it must
                // be valid guid text.
                item["P1896_28_415"] = context.Request.Form["GoodsID"];
                item["P1896_28_417"] = context.Request.Form["RoleInnerID"];
                item["P1896_28_418"] = context.Request.Form["Price"];

                // GoodsSpecID is added only when posted, so a price without a spec leaves that
                // column out of the insert.
                value = context.Request.Form["GoodsSpecID"];
                if (value != null)
                    item["P1896_28_416"] = value;

                // The result is the record guid that Add either generated or converted from the
                // item.
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                //修改
                int id = Convert.ToInt32(context.Request.QueryString["ID"]); //编号
                // Modify here changes only the price column, and always writes it, even when the
                // Price field is missing. Goods, spec and role stay as stored.
                Dictionary<string, object> changes = new Dictionary<string, object>(); //更改项
                changes["P1896_28_418"] = context.Request.Form["Price"];

                this.Modify(id, changes);
            }
            else if (operation == "Set")
            {
                //设置
                Guid GoodsID = new Guid(context.Request.Form["GoodsID"]);
                // A blank or missing GoodsSpecID is sent to Set as Guid.Empty, so callers need not
                // post a spec for goods that have none.
                Guid GoodsSpecID = Guid.Empty;
                if (!string.IsNullOrEmpty(context.Request.Form["GoodsSpecID"]))
                {
                    GoodsSpecID = new Guid(context.Request.Form["GoodsSpecID"]);
                }
                // RoleInnerID and Price are parsed with Convert, so the price text must match the
                // current culture's number format. A missing Price gives Convert.ToDecimal(null),
                // which is 0.
                int RoleInnerID = Convert.ToInt32(context.Request.Form["RoleInnerID"]);
                decimal Price = Convert.ToDecimal(context.Request.Form["Price"]);
                // Set receives the triple and the price; how it inserts or updates is decided in
                // the data layer.
                this.Set(GoodsID, GoodsSpecID, RoleInnerID, Price);
            }
            else if (operation == "Delete")
            {
                // Delete has two forms: with an ID parameter it removes records by inner ID, and
                // without one it removes by the goods/spec/role triple from the query string.
                string valueForIDNameProperty = context.Request.QueryString["ID"]; //删除安编号
                if (valueForIDNameProperty != null)
                {
                    // IDs are separated by '|'. For example "4||9" removes records 4 and 9, and
                    // the empty middle entry is skipped.
                    string[] id = valueForIDNameProperty.Split('|');
                    for (int i = 0; i < id.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(id[i]))
                            this.Delete(Convert.ToInt32(id[i]));
                    }
                }
                else
                {
                    // The triple form reads the query string, unlike Set, which reads the posted
                    // form. As in Set, a blank GoodsSpecID becomes Guid.Empty.
                    Guid GoodsID = new Guid(context.Request.QueryString["GoodsID"]);
                    Guid GoodsSpecID = Guid.Empty;
                    if (!string.IsNullOrEmpty(context.Request.QueryString["GoodsSpecID"]))
                    {
                        GoodsSpecID = new Guid(context.Request.QueryString["GoodsSpecID"]);
                    }
                    int RoleInnerID = Convert.ToInt32(context.Request.QueryString["RoleInnerID"]);
                    this.Delete(GoodsID, GoodsSpecID, RoleInnerID);
                }
            }
            else if (operation == "List")
            {
                // A missing Page or PageSize is passed to the data layer as -1. Condition and Sort
                // are forwarded as received, or null when missing.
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
            else
            {
                //中文解释：参数设定错误
                throw new Exception("lang_header_param");
            }

            // This point is reached only after a recognised operation, because the last branch
            // throws.
            return result;
        }
        #endregion

        #region 增删改查方法

        #region API方法

        /// <summary>
        /// 根据编号取得全球唯一标识
        /// </summary>
        /// <param name="guid">从数据库取得的全球唯一标识</param>
        /// <returns>业务对象库存编号</returns>
        public int GetInnerIDFromGuid(System.Guid guid)
        {
            // Maps a record guid to its inner ID, with no rights check.
            return ((QuanoRen.IDalBase)this.Dal).GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 获得记录的全球唯一标识
        /// </summary>
        /// <param name="id">业务对象库存编号</param>
        /// <returns>从数据库取得的全球唯一标识</returns>
        public System.Guid GetGuidFromInnerID(object id)
        {
            // Maps an inner ID to the record guid. Get, Modify and Delete by ID use the same
            // lookup to find the guid they pass to ValidateRight.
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
            if (!item.ContainsKey("P1896_28_413") || item["P1896_28_413"].ToString() == string.Empty)
                item["P1896_28_413"] = Guid.NewGuid(); // 添加唯一标识
            else if (!(item["P1896_28_413"] is System.Guid))
                item["P1896_28_413"] = new Guid(item["P1896_28_413"].ToString());

            // 确保GoodsID是System.Guid类型的
            if (!(item["P1896_28_415"] is System.Guid))
                item["P1896_28_415"] = new Guid(item["P1896_28_415"].ToString());


            //确保GoodsSpecID是System.Guid类型的
            if (item.ContainsKey("P1896_28_416") && !(item["P1896_28_416"] is System.Guid))
                item["P1896_28_416"] = new Guid(item["P1896_28_416"].ToString());

            // 添加
            ((QuanoRen.IDalBase)this.Dal).Add(item);

            // 返回唯一标识
            return (System.Guid)item["P1896_28_413"];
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

            // 修改
            ((QuanoRen.IDalBase)this.Dal).Modify(id, changes);
        }

        /// <summary>
        /// 设置
        /// </summary>
        /// <param name="goodsID">产品ID</param>
        /// <param name="goodsSpecID">产品规格ID</param>
        /// <param name="roleInnerID">角色ID</param>
        /// <param name="price">价格</param>
        public void Set(Guid goodsID, Guid goodsSpecID, int roleInnerID, decimal price)
        {
            // 校验权限
            if (this.CheckRight)
            {
                //校验权限
                this.ValidateRight("Set", Guid.Empty);
            }

            // 修改
            this.Dal.Set(goodsID, goodsSpecID, roleInnerID, price);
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

            // 删除
            ((QuanoRen.IDalBase)this.Dal).Delete(id);
        }


        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="goodsID">产品ID</param>
        /// <param name="goodsSpecID">产品规格ID</param>
        /// <param name="roleInnerID">角色ID</param>
        public void Delete(Guid goodsID, Guid goodsSpecID, int roleInnerID)
        {
            // 校验权限
            if (this.CheckRight)
            {
                //校验权限
                this.ValidateRight("Delete", Guid.Empty);
            }

            // 删除
            this.Dal.Delete(goodsID, goodsSpecID, roleInnerID);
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
                // Rights for List are checked against Guid.Empty, as for Add, Set and Delete by
                // triple, since these do not target one known record guid.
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
            // Counts matching records with no rights check, unlike List.
            return ((QuanoRen.IDalBase)this.Dal).GetRecordCount(condition);
        }
        #endregion

        #region 数据访问对象

        /// <summary>
        /// 获取数据访问对象
        /// </summary>
        private QuanoRen.ShopModule.Dal.IMemberPrice Dal
        {
            // Casts the base class's DalBase to the member-price data access interface, which also
            // provides the Set method and the Delete-by-triple method.
            get { return (QuanoRen.ShopModule.Dal.IMemberPrice)this.DalBase; }
        }
        #endregion

        #endregion
    }
}
