using System.Data;
using System;
using System.Web.UI;
using System.Web;
using System.Collections.Generic;
using QuanoRen.VideoModule.Dal;

namespace QuanoRen.VideoModule.Bll
{
    public class Region : QuanoRen.DbObjectBase, QuanoRen.VideoModule.Bll.IRegion
    {
        #region Constructors
        #region ﻿Region(System.Int32,System.String,System.Boolean,System.String)
        /// <summary>
        /// Initializes a new instance of Region. 
        /// </summary>
        /// <param name="instanceID">ID of the instance.</param>
        /// <param name="lang">Language iso name.</param>
        /// <param name="checkRight">Indicates whether checking permissions must do.</param>
        /// <param name="database">Database object's loaded database name.</param>
        public Region(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database) { }
        #endregion
        #endregion
        #region Methods
        #region ﻿public override System.Object ExecuteService(System.Web.HttpContext context)
        public override object ExecuteService(HttpContext context)
        {
            object outObj = null;
            string op = context.Request.QueryString["Operation"];

            if (op == "Add")
            {
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string inConfig = null;

                inConfig = context.Request.Form["Name"];
                if (inConfig != null)
                {
                    changes["P1989_2_22" + Lang] = inConfig;
                }
                inConfig = context.Request.Form["ParentID"];
                if (inConfig != null)
                {
                    changes["P1989_2_21"] = inConfig;
                }
                inConfig = context.Request.Form["PageGenerate"];
                if (inConfig != null)
                {
                    changes["P1989_2_387"] = inConfig;
                }
                inConfig = context.Request.Form["PageTemplate"];
                if (inConfig != null)
                {
                    changes["P1989_2_388"] = inConfig;
                }
                inConfig = context.Request.Form["PageID"];
                if (inConfig != null)
                {
                    changes["P1989_2_389"] = inConfig;
                }
                inConfig = context.Request.Form["PageExtension"];
                if (inConfig != null)
                {
                    changes["P1989_2_390"] = inConfig;
                }

                outObj = Add(changes);
            }
            else if (op == "Modify")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string inConfig = null;

                inConfig = context.Request.Form["Name"];
                if (inConfig != null)
                {
                    changes["P1989_2_22" + Lang] = inConfig;
                }
                inConfig = context.Request.Form["ParentID"];
                if (inConfig != null)
                {
                    changes["P1989_2_21"] = inConfig;
                }
                inConfig = context.Request.Form["PageGenerate"];
                if (inConfig != null)
                {
                    changes["P1989_2_387"] = inConfig;
                }
                inConfig = context.Request.Form["PageTemplate"];
                if (inConfig != null)
                {
                    changes["P1989_2_388"] = inConfig;
                }
                inConfig = context.Request.Form["PageID"];
                if (inConfig != null)
                {
                    changes["P1989_2_389"] = inConfig;
                }
                inConfig = context.Request.Form["PageExtension"];
                if (inConfig != null)
                {
                    changes["P1989_2_390"] = inConfig;
                }

                Modify(id, changes);
            }
            else if (op == "Delete")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (op == "Move")
            {
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (op == "List")
            {
                string inConfig = null;
                int page = -1;
                inConfig = context.Request.QueryString["Page"];
                if (inConfig != null)
                {
                    page = Convert.ToInt32(inConfig);
                }
                int pageSize = -1;
                inConfig = context.Request.QueryString["PageSize"];
                if (inConfig != null)
                {
                    pageSize = Convert.ToInt32(inConfig);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                outObj = List(page, pageSize, condition, sort);
            }
            else if (op == "GetInnerIDFromGuid")
            {
                Guid guid = new Guid(context.Request.QueryString["ID"]);
                outObj = GetInnerIDFromGuid(guid);
            }
            else
            {
                throw new Exception("lang_header_param");
            }
            return outObj;
        }
        #endregion

        #region SmartUpdate
        /// <summary>
        /// Used for updating navigation pages
        /// </summary>
        /// <param name="id">ID of the changed region</param>
        private void SmartUpdate(object id)
        {
            Dal.CheckRight = false;
            Dictionary<string, object> item = Dal.Get(id);
            base.SmartUpdate("Region", item["P1989_2_389"], item["P1989_2_390"], item["P1989_2_387"], item["P1989_2_388"], false);
            while (!object.Equals(item["P1989_2_21"], Guid.Empty))
            {
                item = Dal.Get((Guid)item["P1989_2_21"]);
                base.SmartUpdate("Region", item["P1989_2_389"], item["P1989_2_390"], item["P1989_2_387"], item["P1989_2_388"], false);
            }
            base.SmartUpdate(null, null, null, null, null, null);
        }
        #endregion



        #region API



        #region ﻿public System.Int32 GetInnerIDFromGuid(System.Guid guid)
        /// <summary>
        /// The function is used to find the ID in the database table by id stored in storage (GUID).
        /// </summary>
        /// <param name="guid">Outside ID</param>
        /// <returns>Inside ID</returns>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }
        #endregion



        #region ﻿public System.Guid GetGuidFromInnerID(System.Object id)
        /// <summary>
        /// The function is used to find the GUID in the database table by internal ID.
        /// </summary>
        /// <param name="id">Overall, the database ID field type "int" or "uniqueidentifier"</param>
        /// <returns>Outside ID</returns>
        public Guid GetGuidFromInnerID(object id)
        {
            return Dal.GetGuidFromInnerID(id);
        }
        #endregion

        #region ﻿System.Collections.Generic.Dictionary<System.String,System.Object> Get(System.Object)

        public new Dictionary<string, object> Get(object id)
        {

            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", guid);
            }

            return Dal.Get(id);
        }
        #endregion

        #region ﻿System.Guid Add(System.Collections.Generic.Dictionary<System.String,System.Object>)

        public Guid Add(Dictionary<string, object> item)
        {

            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            if (!item.ContainsKey("P1989_2_19") || item["P1989_2_19"].ToString() == string.Empty)
            {
                item["P1989_2_19"] = Guid.NewGuid();
            }
            else if (item["P1989_2_19"] is Guid == false)
            {
                item["P1989_2_19"] = new Guid(item["P1989_2_19"].ToString());
            }



            if (item.ContainsKey("P1989_2_21"))
            {
                string strValue = item["P1989_2_21"].ToString();
                if (strValue == string.Empty || strValue == Guid.Empty.ToString())
                {
                    item["P1989_2_21"] = DBNull.Value;
                }
                else
                {
                    item["P1989_2_21"] = new Guid(strValue);
                }
            }

            if (item.ContainsKey("P1989_2_387"))
            {
                string strValue = (string)item["P1989_2_387"];
                if (string.IsNullOrEmpty((string)item["P1989_2_387"]))
                {
                    item["P1989_2_387"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_2_388"))
            {
                string strValue = (string)item["P1989_2_388"];
                if (string.IsNullOrEmpty((string)item["P1989_2_388"]))
                {
                    item["P1989_2_388"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_2_389"))
            {
                string strValue = (string)item["P1989_2_389"];
                if (string.IsNullOrEmpty((string)item["P1989_2_389"]))
                {
                    item["P1989_2_389"] = DBNull.Value;
                }
            }
            if (item.ContainsKey("P1989_2_390"))
            {
                string strValue = (string)item["P1989_2_390"];
                if (string.IsNullOrEmpty((string)item["P1989_2_390"]))
                {
                    item["P1989_2_390"] = DBNull.Value;
                }
            }

            Dal.Add(item);
            if (item.ContainsKey("P1989_2_389")) { SmartUpdate(item["P1989_2_19"]); }

            return (Guid)item["P1989_2_19"];
        }
        #endregion

        #region ﻿System.Void Modify(System.Object id, System.Collections.Generic.Dictionary<System.String,System.Object>)

        public void Modify(int id, Dictionary<string, object> changes)
        {

            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID((object)id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1989_2_21"))
            {
                string strValue = changes["P1989_2_21"].ToString();
                if (strValue == string.Empty || strValue == Guid.Empty.ToString())
                {
                    changes["P1989_2_21"] = DBNull.Value;
                }
                else
                {
                    changes["P1989_2_21"] = new Guid(strValue);
                }
            }

            if (changes.ContainsKey("P1989_2_387"))
            {
                string strValue = (string)changes["P1989_2_387"];
                if (string.IsNullOrEmpty((string)changes["P1989_2_387"]))
                {
                    changes["P1989_2_387"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_2_388"))
            {
                string strValue = (string)changes["P1989_2_388"];
                if (string.IsNullOrEmpty((string)changes["P1989_2_388"]))
                {
                    changes["P1989_2_388"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_2_389"))
            {
                string strValue = (string)changes["P1989_2_389"];
                if (string.IsNullOrEmpty((string)changes["P1989_2_389"]))
                {
                    changes["P1989_2_389"] = DBNull.Value;
                }
            }
            if (changes.ContainsKey("P1989_2_390"))
            {
                string strValue = (string)changes["P1989_2_390"];
                if (string.IsNullOrEmpty((string)changes["P1989_2_390"]))
                {
                    changes["P1989_2_390"] = DBNull.Value;
                }
            }

            Dal.Modify(id, changes);
            SmartUpdate(id);
        }
        #endregion

        #region ﻿System.Void Delete(System.Object id)

        public void Delete(int id)
        {

            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID((object)id);
                ValidateRight("Delete", guid);
            }

            SmartUpdate(id);
            Dal.Delete(id);
        }
        #endregion

        #region ﻿System.Void Move(System.Object, System.Object)

        public void Move(int from, int to)
        {

            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }

            Dal.Move(from, to);
            SmartUpdate(from);
        }
        #endregion

        #region ﻿System.Data.DataTable List(System.Int32,System.Int32,System.String,System.String)

        public DataTable List(int page, int pageSize, string condition, string sort)
        {

            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return Dal.List(page, pageSize, condition, sort);
        }
        #endregion

        #region ﻿System.Int32 GetRecordCount(System.String)

        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }
        #endregion

        #endregion


        #region Private methods



        private QuanoRen.VideoModule.Dal.IRegion Dal
        {
            get { return (QuanoRen.VideoModule.Dal.IRegion)DalBase; }
        }


        #endregion

        #endregion
    }
}
