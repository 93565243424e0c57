/*
 * Attaches tags to pictures and detaches them, as a Tag class nested in the partial Picture
 * business object. ExecuteService reads Operation from the query string and, for Add, Delete or
 * List, collects form or query values and calls the matching member. Those members run
 * ValidateRight first when CheckRight is set, then pass the call to the tag-link data-access
 * interface that the private Dal property casts from DalBase. Add ensures the link Guid and both
 * linked IDs are Guids before storing, and returns the link Guid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using QuanoRen;
using QuanoRen.PictureModule.Dal;

namespace QuanoRen.PictureModule
{
    namespace Bll
    {
        public partial class Picture
        {
            /// <summary>
            /// All construction arguments go straight to DbObjectBase; the class adds no fields.
            /// </summary>
            public class Tag : DbObjectBase, QuanoRen.PictureModule.Picture.ITag
            {
                public Tag(int instanceID, string lang, bool checkRight, string database)
                    : base(instanceID, lang, checkRight, database)
                {
                }

                #region ExecuteServices
                /// <summary>
                /// The result is the new Guid for Add, a DataTable for List, and null after Delete.
                /// </summary>
                public override object ExecuteService(HttpContext context)
                {
                    object retValue = null;
                    string operation = context.Request.QueryString["Operation"];
                    if (operation == "Add")
                    {
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        // PictureID and TagID are stored as posted text, or null if absent; Add
                        // parses them as Guids and throws on null or malformed text.
                        parameters["P2218_5_141"] = context.Request.Form["PictureID"]; //PictureID
                        parameters["P2218_5_142"] = context.Request.Form["TagID"]; //TagID
                        retValue = this.Add(parameters);
                    }
                    else if (operation == "Delete")
                    {
                        string id = context.Request.QueryString["ID"];
                        // An ID list takes priority: "6|11" removes links 6 and 11 in that order,
                        // skipping empty pieces. Without ID, PictureID and TagID from the query
                        // string select the link, and a missing one throws.
                        if (id != null)
                        {
                            foreach (string item in id.Split('|'))
                                if (!string.IsNullOrEmpty(item))
                                    this.Delete(Convert.ToInt32(item));
                        }
                        else
                        {
                            Guid pictureId = new Guid(context.Request.QueryString["PictureID"]); //PictureID
                            Guid tagId = new Guid(context.Request.QueryString["TagID"]); //TagID
                            this.Delete(pictureId, tagId);
                        }
                    }
                    else if (operation == "List")
                    {
                        string param = null;
                        // -1 marks an absent Page or PageSize; Condition and Sort are passed on as
                        // given, possibly null.
                        int page = -1;
                        param = context.Request.QueryString["Page"];
                        if (param != null)
                            page = Convert.ToInt32(param);
                        int pageSize = -1;
                        param = context.Request.QueryString["PageSize"];
                        if (param != null)
                            pageSize = Convert.ToInt32(param);
                        string condition = context.Request.QueryString["Condition"];
                        string sort = context.Request.QueryString["Sort"];
                        retValue = this.List(page, pageSize, condition, sort);
                    }
                    else
                    {
                        // Anything but Add, Delete or List, including no Operation at all, throws.
                        throw new Exception("lang_header_param");
                    }
                    return retValue;
                }
                #endregion

                #region ITag Members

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
                    // Get looks up the record Guid only when rights are checked; the data layer is
                    // then asked by the original id.
                    if (CheckRight)
                    {
                        Guid guid = Dal.GetGuidFromInnerID(id);
                        ValidateRight("Get", guid);
                    }
                    return Dal.Get(id);
                }

                public Guid Add(Dictionary<string, object> item)
                {
                    if (this.CheckRight)
                        this.ValidateRight("Add", Guid.Empty);
                    // A missing or empty link Guid is generated, text is parsed, and an existing
                    // Guid stays; the caller's dictionary ends up holding the returned Guid.
                    if (!item.ContainsKey("P2218_5_139") || item["P2218_5_139"].ToString() == string.Empty)
                        item["P2218_5_139"] = Guid.NewGuid();
                    else if (!(item["P2218_5_139"] is Guid))
                        item["P2218_5_139"] = new Guid(item["P2218_5_139"].ToString());
                    // Both linked keys must exist in the dictionary, or the lookup throws
                    // KeyNotFoundException.
                    if (!(item["P2218_5_141"] is Guid))
                        item["P2218_5_141"] = new Guid(item["P2218_5_141"].ToString());
                    if (!(item["P2218_5_142"] is Guid))
                        item["P2218_5_142"] = new Guid(item["P2218_5_142"].ToString());
                    Dal.Add(item);
                    return (Guid)item["P2218_5_139"];
                }

                public void Delete(int id)
                {
                    if (this.CheckRight)
                    {
                        Guid guid = Dal.GetGuidFromInnerID(id);
                        this.ValidateRight("Delete", guid);
                    }
                    Dal.Delete(id);
                }

                public void Delete(Guid pictureID, Guid tagID)
                {
                    if (this.CheckRight)
                    {
                        // The pair form of Delete checks rights against Guid.Empty rather than a
                        // record Guid.
                        this.ValidateRight("Delete", Guid.Empty);
                    }
                    this.Dal.Delete(pictureID, tagID);
                }

                public DataTable List(int page, int pageSize, string condition, string sort)
                {
                    if (this.CheckRight)
                    {
                        this.ValidateRight("List", Guid.Empty);
                    }
                    return Dal.List(page, pageSize, condition, sort);
                }

                public int GetRecordCount(string condition)
                {
                    // GetRecordCount and the two filter members delegate without any right check.
                    return Dal.GetRecordCount(condition);
                }

                public DataTable FilterList(int page, int pageSize, string sort)
                {
                    return this.Dal.FilterList(page, pageSize, sort);
                }

                public int GetFilterRecordCount()
                {
                    return this.Dal.GetFilterRecordCount();
                }
                #endregion

                /// <summary>
                /// Recast on each access; an object of another type in DalBase makes the cast
                /// throw.
                /// </summary>
                private QuanoRen.PictureModule.Dal.Picture.ITag Dal
                {
                    get { return (QuanoRen.PictureModule.Dal.Picture.ITag)base.DalBase; }
                }
            }
        }
    }
}
