/*
 * Business layer for Sex records with a per-language name column and four page settings;
 * ExecuteService routes the Operation query value to Add, Modify, Delete, List or
 * GetInnerIDFromGuid. Add and Modify replace empty page values with DBNull before calling the Dal.
 * Modify, Delete, and Add when the page ID key is present then call the private SmartUpdate, which
 * reads the stored record and passes its page values to the six-argument SmartUpdate overload.
 * Delete runs SmartUpdate before removing the row so the record can still be read. Rights are
 * checked through ValidateRight when CheckRight is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;


namespace QuanoRen.PictureModule.Bll
{
    public class Sex : QuanoRen.DbObjectBase , ISex
    {
        public Sex(int instanceID, string lang, bool checkRight, string database) : base(instanceID, lang, checkRight, database) { }


        #region IService 成员

        /// <summary>
        /// Unknown or missing Operation values throw an Exception with the message
        /// lang_header_param; only List and GetInnerIDFromGuid set a non-null result besides Add.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;

            string operation = context.Request.QueryString["Operation"];
            if (operation == "Add")
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                // The name key gets the current Lang appended, so each language has its own
                // column; with Lang "en" the key would be P2218_12_30en. Name is copied even when
                // the form field is missing, storing null.
                string value = null;

                //名称
                item["P2218_12_30" + Lang] = context.Request.Form["Name"];
                //页面生成
                value = context.Request.Form["PageGenerate"];
                if (value != null)
                {
                    item["P2218_12_338"] = value;
                }
                //页面模板
                value = context.Request.Form["PageTemplate"];
                if (value != null)
                {
                    item["P2218_12_339"] = value;
                }
                //ID
                value = context.Request.Form["PageID"];
                if (value != null)
                {
                    item["P2218_12_340"] = value;
                }
                //扩展名
                value = context.Request.Form["PageExtension"];
                if (value != null)
                {
                    item["P2218_12_341"] = value;
                }

                // Page fields are set only when their form field is present, and Add's check for
                // the page ID key decides whether SmartUpdate runs.
                result = this.Add(item);
            }
            else if (operation == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string value = null;

                //名称
                value = context.Request.Form["Name"];
                if (value != null)
                {
                    changes["P2218_12_30" + Lang] = value;
                }
                //页面生成
                value = context.Request.Form["PageGenerate"];
                if (value != null)
                {
                    changes["P2218_12_338"] = value;
                }
                //页面模板
                value = context.Request.Form["PageTemplate"];
                if (value != null)
                {
                    changes["P2218_12_339"] = value;
                }
                //ID
                value = context.Request.Form["PageID"];
                if (value != null)
                {
                    changes["P2218_12_340"] = value;
                }
                //扩展名
                value = context.Request.Form["PageExtension"];
                if (value != null)
                {
                    changes["P2218_12_341"] = value;
                }

                this.Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                string id = context.Request.QueryString["ID"];
                // '|'-separated inner IDs with empty pieces skipped; each Delete runs its own
                // rights check and SmartUpdate.
                string[] ids = id.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]))
                    {
                        this.Delete(Convert.ToInt32(ids[i]));
                    }
                }
            }
            else if (operation == "List")
            {
                string value = null;

                // Page and PageSize default to -1 when absent; Condition and Sort pass through as
                // raw strings.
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
            else if (operation == "GetInnerIDFromGuid")
            {
                // ID must be Guid text here, unlike the integer IDs of the other operations; new
                // Guid throws on null or malformed text, and the inner integer ID is returned.
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                result = this.GetInnerIDFromGuid(guid);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }


        /// <summary>
        /// Turns off the Dal's CheckRight so the record can be read whatever the caller's rights;
        /// the flag stays false after return. The record's page values then go to the six-argument
        /// overload with "Sex" and false, followed by a second call with all six arguments null.
        /// </summary>
        private void SmartUpdate(object id)
        {
            this.Dal.CheckRight = false;
            // Takes either form of id: Add passes the new Guid, while Modify and Delete pass the
            // inner integer ID.
            var item = this.Dal.Get(id);
            SmartUpdate("Sex", item["P2218_12_340"], item["P2218_12_341"], item["P2218_12_338"], item["P2218_12_339"],false);
            
            SmartUpdate(null, null, null, null, null, null);
        }

        #endregion

        #region ISex 成员

        /// <summary>
        /// Casts the inherited DalBase on each access; an InvalidCastException results if it holds
        /// a different Dal type.
        /// </summary>
        QuanoRen.PictureModule.Dal.ISex Dal
        {
            get
            {
                return (QuanoRen.PictureModule.Dal.ISex)this.DalBase;
            }
        }


        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }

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
        /// A missing or empty unique ID gets a fresh Guid, and a string ID is parsed, so a caller
        /// may fix the Guid in advance; that Guid is returned.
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
            if ((!item.ContainsKey("P2218_12_28")) || item["P2218_12_28"].ToString() == string.Empty)
            {
                item["P2218_12_28"] = Guid.NewGuid();
            }
            else if (!(item["P2218_12_28"] is Guid))
            {
                item["P2218_12_28"] = new Guid(item["P2218_12_28"].ToString());
            }

            //页面生成
            if (item.ContainsKey("P2218_12_338")){
                // Page values must be strings or null for this cast to succeed; an empty value is
                // replaced by DBNull.
                string val = (string)item["P2218_12_338"];
                if (string.IsNullOrEmpty(val))
                {
                    item["P2218_12_338"] = DBNull.Value;
                }
            }
            //页面模板
            if (item.ContainsKey("P2218_12_339"))
            {
                string val = (string)item["P2218_12_339"];
                if (string.IsNullOrEmpty(val))
                {
                    item["P2218_12_339"] = DBNull.Value;
                }
            }
            //ID
            if (item.ContainsKey("P2218_12_340"))
            {
                string val = (string)item["P2218_12_340"];
                if (string.IsNullOrEmpty(val))
                {
                    item["P2218_12_340"] = DBNull.Value;
                }
            }

            //扩展名
            if (item.ContainsKey("P2218_12_341"))
            {
                string val = (string)item["P2218_12_341"];
                if (string.IsNullOrEmpty(val))
                {
                    item["P2218_12_341"] = DBNull.Value;
                }
            }

            

            Dal.Add(item);

            // The key stays in item even after an empty value becomes DBNull, so SmartUpdate runs
            // whenever PageID was sent, using the new record's Guid.
            if (item.ContainsKey("P2218_12_340"))
            {
                SmartUpdate(item["P2218_12_28"]);
            }
            return (Guid)item["P2218_12_28"];

        }

        /// <summary>
        /// SmartUpdate runs after Dal.Modify, so it reads the values just saved.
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

            //页面生成
            if (changes.ContainsKey("P2218_12_338"))
            {
                string val = (string)changes["P2218_12_338"];
                if (string.IsNullOrEmpty(val))
                {
                    changes["P2218_12_338"] = DBNull.Value;
                }
            }
            //页面模板
            if (changes.ContainsKey("P2218_12_339"))
            {
                string val = (string)changes["P2218_12_339"];
                if (string.IsNullOrEmpty(val))
                {
                    changes["P2218_12_339"] = DBNull.Value;
                }
            }
            //ID
            if (changes.ContainsKey("P2218_12_340"))
            {
                string val = (string)changes["P2218_12_340"];
                if (string.IsNullOrEmpty(val))
                {
                    changes["P2218_12_340"] = DBNull.Value;
                }
            }

            //扩展名
            if (changes.ContainsKey("P2218_12_341"))
            {
                string val = (string)changes["P2218_12_341"];
                if (string.IsNullOrEmpty(val))
                {
                    changes["P2218_12_341"] = DBNull.Value;
                }
            }

            Dal.Modify(id, changes);

            SmartUpdate(id);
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

            // SmartUpdate reads the record through Dal.Get, so it must run before Dal.Delete while
            // the record still exists.
            SmartUpdate(id);
            Dal.Delete(id);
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

        #endregion
    }
}
