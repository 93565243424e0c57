/*
 * Maps HTTP requests for classified-ad comments onto permission-checked record operations and
 * forwards each one to a data-access object. ExecuteService reads the query-string Operation,
 * copies form fields into dictionaries keyed by P2616_4_* column names and calls Add, Modify,
 * Delete, Check, UnCheck or List. When CheckRight is set, each of those methods first calls
 * ValidateRight with an action name and the record's Guid, or Guid.Empty when no single record
 * applies, before it touches the data layer. Records are addressed by an integer inner id and by a
 * Guid, and the Dal converts between the two.
 */
using System;
using System.Data;
using System.Web;
using System.Collections.Generic;
using QuanoRen;
using QuanoRen.ClassifiedsModule.Dal;

namespace QuanoRen.ClassifiedsModule.Bll {
    /// <summary>
    /// 业务逻辑类 Comment 的摘要说明。
    /// </summary>
    public class Comment : DbObjectBase, IComment {

        /// <summary>
        /// 实例化Comment类
        /// </summary>
        public Comment(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) {
        }

        /// <summary>
        /// Casts the base class's DalBase to the data-access IComment interface, and every data
        /// call in this class goes through it.
        /// </summary>
        private QuanoRen.ClassifiedsModule.Dal.IComment Dal { get { return (QuanoRen.ClassifiedsModule.Dal.IComment)base.DalBase; } }

        /// <summary>
        /// 执行指定的Web服务方法
        /// </summary>
        public override object ExecuteService(HttpContext context) {
            // Stays null for Modify, Delete, Check and UnCheck, so only Add (the new Guid) and
            // List (a DataTable) return data to the caller.
            object result = null;

            // The comparisons below are case-sensitive, so "add" or a missing Operation falls
            // through to the exception at the end.
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add") {
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value;

                // InfoID is stored even when the form lacks it, unlike every other field, so the
                // key is always present when Add converts it to a Guid.
                item["P2616_4_92"] = context.Request.Form["InfoID"];
                value = context.Request.Form["Name"];
                // Only fields actually posted are copied, so a missing field leaves its key
                // absent; Add relies on absent keys to decide defaults and extra permission
                // checks. P2616_4_90 and P2616_4_98 are never taken from the form, since Add fills
                // them itself.
                if (value != null) item["P2616_4_93"] = value;
                value = context.Request.Form["QQ"];
                if (value != null) item["P2616_4_94"] = value;
                value = context.Request.Form["Email"];
                if (value != null) item["P2616_4_95"] = value;
                value = context.Request.Form["Phone"];
                if (value != null) item["P2616_4_96"] = value;
                value = context.Request.Form["Mobile"];
                if (value != null) item["P2616_4_97"] = value;
                value = context.Request.Form["Content"];
                if (value != null) item["P2616_4_99"] = value;
                value = context.Request.Form["CreatorID"];
                if (value != null) item["P2616_4_100"] = value;
                value = context.Request.Form["Creator"];
                if (value != null) item["P2616_4_101"] = value;
                value = context.Request.Form["CreateTime"];
                if (value != null) item["P2616_4_102"] = value;
                value = context.Request.Form["ReplierID"];
                if (value != null) item["P2616_4_103"] = value;
                value = context.Request.Form["Replier"];
                if (value != null) item["P2616_4_104"] = value;
                value = context.Request.Form["Reply"];
                if (value != null) item["P2616_4_105"] = value;
                value = context.Request.Form["ReplyTime"];
                if (value != null) item["P2616_4_106"] = value;
                value = context.Request.Form["IsChecked"];
                if (value != null) item["P2616_4_107"] = value;

                result = Add(item);
            }

            else if (operation == "Modify") {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // InfoID is not read here, so this endpoint cannot move a comment to another ad;
                // only the posted fields are changed.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value;

                value = context.Request.Form["Name"];
                if (value != null) changes["P2616_4_93"] = value;
                value = context.Request.Form["QQ"];
                if (value != null) changes["P2616_4_94"] = value;
                value = context.Request.Form["Email"];
                if (value != null) changes["P2616_4_95"] = value;
                value = context.Request.Form["Phone"];
                if (value != null) changes["P2616_4_96"] = value;
                value = context.Request.Form["Mobile"];
                if (value != null) changes["P2616_4_97"] = value;
                value = context.Request.Form["Content"];
                if (value != null) changes["P2616_4_99"] = value;
                value = context.Request.Form["CreatorID"];
                if (value != null) changes["P2616_4_100"] = value;
                value = context.Request.Form["Creator"];
                if (value != null) changes["P2616_4_101"] = value;
                value = context.Request.Form["CreateTime"];
                if (value != null) changes["P2616_4_102"] = value;
                value = context.Request.Form["ReplierID"];
                if (value != null) changes["P2616_4_103"] = value;
                value = context.Request.Form["Replier"];
                if (value != null) changes["P2616_4_104"] = value;
                value = context.Request.Form["Reply"];
                if (value != null) changes["P2616_4_105"] = value;
                value = context.Request.Form["ReplyTime"];
                if (value != null) changes["P2616_4_106"] = value;
                value = context.Request.Form["IsChecked"];
                if (value != null) changes["P2616_4_107"] = value;

                Modify(id, changes);
            }

            else if (operation == "Delete") {
                string strID = context.Request.QueryString["ID"];
                // Ids are separated by '|', so "3|7|" splits into "3", "7" and "", and the empty
                // piece is skipped; each id goes through Delete separately, which runs its own
                // permission check per record.
                string[] ids = strID.Split('|');
                for (int i = 0; i < ids.Length; i++) {
                    if (!string.IsNullOrEmpty(ids[i])) Delete(Convert.ToInt32(ids[i]));
                }
            }

            else if (operation == "Check") {
                string strID = context.Request.QueryString["ID"];
                string[] ids = strID.Split('|');
                for (int i = 0; i < ids.Length; i++) {
                    if (!string.IsNullOrEmpty(ids[i])) Check(Convert.ToInt32(ids[i]));
                }
            }

            else if (operation == "UnCheck") {
                string strID = context.Request.QueryString["ID"];
                string[] ids = strID.Split('|');
                for (int i = 0; i < ids.Length; i++) {
                    if (!string.IsNullOrEmpty(ids[i])) UnCheck(Convert.ToInt32(ids[i]));
                }
            }

            else if (operation == "List") {
                string str = null;
                // -1 is passed to the Dal when Page or PageSize is absent; what -1 means for
                // paging is decided there.
                int page = -1;
                str = context.Request.QueryString["Page"];
                if (str != null) page = Convert.ToInt32(str);
                int pageSize = -1;
                str = context.Request.QueryString["PageSize"];
                if (str != null) pageSize = Convert.ToInt32(str);
                // Condition and Sort are passed through as raw query-string text and may be null.
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(page, pageSize, condition, sort);
            }

            else {
                // The message is a key string rather than readable text.
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// 根据数据表的Guid值获取内码
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid) {
            // No permission check is made here, unlike Get.
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// 根据数据表的内码获取Guid值
        /// </summary>
        public Guid GetGuidFromInnerID(object id) {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// 根据提供的ID，获取指定的数据记录
        /// </summary>
        public Dictionary<string, object> Get(object id) {
            // The inner id is first resolved to the record's Guid, so the right is checked against
            // that specific record before it is read.
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Get", guid);
            }

            return this.Dal.Get(id);
        }

        /// <summary>
        /// 添加一条数据记录
        /// </summary>
        public Guid Add(Dictionary<string, object> item) {
            if (this.CheckRight) {
                // Guid.Empty is used because the record has no Guid yet.
                this.ValidateRight("Add", Guid.Empty);
                //时间、回复者由有修改权限者设定，审核状态由有审核权限者设定
                if (item.ContainsKey("P2616_4_102") || item.ContainsKey("P2616_4_103") || item.ContainsKey("P2616_4_104")) this.ValidateRight("Modify", Guid.Empty);
                // Any value other than "", "0" or "false" (any case) counts as checked; for
                // example "1", "true" or a boolean true (converted to "True") requires the Check
                // right, while "False" does not.
                string isChecked = item.ContainsKey("P2616_4_107") ? Convert.ToString(item["P2616_4_107"]) : "";
                if (isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase)) this.ValidateRight("Check", Guid.Empty);
            }

            //给有默认值的字段补值
            if (!item.ContainsKey("P2616_4_90") || item["P2616_4_90"].ToString() == string.Empty) item["P2616_4_90"] = Guid.NewGuid();
            //类型检查与转换
            else if (!(item["P2616_4_90"] is Guid)) item["P2616_4_90"] = new Guid(item["P2616_4_90"].ToString());
            //类型检查与转换
            if (!(item["P2616_4_92"] is Guid)) item["P2616_4_92"] = new Guid(item["P2616_4_92"].ToString());

            //获取创建者信息
            if (Manager.User == null && item.ContainsKey("P2616_4_100") && !string.IsNullOrEmpty((string)item["P2616_4_100"])) {
                //类型检查与转换
                item["P2616_4_100"] = new Guid(item["P2616_4_100"].ToString());
            }
            else {
                // Reached when a user is logged in, or when there is none and no CreatorID was
                // posted; in the latter case creator fields stay as posted.
                Dictionary<string, string> user = Manager.User;
                if (user != null) {
                    // A logged-in user's Name and ID overwrite any Creator and CreatorID that came
                    // from the form.
                    item["P2616_4_101"] = user["Name"];
                    item["P2616_4_100"] = new Guid(user["ID"]);
                }
            }

            //添加时间
            if (item.ContainsKey("P2616_4_102") && Convert.ToString(item["P2616_4_102"]) != string.Empty) item["P2616_4_102"] = Convert.ToDateTime(item["P2616_4_102"]);
            else item["P2616_4_102"] = DateTime.Now;
            //添加IP
            item["P2616_4_98"] = HttpContext.Current.Request.UserHostAddress;

            // At this point P2616_4_90 holds a Guid (a new one when it was absent or empty),
            // P2616_4_92 is a Guid, P2616_4_102 is a DateTime (now unless a non-empty value was
            // given) and P2616_4_98 holds the client address.
            this.Dal.Add(item);
            // Returns the record's Guid, not its inner id; GetInnerIDFromGuid maps one to the
            // other.
            return (Guid)item["P2616_4_90"];
        }

        /// <summary>
        /// 根据提供的ID，修改一条数据记录
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Unlike Add, changing the time or replier fields needs no extra right here beyond
                // Modify.
                this.ValidateRight("Modify", guid);
                //审核状态由有审核权限者设定
                string isChecked = changes.ContainsKey("P2616_4_107") ? Convert.ToString(changes["P2616_4_107"]) : "";
                // Uses the same truthiness rule as Add, so setting IsChecked to "0" or "false"
                // through Modify needs only the Modify right.
                if (isChecked != "" && isChecked != "0" && !"false".Equals(isChecked, StringComparison.OrdinalIgnoreCase)) this.ValidateRight("Check", guid);
            }

            // Values are passed as received, usually form strings, with none of the Guid or
            // DateTime conversion that Add performs.
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// 根据提供的ID，删除一条数据记录
        /// </summary>
        public void Delete(int id) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // The right is checked against the Guid of the record about to be removed.
                this.ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }

        /// <summary>
        /// 根据提供的ID，审核一条数据记录
        /// </summary>
        public void Check(int id) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Check", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            // Writes a boolean true, and only this one key, so no other column of the record is
            // touched.
            changes["P2616_4_107"] = true;
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// 根据提供的ID，取消审核一条数据记录
        /// </summary>
        public void UnCheck(int id) {
            if (this.CheckRight) {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                // Uses its own "UnCheck" right name, separate from the "Check" right that Check
                // requires.
                this.ValidateRight("UnCheck", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P2616_4_107"] = false;
            // Writes boolean false directly to the same key that Check sets to true.
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// 根据条件获取数据记录列表
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort) {
            if (this.CheckRight) {
                // Checked once with Guid.Empty for the whole query; individual rows in the result
                // are not checked.
                this.ValidateRight("List", Guid.Empty);
            }

            return this.Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// 根据条件获取数据记录的总条数
        /// </summary>
        public int GetRecordCount(string condition) {
            // Counts without any permission check, even when CheckRight is set.
            return this.Dal.GetRecordCount(condition);
        }
    }
}
