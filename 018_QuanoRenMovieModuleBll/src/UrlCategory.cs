/*
 * Manages URL category records: categories that point to a parent and carry a per-language Name
 * and a UrlPrefix. ExecuteService reads the Operation query value, copies any form fields that are
 * present into a dictionary keyed by column name, and routes to Add, Modify, Delete, Move or List.
 * When CheckRight is set, those methods check rights, then convert ParentID to a Guid or DBNull
 * and pass the result to the data layer. Unlike Region, nothing else runs after a write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using QuanoRen;
using QuanoRen.MovieModule.Dal;

namespace QuanoRen.MovieModule.Bll
{
    public class UrlCategory : DbObjectBase, IUrlCategory
    {
        public UrlCategory(int instanceID, string lang, bool checkRight, string database)
            : base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Only Add and List return a value. An unknown Operation throws an Exception whose message
        /// is "lang_header_param".
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                // Only fields the form sends are added. Name goes under its base key with Lang
                // appended, and UrlPrefix is kept as raw text.
                Dictionary<string, object> item = new Dictionary<string, object>();
                string temp = null;

                //Field: ParentID[1998 13 174]
                temp = context.Request.Form["ParentID"];
                if (temp != null)
                {
                    item["P1998_13_174"] = temp;
                }
                //Field: Name[1998 13 175]
                temp = context.Request.Form["Name"];
                if (temp != null)
                {
                    item["P1998_13_175" + Lang] = temp;
                }
                //Field: UrlPrefix[1998 13 179]
                temp = context.Request.Form["UrlPrefix"];
                if (temp != null)
                {
                    item["P1998_13_179"] = temp;
                }
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // A missing ID converts to 0, and non-numeric text throws FormatException.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string temp = null;

                //Field: ParentID[1998 13 174]
                temp = context.Request.Form["ParentID"];
                if (temp != null)
                {
                    changes["P1998_13_174"] = temp;
                }
                //Field: Name[1998 13 175]
                temp = context.Request.Form["Name"];
                if (temp != null)
                {
                    changes["P1998_13_175" + Lang] = temp;
                }
                //Field: UrlPrefix[1998 13 179]
                temp = context.Request.Form["UrlPrefix"];
                if (temp != null)
                {
                    changes["P1998_13_179"] = temp;
                }
                Modify(id, changes);
            }
            else if (operation == "Delete")
            {
                // Delete takes one inner id; there is no '|' list here.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                Delete(id);
            }
            else if (operation == "Move")
            {
                // From and To go to Move as inner ids; the rights check for Move involves neither
                // record.
                int from = Convert.ToInt32(context.Request.QueryString["From"]);
                int to = Convert.ToInt32(context.Request.QueryString["To"]);
                Move(from, to);
            }
            else if (operation == "List")
            {
                string temp = null;
                // Page and PageSize stay -1 when absent; Condition and Sort pass through as given.
                int p = -1;
                temp = context.Request.QueryString["Page"];
                if (temp != null)
                {
                    p = Convert.ToInt32(temp);
                }
                int ps = -1;
                temp = context.Request.QueryString["PageSize"];
                if (temp != null)
                {
                    ps = Convert.ToInt32(temp);
                }
                string condition = context.Request.QueryString["Condition"];
                string sort = context.Request.QueryString["Sort"];
                result = List(p, ps, condition, sort);
            }
            else
            {
                //should never get here
                throw new Exception("lang_header_param");
            }
            return result;
        }
        /// <summary>
        /// Casts DalBase to the URL category data interface for every call below.
        /// </summary>
        private QuanoRen.MovieModule.Dal.IUrlCategory Dal
        {
            get
            {
                return (QuanoRen.MovieModule.Dal.IUrlCategory)this.DalBase;
            }
        }
        #region IUrlCategory Members

        /// <summary>
        /// Id conversion passes straight through with no rights check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return this.Dal.GetInnerIDFromGuid(guid);
        }

        public Guid GetGuidFromInnerID(object id)
        {
            return this.Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// With CheckRight set, passes the record's Guid, looked up from id, to ValidateRight for
        /// "Get".
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid creatorID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", creatorID);
            }
            return this.Dal.Get(id);
        }

        /// <summary>
        /// Fills or parses the Guid under P1998_13_172, converts ParentID, inserts the record, and
        /// returns that Guid. UrlPrefix and Name reach the data layer as given.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }
            //处理ID
            if (!item.ContainsKey("P1998_13_172") || item["P1998_13_172"].ToString() == String.Empty)
            {
                item["P1998_13_172"] = Guid.NewGuid();
            }
            else if (!(item["P1998_13_172"] is Guid))
            {
                item["P1998_13_172"] = new Guid(item["P1998_13_172"].ToString());
            }
            //处理所有的ID RelationField类型为global的将视为Guid，其它为int。
            if (item.ContainsKey("P1998_13_174"))
            {
                // An empty ParentID or Guid.Empty text is stored as DBNull. Other text must parse
                // as a Guid, or FormatException is thrown.
                string tempstring = item["P1998_13_174"].ToString();
                if (tempstring != String.Empty && tempstring != Guid.Empty.ToString())
                {
                    item["P1998_13_174"] = new Guid((string)tempstring);
                }
                else
                {
                    item["P1998_13_174"] = DBNull.Value;
                }
            }
            this.Dal.Add(item);
            return (Guid)item["P1998_13_172"];
        }

        /// <summary>
        /// Checks "Modify" against the record's Guid. Only ParentID is converted, and other changes
        /// pass through as strings.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid creatorID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", creatorID);
            }
            //处理所有的ID RelationField类型为global的将视为Guid，其它为int。
            if (changes.ContainsKey("P1998_13_174"))
            {
                string tempstring = changes["P1998_13_174"].ToString();
                if (tempstring != String.Empty && tempstring != Guid.Empty.ToString())
                {
                    changes["P1998_13_174"] = new Guid((string)tempstring);
                }
                else
                {
                    changes["P1998_13_174"] = DBNull.Value;
                }
            }
            this.Dal.Modify(id, changes);
        }

        /// <summary>
        /// Checks "Delete" against the record's Guid before removing it.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid creatorID = this.Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", creatorID);
            }
            this.Dal.Delete(id);
        }

        /// <summary>
        /// Move is checked against Guid.Empty rather than either record, and nothing runs after it.
        /// </summary>
        public void Move(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("Move", Guid.Empty);
            }
            this.Dal.Move(from, to);
        }

        /// <summary>
        /// Checks "List" with Guid.Empty, then passes paging, condition and sort through.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }
            return this.Dal.List(page, pageSize, condition, sort);
        }

        #endregion
        #region IUrlCategory Members


        /// <summary>
        /// Counts rows without a rights check, unlike List.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return this.Dal.GetRecordCount(condition);
        }

        #endregion
    }
}
