/*
 * Manages the links between a person and a tag as records of their own. ExecuteService routes Add,
 * Delete and List requests to the methods below. Add fills in the link's Guid and turns the person
 * and tag IDs into Guids before storing. Delete works either by inner ID or by the person and tag
 * pair. Rights are checked only when CheckRight is set, and no method here triggers page
 * regeneration.
 */
using System;
using System.Data;
using System.Collections.Generic;
using QuanoRen;
using QuanoRen.VideoModule.Person;

namespace QuanoRen.VideoModule.Bll
{
    public partial class Person
    {
        /// <summary>
        /// Nested in Person but built on DbObjectBase in its own right, so it has its own
        /// data-layer object, reached through its Dal property.
        /// </summary>
        public class Tag : DbObjectBase, QuanoRen.VideoModule.Person.ITag
        {
            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="instanceID">we can create as many instance of this module as we can. normally, metadata are the same for all instances, but database may be differenet</param>
            /// <param name="lang">the culture the module will work under</param>
            public Tag(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            /// <summary>
            /// called by service.aspx
            /// </summary>
            /// <param name="parameters">
            /// Add: PersonID,TagID
            /// Delete: ID or PersonID,TagID
            /// List:
            /// </param>
            /// <returns></returns>
            public override object ExecuteService(System.Web.HttpContext context)
            {
                object retObj = null;
                string operationType = context.Request.QueryString["Operation"];

                if (operationType == "Add")
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();

                    // Both values are copied even when absent. A missing PersonID or TagID reaches
                    // Add as null and fails there when it is converted to a Guid.
                    dict["P1989_17_73"] = context.Request.Form["PersonID"];
                    dict["P1989_17_74"] = context.Request.Form["TagID"];

                    retObj = this.Add(dict);
                }
                else if (operationType == "Delete")
                {
                    // With an ID query value, the input is read as a '|' list of inner IDs with
                    // empty segments skipped. Without one, PersonID and TagID must both be Guid
                    // text.
                    string id = context.Request.QueryString["ID"];
                    if (id != null)
                    {
                        string[] ids = id.Split('|');
                        for(int i = 0; i < ids.Length; i ++)
                        {
                            if (!string.IsNullOrEmpty(ids[i]))
                            {
                                this.Delete(Convert.ToInt32(ids[i]));
                            }
                        }
                    }
                    else
                    {
                        Guid personID = new Guid(context.Request.QueryString["PersonID"]);
                        Guid tagID = new Guid(context.Request.QueryString["TagID"]);
                        this.Delete(personID, tagID);
                    }
                }
                else if (operationType == "List")
                {
                    string tmpVar = null;
                    // Page and PageSize stay -1 when absent, as in the Person List branch.
                    int page = -1, pageSize = -1;

                    tmpVar = context.Request.QueryString["Page"];
                    if (tmpVar != null)
                    {
                        page = Convert.ToInt32(tmpVar);
                    }

                    tmpVar = context.Request.QueryString["PageSize"];
                    if (tmpVar != null)
                    {
                        pageSize = Convert.ToInt32(tmpVar);
                    }

                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];

                    retObj = this.List(page, pageSize, condition, sort);
                }
                else
                {
                    throw (new System.Exception("lang_header_param"));
                }

                return retObj;
            }

            public int GetInnerIDFromGuid(Guid guid)
            {
                return this.Dal.GetInnerIDFromGuid(guid);
            }

            public Guid GetGuidFromInnerID(object id)
            {
                return this.Dal.GetGuidFromInnerID(id);
            }

            public Dictionary<string, object> Get(object id)
            {
                if (this.CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Get", guid);
                }

                return this.Dal.Get(id);
            }

            public Guid Add(Dictionary<string, object> item)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("Add", Guid.Empty);
                }

                //global
                if (item.ContainsKey("P1989_17_71"))
                {
                    // A supplied P1989_17_71 is always reparsed from its text, so a Guid or Guid
                    // text both work. Without the key, a new Guid is made.
                    item["P1989_17_71"] = new Guid(item["P1989_17_71"].ToString());
                }
                else
                {
                    item["P1989_17_71"] = Guid.NewGuid();
                }

                // The person and tag keys must be present, because they are read without
                // ContainsKey.
                if (!(item["P1989_17_73"] is Guid))
                {
                    item["P1989_17_73"] = new Guid(item["P1989_17_73"].ToString());
                }

                if (!(item["P1989_17_74"] is Guid))
                {
                    item["P1989_17_74"] = new Guid(item["P1989_17_74"].ToString());
                }

                this.Dal.Add(item);

                return (Guid)item["P1989_17_71"];
            }

            public void Delete(int id)
            {
                if (this.CheckRight)
                {
                    Guid guid = this.Dal.GetGuidFromInnerID(id);
                    this.ValidateRight("Delete", guid);
                }

                this.Dal.Delete(id);
            }

            /// <summary>
            /// Deleting by pair checks rights against Guid.Empty, not against one record.
            /// </summary>
            public void Delete(Guid personID, Guid tagID)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("Delete", Guid.Empty);
                }

                this.Dal.Delete(personID, tagID);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (this.CheckRight)
                {
                    this.ValidateRight("List", Guid.Empty);
                }

                return this.Dal.List(page, pageSize, condition, sort);
            }

            public int GetRecordCount(string condition)
            {
                return this.Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// FilterList and GetFilterRecordCount take no condition and do not call ValidateRight.
            /// </summary>
            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return this.Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return this.Dal.GetFilterRecordCount();
            }

            private QuanoRen.VideoModule.Dal.Person.ITag Dal
            {
                get
                {
                    return (QuanoRen.VideoModule.Dal.Person.ITag)base.DalBase;
                }
            }
        }
    }
}
