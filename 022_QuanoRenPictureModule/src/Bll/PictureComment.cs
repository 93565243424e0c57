/*
 * Handles picture comment requests. ExecuteService reads the Operation query value and the form
 * fields of an HTTP request, builds dictionaries keyed by P2218_17_* names, and hands them to Add,
 * Modify, Delete, Check, UnCheck or List. When CheckRight is set, each of those methods first
 * calls ValidateRight with an action name and a record Guid. That Guid is looked up from the
 * integer ID, or is Guid.Empty where no single record applies. Values are then converted and
 * passed to the data-layer object reached through Dal. Check and UnCheck are Modify calls that set
 * only P2218_17_228.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;




using QuanoRen.PictureModule.Dal;
using QuanoRen.PictureModule;


namespace QuanoRen.PictureModule.Bll {
    /// <summary>
    /// 图片评论
    /// </summary>
    public class PictureComment : DbObjectBase,IPictureComment {
        /// <summary>
        /// Casts the inherited DalBase to the data-layer interface on every access, so a DalBase of
        /// another type makes each member that uses Dal throw InvalidCastException.
        /// </summary>
        private QuanoRen.PictureModule.Dal.IPictureComment Dal
        {
            get {return (QuanoRen.PictureModule.Dal.IPictureComment)DalBase;}
        }
        /// <summary>
        /// Passes all four arguments unchanged to DbObjectBase and sets no state of its own.
        /// </summary>
        public PictureComment(int instanceID, string lang, bool checkRight, string database):base(instanceID, lang, checkRight, database)
        {
            
        }
        
        
        /// <summary>
        /// 执行ajaxService请求
        /// </summary>
        /// <param name="context">请求上下文</param>
        /// <returns>请求返回值</returns>
        public override object ExecuteService(HttpContext context)
        {
            // Stays null for Modify, Delete, Check and UnCheck, so only Add (the new Guid) and
            // List (the DataTable) give the caller a value.
            object returnValue = null;
        
            // Operation is matched case-sensitively, so "add" or a missing value falls through to
            // the final else and throws.
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string,object> para1 = new Dictionary<string,object>();
                string temp = null;
                // PictureID is stored even when the form lacks it, unlike the optional fields
                // below, which are set only when present.
                para1["P2218_17_219"] = context.Request.Form["PictureID"];
                temp = context.Request.Form["ToID"];
                if (temp != null)
                {
                    para1["P2218_17_220"] = temp;
                }
                temp = context.Request.Form["Content"];
                if (temp != null)
                {
                    para1["P2218_17_221"] = temp;
                }
                temp = context.Request.Form["IsChecked"];
                if (temp != null)
                {
                    // Creating a comment already marked as checked also needs the Check right. Any
                    // value other than empty, "0" or "false" in any case counts as true, so "1" or
                    // "True" triggers the check and "False" does not.
                    if (this.CheckRight && temp != "" && temp != "0" && !"false".Equals(temp, StringComparison.OrdinalIgnoreCase))
                    {
                        this.ValidateRight("Check", Guid.Empty);
                    }
                    para1["P2218_17_228"] = temp;
                }
                
                // Creator and CreatorID from the form survive only when no user is logged in,
                // because the user block below overwrites both keys.
                temp = context.Request.Form["Creator"];
                if (temp != null)
                {
                    para1["P2218_17_222"] = temp;
                }
                temp = context.Request.Form["CreatorID"];
                if (temp != null)
                {
                    para1["P2218_17_223"] = temp;
                }
                // A logged-in user's Name and ID replace any creator values sent in the form.
                Dictionary<string, string> user = this.Manager.User;
                if (user != null)
                {
                    para1["P2218_17_222"] = user["Name"];
                    para1["P2218_17_223"] = user["ID"];
                }
                
                
                // Add fills defaults and converts types in this same dictionary before storing it.
                returnValue=this.Add(para1);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 gives 0 for a missing ID and throws FormatException for
                // non-numeric text.
                int para1 = Convert.ToInt32(context.Request.QueryString["ID"]);
            
                Dictionary<string, object> para2 = new Dictionary<string, object>();
                string temp = null;
                
                temp = context.Request.Form["ToID"];
                if (temp != null)
                {
                    para2["P2218_17_220"] = temp;
                }
                temp = context.Request.Form["Content"];
                if (temp != null)
                {
                    para2["P2218_17_221"] = temp;
                }
                temp = context.Request.Form["IsChecked"];
                if (temp != null)
                {
                    if (this.CheckRight && temp != "" && temp != "0" && !"false".Equals(temp, StringComparison.OrdinalIgnoreCase))
                    {
                        // Unlike Add, this rights check uses the Guid of the existing record,
                        // looked up from the integer ID.
                        this.ValidateRight("Check", this.Dal.GetGuidFromInnerID(para1));
                    }
                    para2["P2218_17_228"] = temp;
                }
                
                
                // UpdateTime is passed on as text, and Modify converts it with Convert.ToDateTime.
                temp = context.Request.Form["UpdateTime"];
                if (temp != null)
                {
                    para2["P2218_17_227"] = temp;
                }
                
                // Modify also sets P2218_17_225 and P2218_17_226 from the logged-in user, so those
                // keys are never taken from the form.
                this.Modify(para1, para2);
            }
            else if (operation == "Delete")
            {
                string para1 = context.Request.QueryString["ID"];
                // ID holds integer IDs joined by '|'. For example, "3|7|" deletes 3 and then 7,
                // and the empty piece after the trailing bar is skipped. Each ID gets its own
                // rights check and Delete call, so a failure partway leaves the earlier IDs
                // already deleted.
                string[] temp = para1.Split('|');
                for (int i = 0; i < temp.Length; i++)
                {
                    if (!string.IsNullOrEmpty(temp[i]))
                    {
                        this.Delete(Convert.ToInt32(temp[i]));
                    }
                }
                
            }
            else if (operation == "Check")
            {
                string para1 = context.Request.QueryString["ID"];
                // Uses the same '|'-separated ID list as Delete, and each ID is processed on its
                // own.
                string[] temp = para1.Split('|');
                for (int i = 0; i < temp.Length; i++)
                {
                    if (!string.IsNullOrEmpty(temp[i]))
                    {
                        this.Check(Convert.ToInt32(temp[i]));
                    }
                }
                
            }
            else if (operation == "UnCheck")
            {
                string para1 = context.Request.QueryString["ID"];
                string[] temp = para1.Split('|');
                for (int i = 0; i < temp.Length; i++)
                {
                    if(!string.IsNullOrEmpty(temp[i]))
                    {
                        this.UnCheck(Convert.ToInt32(temp[i]));
                    }
                }
                
            }
            else if (operation == "List")
            {
                
                // -1 is passed on when Page or PageSize is absent; what it means there is decided
                // by Dal.List.
                int para1 = -1;
                string temp = null;
                
                temp = context.Request.QueryString["Page"];
                if (temp != null)
                {
                    para1 = Convert.ToInt32(temp);
                }
                
                int para2 = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null)
                {
                    para2 = Convert.ToInt32(temp);
                }
                // Condition and Sort come straight from the query string and reach Dal.List
                // unchanged.
                string para3=context.Request.QueryString["Condition"];
                string para4=context.Request.QueryString["Sort"];
                returnValue=this.List(para1, para2, para3, para4);
            }
            else
            {
                // Thrown for any Operation not handled above, including a missing one.
                throw new Exception("lang_header_param");
            }
            
            return returnValue;
        }
        /// <summary>
        /// 数据层返回记录ID
        /// </summary>
        /// <param name="guid">Guid</param>
        /// <returns>ID</returns>
        public int GetInnerIDFromGuid(Guid guid) {
            // Passes straight through to the data layer with no rights check.
            return Dal.GetInnerIDFromGuid(guid);
        }
        
        /// <summary>
        /// 数据层返回记录Guid
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>Guid</returns>
        public Guid GetGuidFromInnerID(object id) {
            return Dal.GetGuidFromInnerID(id);
        }
        
        /// <summary>
        /// 指定ID得到关于图片评论的信息
        /// </summary>
        /// <param name="id">记录ID</param>
        /// <returns>对象</returns>
        public Dictionary<string, object> Get(object id) {
            //校验权限  需要权限验证的情况下才检查权限
            if (CheckRight) {
                // The Guid lookup runs only when rights are checked, so without CheckRight, Get
                // makes a single data-layer call.
                Guid guid =Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return Dal.Get(id);
        }

		/// <summary>
        /// 增加图片评论记录
        /// </summary>
        /// <param name="item">包含更新值的对象</param>
        public Guid Add(Dictionary<string, object> item) {
            //校验权限  需要权限验证的情况下才检查权限
            if (CheckRight) {
                //增加记录一般不存在具体记录，判断增加权限的时候记录ID为Guid.Empty
                ValidateRight("Add", Guid.Empty);
            }

            //设置字段的默认值
            if (!item.ContainsKey("P2218_17_217")||item["P2218_17_217"].ToString()==string.Empty) {
                // A missing or empty P2218_17_217 gets a fresh Guid, and this is the value Add
                // returns.
                item["P2218_17_217"] = Guid.NewGuid();
            }
            else
            {
                if (!(item["P2218_17_217"] is Guid))
                {
                    // Guid text is parsed; text that is not a Guid makes new Guid throw
                    // FormatException before anything is stored.
                    item["P2218_17_217"] = new Guid(item["P2218_17_217"].ToString());
                }
            }
            
            // P2218_17_219 is read without a ContainsKey test, so the dictionary must contain it
            // or a KeyNotFoundException is thrown.
            if (!(item["P2218_17_219"] is Guid))
            {
                item["P2218_17_219"] = new Guid(item["P2218_17_219"].ToString());
            }

            if (item.ContainsKey("P2218_17_220")) {
                string itemValue = item["P2218_17_220"].ToString();
                // Empty text or the string form of Guid.Empty becomes DBNull.Value. Any other text
                // must parse as a Guid.
                if (itemValue == string.Empty || itemValue==Guid.Empty.ToString())
                {
                    item["P2218_17_220"] = DBNull.Value;
                }
                else
                {
                    item["P2218_17_220"] = new Guid(itemValue);
                }
            }

            
            if (item.ContainsKey("P2218_17_223")) {
                // Converted to a Guid whether it came from the form's CreatorID or from the user's
                // ID.
                item["P2218_17_223"] = new Guid(item["P2218_17_223"].ToString());
            }

            // A supplied value goes through Convert.ToDateTime; an absent one defaults to the
            // server's local DateTime.Now.
            if (item.ContainsKey("P2218_17_224")) {
                item["P2218_17_224"] = Convert.ToDateTime(item["P2218_17_224"]);
            } else {
                item["P2218_17_224"] = DateTime.Now;
            }
            
            
            // Same defaulting as the field above, so a new record gets the current time in both
            // fields unless the caller supplies one.
            if (item.ContainsKey("P2218_17_227")) {
                item["P2218_17_227"] = Convert.ToDateTime(item["P2218_17_227"]);
            } else {
                item["P2218_17_227"] = DateTime.Now;
            }
            

			// The data layer receives the dictionary with every conversion above already applied.
			Dal.Add(item);

            // The cast holds because every branch above leaves P2218_17_217 as a Guid.
            return (Guid)item["P2218_17_217"];

		}
		
		/// <summary>
        /// 根据ID更新图片评论
        /// </summary>
        /// <param name="id">记录ID</param>
        /// <param name="changes">包含更新值的对象</param>
        public void Modify(int id, Dictionary<string, object> changes) {
            //校验权限  需要权限验证的情况下才检查权限
            if (CheckRight) {
                // Rights are checked against the stored record's Guid before any value in changes
                // is converted.
                Guid guid = Dal.GetGuidFromInnerID( id);
                ValidateRight("Modify", guid);
            }
            
            // Handles P2218_17_220 the same way as Add, but only when the key is among the
            // changes.
            if (changes.ContainsKey("P2218_17_220")) {
                string itemValue = changes["P2218_17_220"].ToString();
                if (itemValue == string.Empty || itemValue==Guid.Empty.ToString())
                {
                    changes["P2218_17_220"] = DBNull.Value;
                }
                else
                {
                    changes["P2218_17_220"] = new Guid(itemValue);
                }
            }
                        
            // With a logged-in user, P2218_17_225 and P2218_17_226 are set on every modify,
            // overriding values from the caller. user["ID"] must be Guid text or new Guid throws.
            Dictionary<string,string> user=Manager.User;
            if(user!=null)
            {
                   changes["P2218_17_225"] = user["Name"];
                   changes["P2218_17_226"] =new Guid(user["ID"]);
            }
            // Unlike Add, no default time is filled in here when P2218_17_227 is absent.
            if (changes.ContainsKey("P2218_17_227")) {
                changes["P2218_17_227"] = Convert.ToDateTime(changes["P2218_17_227"]);
            }
            
             
            
            Dal.Modify(id, changes);
        }

        /// <summary>
        /// 根据ID删除图片评论
        /// </summary>
        /// <param name="id">记录ID</param>
        public void Delete(int id) {
            //校验权限  需要权限验证的情况下才检查权限
            if (CheckRight) {
                // Follows the same lookup-then-ValidateRight pattern as Modify, before the row is
                // removed.
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

			Dal.Delete(id);
		}
		
		/// <summary>
        /// 根据ID审核记录图片评论
        /// </summary>
        /// <param name="id">记录ID</param>
        public void Check(int id) {
            //校验权限  需要权限验证的情况下才检查权限
            if (CheckRight) {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }
            // Sends only P2218_17_228, as the bool true, whereas the form path in ExecuteService
            // passes IsChecked as text.
            Dictionary<string,object> item = new Dictionary<string,object>();
            item["P2218_17_228"] = true;
            Dal.Modify(id,item);
        }
        
        /// <summary>
        /// 根据ID取消审核记录图片评论
        /// </summary>
        /// <param name="id">记录ID</param>
        public void UnCheck(int id) {
            //校验权限  需要权限验证的情况下才检查权限
            if (CheckRight) {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }
            Dictionary<string,object> item = new Dictionary<string,object>();
            // Mirror of Check: the UnCheck right and the value false.
            item["P2218_17_228"] = false;
            Dal.Modify(id,item);
        }
        
        /// <summary>
        /// 列出图片评论
        /// </summary>
        /// <param name="page">第几页 从0开始</param>
        /// <param name="pageSize">每页几条</param>
        /// <param name="condition">查询的条件，相当于sql where子句，如SELECT * FROM 图片评论 WHERE 1=1 AND (condition)</param>
        /// <param name="sort">排序语句，相当于SELECT * FROM 图片评论 WHERE 1=1 AND (condition) ORDER BY sort</param>
        /// <returns>数据集</returns>
        public DataTable List(int page, int pageSize,string condition,string sort) {
            //校验权限  需要权限验证的情况下才检查权限
            if (CheckRight) {
                // The List right is checked once with Guid.Empty, not per returned row.
                ValidateRight("List", Guid.Empty);
            }
            
            
            return Dal.List(page,pageSize,condition,sort);
        }
        /// <summary>
        /// 取得满足指定条件的 对象 的数量
        /// </summary>
        /// <param name="condition">满足的条件（不带where），如 id='abc'</param>
        /// <returns>满足条件的记录数</returns>
        public int GetRecordCount(string condition)
        {
            // No rights check is made here, unlike List, and the condition goes to the data layer
            // unchanged.
            return Dal.GetRecordCount(condition);
        }
    }
}
