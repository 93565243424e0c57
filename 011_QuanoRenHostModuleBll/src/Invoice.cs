/*
 * Turns HTTP requests into create, update, delete and list calls on invoice records, plus three
 * status changes. ExecuteService reads the Operation query value and maps posted form fields onto
 * the record's column keys. It then calls the matching public method, which checks rights first
 * when CheckRight is set. Add and Modify convert the string form values into Guids, DateTimes or
 * DBNull before handing the dictionary to the Dal. Confirm, Cancel and Post skip that conversion
 * and write a fixed status value and a time straight through the Dal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using QuanoRen.HostModule.Dal;
using QuanoRen.HostModule.Order;
using QuanoRen;

namespace QuanoRen.HostModule.Bll
{
    public class Invoice : DbObjectBase, IInvoice
    {
        public Invoice(int instanceID, string lang, bool checkRight, string database) :
            base(instanceID, lang, checkRight, database)
        {
        }

        #region IService Members

        /// <summary>
        /// The Operation query value picks the branch; a missing or unknown value throws an
        /// Exception with the message lang_header_param. Only Add, which returns the new Guid, and
        /// List, which returns a DataTable, set a return value; every other branch returns null.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object returnValue = null;
            string operation = context.Request.QueryString["Operation"];
            switch (operation)
            {
                case "Add":
                    // Optional fields are copied only when posted, so absent ones stay out of the
                    // dictionary and Add's ContainsKey checks pick their defaults. The six fields
                    // from Member to Zip are always stored, even as null when not posted.
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    string formItem = null;

                    formItem = context.Request.Form["Number"];
                    if (formItem != null) { item["P1900_15_269"] = formItem; }

                    formItem = context.Request.Form["Amount"];
                    if (formItem != null) { item["P1900_15_255"] = formItem; }

                    // MemberID must be posted as a Guid string, because Add converts this key
                    // without checking whether it is present or empty.
                    item["P1900_15_256"] = context.Request.Form["Member"];
                    item["P1900_15_257"] = context.Request.Form["MemberID"];
                    item["P1900_15_258"] = context.Request.Form["InvoiceRise"];
                    item["P1900_15_259"] = context.Request.Form["Phone"];

                    formItem = context.Request.Form["QQ"];
                    if (formItem != null) { item["P1900_15_260"] = formItem; }

                    formItem = context.Request.Form["Email"];
                    if (formItem != null) { item["P1900_15_261"] = formItem; }

                    item["P1900_15_262"] = context.Request.Form["Address"];
                    item["P1900_15_263"] = context.Request.Form["Zip"];

                    formItem = context.Request.Form["Memo"];
                    if (formItem != null) { item["P1900_15_264"] = formItem; }

                    formItem = context.Request.Form["Status"];
                    if (formItem != null) { item["P1900_15_265"] = formItem; }

                    formItem = context.Request.Form["CreateTime"];
                    if (formItem != null) { item["P1900_15_266"] = formItem; }

                    formItem = context.Request.Form["UpdateTime"];
                    if (formItem != null) { item["P1900_15_267"] = formItem; }


                    returnValue = this.Add(item);
                    break;

                case "Modify":
                    // Convert.ToInt32 turns a missing ID into 0 and throws FormatException on a
                    // non-numeric one.
                    int modifyID = Convert.ToInt32(context.Request.QueryString["ID"]);
                    // Every field is optional here, so the dictionary holds only the posted fields
                    // and Modify changes just those columns.
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    string formChange = null;

                    formChange = context.Request.Form["Number"];
                    if (formChange != null) { changes["P1900_15_269"] = formChange; }

                    formChange = context.Request.Form["Amount"];
                    if (formChange != null) { changes["P1900_15_255"] = formChange; }

                    formChange = context.Request.Form["Member"];
                    if (formChange != null) { changes["P1900_15_256"] = formChange; }

                    formChange = context.Request.Form["MemberID"];
                    if (formChange != null) { changes["P1900_15_257"] = formChange; }

                    formChange = context.Request.Form["InvoiceRise"];
                    if (formChange != null) { changes["P1900_15_258"] = formChange; }

                    formChange = context.Request.Form["Phone"];
                    if (formChange != null) { changes["P1900_15_259"] = formChange; }

                    formChange = context.Request.Form["QQ"];
                    if (formChange != null) { changes["P1900_15_260"] = formChange; }

                    formChange = context.Request.Form["Email"];
                    if (formChange != null) { changes["P1900_15_261"] = formChange; }

                    formChange = context.Request.Form["Address"];
                    if (formChange != null) { changes["P1900_15_262"] = formChange; }

                    formChange = context.Request.Form["Zip"];
                    if (formChange != null) { changes["P1900_15_263"] = formChange; }

                    formChange = context.Request.Form["Memo"];
                    if (formChange != null) { changes["P1900_15_264"] = formChange; }

                    formChange = context.Request.Form["Status"];
                    if (formChange != null) { changes["P1900_15_265"] = formChange; }

                    formChange = context.Request.Form["CreateTime"];
                    if (formChange != null) { changes["P1900_15_266"] = formChange; }

                    formChange = context.Request.Form["UpdateTime"];
                    if (formChange != null) { changes["P1900_15_267"] = formChange; }


                    this.Modify(modifyID, changes);
                    break;

                case "Delete":
                    string idString = context.Request.QueryString["ID"];
                    // The ID value may list several inner IDs separated by '|', and empty pieces
                    // are skipped. For example "3||7|" splits into "3", "", "7", "" and deletes
                    // rows 3 and 7 in that order, each with its own rights check. A missing ID
                    // throws when Split is called on null.
                    string[] idStrings = idString.Split('|');
                    for (int i = 0; i < idStrings.Length; i++)
                    {
                        if (!(string.IsNullOrEmpty(idStrings[i])))
                        {
                            this.Delete(Convert.ToInt32(idStrings[i]));
                        }
                    }
                    break;

                case "List":
                    string numericString = null;

                    // Page and PageSize fall back to -1 when not in the query, and that value is
                    // passed unchanged to the Dal's List.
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

                case "Confirm":
                    // Confirm and Cancel take only the row ID and set their own status and time.
                    int confirmID = Convert.ToInt32(context.Request.QueryString["ID"]);
                    this.Confirm(confirmID);
                    break;

                case "Cancel":
                    int cancelID = Convert.ToInt32(context.Request.QueryString["ID"]);
                    this.Cancel(cancelID);
                    break;

                case "Post":
                    int postID = Convert.ToInt32(context.Request.QueryString["ID"]);
                    string number = context.Request.Form["Number"];
                    // The posted Number and UpdateTime become the stored number and time.
                    // Convert.ToDateTime turns a missing UpdateTime into DateTime.MinValue.
                    DateTime postTime = Convert.ToDateTime(context.Request.Form["UpdateTime"]);
                    this.Post(postID, number, postTime);
                    break;

                default:
                    throw new Exception("lang_header_param");
            }

            return returnValue;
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

        /// <summary>
        /// With CheckRight set, the inner ID is first resolved to the row's Guid, because
        /// ValidateRight is keyed by Guid. The record is then read from the Dal as a column-key
        /// dictionary.
        /// </summary>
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
        /// The caller's dictionary is changed in place: values are converted to column types, and
        /// defaults are added for the ID and the two times. The dictionary is then passed to
        /// Dal.Add, and the Guid of the new row is returned. The rights check passes Guid.Empty
        /// because no row exists yet.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (this.CheckRight)
            {
                this.ValidateRight("Add", Guid.Empty);
            }

            //自动为空的项赋值

            //创建实体的时候默认给一个ID 或者当它传递的ID为空时，给它赋默认值
            if (!item.ContainsKey("P1900_15_253") || item["P1900_15_253"].ToString() == string.Empty)
            {
                // A missing key or one whose value prints as an empty string gets a new Guid. A
                // Guid value is kept as it is, and any other value is parsed, so a malformed
                // string throws FormatException.
                item["P1900_15_253"] = Guid.NewGuid();
            }
            else if (!(item["P1900_15_253"] is Guid))//当ID不为空时并且传递过来的是字符类型，则将其类型转换为Guid类型
            {
                item["P1900_15_253"] = new Guid(item["P1900_15_253"].ToString());

            }

            //自动类型转换，多见于创建实体。前台传来的数字、逻辑真假一般总是字符串类型，需要转换为所定义的数据库类型
            if (!(item["P1900_15_257"] is Guid))//空值引用出错，guid数据类型的默认值为guid.empty
            {
                // The member key must be present and hold either a Guid or a string that parses as
                // one. A missing key throws KeyNotFoundException.
                item["P1900_15_257"] = new Guid(item["P1900_15_257"].ToString());
            }

            //将空字符串变为DBNull
            if (item.ContainsKey("P1900_15_260"))
            {
                // The cast assumes the value is a string or null, as ExecuteService supplies it.
                // Null or "" is stored as DBNull.Value, and the same rule repeats for the next two
                // keys.
                string temp = (string)item["P1900_15_260"];
                if (String.IsNullOrEmpty(temp))//判断字符串是否不存在
                {
                    item["P1900_15_260"] = DBNull.Value;
                }
            }

            //将空字符串变为DBNull
            if (item.ContainsKey("P1900_15_261"))
            {
                string temp = (string)item["P1900_15_261"];
                if (String.IsNullOrEmpty(temp))//判断字符串是否不存在
                {
                    item["P1900_15_261"] = DBNull.Value;
                }
            }

            //将空字符串变为DBNull
            if (item.ContainsKey("P1900_15_264"))
            {
                string temp = (string)item["P1900_15_264"];
                if (String.IsNullOrEmpty(temp))//判断字符串是否不存在
                {
                    item["P1900_15_264"] = DBNull.Value;
                }
            }

            //时间类型转换
            if (item.ContainsKey("P1900_15_266") && Convert.ToString(item["P1900_15_266"]) != string.Empty)//一般系统内置的Date类型都在这里转换
            {
                // A non-empty creation time is parsed. A missing key or one that prints as empty
                // gets DateTime.Now instead.
                item["P1900_15_266"] = Convert.ToDateTime(item["P1900_15_266"]);
            }
            else
            {
                item["P1900_15_266"] = DateTime.Now;
            }

            //时间类型转换
            if (item.ContainsKey("P1900_15_267"))
            {
                // Unlike the creation time, a present update-time key is always passed to
                // Convert.ToDateTime, even when its value is empty. Only a missing key gets
                // DateTime.Now.
                item["P1900_15_267"] = Convert.ToDateTime(item["P1900_15_267"]);
            }
            else
            {
                item["P1900_15_267"] = DateTime.Now;
            }
            //Add
            this.Dal.Add(item);

            //Return new Guid
            return (Guid)item["P1900_15_253"];
        }

        /// <summary>
        /// Converts only the keys that are present. Keys the caller left out are not touched, so
        /// the Dal updates only the supplied columns. Unlike Add, no time is filled in
        /// automatically.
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

            //进行转换
            if (changes.ContainsKey("P1900_15_257") && !(changes["P1900_15_257"] is Guid))
            {
                // The member value is parsed into a Guid only when it arrives as something other
                // than a Guid.
                changes["P1900_15_257"] = new Guid(changes["P1900_15_257"].ToString());
            }

            //将空字符串变为DBNull
            if (changes.ContainsKey("P1900_15_260"))
            {
                string temp = (string)changes["P1900_15_260"];
                if (String.IsNullOrEmpty(temp))//判断字符串是否不存在
                {
                    changes["P1900_15_260"] = DBNull.Value;
                }
            }

            //将空字符串变为DBNull
            if (changes.ContainsKey("P1900_15_261"))
            {
                string temp = (string)changes["P1900_15_261"];
                if (String.IsNullOrEmpty(temp))//判断字符串是否不存在
                {
                    changes["P1900_15_261"] = DBNull.Value;
                }
            }

            //将空字符串变为DBNull
            if (changes.ContainsKey("P1900_15_264"))
            {
                string temp = (string)changes["P1900_15_264"];
                if (String.IsNullOrEmpty(temp))//判断字符串是否不存在
                {
                    changes["P1900_15_264"] = DBNull.Value;
                }
            }

            //时间类型转换
            if (changes.ContainsKey("P1900_15_267"))//一般系统内置的Date类型都在这里转换
            {
                // The update time is converted only when supplied, and the creation-time key is
                // passed on unconverted.
                changes["P1900_15_267"] = Convert.ToDateTime(changes["P1900_15_267"]);
            }

            //Modify
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Deletes a single row by inner ID. The Guid is looked up only to check rights.
        /// </summary>
        public void Delete(int id)
        {
            if (this.CheckRight)
            {
                // get guid from innerid
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                //validate manage right
                this.ValidateRight("Delete", guid);
            }

            this.Dal.Delete(id);
        }

        /// <summary>
        /// Forwards paging, filter and sort unchanged to the Dal. The rights check uses Guid.Empty
        /// because no single row is involved.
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
        /// Unlike the other data methods, this count runs no rights check even when CheckRight is
        /// set.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        #endregion

        #endregion
        #region IInvoice Members

        /// <summary>
        /// Sets the status key to 2 and the update time to now, calling Dal.Modify directly so
        /// Modify's conversions and its own rights action are skipped. The check runs under the
        /// action name "Confirm".
        /// </summary>
        public void Confirm(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Confirm", guid);
            }

            Dictionary<string, object> modify = new Dictionary<string, object>();

            modify["P1900_15_265"] = 2;
            modify["P1900_15_267"] = DateTime.Now;

            this.Dal.Modify(id, modify);
        }

        /// <summary>
        /// Same pattern as Confirm, but it writes status 3 and checks the "Cancel" action.
        /// </summary>
        public void Cancel(int id)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Cancel", guid);
            }

            Dictionary<string, object> modify = new Dictionary<string, object>();

            modify["P1900_15_265"] = 3;
            modify["P1900_15_267"] = DateTime.Now;

            this.Dal.Modify(id, modify);
        }

        /// <summary>
        /// Writes status 4, replaces the number with the given one and uses the given time, not the
        /// current one, as the update time.
        /// </summary>
        public void Post(int id, string number, DateTime postTime)
        {
            if (this.CheckRight)
            {
                Guid guid = this.Dal.GetGuidFromInnerID(id);
                this.ValidateRight("Post", guid);
            }
            Dictionary<string, object> modify = new Dictionary<string, object>();

            modify["P1900_15_265"] = 4;
            modify["P1900_15_269"] = number;
            modify["P1900_15_267"] = postTime;

            this.Dal.Modify(id, modify);
        }

        #endregion

        /// <summary>
        /// Casts the base class's DalBase to the invoice Dal interface. Every data call in this
        /// class goes through this cast.
        /// </summary>
        private QuanoRen.HostModule.Dal.IInvoice Dal
        {
            get { return (QuanoRen.HostModule.Dal.IInvoice)this.DalBase; }
        }
    }
}
