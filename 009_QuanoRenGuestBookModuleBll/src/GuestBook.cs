/*
 * Business layer for guest book entries. ExecuteService maps the Operation query value to Add,
 * Modify, Delete, Check, UnCheck, List or HtmlEncode, copying submitted form fields into a
 * dictionary keyed by column names. When CheckRight is set, each method calls ValidateRight first,
 * and Add and Modify demand extra rights for specific fields. Add and Modify rewrite the
 * dictionary in place, turning empty strings into DBNull and Guid text into Guid values, before
 * the Dal writes it. After each write, SmartUpdate is called with the record's inner id; after
 * Add, that id is resolved from the new Guid.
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
    public class GuestBook : DbObjectBase, IGuestBook
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instanceID"></param>
        /// <param name="lang"></param>
        /// <param name="checkRight"></param>
        /// <param name="database"></param>
        public GuestBook(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// A missing or unknown Operation throws; only Add (the new Guid) and List (a DataTable)
        /// return a value.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;
            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string param = null;
                // Each form field is copied only when present. An empty field is still copied; Add
                // later turns several such blanks into DBNull and replaces an empty time with the
                // current time.
                param = context.Request.Form["Name"];
                if (param != null)
                    item["P2401_1_3"]= param;
                param = context.Request.Form["Head"];
                if (param != null)
                    item["P2401_1_4"]= param;
                param = context.Request.Form["QQ"];
                if (param != null)
                    item["P2401_1_5"]= param;
                param = context.Request.Form["Email"];
                if (param != null)
                    item["P2401_1_6"]= param;
                param = context.Request.Form["HomePage"];
                if (param != null)
                    item["P2401_1_36"]= param;
                param = context.Request.Form["Subject"];
                if (param != null)
                    item["P2401_1_7"]= param;
                param = context.Request.Form["Content"];
                if (param != null)
                    item["P2401_1_9"]= param;
                // When CheckRight is set, supplying IP, CreateTime or ReplierID here makes Add
                // also require the Modify right.
                param = context.Request.Form["IP"];
                if (param != null)
                    item["P2401_1_13"]= param;
                param = context.Request.Form["CreateTime"];
                if (param != null)
                    item["P2401_1_8"]= param;
                param = context.Request.Form["ReplierID"];
                if (param != null)
                    item["P2401_1_10"]= param;
                param = context.Request.Form["Private"];
                if (param != null)
                    item["P2401_1_14"]= param;
                param = context.Request.Form["Password"];
                if (param != null)
                    item["P2401_1_37"]= param;
                param = context.Request.Form["SexID"];
                if (param != null)
                    item["P2401_1_15"]= param;
                param = context.Request.Form["SexName"];
                if (param != null)
                    item["P2401_1_32"]= param;
                param = context.Request.Form["CategoryID"];
                if (param != null)
                    item["P2401_1_33"]= param;
                param = context.Request.Form["CategoryName"];
                if (param != null)
                    item["P2401_1_34"]= param;
                param = context.Request.Form["ParentID"];
                if (param != null)
                    item["P2401_1_35"]= param;
                // When CheckRight is set, any IsChecked value other than empty, "0" or "false"
                // makes Add require the Check right.
                param = context.Request.Form["IsChecked"];
                if (param != null)
                    item["P2401_1_16"]= param;
                returnValue = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 gives 0 for a missing ID and throws FormatException for
                // non-numeric text; the form fields are then collected the same way as for Add.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string param = null;
                param = context.Request.Form["Name"];
                if (param != null)
                    changes["P2401_1_3"]= param;
                param = context.Request.Form["Head"];
                if (param != null)
                    changes["P2401_1_4"]= param;
                param = context.Request.Form["QQ"];
                if (param != null)
                    changes["P2401_1_5"]= param;
                param = context.Request.Form["Email"];
                if (param != null)
                    changes["P2401_1_6"]= param;
                param = context.Request.Form["HomePage"];
                if (param != null)
                    changes["P2401_1_36"]= param;
                param = context.Request.Form["Subject"];
                if (param != null)
                    changes["P2401_1_7"]= param;
                param = context.Request.Form["Content"];
                if (param != null)
                    changes["P2401_1_9"]= param;
                param = context.Request.Form["IP"];
                if (param != null)
                    changes["P2401_1_13"]= param;
                param = context.Request.Form["CreateTime"];
                if (param != null)
                    changes["P2401_1_8"]= param;
                param = context.Request.Form["ReplierID"];
                if (param != null)
                    changes["P2401_1_10"]= param;
                param = context.Request.Form["Private"];
                if (param != null)
                    changes["P2401_1_14"]= param;
                param = context.Request.Form["Password"];
                if (param != null)
                    changes["P2401_1_37"]= param;
                param = context.Request.Form["SexID"];
                if (param != null)
                    changes["P2401_1_15"]= param;
                param = context.Request.Form["SexName"];
                if (param != null)
                    changes["P2401_1_32"]= param;
                param = context.Request.Form["CategoryID"];
                if (param != null)
                    changes["P2401_1_33"]= param;
                param = context.Request.Form["CategoryName"];
                if (param != null)
                    changes["P2401_1_34"]= param;
                param = context.Request.Form["ParentID"];
                if (param != null)
                    changes["P2401_1_35"]= param;
                param = context.Request.Form["IsChecked"];
                if (param != null)
                    changes["P2401_1_16"]= param;
                // Reply is read only for Modify; Add never receives it.
                param = context.Request.Form["Reply"];
                if (param != null)
                    changes["P2401_1_12"]= param;
                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // IDs arrive as a '|'-separated list, so ID must be present. Empty pieces are
                // skipped, which means "3|4|" deletes 3 and 4.
                string s = context.Request.QueryString["ID"];
                string[] idList = s.Split('|');
				for (int i = 0; i < idList.Length; ++i)
				{
                    if (!string.IsNullOrEmpty(idList[i]))
                    {
                        // 修正删除多个记录时事务导致LOCK表发生的错误
                        if (i > 0)
                        {
                            // From the second entry on, the current unit of work is closed and a
                            // new one begun with the same instance, language and rights flag and
                            // an empty database string. The test is on the index, so "|5" also
                            // restarts before deleting 5.
                            Dal.EndWork();
                            Dal.BeginWork(InstanceID, Lang, CheckRight, string.Empty);
                        }
                        // Each piece must be numeric; otherwise Convert.ToInt32 throws
                        // FormatException and the remaining ids are not processed.
                        Delete(Convert.ToInt32(idList[i]));
                    }
				}
			}
			else if(operation == "Check")
			{
                // Check and UnCheck run per id without the unit-of-work restart that Delete uses;
                // for example, "2|9" checks entries 2 and 9 one after the other.
                string s = context.Request.QueryString["ID"];
                string[] idList = s.Split('|');

				for (int i = 0; i < idList.Length; ++i)
				{
                    if (!string.IsNullOrEmpty(idList[i]))
                    {
    					Check(Convert.ToInt32(idList[i]));
                    }
				}
			}
			else if(operation == "UnCheck")
			{
			    string s = context.Request.QueryString["ID"];
                string[] idList = s.Split('|');
				for (int i = 0; i < idList.Length; ++i)
				{
                    if (!string.IsNullOrEmpty(idList[i]))
                    {
    					UnCheck(Convert.ToInt32(idList[i]));
                    }
				}
			}
			else if(operation == "List")
			{
				string param = null;
				// Page and PageSize default to -1 when absent; Condition and Sort are passed as
				// given, or as null if missing.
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
            else if (operation == "HtmlEncode")
            {
                // Forwards to the Dal's HtmlEncode with no arguments and leaves the return value
                // null.
                this.HtmlEncode();
            }
			else
			{
				throw new Exception("lang_header_param");
			}

			return returnValue;
		}

        /// <summary>
        /// Accepts either the Guid stored in the item by Add or a boxed int inner id; any other
        /// type, such as a long, fails the int unboxing cast. The resolved inner id goes to the
        /// base SmartUpdate together with "GuestBook", followed by a second base call with every
        /// argument null.
        /// </summary>
        void SmartUpdate(object id)
        {
            int innerID = 0;
            if (id is Guid)
            {
                innerID = Dal.GetInnerIDFromGuid((Guid)id);
            }
            else
            {
                innerID = (int)id;
            }
            base.SmartUpdate("GuestBook", innerID, null, null, null, false);
            base.SmartUpdate(null, null, null, null, null, null);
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
            // Rights are checked against the record's Guid, so the id is resolved once for the
            // check and then used again for the read.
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
            {
                ValidateRight("Add", Guid.Empty);
                // 地址、时间、回复者由有修改权限者设定，审核状态由有审核权限者设定
                if (item.ContainsKey("P2401_1_13") || item.ContainsKey("P2401_1_8") || item.ContainsKey("P2401_1_10"))
                    ValidateRight("Modify", Guid.Empty);
                // Convert.ToString yields "" for a missing or null value. Values such as "1",
                // "true" or "on" need the Check right, while "", "0" or any casing of "false" do
                // not.
                string isChecked = item.ContainsKey("P2401_1_16") ? Convert.ToString(item["P2401_1_16"]) : "";
                if (isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase))
                    ValidateRight("Check", Guid.Empty);
            }
            // A missing key or empty text gets a fresh Guid; other text is parsed and throws
            // FormatException if malformed. Either way, the final cast to Guid succeeds.
            if ((!item.ContainsKey("P2401_1_1")) || (item["P2401_1_1"].ToString() == string.Empty))
            {
                // 创建新Guid
                item["P2401_1_1"] = Guid.NewGuid();
            }
            else
            {
                if (!(item["P2401_1_1"] is Guid))
                {
                    item["P2401_1_1"] = new Guid(item["P2401_1_1"].ToString());
                }
            }
            #region 参数处理
            if(item.ContainsKey("P2401_1_35"))
            {
                // Parent, sex and category ids follow one rule: empty text or Guid.Empty's text
                // becomes DBNull, and anything else must parse as a Guid.
                string parentIDStr = item["P2401_1_35"].ToString();
                if((parentIDStr==string.Empty)||(parentIDStr==Guid.Empty.ToString()))
                {
                    item["P2401_1_35"] = DBNull.Value;
                }
                else
                {
                    item["P2401_1_35"] = new Guid(parentIDStr);
                }
            }
            if(item.ContainsKey("P2401_1_15"))
            {
                string sexIDStr = item["P2401_1_15"].ToString();
                if((sexIDStr==string.Empty)||(sexIDStr==Guid.Empty.ToString()))
                {
                    item["P2401_1_15"] = DBNull.Value;
                }
                else
                {
                    item["P2401_1_15"] = new Guid(sexIDStr);
                }
            }
            if (item.ContainsKey("P2401_1_32"))
            {
				// The optional text fields below are cast straight to string, so they must hold
				// strings or null. A null or empty value becomes DBNull, and other values stay
				// unchanged.
				string _sexName = (string)item["P2401_1_32"];
				if(string.IsNullOrEmpty(_sexName))
				{
					item["P2401_1_32"] = DBNull.Value;
				}
            }
            if(item.ContainsKey("P2401_1_33"))
            {
                string categoryIDStr = item["P2401_1_33"].ToString();
                if((categoryIDStr==string.Empty)||(categoryIDStr==Guid.Empty.ToString()))
                {
                    item["P2401_1_33"] = DBNull.Value;
                }
                else
                {
                    item["P2401_1_33"] = new Guid(categoryIDStr);
                }
            }
            if (item.ContainsKey("P2401_1_34"))
            {
				string _categoryName = (string)item["P2401_1_34"];
				if(string.IsNullOrEmpty(_categoryName))
				{
					item["P2401_1_34"] = DBNull.Value;
				}
            }
            if (item.ContainsKey("P2401_1_4"))
            {
				string _head = (string)item["P2401_1_4"];
				if(string.IsNullOrEmpty(_head))
				{
					item["P2401_1_4"] = DBNull.Value;
				}
            }
            if (item.ContainsKey("P2401_1_5"))
            {
				string _qQ = (string)item["P2401_1_5"];
				if(string.IsNullOrEmpty(_qQ))
				{
					item["P2401_1_5"] = DBNull.Value;
				}
            }
            if (item.ContainsKey("P2401_1_6"))
            {
				string _email = (string)item["P2401_1_6"];
				if(string.IsNullOrEmpty(_email))
				{
					item["P2401_1_6"] = DBNull.Value;
				}
            }
            if (item.ContainsKey("P2401_1_36"))
            {
				string _homePage = (string)item["P2401_1_36"];
				if(string.IsNullOrEmpty(_homePage))
				{
					item["P2401_1_36"] = DBNull.Value;
				}
            }
            if (item.ContainsKey("P2401_1_37"))
            {
				string _password = (string)item["P2401_1_37"];
				if(string.IsNullOrEmpty(_password))
				{
					item["P2401_1_37"] = DBNull.Value;
				}
            }
            // A non-empty supplied time is parsed by Convert.ToDateTime, which throws
            // FormatException if it cannot parse it; a missing or empty value gets DateTime.Now.
            if (item.ContainsKey("P2401_1_8") && Convert.ToString(item["P2401_1_8"]) != string.Empty)
            {
                item["P2401_1_8"] = Convert.ToDateTime(item["P2401_1_8"]);
            }
            else
            {
                item["P2401_1_8"] = DateTime.Now;
            }
            // The client address is filled in only when the key is absent, so a supplied empty IP
            // stays empty; HttpContext.Current must exist at this point.
            if(!item.ContainsKey("P2401_1_13"))
            {
                item["P2401_1_13"] = HttpContext.Current.Request.UserHostAddress;
            }
            #endregion
            // The dictionary now holds the Guid, typed ids, DBNull for blanks, a DateTime and an
            // address, and it is passed whole to the Dal.
            Dal.Add(item);
            // SmartUpdate is passed the Guid and resolves it to an inner id through the Dal, so it
            // comes after the row is added.
            SmartUpdate(item["P2401_1_1"]);
            return (Guid)item["P2401_1_1"];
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
                // Modify needs the Modify right on this record; an IsChecked value that counts as
                // checked, judged as in Add, also needs the Check right on the same Guid.
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
                // 审核状态由有审核权限者设定
                string isChecked = changes.ContainsKey("P2401_1_16") ? Convert.ToString(changes["P2401_1_16"]) : "";
                if (isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase))
                    ValidateRight("Check", guid);
            }
            #region 参数处理
            // Normalisation mirrors Add, plus the Reply field; unlike Add, there is no Guid, time
            // or IP defaulting.
            if(changes.ContainsKey("P2401_1_35"))
            {
                string parentIDStr = changes["P2401_1_35"].ToString();
                if((parentIDStr==string.Empty)||(parentIDStr==Guid.Empty.ToString()))
                {
                    changes["P2401_1_35"] = DBNull.Value;
                }
                else
                {
                    changes["P2401_1_35"] = new Guid(parentIDStr);
                }
            }
            if(changes.ContainsKey("P2401_1_15"))
            {
                string sexIDStr = changes["P2401_1_15"].ToString();
                if((sexIDStr==string.Empty)||(sexIDStr==Guid.Empty.ToString()))
                {
                    changes["P2401_1_15"] = DBNull.Value;
                }
                else
                {
                    changes["P2401_1_15"] = new Guid(sexIDStr);
                }
            }
            if (changes.ContainsKey("P2401_1_32"))
            {
				string _sexName = (string)changes["P2401_1_32"];
				if(string.IsNullOrEmpty(_sexName))
				{
					changes["P2401_1_32"] = DBNull.Value;
				}
            }
            if(changes.ContainsKey("P2401_1_33"))
            {
                string categoryIDStr = changes["P2401_1_33"].ToString();
                if((categoryIDStr==string.Empty)||(categoryIDStr==Guid.Empty.ToString()))
                {
                    changes["P2401_1_33"] = DBNull.Value;
                }
                else
                {
                    changes["P2401_1_33"] = new Guid(categoryIDStr);
                }
            }
            if (changes.ContainsKey("P2401_1_34"))
            {
				string _categoryName = (string)changes["P2401_1_34"];
				if(string.IsNullOrEmpty(_categoryName))
				{
					changes["P2401_1_34"] = DBNull.Value;
				}
            }
            if (changes.ContainsKey("P2401_1_4"))
            {
				string _head = (string)changes["P2401_1_4"];
				if(string.IsNullOrEmpty(_head))
				{
					changes["P2401_1_4"] = DBNull.Value;
				}
            }
            if (changes.ContainsKey("P2401_1_5"))
            {
				string _qQ = (string)changes["P2401_1_5"];
				if(string.IsNullOrEmpty(_qQ))
				{
					changes["P2401_1_5"] = DBNull.Value;
				}
            }
            if (changes.ContainsKey("P2401_1_6"))
            {
				string _email = (string)changes["P2401_1_6"];
				if(string.IsNullOrEmpty(_email))
				{
					changes["P2401_1_6"] = DBNull.Value;
				}
            }
            if (changes.ContainsKey("P2401_1_36"))
            {
				string _homePage = (string)changes["P2401_1_36"];
				if(string.IsNullOrEmpty(_homePage))
				{
					changes["P2401_1_36"] = DBNull.Value;
				}
            }
            if (changes.ContainsKey("P2401_1_37"))
            {
				string _password = (string)changes["P2401_1_37"];
				if(string.IsNullOrEmpty(_password))
				{
					changes["P2401_1_37"] = DBNull.Value;
				}
            }
            if (changes.ContainsKey("P2401_1_12"))
            {
				string _reply = (string)changes["P2401_1_12"];
				if(string.IsNullOrEmpty(_reply))
				{
					changes["P2401_1_12"] = DBNull.Value;
				}
            }
            // 添加回复者
            Dictionary<string, string> user = Manager.User;
            // When Manager.User returns a user, the replier key is overwritten with that user's
            // ID, which must be Guid text; any ReplierID sent in the form is replaced.
            if (user != null)
            {
                changes["P2401_1_10"] = new Guid(user["ID"]);
            }
            // 修改回复时间
            if (changes.ContainsKey("P2401_1_11"))
            {
                // Converted with Convert.ToDateTime when a caller supplies it; an unparsable value
                // throws FormatException.
                changes["P2401_1_11"] = Convert.ToDateTime(changes["P2401_1_11"]);
            }
            #endregion
            // The changes dictionary, possibly with the replier added, goes to the Dal under the
            // int id.
            Dal.Modify(id, changes);
            // SmartUpdate receives the int id, so no Guid lookup is needed.
            SmartUpdate(id);
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="id">"编号"</param>
        public void Delete(int id)
        {
            // The Delete right is checked against the record's Guid before anything changes.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            // SmartUpdate is called with the int id while the record still exists, before
            // Dal.Delete removes it.
            SmartUpdate(id);
            Dal.Delete(id);
        }

        /// <summary>
        /// 设置可见
        /// </summary>
        /// <param name="id">"编号"</param>
        public void Check(int id)
        {
            // The Check right is tested against the record's Guid, resolved from the int id.
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }
            // The flag is written straight to Dal.Modify through a one-key dictionary, so Modify's
            // normalisation and replier stamping are not applied; UnCheck does the same with
            // false.
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2401_1_16"] = true;
            Dal.Modify(id, item);
            SmartUpdate(id);
        }

        /// <summary>
        /// 设置不可见
        /// </summary>
        /// <param name="id">"编号"</param>
        public void UnCheck(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                // UnCheck tests its own "UnCheck" right, separate from the "Check" right used by
                // Check.
                ValidateRight("UnCheck", guid);
            }
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2401_1_16"] = false;
            Dal.Modify(id, item);
            SmartUpdate(id);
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
            // Page and pageSize are forwarded unchanged, so -1 values from ExecuteService reach
            // the Dal as given.
            if (CheckRight)
                ValidateRight("List", Guid.Empty);
            return Dal.List(page, pageSize, condition, sort);
        }

        public int GetRecordCount(string condition)
        {
            // Returns the Dal's count for the condition as is.
            return Dal.GetRecordCount(condition);
        }

        public void HtmlEncode()
        {
            // The right named "HtmlEncode" is checked against Guid.Empty, not against a record.
            if (CheckRight)
                ValidateRight("HtmlEncode", Guid.Empty);
            Dal.HtmlEncode();
        }

        /// <summary>
        /// Each access casts DalBase to the guest-book Dal interface; an InvalidCastException
        /// results if it holds another type.
        /// </summary>
        private QuanoRen.GuestBookModule.Dal.IGuestBook Dal
        {
            get
            {
                return (QuanoRen.GuestBookModule.Dal.IGuestBook)DalBase;
            }
        }
    }
}
