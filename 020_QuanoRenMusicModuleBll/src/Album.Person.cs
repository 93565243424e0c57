/*
 * Manages records that pair an AlbumID value with a PersonID value. ExecuteService reads the
 * Operation query value and calls Add, Delete or List. Each of those checks rights first when
 * CheckRight is set and then hands the work to the data layer through the typed Dal property. Add
 * stores the pair under a Guid of its own, which it generates when none is supplied and returns. A
 * record can be deleted either by inner integer ID or by its album and person Guid pair.
 */
using System;
using System.Web;
using System.Data;
using System.Collections.Generic;

namespace QuanoRen.MusicModule.Bll
{
    public partial class Album
    {
        public class Person : DbObjectBase, QuanoRen.MusicModule.Album.IPerson
        {
            public Person(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            /// <summary>
            /// Dispatches on the Operation query value. Add takes its values from the posted form,
            /// while Delete and List take theirs from the query string. Only Add and List set a
            /// result; Delete returns null.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;

                string op = context.Request.QueryString["Operation"];

                if (op == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // Both form values must be present, either as Guid values or as Guid text. Add
                    // converts them, and a missing value fails at ToString with
                    // NullReferenceException.
                    item["P1999_8_120"] = context.Request.Form["AlbumID"];
                    item["P1999_8_119"] = context.Request.Form["PersonID"];

                    result = Add(item);
                }
                else if (op == "Delete")
                {
                    string id = context.Request.QueryString["ID"];
                    // An ID list deletes by inner ID. When ID is absent, both AlbumID and PersonID
                    // must be valid Guid text, or new Guid throws.
                    if (id != null)
                    {
                        // For ID "3|8|" Delete runs for 3 and then 8, and the trailing empty piece
                        // is skipped. A non-numeric piece throws FormatException after the earlier
                        // IDs have already been deleted.
                        foreach (string i in id.Split('|'))
                        {
                            if (!string.IsNullOrEmpty(i))
                                Delete(Convert.ToInt32(i));
                        }
                    }
                    else
                    {
                        Delete(new Guid(context.Request.QueryString["AlbumID"]), new Guid(context.Request.QueryString["PersonID"]));
                    }
                }
                else if (op == "List")
                {
                    string value = null;

                    // Page and PageSize fall back to -1 when absent. Condition and Sort go to the
                    // data layer unchanged, null included.
                    int page = -1;
                    value = context.Request.QueryString["Page"];
                    if (value != null)
                        page = Convert.ToInt32(value);

                    int pageSize = -1;
                    value = context.Request.QueryString["PageSize"];
                    if (value != null)
                        pageSize = Convert.ToInt32(value);

                    string condition = context.Request.QueryString["Condition"];
                    string sort = context.Request.QueryString["Sort"];

                    result = List(page, pageSize, condition, sort);
                }
                else
                {
                    // An unknown or missing Operation throws an Exception with the text
                    // lang_header_param.
                    throw new Exception("lang_header_param");
                }

                return result;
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
                if (CheckRight)
                {
                    // The inner ID is mapped to the record's Guid, so the right check is made
                    // against that specific record.
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Get", guid);
                }

                return Dal.Get(id);
            }

            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                    ValidateRight("Add", Guid.Empty);

                // A missing or empty key gets a new Guid. Any other non-Guid value is parsed, so
                // malformed text throws FormatException before the data layer is called.
                if (!item.ContainsKey("P1999_8_117") || item["P1999_8_117"].ToString() == string.Empty)
                    item["P1999_8_117"] = Guid.NewGuid();
                else if (!(item["P1999_8_117"] is Guid))
                    item["P1999_8_117"] = new Guid(item["P1999_8_117"].ToString());

                if (!(item["P1999_8_120"] is Guid))
                    item["P1999_8_120"] = new Guid(item["P1999_8_120"].ToString());

                if (!(item["P1999_8_119"] is Guid))
                    item["P1999_8_119"] = new Guid(item["P1999_8_119"].ToString());

                Dal.Add(item);
                // The dictionary is changed in place, so the caller also sees the generated Guid
                // and the converted values.
                return (Guid)item["P1999_8_117"];
            }

            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                Dal.Delete(id);
            }

            public void Delete(Guid albumID, Guid personID)
            {
                // This overload has no single record Guid to check, so the right check uses
                // Guid.Empty.
                if (CheckRight)
                    ValidateRight("Delete", Guid.Empty);

                Dal.Delete(albumID, personID);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight)
                    ValidateRight("List", Guid.Empty);

                return Dal.List(page, pageSize, condition, sort);
            }

            /// <summary>
            /// This method, FilterList and GetFilterRecordCount call the data layer without any
            /// right check.
            /// </summary>
            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            public DataTable FilterList(int page, int pageSize, string sort)
            {
                return Dal.FilterList(page, pageSize, sort);
            }

            public int GetFilterRecordCount()
            {
                return Dal.GetFilterRecordCount();
            }

            /// <summary>
            /// Every data call goes through this cast of DalBase, and an object of another type
            /// throws InvalidCastException on use.
            /// </summary>
            private QuanoRen.MusicModule.Dal.Album.IPerson Dal
            {
                get { return (QuanoRen.MusicModule.Dal.Album.IPerson)DalBase; }
            }
        }
    }
}
