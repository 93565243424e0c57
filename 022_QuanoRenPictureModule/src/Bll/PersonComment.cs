/*
 * Business layer for person comment records: ExecuteService reads the Operation query value and
 * routes an HTTP request to Add, Modify, Delete, Check, UnCheck or List, building column
 * dictionaries from form and query fields. When CheckRight is set, each public method except the
 * ID lookups and GetRecordCount first runs ValidateRight, and then converts values to Guid,
 * DateTime or DBNull before passing the dictionary to the Dal property. Records are addressed by
 * an integer inner ID, and rights checks on existing records first look up the matching Guid. Add
 * returns the new record's Guid, List returns a DataTable, and the other operations make
 * ExecuteService return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;


namespace QuanoRen.PictureModule.Bll
{
    public class PersonComment : QuanoRen.DbObjectBase,IPersonComment
    {
        public PersonComment(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }


        #region IService 成员

        /// <summary>
        /// Dispatch is an exact, case-sensitive match on the Operation query value; any other
        /// value, including a missing one, throws an Exception with the message lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();

                // PersonID is copied without a null check, so Add later needs this key to parse as
                // a Guid; a missing form field leaves null here and makes that conversion fail.
                item["P2218_19_249"] = context.Request.Form["PersonID"];
                string value = null;
                value = context.Request.Form["ToID"];
                if (value != null)
                {
                    item["P2218_19_250"] = value;
                }
                value = context.Request.Form["Content"];
                if (value != null)
                {
                    item["P2218_19_251"] = value;
                }
                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    // A truthy IsChecked on create needs the separate Check right: any value other
                    // than empty, "0" or a case-insensitive "false" triggers it, so "1" or "yes"
                    // is checked while "False" is not. The value itself is stored as given either
                    // way.
                    if (this.CheckRight && value != "" && value != "0" && !"false".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        this.ValidateRight("Check", Guid.Empty);
                    }
                    item["P2218_19_258"] = value;
                }
                value = context.Request.Form["Creator"];
                if (value != null)
                {
                    item["P2218_19_252"] = value;
                }
                value = context.Request.Form["CreatorID"];
                if (value != null)
                {
                    item["P2218_19_253"] = value;
                }
                // When a current user is known, its Name and ID overwrite any Creator and
                // CreatorID sent in the form, so client values only survive when Manager.User is
                // null.
                IDictionary<string, string> userDict = base.Manager.User;
                if (userDict != null)
                {
                    item["P2218_19_252"] = userDict["Name"];
                    item["P2218_19_253"] = userDict["ID"];
                }

                result = this.Add(item);
            }
            else if (operation == "Modify")//修改
            {
                // Convert.ToInt32 gives 0 for a missing ID and throws FormatException for
                // non-numeric text.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> item = new Dictionary<string, object>();
                string value = null;
                value = context.Request.Form["ToID"];
                if (value != null)
                {
                    item["P2218_19_250"] = value;
                }
                value = context.Request.Form["Content"];
                if (value != null)
                {
                    item["P2218_19_251"] = value;
                }
                value = context.Request.Form["IsChecked"];
                if (value != null)
                {
                    if (this.CheckRight && value != "" && value != "0" && !"false".Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        // Unlike Add, the Check right is validated against the Guid of the record
                        // being edited.
                        this.ValidateRight("Check", this.Dal.GetGuidFromInnerID(id));
                    }
                    item["P2218_19_258"] = value;
                }
                value = context.Request.Form["UpdateTime"];
                if (value != null)
                {
                    item["P2218_19_257"] = value;
                }
                // Modify has no result, so this branch leaves result null.
                this.Modify(id, item);
            }
            else if (operation == "Delete")
            {
                string id = context.Request.QueryString["ID"];
                // ID holds one or more inner IDs joined by '|', and empty pieces are skipped, so
                // "3|7|" deletes 3 and 7. Each ID gets its own Delete call with its own rights
                // check, so a failure partway leaves the earlier ones deleted.
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "Check")
            {
                string id = context.Request.QueryString["ID"];
                // Same '|' list format as Delete; each ID is marked checked by a separate call.
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Check(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "UnCheck")
            {
                string id = context.Request.QueryString["ID"];
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.UnCheck(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;

                // Page and PageSize default to -1 when absent and go to List unchanged; Condition
                // and Sort are forwarded as raw strings, possibly null.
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

                string condition = context.Request.QueryString["Condition"];

                string sort = context.Request.QueryString["Sort"];

                result = this.List(page, pageSize, condition, sort);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }
        #endregion




        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// Rights are checked against the record's Guid, resolved from the inner ID before the
        /// read.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            #region 权限控制代码
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }
            #endregion

            return Dal.Get(id);
        }

        /// <summary>
        /// Fills in the keys the Dal expects before inserting: a missing or empty unique ID gets a
        /// fresh Guid, while a string ID is parsed, so a caller may fix the Guid in advance. The
        /// Guid stored under that key is what this method returns after Dal.Add.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            #region 权限控制代码
            if (this.CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            #endregion

            //唯一ID
            if ((!item.ContainsKey("P2218_19_247")) || item["P2218_19_247"].ToString() == string.Empty)
            {
                item["P2218_19_247"] = Guid.NewGuid();
            }
            else if (!(item["P2218_19_247"] is Guid))
            {
                item["P2218_19_247"] = new Guid(item["P2218_19_247"].ToString());
            }
            //PersonID
            if (!(item["P2218_19_249"] is Guid))
            {
                // PersonID is required: the indexer throws KeyNotFoundException when the key is
                // absent, and new Guid throws FormatException on text that is not a Guid.
                item["P2218_19_249"] = new Guid(item["P2218_19_249"].ToString());
            }
            //ToID
            if (item.ContainsKey("P2218_19_250"))
            {
                string val = item["P2218_19_250"].ToString();
                // An empty ToID or the text of Guid.Empty is stored as DBNull, so no target is
                // recorded instead of an empty Guid.
                if (string.IsNullOrEmpty(val) || val == Guid.Empty.ToString())
                {
                    item["P2218_19_250"] = DBNull.Value;
                }
                else
                {
                    item["P2218_19_250"] = new Guid(val);
                }
            }
            //CreatorID
            if (item.ContainsKey("P2218_19_253"))
            {
                item["P2218_19_253"] = new Guid(item["P2218_19_253"].ToString());
            }
            //CreateTime
            if (item.ContainsKey("P2218_19_254"))
            {
                item["P2218_19_254"] = Convert.ToDateTime(item["P2218_19_254"]);
            }
            else
            {
                // CreateTime and UpdateTime both default to local DateTime.Now, read in two
                // separate calls.
                item["P2218_19_254"] = DateTime.Now;

            }

            //UpdateTime
            if (item.ContainsKey("P2218_19_257"))
            {
                item["P2218_19_257"] = Convert.ToDateTime(item["P2218_19_257"]);
            }
            else
            {
                item["P2218_19_257"] = DateTime.Now;
            }


            Dal.Add(item);

            return (Guid)item["P2218_19_247"];

        }

        /// <summary>
        /// Only keys present in changes are written; unlike Add, UpdateTime is converted when
        /// supplied but never defaulted to now.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            #region 权限控制代码
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }
            #endregion


            //ToID
            if (changes.ContainsKey("P2218_19_250"))
            {
                string val = changes["P2218_19_250"].ToString();
                if (string.IsNullOrEmpty(val) || val == Guid.Empty.ToString())
                {
                    changes["P2218_19_250"] = DBNull.Value;
                }
                else
                {
                    changes["P2218_19_250"] = new Guid(val);
                }
            }

            //Modifier
            IDictionary<string, string> userDict = base.Manager.User;
            // Modifier name and Guid come only from the current user; without one, no modifier
            // fields are added, and a user ID that is not Guid text makes new Guid throw.
            if (userDict != null)
            {
                changes["P2218_19_255"] = userDict["Name"];
                changes["P2218_19_256"] = new Guid(userDict["ID"]);
            }

            //UpdateTime
            if (changes.ContainsKey("P2218_19_257"))
            {
                changes["P2218_19_257"] = Convert.ToDateTime(changes["P2218_19_257"]);
            }

            Dal.Modify(id, changes);
        }

        public void Delete(int id)
        {
            #region 权限控制代码
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }
            #endregion

            Dal.Delete(id);
        }

        /// <summary>
        /// Writes the flag straight through Dal.Modify rather than this class's Modify, so no
        /// modifier fields are added with it.
        /// </summary>
        public void Check(int id)
        {
            #region 权限控制代码
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Check", guid);
            }
            #endregion

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2218_19_258"] = true;
            Dal.Modify(id, item);
        }

        public void UnCheck(int id)
        {
            #region 权限控制代码
            if (this.CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnCheck", guid);
            }
            #endregion

            Dictionary<string, object> item = new Dictionary<string, object>();
            item["P2218_19_258"] = false;
            Dal.Modify(id, item);
        }

        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            #region 权限控制代码
            if (this.CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            #endregion


            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Counts matching rows by passing the condition straight to the Dal, with no ValidateRight
        /// call.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        #region IPersonComment 成员

        /// <summary>
        /// Casts the inherited DalBase on each access; an InvalidCastException results if it holds
        /// a different Dal type.
        /// </summary>
        QuanoRen.PictureModule.Dal.IPersonComment Dal
        {
            get
            {
                return (QuanoRen.PictureModule.Dal.IPersonComment)this.DalBase;
            }
        }


        #endregion
    }
}
