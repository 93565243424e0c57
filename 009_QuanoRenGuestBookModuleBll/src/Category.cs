/*
 * Handles records that carry a Guid, a parent Guid and a per-language name. ExecuteService reads
 * the Operation query value and the form fields, builds a dictionary keyed by column names, and
 * dispatches to Add, Modify, Delete, Move or List. When CheckRight is set, each of those methods
 * first calls ValidateRight. Add and Modify then rewrite the dictionary in place, turning the
 * parent text into a Guid or DBNull, before forwarding it to the data-access object exposed by the
 * Dal property. Add also creates or parses the record's own Guid and returns it.
 */
using System;
using System.Data;
using System.Web;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using QuanoRen;
using QuanoRen.GuestBookModule;
using QuanoRen.GuestBookModule.Interface;

namespace QuanoRen.GuestBookModule.Bll
{
	/// <summary>
    /// 实现基本数据公共接口。
	/// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Reflection required")]
    public class Category : DbObjectBase, ICategory
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID"></param>
        /// <param name="lang"></param>
        /// <param name="checkRight"></param>
        /// <param name="database"></param>
        public Category(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Dispatches on the Operation query value; a missing or unrecognised value falls through
        /// to the final else and throws. Only Add and List produce a return value, the new Guid or
        /// the DataTable; the other branches return null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string param = null;
                // Form fields that are absent are left out of the dictionary. A field that is
                // present but empty is kept as an empty string, which Add and Modify turn into
                // DBNull for the parent key.
                param = context.Request.Form["ParentID"];
                if (param != null)
                    item["P2401_3_25"]= param;
                param = context.Request.Form["Name"];
                // The name key is suffixed with the current Lang, so the name is stored per
                // language; with Lang "en" the key becomes "P2401_3_26en".
                if (param != null)
                    item["P2401_3_26" + Lang]= param;
                returnValue = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 turns a missing ID into 0 and throws FormatException for
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string param = null;
                param = context.Request.Form["ParentID"];
                if (param != null)
                    changes["P2401_3_25"]= param;
                param = context.Request.Form["Name"];
                if (param != null)
                    changes["P2401_3_26" + Lang]= param;
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (operation == "Move")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (operation == "List")
            {
                string param = null;
                // Page and PageSize default to -1 when absent; for example, ?Page=2&PageSize=10
                // calls List(2, 10, condition, sort), while omitting PageSize passes -1.
                int startRecord = -1;
                param = context.Request.QueryString["Page"];
                if (param != null)
                    startRecord = Convert.ToInt32(param);
                int maxRecords = -1;
                param = context.Request.QueryString["PageSize"];
                if (param != null)
                    maxRecords = Convert.ToInt32(param);
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                returnValue = List(startRecord, maxRecords, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return returnValue;
        }

        /// <summary>
        /// 根据Guid返回内部编号
        /// </summary>
        /// <param name="guid">Guid</param>
        /// <returns>内部编号</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 根据内部编号返回Guid
        /// </summary>
        /// <param name="id">内部编号</param>
        /// <returns>Guid</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 获取实例
        /// </summary>
        /// <param name="id">编号</param>
        /// <returns>实例</returns>
        public Dictionary<string, object> Get(object id)
        {
            // The rights check needs a Guid, so the id is first resolved through the Dal, and only
            // then is the record itself read.
            if (CheckRight)
                ValidateRight("Get", GetGuidFromInnerID(id));
            return Dal.Get(id);
        }

        /// <summary>
        /// 添加项目
        /// </summary>
        /// <param name="item">项目</param>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
                ValidateRight("Add", Guid.Empty);
            // After this block the Guid key holds a Guid. A missing key or empty text gets a fresh
            // Guid, other text is parsed (FormatException if malformed), and an existing Guid is
            // kept, so the cast on return succeeds.
            if ((!item.ContainsKey("P2401_3_23")) || (item["P2401_3_23"].ToString() == string.Empty))
            {
                // 创建新Guid
                item["P2401_3_23"] = Guid.NewGuid();
            }
            else
            {
                if (!(item["P2401_3_23"] is Guid))
                {
                    item["P2401_3_23"] = new Guid(item["P2401_3_23"].ToString());
                }
            }
            if (item.ContainsKey("P2401_3_25"))
            {
                string parentIDStr = item["P2401_3_25"].ToString();
                // Empty text and the text of Guid.Empty both mean no parent and are stored as
                // DBNull; any other text must parse as a Guid.
                if ((parentIDStr == string.Empty) || (parentIDStr == Guid.Empty.ToString()))
                {
                    item["P2401_3_25"] = DBNull.Value;
                }
                else
                {
                    item["P2401_3_25"] = new Guid(parentIDStr);
                }
            }
            Dal.Add(item);
            return (Guid)item["P2401_3_23"];
        }

        /// <summary>
        /// 修改项目
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="changes">修改的项目</param>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                // Modify and Delete check rights against the record's own Guid, looked up from the
                // inner id, whereas Add, Move and List pass Guid.Empty.
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            // Same parent normalisation as in Add, applied only when the parent key is among the
            // changes.
            if (changes.ContainsKey("P2401_3_25"))
            {
                string parentIDStr = changes["P2401_3_25"].ToString();
                if ((parentIDStr == string.Empty) || (parentIDStr == Guid.Empty.ToString()))
                {
                    changes["P2401_3_25"] = DBNull.Value;
                }
                else
                {
                    changes["P2401_3_25"] = new Guid(parentIDStr);
                }
            }
            Dal.Modify(id, changes);
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="id">"编号"</param>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            Dal.Delete(id);
        }

        /// <summary>
        /// 移动记录
        /// </summary>
        /// <param name="from">"目标编号"</param>
        /// <param name="to">"目的编号"</param>
        public void Move(int from, int to)
        {
            // The rights check is not tied to either record; from and to are passed to the Dal
            // unchanged.
            if (CheckRight)
                ValidateRight("Move", Guid.Empty);
            Dal.Move(from, to);
        }

        /// <summary>
        /// 获取实例列表
        /// </summary>
        /// <param name="page">是从1开始的页号，如果pageSize为-1，也就是全部显示的情况下，将被忽略</param>
        /// <param name="pageSize">每页显示的数量，如果为-1，则全部显示</param>
        /// <param name="condition">条件</param>
        /// <param name="sort">排列顺序</param>
        /// <returns>实例列表</returns>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
                ValidateRight("List", Guid.Empty);
            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Forwards the condition to the Dal and returns its count as is.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Each access casts the shared DalBase to the category-specific Dal interface; an
        /// InvalidCastException results if DalBase holds a different type.
        /// </summary>
        private QuanoRen.GuestBookModule.Dal.ICategory Dal
        {
            get
            {
                return (QuanoRen.GuestBookModule.Dal.ICategory)DalBase;
            }
        }
    }
}
